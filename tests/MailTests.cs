using System;
using System.IO;
using System.Linq;
using AlveTro.models;
using AlveTro.utils;
using CyraLio.utils;
using MimeKit;
using Newtonsoft.Json.Linq;
using Xunit;
using static AlveTro.classes.SignProcess.FileEventHandlerArgs;

namespace ZENVIRENAutoSign.Tests
{
    /// <summary>
    /// Against the stand-in servers that tests/run.sh starts (SMTP_PORT, SMTP_FOLDER, SENDGRID_PORT,
    /// SENDGRID_FOLDER) and the Outlook stand-in's OUTLOOK_OUTBOX.
    /// </summary>
    public class MailTests : IDisposable
    {
        /// <summary>
        /// These are read once, when the class is first used, so the variables must be set before
        /// that.
        /// </summary>
        static readonly string SmtpFolder = Environment.GetEnvironmentVariable("SMTP_FOLDER");
        static readonly string SendGridFolder = Environment.GetEnvironmentVariable("SENDGRID_FOLDER");
        static readonly string SendGridServer = "http://127.0.0.1:" + Environment.GetEnvironmentVariable("SENDGRID_PORT") + "/v3/mail/send";
        readonly string outbox = TestSupport.NewFolder();
        readonly Settings profile = TestSupport.NewProfile(TestSupport.NewFolder());
        readonly string pdf;

        public MailTests()
        {
            // Signing needs a reader that holds a card.
            Environment.SetEnvironmentVariable("PCSC_READERS", TestSupport.CARD_READER);
            Environment.SetEnvironmentVariable("OUTLOOK_OUTBOX", outbox);
            // SMTPUtils.smtp is static. It is reset before and after each test so nothing it holds
            // carries over between tests.
            SMTPUtils.smtp = null;
            ClearStandIns();
            profile.EmailSettings.MailSubject = "Signed";
            profile.EmailSettings.MailBody = "<p>Signed document</p>";
            profile.SMTPSettings = Smtp("secret");
            profile.SMTPSettings.APIKey = "test-key";
            profile.SMTPSettings.SendGridServer = SendGridServer;
            // The PDF text holds the three addresses the tests expect, in this order.
            pdf = TestSupport.MakePdf(Path.Combine(profile.DirectorySettings.Source, "a.pdf"), "To alice@one.example, bob@two.example and carol@three.example");
        }

        public void Dispose()
        {
            SMTPUtils.smtp = null;
        }

        static void ClearStandIns()
        {
            // Where skips folders that do not exist, including the null path of an unset variable.
            foreach (string folder in new[] { SmtpFolder, SendGridFolder }.Where(Directory.Exists))
                foreach (string file in Directory.GetFiles(folder))
                    File.Delete(file);
        }

        static Settings.SMTP Smtp(string password)
        {
            return new Settings.SMTP
            {
                Server = "127.0.0.1", Port = Environment.GetEnvironmentVariable("SMTP_PORT"), User = "tester@example.com",
                Password = password, From = "office@example.com", FromName = "Office", TimeOut = 10000
            };
        }

        static MimeMessage[] SmtpMessages()
        {
            // A missing SMTP folder gives no messages rather than an error.
            return Directory.Exists(SmtpFolder) ? Directory.GetFiles(SmtpFolder).Select(f => MimeMessage.Load(f)).ToArray() : new MimeMessage[0];
        }

        static string Recipients(MimeMessage message)
        {
            return string.Join(",", message.To.Mailboxes.Select(m => m.Address));
        }

        [Fact]
        public void OutlookMailsThePdfToItsAddresses()
        {
            SendMailStatus status = OutlookUtils.SendMail(pdf, profile);

            Assert.True(status.Success);
            string message = File.ReadAllText(Directory.GetFiles(outbox).Single());
            Assert.Contains("To: alice@one.example; bob@two.example; carol@three.example", message);
            Assert.Contains("Attachment: " + pdf, message);
            Assert.Contains("Subject: Signed", message);

            File.Delete(Directory.GetFiles(outbox).Single());
            // Ignore lists are comma-separated and may have spaces. Bob is dropped by domain and
            // Carol by address, leaving Alice.
            profile.EmailSettings.MailIgnoreDomains = "x.example, two.example";
            profile.EmailSettings.MailIgnoreEmails = "x@x.example, carol@three.example";
            Assert.True(OutlookUtils.SendMail(pdf, profile).Success);
            // The newline shows that nothing follows Alice on the To line.
            Assert.Contains("To: alice@one.example" + Environment.NewLine, File.ReadAllText(Directory.GetFiles(outbox).Single()));
        }

        [Fact]
        public void SmtpMailsThePdfToItsAddresses()
        {
            SendMailStatus status = SMTPUtils.SendMail(pdf, profile);

            Assert.True(status.Success);
            MimeMessage message = SmtpMessages().Single();
            Assert.Equal("alice@one.example,bob@two.example,carol@three.example", Recipients(message));
            Assert.EndsWith("a.pdf", message.Attachments.Single().ContentDisposition.FileName);
        }

        [Fact]
        public void SendGridMailsThePdfToTheFirstNumberOfAddresses()
        {
            // FirstNumberOfEmails is text. A value of 2 keeps Alice and Bob out of the three.
            profile.EmailSettings.SendToAllEmails = false;
            profile.EmailSettings.SendToFirstNumberOfEmails = true;
            profile.EmailSettings.FirstNumberOfEmails = "2";

            SendMailStatus status = SendGridUtils.SendMailAsync(pdf, profile).Result;

            Assert.True(status.Success);
            JObject request = JObject.Parse(File.ReadAllText(Directory.GetFiles(SendGridFolder).Single()));
            // Recipients go under personalizations[0].to, as in a SendGrid v3 request.
            Assert.Equal(new[] { "alice@one.example", "bob@two.example" }, request["personalizations"][0]["to"].Select(t => (string)t["email"]));
            Assert.Equal("a.pdf", (string)request["attachments"][0]["filename"]);
        }

        [Fact]
        public void RecipientRulesPickTheAddresses()
        {
            var cases = new Tuple<Action<Settings.Email>, string>[]
            {
                Tuple.Create<Action<Settings.Email>, string>(e => { }, "alice@one.example,bob@two.example,carol@three.example"),
                Tuple.Create<Action<Settings.Email>, string>(e => { e.SendToAllEmails = false; e.SendToFirstEmailOnly = true; }, "alice@one.example"),
                Tuple.Create<Action<Settings.Email>, string>(e => { e.SendToAllEmails = false; e.SendToFirstNumberOfEmails = true; e.FirstNumberOfEmails = "2"; }, "alice@one.example,bob@two.example"),
                Tuple.Create<Action<Settings.Email>, string>(e => e.MailIgnoreDomains = "TWO.example,x.example", "alice@one.example,carol@three.example"),
                Tuple.Create<Action<Settings.Email>, string>(e => e.MailIgnoreEmails = "carol@three.example", "alice@one.example,bob@two.example"),
                Tuple.Create<Action<Settings.Email>, string>(e => { e.MailSendCopy = true; e.MailSendCopyTo = "archive@example.com"; }, "alice@one.example,bob@two.example,carol@three.example,archive@example.com"),
            };
            foreach (var rule in cases)
            {
                Settings.Email email = profile.EmailSettings;
                // Each case starts from fresh Email settings with SendToAllEmails on and the same
                // subject and body, so earlier cases leave nothing behind.
                profile.EmailSettings = new Settings.Email { SendToAllEmails = true, MailSubject = email.MailSubject, MailBody = email.MailBody };
                rule.Item1(profile.EmailSettings);
                ClearStandIns();

                Assert.True(SMTPUtils.SendMail(pdf, profile).Success);
                Assert.Equal(rule.Item2, Recipients(SmtpMessages().Single()));
            }

            // With every send rule off there is no recipient, and the reason is NO_EMAILS.
            profile.EmailSettings.SendToAllEmails = false;
            Assert.Equal(SendMailStatus.REASON.NO_EMAILS, SMTPUtils.SendMail(pdf, profile).Reason);
        }

        [Fact]
        public void SingleMessageSendersDeliver()
        {
            Email email = new Email { MailTo = "dana@four.example", To = "dana@four.example", From = "office@example.com", Subject = "Hello", Body = "<p>Hi</p>" };

            Assert.True(SMTPUtils.Send(email, Smtp("secret")).Success);
            // MailKitIUtils.Send gives a plain bool, where SMTPUtils.Send gives a status.
            Assert.True(MailKitIUtils.Send(email, Smtp("secret")));
            Assert.True(SendGridUtils.SendSMTPSendGrid(SendGridServer, "test-key", email).Result);
            // A wrong key gives false and leaves no request file, which is why only one file is
            // expected below.
            Assert.False(SendGridUtils.SendSMTPSendGrid(SendGridServer, "wrong-key", email).Result);

            // There are two SMTP messages, one from SMTPUtils and one from MailKitIUtils.
            Assert.Equal(new[] { "dana@four.example", "dana@four.example" }, SmtpMessages().Select(Recipients));
            Assert.Single(Directory.GetFiles(SendGridFolder));
        }

        [Fact]
        public void RefusedLoginsSendNothing()
        {
            // A refused login is reported as AUTOMATION_ERROR for both SMTP and SendGrid, and no
            // message reaches the SMTP folder.
            profile.SMTPSettings.Password = "wrong";
            profile.SMTPSettings.APIKey = "wrong-key";

            Assert.Equal(SendMailStatus.REASON.AUTOMATION_ERROR, SMTPUtils.SendMail(pdf, profile).Reason);
            SendMailStatus sendGrid = SendGridUtils.SendMailAsync(pdf, profile).Result;
            Assert.False(sendGrid.Success);
            Assert.Equal(SendMailStatus.REASON.AUTOMATION_ERROR, sendGrid.Reason);
            Assert.Empty(SmtpMessages());
        }

        [Fact]
        public void SigningRunMovesMailedFilesToSentAndTheRestToNotSent()
        {
            profile.EmailSettings.SendSignedDocuments = true;
            profile.EmailSettings.UseOutlook = true;
            profile.EmailSettings.MailIgnoreDomains = "ignored.example";
            // There are three files: a.pdf with the usual addresses, one whose only address is in
            // an ignored domain, and one with no address.
            string source = profile.DirectorySettings.Source;
            TestSupport.MakePdf(Path.Combine(source, "ignored.pdf"), "To only@ignored.example");
            TestSupport.MakePdf(Path.Combine(source, "none.pdf"), "No address here");

            AlveTro.classes.SignProcess.FileEventHandlerArgs last;
            var events = TestSupport.Sign(profile, out last);

            // Both files without a usable address are signed but not sent, with reason NoEmails.
            Assert.Equal(Tuple.Create(STATUS.SentByMail, REASON.Success), events["a.pdf"]);
            Assert.Equal(Tuple.Create(STATUS.SignedNotSent, REASON.NoEmails), events["ignored.pdf"]);
            Assert.Equal(Tuple.Create(STATUS.SignedNotSent, REASON.NoEmails), events["none.pdf"]);
            // Three files are signed but TotalSigned is 2, because the mailed file counts only in
            // TotalSent.
            Assert.Equal(1, last.TotalSent);
            Assert.Equal(2, last.TotalSigned);
            // The mailed file lands in Sent with one signature, and Outlook receives one message.
            Assert.Equal(1, PDFUtils.GetTotalSignatures(Path.Combine(profile.DirectorySettings.Sent, "a.pdf")));
            Assert.Equal(2, Directory.GetFiles(profile.DirectorySettings.NotSent).Length);
            Assert.Single(Directory.GetFiles(outbox));
        }
    }
}
