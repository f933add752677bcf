/*
 * Implements IResponseHandler by building each TransactionResponse from the originating request;
 * no method reads the response argument.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;

    internal class ResponseHandler : IResponseHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public ResponseHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            this._settingsService = settingsService;
            this._pluginLogger = pluginLogger;
        }

        public TransactionResponse ProcessPurchaseResponse(object response, PurchaseRequest purchaseRequest)
        {
            // The TransactionResponse constructor receives the purchase request, so the result
            // reflects what was asked, not anything the Dal returned.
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

        public TransactionResponse ProcessGetLastTransactionResponse(object response)
        {
            // With no request to draw on, the parameterless constructor is used, and EFT then
            // validates against whatever TransactionType this object carries.
            return new TransactionResponse();
        }
    }
}
