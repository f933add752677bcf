/*
 * Asynchronous gift card operations, each returning a GiftCardResponse: initialize, activate, add
 * value, balance inquiry, close and deactivate. The current overloads all take a GiftCardRequest,
 * and the obsolete overloads take only a decimal amount or nothing. An implementer must still
 * provide both sets.
 */
using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Defines the operations a plugin offers for gift cards.
    /// </summary>
    public interface IGiftCardService
    {
        /// <summary>
        /// InitializeAsync has no obsolete counterpart.
        /// </summary>
        Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest);

        Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest);

        Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest);

        Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest);

        Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest);

        Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest);

        /// <summary>
        /// The attribute sets no error flag, so existing callers still build but receive a warning.
        /// </summary>
        [System.Obsolete("Obsolete as of 07/20. Please use ActivateAsync(GiftCardRequest).")]
        Task<GiftCardResponse> ActivateAsync(decimal Amount);

        [System.Obsolete("Obsolete as of 07/20. Please use AddValueAsync(GiftCardRequest).")]
        Task<GiftCardResponse> AddValueAsync(decimal Amount);

        [System.Obsolete("Obsolete as of 07/20. Please use BalanceInquiryAsync(GiftCardRequest).")]
        Task<GiftCardResponse> BalanceInquiryAsync();

        [System.Obsolete("Obsolete as of 07/20. Please use CloseCardAsync(GiftCardRequest).")]
        Task<GiftCardResponse> CloseCardAsync();

        [System.Obsolete("Obsolete as of 07/20. Please use DeactivateAsync(GiftCardRequest).")]
        Task<GiftCardResponse> DeactivateAsync();
    }
}
