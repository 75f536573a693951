/*
 * Sends one HTML message through SMTP with MailKit, using From, MailTo, Subject and Body from the
 * Email model and the server, port and credentials from the SMTP settings. It connects,
 * authenticates, sends and disconnects in that order inside a using block that disposes the
 * client.
 */
using System;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using AlveTro.models;
using System.Net;
using System.Net.Mail;

namespace AlveTro.utils
{
    public class MailKitIUtils
    {
        /// <summary>
        /// It sets the process-wide ServicePointManager protocol list before building the message.
        /// </summary>
        public static bool Send(Email email, Settings.SMTP smtpSettings)
        {
            //http://kb.symantec.com/details/v89557
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                | SecurityProtocolType.Tls11
                | SecurityProtocolType.Tls12;

            MimeMessage mimeMessage = new MimeMessage();
            mimeMessage.From.Add(new MailboxAddress(email.From, email.From));
            mimeMessage.To.Add(new MailboxAddress(email.MailTo, email.MailTo));
            mimeMessage.Subject = email.Subject;
            mimeMessage.Body = new TextPart(MimeKit.Text.TextFormat.Html) { Text = email.Body };

            using (var client = new MailKit.Net.Smtp.SmtpClient())
            {
                // Port is text and Int32.Parse throws on a non-numeric value;
                // SecureSocketOptions.Auto lets MailKit pick SSL or STARTTLS from the connection.
                client.Connect(smtpSettings.Server, Int32.Parse(smtpSettings.Port), SecureSocketOptions.Auto);
                client.Authenticate(smtpSettings.User, smtpSettings.Password);
                client.Send(mimeMessage);
                client.Disconnect(true);
            }

            // Any failure above is thrown, never returned, so the result is true whenever the
            // method returns.
            return true;

        }
    }
}
