using System.Collections.Generic;

namespace AlveTro.models
{
    /// <summary>
    /// Each sender reads a different recipient field: MailTo in SMTPUtils.Send, To in the
    /// single-recipient web send, and ToList in SendMailAsync.
    /// </summary>
    public class Email
    {
        public string MailTo { get; set; }
        public string MailAttachment { get; set; }

        public string Subject { get; set; }
        public string Body { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public List<string> ToList { get; set; } = new List<string>();

        public bool IsBodyHtml { get; set; } = true;
    }
}
