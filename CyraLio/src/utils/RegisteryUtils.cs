using System;
using Microsoft.Win32;

namespace CyraLio.utils
{
    public class RegisteryUtils
    {
        /// <summary>
        /// Sets EnableLinkedConnections, so drives mapped by the user are also seen by elevated
        /// programs and their folder dialogs. A failure is logged, not thrown.
        /// </summary>
        public static void AllowNetworkDrivesInFolderDialog()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
                {
                    key.SetValue("EnableLinkedConnections", 1, RegistryValueKind.DWord);
                }
            }
            catch (Exception ex)
            {
                LoggingUtils.Log(LoggingUtils.LOG_LEVEL.ERROR, ex);
            }
        }
    }
}
