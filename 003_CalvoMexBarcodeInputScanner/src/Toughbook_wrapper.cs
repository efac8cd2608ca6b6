/*
 * Exposes one native DLL export as a static managed method that returns an array of barcode
 * scanner objects.
 */
using System.Runtime.InteropServices;

namespace CalvoMex.BarcodeInput.Scanner {
    public class Toughbook_wrapper {
        /// <summary>
        /// EntryPoint binds the differently named managed method to the native GetBarcodeDevices
        /// export, called with the cdecl convention.
        /// </summary>
        [DllImport("Toughbook_DotNET.dll", EntryPoint = "GetBarcodeDevices", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern Panasonic.Toughbook.BCR.BarcodeScanner[] GetBCRDevices();
    }
}
