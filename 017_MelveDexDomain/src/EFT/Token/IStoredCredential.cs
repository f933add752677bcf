/*
 * Creates a stored-credential token asynchronously from a TokenRequest, returning a
 * TransactionResponse.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.EFT.Token
{
    /// <summary>
	/// 2.25
    /// </summary>
    public interface IStoredCredential
    {
        Task<TransactionResponse> CreateTokenAsync(TokenRequest tokenRequest);
    }
}
