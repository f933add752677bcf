/*
 * Turns engine purchase, refund and void requests into reader TransactionRequest objects, and
 * builds cancel requests and poll queries. It reads language and timeout from the settings service
 * each time a request is built.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RapydCloudLink.Requests;
using MelveDex.Core;
using System;

namespace MelveDex.Plugin.RapydCloudLink
{
    internal class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// Settings are read on every Create call rather than cached, so a changed language or
        /// timeout applies to the next request.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
      
        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }
      
        /// <summary>
        /// Amounts are validated first, so their checks run before any field is set or GUID
        /// generated.
        /// </summary>
        public TransactionRequest CreatePurchaseRequest(PurchaseRequest lsRequest, string deviceToken)
        {
            ValidateAmount(lsRequest.AmountBreakdown);
            var transactionRequest = new TransactionRequest(TransactionType.Purchase);
            // The total is multiplied by 100 and cast to int, so the amount is sent as a whole
            // number of minor units. For example, 12.5 becomes "1250", and any fraction of a minor
            // unit is dropped by the cast.
            transactionRequest.Amount = ((int)(lsRequest.AmountBreakdown.TotalAmount * 100)).ToString();
            transactionRequest.DisablePrinting = true;
            transactionRequest.ReferenceId = lsRequest.TransactionId;
            transactionRequest.Language = _settingsService.GetValueString(SettingType.Language);
            // PollId and CorrelationId come from two separate NewGuid calls, so they never share a
            // value. Each build of a request also gets new ids.
            transactionRequest.PollId = GenerateGuid();
            transactionRequest.DeviceToken = deviceToken;
            transactionRequest.CorrelationId = GenerateGuid();
            // The configured timeout value is used as the request's time to live.
            transactionRequest.TimeToLive = _settingsService.GetValueInt(SettingType.TimeoutValue);
            transactionRequest.EndStateApplication = null;
            _pluginLogger.Log(LoggingLevel.DEBUG, "Purchase Request: " + transactionRequest);
            return transactionRequest;
        }
      
        /// <summary>
        /// Identical to CreatePurchaseRequest except for the Refund type and the log label.
        /// </summary>
        public TransactionRequest CreateRefundRequest(RefundRequest lsRequest, string deviceToken)
        {
            ValidateAmount(lsRequest.AmountBreakdown);
            var transactionRequest = new TransactionRequest(TransactionType.Refund);
            transactionRequest.Amount = ((int)(lsRequest.AmountBreakdown.TotalAmount * 100)).ToString();
            transactionRequest.DisablePrinting = true;
            transactionRequest.ReferenceId = lsRequest.TransactionId;
            transactionRequest.Language = _settingsService.GetValueString(SettingType.Language);
            transactionRequest.PollId = GenerateGuid();
            transactionRequest.DeviceToken = deviceToken;
            transactionRequest.CorrelationId = GenerateGuid();
            transactionRequest.TimeToLive = _settingsService.GetValueInt(SettingType.TimeoutValue);
            transactionRequest.EndStateApplication = null;
            _pluginLogger.Log(LoggingLevel.DEBUG, "Refund Request: " + transactionRequest);
            return transactionRequest;
        }
        
        public TransactionRequest CreateVoidRequest(VoidRequest lsRequest, string deviceToken)
        {
            ValidateAmount(lsRequest.AmountBreakdown);
            var transactionRequest = new TransactionRequest(TransactionType.Void);
            // Carries the original EFT transaction id so the reader knows which transaction to
            // void. A null OriginalIds throws before the request is built.
            transactionRequest.Uti = lsRequest.OriginalIds.EFTTransactionId;
            transactionRequest.Amount = ((int)(lsRequest.AmountBreakdown.TotalAmount * 100)).ToString();
            transactionRequest.DisablePrinting = true;
            transactionRequest.ReferenceId = lsRequest.TransactionId;
            transactionRequest.Language = _settingsService.GetValueString(SettingType.Language);
            transactionRequest.PollId = GenerateGuid();
            transactionRequest.DeviceToken = deviceToken;
            transactionRequest.CorrelationId = GenerateGuid();
            transactionRequest.TimeToLive = _settingsService.GetValueInt(SettingType.TimeoutValue);
            transactionRequest.EndStateApplication = null;
            _pluginLogger.Log(LoggingLevel.DEBUG, "Void Request: " + transactionRequest);
            return transactionRequest;
        }
        
        /// <summary>
        /// Sets only the type, device token and correlation id. The caller must pass the
        /// correlation id of the transaction being cancelled, since no new one is generated here.
        /// </summary>
        public TransactionRequest CreateCancelRequest(string deviceToken, string correlationId, TransactionType transactionType)
        {
            var transactionRequest = new TransactionRequest(transactionType);
            transactionRequest.DeviceToken = deviceToken;
            transactionRequest.CorrelationId = correlationId;
            _pluginLogger.Log(LoggingLevel.DEBUG, "Cancel Request: " + transactionRequest);
            return transactionRequest;
        }
      
        /// <summary>
        /// The poll id must be the PollId set on the request being tracked.
        /// </summary>
        public QueryOrder CreateQueryObject(string pollId) => new QueryOrder(pollId);

        /// <summary>
        /// Runs both AmountService checks on the total, tip and cashback amounts, although only the
        /// total is copied into the request.
        /// </summary>
        private void ValidateAmount(AmountBreakdown amountBreakdown)
        {
            AmountService.ValidateAmountNotNegative(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TotalAmount, amountBreakdown.TotalAmount);
            AmountService.ValidateAmountNotNegative(ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.TipAmount, amountBreakdown.TipAmount);
            AmountService.ValidateAmountNotNegative(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
            AmountService.ValidateAmountExceedingUIntValue(ParamName.CashbackAmount, amountBreakdown.CashbackAmount);
        }

        /// <summary>
        /// Uses the default Guid string format, 32 hex digits with hyphens.
        /// </summary>
        private string GenerateGuid() => global::System.Guid.NewGuid().ToString();
    }
}
