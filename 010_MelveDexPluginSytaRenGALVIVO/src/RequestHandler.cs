/*
 * Implements IRequestHandler for EFTService, which gets a fresh instance from EFT for each
 * operation; each Create method returns string.Empty as the request object that is sent through
 * IDal.SendAndReceiveAsync.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    // create requests
    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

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

        /// <summary>
        /// Takes no argument, matching IRequestHandler, because the last transaction is queried
        /// without a domain request.
        /// </summary>
        public object CreateGetLastTransactionRequest()
        {
            return string.Empty;
        }
    }
}
