/*
 * Tests for ZebraScannerManager and ToughBookManager: scans becoming events, failures becoming
 * user notices, reset, disposal, power-mode handling and the scanner log file. xUnit builds a
 * fresh instance per test, and the constructor clears the static attached lists and marks the
 * service as running so earlier tests leave nothing behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalvoMex.Data;
using CoreScanner;
using Microsoft.Win32;
using Xunit;
using Toughbook = Panasonic.Toughbook.BCR.BarcodeScanner;

namespace CalvoMex.BarcodeInput.Scanner.Tests
{
    public class ManagerTests
    {
        /// <summary>
        /// Collect every scan event and every user notice raised during a test, for the assertions.
        /// </summary>
        private readonly List<BarcodeScannedEventArgs> _scans = new List<BarcodeScannedEventArgs>();
        private readonly List<string> _notices = new List<string>();

        public ManagerTests()
        {
            CCoreScannerClass.Attached.Clear();
            CCoreScannerClass.ServiceRunning = true;
            Toughbook.Attached.Clear();
        }

        private ZebraScannerManager NewZebraManager()
        {
            var manager = new ZebraScannerManager();
            manager.OnBarcodeScanned += (s, e) => _scans.Add(e);
            manager.OnNotifyUser += (s, e) => _notices.Add(e.Message);
            return manager;
        }

        [Fact]
        public void ZebraManagerListsScannersAndTurnsHexScansIntoText()
        {
            CCoreScannerClass.Attached.Add(new AttachedScanner { ScannerId = 1 });
            var manager = NewZebraManager();

            CCoreScannerClass.PullTrigger(1, "XYZ-9");
            // An empty scan raises no scan event; the user is notified once instead.
            CCoreScannerClass.PullTrigger(1, "");

            Assert.True(manager.ApiOpen);
            // The scanner id reads back as the string form of the attached id.
            Assert.Equal("1", manager.GetScanners().Single().ScannerId);
            var scan = Assert.Single(_scans);
            Assert.Equal("XYZ-9", scan.Barcode);
            Assert.Equal("1", scan.Scanner.ScannerId);
            Assert.Equal(new[] { "Error processing scanned barcode" }, _notices);
        }

        [Fact]
        public void ZebraManagerResetRebootsTheListedScanners()
        {
            CCoreScannerClass.Attached.Add(new AttachedScanner { ScannerId = 3 });
            CCoreScannerClass.Attached.Add(new AttachedScanner { ScannerId = 5 });

            NewZebraManager().Reset();

            // Each listed scanner is rebooted exactly once.
            Assert.Equal(new[] { 1, 1 }, CCoreScannerClass.Attached.Select(s => s.Reboots));
        }

        [Fact]
        public void ZebraManagerHandsToughbookScansOnAndDisposesTheScanners()
        {
            var reader = new Toughbook();
            Toughbook.Attached.Add(reader);
            // The reader is attached before the manager is built, so the manager picks it up.
            var manager = NewZebraManager();

            reader.PullTrigger("]C0T-100");
            manager.Dispose();

            // The ]C0 prefix is removed before the scan is passed on.
            Assert.Equal("T-100", Assert.Single(_scans).Barcode);
            Assert.False(reader.IsEnabled);
            // After disposal the reader stays disabled and cannot be enabled again.
            Assert.Throws<InvalidOperationException>(() => reader.Enable());
        }

        [Fact]
        public void ToughBookManagerNotifiesWhenNoScannerIsFound()
        {
            var manager = new ToughBookManager();
            manager.OnNotifyUser += (s, e) => _notices.Add(e.Message);

            manager.InitateScanners();

            // With no reader attached, the manager notifies the user and counts zero instead of
            // failing.
            Assert.Equal(new[] { "No Toughbook Barcode Scanners Found" }, _notices);
            Assert.Equal(0, manager.GetScannerCount());
        }

        [Fact]
        public void ToughBookManagerStripsPrefixAndLineEndAndFollowsSleepAndWake()
        {
            var reader = new Toughbook();
            Toughbook.Attached.Add(reader);
            var manager = new ToughBookManager();
            manager.PanasonicBarcodeScanned += (s, e) => _scans.Add(e);

            manager.InitateScanners();
            reader.PullTrigger("]C0ABC\r\n");
            // The power-mode handler is called directly: Suspend disables the reader and Resume
            // enables it again.
            manager.SystemEvents_PowerModeChanged(this, new PowerModeChangedEventArgs(PowerModes.Suspend));
            var enabledAsleep = reader.IsEnabled;
            manager.SystemEvents_PowerModeChanged(this, new PowerModeChangedEventArgs(PowerModes.Resume));

            Assert.Equal(1, manager.GetScannerCount());
            Assert.Equal("ABC", Assert.Single(_scans).Barcode);
            Assert.False(enabledAsleep);
            Assert.True(reader.IsEnabled);
        }

        [Fact]
        public void ZebraScannerLogAppendsToTheLogFile()
        {
            var path = Path.Combine(Settings.CalvoMexLoggingPath, "ZebraScanner.log");
            var marker = Guid.NewGuid().ToString();

            ZebraScannerLogging.Log(marker, ScannerLogType.Error, new InvalidOperationException("inner cause"));

            var log = File.ReadAllText(path);
            // The entry is expected to carry its type, the message and the inner exception's
            // message.
            Assert.Contains("Error v", log);
            Assert.Contains(marker, log);
            Assert.Contains("inner cause", log);
        }
    }
}
