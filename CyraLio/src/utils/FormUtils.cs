/*
 * Shows modal message boxes with a single OK button, turning an exception into its friendly error
 * description and optionally laying the text out right to left.
 */
using System;
using System.Windows.Forms;

namespace CyraLio.utils
{
    public class FormUtils
    {
        public static void ShowErrorBox(Exception ex, string title)
        {
            // Error boxes always use right-to-left layout.
            ShowMessageBox(ExceptionUtils.GetError(ex).GetFriendlyDescription(), title, MessageBoxIcon.Error, true);
        }

        /// <summary>
        /// rtl reads and aligns the text right to left, for Hebrew texts.
        /// </summary>
        public static void ShowMessageBox(string text, string title, MessageBoxIcon icon, bool rtl)
        {
            // Without rtl, zero passes no options.
            MessageBoxOptions options = rtl ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
            MessageBox.Show(text, title, MessageBoxButtons.OK, icon, MessageBoxDefaultButton.Button1, options);
        }
    }
}
