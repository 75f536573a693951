/*
 * Reads and writes per-profile settings kept in the appSettings section of separate .config files
 * in the executable's folder. GetConfiguration opens a file by path, and GetSettings maps its keys
 * into a Settings object. Gaps are filled with defaults through the three GetConfig*OrDefault
 * helpers, and the email text is read from an INI file in the signing application's folder.
 * GetProfiles and GetActiveProfiles scan profile*.config files, and GetProfileFile caches the
 * first scan in Globals.Profiles. CreateNewProfile copies the *.default file's keys into a new
 * numbered profile file, Save writes a Settings object back, and scheduler values live in the
 * executable's own config.
 */
using Microsoft.Win32.TaskScheduler;
using CyraLio.models;
using CyraLio.utils;
using AlveTro.classes;
using AlveTro.models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using static AlveTro.models.Settings;

namespace AlveTro.utils
{
  public class SettingsUtil
  {
    /// <summary>
    /// Reads the first *.default file found beside the executable. Because GetSettings swallows its
    /// own errors, a failure here comes from locating or opening that file; it shows an error box
    /// and returns null, so callers must check for null.
    /// </summary>
    public static Settings LoadDefaultSettings()
    {
      try
      {
        string DefaultProfilePath = GetDefaultProfilePath();
        Configuration config = GetConfiguration(DefaultProfilePath);
        return GetSettings(config);
      }
      catch (Exception ex)
      {
        FormUtils.ShowErrorBox(ex, "");
        return null;
      }
    }

    /// <summary>
    /// Throws with a message when no *.default file exists; when several match, the first one
    /// listed is used.
    /// </summary>
    private static string GetDefaultProfilePath()
    {
      string CurrPath = DirectoryUtils.GetCurrentExePath();
      var Files = System.IO.Directory.GetFiles(CurrPath, "*.default");
      if (Files == null || Files.Length == 0)
        throw new Exception("לא מוגדר פרופיל ברירת מחדל, נא להתקין את התוכנה שוב");
      else
        return Files[0];
    }

    public static Settings LoadDefaultProfile()
    {
      try
      {
        // This uses the process's current working directory, not the executable folder used by the
        // other methods, so the file found depends on where the process was started.
        string DefaultProfilePath = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "profile.config");
        Configuration config = GetConfiguration(DefaultProfilePath);
        return GetSettings(config);
      }
      catch (Exception ex)
      {
        FormUtils.ShowErrorBox(ex, "");
        return null;
      }
    }

    /// <summary>
    /// For example, 3 gives "profile-3". CreateNewProfile and DeleteProfile add ".config" to this
    /// name.
    /// </summary>
    public static string GetProfileName(int number)
    {
      return string.Format("profile-{0}", number);
    }

    /// <summary>
    /// The path is mapped as the exe configuration file. CreateNewProfile uses this to open a file
    /// that does not exist yet, fill it and save it.
    /// </summary>
    public static Configuration GetConfiguration(string path)
    {
      ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap() { ExeConfigFilename = path };
      return ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
    }

    /// <summary>
    /// The whole mapping runs inside one try with an empty catch. If any step throws, for example
    /// reading the INI file, the fields after it keep whatever the Settings constructor gave them,
    /// and the partly filled object is still returned.
    /// </summary>
    public static Settings GetSettings(Configuration config)
    {
      Settings settings = new Settings();

      try
      {
        settings.SignSettings.SignAppPath = GetConfigStringOrDefault(config, "Signing.Application.Path", @"C:\pidprinter");
        settings.SignSettings.SignAgain = GetConfigBoolOrDefault(config, "Signing.SignAgainSignedDocs", false);
        settings.FileLimitSettings.Min = GetConfigIntOrDefault(config, "File.Min.Size", 4);
        settings.FileLimitSettings.Max = GetConfigIntOrDefault(config, "File.Max.Size", 4);
        settings.FileLimitSettings.Move = GetConfigBoolOrDefault(config, "File.Size.Move", true);
        settings.DirectorySettings.Logs = GetConfigStringOrDefault(config, "Directory.Logs", @"logs");
        settings.DirectorySettings.Base = GetConfigStringOrDefault(config, "Directory.Base", @"c:\bridarix\AlveTro");
        settings.DirectorySettings.Source = GetConfigStringOrDefault(config, "Directory.Source", @"in");
        // The "Directory.Target" key fills the Signed property; Save writes it back under the same
        // key.
        settings.DirectorySettings.Signed = GetConfigStringOrDefault(config, "Directory.Target", @"out");
        settings.DirectorySettings.NotSent = GetConfigStringOrDefault(config, "Directory.Not.Sent", @"notsent");
        settings.DirectorySettings.Sent = GetConfigStringOrDefault(config, "Directory.Sent", @"sent");
        settings.DirectorySettings.NotSigned = GetConfigStringOrDefault(config, "Directory.Not.Signed", @"notsigned");
        settings.DirectorySettings.SaveInSource = GetConfigBoolOrDefault(config, "Directory.SaveInSource", false);
        settings.DirectorySettings.UseSubFolders = GetConfigBoolOrDefault(config, "Directory.UseSubFolders", false);
        settings.DirectorySettings.DeleteSubFoldersSource = GetConfigBoolOrDefault(config, "Directory.DeleteSubFoldersSource", false);
        settings.DirectorySettings.UseNetworkDrive = GetConfigBoolOrDefault(config, "Directory.UseNetworkDrive", false);
        settings.DirectorySettings.NetworkDriveUser = GetConfigStringOrDefault(config, "Directory.NetworkDriveUser", "");
        settings.DirectorySettings.NetworkDrivePassword = GetConfigStringOrDefault(config, "Directory.NetworkDrivePassword", "");
        settings.ProfileSettings.Name = GetConfigStringOrDefault(config, "Profile.Name", "profile");
        settings.ProfileSettings.Number = GetConfigIntOrDefault(config, "Profile.Number", 1);
        settings.ProfileSettings.Active = GetConfigBoolOrDefault(config, "Profile.Active", true);
        settings.ProfileSettings.CardName = GetConfigStringOrDefault(config, "Card.Name", "");
        settings.EmailSettings.SendSignedDocuments = GetConfigBoolOrDefault(config, "Mail.SendSignedDocuments", false);
        settings.EmailSettings.UseOutlook = GetConfigBoolOrDefault(config, "Mail.UseOutlook", true);
        settings.EmailSettings.UseOutlookShell = GetConfigBoolOrDefault(config, "Mail.UseOutlookShell", false);
        settings.EmailSettings.MailSendCopy = GetConfigBoolOrDefault(config, "Mail.SendCopy", false);
        settings.EmailSettings.MailSendCopyTo = GetConfigStringOrDefault(config, "Mail.SendCopyTo", "");
        settings.EmailSettings.MailIgnoreDomains = GetConfigStringOrDefault(config, "Mail.IgnoreDomains", "");
        settings.EmailSettings.MailIgnoreEmails = GetConfigStringOrDefault(config, "Mail.IgnoreEmails", "");
        settings.EmailSettings.SendToAllEmails = GetConfigBoolOrDefault(config, "Mail.SendToAllEmails", true);
        settings.EmailSettings.SendToFirstEmailOnly = GetConfigBoolOrDefault(config, "Mail.SendToFirstEmailOnly", false);
        settings.EmailSettings.SendToFirstNumberOfEmails = GetConfigBoolOrDefault(config, "Mail.SendToFirstNumberOfEmails", false);
        settings.EmailSettings.FirstNumberOfEmails = GetConfigStringOrDefault(config, "Mail.FirstNumberOfEmails", "");
        settings.EmailSettings.MailSendCopy = GetConfigBoolOrDefault(config, "Mail.SendCopy", false);
        settings.EmailSettings.MailSendCopyTo = GetConfigStringOrDefault(config, "Mail.SendCopyTo", "");

        // Email subject, body and attachment come from the [Email] section of pidprinter.ini in
        // SignAppPath, not from the .config file, and Save never writes them.
        string iniFile = Path.Combine(settings.SignSettings.SignAppPath, "pidprinter.ini");
        var ini = new INIFileUtils(iniFile);
        settings.EmailSettings.MailSubject = ini.IniReadValue("Email", "Subject");
        settings.EmailSettings.MailBodyType = ini.IniReadValue("Email", "BodyType");
        settings.EmailSettings.MailBody = ini.IniReadValue("Email", "Body");
        settings.EmailSettings.MailBodyHtmlPath = ini.IniReadValue("Email", "HtmlPath");
        settings.EmailSettings.MailSignature = ini.IniReadValue("Email", "Signature");
        settings.EmailSettings.Attachment = ini.IniReadValue("Email", "Attachment");
        // When HtmlPath names an existing file, its whole contents replace the Body value from the
        // INI.
        if (!string.IsNullOrEmpty(settings.EmailSettings.MailBodyHtmlPath) && File.Exists(settings.EmailSettings.MailBodyHtmlPath))
          settings.EmailSettings.MailBody = File.ReadAllText(settings.EmailSettings.MailBodyHtmlPath);

        settings.SMTPSettings.From = GetConfigStringOrDefault(config, "SMTP.From", "");
        settings.SMTPSettings.FromName = GetConfigStringOrDefault(config, "SMTP.FromName", "");
        settings.SMTPSettings.Server = GetConfigStringOrDefault(config, "SMTP.Server", "");
        settings.SMTPSettings.Port = GetConfigStringOrDefault(config, "SMTP.Port", "");
        settings.SMTPSettings.User = GetConfigStringOrDefault(config, "SMTP.User", "");
        settings.SMTPSettings.Password = GetConfigStringOrDefault(config, "SMTP.Password", "");
        settings.SMTPSettings.EnableSSL = GetConfigBoolOrDefault(config, "SMTP.EnableSSL", false);
        settings.SMTPSettings.APIKey = GetConfigStringOrDefault(config, "SMTP.APIKey", "");
        settings.SMTPSettings.UseSendGrid = GetConfigBoolOrDefault(config, "SMTP.UseSendGrid", false);
        settings.SMTPSettings.SendGridServer = GetConfigStringOrDefault(config, "SMTP.SendGridServer", "https://api.sendgrid.com/v3/mail/send");
      }
      catch
      {

      }

      // This is reached even when the try stopped part-way, so callers never receive null from
      // this method.
      return settings;
    }

    /// <summary>
    /// Returns the stored value as written, so an empty string stays empty. The default is used
    /// only when config is null, the key is absent, or reading throws.
    /// </summary>
    public static string GetConfigStringOrDefault(Configuration config, string key, string result)
    {
      try
      {
        if (config == null)
          return result;

        if (config.AppSettings.Settings[key] == null)
          return result;
        else
          return config.AppSettings.Settings[key].Value;
      }
      catch
      {
        return result;
      }
    }

    /// <summary>
    /// Any value that int.Parse rejects, such as "abc", "" or a number beyond int range, falls back
    /// to result. For example, File.Min.Size="abc" gives 4.
    /// </summary>
    public static int GetConfigIntOrDefault(Configuration config, string key, int result)
    {
      try
      {
        if (config == null)
          return result;

        if (config.AppSettings.Settings[key] == null)
          return result;
        else
          return int.Parse(config.AppSettings.Settings[key].Value);
      }
      catch
      {
        return result;
      }
    }

    /// <summary>
    /// bool.Parse accepts "True" or "false" in any case, which matches the ToString output written
    /// by Save. Values such as "1" or "yes" fall back to result.
    /// </summary>
    public static bool GetConfigBoolOrDefault(Configuration config, string key, bool result)
    {
      try
      {
        if (config == null)
          return result;

        if (config.AppSettings.Settings[key] == null)
          return result;
        else
          return bool.Parse(config.AppSettings.Settings[key].Value);
      }
      catch
      {
        return result;
      }
    }

    /// <summary>
    /// Reads the executable's own app config through ConfigurationManager.AppSettings, not a
    /// profile file. The three values are parsed in order, and the first missing or bad one throws
    /// into the empty catch, so it and the later ones keep their Schedguler defaults.
    /// </summary>
    public static Schedguler LoadSchedgulerSettings()
    {
      Schedguler schedguler = new Schedguler();
      try
      {
        // The stored integer is cast straight to INTERVAL_TYPE; a number outside the enum's named
        // values still casts without error.
        schedguler.IntervalType = (Schedguler.INTERVAL_TYPE)int.Parse(ConfigurationManager.AppSettings["Schedguler.Interval.Type"]);
        schedguler.OnceADay = int.Parse(ConfigurationManager.AppSettings["Schedguler.Interval.OnceADay"]);
        schedguler.EveryMinutes = int.Parse(ConfigurationManager.AppSettings["Schedguler.Interval.EveryMinutes"]);
      }
      catch
      {

      }

      return schedguler;
    }

    /// <summary>
    /// Keys are the Profile.Name stored inside each file, defaulting to "profile"; values are file
    /// paths. A repeated name keeps the last file read under it, and the scan goes on.
    /// </summary>
    public static Dictionary<string, string> GetProfiles()
    {
      Dictionary<string, string> profiles = new Dictionary<string, string>();
      try
      {
        string CurrPath = DirectoryUtils.GetCurrentExePath();
        var Files = System.IO.Directory.GetFiles(CurrPath, "profile*.config");
        if (Files != null)
        {
          foreach (var File in Files)
          {
            // The extension test is case-sensitive, so "profile-1.CONFIG" is skipped, and any name
            // containing "nlog" in any case is excluded.
            if (Path.GetExtension(File).Equals(".config") && !Path.GetFileName(File).ToLower().Contains("nlog"))
            {
              ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap() { ExeConfigFilename = File };
              Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
              // GetSettings runs for every file, so each scanned profile also reads
              // pidprinter.ini. An exception from opening a file, such as malformed XML, goes to
              // the empty catch and ends the scan with the profiles gathered so far.
              Settings settings = GetSettings(config);
              var profile = settings.ProfileSettings.Name;
              profiles[profile] = File;
            }
          }
        }
      }
      catch
      {

      }

      return profiles;
    }

    /// <summary>
    /// Unlike GetProfiles, this keys each entry by file name without extension, not by the
    /// Profile.Name inside the file, and keeps only files whose Profile.Active is true.
    /// </summary>
    public static Dictionary<string, string> GetActiveProfiles()
    {
      Dictionary<string, string> profiles = new Dictionary<string, string>();
      try
      {
        string CurrPath = DirectoryUtils.GetCurrentExePath();
        var Files = System.IO.Directory.GetFiles(CurrPath, "profile*.config");
        if (Files != null)
        {
          foreach (var File in Files)
          {
            if (Path.GetExtension(File).Equals(".config") && !Path.GetFileName(File).ToLower().Contains("nlog"))
            {
              ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap() { ExeConfigFilename = File };
              Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
              var profile = Path.GetFileNameWithoutExtension(File);
              // A case-insensitive repeat of the "profile" prefix that the GetFiles pattern
              // already requires.
              if (profile.ToLower().IndexOf("profile") >= 0)
              {
                // Profile.Active must be present and parse as a bool. A missing key throws
                // NullReferenceException and a bad value throws FormatException; either one ends
                // the whole scan through the outer catch, with the profiles added so far.
                if (bool.Parse(config.AppSettings.Settings["Profile.Active"].Value))
                {
                  profiles.Add(profile, File);
                }
              }
            }
          }
        }
      }
      catch
      {
      }

      return profiles;
    }

    /// <summary>
    /// Rescans only when the cache is null or empty, so an empty folder triggers a scan on every
    /// call. Lookup is by Profile.Name, the GetProfiles key, and an unknown name throws.
    /// </summary>
    public static string GetProfileFile(string profileName)
    {
      if (Globals.Profiles == null || Globals.Profiles.Count == 0)
        Globals.Profiles = GetProfiles();

      if (!Globals.Profiles.ContainsKey(profileName))
        throw new Exception("Profile Name: `" + profileName + "` does not exists in the profiles definitions");

      return Globals.Profiles[profileName];
    }

    /// <summary>
    /// Every key written here must already exist in the file, because the indexer returns null for
    /// a missing key and .Value then throws before config.Save, leaving the file unchanged.
    /// Booleans are written as "True"/"False", which GetConfigBoolOrDefault reads back. The
    /// INI-based email fields and SendGridServer are not written.
    /// </summary>
    public static void Save(Configuration config, Settings settings)
    {
      config.AppSettings.Settings["Signing.Application.Path"].Value = settings.SignSettings.SignAppPath;
      config.AppSettings.Settings["Signing.SignAgainSignedDocs"].Value = settings.SignSettings.SignAgain.ToString();
      config.AppSettings.Settings["Card.Name"].Value = settings.ProfileSettings.CardName;
      config.AppSettings.Settings["Profile.Name"].Value = settings.ProfileSettings.Name;
      config.AppSettings.Settings["Profile.Number"].Value = settings.ProfileSettings.Number.ToString();
      config.AppSettings.Settings["Profile.Active"].Value = settings.ProfileSettings.Active.ToString();
      config.AppSettings.Settings["File.Min.Size"].Value = settings.FileLimitSettings.Min.ToString();
      config.AppSettings.Settings["File.Max.Size"].Value = settings.FileLimitSettings.Max.ToString();
      config.AppSettings.Settings["File.Size.Move"].Value = settings.FileLimitSettings.Move.ToString();
      config.AppSettings.Settings["Directory.Base"].Value = settings.DirectorySettings.Base;
      config.AppSettings.Settings["Directory.Logs"].Value = settings.DirectorySettings.Logs;
      config.AppSettings.Settings["Directory.Source"].Value = settings.DirectorySettings.Source;
      config.AppSettings.Settings["Directory.Target"].Value = settings.DirectorySettings.Signed;
      config.AppSettings.Settings["Directory.Not.Sent"].Value = settings.DirectorySettings.NotSent;
      config.AppSettings.Settings["Directory.Sent"].Value = settings.DirectorySettings.Sent;
      config.AppSettings.Settings["Directory.Not.Signed"].Value = settings.DirectorySettings.NotSigned;
      config.AppSettings.Settings["Directory.SaveInSource"].Value = settings.DirectorySettings.SaveInSource.ToString();
      config.AppSettings.Settings["Directory.UseSubFolders"].Value = settings.DirectorySettings.UseSubFolders.ToString();
      config.AppSettings.Settings["Directory.DeleteSubFoldersSource"].Value = settings.DirectorySettings.DeleteSubFoldersSource.ToString();
      config.AppSettings.Settings["Directory.UseNetworkDrive"].Value = settings.DirectorySettings.UseNetworkDrive.ToString();
      config.AppSettings.Settings["Directory.NetworkDriveUser"].Value = settings.DirectorySettings.NetworkDriveUser;
      config.AppSettings.Settings["Directory.NetworkDrivePassword"].Value = settings.DirectorySettings.NetworkDrivePassword;
      config.AppSettings.Settings["Mail.SendSignedDocuments"].Value = settings.EmailSettings.SendSignedDocuments.ToString();
      config.AppSettings.Settings["Mail.UseOutlook"].Value = settings.EmailSettings.UseOutlook.ToString();
      config.AppSettings.Settings["Mail.UseOutlookShell"].Value = settings.EmailSettings.UseOutlookShell.ToString();
      config.AppSettings.Settings["Mail.SendCopy"].Value = settings.EmailSettings.MailSendCopy.ToString();
      config.AppSettings.Settings["Mail.SendToAllEmails"].Value = settings.EmailSettings.SendToAllEmails.ToString();
      config.AppSettings.Settings["Mail.SendToFirstEmailOnly"].Value = settings.EmailSettings.SendToFirstEmailOnly.ToString();
      config.AppSettings.Settings["Mail.SendToFirstNumberOfEmails"].Value = settings.EmailSettings.SendToFirstNumberOfEmails.ToString();
      config.AppSettings.Settings["Mail.SendCopyTo"].Value = settings.EmailSettings.MailSendCopyTo;
      config.AppSettings.Settings["Mail.IgnoreDomains"].Value = settings.EmailSettings.MailIgnoreDomains;
      config.AppSettings.Settings["Mail.IgnoreEmails"].Value = settings.EmailSettings.MailIgnoreEmails;
      config.AppSettings.Settings["Mail.FirstNumberOfEmails"].Value = settings.EmailSettings.FirstNumberOfEmails;
      config.AppSettings.Settings["SMTP.Server"].Value = settings.SMTPSettings.Server;
      config.AppSettings.Settings["SMTP.Port"].Value = settings.SMTPSettings.Port;
      config.AppSettings.Settings["SMTP.User"].Value = settings.SMTPSettings.User;
      config.AppSettings.Settings["SMTP.Password"].Value = settings.SMTPSettings.Password;
      config.AppSettings.Settings["SMTP.EnableSSL"].Value = settings.SMTPSettings.EnableSSL.ToString();
      config.AppSettings.Settings["SMTP.From"].Value = settings.SMTPSettings.From;
      config.AppSettings.Settings["SMTP.FromName"].Value = settings.SMTPSettings.FromName;
      config.AppSettings.Settings["SMTP.APIKey"].Value = settings.SMTPSettings.APIKey;
      config.AppSettings.Settings["SMTP.UseSendGrid"].Value = settings.SMTPSettings.UseSendGrid.ToString();
      // RefreshSection drops the cached appSettings of the application's own configuration, so
      // later ConfigurationManager.AppSettings reads reload it from disk.
      config.Save(ConfigurationSaveMode.Modified, true);
      ConfigurationManager.RefreshSection("appSettings");
    }

    /// <summary>
    /// Checks the card name, then the copy address when copying is on, then the count when first-N
    /// sending is on. It returns the message of the first rule that fails, or string.Empty when all
    /// pass, so callers test for an empty result. FirstNumberOfEmails is checked only for being
    /// non-empty, not for being numeric.
    /// </summary>
    public static string Validate(Settings settings)
    {
      if (string.IsNullOrEmpty(settings.ProfileSettings.CardName))
        return "יש להגדיר כרטיס חתימה לפרופיל";

      if (settings.EmailSettings.MailSendCopy && string.IsNullOrEmpty(settings.EmailSettings.MailSendCopyTo))
        return "יש להגדיר כתובת דואר לשליחה של המייל במסך הגדרות דואר";

      if (settings.EmailSettings.SendToFirstNumberOfEmails && string.IsNullOrEmpty(settings.EmailSettings.FirstNumberOfEmails))
        return "יש להגדיר כמות כתובות מייל ראשוניות לשליחה";

      return string.Empty;
    }

    /// <summary>
    /// Writes to the executable's own config, where all three keys must already exist. IntervalType
    /// is stored as its integer, which LoadSchedgulerSettings casts back.
    /// </summary>
    public static void SaveSchedgulerSettings(Schedguler schedguler)
    {
      Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
      config.AppSettings.Settings["Schedguler.Interval.Type"].Value = ((int)schedguler.IntervalType).ToString();
      config.AppSettings.Settings["Schedguler.Interval.OnceADay"].Value = schedguler.OnceADay.ToString();
      config.AppSettings.Settings["Schedguler.Interval.EveryMinutes"].Value = schedguler.EveryMinutes.ToString();
      config.Save(ConfigurationSaveMode.Modified, true);
      ConfigurationManager.RefreshSection("appSettings");
    }

    public static void CreateFolders(Settings settings)
    {
      DirectoryUtils.CreateFolder(settings.DirectorySettings.Logs);
      DirectoryUtils.CreateFolder(settings.DirectorySettings.Base);
      DirectoryUtils.CreateFolder(settings.DirectorySettings.Source);
      DirectoryUtils.CreateFolder(settings.DirectorySettings.Signed);
      DirectoryUtils.CreateFolder(settings.DirectorySettings.NotSigned);
      DirectoryUtils.CreateFolder(settings.DirectorySettings.Sent);
      DirectoryUtils.CreateFolder(settings.DirectorySettings.NotSent);
    }

    /// <summary>
    /// Logs is not passed here; only the other six folders are.
    /// </summary>
    public static void DeleteFolders(Settings settings)
    {
      DirectoryUtils.DeleteFolder(settings.DirectorySettings.Base);
      DirectoryUtils.DeleteFolder(settings.DirectorySettings.Source);
      DirectoryUtils.DeleteFolder(settings.DirectorySettings.Signed);
      DirectoryUtils.DeleteFolder(settings.DirectorySettings.NotSigned);
      DirectoryUtils.DeleteFolder(settings.DirectorySettings.Sent);
      DirectoryUtils.DeleteFolder(settings.DirectorySettings.NotSent);
    }

    /// <summary>
    /// Rebuilds every folder path under the executable folder and changes and returns the same
    /// object. For example, exe folder C:\App and name "profile-2" give Base C:\App\profile-2 and
    /// Source C:\App\profile-2\IN.
    /// </summary>
    public static Settings UpdateFolders(Settings settings)
    {
      string CurrPath = DirectoryUtils.GetCurrentExePath();
      settings.DirectorySettings.Base = CurrPath + "\\" + settings.ProfileSettings.Name;
      settings.DirectorySettings.Logs = CurrPath + "\\" + settings.ProfileSettings.Name + "\\LOGS";
      settings.DirectorySettings.Source = CurrPath + "\\" + settings.ProfileSettings.Name + "\\IN";
      settings.DirectorySettings.Signed = CurrPath + "\\" + settings.ProfileSettings.Name + "\\OUT";
      settings.DirectorySettings.Sent = CurrPath + "\\" + settings.ProfileSettings.Name + "\\SIGNED_SENT";
      settings.DirectorySettings.NotSent = CurrPath + "\\" + settings.ProfileSettings.Name + "\\SIGNED_NOT_SENT";
      settings.DirectorySettings.NotSigned = CurrPath + "\\" + settings.ProfileSettings.Name + "\\NOT_SIGNED";
      return settings;
    }

    public static void DeleteProfile(Settings setting)
    {
      string CurrPath = DirectoryUtils.GetCurrentExePath();
      // The file path comes from Profile.Name, for example "profile-2" gives <exe
      // folder>\profile-2.config. If a profile's name differs from its file name, the file at the
      // name-based path is the one targeted.
      string FilePath = CurrPath + "\\" + setting.ProfileSettings.Name + ".config";
      DirectoryUtils.DeleteFile(FilePath);
    }

    public static Configuration CreateNewProfile()
    {
      // The *.default file is the template; its keys are edited in memory and copied into the new
      // file, and the template itself is never saved here.
      Configuration defaultConfig = GetConfiguration(GetDefaultProfilePath());
      Globals.Profiles = GetProfiles();
      // The number is the profile count plus one, for example 2 existing files give profile-3.
      // After a deletion that name can belong to an existing file, so the next free number is
      // taken.
      int newNumber = Globals.Profiles.Count + 1;
      string CurrPath = DirectoryUtils.GetCurrentExePath();
      while (File.Exists(CurrPath + "\\" + GetProfileName(newNumber) + ".config"))
        newNumber++;
      string profileName = GetProfileName(newNumber);
      string fileName = Constants.APP_PATH + "\\" + profileName;
      defaultConfig.AppSettings.Settings["Profile.Name"].Value = profileName;
      defaultConfig.AppSettings.Settings["Profile.Number"].Value = newNumber.ToString();
      defaultConfig.AppSettings.Settings["Directory.Base"].Value = fileName;
      defaultConfig.AppSettings.Settings["Directory.Source"].Value = fileName + "\\IN";
      defaultConfig.AppSettings.Settings["Directory.Target"].Value = fileName + "\\OUT";
      defaultConfig.AppSettings.Settings["Directory.Sent"].Value = fileName + "\\SENT";
      defaultConfig.AppSettings.Settings["Directory.Not.Sent"].Value = fileName + "\\NOT_SENT";
      defaultConfig.AppSettings.Settings["Directory.Not.Signed"].Value = fileName + "\\NOT_SIGNED";
      defaultConfig.AppSettings.Settings["Directory.Logs"].Value = fileName + "\\LOGS";

      // This path does not exist yet; the Add calls fill the empty appSettings and config.Save
      // creates the file.
      ExeConfigurationFileMap configFileMap = new ExeConfigurationFileMap() { ExeConfigFilename = CurrPath + "\\" + profileName + ".config" };
      Configuration config = ConfigurationManager.OpenMappedExeConfiguration(configFileMap, ConfigurationUserLevel.None);
      // Every key of the edited template is copied, including the profile name, number and folder
      // values set above.
      foreach (string k in defaultConfig.AppSettings.Settings.AllKeys)
        config.AppSettings.Settings.Add(k, defaultConfig.AppSettings.Settings[k].Value);
      config.Save();

      // Rescans so that Globals.Profiles includes the new profile under its Profile.Name.
      Globals.Profiles = GetProfiles();
      return config;
    }

    public static string GetExecuteStringParameters(Settings settings)
    {
      // The settings argument is not used; every schedule runs with the same "/silent:1" switch.
      return "/silent:1";
    }
    public static string BuildExecuteString(Settings settings)
    {
      string App = SysUtils.GetAppFullPath();
      string Parameters = GetExecuteStringParameters(settings);
      // For example, an app at C:\App\x.exe gives "\"C:\App\x.exe\" /silent:1"; the quotes keep a
      // path with spaces as one token.
      return string.Format("\"{0}\" {1}", App, Parameters);
    }

    public static void Update(Settings settings, CommandLine commandLine)
    {
      // Only a silent value of exactly "1" hides the GUI; any other value of commandLine["silent"]
      // shows it.
      if (commandLine["silent"] == "1")
        settings.GuiSettings.Show = false;
      else
        settings.GuiSettings.Show = true;
    }
  }
}
