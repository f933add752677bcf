/*
 * Turns a reply from the Dal into the TransactionResponse that EFT validates and returns.
 * Purchase, refund and void build it from the originating request, which EFTService passes
 * alongside the reply.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;


namespace MelveDex.Plugin.Stripe
{
    internal class ResponseHandler : IResponseHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        internal ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public TransactionResponse ProcessPurchaseResponse(dynamic response, PurchaseRequest purchaseRequest)
        {
            return new TransactionResponse(purchaseRequest);
        }

        public TransactionResponse ProcessRefundResponse(dynamic response, RefundRequest refundRequest)
        {
            return new TransactionResponse(refundRequest);
        }

        public TransactionResponse ProcessVoidResponse(dynamic response, VoidRequest voidRequest)
        {
            return new TransactionResponse(voidRequest);
        }

        /// <summary>
        /// No request exists here, so the parameterless constructor is used; EFT then validates
        /// against whatever TransactionType this object carries.
        /// </summary>
        public TransactionResponse ProcessGetLastTransactionResponse(dynamic response)
        {
            return new TransactionResponse();
        }
    }
}
