/*
 * Builds PrisaRex request objects for purchases, refunds, voids, order queries and reconciliation
 * reports from plugin settings and the caller's request data. Every request starts from the shared
 * header fields of CreateBasicRequest and then gets its operation-specific fields. It is then
 * passed to the encryption service's PreRequestScriptAsync, and the object that call returns, cast
 * back to the request type, is what callers get. The transaction builders first reject missing
 * settings and check amounts, the report builder checks settings only, and query building checks
 * neither. No state is kept between calls beyond the injected services.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PrisaRex.Requests;
using MelveDex.Plugin.PrisaRex.Services;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.PrisaRex
{
    internal class RequestHandler : IRequestHandler
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IEncryptionService _encryptionService;

        public RequestHandler(ISettingsService ss, IPluginLogger pluginLogger, IEncryptionService encryptionService)
        {
            _settingsService = ss;
            _pluginLogger = pluginLogger;
            _encryptionService = encryptionService;
        }

        public async Task<StartTransaction> CreatePurchaseRequest(PurchaseRequest lsRequest)
        {
            CheckSettings();
            ValidateAmount(lsRequest.AmountBreakdown);

            StartTransaction startPurchase = CreateBasicTransactionRequest(lsRequest);
            // TransType codes used by this class: 1 for purchase, 3 for refund, 2 for void.
            startPurchase.TransType = 1;
            // All fields are assigned before this call because callers receive the returned object
            // rather than startPurchase as first built.
            startPurchase = (StartTransaction)(await _encryptionService.PreRequestScriptAsync(startPurchase));

            _pluginLogger.Log(LoggingLevel.TRACE, "Purchase Request: " + startPurchase);

            return startPurchase;
        }

        public async Task<StartTransaction> CreateRefundRequest(RefundRequest lsRequest)
        {
            CheckSettings();
            ValidateAmount(lsRequest.AmountBreakdown);

            StartTransaction startRefund = CreateBasicTransactionRequest(lsRequest);
            startRefund.TransType = 3;
            // A refund points back to the original sale through that sale's transaction id, sent
            // as OrigMerchantOrderNo.
            startRefund.OrigMerchantOrderNo = lsRequest.OriginalIds.TransactionId;
            startRefund = (StartTransaction)(await _encryptionService.PreRequestScriptAsync(startRefund));

            _pluginLogger.Log(LoggingLevel.TRACE, "Refund Request: " + startRefund);

            return startRefund;
        }

        public async Task<StartTransaction> CreateVoidRequest(VoidRequest lsRequest)
        {
            CheckSettings();
            ValidateAmount(lsRequest.AmountBreakdown);

            StartTransaction startVoid = CreateBasicTransactionRequest(lsRequest);
            // Void is the only builder here that overrides ApiVersion, setting it to "2.0".
            startVoid.ApiVersion = "2.0";
            startVoid.TransType = 2;
            startVoid.OrigMerchantOrderNo = lsRequest.OriginalIds.TransactionId;
            startVoid = (StartTransaction)(await _encryptionService.PreRequestScriptAsync(startVoid));

            _pluginLogger.Log(LoggingLevel.TRACE, "Void Request: " + startVoid);

            return startVoid;
        }

        /// <summary>
        /// Unlike the transaction builders this one skips CheckSettings, so empty settings go into
        /// the query unchecked.
        /// </summary>
        public async Task<QueryOrder> CreateQueryOrderRequest(string transactionNumber, string merchantOrderNumber, TransactionType transType)
        {
            QueryOrder request = await CreateBasicQueryRequest(transactionNumber, merchantOrderNumber);

            // Refund and Void share order.refund.query; any other TransactionType is not matched
            // by the switch and leaves Method unset by it.
            switch (transType)
            {
                case TransactionType.Purchase:
                    request.Method = "order.query";
                    break;
                case TransactionType.Refund:
                    request.Method = "order.refund.query";
                    break;
                case TransactionType.Void:
                    request.Method = "order.refund.query";
                    break;
            }
            request = (QueryOrder)(await _encryptionService.PreRequestScriptAsync(request));

            return request;
        }

        public Report CreateReportRequest()
        {
            CheckSettings();

            // The report wraps the shared header from CreateBasicRequest and adds merchant,
            // terminal, a fixed method and a fixed ZAR currency.
            Report request = new Report(CreateBasicRequest());

            request.MerchantNo = _settingsService.GetValueString(SettingType.MerchantID);
            request.Method = "reconcile.trans.summarize";
            request.PriceCurrency = "ZAR";
            request.TerminalSn = _settingsService.GetValueString(SettingType.TerminalID);
            // The method is synchronous, so it blocks on the encryption task's Result.
            request = (Report)_encryptionService.PreRequestScriptAsync(request).Result;

            return request;
        }
        
        private async Task<QueryOrder> CreateBasicQueryRequest(string transactionNumber, string merchantOrderNumber)
        {
            return new QueryOrder(CreateBasicRequest())
            {
                MerchantNo = _settingsService.GetValueString(SettingType.MerchantID),
                MerchantOrderNo = merchantOrderNumber,
                TransNo = transactionNumber
            };
        }

        /// <summary>
        /// Shared header for every request: AppId from settings plus a fixed charset, format, RSA2
        /// sign type and version "1".
        /// </summary>
        private PrisaRexBaseRequest CreateBasicRequest()
        {
            return new PrisaRexBaseRequest()
            {
                AppId = _settingsService.GetValueString(SettingType.ApplicationID),
                Charset = "UTF-8",
                Format = "JSON",
                SignType = "RSA2",
                Version = "1"
            };
        }

        /// <summary>
        /// MerchantOrderNo is the caller's TransactionId, and refunds and voids reference an
        /// earlier one through OrigMerchantOrderNo; Expires comes from the TimeoutValue setting and
        /// StoreNo from DepartmentId.
        /// </summary>
        private StartTransaction CreateBasicTransactionRequest(BaseRequest transactionRequest)
        {
            return new StartTransaction(CreateBasicRequest())
            {
                Description = "Transaction",
                Expires = _settingsService.GetValueInt(SettingType.TimeoutValue),
                MerchantOrderNo = transactionRequest.TransactionId,
                MessageReceivingApplication = "WISECASHIER",
                Method = "wisehub.cloud.pay.order",
                OrderAmount = transactionRequest.AmountBreakdown.TotalAmount,
                PriceCurrency = transactionRequest.AmountBreakdown.CurrencyCode.ToString(),
                MerchantNo = _settingsService.GetValueString(SettingType.MerchantID),
                StoreNo = _settingsService.GetValueString(SettingType.DepartmentId),
                TerminalSn = _settingsService.GetValueString(SettingType.TerminalID)
            };
        }

        /// <summary>
        /// Runs the AmountService checks for negative values and for the uint range on total, tip
        /// and cashback, in that order, before any request object is built.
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
        /// Checks, in a fixed order, the four identifiers that every transaction request needs; the
        /// first null or empty one is logged and thrown as MissingInformation, so only one missing
        /// setting is reported per call, and DepartmentId is reported as Store Number because it
        /// fills StoreNo.
        /// </summary>
        private void CheckSettings()
        {
            string appId = _settingsService.GetValueString(SettingType.ApplicationID);
            string merchantId = _settingsService.GetValueString(SettingType.MerchantID);
            string storeNumber = _settingsService.GetValueString(SettingType.DepartmentId);
            string terminalId = _settingsService.GetValueString(SettingType.TerminalID);

            if (string.IsNullOrEmpty(appId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Application ID is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Application ID is empty, please check your settings");
            }
            if (string.IsNullOrEmpty(merchantId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Merchant ID is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Merchant ID is empty, please check your settings");
            }
            if (string.IsNullOrEmpty(storeNumber))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Store Number is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Store Number is empty, please check your settings");
            }
            if (string.IsNullOrEmpty(terminalId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Terminal ID is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Terminal ID is empty, please check your settings");
            }
        }
    }
}
