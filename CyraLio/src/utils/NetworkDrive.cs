using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyraLio.utils
{
    /// <summary>
    /// Maps and disconnects drive letters with Windows' "net use".
    /// </summary>
    public class NetworkDrive
    {
        /// <summary>
        /// Letters, as "E:", that no drive of this machine uses.
        /// </summary>
        public List<string> GetUnusedDrives()
        {
            List<char> used = DriveInfo.GetDrives().Select(d => char.ToUpper(d.Name[0])).ToList();
            List<string> drives = new List<string>();
            for (char letter = 'A'; letter <= 'Z'; letter++)
                if (!used.Contains(letter))
                    drives.Add(letter + ":");
            return drives;
        }

        public bool MapNetworkDrive(string share, string drive, string user, string password, bool persistent)
        {
            string arguments = string.Format("use {0} \"{1}\" /user:{2} \"{3}\" /persistent:{4}", drive, share, user, password, persistent ? "yes" : "no");
            return SysUtils.OpenProcess("net", arguments, true);
        }

        public bool DisconnectDrive(string drive)
        {
            return SysUtils.OpenProcess("net", string.Format("use {0} /delete /y", drive), true);
        }
    }
}
