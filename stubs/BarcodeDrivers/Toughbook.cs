// Stand-in for the Panasonic Toughbook barcode reader SDK (Panasonic.Toughbook.BCR), which only
// exists on a Toughbook. The readers are the ones a test or the example adds to Attached; a read
// happens when their trigger is pulled (PullTrigger) while they are enabled. Trigger mode, hardware
// trigger and sound settings are only recorded.
using System;
using System.Collections.Generic;
using System.Text;

namespace Panasonic.Toughbook.BCR
{
    public class ScanDataEventArgs : EventArgs
    {
        public string TextData { get; }
        public int DataLength { get; }
        public byte[] BinaryData { get; }
        /// <summary>The AIM symbology identifier that leads the text, such as "]C0".</summary>
        public string AimTextData { get; }
        public int AimLength { get; }
        public byte[] AimBinaryData { get; }

        public ScanDataEventArgs(string textData)
        {
            TextData = textData;
            BinaryData = Encoding.ASCII.GetBytes(textData);
            DataLength = BinaryData.Length;
            AimTextData = textData.Length >= 3 && textData[0] == ']' ? textData.Substring(0, 3) : "";
            AimBinaryData = Encoding.ASCII.GetBytes(AimTextData);
            AimLength = AimBinaryData.Length;
        }
    }

    public class BarcodeScanner
    {
        /// <summary>The readers built into the machine.</summary>
        public static readonly List<BarcodeScanner> Attached = new List<BarcodeScanner>();

        private bool _initialized = true;
        private bool _hardwareTrigger;
        private int _triggerMode;
        private bool _soundEnabled;

        public bool IsEnabled { get; private set; }

        public event EventHandler<ScanDataEventArgs> ScannerReadEvent;

        public static BarcodeScanner[] GetBarcodeDevices()
        {
            return Attached.ToArray();
        }

        public void Enable()
        {
            if (!_initialized) throw new InvalidOperationException("The reader is uninitialized");
            IsEnabled = true;
        }

        public void Disable()
        {
            IsEnabled = false;
        }

        public void Uninitialize()
        {
            IsEnabled = false;
            _initialized = false;
        }

        public void SetTriggerMode(int mode)
        {
            _triggerMode = mode;
        }

        public void SetHardwareTriggerEnabled(bool enabled)
        {
            _hardwareTrigger = enabled;
        }

        public void SetSoundEnabled(bool enabled)
        {
            _soundEnabled = enabled;
        }

        /// <summary>
        /// The operator presses the hardware trigger and the reader reads the given text, which
        /// carries its AIM prefix and line end as the reader sends them.
        /// </summary>
        public void PullTrigger(string textData)
        {
            if (IsEnabled) ScannerReadEvent?.Invoke(this, new ScanDataEventArgs(textData));
        }
    }
}
