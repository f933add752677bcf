using System;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Starting version 2.56.0 - obsolete - use IReader
    /// </summary>
    [Obsolete("Obsolete as of 09/21. Please use IReader.")]
    public interface IBarcodeReader
    {
        /// <summary>
        /// Returns the service that runs the scanner. Its events arrive via BarcodeRead.
        /// </summary>
        IBarcodeReaderService GetBarcodeReaderService();
    }

    /// <summary>
    /// Starting version 2.56.0 - obsolete - use IReader
    /// </summary>
    [Obsolete("Obsolete as of 09/21. Please use IReader.")]
    public interface IBarcodeReaderService
    {
        /// <summary>
        /// Not every mode is supported by every terminal. MultiScanMode is listed as unsupported.
        /// </summary>
        void SetMode(ScanMode mode);

        void PowerOn();

        void PowerOff();

        /// <summary>
        /// Returns a bool whose meaning is left to the implementation.
        /// </summary>
        bool OverrideScanEvent();

        /// <summary>
        /// Raised with the scanned text and the type of barcode.
        /// </summary>
        event BarcodeEventHandler BarcodeRead;
    }
}
