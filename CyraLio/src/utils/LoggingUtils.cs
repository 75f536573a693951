using System;
using NLog;

namespace CyraLio.utils
{
    public class LoggingUtils
    {
        public enum LOG_LEVEL
        {
            DEBUG,
            WARM,
            WARNING,
            ERROR
        }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// WARM and WARNING are both written as warnings.
        /// </summary>
        private static LogLevel GetLevel(LOG_LEVEL level)
        {
            switch (level)
            {
                case LOG_LEVEL.DEBUG:
                    return LogLevel.Debug;
                case LOG_LEVEL.ERROR:
                    return LogLevel.Error;
                default:
                    return LogLevel.Warn;
            }
        }

        public static void Log(LOG_LEVEL level, string text)
        {
            logger.Log(GetLevel(level), text);
        }

        public static void Log(LOG_LEVEL level, Exception ex)
        {
            // The exception is passed along with its message, so the entry keeps the stack trace.
            // A null ex throws on ex.Message.
            logger.Log(GetLevel(level), ex, ex.Message);
        }
    }
}
