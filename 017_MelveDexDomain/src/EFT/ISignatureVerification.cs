using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Obsolete as of October 2020. Please use IVerification.
    /// </summary>
    [System.Obsolete("Obsolete as of 10/20. Please use IVerification.")]
    public interface ISignatureVerification : IVerification
    {
        /// <summary>
        /// Obsolete as of October 2020. Please use VerifyAsync(List<Verification>, TransactionIdentification).
        /// </summary>
        [System.Obsolete("Obsolete as of 10/20. Please use VerifyAsync(List<Verification>, TransactionIdentification).")]
        Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation);
    }
}
