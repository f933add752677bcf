/*
 * Implements IResponseHandler, creating each TransactionResponse from the original request that
 * EFTService passes in; the get-last-transaction case uses the parameterless constructor. EFT then
 * validates each result against the operation's TransactionType.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    // parse responses
    internal class ResponseHandler : IResponseHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public TransactionResponse ProcessPurchaseResponse(object response, PurchaseRequest purchaseRequest)
        {
            return new TransactionResponse(purchaseRequest);
        }

        public TransactionResponse ProcessRefundResponse(object response, RefundRequest refundRequest)
        {
            return new TransactionResponse(refundRequest);
        }

        public TransactionResponse ProcessVoidResponse(object response, VoidRequest voidRequest)
        {
            return new TransactionResponse(voidRequest);
        }

        /// <summary>
        /// With no request to copy from, the response comes from the parameterless constructor, so
        /// its TransactionType is whatever that constructor sets, and EFT validates against that
        /// value.
        /// </summary>
        public TransactionResponse ProcessGetLastTransactionResponse(object response)
        {
            return new TransactionResponse();
        }
    }
}
