/*
 * Builds MultiPayRequest objects in three shapes, reading connection values from settings on every
 * call. Purchase, refund and void get a payment request with amount and transaction id. Reports
 * get a request whose CloseSession selects X (0) or Z (1). Reprint and last-transaction queries
 * get an info request holding only the main IP and port. Each finished request is logged at INFO.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.MultiPay.Standard
{
    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        public MultiPayRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest)
        {
            return CreateBaseRequest(purchaseRequest);
        }

        public MultiPayRequest CreateRefundRequest(RefundRequest refundRequest)
        {
            return CreateBaseRequest(refundRequest);
        }

        public MultiPayRequest CreateVoidRequest(VoidRequest voidRequest)
        {
            return CreateBaseRequest(voidRequest);
        }

        /// <summary>
        /// Reprint and last-transaction requests are built by the same method, so their contents
        /// are identical.
        /// </summary>
        public MultiPayRequest CreateRePrintRequest()
        {
            return CreateInfoRequest();
        }

        public MultiPayRequest CreateGetLastTransRequest()
        {
            return CreateInfoRequest();
        }

        public MultiPayRequest CreateXReportRequest()
        {
            // The X report uses CloseSession 0, which Dal passes as the first report argument; the
            // Z report below uses 1.
            const int session = 0;
            return CreateReportRequest(session);
        }

        public MultiPayRequest CreateZReportRequest()
        {
            const int session = 1;
            return CreateReportRequest(session);
        }

        public MultiPayRequest CreateBaseRequest(BaseRequest request)
        {
            // Scaling to cents then casting truncates toward zero: 12.50 becomes 1250, and 12.345
            // gives 1234. Ports are int settings passed on as decimal text, so 5000 becomes
            // "5000". PrintReceipt is fixed at 0 and CloseSession keeps its default of 0.
            var multiPayRequest = new MultiPayRequest
            {
                Amount = (int) (request.AmountBreakdown.TotalAmount * 100),
                TransactionId = request.TransactionId,
                MainIp = _settingsService.GetValueString(SettingType.IPAddress),
                MainPort = _settingsService.GetValueInt(SettingType.MainPort).ToString(),
                ListenerStatusIp = _settingsService.GetValueString(SettingType.AdditionalIpAddress),
                ListenerStatusPort = _settingsService.GetValueInt(SettingType.MessagePort).ToString(),
                TmoRev = _settingsService.GetValueInt(SettingType.TimeoutValue),
                PrintReceipt = 0,
            };
            // The logged text includes the amount and the transaction id, labelled Token.
            _pluginLogger.Log(LoggingLevel.INFO, multiPayRequest.ToString());
            return multiPayRequest;
        }

        public MultiPayRequest CreateReportRequest(int Session)
        {
            // Carries the same connection, timeout and PrintReceipt values as a payment request,
            // but no amount or transaction id; Amount stays 0 and TransactionId null.
            var infoRequest = new MultiPayRequest
            {
                CloseSession = Session,
                MainIp = _settingsService.GetValueString(SettingType.IPAddress),
                MainPort = _settingsService.GetValueInt(SettingType.MainPort).ToString(),
                ListenerStatusIp = _settingsService.GetValueString(SettingType.AdditionalIpAddress),
                ListenerStatusPort = _settingsService.GetValueInt(SettingType.MessagePort).ToString(),
                TmoRev = _settingsService.GetValueInt(SettingType.TimeoutValue),
                PrintReceipt = 0,
            };
            _pluginLogger.Log(LoggingLevel.INFO, infoRequest.ToString());
            return infoRequest;
        }

        public MultiPayRequest CreateInfoRequest()
        {
            // Only MainIp and MainPort are set, matching ExecuteGetLastCallAsync, which sends just
            // those two plus its output slot. Every other field keeps its default of null or 0.
            var infoRequest = new MultiPayRequest
            {
                MainIp = _settingsService.GetValueString(SettingType.IPAddress),
                MainPort = _settingsService.GetValueInt(SettingType.MainPort).ToString(),
            };
            _pluginLogger.Log(LoggingLevel.INFO, infoRequest.ToString());
            return infoRequest;
        }
    }
}
