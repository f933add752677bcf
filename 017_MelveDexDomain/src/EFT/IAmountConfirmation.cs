using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Obsolete as of October 2020. Please use IVerification.
    /// </summary>
    [System.Obsolete("Obsolete as of 10/20. Please use IVerification.")]
    public interface IAmountConfirmation : IVerification
    {
        /// <summary>
        /// Obsolete as of October 2020. Please use VerifyAsync(List<Verification>, TransactionIdentification).
        /// </summary>
        [System.Obsolete("Obsolete as of 10/20. Please use VerifyAsync(List<Verification>, TransactionIdentification).")]
        Task<TransactionResponse> ConfirmAmountAsync(AmountBreakdown amountBreakdown);
    }
}
