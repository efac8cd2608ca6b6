/*
 * A verification holds the desired values for a set of reference targets, together with the result
 * of comparing measured samples with them. LoadFromFile and SaveToFile use a standalone XML file
 * with a VerificationSamples element whose Count attribute gives the number of samples. Verify
 * fills in each sample's tested values and differences and sets Result.
 */
using WELROVO.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using WELROVO.Enums;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Schema;
using System.Xml;

namespace WELROVO.Models
{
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
            using (XmlReader reader = XmlReader.Create(path))
            {
                // Reads the attributes of the first Verification element, then replaces the
                // current samples with Count samples read in the desired-value format.
                reader.ReadToFollowing("Verification");
                this.Name = FileStructure.GetAttributeSafe(reader, "Name", typeof(string)) as string;
                this.Description = FileStructure.GetAttributeSafe(reader, "Description", typeof(string)) as string;
                this.Result = (double)FileStructure.GetAttributeSafe(reader, "Result", typeof(double));
                this.DateCreated = (DateTime)FileStructure.GetAttributeSafe(reader, "DateCreated", typeof(DateTime));

                reader.ReadToFollowing("VerificationSamples");
                int count = (int)FileStructure.GetAttributeSafe(reader, "Count", typeof(int));

                VerificationSamples.Clear();
                for (int i = 0; i < count; i++)
                {
                    VerificationSample sample = new VerificationSample();
                    sample.ReadXml(reader);
                    VerificationSamples.Add(sample);
                }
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

                // A new GUID is written on every save, so the ID differs each time even for the
                // same data; DesiredX, DesiredY and DesiredZ are always written as 0.
                writer.WriteAttributeString("ID", Guid.NewGuid().ToString());
                writer.WriteAttributeString("Name", this.Name);
                writer.WriteAttributeString("Description", this.Description);
                writer.WriteAttributeString("Result", this.Result.ToString());
                writer.WriteAttributeString("DesiredX", "0");
                writer.WriteAttributeString("DesiredY", "0");
                writer.WriteAttributeString("DesiredZ", "0");
                // Written with the current culture's default DateTime format, unlike the full
                // pattern the session and cycle files use.
                writer.WriteAttributeString("DateCreated", this.DateCreated.ToString());

                writer.WriteStartElement("VerificationSamples");
                writer.WriteAttributeString("Count", VerificationSamples.Count.ToString());
                foreach (VerificationSample vSample in VerificationSamples)
                {
                    writer.WriteStartElement("VerificationSample");
                    // Samples are written in the desired-value format, which LoadFromFile reads
                    // back through VerificationSample.ReadXml.
                    vSample.WriteNewVerificationXml(writer);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Compares measured samples with the desired values: a sample is matched by its target
        /// number, and Result is the largest difference of A, B or C. A sample that is not found
        /// keeps tested values of zero.
        /// </summary>
        public AnalyzeCode Verify(IEnumerable<Sample> measured, double tolerance)
        {
            // Returning early here keeps Max below from running on an empty list, which would
            // throw.
            if (!VerificationSamples.Any()) return AnalyzeCode.NoVerificationFound;
            var samples = measured.ToList();
            foreach (VerificationSample vSample in VerificationSamples)
            {
                // With duplicate indexes the first matching sample wins; an unmatched target also
                // gets zero differences, so it never raises Result.
                var sample = samples.FirstOrDefault(s => s.Index == vSample.ReferenceNumber);
                vSample.WasFound = sample != null;
                vSample.TestedA = sample?.A ?? 0;
                vSample.TestedB = sample?.B ?? 0;
                vSample.TestedC = sample?.C ?? 0;
                vSample.DifferenceA = vSample.WasFound ? vSample.TestedA - vSample.DesiredA : 0;
                vSample.DifferenceB = vSample.WasFound ? vSample.TestedB - vSample.DesiredB : 0;
                vSample.DifferenceC = vSample.WasFound ? vSample.TestedC - vSample.DesiredC : 0;
            }
            // Result is the largest absolute difference over all targets and all three values,
            // e.g. differences 0.5, -3 and 1 give 3, which fails a tolerance of 2.
            Result = VerificationSamples.Max(s => new[] { s.DifferenceA, s.DifferenceB, s.DifferenceC }.Max(Math.Abs));
            // Being over tolerance is reported ahead of missing targets, and a Result exactly
            // equal to the tolerance passes.
            if (Result > tolerance) return AnalyzeCode.InvalidVerification;
            return VerificationSamples.All(s => s.WasFound) ? AnalyzeCode.VerificationSucceeded : AnalyzeCode.MissingVerificationTargets;
        }

        /// <summary>
        /// The shown text is Description, not Name.
        /// </summary>
        public override string ToString()
        {
            return this.Description;
        }
    }
}
