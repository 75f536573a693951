using AlveTro.classes;
using AlveTro.utils;
using AlveTro.models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;

namespace CyraLio.utils
{
   public class SendGridUtils
    {
        public static SmtpClient smtp { get; set; }

        /// <summary>
        /// Sends to the single address in email.To, with no attachment. A non-success HTTP status
        /// returns false rather than throwing. Network errors pass up to the caller.
        /// </summary>
        public static async Task<bool> SendSMTPSendGrid(string sendGridEndpoint, string sendGridApiKey, Email email) {

            var emailData = new
            {
                personalizations = new[]
                {
                    new
                    {
                        to = new[]
                        {
                            new
                            {
                                email = email.To
                            }
                        },
                        subject = email.Subject
                    }
                },
                from = new
                {
                    email = email.From
                },
                content = new[]
                {
                    new
                    {
                        type = "text/html",
                        value = email.Body
                    }
                },
               
            };
            // Convert the email data to JSON
            string emailJson = Newtonsoft.Json.JsonConvert.SerializeObject(emailData);

            // Create an HttpClient
            using (HttpClient client = new HttpClient())
            {
                // Set the API key in the HTTP headers
                client.DefaultRequestHeaders.Add("Authorization", "Bearer " + sendGridApiKey);

                // Make a POST request to the SendGrid API
                HttpResponseMessage response = await client.PostAsync(sendGridEndpoint, new StringContent(emailJson, Encoding.UTF8, "application/json"));

                return response.IsSuccessStatusCode;
            }

        }

        /// <summary>
        /// Reads recipients from the PDF text, filters them, then posts the file as an attachment.
        /// Every failure is reported through the returned status, not thrown.
        /// </summary>
        public static async Task<SendMailStatus> SendMailAsync(string file, Settings profile) {

            SendMailStatus sendMailStatus = new SendMailStatus();
            try {

                var extracted = EmailUtils.ExtractEmails(PDFUtils.ReadPdf(file));

                // If the PDF holds no addresses, the default status is returned, and its Reason is
                // already NO_EMAILS.
                if (extracted.Count == 0) {
                    return sendMailStatus;
                }

                Email email = new Email();
                email.From = profile.SMTPSettings.From;
                email.Body = profile.EmailSettings.MailBody;

                // Falls back to a fixed text when the configured body is null or empty, so the
                // Replace calls below never see null.
                if(string.IsNullOrEmpty(email.Body)) {
                    email.Body = "Email from AlveTro";
                }
                // Removes real line breaks and also the literal four-character text \r\n.
                email.Body = email.Body.Replace(Environment.NewLine, string.Empty);
                email.Body = email.Body.Replace(@"\r\n", string.Empty);


                email.Subject = profile.EmailSettings.MailSubject;
                if(string.IsNullOrEmpty(email.Subject)) {
                    email.Subject = "Email from AlveTro";
                }

                // The whole file is read into memory and Base64-encoded, which grows it by about a
                // third: a 3 MB PDF becomes about 4 MB of JSON text.
                var fileBytes = File.ReadAllBytes(file);
                var base64FileContent = Convert.ToBase64String(fileBytes);
                var fileName = Path.GetFileName(file);

                List<string> emails = new List<string>();
                // Only the first true selection flag applies. If none is set, the list stays empty
                // and the method ends with NO_EMAILS below.
                if (profile.EmailSettings.SendToAllEmails) {
                    emails.AddRange(extracted);
                } else if (profile.EmailSettings.SendToFirstEmailOnly) {
                    emails.Add(extracted[0]);

                } else if (profile.EmailSettings.SendToFirstNumberOfEmails) {

                    // A missing or non-numeric FirstNumberOfEmails throws here and is reported as
                    // AUTOMATION_ERROR by the outer catch.
                    for(int i = 0; i < extracted.Count; i++) {

                        if (i >= int.Parse(profile.EmailSettings.FirstNumberOfEmails)) {
                            continue;
                        }
                        emails.Add(extracted[i]);
                    }
                }

                List<string> excludeEmails = new List<string>();
                List<string> excludeDomains = new List<string>();
                if (!string.IsNullOrEmpty(profile.EmailSettings.MailIgnoreEmails)) {
                    excludeEmails = profile.EmailSettings.MailIgnoreEmails.Split(',').Select(s => s.Trim()).ToList();
                }
                if (!string.IsNullOrEmpty(profile.EmailSettings.MailIgnoreDomains)) {
                    excludeDomains = profile.EmailSettings.MailIgnoreDomains.Split(',').Select(s => s.Trim()).ToList();
                }



                // Walks backwards so RemoveAt never shifts an entry that has not been checked yet.
                for (int i = emails.Count -1; i >= 0; i--) {

                    var item = emails[i];

                    if (EmailUtils.IsValidEmail(item)) {

                        var domain = EmailUtils.GetDomain(item);
                        // A domain entry must equal the domain from GetDomain, ignoring case.
                        // Partial domains do not match.
                        if (excludeDomains.Count(s => s.ToLower() == domain.ToLower()) > 0) {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "קובץ " + file + "הוסר מייל " + emails[i] + ", נמצא ברשימת הדומיין להתעלמות");
                            emails.RemoveAt(i);
                        } else if (excludeEmails.Count(s => s.ToLower() == item.ToLower()) > 0) {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "קובץ " + file + "הוסר מייל " + emails[i] + ", נמצא ברשימת המיילים להתעלמות");
                            emails.RemoveAt(i);
                        }

                    } else {

                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "קובץ " + file + "הוסר מייל " + emails[i] + ", מייל לא תקין");
                        emails.RemoveAt(i);
                    }


                }

                if(emails.Count == 0) {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "לא נותרו מיילים לשליחה לאחר ניפוי באמצעות דומיין/רשימת החרגה");
                    sendMailStatus.Reason = SendMailStatus.REASON.NO_EMAILS;
                    return sendMailStatus;
                }

                // The copy address goes first in the recipient list, ahead of the extracted ones.
                if (profile.EmailSettings.MailSendCopy) {
                    email.ToList.Add(profile.EmailSettings.MailSendCopyTo);
                }

                email.ToList.AddRange(emails);

                try {
                    var attachment = profile.EmailSettings.Attachment;
                    // The extra attachment is optional. An empty path, or a file that does not
                    // exist, sends only the PDF.
                    if (!string.IsNullOrEmpty(attachment) && File.Exists(attachment)) {
                        var attachmentBytes = File.ReadAllBytes(attachment);
                        var base64AttachmentContent = Convert.ToBase64String(attachmentBytes);
                        var attachmentName = Path.GetFileName(attachment);
                        sendMailStatus.Success = SendSMTPSendGrid(profile.SMTPSettings.SendGridServer, profile.SMTPSettings.APIKey, email, base64FileContent, fileName, base64AttachmentContent, attachmentName);
                    } else {
                        sendMailStatus.Success = SendSMTPSendGrid(profile.SMTPSettings.SendGridServer, profile.SMTPSettings.APIKey, email, base64FileContent, fileName);
                    }
                    if (!sendMailStatus.Success) throw new Exception("SendGrid did not accept the message");
                    sendMailStatus.Reason = SendMailStatus.REASON.SUCCESS;
                    return sendMailStatus;
                } catch (Exception ex2) {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, "Unable to send SMTP Message, see error " + ex2.Message);
                    ExceptionUtils.GetError(ex2);
                    sendMailStatus.Reason = SendMailStatus.REASON.AUTOMATION_ERROR;
                    return sendMailStatus;
                }

            } catch (Exception ex) {

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ExceptionUtils.GetError(ex).GetFriendlyDescription());
                sendMailStatus.Reason = SendMailStatus.REASON.AUTOMATION_ERROR;
                return sendMailStatus;
            }
        }

        /// <summary>
        /// All recipients share one personalization, so a single message goes to the whole list
        /// together. Exceptions are logged and turned into false.
        /// </summary>
        private static bool SendSMTPSendGrid(string sendGridEndpoint, string sendGridApiKey, Email email, string base64FileContent, string fileName) {
            try {
                var emailData = new
                {
                    personalizations = new[]
                    {
                        new
                        {
                            to = email.ToList.Select(s => new { email = s }).ToArray(),
                            subject = email.Subject
                        }
                    },
                    from = new
                    {
                        email = email.From
                    },
                    content = new[]
                    {
                        new
                        {
                            type = "text/html",
                            value = email.Body
                        }
                    },
                    attachments = new[]
                    {
                        new
                        {
                            // The PDF is sent with a generic binary content type, not a PDF type.
                            content = base64FileContent,
                            filename = fileName,
                            type = "application/octet-stream",
                            disposition = "attachment"
                        }
                    }
                };

                string emailJson = Newtonsoft.Json.JsonConvert.SerializeObject(emailData);

                using (HttpClient client = new HttpClient()) {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + sendGridApiKey);
                    HttpResponseMessage response = client.PostAsync(sendGridEndpoint, new StringContent(emailJson, Encoding.UTF8, "application/json")).Result;
                    return response.IsSuccessStatusCode;
                }
            } catch (Exception ex) {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
                return false;
            }
        }

        /// <summary>
        /// Same request as the overload above, with the configured extra file as a second
        /// attachment after the PDF.
        /// </summary>
        private static bool SendSMTPSendGrid(string sendGridEndpoint, string sendGridApiKey, Email email, string base64FileContent, string fileName, string base64FileContent2, string fileName2) {
            try {
                var emailData = new
                {
                    personalizations = new[]
                    {
                        new
                        {
                            to = email.ToList.Select(s => new { email = s }).ToArray(),
                            subject = email.Subject
                        }
                    },
                    from = new
                    {
                        email = email.From
                    },
                    content = new[]
                    {
                        new
                        {
                            type = "text/html",
                            value = email.Body
                        }
                    },
                    attachments = new[]
                    {
                        new
                        {
                            content = base64FileContent,
                            filename = fileName,
                            type = "application/octet-stream",
                            disposition = "attachment"
                        },
                        new
                        {
                            content = base64FileContent2,
                            filename = fileName2,
                            type = "application/octet-stream",
                            disposition = "attachment"
                        }
                    }
                };

                string emailJson = Newtonsoft.Json.JsonConvert.SerializeObject(emailData);

                using (HttpClient client = new HttpClient()) {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + sendGridApiKey);
                    HttpResponseMessage response = client.PostAsync(sendGridEndpoint, new StringContent(emailJson, Encoding.UTF8, "application/json")).Result;
                    return response.IsSuccessStatusCode;
                }
            } catch (Exception ex) {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
                return false;
            }
        }


    }
}
