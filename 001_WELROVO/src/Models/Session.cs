/*
 * A session owns its locations, and through them their cycles, along with name lists for locations
 * and cycles, calibration and verification settings and an image path. WriteXml and ReadXml define
 * the session XML: a Locations element carries a count, and a Verification element of samples
 * appears only for verified sessions. SaveSessionData writes that XML into SessionPath and keeps
 * numbered backups, while RenameSession moves the image and deletes the XML before saving under
 * the new name. OldSessionName and RenameSessionDelay carry the earlier name between loading,
 * renaming and saving.
 */
using WELROVO.Data;
using WELROVO.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Windows.Media.Imaging;

namespace WELROVO.Models
{
    public class Session : ViewModelBase, IXmlSerializable
    {
        public static readonly string DefaultNamePrefix = "SES_";

        public static readonly string VerifLocName = "Verification";
        public static readonly string VerifCycleName = "Verification";

        private string _name;
        [XmlAttribute]
        public string Name { get { return _name; } set { SetValue(ref _name, value, "Name"); } }

        [XmlAttribute]
        public string Comments
        { get; set; }

        [XmlAttribute]
        public string CalibrationName
        { get; set; }

        [XmlAttribute]
        public string VerificationName
        { get; set; }

        [XmlAttribute]
        public string VerificationResult
        { get; set; }

        [XmlAttribute]
        public bool IsVerified
        { get; set; }

        private bool _verifySession;
        [XmlAttribute]
        public bool VerifySession { get { return _verifySession; } set { SetValue(ref _verifySession, value, "VerifySession"); } }

        [XmlAttribute]
        public bool NeedsVerification
        { get; set; }

        [XmlAttribute]
        public bool NeedsImage
        { get; set; }

        [XmlAttribute]
        public int LocationIndex
        { get; set; }

        [XmlAttribute]
        public double Tolerance
        { get; set; }

        [XmlAttribute]
        public Calibration Calibration
        { get; set; }

        [XmlAttribute]
        public Verification Verification
        { get; set; }

        [XmlAttribute]
        public SessionType Type
        { get; set; }

        [XmlAttribute]
        public DateTime DateCreated
        { get; set; }

        [XmlElement("Location", typeof(Location))]
        public List<Location> Locations
        {
            get;
            set;
        }

        public int CycleIndex
        { get; set; }

        public string ImagePath
        { get; set; }

        /// <summary>
        /// The folder SaveSessionData writes the XML and backups into; RenameSession rebuilds it
        /// from BaseSessionsPath and the new name.
        /// </summary>
        public string SessionPath { get; set; }

        public List<string> LocationNames { get; set; }
        public List<string> CycleNames { get; set; }
        /// <summary>
        /// The constructor sets this to False, but WriteXml ignores the value and always writes
        /// True as the final element, after all locations and verification samples.
        /// </summary>
        [XmlElement]
        public string FinishedWriting
        { get; set; }

        public Session()
        {
            Locations = new List<Location>();
            CycleNames = new List<string>();
            LocationNames = new List<string>();
            RenameSessionDelay = false;
        }
        /// <summary>
        /// When true, RenameSession treats OldSessionName, rather than Name, as the name the files
        /// on disk still carry.
        /// </summary>
        public bool RenameSessionDelay;
        /// <summary>
        /// The name as read from the XML, before trimming and character replacement; when it is set
        /// and differs from Name, SaveSessionData backs up and then deletes the file carrying this
        /// name.
        /// </summary>
        public string OldSessionName;
        /// <summary>
        /// Starts a session with one default cycle name and one default location name in the lists,
        /// a tolerance of 2.0, no calibration or verification, and the current time.
        /// </summary>
        public Session(string newName, SessionType newType)
            : this()
        {
            Name = newName;
            Type = newType;
            CalibrationName = "";
            Calibration = null;
            VerificationName = "";
            Verification = null;
            VerificationResult = "";
            IsVerified = false;
            NeedsVerification = false;
            VerifySession = false;

            CycleNames.Add(Cycle.InitialCycleDefaultName);
            LocationNames.Add(Location.DefaultName);

            Tolerance = 2.0;
            LocationIndex = 0;
            CycleIndex = 0;
            DateCreated = DateTime.Now;
            Comments = string.Empty;
            FinishedWriting = false.ToString();
        }

        /// <summary>
        /// Attributes are written in the order ReadXml reads them, and VerificationResult is stored
        /// under the name VerificationValue. Tolerance and the indexes use the general format, and
        /// DateCreated uses the current culture's full date/time pattern.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("Comments", this.Comments);
            writer.WriteAttributeString("CalibrationName", this.CalibrationName);
            writer.WriteAttributeString("VerificationName", this.VerificationName);
            writer.WriteAttributeString("VerificationValue", this.VerificationResult);
            writer.WriteAttributeString("ImagePath", this.ImagePath);
            writer.WriteAttributeString("Type", this.Type.ToString());
            writer.WriteAttributeString("Tolerance", this.Tolerance.ToString("G"));
            writer.WriteAttributeString("CycleIndex", this.CycleIndex.ToString("G"));
            writer.WriteAttributeString("LocationIndex", this.LocationIndex.ToString("G"));
            writer.WriteAttributeString("DateCreated", this.DateCreated.ToString("F"));
            writer.WriteAttributeString("IsVerified", this.IsVerified.ToString());
            writer.WriteAttributeString("NeedsVerification", this.NeedsVerification.ToString());
            writer.WriteStartElement("Locations");//children location
            // This count tells ReadXml how many Location elements to read.
            writer.WriteAttributeString("count", this.Locations.Count.ToString());
            foreach (Location loc in this.Locations)
            {
                writer.WriteStartElement("Location");
                loc.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Verification samples are written only when IsVerified is set, and Verification must
            // then be non-null; each sample is written with its tested values.
            if (IsVerified)
            {
                writer.WriteStartElement("Verification");
                writer.WriteAttributeString("SampleCount", this.Verification.VerificationSamples.Count.ToString());
                foreach (VerificationSample vsample in Verification.VerificationSamples)
                {
                    writer.WriteStartElement("VerificationSample");
                    vsample.WriteXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteStartElement("FinishedWriting");
            writer.WriteString(true.ToString());
            writer.WriteEndElement();

        }

        /// <summary>
        /// With RenameSessionDelay set, the files on disk still carry OldSessionName, so that name
        /// is the source; e.g. old name A and new name B move A\A.png to A\B.png and delete
        /// A\A.xml.
        /// </summary>
        public void RenameSession(string newName)
        {
            string tmpName;
            if (RenameSessionDelay)
            {
                tmpName = OldSessionName;
            }
            else
            {
                tmpName = Name;
            }

            // Handle the image (if it exists).
            string src = Path.Combine(FileStructure.BaseSessionsPath,
                                tmpName,
                                tmpName + ".png");
            string dst = Path.Combine(FileStructure.BaseSessionsPath,
                                tmpName,
                                newName + ".png");
          

            string fileXML=Path.Combine(FileStructure.BaseSessionsPath,
                                       tmpName,
                                       tmpName + ".xml");
            if (File.Exists(src))
            {
                File.Move(src, dst);
                // Every occurrence of the old name in ImagePath is replaced, so both the folder
                // and the file parts follow the rename.
                ImagePath = ImagePath.Replace(tmpName, newName);
            }
            // The old XML is deleted here; SaveSessionData, called at the end, writes the file
            // under the new name.
            File.Delete(fileXML);

            // The file steps above use paths under the old folder, so they run before
            // RenameSessionFolder, and Name and SessionPath change only after it.
            FileStructure.RenameSessionFolder(newName);
            Name = newName;
            SessionPath = Path.Combine(FileStructure.BaseSessionsPath,
                                       Name);
            SaveSessionData();
        }

        /// <summary>
        /// Serializes the whole session to Name.xml in SessionPath, then copies the file named for
        /// oldName into BackupXml and, after a rename, deletes that file.
        /// </summary>
        public void SaveSessionData()
        {
            // oldName is OldSessionName when that is set and differs from Name, otherwise Name;
            // when they are equal, the backup copies the file just written.
            string oldName=OldSessionName;
            if(OldSessionName!=Name&&!string.IsNullOrEmpty(OldSessionName))
                oldName=OldSessionName;
            else
                oldName=Name;
            string backupPath = Path.Combine(SessionPath, "BackupXml");
            string tmpPath = Path.Combine(SessionPath,oldName + ".xml");
            string path = Path.Combine(SessionPath, Name + ".xml");

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Session));
                using (TextWriter writer = new StreamWriter(path))
                {
                    serializer.Serialize(writer, this);
                    writer.Close();
                }

                if (!Directory.Exists(backupPath))
                {
                    Directory.CreateDirectory(backupPath);
                }

                if (File.Exists(tmpPath))
                {
                    // Backups are numbered by the count of files already in the folder plus one,
                    // e.g. three files give SessionVM_<Name>_4.xml; an existing file of that name
                    // is overwritten.
                    int i = Directory.GetFiles(backupPath).Length;
                    i++;
                    File.Copy(tmpPath, Path.Combine(backupPath, "SessionVM_" + Name + "_" + i + ".xml"), true);
                }
                if(OldSessionName!=Name&&!string.IsNullOrEmpty(OldSessionName))
                    File.Delete(tmpPath);
            }
            catch (Exception ex)
            {
                // On any failure the error is logged, and the existing Name.xml and the SVM_
                // backup under BaseSessionsPath are copied to backups prefixed 1_, overwriting
                // earlier copies with that number.
                Logger.Log("SaveSessionData", LogType.Error, ex);
                int backupNumber = 1;
                path = Path.Combine(FileStructure.BaseSessionsPath, Name, Name + ".xml");
                if (File.Exists(path))
                {
                    string sessionBackup = Path.Combine(FileStructure.BaseSessionsPath, Name, "BackupXml", backupNumber + "_" + Name + ".xml");
                    File.Copy(path, sessionBackup, true);
                }
                path = Path.Combine(FileStructure.BaseSessionsPath, Name, "BackupXml", "SVM_" + Name + ".xml");
                if (File.Exists(path))
                {
                    string svmBackup = Path.Combine(FileStructure.BaseSessionsPath,Name,"BackupXml", backupNumber + "_SVM_" + Name + ".xml");
                    File.Copy(path, svmBackup, true);
                }
            }
        }

        /// <summary>
        /// The name as stored is kept in OldSessionName before Name is trimmed and cleaned, so a
        /// later save can find the file that carries it.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.MoveToContent();
            OldSessionName = FileStructure.GetAttributeSafe(reader, "Name", typeof(string)) as string;
            this.Name = (FileStructure.GetAttributeSafe(reader, "Name", typeof(string)) as string).Trim();
            // Characters invalid in a file name become '_' because Name is used as a folder and
            // file name.
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                this.Name = this.Name.Replace(c, '_');
            }
            this.Comments = FileStructure.GetAttributeSafe(reader, "Comments", typeof(string)) as string;
            this.CalibrationName = FileStructure.GetAttributeSafe(reader, "CalibrationName", typeof(string)) as string;
            this.VerificationName = FileStructure.GetAttributeSafe(reader, "VerificationName", typeof(string)) as string;
            this.VerificationResult = FileStructure.GetAttributeSafe(reader, "VerificationValue", typeof(string)) as string;
            this.ImagePath = FileStructure.GetAttributeSafe(reader, "ImagePath", typeof(string)) as string;
            this.Type = (SessionType)FileStructure.GetAttributeSafe(reader, "Type", typeof(SessionType));
            this.Tolerance = (double)FileStructure.GetAttributeSafe(reader, "Tolerance", typeof(double));
            this.CycleIndex = (int)FileStructure.GetAttributeSafe(reader, "CycleIndex", typeof(int));
            this.LocationIndex = (int)FileStructure.GetAttributeSafe(reader, "LocationIndex", typeof(int));
            this.DateCreated = (DateTime)FileStructure.GetAttributeSafe(reader, "DateCreated", typeof(DateTime));
            this.IsVerified = (bool)FileStructure.GetAttributeSafe(reader, "IsVerified", typeof(bool));
            this.NeedsVerification = (bool)FileStructure.GetAttributeSafe(reader, "NeedsVerification", typeof(bool));

            reader.ReadToFollowing("Locations");

            // Exactly count locations are read, and each Location reads its own element from the
            // shared reader.
            int locCount = (int)FileStructure.GetAttributeSafe(reader, "count", typeof(int));
            Locations = new List<Location>();
            for (int i = 0; i < locCount; i++)
            {
                Location loc = new Location(this, string.Empty);
                loc.ReadXml(reader);
                // LocationNames gets each new loaded name once, and any empty entry is removed
                // each time a name is added.
                if (!LocationNames.Contains(loc.Name))
                {
                    LocationNames.Remove(string.Empty);
                    LocationNames.Add(loc.Name);
                }
            }

            // A Verification object is always created, using VerificationName as both its name and
            // its description, even for a session that is not verified.
            Verification = new Verification(this.VerificationName, this.VerificationName);

            // Samples are read when IsVerified is set, as WriteXml writes the Verification element
            // only then.
            if (this.IsVerified)
            {
                // Load the verification samples.
                reader.ReadToFollowing("Verification");
                int sampleCount = (int)FileStructure.GetAttributeSafe(reader, "SampleCount", typeof(int));

                for (int i = 0; i < sampleCount; i++)
                {
                    VerificationSample vSample = new VerificationSample();
                    vSample.ReadSessionXml(reader);
                    // WasFound is not stored, so a sample counts as found when any tested value is
                    // non-zero; all three at exactly 0.0 leave it false.
                    if (!(vSample.TestedA == 0.0 && vSample.TestedB == 0.0 && vSample.TestedC == 0.0))
                        vSample.WasFound = true;
                    Verification.VerificationSamples.Add(vSample);
                }


            }
        }

        public BitmapSource LoadImageFromFile()
        {
            return ImageIO.LoadImage(ImagePath);
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Flattens the cycles of all locations into one new list, location by location in
        /// Locations order.
        /// </summary>
        public List<Cycle> GetCycles()
        {
            return Locations.SelectMany(l => l.Cycles).ToList();
        }
    }
}
