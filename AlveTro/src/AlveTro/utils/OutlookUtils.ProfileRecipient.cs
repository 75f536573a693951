/*
 * Sends one signed PDF through the local Outlook application to the profile's To address plus
 * every address found in the PDF's own text. SearchEmails extracts the text, pulls addresses out
 * with a regex helper and drops those on the profile's exclude list. SendMail then builds a
 * plain-text message with the profile's sender, subject and body, attaches the file and sends it.
 * The returned SendMailStatus is what Sign uses to choose between the Sent and NotSent folders.
 */
using Microsoft.Office.Interop.Outlook;
using CyraLio.utils;
using AlveTro.models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveTro.utils
{
    public partial class OutlookUtils
    {
        /// <summary>
        /// Never throws: any exception becomes Success false with AUTOMATION_ERROR, while finding
        /// no addresses returns NO_EMAILS before the message is addressed, leaving the created item
        /// unsent.
        /// </summary>
        public static SendMailStatus SendMail(string filePath, Settings Profile)
        {
            SendMailStatus result = new SendMailStatus();

            try
            {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Preparing Mail using outlook");

                // The Outlook object and mail item are created before the address search, so an
                // Outlook failure reports AUTOMATION_ERROR even for a PDF with no addresses.
                Microsoft.Office.Interop.Outlook.Application outlook = new Microsoft.Office.Interop.Outlook.Application();

                MailItem mail = outlook.CreateItem(OlItemType.olMailItem);

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Search for Emails inside the document");

                // SearchEmails catches its own errors and returns an empty array, so an unreadable
                // PDF is reported as NO_EMAILS rather than as an automation error.
                string[] emails = SearchEmails(filePath, Profile);

                foreach (string emailItem in emails)
                {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, emailItem);
                }

                if (emails.Length == 0)
                {
                    result.Success = false;

                    result.Reason = SendMailStatus.REASON.NO_EMAILS;

                    return result;
                }

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Set from:" + Profile.EmailSettings.From);
                // Sent-on-behalf name and Sender both come from the profile, so the From settings
                // must hold a name Outlook accepts. A new item has no Sender yet, and then the
                // sent-on-behalf name alone names the sender.
                mail.SentOnBehalfOfName = Profile.EmailSettings.From;

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, $"Set from: Address{Profile.EmailSettings.FromAddress}, Display Name: {Profile.EmailSettings.From}");
                if (mail.Sender != null)
                {
                    mail.Sender.Address = Profile.EmailSettings.FromAddress;
                    mail.Sender.DisplayName = Profile.EmailSettings.From;
                }

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Set to: " + Profile.EmailSettings.To);
                Recipients recipients = (Recipients)mail.Recipients;
                // The return value of Resolve is not checked, so an unresolved name is not
                // rejected at this point.
                Recipient recipient = (Recipient)recipients.Add(Profile.EmailSettings.To);
                recipient.Resolve();

               
                // Every address found in the PDF goes into the same recipient collection as the To
                // address.
                foreach (string cc in emails)
                {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Set CC: " + cc);
                    Recipients ccRecipients = (Recipients)mail.Recipients;
                    Recipient ccRecipient = (Recipient)ccRecipients.Add(cc);
                    ccRecipient.Resolve();
                }

                mail.Subject = Profile.EmailSettings.Subject;

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Set Subject: " + Profile.EmailSettings.Subject);

                mail.Body = Profile.EmailSettings.Body;

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Set Body: " + Profile.EmailSettings.Body);

                mail.BodyFormat = OlBodyFormat.olFormatPlain;

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Set Body Format");

                Attachments attachments = mail.Attachments;

                // olByValue embeds a copy of the file at position 1, with the bare file name as
                // the attachment's display name.
                attachments.Add(filePath, OlAttachmentType.olByValue, 1, System.IO.Path.GetFileName(filePath));

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Add File path to attachment" + filePath);

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Sending Mail..");

                mail.Send();
                // Success is set only after Send returns without throwing.
                result.Success = true;
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Mail Sent");
            }
            catch (System.Exception ex)
            {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);

                result.Success = false;

                result.Reason = SendMailStatus.REASON.AUTOMATION_ERROR;
            }

            return result;
        }

        /// <summary>
        /// With EmailSettings null, every found address is kept; otherwise an address is dropped
        /// when ExcludeEmails.Contains reports it. Any exception yields an empty array.
        /// </summary>
        private static string[] SearchEmails(string filePath, Settings Profile)
        {
            try
            {
                List<string> result = new List<string>();

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Fetch text from the file:" + filePath);

                string content = PDFUtils.FetchText(filePath);

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Parse with regex to find emails");

                var emails = RegexUtils.ParseEmails(content);

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Found emails: " + String.Join(",", emails));

                //check the exclude emails
                if (Profile.EmailSettings != null)
                {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Filter only emails that are not in the exclude list.");
                    foreach (string excludeEmail in Profile.EmailSettings.ExcludeEmails)
                    {
                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, $"Exclude email: {excludeEmail}");
                    }

                    result = emails.Where(s => !Profile.EmailSettings.ExcludeEmails.Contains(s)).ToList();
                }
                else
                    result = new List<string>(emails);

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Found emails total:" + result.Count);

                return result.ToArray();

            }
            catch (System.Exception ex)
            {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);

                return new string[] { };
            }
        }
    }
}
