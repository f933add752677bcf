using System.Threading.Tasks;
namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// This interface should be used by all PEDs to perform online payments.
    /// </summary>
    public interface IPED
    {
        /// <summary>
        /// Raised when the PED reports progress on the current request
        /// </summary>
        event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// Use this method to perform purchase operation
        /// </summary>
        /// <param name="purchaseRequest">Request that contains purchase data</param>
        /// <returns>An object that contains response data to the request</returns>
        Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest);

        /// <summary>
        /// Use this method to perform Void operation
        /// </summary>
        /// <param name="voidRequest">Request that contains Void data</param>
        /// <returns>An object that contains response data to the request</returns>
        Task<TransactionResponse> VoidAsync(VoidRequest voidRequest);

        /// <summary>
        /// Use this method to perform Refund operation
        /// </summary>
        /// <param name="refundRequest">Request that contains Refund data</param>
        /// <returns>An object that contains response data to the request</returns>
        Task<TransactionResponse> RefundAsync(RefundRequest refundRequest);

        /// <summary>
        /// Use this method to get information that belong to the last transaction completed
        /// </summary>
        Task<TransactionResponse> GetLastTransactionAsync();

        /// <summary>
        /// Use this method to get raw information about the last transaction completed
        /// </summary>
        Task<string> GetLastRawTransactionDataAsync();
    }
}
