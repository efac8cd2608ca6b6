using System.Xml.Linq;

namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// A scanner as the driver lists it, read from one scanner element of the list.
    /// </summary>
    public class BarcodeScanner
    {
        public string ScannerId { get; }

        public BarcodeScanner(string scannerXml)
        {
            ScannerId = XElement.Parse(scannerXml).Element("scannerID")?.Value.Trim();
        }
    }
}
