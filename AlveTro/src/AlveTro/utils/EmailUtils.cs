/*
 * Pulls address-like strings out of free text with a regular expression, and checks or splits
 * single addresses by parsing them with System.Net.Mail.MailAddress. ExtractEmails is loose on
 * purpose, so its output can still hold strings that IsValidEmail rejects; OutlookUtils.SendMail
 * runs each extracted address through IsValidEmail and then GetDomain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using AlveTro.models;
using CyraLio.utils;

namespace AlveTro.utils
{
    public class EmailUtils
    {
        public static List<string> ExtractEmails(string data)
        {
            List<string> Emails = new List<string>();
            Regex regex = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*",
            RegexOptions.IgnoreCase);
            MatchCollection matches = regex.Matches(data);
            foreach (Match match in matches)
            {
                Emails.Add(match.Value);
            }
            //Return emails without duplicates
            if (Emails.Count > 0)
            {
                Emails = Emails.Distinct().ToList();
            }

            return Emails;
        }

        public static bool IsValidEmail(string email)
        {
            
            // A null argument makes Trim throw here, outside the try, so the exception reaches the
            // caller.
            string emailToCheck = email.Trim();
            //Check if the email ends with a dot which is a common mistake
            if (emailToCheck.EndsWith(".")) return false;
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Address == emailToCheck;
            }
            catch
            {
                return false;
            }
        }

        public static string GetDomain(string email)
        {
            string emailToCheck = email.Trim();
            //Check if the email ends with a dot which is a common mistake
            if (emailToCheck.EndsWith(".")) return string.Empty;
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return addr.Host;
            }
            catch
            {
                return string.Empty;
            }
        }
    }
}
