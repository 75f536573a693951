using System;
using System.IO;
using System.Threading;
using AlveTro.models;
using AlveTro.utils;
using Xunit;
using ZENVIRENAutoSign_Service;

namespace ZENVIRENAutoSign.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// This subclass exposes the protected OnStart, OnStop and worker thread to the tests.
        /// </summary>
        class Service : MainService
        {
            public void Start() => OnStart(new string[0]);
            public void StopService() => OnStop();
            public Thread Worker => thread;
        }

        /// <summary>
        /// MarshalByRefObject makes the call run inside the other domain, which reads the altered
        /// config file.
        /// </summary>
        public class Starter : MarshalByRefObject
        {
            public bool StartFails()
            {
                try
                {
                    new Service().Start();
                    return false;
                }
                catch (FormatException)
                {
                    return true;
                }
            }
        }

        [Fact]
        public void StartFailsOnABadInterval()
        {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = Path.Combine(TestSupport.NewFolder(), "bad.config");
            // This copies the test config with startInterval changed from 0 to a word. The Replace
            // needs that exact attribute text.
            File.WriteAllText(setup.ConfigurationFile, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("key=\"startInterval\" value=\"0\"", "key=\"startInterval\" value=\"soon\""));
            AppDomain domain = AppDomain.CreateDomain("bad-start", null, setup);
            try
            {
                Starter starter = (Starter)domain.CreateInstanceAndUnwrap(typeof(Starter).Assembly.FullName, typeof(Starter).FullName);
                Assert.True(starter.StartFails());
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void PassSignsActiveProfileAndStopEndsTheThread()
        {
            System.Environment.SetEnvironmentVariable("PCSC_READERS", TestSupport.CARD_READER);
            string root = TestSupport.NewFolder();
            Settings profile = TestSupport.NewProfile(root);
            // A Max of 3000 against large.pdf, made with 5000, sends that file to NotSigned.
            profile.FileLimitSettings.Max = 3000;
            string source = profile.DirectorySettings.Source;
            TestSupport.MakePdf(Path.Combine(source, "plain.pdf"), "plain");
            TestSupport.MakePdf(Path.Combine(source, "large.pdf"), "large", 5000);
            // This file is signed before the run, so the service leaves it in NotSigned with its
            // one signature.
            ZENVIRENPrinterUtils.Sign(TestSupport.MakePdf(Path.Combine(source, "signed.pdf"), "signed"));
            SettingsUtil.Save(SettingsUtil.CreateNewProfile(), profile);

            Service service = new Service();
            try
            {
                service.Start();
                string signed = Path.Combine(profile.DirectorySettings.Signed, "plain.pdf");
                // Polls for up to 30 seconds (300 × 100 ms) until the source folder is empty.
                for (int i = 0; i < 300 && Directory.GetFiles(source).Length > 0; i++)
                    Thread.Sleep(100);

                Assert.Equal(1, PDFUtils.GetTotalSignatures(signed));
                Assert.True(File.Exists(Path.Combine(profile.DirectorySettings.NotSigned, "large.pdf")));
                Assert.Equal(1, PDFUtils.GetTotalSignatures(Path.Combine(profile.DirectorySettings.NotSigned, "signed.pdf")));
                // There is one log line per file, three in all.
                Assert.Equal(3, File.ReadAllLines(Directory.GetFiles(profile.DirectorySettings.Logs)[0]).Length);
            }
            finally
            {
                service.StopService();
                TestSupport.DeleteProfileFiles();
            }
            // The Join after StopService shows that the worker thread ends within 5 seconds.
            Assert.True(service.Worker.Join(5000));
        }
    }
}
