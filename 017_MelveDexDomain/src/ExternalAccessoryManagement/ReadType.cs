namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Identifies the type of data that was read from a card.
    /// Not all devices support all data types. Missing data high likely indicates a missing hardware component.
    /// </summary>
    public enum ReadType
    {
        /// <summary>
        /// Card supports RFID read. Has a unique identification number.
        /// </summary>
        RFID,
        /// <summary>
        /// Card supports MSR read
        /// </summary>
        MSR,
        /// <summary>
        /// A barcode was detected. This data type is only used if no class implementing the IBarcodeReader interface is available to activate the barcode reader.
        /// Under normal circumstances, this value can be safely ignored.
        /// </summary>
        Barcode,
        /// <summary>
        /// A QR-code was detected. This data type is only used if no class implementing the IBarcodeReader interface is available to activate the barcode reader.
        /// Under normal circumstances, this value can be safely ignored.
        /// </summary>
        QRCode,
        /// <summary>
        /// Unknown type of data
        /// </summary>
        Unknown
    }
}
