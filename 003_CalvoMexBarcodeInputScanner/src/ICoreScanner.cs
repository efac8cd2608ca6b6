using System;
using System.Collections.Generic;

namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// One session with the CoreScanner driver: open it, register for events, list the scanners
    /// and receive their scans.
    /// </summary>
    internal interface ICoreScanner
    {
        EventHandler<BarcodeEventArgs> WhenBarcodeScanned { get; set; }
        void Open(ScannerTypes scannerTypes);
        void Close();
        void RegisterEvents(ScannerEvents scannerEvents);
        void UnregisterEvents(ScannerEvents scannerEvents);
        IEnumerable<ScannerInfo> GetScanners();
    }
}
