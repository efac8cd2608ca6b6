/*
 * One reference target in a verification, with desired, tested and difference values for A, B and
 * C. Two XML formats share the VerificationSample element. WriteXml and ReadSessionXml carry the
 * tested values inside a session file, while WriteNewVerificationXml and ReadXml carry the desired
 * values in a verification file. Neither format stores WasFound or the differences.
 */
using WELROVO.Data;
using System.Windows;
using System.Xml;

namespace WELROVO.Models
{
    public class VerificationSample
    {
        public double X1
        {
            get;
            set;
        }

        public double Y1
        {
            get;
            set;
        }

        public double X2
        {
            get;
            set;
        }

        public double Y2
        {
            get;
            set;
        }

        public double TestedA
        {
            get;
            set;
        }

        public double TestedB
        {
            get;
            set;
        }

        public double TestedC
        {
            get;
            set;
        }



        public double DifferenceA
        {
            get;
            set;
        }

        public double DifferenceB
        {
            get;
            set;
        }

        public double DifferenceC
        {
            get;
            set;
        }

        public double DesiredA
        {
            get;
            set;
        }

        public double DesiredB
        {
            get;
            set;
        }

        public double DesiredC
        {
            get;
            set;
        }

        public int OrderId
        {
            get;
            set;
        }

        /// <summary>
        /// Verification.Verify matches this against Sample.Index.
        /// </summary>
        public int ReferenceNumber
        {
            get;
            set;
        }

        public VerificationSample()
        {

        }

        /// <summary>
        /// A sample built from measured values starts as found, unlike the parameterless form,
        /// where WasFound stays false.
        /// </summary>
        public VerificationSample(double testedA, double testedB, double testedC, int refNum)
        {
            TestedA = testedA;
            TestedB = testedB;
            TestedC = testedC;
            ReferenceNumber = refNum;
            WasFound = true;
        }

        /// <summary>
        /// Not stored in XML; Verify sets it for each target, and Session.ReadXml derives it from
        /// the tested values.
        /// </summary>
        public bool WasFound
        {
            get;
            set;
        }

        /// <summary>
        /// OrderId and ReferenceNumber are written in both formats, and all numbers use the current
        /// culture's default text.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("TestedA", this.TestedA.ToString());
            writer.WriteAttributeString("TestedB", this.TestedB.ToString());
            writer.WriteAttributeString("TestedC", this.TestedC.ToString());
            writer.WriteAttributeString("ReferenceNumber", this.ReferenceNumber.ToString());
            writer.WriteAttributeString("OrderId", this.OrderId.ToString());
        }

        /// <summary>
        /// Writes the tested values under Desired attribute names, turning measured results into
        /// targets that ReadXml later loads as DesiredA, DesiredB and DesiredC.
        /// </summary>
        public void WriteNewVerificationXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("DesiredA", this.TestedA.ToString());
            writer.WriteAttributeString("DesiredB", this.TestedB.ToString());
            writer.WriteAttributeString("DesiredC", this.TestedC.ToString());
            writer.WriteAttributeString("ReferenceNumber", this.ReferenceNumber.ToString());
            writer.WriteAttributeString("OrderId", this.OrderId.ToString());
        }

        /// <summary>
        /// Reads the session format with Tested values, as WriteXml writes them.
        /// </summary>
        public void ReadSessionXml(System.Xml.XmlReader reader)
        {
            // Moves to the next VerificationSample element, so successive calls on one reader read
            // successive samples.
            reader.ReadToFollowing("VerificationSample");
            TestedA = (double)FileStructure.GetAttributeSafe(reader, "TestedA", typeof(double));
            TestedB = (double)FileStructure.GetAttributeSafe(reader, "TestedB", typeof(double));
            TestedC = (double)FileStructure.GetAttributeSafe(reader, "TestedC", typeof(double));
            ReferenceNumber = (int)FileStructure.GetAttributeSafe(reader, "ReferenceNumber", typeof(int));
            OrderId = (int)FileStructure.GetAttributeSafe(reader, "OrderId", typeof(int));
        }

        /// <summary>
        /// Verification-file format: fills only the desired values, leaving the tested values and
        /// differences for Verify.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadToFollowing("VerificationSample");
            DesiredA = (double)FileStructure.GetAttributeSafe(reader, "DesiredA", typeof(double));
            DesiredB = (double)FileStructure.GetAttributeSafe(reader, "DesiredB", typeof(double));
            DesiredC = (double)FileStructure.GetAttributeSafe(reader, "DesiredC", typeof(double));
            ReferenceNumber = (int)FileStructure.GetAttributeSafe(reader, "ReferenceNumber", typeof(int));
            OrderId = (int)FileStructure.GetAttributeSafe(reader, "OrderId", typeof(int));
        }
    }
}
