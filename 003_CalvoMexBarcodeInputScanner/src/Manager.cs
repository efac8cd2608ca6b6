namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// Holds one shared CoreScanner instance for the process, created on first access.
    /// </summary>
    internal class Manager
    {
        private static ICoreScanner _coreScannerInstance;
        private static readonly object CoreScannerMutex = new object();

        /// <summary>
        /// The instance of Core Scanner API
        /// </summary>
        public static ICoreScanner Scanners
        {
            get
            {
                // Not sure that we need the lock, but it's safe
                lock (CoreScannerMutex)
                {
                    // Create a new instance if it hasn't been created yet.
                    if (_coreScannerInstance != null) return _coreScannerInstance;
                    // The instance is published only after Open and RegisterEvents succeed. If
                    // either throws, the next access tries again.
                    var ret = new CoreScannerComImpl();
                    ret.Open(ScannerTypes.All);
                    ret.RegisterEvents(ScannerEvents.Barcode | ScannerEvents.Other);
                    _coreScannerInstance = ret;
                    return _coreScannerInstance;
                }
            }
        }
    }
}
