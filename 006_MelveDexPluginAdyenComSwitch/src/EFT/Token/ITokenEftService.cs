/*
 * Declares an asynchronous purchase made with a token that returns a transaction response.
 */
using MelveDex.Domain.EFT;
using System.Threading.Tasks;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Token
{
    internal interface ITokenEFTService
    {
        Task<TransactionResponse> TokenPurchaseAsync(PurchaseRequest purchaseRequest);
    }
}
