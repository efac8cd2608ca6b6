/*
 * Builds a log entry with type, timestamp, message, assembly version and exception text, and
 * appends it to a per-day file under FileStructure.LogPath only for Warning, Error and Fatal.
 */
using System;
using System.IO;
using System.Reflection;

namespace WELROVO.Data
{
    class Logger
    {
        public static void Log(string message, LogType type, Exception ex = null)
        {
            // Placeholders are out of order: {3} is the timestamp, {4} the version, {2} the
            // exception or "None"; two trailing newlines separate entries.
            var logMessage = string.Format("{0} @ {3} - {1} v{4} - Exception Info: {2}" + Environment.NewLine + Environment.NewLine, type, message, ex?.ToString() ?? "None", DateTime.Now, Assembly.GetExecutingAssembly().GetName().Version);

            switch (type)
            {
                //Log to log file if warning or higher
                case LogType.Warning:
                case LogType.Error:
                case LogType.Fatal:
                    // File failures are swallowed, so logging never throws.
                    try
                    {
                        File.AppendAllText(Path.Combine(FileStructure.LogPath, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), logMessage);
                    }
                    catch
                    {
                    }
                    break;
            }


        }
    }
}
