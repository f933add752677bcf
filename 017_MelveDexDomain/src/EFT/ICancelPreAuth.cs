/*
 * Extends IPreAuth with a cancel call that takes a VoidRequest.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    public interface ICancelPreAuth : IPreAuth
    {
        Task<TransactionResponse> CancelPreAuthAsync(VoidRequest voidRequest);
    }
}
