namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Identifies the type of barcode that was scanned.
    /// </summary>
    public enum BarcodeType
    {
        /// <summary>
        /// The type is unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// Barcode of either UPC-A, UPC-E, EAN-13, or EAN-8
        /// </summary>
        Barcode,
        /// <summary>
        /// 2-dimensional barcode
        /// </summary>
        QRCode
    }
}
