/*
 * Writes timestamped log lines through the device layer, checking each call against one shared
 * DiagnosticsLevel that starts at Error. Trace, Info and Error test the level, then Write formats
 * the text, prefixes the local time and hands the line to AppCore.Device.
 */
using Pursuit.Common;

namespace Pursuit.Core
{
    public static class Logger
    {
        public static LogLevel DiagnosticsLevel { get; set; }
        
        static Logger()
        {
            DiagnosticsLevel = LogLevel.Error;
        }

        public static void Trace(string msg, params object[] values)
        {
            // Trace uses an exact match rather than a comparison, so it logs only when the level
            // is set to Trace itself.
            if (Logger.DiagnosticsLevel == LogLevel.Trace)
            {
                Write(msg, values);
            }
        }

        public static void Info(string msg, params object[] values)
        {
            if (Logger.DiagnosticsLevel >= LogLevel.Info)
            {
                Write(msg, values);
            }
        }

        /// <summary>
        /// The exception text goes through the string overload with no format values, so Write does
        /// not pass it to string.Format, and braces in a stack trace are not read as placeholders.
        /// </summary>
        public static void Error(string msg, System.Exception ex)
        {
            Error(msg + System.Environment.NewLine + ex.ToString());
        }

        public static void Error(string msg, params string[] values)
        {
            if (Logger.DiagnosticsLevel >= LogLevel.Error)
            {
                Write(msg, values);
            }
        }

        public static string GetLog()
        {
            return AppCore.Device.GetLog();
        }

        public static void ClearLog()
        {
            AppCore.Device.ClearLog();
        }

        private static void Write(string msg, params object[] values)
        {
            if (!values.IsNullOrEmpty())
            {
                msg = string.Format(msg, values);
            }
            msg = System.DateTime.Now.ToString() + " " + msg + System.Environment.NewLine;
            AppCore.Device.WriteLog(msg);
        }

    }
}
