using System.Threading.Tasks;
namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use OfflineEFT to perform offline EFT transactions
    /// </summary>
    public interface IOfflineEFT
    {
        /// <summary>
        /// Use this method to perform purchase operation
        /// </summary>
        /// <param name="purchaseRequest">Request that contains purchase data</param>
        /// <returns>An object that contains response data to the request</returns>
        Task<TransactionResponse> PurchaseOfflineAsync(PurchaseRequest purchaseRequest);
    }
}
