/*
 * Drives the Toughbook barcode readers through the BCR library. InitateScanners finds the devices,
 * enables each one and attaches OnBarCodeScanned, which strips the scan text and raises
 * PanasonicBarcodeScanned. The constructor subscribes to system power-mode changes, so the readers
 * found by InitateScanners are disabled on suspend and enabled on resume. Problems are reported
 * through OnNotifyUser rather than thrown. Until InitateScanners has run, barcodeReaders is null:
 * the count is 0 and power events are ignored.
 */
using System;
using System.Linq;
using Microsoft.Win32;

namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// This class is used to manage interactions with the Toughbook scanner.
    /// </summary>
    public class ToughBookManager
    {
        private Panasonic.Toughbook.BCR.BarcodeScanner[] barcodeReaders;
        private int iAllowExternalDevice = 0;
        public ToughBookManager()
        {
            // SystemEvents is static, so this subscription keeps the instance reachable and its
            // handler is called for every power change afterwards.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
        }

        /// <summary>
        /// This starts the toughbook api
        /// </summary>
        public void InitateScanners()
        {
            try
            {

                barcodeReaders = Panasonic.Toughbook.BCR.BarcodeScanner.GetBarcodeDevices();
                if (barcodeReaders.Length == 0)
                {
                    // An empty device array is reported but is not an error; the loop below then
                    // does nothing.
                    FireNotifyUser(this, new NotifyUserEventArgs() { Message = "No Toughbook Barcode Scanners Found" });
                }
                foreach (var scanner in barcodeReaders)
                {
                    scanner.Enable();
                    scanner.SetTriggerMode(1);
                    // The handler is attached on every call, so calling InitateScanners twice on
                    // the same devices would attach it again.
                    scanner.ScannerReadEvent += OnBarCodeScanned;
                    scanner.SetHardwareTriggerEnabled(true);
                    scanner.SetSoundEnabled(true);

                    
                }

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // Any exception from discovery or setup is written to the console and turned into
                // a user notification; devices already enabled before the failure stay enabled.
                FireNotifyUser(this, new NotifyUserEventArgs() { Message = "There was a problem detecting Toughbook scanners" });
            }
        }

        public int GetScannerCount()
        {
            return barcodeReaders == null ? 0 : barcodeReaders.Count();
        }

        public void OnBarCodeScanned(object sender, Panasonic.Toughbook.BCR.ScanDataEventArgs e)
        {
            var rawbarcode = e.TextData;
            // Replace removes every occurrence, not just a prefix. For example, "]C0ABC123\r\n"
            // becomes "ABC123", while the unmodified text travels in PScanData.
            var barcode = e.TextData.Replace("]C0", "").Replace("\r\n", "");

            FireOnBarcodeScanned(this, new BarcodeScannedEventArgs() { Barcode = barcode, PScanData = rawbarcode });

        }
        /// <summary>
        /// This will disable the scanners if the computer will go to sleep and reenable them on resume.
        /// When resuming the computer the scanners will not be detected until this method is called.
        /// </summary>
        public void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Returns early when InitateScanners has not run or found nothing.
            if (barcodeReaders == null || barcodeReaders.Count() == 0) return;
            switch (e.Mode)
            {
                case PowerModes.Suspend:
                    foreach (var scanner in barcodeReaders) { 
                        Console.WriteLine("Suspending barcode scanner before sleep");
                        scanner.Disable();
                    }
                    break;
                case PowerModes.Resume:
                    foreach (var scanner in barcodeReaders)
                    {
                        Console.WriteLine("Resuming barcode scanner after sleep");
                        scanner.Enable();
                    }
                    break;
            }
        }

        public event EventHandler<BarcodeScannedEventArgs> PanasonicBarcodeScanned;

        public void FireOnBarcodeScanned(object sender, BarcodeScannedEventArgs e)
        {
            // Copies the delegate to a local, so a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = this.PanasonicBarcodeScanned;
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
    }
}
