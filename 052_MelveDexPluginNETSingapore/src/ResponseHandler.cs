/*
 * Turns raw terminal replies into domain objects, choosing the NETS or OCBC decoder by bank. For
 * transactions the bank comes from the request's additional data. When no request is given, as for
 * a last-transaction query, it comes from the stored LastTransactionBankType, with NETS as
 * fallback, and the decoded merchant receipt is logged at INFO. Reports are decoded per bank into
 * Receipt objects, and CombineReports joins a NETS and an OCBC receipt into one ReportResponse.
 * The receipt width is read from the settings each time a response is converted.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System.Collections.Generic;

namespace MelveDex.Plugin.NETSingapore
{
    internal class ResponseHandler
    {
        private readonly PluginLogger _pluginLogger;
        private readonly IKeyValueStoreService _keyValueStore;
        private readonly ISettingsService _settingsService;
        private readonly bool _isSerialCommunication;
        private int _receiptWidth => _settingsService.GetValueInt(Domain.ExternalAccessoryManagement.SettingType.ReceiptLineWidth);

        internal ResponseHandler(PluginLogger pluginLogger, IKeyValueStoreService keyValueStore, ISettingsService settingsService)
        {
            _pluginLogger = pluginLogger;
            _keyValueStore = keyValueStore;
            _settingsService = settingsService;
            _isSerialCommunication = SettingsHelper.IsSerialCommunication(settingsService);
        }

        public TransactionResponse GetTransactionResponse(byte[] byteResponse, BaseRequest request)
        {
            // For example, a null request with nothing stored yields NETS, the default passed to
            // GetInt, while a stored OCBC value routes the reply to OCBCResponse.
            var bankType = request == null 
                ? (Constants.BankType)_keyValueStore.GetInt("LastTransactionBankType", (int)Constants.BankType.NETS)
                : Constants.GetBankType(request.AdditionalData);
            if (bankType == Constants.BankType.OCBC)
            {
                var ocbcResponse = new OCBCResponse(byteResponse, request);
                _pluginLogger.Log(LoggingLevel.TRACE, ocbcResponse.ToString());

                var ocbcTransactionResponse = ocbcResponse.ToTransactionResponse(_receiptWidth);
                _pluginLogger.Log(LoggingLevel.INFO, ocbcTransactionResponse.MerchantReceipt.GetReceiptText());
                return ocbcTransactionResponse;
            }
            else
            {
                // Tells NETSResponse that the reply answers a last-transaction query, which holds
                // exactly when no request was passed.
                var isLastTransactionResponse = request == null;
                var netsResponse = new NETS.NETSResponse(byteResponse, request, _isSerialCommunication, isLastTransactionResponse);
                _pluginLogger.Log(LoggingLevel.TRACE, netsResponse.ToString());
                
                var netsTransactionResponse = netsResponse.ToTransactionResponse(_receiptWidth);
                _pluginLogger.Log(LoggingLevel.INFO, netsTransactionResponse.MerchantReceipt.GetReceiptText());
                return netsTransactionResponse;
            }
        }

        public Receipt GetReportResponse(byte[] byteResponse, ReceiptType receiptType, Constants.BankType bank)
        {
            if (bank == Constants.BankType.OCBC)
            {
                var ocbcResponse = new OCBCResponse(byteResponse, receiptType);
                _pluginLogger.Log(LoggingLevel.TRACE, ocbcResponse.ToString());
            
                var ocbcTransactionResponse = ocbcResponse.ToReportResponse(_receiptWidth, receiptType);
                return ocbcTransactionResponse;
            }

            var netsResponse = new NETS.NETSResponse(byteResponse, _isSerialCommunication);
            _pluginLogger.Log(LoggingLevel.TRACE, netsResponse.ToString());
            
            return netsResponse.ToReportResponse(_receiptWidth, receiptType);
        }

        public ReportResponse CombineReports(Receipt netsReport, Receipt ocbcReport)
        {
            var rep = new ReportResponse();
            // The combined receipt takes its type from the NETS report; NETS lines come first and
            // the OCBC lines are appended after them.
            var combinedReport = new Receipt(netsReport.ReceiptType);
            combinedReport.Lines = netsReport.Lines;
            combinedReport.Lines.AddRange(ocbcReport.Lines);
            rep.Receipt = combinedReport;
            return rep;
        }
    }
}
