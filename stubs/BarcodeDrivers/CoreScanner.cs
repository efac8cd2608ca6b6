// Stand-in for the Zebra CoreScanner driver (COM CoreScanner.CCoreScanner / CCoreScannerClass),
// which only exists on Windows with the driver installed. It keeps the scanners that a test or the
// example attaches, answers in the driver's XML and raises a scan event when their trigger is
// pulled (PullTrigger).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace CoreScanner
{
    public delegate void BarcodeEventHandler(short eventType, ref string pscanData);

    /// <summary>
    /// A scanner plugged into the machine, as a test or the example attaches it.
    /// </summary>
    public class AttachedScanner
    {
        public int ScannerId;
        public string HostMode = "SNAPI";
        public string ModelNumber = "";
        public string SerialNumber = "";
        public Guid Guid = Guid.NewGuid();
        /// <summary>Attribute id to value, as the scanner's firmware reports them.</summary>
        public Dictionary<int, string> Attributes = new Dictionary<int, string>();
        public int Reboots;
    }

    public class CCoreScannerClass
    {
        public const int StatusSuccess = 0, InvalidAppHandle = 100, CommLibUnavailable = 104, OperationFailed = 106;
        private const int BarcodeEventId = 1, DecodeGood = 1;
        private const string SnapiHostVariant = "XUA-45001-10";

        /// <summary>The scanners plugged in, shared by every session as the one driver service.</summary>
        public static readonly List<AttachedScanner> Attached = new List<AttachedScanner>();
        /// <summary>False when the driver service is stopped.</summary>
        public static bool ServiceRunning = true;
        private static readonly List<CCoreScannerClass> OpenSessions = new List<CCoreScannerClass>();

        private readonly HashSet<int> _registeredEvents = new HashSet<int>();

        public event BarcodeEventHandler BarcodeEvent;

        private int Check(int appHandle)
        {
            if (!ServiceRunning) return CommLibUnavailable;
            lock (OpenSessions)
                return appHandle == 0 && OpenSessions.Contains(this) ? StatusSuccess : InvalidAppHandle;
        }

        public void Open(int appHandle, short[] scannerTypes, short numberOfScannerTypes, out int status)
        {
            status = !ServiceRunning ? CommLibUnavailable
                : appHandle != 0 ? InvalidAppHandle
                : scannerTypes.Length != numberOfScannerTypes ? OperationFailed : StatusSuccess;
            if (status == StatusSuccess)
                lock (OpenSessions)
                    if (!OpenSessions.Contains(this)) OpenSessions.Add(this);
        }

        public void Close(int appHandle, out int status)
        {
            status = Check(appHandle);
            if (status != StatusSuccess) return;
            lock (OpenSessions) OpenSessions.Remove(this);
            _registeredEvents.Clear();
        }

        public void GetScanners(out short numberOfScanners, int[] scannerIdList, out string outXml, out int status)
        {
            numberOfScanners = 0;
            outXml = "";
            status = Check(0);
            if (status != StatusSuccess) return;
            var scanners = Attached.ToList();
            numberOfScanners = (short)scanners.Count;
            for (var i = 0; i < scanners.Count && i < scannerIdList.Length; i++) scannerIdList[i] = scanners[i].ScannerId;
            outXml = new XElement("scanners", new XAttribute("count", scanners.Count),
                scanners.Select(s => new XElement("scanner", new XAttribute("type", s.HostMode),
                    new XElement("scannerID", s.ScannerId),
                    new XElement("serialnumber", s.SerialNumber),
                    new XElement("GUID", s.Guid.ToString("N").ToUpperInvariant()),
                    new XElement("modelnumber", s.ModelNumber)))).ToString();
        }

        public void ExecCommand(int opcode, ref string inXml, out string outXml, out int status)
        {
            outXml = "";
            status = Check(0);
            if (status != StatusSuccess) return;
            var inArgs = XElement.Parse(inXml);
            var args = inArgs.Element("cmdArgs");
            var scanner = Attached.FirstOrDefault(s => s.ScannerId.ToString() == inArgs.Element("scannerID")?.Value.Trim());
            switch (opcode)
            {
                case 1001:
                case 1002:
                    // The second arg-int holds the comma-joined event ids.
                    var ids = args.Elements("arg-int").ElementAt(1).Value.Split(',').Select(int.Parse);
                    foreach (var id in ids)
                        if (opcode == 1001) _registeredEvents.Add(id);
                        else _registeredEvents.Remove(id);
                    return;
                case 5000 when scanner != null:
                    outXml = AttributeReply(scanner, opcode, scanner.Attributes.Keys.OrderBy(k => k).Select(k => new XElement("attribute", k)));
                    return;
                case 5001 when scanner != null:
                    var wanted = args.Element("arg-xml").Element("attrib_list").Value
                        .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse);
                    outXml = AttributeReply(scanner, opcode, wanted.Where(scanner.Attributes.ContainsKey)
                        .Select(k => new XElement("attribute", new XElement("id", k), new XElement("value", scanner.Attributes[k]))));
                    return;
                case 6200 when scanner != null:
                    // Switch host mode: the first arg-string names the host variant. The scanner
                    // restarts in the new mode and the driver lists it under a new id.
                    if (args.Element("arg-string").Value != SnapiHostVariant) break;
                    scanner.HostMode = "SNAPI";
                    scanner.ScannerId = Attached.Max(s => s.ScannerId) + 1;
                    return;
                case 2019 when scanner != null:
                    // Reboot the scanner.
                    scanner.Reboots++;
                    outXml = new XElement("outArgs", new XElement("scannerID", scanner.ScannerId)).ToString();
                    return;
            }
            status = OperationFailed;
        }

        private static string AttributeReply(AttachedScanner scanner, int opcode, IEnumerable<XElement> attributes)
        {
            return new XElement("outArgs",
                new XElement("scannerID", scanner.ScannerId),
                new XElement("arg-xml",
                    new XElement("modelnumber", scanner.ModelNumber),
                    new XElement("serialnumber", scanner.SerialNumber),
                    new XElement("GUID", scanner.Guid.ToString("N").ToUpperInvariant()),
                    new XElement("response", new XElement("opcode", opcode), new XElement("attrib_list", attributes)))).ToString();
        }

        /// <summary>
        /// The operator pulls the trigger of an attached scanner and it reads the given text:
        /// every open session registered for barcode events receives the scan.
        /// </summary>
        public static void PullTrigger(int scannerId, string barcode)
        {
            var scanner = Attached.First(s => s.ScannerId == scannerId);
            List<CCoreScannerClass> sessions;
            lock (OpenSessions) sessions = OpenSessions.Where(s => s._registeredEvents.Contains(BarcodeEventId)).ToList();
            foreach (var session in sessions)
            {
                var scanXml = new XElement("outArgs",
                    new XElement("scannerID", scanner.ScannerId),
                    new XElement("arg-xml", new XElement("scandata",
                        new XElement("modelnumber", scanner.ModelNumber),
                        new XElement("serialnumber", scanner.SerialNumber),
                        new XElement("GUID", scanner.Guid.ToString("N").ToUpperInvariant()),
                        new XElement("datalabel", string.Join(" ", barcode.Select(c => "0x" + ((int)c).ToString("X2"))))))).ToString();
                session.BarcodeEvent?.Invoke(DecodeGood, ref scanXml);
            }
        }
    }

    /// <summary>
    /// The driver's COM object under the name its interface carries.
    /// </summary>
    public class CCoreScanner : CCoreScannerClass
    {
    }
}
