/*
 * Collects the identifiers of one transaction as strings: TransactionId, EFTTransactionId,
 * AdditionalId, MerchantOrderId, a date-time, the batch number and the authorization code.
 * TransactionResponse copies TransactionId and MerchantOrderId from the request. The rest start
 * empty and keep that value until set elsewhere.
 */
namespace MelveDex.Domain.EFT
{
    public class TransactionIdentification
    {
        public string TransactionId { get; set; }
        public string EFTTransactionId { get; set; }
        public string AdditionalId { get; set; }
        public string MerchantOrderId { get; set; }
        /// <summary>
        /// The date-time is kept as text, so this class neither parses it nor checks its format.
        /// </summary>
        public string TransactionDateTime { get; set; }
        public string BatchNumber { get; set; }
        public string AuthCode { get; set; }

        public TransactionIdentification()
        {
            TransactionId = string.Empty;
            EFTTransactionId = string.Empty;
            AdditionalId = string.Empty;
            MerchantOrderId = string.Empty;
            TransactionDateTime = string.Empty;
            BatchNumber = string.Empty;
            AuthCode = string.Empty;
        }
        
        /// <summary>
        /// All seven fields are printed on one line, and PrettyPrint gives the same fields one per
        /// line.
        /// </summary>
        public override string ToString()
        {
            return $"[TransactionIdentification: " + 
                   $"TransactionId={TransactionId}; " + 
                   $"EFTTransactionId={EFTTransactionId}; " + 
                   $"AdditionalId={AdditionalId}; " +
                   $"MerchantOrderId={MerchantOrderId}; " +
                   $"TransactionDateTime={TransactionDateTime}; " +
                   $"BatchNumber={BatchNumber}; " +
                   $"AuthCode={AuthCode}]";
        }
        
        public string PrettyPrint()
        {
            return $"[TransactionIdentification: \n" + 
                   $"   TransactionId={TransactionId}; \n" + 
                   $"   EFTTransactionId={EFTTransactionId}; \n" + 
                   $"   AdditionalId={AdditionalId}; \n" +
                   $"   MerchantOrderId={MerchantOrderId}; \n" +
                   $"   TransactionDateTime={TransactionDateTime}; \n" +
                   $"   BatchNumber={BatchNumber}; \n" +
                   $"   AuthCode={AuthCode}]";
        }
    }
}
