using System;

namespace MelveDex.Plugin.VelneMex.iPP.Standard {
    /// <summary>
    /// Represents a barcode reader
    /// </summary>
    public class BarcodeReader : Domain.ExternalAccessoryManagement.IBarcodeReaderService {
        /// <summary>
        /// Holds the concrete manager used for logging; stays null when the manager passed in is
        /// not an EAManagement, and every logging member below then throws.
        /// </summary>
        private readonly EAManagement eam;

        /// <summary>
        /// Specifies the event handler delegate
        /// </summary>
        /// <param name="barcode">Barcode read</param>
        /// <param name="type">Type of barcode</param>
        public event Domain.ExternalAccessoryManagement.BarcodeEventHandler BarcodeRead;

        /// <summary>
        /// Initializes a new barcode reader
        /// </summary>
        /// <param name="IEAManagement">External accessory manager instance</param>
        public BarcodeReader(Domain.ExternalAccessoryManagement.IEAManagement IEAManagement) {
            // The "as" cast yields null instead of throwing for any other IEAManagement
            // implementation.
            eam = IEAManagement as EAManagement;
        }

        /// <summary>
        /// Switches to the frameworks default scan event handling (not supported in MelveDex at this point)
        /// </summary>
        /// <returns>True if successful</returns>
        public bool OverrideScanEvent() {
            // Always false, so the platform keeps its own scan event handling.
            return false;
        }

        /// <summary>
        /// Power off the reader if needed
        /// </summary>
        public void PowerOff() {
            // Only logs; the reader has no power state to change.
            eam.Log(Domain.LoggingLevel.INFO, "Power off");
        }

        /// <summary>
        /// Power on the reader if needed
        /// </summary>
        public void PowerOn() {
            eam.Log(Domain.LoggingLevel.INFO, "Power on");
        }

        /// <summary>
        /// Set the current scan mode
        /// </summary>
        /// <param name="mode">Scan mode</param>
        public void SetMode(Domain.ExternalAccessoryManagement.ScanMode mode) {
            // Only logs the requested mode; scanning behaviour is not changed.
            eam.Log(Domain.LoggingLevel.INFO, $"Set mode: mode={mode.ToString()}");
        }

        /// <summary>
        /// Notifies the framework that a barcode has been scanned
        /// </summary>
        /// <param name="code"></param>
        /// <param name="type"></param>
        public void OnBarcodeScanned(string code, Domain.ExternalAccessoryManagement.BarcodeType type) {
            // Listeners are raised synchronously on the caller's thread; with no subscribers the
            // scan is just logged.
            eam.Log(Domain.LoggingLevel.TRACE, "OnBarcodeScanned event fired");
            // The null-conditional call skips raising when nobody has subscribed.
            BarcodeRead?.Invoke(code, type);
        }
    }
}
