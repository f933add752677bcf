// The switch's gift card service (missing from the first commit): activate, deposit, balance and
// deactivate on the terminal through RequestBuilder/ResponseBuilder.
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Velnemex.Switch.JsonRequest;
using MelveDex.Plugin.Velnemex.Switch.JsonResponse;

namespace MelveDex.Plugin.Velnemex.Switch
{
    /// <summary>
    /// Each gift card operation becomes a raw request string from RequestBuilder, goes out over the
    /// switch and comes back through ResponseBuilder; initialize and close are refused with
    /// NotSupported instead.
    /// </summary>
    public class GiftCardService : IGiftCardService
    {
        private readonly EAManagementSwitch eam;

        public GiftCardService(EAManagementSwitch eam)
        {
            this.eam = eam;
        }

        public Task<GiftCardResponse> InitializeAsync(GiftCardRequest giftCardRequest)
        {
            // The method is not async, so the exception is thrown at the call itself rather than
            // stored in a returned Task.
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Gift card initialize is not supported by the terminal");
        }

        /// <summary>
        /// Only AmountBreakdown.TotalAmount is taken from the request; the other fields of the
        /// GiftCardRequest are not sent.
        /// </summary>
        public Task<GiftCardResponse> ActivateAsync(GiftCardRequest giftCardRequest) =>
            SendAsync(RequestBuilder.CreateGiftCardRequest(giftCardRequest.AmountBreakdown.TotalAmount, DataValues.Activate, eam.pluginLogger));

        public Task<GiftCardResponse> AddValueAsync(GiftCardRequest giftCardRequest) =>
            SendAsync(RequestBuilder.CreateGiftCardRequest(giftCardRequest.AmountBreakdown.TotalAmount, DataValues.Deposit, eam.pluginLogger));

        /// <summary>
        /// Balance, close and deactivate ignore the request object and delegate to their
        /// parameterless overloads.
        /// </summary>
        public Task<GiftCardResponse> BalanceInquiryAsync(GiftCardRequest giftCardRequest) => BalanceInquiryAsync();

        public Task<GiftCardResponse> CloseCardAsync(GiftCardRequest giftCardRequest) => CloseCardAsync();

        public Task<GiftCardResponse> DeactivateAsync(GiftCardRequest giftCardRequest) => DeactivateAsync();

        public Task<GiftCardResponse> ActivateAsync(decimal Amount) =>
            SendAsync(RequestBuilder.CreateGiftCardRequest(Amount, DataValues.Activate, eam.pluginLogger));

        public Task<GiftCardResponse> AddValueAsync(decimal Amount) =>
            SendAsync(RequestBuilder.CreateGiftCardRequest(Amount, DataValues.Deposit, eam.pluginLogger));

        /// <summary>
        /// Balance and deactivate use the RequestBuilder overload that takes no amount, since
        /// neither moves money.
        /// </summary>
        public Task<GiftCardResponse> BalanceInquiryAsync() =>
            SendAsync(RequestBuilder.CreateGiftCardRequest(DataValues.Balance, eam.pluginLogger));

        public Task<GiftCardResponse> CloseCardAsync()
        {
            throw new EFTException(EFTException.EFTErrorCode.NotSupported, "Gift card close is not supported by the terminal");
        }

        public Task<GiftCardResponse> DeactivateAsync() =>
            SendAsync(RequestBuilder.CreateGiftCardRequest(DataValues.Deactivate, eam.pluginLogger));

        /// <summary>
        /// Every sending operation goes through here: it logs the raw request at INFO, awaits the
        /// switch's reply, then hands that reply and the plugin logger to ResponseBuilder.
        /// Exceptions from sending or parsing propagate unchanged.
        /// </summary>
        private async Task<GiftCardResponse> SendAsync(string rawRequest)
        {
            eam.Log(LoggingLevel.INFO, "Gift card request: " + rawRequest);
            string rawResponse = await eam.SendRequestAsync(rawRequest);
            return ResponseBuilder.ProcessGiftCardResponse(rawResponse, eam.pluginLogger);
        }
    }
}
