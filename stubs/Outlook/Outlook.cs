// Stand-in for Outlook, the host program behind Microsoft.Office.Interop.Outlook: only the members
// AlveTro calls. Send writes the message as one text file into the folder named by the environment
// variable OUTLOOK_OUTBOX, and fails when it is not set.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlBodyFormat { olFormatUnspecified = 0, olFormatPlain = 1, olFormatHTML = 2, olFormatRichText = 3 }

    public class Application
    {
        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class MailItem
    {
        public Attachments Attachments { get; } = new Attachments();
        public Recipients Recipients { get; } = new Recipients();
        public string Subject { get; set; }
        public string HTMLBody { get; set; }
        public OlBodyFormat BodyFormat { get; set; }

        public void Send()
        {
            string outbox = Environment.GetEnvironmentVariable("OUTLOOK_OUTBOX");
            if (string.IsNullOrEmpty(outbox))
                throw new InvalidOperationException("Outlook is not available: OUTLOOK_OUTBOX is not set");

            StringBuilder message = new StringBuilder();
            message.AppendLine("To: " + string.Join("; ", Recipients.Names));
            message.AppendLine("Subject: " + Subject);
            foreach (string attachment in Attachments.Paths)
                message.AppendLine("Attachment: " + attachment);
            message.AppendLine();
            message.AppendLine(HTMLBody);
            Directory.CreateDirectory(outbox);
            File.WriteAllText(Path.Combine(outbox, Guid.NewGuid() + ".msg.txt"), message.ToString());
        }
    }

    public class Attachments
    {
        public List<string> Paths { get; } = new List<string>();

        /// <summary>
        /// Type, Position and DisplayName are ignored and the path is returned, where Outlook
        /// returns the new Attachment.
        /// </summary>
        public object Add(object Source, object Type, object Position, object DisplayName)
        {
            Paths.Add(Path.GetFullPath((string)Source));
            return Source;
        }
    }

    public class Recipients
    {
        public List<string> Names { get; } = new List<string>();

        public object Add(string Name)
        {
            Names.Add(Name);
            return Name;
        }
    }
}
