/*
 * Turns host requests and plugin settings into ArgenteaRequest objects in three shapes. The base
 * shape for purchase, refund and void carries the amount in cents, the transaction id, both
 * endpoints and the timeout. The report shape carries the endpoints, the timeout and a
 * CloseSession flag. The info shape carries only the main IP and port. Fields a shape doesn't set
 * keep their defaults, 0 or null. Every built request is logged at TRACE level.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Argentea
{
    /// <summary>
    /// Ports are held as strings converted from integer settings. Dal reads Operation, Amount,
    /// TmoRev, TransactionId and CloseSession when it calls the library.
    /// </summary>
    internal class ArgenteaRequest
    {
        public int Operation;
        public int Amount;
        public string MainIp;
        public string MainPort;
        public string ListenerStatusIp;
        public string ListenerStatusPort;
        public int TmoRev;
        public int PrintReceipt;
        public string TransactionId;
        public int CloseSession;

        /// <summary>
        /// Labels TransactionId as Token in the log text.
        /// </summary>
        public override string ToString()
        {
            return "ArgenteaRequest: " +
                   string.Format("[Operation={0}; ", Operation) +
                   string.Format("Amount={0}; ", Amount) +
                   "MainIp=" + MainIp +
                   "; MainPort=" + MainPort +
                   "; ListenerStatusIp=" + ListenerStatusIp +
                   "; ListenerStatusPort=" + ListenerStatusPort +
                   "; " +
                   string.Format("TmoRev={0}; ", TmoRev) +
                   string.Format("PrintReceipt={0}; ", PrintReceipt) +
                   "Token=" + TransactionId +
                   string.Format("CloseSession={0}]", CloseSession);
        }

    }

    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Purchase, refund and void all go through CreateBaseRequest, so they differ only in the
        /// BaseRequest they pass.
        /// </summary>
        public ArgenteaRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest)
        {
            return CreateBaseRequest(purchaseRequest);
        }

        public ArgenteaRequest CreateRefundRequest(RefundRequest refundRequest)
        {
            return CreateBaseRequest(refundRequest);
        }

        public ArgenteaRequest CreateVoidRequest(VoidRequest voidRequest)
        {
            return CreateBaseRequest(voidRequest);
        }

        /// <summary>
        /// Returns the same info-only request as CreateGetLastTransRequest.
        /// </summary>
        public ArgenteaRequest CreateGetLastTransactionRequest()
        {

            return CreateInfoRequest();
        }

		public ArgenteaRequest CreateGetLastTransRequest()
		{

			return CreateInfoRequest();
		}
		
        public ArgenteaRequest CreateXReportRequest()
        {
            // CloseSession 0 builds the X report; Dal passes this value straight to the library as
            // the second argument.
            const int Session = 0;
            return CreateReportRequest(Session);
        }

        public ArgenteaRequest CreateZReportRequest()
        {
            // CloseSession 1 builds the Z report.
            const int Session = 1;
            return CreateReportRequest(Session);
        }
        
        public ArgenteaRequest CreateBaseRequest(BaseRequest request)
        {
            // The amount becomes whole cents by multiplying by 100 and casting, which drops any
            // fraction. For example, 12.5 becomes 1250 and 12.345 becomes 1234. PrintReceipt is
            // always 0.
            var argenteaRequest = new ArgenteaRequest
            {
                Amount = (int)(request.AmountBreakdown.TotalAmount * 100),
                TransactionId = request.TransactionId,
                MainIp = _settingsService.GetValueString(SettingType.IPAddress),
                MainPort = _settingsService.GetValueInt(SettingType.MainPort).ToString(),
                ListenerStatusIp = _settingsService.GetValueString(SettingType.AdditionalIpAddress),
                ListenerStatusPort = _settingsService.GetValueInt(SettingType.MessagePort).ToString(),
                TmoRev = _settingsService.GetValueInt(SettingType.TimeoutValue),
                PrintReceipt = 0
            };
            _pluginLogger.Log(LoggingLevel.TRACE, argenteaRequest.ToString());
            return argenteaRequest;
        }

        /// <summary>
        /// Leaves Amount at 0 and TransactionId at null, since a report covers the session rather
        /// than one sale.
        /// </summary>
        public ArgenteaRequest CreateReportRequest(int Session)
        {
            var argenteaRequest = new ArgenteaRequest
            {
                CloseSession = Session,
                MainIp = _settingsService.GetValueString(SettingType.IPAddress),
                MainPort = _settingsService.GetValueInt(SettingType.MainPort).ToString(),
                ListenerStatusIp = _settingsService.GetValueString(SettingType.AdditionalIpAddress),
                ListenerStatusPort = _settingsService.GetValueInt(SettingType.MessagePort).ToString(),
                TmoRev = _settingsService.GetValueInt(SettingType.TimeoutValue),
                PrintReceipt = 0
            };
            _pluginLogger.Log(LoggingLevel.TRACE, argenteaRequest.ToString());
            return argenteaRequest;
        }

        /// <summary>
        /// Sets only the main address and port, so TmoRev, CloseSession and the listener fields
        /// keep their defaults.
        /// </summary>
        public ArgenteaRequest CreateInfoRequest()
        {
            var argenteaRequest = new ArgenteaRequest
            {
                MainIp = _settingsService.GetValueString(SettingType.IPAddress),
                MainPort = _settingsService.GetValueInt(SettingType.MainPort).ToString()
            };
            _pluginLogger.Log(LoggingLevel.TRACE, argenteaRequest.ToString());
            return argenteaRequest;
        }
    }
}
