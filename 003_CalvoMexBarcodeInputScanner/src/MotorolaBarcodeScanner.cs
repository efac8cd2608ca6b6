using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// One attached Motorola scanner. It forwards only the shared barcode events whose scanner id
    /// matches its own.
    /// </summary>
    public class MotorolaBarcodeScanner
    {
        public DateTime DateOfManufacture { get; }
        public DeviceClass DeviceClass { get; }
        public Guid Guid { get; }
        public string ModelNumber { get; }
        private readonly int _scannerId;
        public string SerialNumber { get; }

        public EventHandler<BarcodeReceivedEventArgs> OnBarCodeReceived;

        internal MotorolaBarcodeScanner(ScannerInfo scannerInfo)
        {
            DateOfManufacture = scannerInfo.DateOfManufacture;
            DeviceClass = scannerInfo.DeviceClass;
            Guid = scannerInfo.Guid;
            ModelNumber = scannerInfo.ModelNumber;
            _scannerId = scannerInfo.ScannerId;
            SerialNumber = scannerInfo.SerialNumber;
            // The handler is attached to the shared instance until Disconnect detaches it.
            Manager.Scanners.WhenBarcodeScanned += WhenBarcodeScanned;
        }

        /// <summary>
        /// Returns a list all Motorola Scanners connected to the system
        /// </summary>
        public static List<MotorolaBarcodeScanner> Scanners
            => Manager.Scanners.GetScanners()
                .Where(s => s != null)
                .Select(scannerInfo => new MotorolaBarcodeScanner(scannerInfo)).ToList();

        /// <summary>
        /// Every instance receives every scan, and the id comparison keeps only its own.
        /// </summary>
        private void WhenBarcodeScanned(object sender, BarcodeEventArgs e)
        {
            if (e.ScannerId == _scannerId)
            {
                OnBarCodeReceived?.Invoke(this, new BarcodeReceivedEventArgs(Encoding.ASCII.GetString(e.DataLabel)));
            }
        }
        
        /// <summary>
        /// There is no disconnect magic happening at the moment, this simply unregisters events in hopes that it provides some better state management
        /// </summary>
        public void Disconnect()
        {
            // Clears the subscribers and detaches the handler from the shared instance.
            OnBarCodeReceived = null;
            Manager.Scanners.WhenBarcodeScanned -= WhenBarcodeScanned;
        }
    }
}
