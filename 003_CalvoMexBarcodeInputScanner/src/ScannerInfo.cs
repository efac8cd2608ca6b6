/*
 * Reads the scanner details from the XML of a GetAttribute reply. The two required attributes are
 * looked up by id inside outArgs/arg-xml/response/attrib_list, while the GUID, model number and
 * serial number come directly from arg-xml. The scanner id comes from outArgs. Any missing
 * element, missing attribute, unparseable date or unknown device class makes the constructor
 * throw.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace CalvoMex.BarcodeInput.Scanner
{
    internal class ScannerInfo
    {
        public DateTime DateOfManufacture { get; }
        public DeviceClass DeviceClass { get; }
        private readonly Guid _guid;
        public Guid Guid => _guid;
        public string ModelNumber { get; }
        public int ScannerId { get; }
        public string SerialNumber { get; }

        public ScannerInfo(string xmlArgs)
        {
            // Each Element call returns null when the element is absent, so a reply with a
            // different shape fails with NullReferenceException on the next step.
            var xOutArgs = XDocument.Parse(xmlArgs).Element("outArgs");
            var xAttributeData = xOutArgs.Element("arg-xml");
            var xResponse = xAttributeData.Element("response");
            var xAttributes = xResponse.Element("attrib_list");

            var ienAttributes = xAttributes.Elements();
            // First throws InvalidOperationException when no attribute has this id, which is why
            // GetScannerInfo asks only for ids the scanner reported.
            var deviceClass = ienAttributes.First(a => a.Element("id").Value == "20007").Element("value").Value.Trim();
            var dateOfManufacture = ienAttributes.First(a => a.Element("id").Value == "535").Element("value").Value.Trim();

            DeviceClass = ParseDeviceClass(deviceClass);
            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read.
            DateOfManufacture = DateTime.Parse(dateOfManufacture);
            // An unreadable GUID becomes Guid.Empty instead of throwing, so it is the only field
            // that tolerates bad input.
            if (!Guid.TryParse(xAttributeData.Element("GUID").Value.Trim(), out _guid)) _guid = Guid.Empty;
            ModelNumber = xAttributeData.Element("modelnumber").Value.Trim();
            ScannerId = int.Parse(xOutArgs.Element("scannerID").Value.Trim());
            SerialNumber = xAttributeData.Element("serialnumber").Value.Trim();
        }

        private DeviceClass ParseDeviceClass(string dc)
        {
            switch (dc)
            {
                case "Cordless Imager":
                    return CalvoMex.BarcodeInput.Scanner.DeviceClass.CordlessImager;
                case "Cordless Base":
                    return CalvoMex.BarcodeInput.Scanner.DeviceClass.CordlessBase;
                case "Cradle":
                    return CalvoMex.BarcodeInput.Scanner.DeviceClass.Cradle;
                case "Bluetooth Imager":
                    return CalvoMex.BarcodeInput.Scanner.DeviceClass.BluetoothImager;
                default:
                    // Any device class text other than the four listed, including a difference in
                    // case or spacing, makes the whole ScannerInfo construction fail.
                    throw new ArgumentException();
            }
        }
    }
}
