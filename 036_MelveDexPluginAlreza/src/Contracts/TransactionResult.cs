/*
 * Flat set of string fields describing a transaction outcome. It is filled by
 * MadaApiRequest.ConvertToTransactionResult or, for reconciliation, with only HtmlReceipt set.
 */
namespace MelveDex.Plugin.Alreza.Contracts
{
    internal class TransactionResult
    {
        /// <summary>
        /// Every property starts as an empty string, so fields a caller never sets, such as
        /// TransactionResponseEnglish, TransactionTypeAsReadable and HtmlReceiptForRetailer, read
        /// as empty rather than null.
        /// </summary>
        public string TransactionResponseEnglish { get; set; } = string.Empty;
        public string PrimaryAccountNumber { get; set; } = string.Empty;
        public string TransactionAmount { get; set; } = string.Empty;
        public string TransactionDateTime { get; set; } = string.Empty;
        public string CardExpiryDate { get; set; } = string.Empty;
        public string RetrievalReferenceNumber { get; set; } = string.Empty;
        public string TransactionAuthCode { get; set; } = string.Empty;
        public string TransactionResponse { get; set; } = string.Empty;
        public string EcrReferenceNumber { get; set; } = string.Empty;
        public string TransactionTypeAsReadable { get; set; } = string.Empty;
        public string CardNameEnglish { get; set; } = string.Empty;
        public string HtmlReceiptForCustomer { get; set; } = string.Empty;
        public string HtmlReceiptForRetailer { get; set; } = string.Empty;
        public string HtmlReceipt { get; set; } = string.Empty;
    }
}
