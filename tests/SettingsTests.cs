using System;
using System.Configuration;
using System.IO;
using AlveTro.classes;
using AlveTro.models;
using AlveTro.utils;
using CyraLio.models;
using Xunit;

namespace ZENVIRENAutoSign.Tests
{
    /// <summary>
    /// Reads the scheduler settings inside another application domain and returns plain ints, which
    /// cross the domain boundary.
    /// </summary>
    public class SchedgulerReader : MarshalByRefObject
    {
        public int[] Read()
        {
            Settings.Schedguler read = SettingsUtil.LoadSchedgulerSettings();
            return new[] { (int)read.IntervalType, read.OnceADay, read.EveryMinutes };
        }
    }

    public class SettingsTests : IDisposable
    {
        public void Dispose()
        {
            // Profile files are shared by all tests. They are deleted after each test so numbering
            // starts again at profile-1.
            TestSupport.DeleteProfileFiles();
        }

        [Fact]
        public void ProfileRoundTrip()
        {
            SettingsUtil.CreateNewProfile();
            string file = SettingsUtil.GetProfileFile("profile-1");
            Assert.EndsWith("profile-1.config", file);

            Settings settings = SettingsUtil.GetSettings(SettingsUtil.GetConfiguration(file));
            Assert.Equal(1, settings.ProfileSettings.Number);
            settings.ProfileSettings.CardName = "Card B";
            settings.FileLimitSettings.Max = 777;
            settings.EmailSettings.SendToFirstNumberOfEmails = true;
            settings.SMTPSettings.Server = "127.0.0.1";
            settings.SignSettings.SignAppPath = "/opt/signing";
            SettingsUtil.Save(SettingsUtil.GetConfiguration(file), settings);

            Settings read = SettingsUtil.GetSettings(SettingsUtil.GetConfiguration(file));
            Assert.Equal("profile-1", read.ProfileSettings.Name);
            Assert.Equal("Card B", read.ProfileSettings.CardName);
            Assert.Equal(777, read.FileLimitSettings.Max);
            Assert.True(read.EmailSettings.SendToFirstNumberOfEmails);
            Assert.Equal("127.0.0.1", read.SMTPSettings.Server);
            Assert.Equal("/opt/signing", read.SignSettings.SignAppPath);
            // Source is built from the profile name with a backslash separator, whatever the
            // platform.
            Assert.EndsWith("profile-1\\IN", read.DirectorySettings.Source);

            SettingsUtil.DeleteProfile(read);
            // DeleteProfile removes the config file itself.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ActiveProfilesAreOnlyThoseMarkedActive()
        {
            Configuration inactive = SettingsUtil.CreateNewProfile();
            Configuration active = SettingsUtil.CreateNewProfile();
            Settings settings = SettingsUtil.GetSettings(active);
            settings.ProfileSettings.Active = true;
            SettingsUtil.Save(active, settings);

            // Only profile-2 is marked Active, while GetProfiles still counts both.
            Assert.Equal(new[] { "profile-2" }, SettingsUtil.GetActiveProfiles().Keys);
            Assert.Equal(2, SettingsUtil.GetProfiles().Count);
        }

        [Fact]
        public void NewProfileAfterADeletionTakesAFreeNumber()
        {
            Configuration first = SettingsUtil.CreateNewProfile();
            SettingsUtil.CreateNewProfile();
            SettingsUtil.DeleteProfile(SettingsUtil.GetSettings(first));

            // The freed number 1 is not reused: the next profile is profile-3, and profile-2 keeps
            // number 2.
            Assert.Equal("profile-3", SettingsUtil.GetSettings(SettingsUtil.CreateNewProfile()).ProfileSettings.Name);
            Assert.Equal("2", SettingsUtil.GetConfiguration(SettingsUtil.GetProfileFile("profile-2")).AppSettings.Settings["Profile.Number"].Value);
        }

        [Fact]
        public void ValidateReturnsTheFirstFailingRule()
        {
            Settings settings = new Settings();
            // Rules are checked in order and only the first failing message is returned: card
            // name, then copy address, then the count of first addresses.
            Assert.Equal("יש להגדיר כרטיס חתימה לפרופיל", SettingsUtil.Validate(settings));

            settings.ProfileSettings.CardName = "Card A";
            settings.EmailSettings.MailSendCopy = true;
            Assert.Equal("יש להגדיר כתובת דואר לשליחה של המייל במסך הגדרות דואר", SettingsUtil.Validate(settings));

            settings.EmailSettings.MailSendCopyTo = "archive@example.com";
            settings.EmailSettings.SendToFirstNumberOfEmails = true;
            Assert.Equal("יש להגדיר כמות כתובות מייל ראשוניות לשליחה", SettingsUtil.Validate(settings));

            settings.EmailSettings.FirstNumberOfEmails = "2";
            // When every rule is met the result is an empty string, not null.
            Assert.Equal(string.Empty, SettingsUtil.Validate(settings));
        }

        [Fact]
        public void SchedgulerSettingsRoundTrip()
        {
            Settings.Schedguler saved = SettingsUtil.LoadSchedgulerSettings();
            try
            {
                SettingsUtil.SaveSchedgulerSettings(new Settings.Schedguler { IntervalType = Settings.Schedguler.INTERVAL_TYPE.EveryMinutes, OnceADay = 5, EveryMinutes = 25 });

                // Mono's RefreshSection keeps the values already read, so they are read back in a
                // fresh application domain, as the service reads them when it starts.
                AppDomain domain = AppDomain.CreateDomain("restart", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    SchedgulerReader reader = (SchedgulerReader)domain.CreateInstanceAndUnwrap(typeof(SchedgulerReader).Assembly.FullName, typeof(SchedgulerReader).FullName);
                    Assert.Equal(new[] { (int)Settings.Schedguler.INTERVAL_TYPE.EveryMinutes, 5, 25 }, reader.Read());
                }
                finally
                {
                    AppDomain.Unload(domain);
                }
            }
            finally
            {
                // The values read at the start are put back even if the test fails, since the
                // saved ones would outlast it.
                SettingsUtil.SaveSchedgulerSettings(saved);
            }
        }

        [Fact]
        public void ScheduledCommandLineHidesTheGui()
        {
            Settings settings = new Settings();
            string execute = SettingsUtil.BuildExecuteString(settings);
            // The command line is the quoted exe path followed by /silent:1 and nothing else.
            Assert.Matches("^\"[^\"]+\\.exe\" /silent:1$", execute);

            // Passing those parameters back hides the GUI, and an empty command line shows it
            // again.
            SettingsUtil.Update(settings, new CommandLine(new[] { SettingsUtil.GetExecuteStringParameters(settings) }));
            Assert.False(settings.GuiSettings.Show);

            SettingsUtil.Update(settings, new CommandLine(new string[0]));
            Assert.True(settings.GuiSettings.Show);
        }

        [Fact]
        public void GetSettingsFallsBackOnMissingOrBadValues()
        {
            string file = Path.Combine(TestSupport.NewFolder(), "odd.config");
            File.WriteAllText(file, "<configuration><appSettings>" +
                "<add key=\"File.Max.Size\" value=\"many\" /><add key=\"Directory.SaveInSource\" value=\"yes\" />" +
                "<add key=\"Profile.Name\" value=\"odd\" /></appSettings></configuration>");

            Settings settings = SettingsUtil.GetSettings(SettingsUtil.GetConfiguration(file));

            Assert.Equal("odd", settings.ProfileSettings.Name);
            // A File.Max.Size of "many" falls back to 4, and a SaveInSource of "yes" is not read
            // as true. Missing keys take defaults, such as UseOutlook true and Source "in".
            Assert.Equal(4, settings.FileLimitSettings.Max);
            Assert.False(settings.DirectorySettings.SaveInSource);
            Assert.True(settings.EmailSettings.UseOutlook);
            Assert.Equal("in", settings.DirectorySettings.Source);
        }
    }
}
