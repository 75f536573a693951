using AlveTro.models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.IO;
using AlveTro.utils;
using AlveTro.classes;

namespace CyraLio.utils
{
   public class SMTPUtils
    {

        public static SmtpClient smtp { get; set; }
        /// <summary>
        /// Built-in defaults for Send. The SSL flag comes from Constants.SMTP_ENABLE_SSL.
        /// </summary>
        private static Settings.SMTP LoadSMTPSettings() {
            Settings.SMTP smtp = new Settings.SMTP();

            smtp.From = "support@mailer.example";
            smtp.Server = Constants.SMTP_SERVER;
            smtp.User = "support@mailer.example";
            smtp.Password = "SMTP_PASSWORD_PLACEHOLDER";
            smtp.Port = Constants.SMTP_PORT.ToString();

            smtp.EnableSSL = Constants.SMTP_ENABLE_SSL;
            smtp.TimeOut = Constants.TimeOut;
            return smtp;
        }
        /// <summary>
        /// Sends one message to Email.MailTo. When OtherSettings is given, it replaces the built-in
        /// settings entirely; single fields are not merged.
        /// </summary>
        public static SendMailStatus Send(Email Email, Settings.SMTP OtherSettings = null) {

            SendMailStatus sendmailstatus = new SendMailStatus();

            try {

                var SMTPSettings = LoadSMTPSettings();

                if(OtherSettings != null) {
                    SMTPSettings = OtherSettings;
                }


                using MailMessage message = new MailMessage();

                // From and Sender both use the login name, not the From field of the settings.
                message.From = new MailAddress(SMTPSettings.User, SMTPSettings.User);
                message.Sender = new MailAddress(SMTPSettings.User, SMTPSettings.User);
                message.To.Add(Email.MailTo);
                message.IsBodyHtml = Email.IsBodyHtml;
                message.Body = Email.Body;
                message.Subject = Email.Subject;

                // The port is held as text, so a non-numeric value throws and ends in the outer
                // catch as AUTOMATION_ERROR. Timeout is in milliseconds.
                using SmtpClient smtp = new SmtpClient(SMTPSettings.Server, int.Parse(SMTPSettings.Port));
                smtp.UseDefaultCredentials = false;
                smtp.Host = SMTPSettings.Server;
                smtp.Credentials = new NetworkCredential(SMTPSettings.User, SMTPSettings.Password);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

                // Specify whether your host accepts SSL connections
                smtp.EnableSsl = SMTPSettings.EnableSSL;
                smtp.Timeout = SMTPSettings.TimeOut;

                try {
                    smtp.Send(message);
                    sendmailstatus.Success = true;
                    sendmailstatus.Reason = SendMailStatus.REASON.SUCCESS;
                } catch (Exception ex2) {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, "Unable to send SMTP Message, see error " + ex2.Message);
                    ExceptionUtils.GetError(ex2);
                    sendmailstatus.Reason = SendMailStatus.REASON.AUTOMATION_ERROR;
                }

                return sendmailstatus;
            } catch {
                sendmailstatus.Reason = SendMailStatus.REASON.AUTOMATION_ERROR;
                return sendmailstatus;
            }
        }



        /// <summary>
        /// SMTP counterpart of SendMailAsync. It uses the same recipient selection and filtering,
        /// but sends through the shared SmtpClient.
        /// </summary>
        public static SendMailStatus SendMail(string file, Settings profile) {

            SendMailStatus sendMailStatus = new SendMailStatus();
            try {

                var extracted = EmailUtils.ExtractEmails(PDFUtils.ReadPdf(file));

                if (extracted.Count == 0) {
                    return sendMailStatus;
                }

                // The client is built once from the first profile and then reused. Later calls
                // with another server, port or login keep the first ones until smtp is set back to
                // null.
                if (smtp == null) {

                    smtp = new SmtpClient(profile.SMTPSettings.Server, int.Parse(profile.SMTPSettings.Port));
                    smtp.UseDefaultCredentials = false;
                    smtp.Host = profile.SMTPSettings.Server;
                    smtp.Credentials = new NetworkCredential(profile.SMTPSettings.User, profile.SMTPSettings.Password);
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;

                    // Specify whether your host accepts SSL connections
                    smtp.EnableSsl = profile.SMTPSettings.EnableSSL;
                    smtp.Timeout = Constants.TimeOut;

                }

                using MailMessage message = new MailMessage();
                message.From = new MailAddress(profile.SMTPSettings.From, profile.SMTPSettings.FromName);
                message.Sender = new MailAddress(profile.SMTPSettings.From, profile.SMTPSettings.FromName);

                message.IsBodyHtml = true;
                message.Body = profile.EmailSettings.MailBody;

                // There is no fallback text here, unlike the web path, so a null MailBody throws
                // and is reported as AUTOMATION_ERROR.
                message.Body = message.Body.Replace(Environment.NewLine, string.Empty);
                message.Body = message.Body.Replace(@"\r\n", string.Empty);
                message.Subject = profile.EmailSettings.MailSubject;

                var fileBytes = File.ReadAllBytes(file);
                var fileName = Path.GetFileName(file);
                // The attachment name shown to the recipient is the fixed prefix followed by the
                // file name.
                message.Attachments.Add(new Attachment(new MemoryStream(fileBytes), "מסמך חתום דיגיטלי: " + fileName));

                List<string> emails = new List<string>();
                if (profile.EmailSettings.SendToAllEmails) {
                    emails.AddRange(extracted);
                } else if (profile.EmailSettings.SendToFirstEmailOnly) {
                    emails.Add(extracted[0]);

                } else if (profile.EmailSettings.SendToFirstNumberOfEmails) {

                    for (int i = 0; i < extracted.Count; i++) {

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



                // Walks backwards for the same reason as in SendMailAsync: RemoveAt must not shift
                // entries not yet checked.
                for (int i = emails.Count - 1; i >= 0; i--) {

                    var email = emails[i];

                    if (EmailUtils.IsValidEmail(email)) {

                        var domain = EmailUtils.GetDomain(email);
                        if (excludeDomains.Count(s => s.ToLower() == domain.ToLower()) > 0) {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "קובץ " + file + "הוסר מייל " + emails[i] + ", נמצא ברשימת הדומיין להתעלמות");
                            emails.RemoveAt(i);
                        } else if (excludeEmails.Count(s => s.ToLower() == email.ToLower()) > 0) {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "קובץ " + file + "הוסר מייל " + emails[i] + ", נמצא ברשימת המיילים להתעלמות");
                            emails.RemoveAt(i);
                        }

                    } else {

                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "קובץ " + file + "הוסר מייל " + emails[i] + ", מייל לא תקין");
                        emails.RemoveAt(i);
                    }


                }

                if (emails.Count == 0) {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARNING, "לא נותרו מיילים לשליחה לאחר ניפוי באמצעות דומיין/רשימת החרגה");
                    sendMailStatus.Reason = SendMailStatus.REASON.NO_EMAILS;
                    return sendMailStatus;
                }

                // A malformed address makes Add throw FormatException. The outer catch takes it,
                // so no mail goes out.
                foreach (var email in emails) {
                    message.To.Add(email);
                }

                // Here the copy address is added after the extracted ones, the reverse of the web
                // path.
                if (profile.EmailSettings.MailSendCopy) {
                    message.To.Add(profile.EmailSettings.MailSendCopyTo);
                }

                // Send the email.
                try {
                    smtp.Send(message);
                    sendMailStatus.Success = true;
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

    }

}
