/*
 * Stores one measured sample as attributes of a Sample XML element through IXmlSerializable:
 * WriteXml writes the attributes into an element the caller has already started, and ReadXml moves
 * to the next Sample element and reads the same attributes back. The owning Cycle is not written;
 * the session tests expect it to be linked again after reading.
 */
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using WELROVO.Data;

namespace WELROVO.Models
{
    /// <summary>
    /// One measured target of a cycle: its number, its readings A, B and C, and the gap and flush
    /// with the readings (GapR, FlushR) they were taken from.
    /// </summary>
    public class Sample : IXmlSerializable
    {
        public Cycle Cycle { get; set; }
        public int Index { get; set; }
        public double A { get; set; }
        public double B { get; set; }
        public double C { get; set; }
        public double Gap { get; set; }
        public double Flush { get; set; }
        public string GapR { get; set; }
        public string FlushR { get; set; }

        public Sample(Cycle cycle)
        {
            Cycle = cycle;
        }

        public XmlSchema GetSchema()
        {
            // No schema is provided, the usual return for IXmlSerializable.
            return null;
        }

        /// <summary>
        /// Reads the next Sample element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadToFollowing("Sample");
            // A missing attribute reads as the default of the requested type, as the session tests
            // check for GetAttributeSafe.
            Index = (int)FileStructure.GetAttributeSafe(reader, "Index", typeof(int));
            A = (double)FileStructure.GetAttributeSafe(reader, "A", typeof(double));
            B = (double)FileStructure.GetAttributeSafe(reader, "B", typeof(double));
            C = (double)FileStructure.GetAttributeSafe(reader, "C", typeof(double));
            Gap = (double)FileStructure.GetAttributeSafe(reader, "Gap", typeof(double));
            Flush = (double)FileStructure.GetAttributeSafe(reader, "Flush", typeof(double));
            GapR = FileStructure.GetAttributeSafe(reader, "GapR", typeof(string)) as string;
            FlushR = FileStructure.GetAttributeSafe(reader, "FlushR", typeof(string)) as string;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("Index", Index.ToString());
            // The round-trip format keeps every bit of the double, so a value such as 2.0 / 3
            // reads back equal.
            writer.WriteAttributeString("A", A.ToString("R"));
            writer.WriteAttributeString("B", B.ToString("R"));
            writer.WriteAttributeString("C", C.ToString("R"));
            writer.WriteAttributeString("Gap", Gap.ToString("R"));
            writer.WriteAttributeString("Flush", Flush.ToString("R"));
            writer.WriteAttributeString("GapR", GapR);
            writer.WriteAttributeString("FlushR", FlushR);
        }
    }
}
