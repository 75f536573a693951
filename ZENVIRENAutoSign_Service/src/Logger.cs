/*
 * Sends text to NLog at one of three levels, under a logger named after a LOGGER_NAME member, so
 * NLog configuration can handle web and service output apart.
 */
using NLog;

namespace ZENVIRENAutoSign_Service
{
    public class Logger
    {
        public enum LOGGER_NAME
        {
            Web,
            Service
        }
        public enum LOG_LEVEL
        {
            Debug,
            Info,
            Warn
        }

        /// <summary>
        /// Enum.GetName gives the member's own name, e.g. Service gives "Service", and NLog returns
        /// the logger with that name.
        /// </summary>
        private static NLog.Logger GetLogger(LOGGER_NAME name)
        {
            string loggerName = System.Enum.GetName(typeof(LOGGER_NAME), name);
            return LogManager.GetLogger(loggerName);
        }

        /// <summary>
        /// Calls without a name go to Web; a level outside the three members falls to default and
        /// writes nothing.
        /// </summary>
        public static void Log(LOG_LEVEL level, string text, LOGGER_NAME name = LOGGER_NAME.Web)
        {
            switch (level)
            {
                case LOG_LEVEL.Debug:
                    GetLogger(name).Debug(text);
                    break;
                case LOG_LEVEL.Info:
                    GetLogger(name).Info(text);
                    break;
                case LOG_LEVEL.Warn:
                    GetLogger(name).Warn(text);
                    break;
                default:
                    break;
            }
        }
    }
}
