/*
 * Writes a calibration to an XML file as one Calibration element with Name, Description and
 * DateCreated attributes and one Image child per image path, and reads such a file back into an
 * existing instance. LoadFromFile relies on the same element and attribute names that SaveToFile
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using WELROVO.Data;

namespace WELROVO.Models
{
    /// <summary>
    /// A calibration of the camera pair and the image pairs it was made from, saved to and loaded
    /// from its own XML file.
    /// </summary>
    public class Calibration
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime DateCreated { get; set; }
        public List<string> Images { get; set; }

        public Calibration()
        {
            // A new calibration is stamped with the local time it was created; LoadFromFile
            // overwrites this.
            DateCreated = DateTime.Now;
            Images = new List<string>();
        }

        public Calibration(string name, List<string> images) : this()
        {
            Name = name;
            // The description starts equal to the name, so ToString shows the name until the
            // description changes.
            Description = name;
            // The caller's list itself is kept, so later changes to that list show up here.
            Images = images;
        }

        public void SaveToFile(string path)
        {
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteStartElement("Calibration");
                writer.WriteAttributeString("Name", Name);
                writer.WriteAttributeString("Description", Description);
                // The round-trip format keeps the full tick value and kind, so the loaded date
                // equals the saved one, as the data tests check.
                writer.WriteAttributeString("DateCreated", DateCreated.ToString("o"));
                foreach (string image in Images)
                {
                    writer.WriteStartElement("Image");
                    writer.WriteAttributeString("Path", image);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        public void LoadFromFile(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                reader.ReadToFollowing("Calibration");
                Name = FileStructure.GetAttributeSafe(reader, "Name", typeof(string)) as string;
                Description = FileStructure.GetAttributeSafe(reader, "Description", typeof(string)) as string;
                DateCreated = (DateTime)FileStructure.GetAttributeSafe(reader, "DateCreated", typeof(DateTime));
                // Cleared first, so loading into an instance that already holds images replaces
                // them instead of appending.
                Images.Clear();
                while (reader.ReadToFollowing("Image"))
                {
                    Images.Add(reader.GetAttribute("Path"));
                }
            }
        }

        public override string ToString()
        {
            return Description;
        }
    }
}
