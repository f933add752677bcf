/*
 * Converts the engine's domain requests into the terminal library's request objects, filling each
 * from settings for terminal, merchant, secret key, currency and integrator name. Amounts and
 * original-transaction identifiers are checked before anything is built. Failed checks log an
 * error and throw an EAException. Each built request is serialized to JSON with the merchant
 * secure key masked before it is logged. Void and last-transaction requests take their reference
 * numbers from the original or stored transaction rather than only from the incoming request.
 */
using System;
using System.Text.RegularExpressions;
using MelveDex.Domain.EFT;
using Newtonsoft.Json;
using EcrComInterface;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Apex.COM;
using MelveDex.Core;
using MelveDex.Domain;

namespace MelveDex.Plugin.Apex
{
    internal class RequestHandler : IRequestHandler
    {
        /// <summary>
        /// Read at request-build time rather than in the constructor, so each Create call uses the
        /// current settings.
        /// </summary>
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;

        public RequestHandler(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Validates the amounts, then fills config and printer settings and sends only the total
        /// amount along with the POS transaction id as reference number.
        /// </summary>
        public SaleRequest CreatePurchaseRequest(PurchaseRequest request)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Purchase Request");
            // Runs first, so negative or too-large total, tip or cashback amounts throw before any
            // settings are read.
            ValidateAmount(request.AmountBreakdown);

            SaleRequest purchaseRequest = new SaleRequest();
            purchaseRequest.Config = new EcrConfig();
            purchaseRequest.Printer = new EcrPrinter();

            purchaseRequest.Config.Tid = _settingsService.GetValueString(SettingType.TerminalID);
            purchaseRequest.Config.Mid = _settingsService.GetValueString(SettingType.MerchantID);
            purchaseRequest.Config.MerchantSecureKey = _settingsService.GetValueString(SettingType.Secret);
            // Parses the domain currency's name back into the CurrencyCode enum and sends its
            // underlying integer as decimal text.
            purchaseRequest.Config.EcrCurrencyCode = ((int)Enum.Parse(typeof(CurrencyCode), request.AmountBreakdown.CurrencyCode.ToString())).ToString();
            purchaseRequest.Config.IntegratorName = _settingsService.GetValueString(SettingType.SoftwareManufacturer);
            purchaseRequest.Printer.PrinterWidth = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            purchaseRequest.Printer.EnablePrintPosReceipt = _settingsService.GetValueInt(SettingType.PrinterOnTerminal);
            // Receipt notes are always switched off, while POS receipt printing follows the
            // PrinterOnTerminal setting.
            purchaseRequest.Printer.EnablePrintReceiptNote = 0;
            purchaseRequest.Printer.ReferenceNumber = request.TransactionId;
            // Only the total goes to the terminal; tip and cashback are range-checked above but
            // not copied into the request.
            purchaseRequest.EcrAmount = request.AmountBreakdown.TotalAmount;

            // The first group captures the quoted key up to the opening quote of its value, the
            // value characters are dropped, and the second group keeps the closing quote. A value
            // of "abc" is therefore logged as "****".
            string serializedObject = Regex.Replace(JsonConvert.SerializeObject(purchaseRequest), "(\"MerchantSecureKey\"\\s*:\\s*\")[^\"]*(\"*)", "$1****$2");
            _pluginLogger.Log(LoggingLevel.INFO, "Purchase Request: " + serializedObject);
            return purchaseRequest;
        }

        /// <summary>
        /// Builds the refund exactly as CreatePurchaseRequest builds a sale, including the amount
        /// checks and the masked log.
        /// </summary>
        public EcrComInterface.RefundRequest CreateRefundRequest(MelveDex.Domain.EFT.RefundRequest request)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Refund Request");
            ValidateAmount(request.AmountBreakdown);

            EcrComInterface.RefundRequest refundRequest = new EcrComInterface.RefundRequest();
            refundRequest.Config = new EcrConfig();
            refundRequest.Printer = new EcrPrinter();

            refundRequest.Config.Tid = _settingsService.GetValueString(SettingType.TerminalID);
            refundRequest.Config.Mid = _settingsService.GetValueString(SettingType.MerchantID);
            refundRequest.Config.MerchantSecureKey = _settingsService.GetValueString(SettingType.Secret);
            refundRequest.Config.EcrCurrencyCode = ((int)Enum.Parse(typeof(CurrencyCode), request.AmountBreakdown.CurrencyCode.ToString())).ToString();
            refundRequest.Config.IntegratorName = _settingsService.GetValueString(SettingType.SoftwareManufacturer);
            refundRequest.Printer.PrinterWidth = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            refundRequest.Printer.EnablePrintPosReceipt = _settingsService.GetValueInt(SettingType.PrinterOnTerminal);
            refundRequest.Printer.EnablePrintReceiptNote = 0;
            refundRequest.Printer.ReferenceNumber = request.TransactionId;
            refundRequest.EcrAmount = request.AmountBreakdown.TotalAmount;

            string serializedObject = Regex.Replace(JsonConvert.SerializeObject(refundRequest), "(\"MerchantSecureKey\"\\s*:\\s*\")[^\"]*(\"*)", "$1****$2");
            _pluginLogger.Log(LoggingLevel.INFO, "Refund Request: " + serializedObject);
            return refundRequest;
        }

        /// <summary>
        /// Checks the original ids, fills the shared config, then takes the invoice number and
        /// reference number from the original transaction. No amount is set.
        /// </summary>
        public EcrComInterface.VoidRequest CreateVoidRequest(MelveDex.Domain.EFT.VoidRequest request)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Void Request");
          
            // Must run before GetOriginalData, because it rejects a missing OriginalIds, an empty
            // AdditionalId or an AdditionalId without an invoice id.
            validateOriginalIds(request.OriginalIds);

            EcrComInterface.VoidRequest voidRequest = new EcrComInterface.VoidRequest();
            voidRequest.Config = new EcrConfig();
            voidRequest.Printer = new EcrPrinter();

            voidRequest.Config.Tid = _settingsService.GetValueString(SettingType.TerminalID);
            voidRequest.Config.Mid = _settingsService.GetValueString(SettingType.MerchantID);
            voidRequest.Config.MerchantSecureKey = _settingsService.GetValueString(SettingType.Secret);
            // The amount breakdown is not validated for voids; only its currency is read here.
            voidRequest.Config.EcrCurrencyCode = ((int)Enum.Parse(typeof(CurrencyCode), request.AmountBreakdown.CurrencyCode.ToString())).ToString();
            voidRequest.Config.IntegratorName = _settingsService.GetValueString(SettingType.SoftwareManufacturer);
            voidRequest.Printer.PrinterWidth = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            voidRequest.Printer.EnablePrintPosReceipt = _settingsService.GetValueInt(SettingType.PrinterOnTerminal); ;
            voidRequest.Printer.EnablePrintReceiptNote = 0;
            voidRequest.Printer.ReferenceNumber = request.TransactionId;

            // Parses the same AdditionalId string that validateOriginalIds already checked, so
            // InvoiceId is known to be non-empty here.
            ApexAdditionalId originalData = GetOriginalData(request.OriginalIds.AdditionalId);
                voidRequest.Printer.InvoiceNumber = originalData.InvoiceId;
                // Replaces the value set above, so the printer reference is the original
                // transaction's id, not the void's own id.
                voidRequest.Printer.ReferenceNumber = request.OriginalIds.TransactionId;
            voidRequest.OrigInvoiceNumber = originalData.InvoiceId;
            // Of the original-transaction fields, only the invoice number carries data.
            voidRequest.OrigRrn = "";
            voidRequest.OrigAuthCode = "";

            string serializedObject = Regex.Replace(JsonConvert.SerializeObject(voidRequest), "(\"MerchantSecureKey\"\\s*:\\s*\")[^\"]*(\"*)", "$1****$2");
            _pluginLogger.Log(LoggingLevel.INFO, "Void Request: " + serializedObject);
            return voidRequest;
        }

        /// <summary>
        /// Builds an enquiry from the last transaction held by the store service rather than from
        /// any request argument.
        /// </summary>
        public EnquiryRequest CreateGetLastTransactionRequest(IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create EnquiryByRef Request");
            var prevTransaction = storeService.GetLastTransaction();

            EnquiryRequest enquiryByRefRequest = new EnquiryRequest();
            enquiryByRefRequest.Config = new EcrConfig();
            enquiryByRefRequest.Printer = new EcrPrinter();

            enquiryByRefRequest.Config.Tid = _settingsService.GetValueString(SettingType.TerminalID);
            enquiryByRefRequest.Config.Mid = _settingsService.GetValueString(SettingType.MerchantID);
            enquiryByRefRequest.Config.MerchantSecureKey = _settingsService.GetValueString(SettingType.Secret);
            // The currency comes from the stored transaction, converted to its enum integer text
            // as in the other builders.
            enquiryByRefRequest.Config.EcrCurrencyCode = ((int)Enum.Parse(typeof(CurrencyCode), prevTransaction.CurrencyCode.ToString())).ToString();
            enquiryByRefRequest.Config.IntegratorName = _settingsService.GetValueString(SettingType.SoftwareManufacturer);
            enquiryByRefRequest.Printer.PrinterWidth = _settingsService.GetValueInt(SettingType.ReceiptLineWidth);
            enquiryByRefRequest.Printer.EnablePrintPosReceipt = _settingsService.GetValueInt(SettingType.PrinterOnTerminal);
            enquiryByRefRequest.Printer.EnablePrintReceiptNote = 0;
            enquiryByRefRequest.Printer.ReferenceNumber = prevTransaction.RefTransactionId;

            // For a stored void, the enquiry refers to its sale transaction id instead of its
            // reference transaction id.
            if(prevTransaction.TransactionType == TransactionType.Void)
            {
                enquiryByRefRequest.Printer.ReferenceNumber = prevTransaction.SaleTransactionId;
            }

            string serializedObject = Regex.Replace(JsonConvert.SerializeObject(enquiryByRefRequest), "(\"MerchantSecureKey\"\\s*:\\s*\")[^\"]*(\"*)", "$1****$2");
            _pluginLogger.Log(LoggingLevel.INFO, "EnquiryByRef Request: " + serializedObject);
            return enquiryByRefRequest;
        }

        /// <summary>
        /// Settlement needs only the config block, with no printer section and no amount.
        /// </summary>
        public SettlementRequest CreateZReportRequest(IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Settlement Request");
            var zReportRequest = new SettlementRequest();
            zReportRequest.Config = new EcrConfig();
            
            zReportRequest.Config.Tid = _settingsService.GetValueString(SettingType.TerminalID);
            zReportRequest.Config.Mid = _settingsService.GetValueString(SettingType.MerchantID);
            zReportRequest.Config.MerchantSecureKey = _settingsService.GetValueString(SettingType.Secret);
            // The currency comes from a settings string. Text that Enum.Parse cannot read as a
            // CurrencyCode name or number throws ArgumentException, which EFT then wraps as an
            // EFTException.
            zReportRequest.Config.EcrCurrencyCode = ((int)Enum.Parse(typeof(CurrencyCode), _settingsService.GetValueString(SettingType.CurrencyCode))).ToString();
            zReportRequest.Config.IntegratorName = _settingsService.GetValueString(SettingType.SoftwareManufacturer);
            
            string serializedObject = Regex.Replace(JsonConvert.SerializeObject(zReportRequest), "(\"MerchantSecureKey\"\\s*:\\s*\")[^\"]*(\"*)", "$1****$2");
            _pluginLogger.Log(LoggingLevel.INFO, "Settlement Request: " + serializedObject);
            return zReportRequest;
        }
        
        /// <summary>
        /// Builds the audit request for the X report in the same way as the settlement request.
        /// </summary>
        public AuditReportRequest CreateXReportRequest(IStoreService storeService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Proceed to Create Summary Report Request");
            var xReportRequest = new AuditReportRequest();
            xReportRequest.Config = new EcrConfig();
            
            xReportRequest.Config.Tid = _settingsService.GetValueString(SettingType.TerminalID);
            xReportRequest.Config.Mid = _settingsService.GetValueString(SettingType.MerchantID);
            xReportRequest.Config.MerchantSecureKey = _settingsService.GetValueString(SettingType.Secret);
            xReportRequest.Config.EcrCurrencyCode = ((int)Enum.Parse(typeof(CurrencyCode), _settingsService.GetValueString(SettingType.CurrencyCode))).ToString();
            xReportRequest.Config.IntegratorName = _settingsService.GetValueString(SettingType.SoftwareManufacturer);
            
            string serializedObject = Regex.Replace(JsonConvert.SerializeObject(xReportRequest), "(\"MerchantSecureKey\"\\s*:\\s*\")[^\"]*(\"*)", "$1****$2");
            _pluginLogger.Log(LoggingLevel.INFO, "SummaryReport Request: " + serializedObject); 
            return xReportRequest;
        }

        /// <summary>
        /// Never returns normally, so callers rely on it to stop at the first failed check.
        /// </summary>
        private void LogErrorAndThrow(string message)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, message);
            throw new EAException(EAException.EAErrorCode.MissingInformation, message);
        }

        /// <summary>
        /// Checks total, tip and cashback in turn, each first for a negative value and then for
        /// exceeding the uint range. The first failing check throws.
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
        /// The checks run in order: null ids, then an empty AdditionalId, then an invoice id
        /// missing from the parsed AdditionalId.
        /// </summary>
        private void validateOriginalIds(TransactionIdentification originalIds)
        {
            if (originalIds == null)
            {
                // The throw inside LogErrorAndThrow is what prevents the null originalIds from
                // being dereferenced on the next check.
                LogErrorAndThrow("The OriginalIds from POS Request is missing");
            }

            if (string.IsNullOrEmpty(originalIds.AdditionalId))
            {
                LogErrorAndThrow("The additionalId is missing from OriginalIds");
            }


           
                // The invoice id is only known after parsing AdditionalId, so the string must be
                // non-empty before this line.
                ApexAdditionalId apexOriginalIds = new ApexAdditionalId(originalIds.AdditionalId);
                if (string.IsNullOrEmpty(apexOriginalIds.InvoiceId))
                {
                    LogErrorAndThrow("The InvoiceId used for void is missing from OriginalIds.AdditionalId");
                }

        }

        /// <summary>
        /// Returns a new parse of the string on each call, so CreateVoidRequest receives a separate
        /// instance from the one checked during validation.
        /// </summary>
        private static ApexAdditionalId GetOriginalData(string additionalId)
        {
            return new ApexAdditionalId(additionalId);
        }
    }
}
