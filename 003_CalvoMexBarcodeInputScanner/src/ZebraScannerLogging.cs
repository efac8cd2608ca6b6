using System;
using System.IO;
using CalvoMex.Data;

namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// Writes to ZebraScanner.log under the configured logging folder.
    /// </summary>
    public class ZebraScannerLogging
    {
        public static object LogLock = new object();

        /// <summary>
        /// A static method that provides a unified location for logging
        /// </summary>
        /// <param name="message">Message to log to file</param>
        /// <param name="type">Log Type (Debug)</param>
        /// <param name="ex">The exception caught for additional logging</param>
        public static void Log(string message, ScannerLogType type = ScannerLogType.Debug, Exception ex = null)
        {
            var loggingPath = Path.Combine(Settings.CalvoMexLoggingPath, "ZebraScanner.log");

            // Each entry starts with a blank line, then the timestamp, type and assembly version,
            // then the message.
            var logEntry = Environment.NewLine + string.Format("@{0}", DateTime.Now) + string.Format(" - {0} v{1} ", type, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version) + message + Environment.NewLine;
            if (ex != null)
            {
                logEntry += " - Exception Info: " + ex + Environment.NewLine 
                    + "Inner Exception: " + (ex?.InnerException?.ToString() ?? "NULL") + Environment.NewLine;
            }

            // The static lock serializes writers within this process only.
            lock (LogLock)
            {
                try
                {
                    // Write logs to Console for easier debugging
                    Console.WriteLine(logEntry);
                    // AppendAllText already creates missing files, so these checks only decide the
                    // order of operations.
                    if (!File.Exists(loggingPath))
                    {
                        var fs = File.Create(loggingPath);
                        fs.Close();
                    }

                    if (File.Exists(loggingPath))
                    {
                        File.AppendAllText(loggingPath, logEntry);
                    }
                }
                catch (Exception)
                {
                    // Something was wrong with logging. We don't want that to break the caller.
                }
            }
        }
    }
}
