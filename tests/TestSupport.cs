using System;
using System.Collections.Generic;
using System.IO;
using AlveTro.classes;
using AlveTro.models;
using AlveTro.utils;
using CyraLio.utils;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZENVIRENAutoSign.Tests
{
    /// <summary>
    /// Folders, PDFs and profiles for the tests. tests/run.sh lays the signing tool's launcher and
    /// pidprinter.ini beside the test assembly, which is the working folder here.
    /// </summary>
    public static class TestSupport
    {
        public const string CARD_READER = "Reader 0=3B8F8001804F0CA000000306030001000000006A";

        static TestSupport()
        {
            Environment.CurrentDirectory = DirectoryUtils.GetCurrentExePath();
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "zas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A one-page PDF with the text, padded with a trailing comment to at least minSize bytes.
        /// </summary>
        public static string MakePdf(string path, string text, int minSize = 0)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            builder.AddPage(UglyToad.PdfPig.Content.PageSize.A4).AddText(text, 12, new PdfPoint(25, 700), font);
            byte[] pdf = builder.Build();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, pdf);
            if (pdf.Length < minSize)
                File.AppendAllText(path, "%" + new string('x', minSize - pdf.Length) + "\n");
            return path;
        }

        /// <summary>
        /// Profile settings as GetSettings reads them from the template, with every folder under
        /// root made, sizes 1 to 20000 bytes and the first card of the sample ini.
        /// </summary>
        public static Settings NewProfile(string root)
        {
            Settings profile = SettingsUtil.LoadDefaultSettings();
            profile.ProfileSettings.Name = "test-profile";
            profile.ProfileSettings.Active = true;
            profile.ProfileSettings.CardName = "Card A";
            profile.FileLimitSettings.Min = 1;
            profile.FileLimitSettings.Max = 20000;
            profile.DirectorySettings.Base = root;
            profile.DirectorySettings.Logs = Path.Combine(root, "Logs");
            profile.DirectorySettings.Source = Path.Combine(root, "Source");
            profile.DirectorySettings.Signed = Path.Combine(root, "Signed");
            profile.DirectorySettings.NotSigned = Path.Combine(root, "NotSigned");
            profile.DirectorySettings.Sent = Path.Combine(root, "Sent");
            profile.DirectorySettings.NotSent = Path.Combine(root, "NotSent");
            SettingsUtil.CreateFolders(profile);
            return profile;
        }

        /// <summary>
        /// Runs SignProcess as the service does and returns each file's event as it was raised:
        /// file name to (Status, Reason).
        /// </summary>
        public static Dictionary<string, Tuple<SignProcess.FileEventHandlerArgs.STATUS, SignProcess.FileEventHandlerArgs.REASON>> Sign(Settings profile, out SignProcess.FileEventHandlerArgs last)
        {
            var events = new Dictionary<string, Tuple<SignProcess.FileEventHandlerArgs.STATUS, SignProcess.FileEventHandlerArgs.REASON>>();
            SignProcess.FileEventHandlerArgs lastEvent = null;
            SignProcess process = new SignProcess(profile);
            process.FileProcess += (sender, e) =>
            {
                lastEvent = (SignProcess.FileEventHandlerArgs)e;
                events[lastEvent.FileName] = Tuple.Create(lastEvent.Status, lastEvent.Reason);
            };
            process.Sign();
            last = lastEvent;
            return events;
        }

        /// <summary>
        /// Removes the profile files that a test left beside the executable.
        /// </summary>
        public static void DeleteProfileFiles()
        {
            foreach (string file in Directory.GetFiles(DirectoryUtils.GetCurrentExePath(), "profile*.config"))
                File.Delete(file);
            Globals.Profiles.Clear();
        }
    }
}
