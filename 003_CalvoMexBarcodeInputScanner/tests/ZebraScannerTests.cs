/*
 * Tests for MotorolaBarcodeScanner and CoreScannerComImpl against scanners placed in the static
 * CCoreScannerClass.Attached list. They cover listing details, switching host mode, routing scans,
 * event registration, closing and failing statuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreScanner;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvoMex.BarcodeInput.Scanner.Tests
{
    public class ZebraScannerTests
    {
        /// <summary>
        /// The defaults give a SNAPI-mode scanner with readable details; model and serial carry the
        /// id so tests can tell scanners apart.
        /// </summary>
        private static AttachedScanner Attach(int id, string hostMode = "SNAPI", string deviceClass = "Cordless Imager")
        {
            var scanner = new AttachedScanner
            {
                ScannerId = id, HostMode = hostMode, ModelNumber = "DS2278-" + id, SerialNumber = "S" + id,
                Attributes = { [1] = "x", [535] = "2019-01-10", [20007] = deviceClass }
            };
            CCoreScannerClass.Attached.Add(scanner);
            return scanner;
        }

        public ZebraScannerTests()
        {
            CCoreScannerClass.Attached.Clear();
            CCoreScannerClass.ServiceRunning = true;
        }

        [Fact]
        public void ScannersListsDetailsSwitchesToSnapiAndDropsScannersWhoseDetailsFail()
        {
            // Both scanners start in IBMHID mode; listing is expected to switch them to SNAPI.
            var first = Attach(1, hostMode: "IBMHID");
            Attach(2, hostMode: "IBMHID", deviceClass: "Presentation Stand");

            var scanners = MotorolaBarcodeScanner.Scanners;

            // The second scanner, whose device class differs, is expected to be left out of the
            // list.
            var scanner = Assert.Single(scanners);
            Assert.Equal("DS2278-1", scanner.ModelNumber);
            Assert.Equal("S1", scanner.SerialNumber);
            Assert.Equal(first.Guid, scanner.Guid);
            Assert.Equal(DeviceClass.CordlessImager, scanner.DeviceClass);
            Assert.Equal(new DateTime(2019, 1, 10), scanner.DateOfManufacture);
            Assert.Equal("SNAPI", first.HostMode);
        }

        [Fact]
        public void ScanReachesOnlyTheScannerThatReadItUntilDisconnect()
        {
            Attach(1);
            Attach(2);
            var scanner = MotorolaBarcodeScanner.Scanners.Single(s => s.SerialNumber == "S1");
            var received = new List<string>();
            scanner.OnBarCodeReceived += (s, e) => received.Add(e.Barcode);

            CCoreScannerClass.PullTrigger(1, "AB12");
            // A scan on scanner 2 must not reach scanner 1's handler.
            CCoreScannerClass.PullTrigger(2, "OTHER");
            scanner.Disconnect();
            // After Disconnect, scans from the same scanner no longer arrive.
            CCoreScannerClass.PullTrigger(1, "LATE");

            Assert.Equal(new[] { "AB12" }, received);
        }

        [Fact]
        public void UnregisteredSessionGetsNoScansAndClosesOnce()
        {
            Attach(1);
            var core = new CoreScannerComImpl();
            core.Open(ScannerTypes.All);
            core.RegisterEvents(ScannerEvents.Barcode);
            var scans = 0;
            core.WhenBarcodeScanned += (s, e) => scans++;

            CCoreScannerClass.PullTrigger(1, "A");
            // Once unregistered, barcode events stop even though the session is still open.
            core.UnregisterEvents(ScannerEvents.Barcode);
            CCoreScannerClass.PullTrigger(1, "B");
            core.Close();

            Assert.Equal(1, scans);
            // A second Close throws ArgumentException.
            Assert.Throws<ArgumentException>(() => core.Close());
        }

        [Fact]
        public void FailingStatusesRaiseTheirExceptions()
        {
            var core = new CoreScannerComImpl();
            core.Open(ScannerTypes.All);
            // Asking for an id that is not attached fails with the message Operation Failed.
            Assert.Equal("Operation Failed", Assert.Throws<Exception>(() => core.GetScannerInfo(99)).Message);

            CCoreScannerClass.ServiceRunning = false;
            // Open fails when the scanner service is not running.
            Assert.Throws<InvalidOperationException>(() => new CoreScannerComImpl().Open(ScannerTypes.All));
        }
    }
}
