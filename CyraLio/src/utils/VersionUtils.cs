/*
 * Joins the product name and version that Windows Forms reads from the assembly, separated by a
 * vertical bar.
 */
using System.Windows.Forms;

namespace CyraLio.utils
{
    public class VersionUtils
    {
        public static string GetProductName()
        {
            return Application.ProductName + " | " + Application.ProductVersion;
        }
    }
}
