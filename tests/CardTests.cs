using System;
using System.IO;
using AlveTro.classes;
using AlveTro.models;
using AlveTro.utils;
using CyraLio.utils;
using Xunit;

namespace ZENVIRENAutoSign.Tests
{
    public class CardTests : IDisposable
    {
        readonly string folder = TestSupport.NewFolder();
        readonly string ini;

        /// <summary>
        /// Each test gets its own folder and its own pidprinter.ini.
        /// </summary>
        public CardTests()
        {
            ini = Path.Combine(folder, "pidprinter.ini");
            // Entries are name, certificate, serial number and PIN. Card A appears twice so the
            // duplicate rule can be tested.
            File.WriteAllLines(ini, new[]
            {
                "[Common]", "SN=1", "Language=he", "",
                "[Sign]", "Certificates List=Card A,Cert A,111,1234|Card B,Cert B,222,5678|Card A,Other,333,0000",
                "Certificate=old", "", "[Email]", "Subject=Signed"
            });
        }

        public void Dispose()
        {
            // Globals.Cards is static, so it is cleared after each test and no test sees another's
            // cards.
            Globals.Cards.Clear();
        }

        [Fact]
        public void CardsAreParsedAndARepeatedNameKeepsTheFirst()
        {
            var cards = ZENVIRENPrinterUtils.GetSmartCards(folder);

            // Of the two Card A entries, only the first is kept.
            Assert.Equal(new[] { "Card A", "Card B" }, cards.Keys);
            Assert.Equal(new[] { "Card A", "Cert A", "111", "1234" }, cards["Card A"]);
        }

        [Fact]
        public void ProfileCardIsWrittenAndOtherLinesKept()
        {
            Globals.Cards = ZENVIRENPrinterUtils.GetSmartCards(folder);
            Settings profile = new Settings();
            profile.SignSettings.SignAppPath = folder;
            profile.ProfileSettings.CardName = "Card B";

            ZENVIRENPrinterUtils.UpdateCurrentCard(profile);

            INIFileUtils file = new INIFileUtils(ini);
            Assert.Equal("Cert B", file.IniReadValue("Sign", "Certificate"));
            Assert.Equal("222", file.IniReadValue("Sign", "SerialNumber"));
            Assert.Equal("Card B", file.IniReadValue("Sign", "SignName"));
            Assert.Equal("5678", file.IniReadValue("Sign", "PIN"));
            // SN under Common follows the card serial. Unrelated keys and sections stay as they
            // were.
            Assert.Equal("222", file.IniReadValue("Common", "SN"));
            Assert.Equal("he", file.IniReadValue("Common", "Language"));
            Assert.Equal("Signed", file.IniReadValue("Email", "Subject"));

            string before = File.ReadAllText(ini);
            // An unknown card name leaves the file unchanged, byte for byte.
            profile.ProfileSettings.CardName = "Card Z";
            ZENVIRENPrinterUtils.UpdateCurrentCard(profile);
            Assert.Equal(before, File.ReadAllText(ini));
        }

        [Fact]
        public void IniWriteAddsAMissingSection()
        {
            INIFileUtils file = new INIFileUtils(ini);

            file.IniWriteValue("Printer", "Tray", "2");

            Assert.Equal("2", file.IniReadValue("Printer", "Tray"));
            Assert.Equal("Signed", file.IniReadValue("Email", "Subject"));
            // A file that does not exist reads as an empty string, not as an error.
            Assert.Equal(string.Empty, new INIFileUtils(Path.Combine(folder, "missing.ini")).IniReadValue("Sign", "PIN"));
        }

        [Fact]
        public void CardCheckNeedsAReaderHoldingACard()
        {
            // The reader named Empty has an empty ATR, so it holds no card. One reader with a card
            // is enough.
            Environment.SetEnvironmentVariable("PCSC_READERS", "Empty=;" + TestSupport.CARD_READER);
            Assert.True(SmartCardUtils.CheckSmartCardIsReady());

            Environment.SetEnvironmentVariable("PCSC_READERS", "Empty=");
            Assert.False(SmartCardUtils.CheckSmartCardIsReady());

            // With the variable unset there are no readers, which also counts as not ready.
            Environment.SetEnvironmentVariable("PCSC_READERS", null);
            Assert.False(SmartCardUtils.CheckSmartCardIsReady());
        }
    }
}
