using System;
using System.IO;

namespace CalvoMex.Data
{
    /// <summary>
    /// Folders shared by the CalvoMex programs.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The logging folder under the public documents; it is created when missing.
        /// </summary>
        public static string CalvoMexLoggingPath =>
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "CalvoMex", "Logs")).FullName;
    }
}
