using System;
using System.IO;
using System.Linq;
using AlveTro.models;
using AlveTro.utils;
using Xunit;
using static AlveTro.classes.SignProcess.FileEventHandlerArgs;

namespace ZENVIRENAutoSign.Tests
{
    public class SignProcessTests
    {
        public SignProcessTests()
        {
            // xUnit builds a new instance for each test, so every test starts with this reader
            // setting unless it overrides it.
            Environment.SetEnvironmentVariable("PCSC_READERS", TestSupport.CARD_READER);
        }

        [Fact]
        public void EachFileEndsWhereItsCheckSendsIt()
        {
            Settings profile = TestSupport.NewProfile(TestSupport.NewFolder());
            string source = profile.DirectorySettings.Source;
            TestSupport.MakePdf(Path.Combine(source, "good.pdf"), "good");
            string locked = TestSupport.MakePdf(Path.Combine(source, "locked.pdf"), "locked");
            TestSupport.MakePdf(Path.Combine(source, "large.pdf"), "large", 30000);
            // This file is signed beforehand, so the run reports AlreadySigned for it.
            AlveTro.utils.ZENVIRENPrinterUtils.Sign(TestSupport.MakePdf(Path.Combine(source, "signed.pdf"), "signed"));
            // This is plain text, not a PDF, so signing fails with ErrorSign.
            File.WriteAllText(Path.Combine(source, "broken.pdf"), "not a pdf");

            AlveTro.classes.SignProcess.FileEventHandlerArgs last;
            // FileShare.None keeps the file locked while signing runs, so it reports Locked. The
            // assertions sit inside the using block so the lock stays held.
            using (new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                var events = TestSupport.Sign(profile, out last);

                Assert.Equal(Tuple.Create(STATUS.Signed, REASON.Success), events["good.pdf"]);
                Assert.Equal(Tuple.Create(STATUS.Failed, REASON.Locked), events["locked.pdf"]);
                Assert.Equal(Tuple.Create(STATUS.Failed, REASON.NotInFileLimits), events["large.pdf"]);
                Assert.Equal(Tuple.Create(STATUS.Failed, REASON.AlreadySigned), events["signed.pdf"]);
                Assert.Equal(Tuple.Create(STATUS.Failed, REASON.ErrorSign), events["broken.pdf"]);
            }
            // The totals must add up to the index: 1 signed plus 4 failed gives 5.
            Assert.Equal(1, last.TotalSigned);
            Assert.Equal(4, last.TotalFailed);
            Assert.Equal(5, last.Index);
            Assert.Equal(1, PDFUtils.GetTotalSignatures(Path.Combine(profile.DirectorySettings.Signed, "good.pdf")));
            Assert.True(File.Exists(locked));
            // The locked file is never moved, so only three files reach NotSigned.
            Assert.Equal(new[] { "broken.pdf", "large.pdf", "signed.pdf" },
                Directory.GetFiles(profile.DirectorySettings.NotSigned).Select(Path.GetFileName).OrderBy(n => n));
            // The log holds one line per processed file, five in all.
            Assert.Equal(5, File.ReadAllLines(Directory.GetFiles(profile.DirectorySettings.Logs)[0]).Length);
        }

        [Fact]
        public void SaveInSourceKeepsTheSignedFileInSource()
        {
            Settings profile = TestSupport.NewProfile(TestSupport.NewFolder());
            profile.DirectorySettings.SaveInSource = true;
            string file = TestSupport.MakePdf(Path.Combine(profile.DirectorySettings.Source, "a.pdf"), "a");

            AlveTro.classes.SignProcess.FileEventHandlerArgs last;
            Assert.Equal(STATUS.Signed, TestSupport.Sign(profile, out last)["a.pdf"].Item1);

            Assert.Equal(1, PDFUtils.GetTotalSignatures(file));
            Assert.Empty(Directory.GetFiles(profile.DirectorySettings.Signed));
        }

        [Fact]
        public void SubFoldersAreKeptUnderSignedAndEmptiedOnesDeleted()
        {
            Settings profile = TestSupport.NewProfile(TestSupport.NewFolder());
            profile.DirectorySettings.UseSubFolders = true;
            profile.DirectorySettings.DeleteSubFoldersSource = true;
            string source = profile.DirectorySettings.Source;
            TestSupport.MakePdf(Path.Combine(source, "client", "a.pdf"), "a");
            // The locked file keeps "kept" non-empty, while "client" is emptied and removed.
            string locked = TestSupport.MakePdf(Path.Combine(source, "kept", "b.pdf"), "b");

            AlveTro.classes.SignProcess.FileEventHandlerArgs last;
            using (new FileStream(locked, FileMode.Open, FileAccess.Read, FileShare.None))
                TestSupport.Sign(profile, out last);

            Assert.Equal(1, PDFUtils.GetTotalSignatures(Path.Combine(profile.DirectorySettings.Signed, "client", "a.pdf")));
            Assert.False(Directory.Exists(Path.Combine(source, "client")));
            Assert.True(Directory.Exists(Path.Combine(source, "kept")));
        }

        [Fact]
        public void WithoutACardNothingIsSigned()
        {
            // This overrides the reader set in the constructor; no events are expected.
            Environment.SetEnvironmentVariable("PCSC_READERS", "Reader 0=");
            Settings profile = TestSupport.NewProfile(TestSupport.NewFolder());
            string file = TestSupport.MakePdf(Path.Combine(profile.DirectorySettings.Source, "a.pdf"), "a");

            AlveTro.classes.SignProcess.FileEventHandlerArgs last;
            Assert.Empty(TestSupport.Sign(profile, out last));

            Assert.Equal(0, PDFUtils.GetTotalSignatures(file));
        }

        [Fact]
        public void NetworkDriveProfileMapsFiveDrivesAndSigns()
        {
            Settings profile = TestSupport.NewProfile(TestSupport.NewFolder());
            profile.DirectorySettings.UseNetworkDrive = true;
            profile.DirectorySettings.NetworkDriveUser = "signer";
            TestSupport.MakePdf(Path.Combine(profile.DirectorySettings.Source, "a.pdf"), "a");

            string bin = TestSupport.NewFolder();
            string calls = Path.Combine(bin, "calls.txt");
            // This fake "net" script only appends its arguments to calls.txt.
            File.WriteAllText(Path.Combine(bin, "net"), "#!/bin/sh\necho \"$@\" >> '" + calls + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(bin, "net")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The fake goes first on PATH so it is found before any real one.
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                new AlveTro.classes.SignProcess(profile).Sign();
                // With two instances built, the test expects ten mapping calls, five each.
                new AlveTro.classes.SignProcess(profile);
            }
            finally
            {
                // PATH is restored even if signing throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Equal(10, File.ReadAllLines(calls).Count(l => l.StartsWith("use ") && l.Contains("/user:signer")));
            Assert.Equal(5, File.ReadAllLines(calls).Count(l => l.EndsWith(" /delete /y")));
            Assert.Equal(1, PDFUtils.GetTotalSignatures(Path.Combine(profile.DirectorySettings.Signed, "a.pdf")));
        }
    }
}
