using AlveTro.models;
using System;
using System.IO;
using System.Linq;

namespace CyraLio.utils
{
    public class FileUtils
    {
        /// <summary>
        /// Opens the file with FileShare.None, so any other open handle makes this fail. A missing
        /// file also counts as locked, because FileNotFoundException derives from IOException.
        /// Other exception types pass up to the caller.
        /// </summary>
        public static bool IsFileLocked(string path) {
            FileInfo file = new FileInfo(path);
            FileStream stream = null;

            try {
                stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
            } catch (IOException) {
                return true;
            } finally {
                if (stream != null)
                    stream.Close();
            }

            return false;

        }
        public static bool IsFileExists(string path) {
            try {
                return File.Exists(path);
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Size bounds are in bytes and include both ends. With Min 1024 and Max 10485760, a
        /// 500-byte file returns false. Any error, including a missing file, also gives false.
        /// </summary>
        public static bool CheckFileSize(string path, Settings profile) {
            try {

                if (!File.Exists(path)) {
                    return false;
                }

                FileInfo fileInfo = new FileInfo(path);

                if (fileInfo.Length < profile.FileLimitSettings.Min ||
                   fileInfo.Length > profile.FileLimitSettings.Max) {
                    return false;
                }

                return true;

            } catch {
                return false;
            }
        }

       
        /// <summary>
        /// Copies, then deletes, so a file of the same name at the target is replaced. If the
        /// delete fails after the copy, the file is left in both places and false is returned.
        /// </summary>
        public static bool MoveFile(string source, string targetDir, Settings settings, Settings.Directory.TARGETS_DIRS directoryName) {

            string saveFileName = string.Empty;
            try {

                if (!File.Exists(source)) {

                    return false;
                }

                var fileName = Path.GetFileName(source);
                var subDir = new DirectoryInfo(Path.GetDirectoryName(source)).Name;

                // With subfolders on, targetDir is ignored and the source's parent folder name is
                // kept. For example, C:\in\A\x.pdf with Signed set to D:\signed goes to
                // D:\signed\A\x.pdf.
                if (settings.DirectorySettings.UseSubFolders) {

                    switch (directoryName) {

                        case Settings.Directory.TARGETS_DIRS.Signed:
                            saveFileName = Path.Combine(settings.DirectorySettings.Signed, subDir) + "\\" + fileName;
                            break;

                        case Settings.Directory.TARGETS_DIRS.NotSigned:
                            saveFileName = Path.Combine(settings.DirectorySettings.NotSigned, subDir) + "\\" + fileName;
                            break;

                        case Settings.Directory.TARGETS_DIRS.Sent:
                            saveFileName = Path.Combine(settings.DirectorySettings.Sent, subDir) + "\\" + fileName;
                            break;

                        case Settings.Directory.TARGETS_DIRS.NotSent:
                            saveFileName = Path.Combine(settings.DirectorySettings.NotSent, subDir) + "\\" + fileName;
                            break;

                    }


                    if (!Directory.Exists(Path.GetDirectoryName(saveFileName))) {
                        Directory.CreateDirectory(Path.GetDirectoryName(saveFileName));
                    }

                } else {
                    // Without subfolders the target folder is not created here. If it is absent,
                    // the copy throws and false is returned.
                    saveFileName = Path.Combine(targetDir, fileName);
                }


                File.Copy(source, saveFileName, true);
                File.Delete(source);
                return true;
            } catch(Exception ex) {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, "Error Moving file from " + source + " to target folder " + saveFileName + ", see error: " + ex.Message);
                return false;
            }
        }
    }
}
