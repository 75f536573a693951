/*
 * Turns a PDF into an outgoing Outlook message. SendMail reads the PDF text, extracts addresses,
 * narrows them by the profile's send mode, drops invalid and ignored ones, then builds a mail item
 * through Outlook COM interop with the PDF and an optional extra attachment and sends it. The
 * outcome comes back as a SendMailStatus whose Reason is NO_EMAILS, SUCCESS or AUTOMATION_ERROR.
 * The other methods launch Outlook, check for a running OUTLOOK process, or have empty bodies.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using AlveTro.models;
using CyraLio.models;
using CyraLio.utils;

namespace AlveTro.utils
{
    public partial class OutlookUtils
    {
        /// <summary>
        /// Every exception, including a PDF that cannot be read, is caught below and reported as
        /// AUTOMATION_ERROR.
        /// </summary>
        public static SendMailStatus SendMail(string file, models.Settings profile)
        {
            // Success is set to true only on the path that reaches msg.Send.
            SendMailStatus sendMailStatus = new SendMailStatus();
            try
            {
                string text = PDFUtils.ReadPdf(file);
                List<string> emails = EmailUtils.ExtractEmails(text);

                if (emails.Count == 0)
                {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "קובץ " + file + "לא פוענחו מיילים מקובץ ה PDF");
                    sendMailStatus.Reason = SendMailStatus.REASON.NO_EMAILS;
                    return sendMailStatus;
                }

                //Email destination according to the configuration in the Profile section
                List<string> emailsToSend = new List<string>();
                // The modes are checked in this order and only the first one set applies; if none
                // is set the list stays empty and the later check returns NO_EMAILS. With
                // FirstNumberOfEmails "2" and five addresses, only the first two are kept; a
                // non-numeric value throws and ends as AUTOMATION_ERROR.
                if (profile.EmailSettings.SendToAllEmails) emailsToSend.AddRange(emails);
                else if (profile.EmailSettings.SendToFirstEmailOnly) emailsToSend.Add(emails[0]);
                else if (profile.EmailSettings.SendToFirstNumberOfEmails)
                {                    
                    for (int i = 0; i < emails.Count; i++)
                        if (i < int.Parse(profile.EmailSettings.FirstNumberOfEmails)) emailsToSend.Add(emails[i]);
                }

                //Check domain and emails to ignore
                   
                List<string> domainIgnoreList = new List<string>();                    
                List<string> emailIgnoreList = new List<string>();                    
                // Ignored addresses are split on commas and trimmed, and are later compared
                // case-insensitively.
                if(!string.IsNullOrEmpty(profile.EmailSettings.MailIgnoreEmails)) emailIgnoreList = profile.EmailSettings.MailIgnoreEmails.Split(',').Select(s => s.Trim()).ToList();
                // Entries are trimmed, then must match exactly (ignoring case), so "x.com, y.com"
                // ignores both domains.
                if (!string.IsNullOrEmpty(profile.EmailSettings.MailIgnoreDomains)) domainIgnoreList = profile.EmailSettings.MailIgnoreDomains.Split(',').Select(s => s.Trim()).ToList();

                //Remove invalid emails and ifnore per domain or email address 
                for (int i = emailsToSend.Count - 1; i >= 0; i--)
                {
                    // The loop walks backwards so that RemoveAt never shifts an entry that has not
                    // been visited yet.
                    string email = emailsToSend[i];
                    if (EmailUtils.IsValidEmail(email))
                    {
                        string domain = EmailUtils.GetDomain(email);
                        // The domain list is checked first, so an address on both lists is logged
                        // as a domain removal.
                        if (domainIgnoreList
                            .Where(s => s.ToLower() == domain.ToLower()).Count() > 0)
                        {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "קובץ "+ file + "הוסר מייל "+ emailsToSend[i] + ", נמצא ברשימת הדומיין להתעלמות");
                            emailsToSend.RemoveAt(i);
                        }
                        else if (emailIgnoreList
                            .Where(s => s.ToLower() == email.ToLower()).Count() > 0)
                        {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "קובץ "+ file + "הוסר מייל "+emailsToSend[i] + ", נמצא ברשימת המיילים להתעלמות");
                            emailsToSend.RemoveAt(i);
                        }                        

                    }
                    else
                    {
                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "קובץ "+ file + "הוסר מייל "+emailsToSend[i] + ", מייל לא תקין");
                        emailsToSend.RemoveAt(i);                        
                    }
                }

                // Reached when every selected address was invalid or ignored.
                if (emailsToSend.Count == 0)
                {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "לא נותרו מיילים לשליחה לאחר ניפוי באמצעות דומיין/רשימת החרגה");
                    sendMailStatus.Reason = SendMailStatus.REASON.NO_EMAILS;
                    return sendMailStatus;
                }

               // Creating the Application object needs Outlook installed for COM interop.
               Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application();
                MailItem msg = (MailItem)app.CreateItem(OlItemType.olMailItem);

                if (File.Exists(file)) msg.Attachments.Add(file, Type.Missing, Type.Missing, Type.Missing);

                // A configured extra attachment whose path does not exist is skipped without a log
                // entry.
                if (!string.IsNullOrEmpty(profile.EmailSettings.Attachment))
                {
                    if (File.Exists(profile.EmailSettings.Attachment))
                    {
                        msg.Attachments.Add(profile.EmailSettings.Attachment, Type.Missing, Type.Missing, Type.Missing);
                    }
                }


                msg.Subject = profile.EmailSettings.MailSubject;

                //Create body with html tags
                msg.HTMLBody = profile.EmailSettings.MailBody;

                //Remove line breaks because Outlook prints them instead of rendering them
                msg.HTMLBody = msg.HTMLBody.Replace(Environment.NewLine, string.Empty);
                // This removes the literal four characters backslash, r, backslash, n, as typed
                // into the settings, while the line above removes real line breaks.
                msg.HTMLBody = msg.HTMLBody.Replace("\\r\\n", string.Empty);
                msg.BodyFormat = OlBodyFormat.olFormatHTML;

                foreach (string em in emailsToSend) msg.Recipients.Add(em);
                // The copy address is added like the extracted ones and is not checked against
                // validity or the ignore lists.
                if (profile.EmailSettings.MailSendCopy) msg.Recipients.Add(profile.EmailSettings.MailSendCopyTo);
                
                msg.Send();

                sendMailStatus.Success = true;                
                sendMailStatus.Reason = SendMailStatus.REASON.SUCCESS;
                return sendMailStatus;
            }
            catch (System.Exception e)
            {
                Error error = ExceptionUtils.GetError(e);
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, error.GetFriendlyDescription());
                sendMailStatus.Reason = SendMailStatus.REASON.AUTOMATION_ERROR;
                return sendMailStatus;
            }
        }

        /// <summary>
        /// Launches Outlook by name through the shell and waits a fixed two seconds; failures are
        /// logged, not thrown.
        /// </summary>
        public static void StartOutlook()
        {
            try
            {                
                System.Diagnostics.Process.Start("OUTLOOK");                
                Thread.Sleep(2000);

            }catch(System.Exception e)
            {
                Error error = ExceptionUtils.GetError(e);
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, error.GetFriendlyDescription());
            }
        }
        public static void CloseOutlook()
        {
        }
        /// <summary>
        /// True when at least one process named OUTLOOK is running; any exception while listing
        /// processes gives false.
        /// </summary>
        public static bool ProcessExists()
        {
            try {
                var p = Process.GetProcessesByName("OUTLOOK");
                if (p.Length > 0) return true;
                return false;
            }catch
            {
                return false;
            }
            
        }
        public static bool CloseAllProcesses(int stop)
        {
            return true;
        }
        
    }
}
