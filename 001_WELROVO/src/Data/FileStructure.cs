using System;
using System.IO;
using System.Xml;
using WELROVO.Models;

namespace WELROVO.Data
{
    /// <summary>
    /// The folders of WELROVO's data under the public documents, and the XML helper that the
    /// models read their files with. A folder is created the first time it is asked for.
    /// </summary>
    public static class FileStructure
    {
        public static readonly string CalibrationNamePrefix = "CAL_";
        public static readonly string SessionNameSuffix = "yyyy-MM-dd_HH-mm-ss";

        public static string DataPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "CalvoMex", "WELROVO");

        public static string BaseSessionsPath => Folder("Sessions");
        public static string LogPath => Folder("Logs");
        public static string TempPath => Folder("Temp");
        public static string RawImagesPath => Folder("RawImages");
        public static string CalibrationsPath => Folder("Calibrations");
        public static string VerificationsPath => Folder("Verifications");

        /// <summary>
        /// The location and cycle templates shipped beside the program.
        /// </summary>
        public static string TemplatesFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates.xml");

        /// <summary>
        /// The folder of the session on the capture screen.
        /// </summary>
        public static string CurrentSessionPath { get; set; }

        private static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(DataPath, name)).FullName;
        }

        public static bool IsValidFolderName(string name)
        {
            return !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        public static void CreateCycleFolder(Cycle cycle)
        {
            Directory.CreateDirectory(Path.Combine(cycle.Location.Session.SessionPath, cycle.Location.Name, cycle.Name));
        }

        /// <summary>
        /// Moves the current session's folder to the new name.
        /// </summary>
        public static void RenameSessionFolder(string newName)
        {
            var newPath = Path.Combine(BaseSessionsPath, newName);
            Directory.Move(CurrentSessionPath, newPath);
            CurrentSessionPath = newPath;
        }

        /// <summary>
        /// The attribute of the reader's current element, converted to the type; a missing
        /// attribute gives the type's default (null for a string).
        /// </summary>
        public static object GetAttributeSafe(XmlReader reader, string name, Type type)
        {
            var value = reader.GetAttribute(name);
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            return type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type);
        }
    }
}
