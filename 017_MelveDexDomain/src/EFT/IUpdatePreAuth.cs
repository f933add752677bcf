/*
 * Extends IPreAuth with a pre-auth update call taking a PurchaseRequest.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    public interface IUpdatePreAuth : IPreAuth
    {
        Task<TransactionResponse> UpdatePreAuthAsync(PurchaseRequest purchaseRequest);
    }
}
