/*
 * Builds the outgoing objects that EFTService passes to Dal.SendAndReceiveAsync, one builder per
 * operation. Results are typed dynamic, so whatever shape is returned flows through the Dal into
 * ResponseHandler without a shared type.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;


namespace MelveDex.Plugin.Stripe
{
    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        internal RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public dynamic CreatePurchaseRequest(PurchaseRequest request)
        {
            return string.Empty;
        }

        public dynamic CreateRefundRequest(RefundRequest request)
        {
            return string.Empty;
        }

        public dynamic CreateVoidRequest(VoidRequest request)
        {
            return string.Empty;
        }

        /// <summary>
        /// Has no input, matching EFTService.GetLastTransactionAsync, which supplies none.
        /// </summary>
        public dynamic CreateGetLastTransactionRequest()
        {
            return string.Empty;
        }
    }
}
