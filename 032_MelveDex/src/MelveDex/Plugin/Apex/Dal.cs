/*
 * Exposes six payment-terminal operations: purchase, refund, void, enquiry, settlement with totals
 * and summary report. Each one passes its request to the injected service wrapper on a thread-pool
 * task and awaits the result through a TimeoutService, using an interval taken from settings.
 * Every method has the same shape: it starts the call, awaits it through the timeout service, and
 * on any exception logs the message at ERROR level and rethrows. The interval is read once in the
 * constructor, so settings changed later do not reach an existing instance.
 */
using MelveDex.Core.Service;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Apex
{
    class Dal : IDal
    {
        private readonly MelveDex.Domain.ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IServiceWrapper _apexServiceWrapper;

        /// <summary>
        /// A new instance is created per Dal rather than injected, and that one instance bounds
        /// every call below.
        /// </summary>
        private readonly TimeoutService _timeoutService;
        private readonly int _timeoutInterval;
        private readonly MelveDex.Core.Logger _logger;

        public Dal(MelveDex.Domain.ISettingsService settingsService, IPluginLogger pluginLogger, IServiceWrapper serviceWrapper)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _apexServiceWrapper = serviceWrapper;

            _timeoutService = new TimeoutService();
            _logger = new MelveDex.Core.Logger();
            // TimeoutValue is the same setting that ServiceWrapper treats as seconds for the WCF
            // send timeout. Here it is multiplied by 1000, so a setting of 30 passes 30000 to
            // ExecuteWithTimeoutAsync.
            _timeoutInterval = _settingsService.GetValueInt(MelveDex.Domain.ExternalAccessoryManagement.SettingType.TimeoutValue) * 1000;
        }

        public async Task<EcrComInterface.SaleResponse> PurchaseAsync(EcrComInterface.SaleRequest salesRequest)
        {
            try
            {
                // Task.Run unwraps the wrapper's Task<SaleResponse>, so the WCF call is already
                // running when the task reaches the timeout service. The timeout service receives
                // a started task, not a delegate that it could start or restart.
                var saleResponse = Task.Run(() =>
                {
                    return _apexServiceWrapper.PurchaseAsync(salesRequest);
                });

                return await _timeoutService.ExecuteWithTimeoutAsync(saleResponse, _timeoutInterval, _logger);
            }
            catch (Exception ex)
            {
                // Only the exception's message is logged, and the bare throw keeps the original
                // exception and stack trace for the caller.
                _pluginLogger.Log(MelveDex.Domain.LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                throw;
            }
        }

        public async Task<EcrComInterface.RefundResponse> RefundAsync(EcrComInterface.RefundRequest refundRequest)
        {
            try
            {
                var refundResponse = Task.Run(() =>
                {
                    return _apexServiceWrapper.RefundAsync(refundRequest);
                });

                return await _timeoutService.ExecuteWithTimeoutAsync(refundResponse, _timeoutInterval, _logger);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(MelveDex.Domain.LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                throw;
            }
        }

        public async Task<EcrComInterface.VoidResponse> VoidAsync(EcrComInterface.VoidRequest voidRequest)
        {
            try
            {
                var voidResponse = Task.Run(() =>
                {
                    return _apexServiceWrapper.VoidAsync(voidRequest);
                });

                return await _timeoutService.ExecuteWithTimeoutAsync(voidResponse, _timeoutInterval, _logger);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(MelveDex.Domain.LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                throw;
            }
        }

        public async Task<EcrComInterface.EnquiryResponse> EnquiryAsync(EcrComInterface.EnquiryRequest enquiryRequest)
        {
            try
            {
                var enquiryResponse = Task.Run(() =>
                {
                    return _apexServiceWrapper.EnquiryAsync(enquiryRequest);
                });

                return await _timeoutService.ExecuteWithTimeoutAsync(enquiryResponse, _timeoutInterval, _logger);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(MelveDex.Domain.LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                throw;
            }
        }

        public async Task<EcrComInterface.SettlementWithTotalsResponse> SettlementWithTotalsAsync(EcrComInterface.SettlementRequest settlementRequest)
        {
            try
            {
                var settlementWithTotalsResponse = Task.Run(() =>
                {
                    // Settlement always uses the totals variant of the service operation; the
                    // client's plain SettlementAsync is not reached from this class.
                    return _apexServiceWrapper.SettlementWithTotalsAsync(settlementRequest);
                });

                return await _timeoutService.ExecuteWithTimeoutAsync(settlementWithTotalsResponse, _timeoutInterval, _logger);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(MelveDex.Domain.LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                throw;
            }
        }

        public async Task<EcrComInterface.AuditReportResponse> SummaryReportAsync(EcrComInterface.AuditReportRequest auditReportRequest)
        {
            try
            {
                var auditReportResponse = Task.Run(() =>
                {
                    return _apexServiceWrapper.SummaryReportAsync(auditReportRequest);
                });

                return await _timeoutService.ExecuteWithTimeoutAsync(auditReportResponse, _timeoutInterval, _logger);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(MelveDex.Domain.LoggingLevel.ERROR, $"Error occurred: {ex.Message}");
                throw;
            }
        }
    }
}
