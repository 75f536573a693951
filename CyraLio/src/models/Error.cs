/*
 * Holds where a runtime failure happened (method, file, line, column) with its message and
 * exception, and turns these into a multi-line Hebrew text that names the product and version.
 */
using System;
using CyraLio.utils;

namespace CyraLio.models
{
    public class Error
    {
        public String Method { get; set; }
        public int LineNumber { get; set; }
        public int ColumnNumber { get; set; }
        public String FileName { get; set; }
        public String Message { get; set; }
        public Exception Source { get; set; }


        /// <summary>
        /// Appends one labelled line per field after a fixed heading. A null string field adds
        /// nothing after its label, since concatenating null yields an empty string.
        /// </summary>
        public String GetFriendlyDescription()
        {
           
            string description = "לצערנו, חלה שגיאת הרצה בתוכנה ";
            description += "\n" + VersionUtils.GetProductName();
            description += "\nהשגיאה ארעה בפונקציה::" + Method;
            description += "\nבקובץ::" + FileName;
            description += "\nבשורה: :" + LineNumber.ToString();
            description += "\nבעמודה: :" + ColumnNumber.ToString();
            description += "\nתיאור השגיאה:" + Message;
            return description;

        }
    }
}
