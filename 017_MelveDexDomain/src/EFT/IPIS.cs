using MelveDex.Domain.EFT;
namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// This interface should be used by all PIS (e.g. PayWHERE) to perform online payments.
    /// </summary>
    public interface IPIS
    {

        /// <summary>
        /// Creates an android intent that can be launched to make a purchase
        /// </summary>
        object GetPurchaseInitiationService(PurchaseRequest request, string applicationName, string schema);
        /// <summary>
        /// Creates an android intent that can be launched to make a refund
        /// </summary>
        object GetRefundInitiationService(RefundRequest request, string applicationName, string schema);
        /// <summary>
        /// Creates an android intent that can be launched to make a void
        /// </summary>
        object GetVoidInitiationService(VoidRequest request, string applicationName, string schema);
        /// <summary>
        /// Creates an android intent that can be launched to get the last transaction
        /// </summary>
        object GetLastTransaction(string applicationName, string schema);
        /// <summary>
        /// Processed thie response of a given activity code request and returns it as a TransactionResposne
        /// </summary>
        TransactionResponse ProcessResponse(AndroidResponse androidResponse);
        /// <summary>
        /// Derives the transaction type from a given AndroidResponse object.
        /// </summary>
        TransactionType GetTransactionType(AndroidResponse androidResponse);
    }
}
