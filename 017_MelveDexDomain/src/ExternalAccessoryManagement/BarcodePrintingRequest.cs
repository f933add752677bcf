namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// Object to be passed to print barcode method.
    /// Contains required fields to print barcode
    /// </summary>
    public class BarcodePrintingRequest
    {
        /// <summary>
        /// Barcode string to be printed
        /// </summary>
        public string BarcodeString { get; set; }

        /// <summary>
        /// Type of bartcode to be printed
        /// </summary>
        public BarcodePrintType BarcodeType { get; set; }

        /// <summary>
        /// Both values are required up front; there is no parameterless constructor, so
        /// deserialisers need this constructor.
        /// </summary>
        public BarcodePrintingRequest(
            BarcodePrintType barcodeType,
            string barcodeString)
        {
            BarcodeType = barcodeType;
            BarcodeString = barcodeString;
        }

        /// <summary>
        /// Returns a string representation of the object
        /// </summary>
        public override string ToString()
        {
            // No separator is emitted between the type and the string, giving e.g.
            // "BarcodeType=XBarcodeString=123", and no closing bracket follows.
            return $"[BarcodePrintingRequest: " +
                     $"BarcodeType={BarcodeType}" +
                    $"BarcodeString=" + BarcodeString;
        }
    }
}
