using System;
using System.Diagnostics;
using System.Linq;
using CyraLio.models;

namespace CyraLio.utils
{
    public class ExceptionUtils
    {
        /// <summary>
        /// Fills the error from the first stack frame that has file information; without one,
        /// only Message and Source are set.
        /// </summary>
        public static Error GetError(Exception ex)
        {
            Error error = new Error { Message = ex.Message, Source = ex };
            StackFrame frame = new StackTrace(ex, true).GetFrames()?.FirstOrDefault(f => f.GetFileName() != null);
            if (frame != null)
            {
                error.Method = frame.GetMethod()?.Name;
                error.FileName = frame.GetFileName();
                error.LineNumber = frame.GetFileLineNumber();
                error.ColumnNumber = frame.GetFileColumnNumber();
            }
            return error;
        }
    }
}
