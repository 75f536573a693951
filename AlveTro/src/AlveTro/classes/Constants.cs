/*
 * Fixed values shared across the program: a one-second unit in milliseconds, the install folder,
 * the Windows service name and description, a support address and SMTP delivery settings.
 */
namespace AlveTro.classes
{
  public class Constants
  {
    public const int SECOND = 1000;
    public const string APP_PATH = @"C:\BridaRix\ZENVIREN-AutoSign";
    public const string SERVICE_NAME = "ZENVIRENAutoSign Service";
    public const string SERVICE_DESCRIPTION = "Schedguled task to run AlveTro -> Sign Documents for multi profiles";
    public const string SUPPORT = @"https://www.signing-vendor.example/contact/";

    public const string SMTP_TO = "support@signing-vendor.example";
    public const string SMTP_ACCOUNT = "support@signing-vendor.example";
    public const string SMTP_PASSWORD = "<SMTP_PASSWORD>";
    public const string SMTP_SERVER = "smtp.office365.com";
    public const int SMTP_PORT = 587;
    /// <summary>
    /// Unlike the const members, these two are static fields, so any code can change them at
    /// runtime and every reader sees the change.
    /// </summary>
    public static bool SMTP_ENABLE_SSL = true;
    public static int TimeOut = 30000;
  }
}
