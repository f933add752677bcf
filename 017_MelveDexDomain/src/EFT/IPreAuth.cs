using System.Threading.Tasks;
namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use IPreAuth to perform Pre-Authoried transaction payments.
    /// </summary>
    public interface IPreAuth
    {
        /// <summary>
        /// Use this method to perform pre-auth operation
        /// </summary>
        /// <param name="purchaseRequest">Request that contains pre-auth data</param>
        /// <returns>An object that contains response data to the request</returns>
        Task<TransactionResponse> PreAuthAsync(PurchaseRequest purchaseRequest);

        /// <summary>
        /// Use this method to perform completion operation
        /// </summary>
        /// <param name="finalizePreAuthRequest">Request that contains completion data</param>
        /// <returns>An object that contains response data to the request</returns>
        Task<TransactionResponse> FinalizePreAuthAsync(FinalizePreAuthRequest finalizePreAuthRequest);

        /// <summary>
        /// Use this method to perform update operation
        /// </summary>
        /// <param name="purchaseRequest">Request that contains update data</param>
        /// <returns>An object that contains response data to the request</returns>
        [System.Obsolete("Obsolete as of May 2021. Please use IUpdatePreAuth.UpdatePreAuthAsync(PurchaseRequest).")]
        Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest);

        /// <summary>
        /// Use this method to perform cancel operation
        /// </summary>
        /// <param name="voidRequest">Request that contains cancel data</param>
        /// <returns>An object that contains response data to the request</returns>
        [System.Obsolete("Obsolete as of May 2021. Please use ICancelPreAuth.CancelPreAuthAsync(VoidRequest).")]
        Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest);
    }
}
