using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// This interface that defines the methods to perform a token
    /// subscription
    /// </summary>
    public interface ITokenSubscription : ITokenService
    {
        /// <summary>
        /// Returns a TransactionResponse, so a token result uses the same shape as a payment.
        /// </summary>
        Task<TransactionResponse> GetTokenForSubscriptionAsync(BaseRequest baseRequest);
    }
}
