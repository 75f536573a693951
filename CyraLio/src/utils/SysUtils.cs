/*
 * Wraps operating-system tasks for the Windows Forms app: building the running executable's path,
 * reading the user name, starting other programs, and reading or changing a Windows service's
 * state. The three OpenProcess overloads differ in window style, arguments, output redirection and
 * waiting. They also report failure differently: a message box with false, a bare false, or a
 * message box with no result. The two service helpers catch every exception, so callers get either
 * a status text or silence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;


namespace CyraLio.utils
{
    public class SysUtils
    {

        public static string GetAppFullPath()
        {
            string startPath = Application.StartupPath;
            // The path assumes the executable file is named after the process name with .exe
            // appended.
            string exeName = string.Format("{0}.exe", Process.GetCurrentProcess().ProcessName);
            return Path.Combine(startPath, exeName);
        }

        public static string GetLoggedUserName()
        {
            return Environment.UserName;
        }

        public static bool OpenProcess(string path, bool waitForExit = false)
        {
            try
            {
                // A null or empty path returns false without a dialog. Any other start failure
                // shows an error box and also returns false.
                if (string.IsNullOrEmpty(path))
                {
                    return false;
                }
                else
                {
                    Process p = new Process();
                    ProcessStartInfo ps = new ProcessStartInfo
                    {
                        WindowStyle = ProcessWindowStyle.Maximized,
                        FileName = path
                    };
                    p.StartInfo = ps;
                    p.Start();
                    if (waitForExit)
                        p.WaitForExit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                FormUtils.ShowErrorBox(ex, "");
                return false;
            }
        }

        public static bool OpenProcess(string path, string Arguments, bool waitForExit)
        {

            try
            {
                Process p = new Process();
                ProcessStartInfo ps = new ProcessStartInfo();
                ps.WindowStyle = ProcessWindowStyle.Maximized;
                ps.Arguments = Arguments;
                ps.FileName = path;

                p.StartInfo = ps;
                p.EnableRaisingEvents = true;
                p.StartInfo.RedirectStandardOutput = true;
                // Redirecting output requires UseShellExecute to be false, so path must be an
                // executable rather than a document opened by file association.
                p.StartInfo.UseShellExecute = false;
                p.Start();
                // The output is read as it comes, so a child that writes a lot never fills the
                // pipe while this call waits.
                p.BeginOutputReadLine();
                if (waitForExit)

                    p.WaitForExit();
                return true;
            }
            catch
            {

                // Every failure, including a bad path, is reported only as false, with no message.
                return false;
            }
        }

        public static string GetWindowsServiceStatus(string SERVICENAME)
        {
            try
            {
                ServiceController ctl = new ServiceController(SERVICENAME);
                // Each listed state maps to a Hebrew word. States not listed, such as
                // ContinuePending or PausePending, fall to the default text.
                switch (ctl.Status)
                {
                    case ServiceControllerStatus.Running:

                        return "רץ";

                    case ServiceControllerStatus.Stopped:

                        return "נעצר";

                    case ServiceControllerStatus.Paused:

                        return "בהמתנה";

                    case ServiceControllerStatus.StopPending:

                        return "עוצר";

                    case ServiceControllerStatus.StartPending:

                        return "מתחיל";

                    default:

                        return "לא מוגדר";


                }

            }
            catch (Exception ex)
            {
                // A service that is not installed throws when Status is read, landing here with
                // the exception message appended to the text.
                return "לא מותקן/שגיאה " + ex.Message;
            }
        }
        public static void StartService(string SERVICENAME, bool Start)
        {
            try
            {
                ServiceController ctl = new ServiceController(SERVICENAME);
                if (Start)
                {
                    // Start and Stop only send the request and do not wait for the new state. Any
                    // failure, such as missing rights, is swallowed.
                    ctl.Start();
                }
                else
                {
                    ctl.Stop();
                }

            }
            catch
            {

            }

        }
        public static void OpenProcess(string path, string Arguments)
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo ps = new ProcessStartInfo();
                // Runs hidden and never waits. Failures appear as an asterisk-icon message box
                // instead of a return value.
                ps.WindowStyle = ProcessWindowStyle.Hidden;
                ps.Arguments = Arguments;
                ps.FileName = path;

                p.StartInfo = ps;
                p.Start();
            }
            catch(Exception ex)
            {
                FormUtils.ShowMessageBox(ex.Message, "", MessageBoxIcon.Asterisk, true);
               
            }
        }


    }
}
