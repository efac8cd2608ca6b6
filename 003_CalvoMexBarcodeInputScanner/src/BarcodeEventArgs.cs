using System;
using System.Linq;
using System.Xml.Linq;

namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// A scan event of the driver: the id of the scanner that read it and the bytes of its
    /// datalabel, which the scan XML holds as hex ("0x41 0x42" is "AB").
    /// </summary>
    public class BarcodeEventArgs : EventArgs
    {
        public int ScannerId { get; }
        public byte[] DataLabel { get; }

        public BarcodeEventArgs(short eventType, string scanXml)
        {
            var xDoc = XDocument.Parse(scanXml);
            ScannerId = int.Parse(xDoc.Descendants("scannerID").First().Value.Trim());
            DataLabel = xDoc.Descendants("datalabel").First().Value
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(b => Convert.ToByte(b, 16)).ToArray();
        }
    }

    public class BarcodeReceivedEventArgs : EventArgs
    {
        public string Barcode { get; }

        public BarcodeReceivedEventArgs(string barcode)
        {
            Barcode = barcode;
        }
    }
}
