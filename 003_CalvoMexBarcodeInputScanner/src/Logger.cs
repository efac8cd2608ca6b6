using System;
using System.IO;
using CalvoMex.Data;

namespace CalvoMex.Debugging
{
    public enum LogType
    {
        Info,
        Error
    }

    /// <summary>
    /// Appends every message, with its time and type, to CalvoMex.log in the logging folder.
    /// </summary>
    public static class Logger
    {
        private static readonly object LogLock = new object();

        public static void Log(string message, LogType type)
        {
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(Settings.CalvoMexLoggingPath, "CalvoMex.log"),
                    string.Format("@{0} - {1} - {2}{3}", DateTime.Now, type, message, Environment.NewLine));
            }
        }
    }
}
