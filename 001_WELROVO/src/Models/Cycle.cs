/*
 * A cycle belongs to one location of a session and owns its samples, its image file paths and its
 * XML form. The full constructor wires a new cycle into that tree: it creates the cycle's folder
 * when needed, records the name on the session and adds the cycle to the location's cycles.
 * ReadXml and WriteXml use a Samples element whose count attribute says how many Sample elements
 * follow, and SaveToFile runs this through XmlSerializer.
 */
using WELROVO.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Xml.Schema;

namespace WELROVO.Models
{
    public class Cycle : ViewModelBase, IXmlSerializable
    {
        public static string InitialCycleDefaultName = "Initial";

        private string _name;
        [XmlAttribute]
        public string Comments
        { get; set; }

        [XmlAttribute]
        public DateTime DateCreated
        { get; set; }

        [XmlAttribute]
        public bool IsReference
        { get; set; }

        public bool IsVerification
        { get; set; }

        [XmlAttribute]
        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value, "Name"); }
        }

        public int Id
        {
            get;
            set;
        }

        /// <summary>
        /// Built from the session, location and cycle names, e.g. session S1, location L1 and cycle
        /// Initial give BaseSessionsPath\S1\L1\Initial.png; Location and its Session must be set
        /// before this is read.
        /// </summary>
        public string ImagePath
        {
            get
            {
                return Path.Combine(FileStructure.BaseSessionsPath, Location.Session.Name, Location.Name, Name)+".png";
            }
        }

        /// <summary>
        /// Same layout as ImagePath, with a Snapshots folder before the file name.
        /// </summary>
        public string SnapshotPath
        {
            get
            {
                return Path.Combine(FileStructure.BaseSessionsPath, Location.Session.Name, Location.Name, "Snapshots",Name) + ".png";
            }
        }

        public Location Location
        {
            get;
            set;
        }

        /// <summary>
        /// When true, the next LoadImageFromFile bypasses the WPF image cache and clears this flag,
        /// so only that one load skips the cache.
        /// </summary>
        public bool Imported
        {
            get;
            set;
        }

        [XmlElement("Sample", typeof(Sample))]
        public List<Sample> Samples
        {
            get;
            set;
        }

        public byte[,] LaserMap
        {
            get;
            set;
        }

        public Cycle()
        {
            Samples = new List<Sample>();
            Comments = "[Cycle Comments]";
        }

        public Cycle(Location location, string newCycleName, string newComments, DateTime newDate, bool isRef)
            : this()
        {
            Name = newCycleName;
            Comments = newComments;
            DateCreated = newDate;
            IsReference = isRef;
            Location = location;

            // A folder is created only for a non-empty name whose folder under the session path is
            // missing, so building a cycle for an existing folder leaves that folder as it is.
            if (newCycleName != string.Empty && !Directory.Exists(Path.Combine(Location.Session.SessionPath, Location.Name, newCycleName)))
            {
                FileStructure.CreateCycleFolder(this);
            }
            // The session's CycleNames keeps one entry per name, but the cycle itself is added to
            // Location.Cycles on every call.
            if (!Location.Session.CycleNames.Contains(newCycleName))
            {
                Location.Session.CycleNames.Add(newCycleName);
            }
            Location.Cycles.Add(this);
        }

        /// <summary>
        /// Returns null when Location is null, when the file is missing, or when loading throws; in
        /// the last case the error is logged.
        /// </summary>
        public BitmapImage LoadImageFromFile()
        {
            if (Location != null)
            {
                if (File.Exists(ImagePath))
                {
                    try
                    {
                        BitmapImage bmi = new BitmapImage();
                        bmi.BeginInit();
                        if (!Imported)
                        {
                            // OnLoad reads the whole image during EndInit, so the returned bitmap
                            // does not keep the file open.
                            bmi.CacheOption = BitmapCacheOption.OnLoad;
                        }
                        else
                        {
                            // Skips the shared image cache, so an image loaded earlier from the
                            // same path is not reused.
                            bmi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                            Imported = false;
                            bmi.CacheOption = BitmapCacheOption.OnLoad;
                            FileStream fileStream = new FileStream(ImagePath, FileMode.Open, FileAccess.Read);
                            fileStream.Close();
                        }
                        bmi.UriSource = new Uri(ImagePath);
                        bmi.EndInit();
                        Console.WriteLine("Read " + ImagePath);
                        return bmi;
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Failed to load image from file", LogType.Error, ex);
                        return null;
                    }
                }
            }
            return null;
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the attributes of the next Cycle element, then reads exactly as many samples as
        /// the count attribute of the following Samples element says; each Sample reads itself and
        /// gets this cycle as its parent.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            reader.ReadToFollowing("Cycle");
            this.Name = FileStructure.GetAttributeSafe(reader, "Name", typeof(string)) as string;
            this.Comments = FileStructure.GetAttributeSafe(reader, "Comments", typeof(string)) as string;
            this.DateCreated = (DateTime)FileStructure.GetAttributeSafe(reader, "DateCreated", typeof(DateTime));
            this.IsReference = (bool)FileStructure.GetAttributeSafe(reader, "IsReference", typeof(bool));

            reader.ReadToFollowing("Samples");

            int sampleCount = (int)FileStructure.GetAttributeSafe(reader, "count", typeof(int));
            Samples = new List<Sample>();
            for (int i = 0; i < sampleCount; i++)
            {
                Sample sample = new Sample(this);
                sample.ReadXml(reader);              
                Samples.Add(sample);
            }
        }

        /// <summary>
        /// Writes only the cycle's attributes and children, while the enclosing element comes from
        /// the caller or XmlSerializer. DateCreated uses the current culture's full date/time
        /// pattern, and Id, Imported, IsVerification and LaserMap are not written.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("Comments", this.Comments);
            writer.WriteAttributeString("DateCreated", this.DateCreated.ToString("F"));
            writer.WriteAttributeString("IsReference", this.IsReference.ToString());
            writer.WriteStartElement("Samples");
            writer.WriteAttributeString("count", this.Samples.Count.ToString());
            foreach (Sample sample in Samples)
            {
                writer.WriteStartElement("Sample");
                sample.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

        }

        /// <summary>
        /// Writes Cycle.txt inside the given folder, overwriting any existing file; the serializer
        /// calls WriteXml because the class implements IXmlSerializable.
        /// </summary>
        public void SaveToFile(string path)
        {
            var serializer = XmlSerializer.FromTypes(new[] { typeof(Cycle) })[0];

            using (TextWriter writer = new StreamWriter(Path.Combine(path, "Cycle.txt")))
            {
                serializer.Serialize(writer, this);
                writer.Close();
            }
        }
    }
}
