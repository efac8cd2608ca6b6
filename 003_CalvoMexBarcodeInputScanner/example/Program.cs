/*
 * Runs both scanner paths end to end. A scanner is registered in CCoreScannerClass, listed through
 * MotorolaBarcodeScanner.Scanners and given a handler before its trigger is pulled. A Toughbook
 * reader is attached before InitateScanners, so ToughBookManager finds it and prints the scan it
 * receives.
 */
using System;
using CalvoMex.BarcodeInput.Scanner;
using CoreScanner;
using Toughbook = Panasonic.Toughbook.BCR.BarcodeScanner;

namespace ScannerExample
{
    /// <summary>
    /// Attaches one Zebra and one Toughbook scanner in the driver stand-ins, lists the Zebra
    /// scanners, pulls each trigger once and prints what the library delivers.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            CCoreScannerClass.Attached.Add(new AttachedScanner
            {
                ScannerId = 1, ModelNumber = "DS2278", SerialNumber = "19010SN",
                Attributes = { [535] = "2019-01-10", [20007] = "Cordless Imager" }
            });
            foreach (var scanner in MotorolaBarcodeScanner.Scanners)
            {
                Console.WriteLine($"Zebra scanner {scanner.ModelNumber} {scanner.SerialNumber}, {scanner.DeviceClass}, made {scanner.DateOfManufacture:yyyy-MM-dd}");
                // The handler must be attached before the trigger is pulled, or this scan is not
                // printed.
                scanner.OnBarCodeReceived += (s, e) => Console.WriteLine("Zebra barcode: " + e.Barcode);
            }
            CCoreScannerClass.PullTrigger(1, "WELROVO-0042");

            var reader = new Toughbook();
            Toughbook.Attached.Add(reader);
            var toughBook = new ToughBookManager();
            toughBook.PanasonicBarcodeScanned += (s, e) => Console.WriteLine("Toughbook barcode: " + e.Barcode);
            toughBook.InitateScanners();
            Console.WriteLine($"Toughbook scanners: {toughBook.GetScannerCount()}");
            // The manager removes the leading ]C0 and the trailing line end, as the manager tests
            // check, so PANEL-7 is printed.
            reader.PullTrigger("]C0PANEL-7\r\n");
        }
    }
}
