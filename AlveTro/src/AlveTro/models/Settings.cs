using Microsoft.Win32.TaskScheduler;
using AlveTro.classes;

namespace AlveTro.models
{
    /// <summary>
    /// Inside this class, Email names the nested settings class, not AlveTro.models.Email.
    /// </summary>
    public class Settings
    {
        public Sign SignSettings { get; set; } = new Sign();

        public Directory DirectorySettings { get; set; } = new Directory();

        public Profile ProfileSettings { get; set; } = new Profile();

        public Email EmailSettings { get; set; } = new Email();
        public SMTP SMTPSettings { get; set; } = new SMTP();
        public GUI GuiSettings { get; set; } = new GUI();

        public FileLimit FileLimitSettings { get; set; } = new FileLimit();
       
        public Schedguler SchedgulerSettings { get; set; } = new Schedguler();

        public class Schedguler
        {
            public INTERVAL_TYPE IntervalType { get; set; } = INTERVAL_TYPE.None;
            public int EveryMinutes { get; set; } = 60;
            public int OnceADay { get; set; } = 12;

            public enum INTERVAL_TYPE
            {
                None,
                OnceADay,
                EveryMinutes
            }
        }

        public class GUI
        {
            public bool Show { get; set; } = false;
        }

        /// <summary>
        /// Sizes in bytes, compared inclusively by CheckFileSize. Both default to 0, which accepts
        /// only empty files.
        /// </summary>
        public class FileLimit
        {
            public int Min { get; set; }
            public int Max { get; set; }
            public bool Move { get; set; } = false;
        }


        public class Sign
        {
            public string SignAppPath { get; set; }
            public bool SignAgain { get; set; } = false;

        }

        public class Directory
        {
            public string Base { get; set; }
            public string Logs { get; set; }
            public string Source { get; set; }
            public string Signed { get; set; }
            public string NotSigned { get; set; }
            public string Sent { get; set; }
            public string NotSent { get; set; }
            public bool SaveInSource { get; set; } = false;
            /// <summary>
            /// When true, MoveFile ignores its targetDir argument and keeps the source's parent
            /// folder name under the configured target.
            /// </summary>
            public bool UseSubFolders { get; set; } = false;
            public bool DeleteSubFoldersSource { get; set; } = false;
            public bool UseNetworkDrive { get; set; } = false;
            public string NetworkDriveUser { get; set; }
            public string NetworkDrivePassword { get; set; }

            public enum SOURCE_DIRS
            {
                Source
            }

            /// <summary>
            /// MoveFile maps each value to the matching folder property above.
            /// </summary>
            public enum TARGETS_DIRS
            {
                Signed,
                NotSigned,
                Sent,
                NotSent
            }
        }

        public class Profile
        {
            public string FilePath { get; set; }
            public string Name { get; set; }
            public int Number { get; set; }
            public string CardName { get; set; }
            public bool Active { get; set; } = false;
        }

        public class Email
        {
            public bool SendSignedDocuments { get; set; } = false;
            public bool UseOutlook { get; set; } = false;
            public bool UseOutlookShell { get; set; } = false;
            /// <summary>
            /// The senders check these in this order. The first true flag decides, and if none is
            /// true nothing is sent.
            /// </summary>
            public bool SendToAllEmails { get; set; } = false;
            public bool SendToFirstEmailOnly { get; set; } = false;

            public bool SendToFirstNumberOfEmails { get; set; } = false;
            public string MailSubject { get; set; }

            public string MailBody { get; set; }
            public string MailBodyHtmlPath { get; set; }

            

            public string MailBodyType { get; set; }

            public string MailSignature { get; set; }
            public string Attachment { get; set; }
            
            /// <summary>
            /// Comma-separated lists. A domain entry must match the whole domain, ignoring case.
            /// </summary>
            public string MailIgnoreDomains { get; set; }
            public string MailIgnoreEmails { get; set; }

            /// <summary>
            /// Held as text and parsed with int.Parse at send time, so a non-numeric value fails
            /// the send.
            /// </summary>
            public string FirstNumberOfEmails { get; set; }

            public bool MailSendCopy { get; set; } = false;
            public string MailSendCopyTo { get; set; }
        }

      


        public class SMTP
        {
            public string From { get; set; }
            public string FromName { get; set; }
            public string Server { get; set; }
            public string User { get; set; }
            public string Password { get; set; }
            /// <summary>
            /// Parsed with int.Parse when the client is built.
            /// </summary>
            public string Port { get; set; }
            public bool EnableSSL { get; set; }

            public bool UseSendGrid { get; set; } = false;
            public string APIKey { get; set; }
            /// <summary>
            /// The full endpoint URL that the JSON request is posted to. The key is sent in a
            /// Bearer Authorization header.
            /// </summary>
            public string SendGridServer { get; set; }

            /// <summary>
            /// Milliseconds, as SmtpClient.Timeout expects. Only SMTPUtils.Send reads it; SendMail
            /// uses Constants.TimeOut.
            /// </summary>
            public int TimeOut { get; set; }
        }
    }
}
