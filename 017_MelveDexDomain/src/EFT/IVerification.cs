using System.Collections.Generic;
using System.Threading.Tasks;
namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use IVerification to perform verification operations
    /// after a subscription methods
    /// </summary>
    public interface IVerification
    {
        /// <summary>
        /// Accepts several verifications in one call, replacing the single-purpose obsolete
        /// interfaces.
        /// </summary>
        Task<TransactionResponse> VerifyAsync(List<Verification> verifications, TransactionIdentification ids);
    }
}
