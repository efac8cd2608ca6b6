using WELROVO.Data;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using System.Xml;

namespace WELROVO.Models
{
    /// <summary>
    /// Reference verification with its samples, saved to and loaded from its own XML file.
    /// </summary>
    public class Verification
    {

        public string Description
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public double Result
        {
            get;
            set;
        }

        public DateTime DateCreated
        {
            get;
            set;
        }

        public List<VerificationSample> VerificationSamples
        {
            get;
            set;
        }

        /// <summary>
        /// Result starts at 0 here; the named constructor leaves it at its default value.
        /// </summary>
        public Verification()
        {
            VerificationSamples = new List<VerificationSample>();
            DateCreated = DateTime.Now;
            Result = 0;
        }

        public Verification(string name, string description)
        {
            Name = name;
            Description = description;
            DateCreated = DateTime.Now;
            VerificationSamples = new List<VerificationSample>();
        }

        /// <summary>
        /// Loads the currently saved values for verification.
        /// </summary>
        public void LoadFromFile(string path)
        {
            // The reader is not disposed, so the file can stay open until it is collected.
            XmlReader reader = XmlReader.Create(path);
            reader.ReadToFollowing("Verification");
            this.Name = FileStructure.GetAttributeSafe(reader, "Name", typeof(string)) as string;
            this.Description = FileStructure.GetAttributeSafe(reader, "Description", typeof(string)) as string;
            this.Result = (double)FileStructure.GetAttributeSafe(reader, "Result", typeof(double));
            this.DateCreated = (DateTime)FileStructure.GetAttributeSafe(reader, "DateCreated", typeof(DateTime));

            reader.ReadToFollowing("VerificationSamples");
            // The count attribute is "Count" here, while session files use lowercase "count".
            int count = (int)FileStructure.GetAttributeSafe(reader, "Count", typeof(int));

            VerificationSamples.Clear();
            for (int i = 0; i < count; i++)
            {
                VerificationSample sample = new VerificationSample();
                sample.ReadXml(reader);
                VerificationSamples.Add(sample);
            }
        }

        /// <summary>
        /// Saves the verification to a simple file.
        /// </summary>
        public void SaveToFile(string path)
        {
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            using (XmlWriter writer = XmlWriter.Create(path, xmlWriterSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Verification");

                // new Guid() is always the all-zero value, so every file gets the same ID.
                writer.WriteAttributeString("ID", new Guid().ToString());
                writer.WriteAttributeString("Name", this.Name);
                writer.WriteAttributeString("Description", this.Description);
                // The desired values are written as fixed zeros; LoadFromFile does not read them
                // back.
                writer.WriteAttributeString("DesiredX", "0");
                writer.WriteAttributeString("DesiredY", "0");
                writer.WriteAttributeString("DesiredZ", "0");
                writer.WriteAttributeString("DateCreated", this.DateCreated.ToString());

                writer.WriteStartElement("VerificationSamples");
                writer.WriteAttributeString("Count", VerificationSamples.Count.ToString());
                foreach (VerificationSample vSample in VerificationSamples)
                {
                    writer.WriteStartElement("VerificationSample");
                    vSample.WriteNewVerificationXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        public override string ToString()
        {
            return this.Description;
        }
    }
}
