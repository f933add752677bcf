/*
 * Fetches X and Z reports from the terminal through the data-access layer. When the first reply
 * says a login is needed, it logs in once and sends the report request again. Report and login
 * requests, and the reading of their replies, come from the injected request and response
 * services. Progress messages go to ProgressUpdate subscribers, and the report text is logged at
 * INFO level before the response is returned.
 */
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.AdyenCom.Switch.DAL;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT.Report
{
    internal class ReportService : IReportService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IDAL _dal;
        private readonly IReportRequestService _reportRequestService;
        private readonly IReportResponseService _reportResponseService;

        public event EFTProgressUpdate ProgressUpdate;

        public ReportService(IPluginLogger pluginLogger, IDAL dal, IReportRequestService reportRequestService, IReportResponseService reportResponseService)
        {
            _pluginLogger = pluginLogger;
            _dal = dal;
            _reportRequestService = reportRequestService;
            _reportResponseService = reportResponseService;
        }

        public async Task<ReportResponse> XReportAsync(ReportRequest reportRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetXReportAsync()");
            PublishProgressUpdate("Sending X-Report request");

            var xReportRequest = _reportRequestService.ConstructXReportRequest();
            var result = await _dal.ProcessTransactionAsync(xReportRequest);

            // Retries only once: after login a fresh request is built and sent, and its result is
            // processed even if it again reports that a login is required.
            if (_reportResponseService.IsLoginRequired(result))
            {
                PublishProgressUpdate("Log-in required. Logging in.");
                await LoginAsync();
                PublishProgressUpdate("Log-in successful.");

                xReportRequest = _reportRequestService.ConstructXReportRequest();
                result = await _dal.ProcessTransactionAsync(xReportRequest);
            }

            PublishProgressUpdate("Received X-Report response");
            var reportResponse = _reportResponseService.ProcessReportResponse(result);
            // Uses null-conditional access, so a missing response or receipt logs an empty report
            // text instead of throwing.
            _pluginLogger.Log(LoggingLevel.INFO, $"X-Report:\n{reportResponse?.Receipt?.GetReceiptText()}");

            return reportResponse;
        }

        public async Task<ReportResponse> ZReportAsync(ReportRequest reportRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");
            PublishProgressUpdate("Sending Z-Report request");

            var zReportRequest = _reportRequestService.ConstructZReportRequest();
            var result = await _dal.ProcessTransactionAsync(zReportRequest);

            if (_reportResponseService.IsLoginRequired(result))
            {
                PublishProgressUpdate("Log-in required. Logging in.");
                await LoginAsync();
                PublishProgressUpdate("Log-in successful.");

                zReportRequest = _reportRequestService.ConstructZReportRequest();
                result = await _dal.ProcessTransactionAsync(zReportRequest);
            }

            PublishProgressUpdate("Received Z-Report response");
            var reportResponse = _reportResponseService.ProcessReportResponse(result);
            _pluginLogger.Log(LoggingLevel.INFO, $"Z-Report:\n{reportResponse.Receipt.GetReceiptText()}");

            return reportResponse;
        }

        /// <summary>
        /// Failures surface as exceptions. An EngineException passes through unchanged, while any
        /// other exception is logged in full and wrapped in an EFTException with code Unknown,
        /// keeping the original as its inner exception.
        /// </summary>
        private async Task LoginAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{nameof(LoginAsync)}()");

            try
            {
                var loginRequest = _reportRequestService.ConstructLoginRequest();
                var result = await _dal.ProcessTransactionAsync(loginRequest);
                // The method returns normally only if this check on the login reply does not
                // throw.
                _reportResponseService.CheckIfLoginSuccess(result);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (System.Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Unknown exception in Login: {e}");
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Login failed.", e);
            }
        }

        // Helper methods

        private void PublishProgressUpdate(string message)
        {
            // Does nothing when no one has subscribed to ProgressUpdate.
            ProgressUpdate?.Invoke(message);
        }
    }
}
