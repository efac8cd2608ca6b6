using System;

namespace CalvoMex.BarcodeInput.Scanner
{
    /// <summary>
    /// Scanner types passed to the driver's Open.
    /// </summary>
    [Flags]
    public enum ScannerTypes : short
    {
        All = 1
    }

    /// <summary>
    /// Event ids of the CoreScanner driver.
    /// </summary>
    [Flags]
    public enum ScannerEvents
    {
        Barcode = 1,
        Other = 32
    }

    /// <summary>
    /// Status codes that the CoreScanner driver reports for every call.
    /// </summary>
    public enum ScannerStatus
    {
        Success = 0,
        InvalidAppHandle = 100,
        CommLibUnavailable = 104,
        OperationFailed = 106
    }

    /// <summary>
    /// Opcodes of the CoreScanner driver's ExecCommand.
    /// </summary>
    public enum ScannerCommand
    {
        RegisterEvents = 1001,
        UnregisterEvents = 1002,
        GetAllAttributes = 5000,
        GetAttribute = 5001
    }

    public enum Application
    {
        Handle = 0
    }

    public enum DeviceClass
    {
        CordlessImager,
        CordlessBase,
        Cradle,
        BluetoothImager
    }

    public enum CoreScannerStatus : short
    {
        Success = 0,
        StatusLocked = 10
    }

    public enum ScannerLogType
    {
        Debug,
        Error
    }
}
