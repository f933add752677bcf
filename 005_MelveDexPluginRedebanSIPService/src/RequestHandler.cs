/*
 * Implements IRequestHandler by returning string.Empty from every method, whatever the request
 * holds, so the Dal receives the same object for purchase, refund, void and last-transaction
 * calls.
 */
namespace MelveDex.Plugin.RedebanSIPService
{
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;

    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            this._settingsService = settingsService;
            this._pluginLogger = pluginLogger;
        }

        /// <summary>
        /// The request argument is not read, so nothing from the purchase reaches the Dal.
        /// </summary>
        public object CreatePurchaseRequest(PurchaseRequest request)
        {
            return string.Empty;
        }

        public object CreateRefundRequest(RefundRequest request)
        {
            return string.Empty;
        }

        public object CreateVoidRequest(VoidRequest request)
        {
            return string.Empty;
        }

        public object CreateGetLastTransactionRequest()
        {
            return string.Empty;
        }
    }
}
