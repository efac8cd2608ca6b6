/*
 * Wraps the CoreScanner COM object behind ICoreScanner. Enum flags become the arrays or XML
 * argument strings the COM calls take, and each returned status integer goes through
 * ValidateStatus, which turns three failure codes into exceptions. Barcode events from the COM
 * object are passed on through WhenBarcodeScanned. GetScanners first switches any listed scanners
 * to SNAPI when the scanner XML does not mention it, waits, and lists them again. It then builds a
 * ScannerInfo for each id through the two attribute queries in GetScannerInfo, dropping any
 * scanner whose query or parsing throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CoreScanner;

namespace CalvoMex.BarcodeInput.Scanner
{
    internal class CoreScannerComImpl : ICoreScanner
    {
        // ReSharper disable once PrivateFieldCanBeConvertedToLocalVariable
        private readonly CCoreScanner _cCoreScanner = new CCoreScanner();
        /// <summary>
        /// A settable delegate property rather than an event, so callers combine handlers onto it
        /// with += and -=. It stays null until the first handler is attached, which is why the
        /// forwarder uses ?.Invoke.
        /// </summary>
        public EventHandler<BarcodeEventArgs> WhenBarcodeScanned { get; set; }

        public CoreScannerComImpl()
        {
            // Subscribed once in the constructor, so every instance forwards the events of its own
            // COM object for as long as it lives.
            _cCoreScanner.BarcodeEvent += CCoreScannerOnBarcodeEvent;
        }

        /// <summary>
        /// Only InvalidAppHandle, CommLibUnavailable and OperationFailed throw; every other status
        /// value, success included, returns silently.
        /// </summary>
        private void ValidateStatus(ScannerStatus status)
        {
            switch (status)
            {
                case ScannerStatus.InvalidAppHandle:
                    throw new ArgumentException("Application handle is invalid");
                case ScannerStatus.CommLibUnavailable:
                    throw new InvalidOperationException("COM library unavailable");
                case ScannerStatus.OperationFailed:
                    throw new Exception("Operation Failed");
                default:
                    break;
            }
        }

        #region Event Handlers

        private void CCoreScannerOnBarcodeEvent(short eventType, ref string pscanData)
        {
            // The raw scan data string and event type are handed unchanged to BarcodeEventArgs.
            WhenBarcodeScanned?.Invoke(this, new BarcodeEventArgs(eventType, pscanData));
        }

        #endregion

        public void Open(ScannerTypes scannerTypes)
        {
            int status;
            // GetFlags expands the flags value into each defined member whose bits are all set in
            // it, so a combined value yields every member it covers, including itself if it is a
            // defined member.
            var scannerList = scannerTypes.GetFlags<short>().ToArray();
            _cCoreScanner.Open(Application.Handle.ToValue(), scannerList, (short) scannerList.Length, out status);
            ValidateStatus(status.ToStatusEnum());
        }

        public void Close()
        {
            int status;
            _cCoreScanner.Close(Application.Handle.ToValue(), out status);
            ValidateStatus(status.ToStatusEnum());
        }

        public void RegisterEvents(ScannerEvents scannerEvents)
        {
            string outXml;
            string inXml;
            // Starts at 0 because ExecCommand only runs when at least one flag is set; with no
            // flags, that 0 is what reaches ValidateStatus.
            int status = 0;
            var scannerEventArray = scannerEvents.GetFlags<int>().ToArray();
            var scannerEventCount = scannerEventArray.Length;
            if (scannerEventCount > 0)
            {
                // Builds inArgs/cmdArgs with a count and a comma-joined id list; for members with
                // values 1 and 2 this gives <arg-int>2</arg-int> then <arg-int>1,2</arg-int>.
                inXml = new XElement("inArgs",
                    new XElement("cmdArgs",
                        new XElement("arg-int", scannerEventCount),
                        new XElement("arg-int", string.Join<int>(",", scannerEventArray)))).ToString();
                _cCoreScanner.ExecCommand(ScannerCommand.RegisterEvents.ToValue(), ref inXml, out outXml, out status);
            }
            ValidateStatus(status.ToStatusEnum());
        }
        
        public void UnregisterEvents(ScannerEvents scannerEvents)
        {
            string outXml;
            string inXml;
            int status;
            var scannerEventArray = scannerEvents.GetFlags<int>().ToArray();
            var scannerEventCount = scannerEventArray.Length;
            if (scannerEventCount > 0)
            {
                inXml = new XElement("inArgs",
                    new XElement("cmdArgs",
                        new XElement("arg-int", scannerEventCount),
                        new XElement("arg-int", string.Join<int>(",", scannerEventArray)))).ToString();
                _cCoreScanner.ExecCommand(ScannerCommand.UnregisterEvents.ToValue(), ref inXml, out outXml,
                    out status);

                // Unlike RegisterEvents, the status check sits inside the branch, so an empty flag
                // set returns without any status check.
                ValidateStatus(status.ToStatusEnum());
            }
        }

        public IEnumerable<ScannerInfo> GetScanners()
        {
            short scannerCount;
            int status;
            string outXml;
            // A fixed 255-slot buffer for the COM call to fill; only the first scannerCount
            // entries are meaningful, hence the Take calls below.
            var connectedScannerIdList = new int[255];

            _cCoreScanner.GetScanners(out scannerCount, connectedScannerIdList, out outXml, out status);

            // change from IBM to SNAPI if needed 
            if (scannerCount > 0 && !outXml.Contains("SNAPI"))
            {
                // ChangeModeToSnapi does not check its status, so a scanner that fails to switch
                // is noticed only through the second listing.
                foreach (var scannerId in connectedScannerIdList.Take(scannerCount)) ChangeModeToSnapi(scannerId);
                // give some time for IBM to snapi change
                System.Threading.Thread.Sleep(10000);
                // The switched scanners restart under new ids, so the list is read again.
                _cCoreScanner.GetScanners(out scannerCount, connectedScannerIdList, out outXml, out status);

            }
            // Only the status of the last GetScanners call is checked; the statuses of the mode
            // switches are never looked at.
            ValidateStatus(status.ToStatusEnum());
            // The result is lazy: GetScannerInfo runs per scanner only when the sequence is
            // enumerated, and again on every later enumeration.
            return
                connectedScannerIdList.Take(scannerCount)
                    .Select(i =>
                    {
                        try
                        {
                            return GetScannerInfo(i);
                        }
                        catch (Exception)
                        {
                            // Any scanner whose attribute query or ScannerInfo parsing throws
                            // becomes null here and is filtered out, so one failing device does
                            // not fail the whole list.
                            return null;
                        }
                    }).Where(i => i != null);
        }

        /// <summary>
        /// Switches the given scanner to SNAPI. Its status is not checked.
        /// </summary>
        public void ChangeModeToSnapi(int scannerId)
        {
            string dslString = "XUA-45001-10";

            string outXml;

            int status;


            // The command id is passed to ExecCommand as is, not through the ScannerCommand enum.
            int SNAPI_ID = 6200;
            // The arguments are concatenated by hand: the scannerID, one arg-string holding
            // dslString, then two arg-bool TRUE values.
            string inXml = "<inArgs>" + "<scannerID>" + scannerId.ToString() + "</scannerID>" +
                             "<cmdArgs>" + "<arg-string>" + dslString + "</arg-string>" + "<arg-bool>" + "TRUE" + "</arg-bool>" + "<arg-bool>" + "TRUE" + "</arg-bool>" + "</cmdArgs>" + "</inArgs>";
            // The outXml and status are discarded, so a failed switch raises nothing here.
            _cCoreScanner.ExecCommand(SNAPI_ID, ref inXml, out outXml, out status);
            
        }

        /// <summary>
        /// Makes two round trips: GetAllAttributes lists the ids the scanner supports, and
        /// GetAttribute then fetches values only for the required ids found in that list.
        /// </summary>
        public ScannerInfo GetScannerInfo(int scannerId)
        {
            string outXml;
            int status;
            string inXml;
            // Compared as text against the values of the attribute elements, so both ids are kept
            // as strings.
            string[] requiredAttributes = { "535", "20007" };

            // the following executes the API to get a full list of attribute id's
            inXml = new XElement("inArgs",
                new XElement("scannerID", scannerId)).ToString();
            _cCoreScanner.ExecCommand(ScannerCommand.GetAllAttributes.ToValue(), ref inXml, out outXml, out status);
            ValidateStatus(status.ToStatusEnum());

            // The generated list of id's will be based on the firmware version of the scanner
            // Some scanners require different firmware, so to make this smarter the following block was added
            // to check that the required attributes exists before trying to get their value.
            var xNew = XElement.Parse(outXml);
            // Joins the supported required ids, giving "535,20007" when both are reported. If
            // neither is reported the list is empty, and the ScannerInfo constructor then throws
            // on its First lookups.
            var tmpString = string.Join(",", xNew.Descendants()
                .Where(e => e.Name == "attribute")
                .Select(e => e.Value)
                .Where(e=> requiredAttributes.Contains(e)));


            // Now that we have a valid list of attributes, we get the data for the attributes.
            inXml = new XElement("inArgs",
                new XElement("scannerID", scannerId),
                new XElement("cmdArgs",
                    new XElement("arg-xml",
                        new XElement("attrib_list", tmpString)))).
                    ToString();
            _cCoreScanner.ExecCommand(ScannerCommand.GetAttribute.ToValue(), ref inXml, out outXml, out status);
            ValidateStatus(status.ToStatusEnum());
            // ScannerInfo parses this response and throws if either required attribute is absent.
            return new ScannerInfo(outXml);
        }
    }
}
