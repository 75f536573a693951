/*
 * Works with the ZENVIRENPrinter signing tool through its pidprinter.ini file and its action
 * executable. GetSmartCards builds a name-to-fields map from the ini's card list.
 * UpdateCurrentCard looks up the profile's card in classes.Globals.Cards and writes that card's
 * fields back into the ini as the active signer. Sign runs the executable on a PDF and judges
 * success by the PDF's signature count.
 */
using CyraLio.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AlveTro.utils
{
    public class ZENVIRENPrinterUtils
    {
        private const string SIGN_ACTION = @"C:\ZENVIRENPrinter\ZENVIRENPrinterAction.exe";

        public static Dictionary<string,string[]> GetSmartCards(string path)
        {            
            string filePath = Path.Combine(path, "pidprinter.ini");            
            Dictionary<string, string[]> retValue = new Dictionary<string, string[]>();
            INIFileUtils ini = new INIFileUtils(filePath);
            var value =  ini.IniReadValue("Sign", "Certificates List");
            // Cards are separated by '|' and fields by ',', e.g.
            // "cardA,certA,snA,pinA|cardB,certB,snB,pinB" gives keys cardA and cardB, each mapped
            // to all four fields.
            foreach (string delimStr in value.Split('|'))
            {
                //Card Name, Certificate, SN, Pin
                string[] values = delimStr.Split(',');
                string cardName = values[0];
                // When a card name repeats, the first entry wins.
                if (!retValue.ContainsKey(cardName)) retValue.Add(cardName, values);
            }

            return retValue;
        }       

        public static List<string> GetSmartCardDetails(string cardName)
        {

            // Only an empty card store is reported with this message; the lookup below is left to
            // the collection's own behavior.
            if (classes.Globals.Cards.Count == 0) throw new Exception("לא מוגדרים כרטיסים באף פרופיל");
            
            return classes.Globals.Cards[cardName].ToList();
        }
        

        public static bool Sign(string file)
        {
            try
            {
                // The tool's exit result is not read; success means the count grew, e.g. 0 before
                // and 1 after gives true, while equal counts, including 0 from an unreadable file,
                // give false.
                var sigCountBefore = PDFUtils.GetTotalSignatures(file);

                // The path is quoted so a path with spaces stays one argument.
                string actionArgument = string.Format("-s \"{0}\" ", file);                
                SysUtils.OpenProcess(SIGN_ACTION, actionArgument, true);                

                var sigCountAfter = PDFUtils.GetTotalSignatures(file);
                return sigCountAfter > sigCountBefore;
            }catch
            {
                return false;
            }
        }


        public static void UpdateCurrentCard(models.Settings profile)
        {
            try
            {
                string filePath = Path.Combine(profile.SignSettings.SignAppPath, "pidprinter.ini");
                INIFileUtils ini = new INIFileUtils(filePath);
                // Field order follows GetSmartCards: 0 card name, 1 certificate, 2 serial number,
                // 3 PIN; fewer than four fields throws below.
                List<string> values = GetSmartCardDetails(profile.ProfileSettings.CardName);

                if (values == null || values.Count < 4) throw new Exception("הגדרות לא תקינות בתוכנה ZENVIRENPrinter בכרטיס לפרופיל זה");

                ini.IniWriteValue("Sign", "Certificate", values[1]);
                ini.IniWriteValue("Sign", "SerialNumber", values[2]);
                ini.IniWriteValue("Sign", "SignName", values[0]);
                ini.IniWriteValue("Sign", "PIN", values[3]);
                // The serial number is written both to Sign and to Common.
                ini.IniWriteValue("Common", "SN", values[2]);

            }
            catch (Exception e)
            {
                // Every failure is only logged at DEBUG level and the caller is not told the ini
                // was left unchanged.
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.DEBUG, "Unabe to ppdate current card from the current profile: " + profile.ProfileSettings.Name + ",see error: " + e.Message);
            }
        }        
    }
}
