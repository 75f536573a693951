/*
 * Signs the PDF files found in a profile's source folder one at a time and sorts each file into a
 * target folder by its outcome. The constructor fixes the file list once, after optionally mapping
 * unused drive letters to the profile's folders with the profile's credentials. Sign then walks
 * that list, checking the smart card before each file and skipping locked, out-of-range and,
 * unless re-signing is allowed, already-signed files. It signs through ZENVIRENPrinterUtils and
 * can mail the result through Outlook, SMTP or SendGrid. Listeners follow progress through
 * StartProcess, FileProcess and EndProcess, where FileProcess carries one reused
 * FileEventHandlerArgs with running totals; construct, subscribe, then call Sign.
 */
using MimeKit;
using CyraLio.models;
using CyraLio.utils;
using AlveTro.models;
using AlveTro.utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace AlveTro.classes
{
    /// <summary>
    /// Each instance serves one run: Files and the start time are fixed in the constructor, and
    /// nothing here resets them for a second Sign call.
    /// </summary>
    public class SignProcess
    {
        /// <summary>
        /// Letters mapped by the latest run; the next run disconnects them before it maps its own.
        /// Indexes 0 to 4 hold Source, Signed, NotSent, NotSigned and Sent, in that order.
        /// </summary>
        public static List<string> NetworkDrivesNames { get; set; } = new List<string>();

        public Settings Profile { get; set; } = new Settings();

        /// <summary>
        /// Full paths of the *.pdf files found at construction; it stays null if the constructor
        /// failed before listing, which IsEmpty treats as no files.
        /// </summary>
        public string[] Files { get; set; }

        public STATUS Status { get; set; }

        /// <summary>
        /// Start Time Signature
        /// </summary>
        public DateTime StartSignTime { get; set; }

        /// <summary>
        /// End Time Signature
        /// </summary>
        public DateTime EndSignTime { get; set; }

        public bool Result { get; set; }

        /// <summary>
        /// Count of Files taken at construction; it stays 0 when the constructor's try block throws
        /// before the listing.
        /// </summary>
        public int TotalDocuments { get; set; }

        private NetworkDrive networkDrive = new NetworkDrive();

        /// <summary>
        /// Any exception here is logged and swallowed, so a half-built instance is returned instead
        /// of an error being thrown, possibly with Files still null.
        /// </summary>
        public SignProcess(Settings profile)
        {
            try
            {
                this.Profile = profile;
                StartSignTime = DateTime.Now;

                // An empty Source is handed to SettingsUtil.CreateFolders before anything below
                // reads the path.
                if (String.IsNullOrEmpty(profile.DirectorySettings.Source))
                    SettingsUtil.CreateFolders(profile);

                if (profile.DirectorySettings.UseNetworkDrive)
                {
                    List<string> drives = networkDrive.GetUnusedDrives();

                    // Letters from the previous construction are disconnected first; because the
                    // list is static, this also releases letters that another instance may still
                    // be using.
                    foreach (string drive in NetworkDrivesNames)
                        networkDrive.DisconnectDrive(drive);

                    NetworkDrivesNames.Clear();

                    // Only the first five free letters are kept. With fewer than five, the
                    // indexing below throws, the catch logs it, and Files stays null, so Sign
                    // reports no files.
                    NetworkDrivesNames.AddRange(drives.Take(5));

                    networkDrive.MapNetworkDrive(
                        profile.DirectorySettings.Source,
                        NetworkDrivesNames[0],
                        profile.DirectorySettings.NetworkDriveUser,
                        profile.DirectorySettings.NetworkDrivePassword,
                        true);

                    networkDrive.MapNetworkDrive(
                        profile.DirectorySettings.Signed,
                        NetworkDrivesNames[1],
                        profile.DirectorySettings.NetworkDriveUser,
                        profile.DirectorySettings.NetworkDrivePassword,
                        true);

                    networkDrive.MapNetworkDrive(
                        profile.DirectorySettings.NotSent,
                        NetworkDrivesNames[2],
                        profile.DirectorySettings.NetworkDriveUser,
                        profile.DirectorySettings.NetworkDrivePassword,
                        true);

                    networkDrive.MapNetworkDrive(
                        profile.DirectorySettings.NotSigned,
                        NetworkDrivesNames[3],
                        profile.DirectorySettings.NetworkDriveUser,
                        profile.DirectorySettings.NetworkDrivePassword,
                        true);

                    networkDrive.MapNetworkDrive(
                        profile.DirectorySettings.Sent,
                        NetworkDrivesNames[4],
                        profile.DirectorySettings.NetworkDriveUser,
                        profile.DirectorySettings.NetworkDrivePassword,
                        true);

                    // The listing still uses the configured Source path, not the letter mapped to
                    // it.
                    DirectoryInfo info = new DirectoryInfo(profile.DirectorySettings.Source);

                    // Both branches of this mode yield full paths, the same form
                    // Directory.GetFiles returns in the other mode, so Sign sees one format.
                    if (profile.DirectorySettings.UseSubFolders)
                        Files = info.GetFiles("*.pdf", SearchOption.AllDirectories).Select(s => s.FullName).ToArray();
                    else
                        Files = info.GetFiles("*.pdf", SearchOption.TopDirectoryOnly).Select(s => s.FullName).ToArray();
                }
                else
                {
                    if (profile.DirectorySettings.UseSubFolders)
                        Files = Directory.GetFiles(profile.DirectorySettings.Source, "*.pdf", SearchOption.AllDirectories);
                    else
                        Files = Directory.GetFiles(profile.DirectorySettings.Source, "*.pdf", SearchOption.TopDirectoryOnly);
                }

                TotalDocuments = Files.Length;

            }
            catch (Exception ex)
            {
                // Logging only: the caller gets no exception and must check IsEmpty or
                // TotalDocuments to notice the failure.
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
            }
        }

        /// <summary>
        /// Raised from Sign: StartProcess after the first card check, FileProcess once a file's
        /// outcome is settled, and EndProcess when the run stops, including early stops for a
        /// missing card or an empty list.
        /// </summary>
        public event EventHandler FileProcess;
        public event EventHandler EndProcess;
        public event EventHandler StartProcess;

        public enum STATUS
        {
            Started, Running, Finished
        }

        /// <summary>
        /// Sign creates one instance per call and reuses it for every file. FilePath, FileName,
        /// Status, Reason and Result are overwritten for each file, while the totals, Index and
        /// Average accumulate, so a listener that keeps the object sees it change.
        /// </summary>
        public class FileEventHandlerArgs : EventArgs
        {

            public enum REASON
            {
                Locked,    //Check if the file is locked..
                NotInFileLimits, //File is not in the rang of size in the settings..
                ErrorSign,
                Other,
                AlreadySigned,
                Success,
                NoEmails
            }

            /// <summary>
            /// Inside this class STATUS means this nested enum, not SignProcess.STATUS, including
            /// in GetStatus.
            /// </summary>
            public enum STATUS
            {
                Started,    //Started the file signature..
                Signed,
                SentByMail,
                Failed,
                SignedNotSent
            }

            public REASON Reason { get; set; }

            public STATUS Status { get; set; }

            public string FileName { get; set; }

            public string FilePath { get; set; }

            /// <summary>
            /// Time of start the signature
            /// </summary>
            public DateTime SignStart { get; set; }

            /// <summary>
            /// Time of finish the signature.
            /// </summary>
            public DateTime SignEnd { get; set; }

            public bool Result { get; set; }

            /// <summary>
            /// Number of files finished so far. Finish increments it, so inside Finish it still
            /// holds the zero-based position of the file just handled.
            /// </summary>
            public int Index { get; set; }

            public int TotalSigned { get; set; }

            public int TotalFailed { get; set; }

            public int TotalSent { get; set; }

            public Exception Error { get; set; }

            public SendMailStatus SendMailStatus { get; set; } = new SendMailStatus();

            public double Average { get; set; }

            /// <summary>
            /// Set from Files.Length when Sign starts; the internal setter keeps it read-only
            /// outside this assembly.
            /// </summary>
            public double TotalFiles { get; internal set; }

            /// <summary>
            /// Call once per file, after its outcome is set and before the event is raised. Elapsed
            /// whole seconds since SignStart are divided in integer arithmetic by the count of
            /// files including this one: 10 seconds with Index 2 gives 10 / 3 = 3, and Index then
            /// becomes 3.
            /// </summary>
            public void Finish()
            {
                try
                {
                    SignEnd = DateTime.Now;

                    int secondsDiff = (int)SignEnd.Subtract(SignStart).TotalSeconds;

                    Average = secondsDiff / (Index + 1);

                    Index++;
                }
                catch (Exception ex)
                {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
                }
            }

            /// <summary>
            /// Maps Reason to Hebrew display text; Other and any value outside the enum get the
            /// same text.
            /// </summary>
            public string GetReason()
            {
                switch (Reason)
                {
                    case REASON.Locked:
                        return "קובץ נעול";
                    case REASON.NotInFileLimits:
                        return "קובץ מחוץ לטווח המוגדר";
                    case REASON.ErrorSign:
                        return "שגיאה בחתימה";
                    case REASON.Other:
                        return "לא מוגדר";
                    case REASON.AlreadySigned:
                        return "קובץ היה חתום כבר";
                    case REASON.Success:
                        return "בוצע בהצלחה";
                    case REASON.NoEmails:
                        return "לא אותרו מיילים בקובץ";
                    default:
                        return "לא מוגדר";
                }

            }

            /// <summary>
            /// Maps Status to Hebrew display text, with a shared fallback for any value outside the
            /// enum.
            /// </summary>
            public string GetStatus()
            {
                switch (Status)
                {
                    case STATUS.Started:
                        return "מתחיל חתימה";
                    case STATUS.Signed:
                        return "נחתם";
                    case STATUS.SentByMail:
                        return "נשלח במייל";
                    case STATUS.Failed:
                        return "נכשל";
                    case STATUS.SignedNotSent:
                        return "נחתם אבל לא שלח במייל";
                    default:
                        return "לא מוגדר";
                }
            }
        }

        /// <summary>
        /// Unlike OnStart and OnEnd, this has no catch. An exception from a FileProcess handler
        /// escapes into Sign's catch and ends the run, leaving the remaining files unprocessed.
        /// </summary>
        protected virtual void OnFileEvent(FileEventHandlerArgs e)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot lead to a call on null.
            EventHandler handler = FileProcess;

            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Handler exceptions are logged and swallowed, so the subfolder cleanup that follows the
        /// end event in Sign still runs.
        /// </summary>
        protected virtual void OnEnd(EventArgs e)
        {
            try
            {
                EventHandler handler = EndProcess;

                handler?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
            }
        }

        /// <summary>
        /// Handler exceptions are logged and do not stop the signing loop.
        /// </summary>
        protected virtual void OnStart(EventArgs e)
        {
            try
            {
                EventHandler handler = StartProcess;

                handler?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
            }
        }

        /// <summary>
        /// Only stamps EndSignTime; it raises no event and does not stop a running Sign.
        /// </summary>
        public void End()
        {
            EndSignTime = DateTime.Now;
        }

        /// <summary>
        /// True for a null list, which a failed constructor leaves behind, as well as for an empty
        /// one.
        /// </summary>
        public bool IsEmpty()
        {
            if (Files == null)
                return true;

            return Files.Length == 0;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or catch its errors; completion is
        /// known only through EndProcess, and one outer try logs everything else. Only the SendGrid
        /// branch awaits, and until that first await the method runs on the caller's thread.
        /// </summary>
        public async void Sign()
        {
            try
            {
                //check if pass smart card lock
                if (!SmartCardUtils.CheckSmartCardIsReady())
                {
                    // This exit comes before OnStart, so listeners can receive EndProcess without
                    // ever seeing StartProcess.
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "No Smart cards are attached to device manage ");
                    EndSignTime = DateTime.Now;
                    OnEnd(new EventArgs());
                    return;
                }

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Start Sign");

                OnStart(new EventArgs());

                // Checked after OnStart, so an empty folder still yields StartProcess followed
                // directly by EndProcess.
                if (IsEmpty())
                {
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "No Files were found in the IN directories");
                    
                    EndSignTime = DateTime.Now;
                    
                    OnEnd(new EventArgs());
                    
                    return;
                }

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Update current card from the current profile: " + Profile.ProfileSettings.Name);
                // The profile is passed to ZENVIRENPrinterUtils once, before any file is signed,
                // and is not passed again inside the loop.
                ZENVIRENPrinterUtils.UpdateCurrentCard(Profile);

                FileEventHandlerArgs fileEvent = new FileEventHandlerArgs
                {
                    SignStart = DateTime.Now,
                    TotalFiles = Files.Length
                };

                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, string.Format("Run over total files: {0}", Files.Length));
                
                // Each settled branch calls Finish before OnFileEvent, so listeners read the
                // updated Index, Average and totals.
                foreach (string file in Files)
                {

                    //check if pass smart card lock
                    if (!SmartCardUtils.CheckSmartCardIsReady())
                    {
                        // The card is rechecked for every file; losing it mid-run ends the run
                        // with the unprocessed files left in Source.
                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "No Smart cards are attached to device manage ");
                        EndSignTime = DateTime.Now;
                        OnEnd(new EventArgs());
                        return;
                    }

                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Sign File " + file);

                    //set file event
                    fileEvent.FilePath = file;

                    fileEvent.FileName = Path.GetFileName(file);

                    //check if the file locked..
                    if (FileUtils.IsFileLocked(file))
                    {
                        // A locked file is counted as failed but not moved, so it stays in Source
                        // for a later run.
                        fileEvent.TotalFailed++;

                        fileEvent.Status = FileEventHandlerArgs.STATUS.Failed;

                        fileEvent.Reason = FileEventHandlerArgs.REASON.Locked;

                        fileEvent.Finish();

                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "File is Locked, bypass");

                        LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ נעול ולכן לא נחתם/נשלח במייל", "קובץ לא נחתם");

                        OnFileEvent(fileEvent);

                        continue;
                    }

                    //check the file size
                    if (!FileUtils.CheckFileSize(fileEvent.FilePath, Profile))
                    {
                        // Files outside the profile's size limits go to NotSigned unsigned; from
                        // here Result holds the outcome of the move, not of a signature.
                        fileEvent.TotalFailed++;

                        fileEvent.Result = FileUtils.MoveFile(fileEvent.FilePath, Profile.DirectorySettings.NotSigned, Profile, Settings.Directory.TARGETS_DIRS.NotSigned);

                        fileEvent.Status = FileEventHandlerArgs.STATUS.Failed;

                        fileEvent.Reason = FileEventHandlerArgs.REASON.NotInFileLimits;

                        fileEvent.Finish();

                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, string.Format("File is not in the range of the file size for this profile: {0} - {1}, bypass", Profile.FileLimitSettings.Min, Profile.FileLimitSettings.Max));

                        LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ אינו עומד בתנאי הגדלים לחתימה", "מועבר לתיקייה של: לא נחתמו");

                        OnFileEvent(fileEvent);

                        continue;
                    }

                    if (!Profile.SignSettings.SignAgain)
                    {
                        // Result first holds IsNotSigned, where false means the file was found
                        // already signed; with SignAgain off, such a file is moved to NotSigned
                        // without signing.
                        fileEvent.Result = PDFUtils.IsNotSigned(file);

                        if (!fileEvent.Result)
                        {
                            fileEvent.TotalFailed++;

                            fileEvent.Result = FileUtils.MoveFile(fileEvent.FilePath, Profile.DirectorySettings.NotSigned, Profile, Settings.Directory.TARGETS_DIRS.NotSigned);

                            fileEvent.Status = FileEventHandlerArgs.STATUS.Failed;

                            fileEvent.Reason = FileEventHandlerArgs.REASON.AlreadySigned;

                            fileEvent.Finish();

                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "File alreasy signed, and in this profile the definition to sign again are set to false,bypass");

                            LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ כבר חתום", "מועבר לתיקייה של: לא נחתמו");

                            OnFileEvent(fileEvent);

                            continue;
                        }
                    }

                    //let sign the file..
                    LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Sign File using ZENVIRENPrinter");

                    // Result holds whether signing succeeded; the move calls below overwrite it
                    // with the move outcome.
                    fileEvent.Result = ZENVIRENPrinterUtils.Sign(file);

                    //set time
                    fileEvent.SignEnd = DateTime.Now;

                    if (!fileEvent.Result)
                    {
                        
                        fileEvent.TotalFailed++;

                        fileEvent.Result = FileUtils.MoveFile(
                            fileEvent.FilePath,
                            Profile.DirectorySettings.NotSigned,
                            Profile,
                            Settings.Directory.TARGETS_DIRS.NotSigned);

                        fileEvent.Status = FileEventHandlerArgs.STATUS.Failed;

                        fileEvent.Reason = FileEventHandlerArgs.REASON.ErrorSign;

                        fileEvent.Finish();

                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Failed to sign File using ZENVIRENPrinter");

                        LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ לא נחתם", "מועבר לתיקייה של: לא נחתמו");

                        OnFileEvent(fileEvent);

                        continue; //FullStop here, dont go on the other side
                    }

                    if (Profile.EmailSettings.SendSignedDocuments)
                    {

                        // Outlook takes priority; UseSendGrid is read only when UseOutlook is off.
                        if (Profile.EmailSettings.UseOutlook)
                        {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Send email using outlook");

                            fileEvent.SendMailStatus = OutlookUtils.SendMail(file, Profile);
                        }
                        else
                        {
                            if (!Profile.SMTPSettings.UseSendGrid)
                            {
                                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Send email using SMTP");

                                fileEvent.SendMailStatus = SMTPUtils.SendMail(file, Profile);
                            }
                            else
                            {
                                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Send email using SendGrid");

                                // After this await the loop may resume on another thread,
                                // depending on the caller's context, so FileProcess and EndProcess
                                // handlers can run off the caller's thread.
                                fileEvent.SendMailStatus = await SendGridUtils.SendMailAsync(file, Profile);
                            }
                        }
                       

                        //didnt sent any mail
                        if (!fileEvent.SendMailStatus.Success)
                        {
                            //if no emails was found
                            if (fileEvent.SendMailStatus.Reason == SendMailStatus.REASON.NO_EMAILS)
                            {
                                // A signed file whose mail fails counts toward TotalSigned, not
                                // TotalFailed, and goes to NotSent. A failed status whose reason
                                // is neither of the two checked here gets no move, no Finish and
                                // no event.
                                fileEvent.TotalSigned++;

                                fileEvent.Result = FileUtils.MoveFile(fileEvent.FilePath, Profile.DirectorySettings.NotSent, Profile, Settings.Directory.TARGETS_DIRS.NotSent);

                                fileEvent.Status = FileEventHandlerArgs.STATUS.SignedNotSent;

                                fileEvent.Reason = FileEventHandlerArgs.REASON.NoEmails;

                                fileEvent.Finish();

                                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Email was not sent, not found emails ors all excluded");

                                LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ נחתם לא נשלח", "מועבר לתיקייה של: נחתמו לא נשלחו");

                                OnFileEvent(fileEvent);
                            }

                            //that means that the mail didnt sent at all because of outlook/smtp problems..
                            else if (fileEvent.SendMailStatus.Reason == SendMailStatus.REASON.AUTOMATION_ERROR)
                            {
                                fileEvent.TotalSigned++;

                                fileEvent.Result = FileUtils.MoveFile(fileEvent.FilePath, Profile.DirectorySettings.NotSent, Profile, Settings.Directory.TARGETS_DIRS.NotSent);

                                fileEvent.Status = FileEventHandlerArgs.STATUS.SignedNotSent;

                                fileEvent.Reason = FileEventHandlerArgs.REASON.NoEmails;

                                fileEvent.Finish();

                                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Email was not sent, problem with outlook/smtp");

                                LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ נחתם לא נשלח", "מועבר לתיקייה של: נחתמו לא נשלחו");

                                OnFileEvent(fileEvent);
                            }
                        }
                        else
                        {
                            // Only a reported success moves the file to Sent; such files count in
                            // TotalSent and not in TotalSigned, so the three totals never overlap.
                            fileEvent.TotalSent++;

                            fileEvent.Result = FileUtils.MoveFile(fileEvent.FilePath, Profile.DirectorySettings.Sent, Profile, Settings.Directory.TARGETS_DIRS.Sent);

                            fileEvent.Status = FileEventHandlerArgs.STATUS.SentByMail;

                            fileEvent.Reason = FileEventHandlerArgs.REASON.Success;

                            fileEvent.Finish();

                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "File signed and send successfully");

                            LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ נחתם ונשלח בהצלחה", "מועבר לתיקייה של: נשלחו");

                            OnFileEvent(fileEvent);
                        }
                    }
                    else
                    {
                        // With mail off, SaveInSource leaves the signed file where it is and
                        // Result keeps the signing outcome; otherwise the file goes to Signed and
                        // Result becomes the move outcome.
                        if (!Profile.DirectorySettings.SaveInSource)
                        {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, $"File moved to: {Settings.Directory.TARGETS_DIRS.Signed}");

                            fileEvent.Result = FileUtils.MoveFile(fileEvent.FilePath, Profile.DirectorySettings.Signed, Profile, Settings.Directory.TARGETS_DIRS.Signed);

                            LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ נחתם בהצלחה", "מועבר לתיקייה של: נחתמו בהצלחה");
                        }
                        else
                        {
                            LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, $"File saved in: {Settings.Directory.SOURCE_DIRS.Source}");

                            LogUtils.AppendLog(Profile.DirectorySettings.Logs, file, string.Empty, "קובץ נחתם בהצלחה", "נשמר בתיקיית המקור");
                        }
                        
                        fileEvent.TotalSigned++;

                        fileEvent.Status = FileEventHandlerArgs.STATUS.Signed;

                        fileEvent.Reason = FileEventHandlerArgs.REASON.Success;

                        fileEvent.Finish();

                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "File Signed successfully");

                        OnFileEvent(fileEvent);
                    }

                }

                // Listeners get EndProcess before the subfolder cleanup below, so the cleanup may
                // not have finished when they run.
                EndSignTime = DateTime.Now;

                OnEnd(new EventArgs());

                //check if there are delete empty subfolders
                if (Profile.DirectorySettings.DeleteSubFoldersSource)
                {
                    // Only direct subfolders of Source are examined, each counted recursively. A
                    // subfolder with no PDF anywhere below it is deleted along with all its other
                    // contents, and Source itself is never deleted.
                    string[] directories = Directory.GetDirectories(Profile.DirectorySettings.Source);

                    foreach (string directory in directories)
                    {
                        int total = Directory.GetFiles(directory, "*.pdf", SearchOption.AllDirectories).Count();

                        // This line is logged for every subfolder, including those that are kept.
                        LoggingUtils.Log(LoggingUtils.LOG_LEVEL.WARM, "Delete director: " + directory);

                        if (total == 0)
                            Directory.Delete(directory, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from listing, moving, mailing, cleanup or a FileProcess handler all
                // end up here, which stops the loop.
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
                // A failure before the end was raised still ends the run for the listeners.
                if (EndSignTime == default(DateTime))
                {
                    EndSignTime = DateTime.Now;
                    OnEnd(new EventArgs());
                }
            }
        }
    }
}
