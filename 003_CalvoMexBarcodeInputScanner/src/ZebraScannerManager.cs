/*
 * Reads barcodes from two sources and raises them all through OnBarcodeScanned. The constructor
 * creates a CoreScanner COM object, subscribes MotorolaBarcodeScanned, opens the API and registers
 * barcode events. It then enumerates the Toughbook readers and attaches PanasonicBarcodeScanned to
 * each. COM scan events arrive as XML whose hex data label is decoded to text and matched to a
 * scanner from a fresh GetScanners call. Toughbook scans pass on their text minus the first three
 * characters. Failures during scanning, listing and reset are logged through ZebraScannerLogging;
 * Dispose disables and uninitializes the Toughbook readers.
 */
using CalvoMex.Debugging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MoreLinq;

namespace CalvoMex.BarcodeInput.Scanner
{
    public class ZebraScannerManager
    {
        private CoreScanner.CCoreScannerClass _cCoreScannerClass;
        public List<string> UserMessages;
        /// <summary>
        /// Holds the result of OpenApi from the constructor; nothing in this class checks it before
        /// using the COM object.
        /// </summary>
        public bool ApiOpen { get; set; }

        /// <summary>
        /// Opens the CoreScanner API for barcode events and listens to the Toughbook scanners.
        /// </summary>
        public ZebraScannerManager()
        {
            UserMessages = new List<string>();
            _cCoreScannerClass = new CoreScanner.CCoreScannerClass();
            _cCoreScannerClass.BarcodeEvent += MotorolaBarcodeScanned;
            // The event registration below runs whether or not opening succeeded, and its result
            // and status are discarded.
            ApiOpen = OpenApi(ScannerTypes.All);
            // A count of one followed by a single event id, giving
            // <arg-int>1</arg-int><arg-int>value</arg-int>.
            var inXml = "<inArgs><cmdArgs><arg-int>1</arg-int><arg-int>" + (int)ScannerEvents.Barcode + "</arg-int></cmdArgs></inArgs>";
            this._cCoreScannerClass.ExecCommand((int)ScannerCommand.RegisterEvents, ref inXml, out _, out _);
            // Not inside a try, so an exception from device discovery fails the constructor after
            // the COM API has already been opened.
            toughScanners = Panasonic.Toughbook.BCR.BarcodeScanner.GetBarcodeDevices();
            foreach (var scanner in toughScanners)
            {
                scanner.ScannerReadEvent += PanasonicBarcodeScanned;
                scanner.Enable();
            }
        }

        /// <summary>
        /// Opens the API object so it can start listening for scanners.
        /// </summary>
        private bool OpenApi(ScannerTypes scannerType)
        {
            try
            {

                short[] scannerTypes = new short[1];
                // The whole flags value is cast to one short, so a combined value such as All is
                // sent as a single entry rather than expanded.
                scannerTypes[0] = (short) scannerType; // Allow barcode scanners to be opened
                short numberOfScannerTypes = 1;
                int status;
                // Exactly one scanner type per Open call.
                this._cCoreScannerClass.Open(Application.Handle.ToValue(), scannerTypes, numberOfScannerTypes, out status);

                // The status is narrowed to short before the enum cast, so only its low 16 bits
                // decide the case below.
                var statusCode = (CoreScannerStatus) (short) status;
                switch (statusCode)
                {
                    case CoreScannerStatus.Success:
                        Debugging.Logger.Log("Core Scanner API Started Successfully", LogType.Info);
                        break;
                    case CoreScannerStatus.StatusLocked:
                        Debugging.Logger.Log("Core Scanner API Locked.", LogType.Error);
                        break;
                    default:
                        Debugging.Logger.Log("Core Scanner API Failed To Start, Error Code: " + statusCode.ToString(),
                            LogType.Error);
                        break;

                }

                // Only Success counts as open; a locked status is logged but still returns false.
                return statusCode == CoreScannerStatus.Success;
            }
            catch (Exception e)
            {
                ZebraScannerLogging.Log("Error Opening API", ScannerLogType.Error, e);
                this.OnNotifyUser?.Invoke(this, new NotifyUserEventArgs()
                {
                    Message = "Error opening API"
                });
                return false;
            }

        }

        /// <summary>
        /// This method attempts to connect to every scanner plugged into the computer.
        /// </summary>
        public List<BarcodeScanner> GetScanners()
        {
            // Every failure leaves ret empty, or partly filled, and is only logged, so callers
            // cannot tell a failure from having no scanners.
            List<BarcodeScanner> ret = new List<BarcodeScanner>();

            try
            {


                int status;
                short numberOfScannersAvailable;
                int[] scannerIdList = new int[255];

                string outXML;
                // The count, id buffer and status are ignored; the list is built entirely from the
                // returned XML.
                this._cCoreScannerClass.GetScanners(out numberOfScannersAvailable, scannerIdList, out outXML, out status);


                var doc = XDocument.Parse(outXML);
                // Each scanner element anywhere in the document becomes a BarcodeScanner built
                // from that element's XML text.
                doc.Descendants("scanner").ForEach(scanner =>
                {
                    var barcodeReader = new BarcodeScanner(scanner.ToString());
                    ret.Add(barcodeReader);
                });

            }
            catch (Exception e)
            {
                ZebraScannerLogging.Log("Error Retreiving Scanners", ScannerLogType.Error, e);

            }

            return ret;
        }


        /// <summary>
        /// This method resets the Core Scanner Library
        /// </summary>
        public void Reset()
        {
            // Lists the scanners once, then for each one reopens the API and sends the command
            // below with the same argument layout as a mode switch.
            var scanners = GetScanners();
            var dslString = "XUA-45001-10";

            // The API is reopened on every pass.
            for (int i = 0; i < scanners.Count(); i++)
            {
                try
                {

                    short[] scannerTypes = new short[1];
                    scannerTypes[0] = (short) ScannerTypes.All; // Allow barcode scanners to be opened
                    short numberOfScannerTypes = 1;
                    int status = 0;
                    // The open status is not checked, so the command is sent even if this Open
                    // failed.
                    this._cCoreScannerClass.Open(Application.Handle.ToValue(), scannerTypes, numberOfScannerTypes, out status);
                    string outXMLString;
                    int rebootStatus;
                    int rebootScannerOpcode = 2019;
                    string inXml = "<inArgs>" + "<scannerID>" + scanners[i].ScannerId + "</scannerID>" +
                                    "<cmdArgs>" + "<arg-string>" + dslString + "</arg-string>" + "<arg-bool>" + "TRUE" +
                                    "</arg-bool>" + "<arg-bool>" + "TRUE" + "</arg-bool>" + "</cmdArgs>" + "</inArgs>";
                    // rebootStatus is never read; the reply XML is only written to the console.
                    this._cCoreScannerClass.ExecCommand(rebootScannerOpcode, ref inXml, out outXMLString, out rebootStatus);
                    Console.WriteLine(outXMLString);
                }
                catch (Exception e)
                {
                    // Each scanner has its own try, so one failure does not stop the remaining
                    // ones.
                    ZebraScannerLogging.Log("Could not reset connected devices. ", ScannerLogType.Error, e);
                }
            }
        }

        /// <summary>
        /// This method handles the event generated when a Toughbook scanner scans a barcode.
        /// </summary>
        private void PanasonicBarcodeScanned(object sender, Panasonic.Toughbook.BCR.ScanDataEventArgs scanData)
        {
            Console.WriteLine("Toughbook Scanner Scanned Barcode ");
            Console.WriteLine("AimTextData: " + scanData.AimTextData);
            Console.WriteLine("AimLength" + scanData.AimLength);
            var AimBinaryDataString = "";
            // Each byte is written as a decimal followed by a space, so bytes 65 and 66 become "65
            // 66 ".
            scanData.AimBinaryData.ToList().ForEach((byte b) => { AimBinaryDataString += $"{b} "; });
            Console.WriteLine("AimBinaryData(as int): " + AimBinaryDataString);
            Console.WriteLine("TextData: " + scanData.TextData);
            Console.WriteLine("DataLength" + scanData.DataLength);
            var BinaryDataString = "";
            scanData.BinaryData.ToList().ForEach((byte b) => { BinaryDataString += $"{b} "; });
            Console.WriteLine("BinaryData(as int): " + BinaryDataString);
            // Substring(3) drops the first three characters; text shorter than three throws
            // ArgumentOutOfRangeException, which leaves this handler uncaught because it has no
            // try.
            this.OnBarcodeScanned?.Invoke(this, new BarcodeScannedEventArgs() { Barcode = scanData.TextData.Substring(3) });
        }

        /// <summary>
        /// Handles the event generated when a Motorola scanner scans a barcode.  This has the casting logic and some string converting logic.
        /// </summary>
        private void MotorolaBarcodeScanned(short eventType, ref string pscanData)
        {
            try
            {
                // Any parse or decode failure below is caught, logged and reported through
                // FireNotifyUser instead of leaving the event callback.
                var xDoc = XDocument.Parse(pscanData);

                var barCodeDataString = xDoc.Descendants("arg-xml").Descendants("scandata").Elements()
                    .Where(e => e.Name == "datalabel")
                    .Select(e => e.Value).FirstOrDefault();
                // When no datalabel element exists the value is null and this line throws, which
                // reaches the catch.
                var hexcode = barCodeDataString.Replace("0x", "");
                var scannerScanningId = xDoc.Descendants("scannerID").FirstOrDefault()?.Value;
                Console.WriteLine(scannerScanningId);
                // Calls GetScanners, and so the COM API, on every scan; the match compares the
                // scanner id strings, and the scanner is null when nothing matches.
                var scanner = GetScanners().FirstOrDefault(s => s.ScannerId == scannerScanningId);
                // Each space-separated hex token becomes one character code; "0x41 0x42" becomes
                // "41 42", then 65 and 66, giving "AB". An empty token from doubled spaces makes
                // int.Parse throw.
                var chars = hexcode.Split(' ').Select(a => int.Parse(a, NumberStyles.HexNumber));
                StringBuilder sb = new StringBuilder();
                foreach (var a in chars)
                {
                    sb.Append((char)a);
                }
                this.FireOnBarcodeScanned(this, new BarcodeScannedEventArgs() { Barcode = sb.ToString(), Scanner = scanner, PScanData = pscanData });
            }
            catch (Exception e)
            {
                ZebraScannerLogging.Log("Error processing scanned barcode", ScannerLogType.Error, e);
                this.FireNotifyUser(this, new NotifyUserEventArgs() { Message = "Error processing scanned barcode" });
            }
        }

        public void Dispose()
        {
            // Only the Toughbook readers are released; the COM object and its event subscription
            // are left as they are.
            if (this.toughScanners == null) return;
            foreach (var scanner in toughScanners)
            {
                try
                {
                    // only disable active devices
                    if (scanner.IsEnabled) scanner.Disable();

                    // always uninitialize, disposing prevents recovery requiring restart
                    scanner.Uninitialize();
                }
                catch (Exception e)
                {
                    // Each reader has its own try, so one failing reader does not stop the rest
                    // from being uninitialized.
                    ZebraScannerLogging.Log("Error disposing scanner", ScannerLogType.Error, e);
                }
            }
        }

        public event EventHandler<BarcodeScannedEventArgs> OnBarcodeScanned;

        public void FireOnBarcodeScanned(object sender, BarcodeScannedEventArgs e)
        {
            // Copies the delegate to a local so a handler removed concurrently cannot null it
            // between the check and the call.
            var handler = this.OnBarcodeScanned;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public event EventHandler<NotifyUserEventArgs> OnNotifyUser;

        public void FireNotifyUser(object sender, NotifyUserEventArgs e)
        {
            var handler = this.OnNotifyUser;
            if (handler != null)
            {
                handler(sender, e);
            }

        }

        /// <summary>
        /// The Toughbook scanners found by the constructor. When null, Dispose does nothing.
        /// </summary>
        public Panasonic.Toughbook.BCR.BarcodeScanner[] toughScanners;
    }


    public class NotifyUserEventArgs
    {
        public string Message;
    }

    public class BarcodeScannedEventArgs
    {
        /// <summary>
        /// Set only by MotorolaBarcodeScanned; Toughbook scans leave it null, and they also leave
        /// PScanData null here.
        /// </summary>
        public BarcodeScanner Scanner;
        public string Barcode;
        public string PScanData;
    }
}
