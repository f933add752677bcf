/*
 * Carries out card payments and reports on the terminal for one EAManagement. Each purchase,
 * refund, void or last-transaction call builds a fresh RequestHandler to encode the request and
 * sends the bytes through the owner's DAL with SendAndReceivePollAsync. A fresh ResponseHandler
 * then decodes the reply, and TransactionResponseValidationService checks it before it is
 * returned. X- and Z-reports follow the same route but produce a NETS part and an OCBC part and
 * join them into one receipt. Of the listed feature flags, only receipt-in-response is true.
 * Errors surface as EngineException: ones already of that type pass through, and others are logged
 * and wrapped by GetHandledException.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace MelveDex.Plugin.NETSingapore
{
    /// <summary>
    /// EFT implementation
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport, IMidDay, IEndOfDay
    {
        /// <summary>
        /// Supplies the DAL and the settings service passed to every handler; the EFT holds no
        /// connection of its own.
        /// </summary>
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Named after the plugin's id, so each plugin instance keeps its own last bank type.
        /// </summary>
        private KeyValueStoreService _keyValueStore;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsCashbackFromPOS => false;
        
        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsCashbackOnTerminal => false;
        
        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsTipFromPOS => false;
        
        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsTipOnTerminal => false;
        
        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsSurchargeFromPOS => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsTaxFromPOS => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsManualEntryFromPOS => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsMOTOFromPOS => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsTokenInResponse => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsTokenEFT => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsReferencedRefund => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsStandaloneRefund => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsVoidAny => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsProductLevelBlocking => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsVoucher => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsReceiptInResponse => true;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsVoidHandledAsRefund => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsForceFlagPossible => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsInstallmentFromPOS => false;

        /// <inheritdoc cref="IPayFeatureFlag" />
        public bool IsInstallmentFromPED => false;

        /// <inheritdoc cref="IEFT.ProgressUpdate"/>
        public event EFTProgressUpdate ProgressUpdate;

        /// <summary>
        /// EFT Constructor
        /// </summary>
        /// <param name="eam">The EAManagement</param>
        /// <param name="pluginLogger">The PluginLogger</param>
        public EFT(EAManagement eam, PluginLogger pluginLogger)
        {
            _eam = eam;
            _pluginLogger = pluginLogger;
            // Each GetEFT call builds a new store object, but it always carries the same name for
            // the same owner.
            _keyValueStore = new KeyValueStoreService($"MelveDex.Plugin.NETSingapore-{eam.Id}-");
        }

        /// <inheritdoc cref="IEFT.PurchaseAsync" />
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"PurchaseRequest: {purchaseRequest}");

            try
            {
                // A new handler per call, given the shared key-value store and the owner's current
                // settings service.
                var requestHandler = new RequestHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var byteRequest = requestHandler.CreatePurchaseRequest(purchaseRequest);
                
                // Only PurchaseAsync logs hex dumps of the request and response at TRACE; the
                // other operations skip them.
                _pluginLogger.Log(LoggingLevel.TRACE, "Request (HEX): " + FormattingHelper.ByteArrayToHexString(byteRequest, true));
                
                // Awaits the terminal's reply through the DAL chosen when the owner was built. Any
                // failure that is not already an EngineException lands in the general catch and is
                // wrapped.
                var byteResponse = await _eam.DAL.SendAndReceivePollAsync(byteRequest);
                
                _pluginLogger.Log(LoggingLevel.TRACE, "Response (HEX): " + FormattingHelper.ByteArrayToHexString(byteResponse, true));

                var responseHandler = new ResponseHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                // The request is passed so the handler can take the bank from its AdditionalData
                // and decode with the NETS or OCBC decoder.
                var transactionResponse = responseHandler.GetTransactionResponse(byteResponse, purchaseRequest);
                
                // Validates against the expected type, Purchase, and this object's feature flags.
                // If it throws an EngineException, the catch below passes it on unchanged.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (MelveDex.Domain.EngineException)
            {
                // EFTException is an EngineException, so errors from the handlers or from
                // validation keep their own error code. Only other exception types are wrapped.
                throw;
            }
            catch (Exception e)
            {
                // GetHandledException only builds the exception and this throw raises it. The
                // caller gets an EFTException with code Unknown, the message given here and the
                // original error inside.
                throw GetHandledException(e, "Purchase", "Could not complete the purchase");
            }
        }

        /// <inheritdoc cref="IEFT.RefundAsync" />
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"RefundRequest: {refundRequest}");
            
            try
            {
                var requestHandler = new RequestHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var byteRequest = requestHandler.CreateRefundRequest(refundRequest);
                
                var byteResponse = await _eam.DAL.SendAndReceivePollAsync(byteRequest);
                
                var responseHandler = new ResponseHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var transactionResponse = responseHandler.GetTransactionResponse(byteResponse, refundRequest);
                
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw GetHandledException(e, "Refund", "Could not complete the refund");
            }
        }

        /// <inheritdoc cref="IEFT.VoidAsync" />
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"VoidRequest: {voidRequest}");
            
            try
            {
                var requestHandler = new RequestHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var byteRequest = requestHandler.CreateVoidRequest(voidRequest);
                
                var byteResponse = await _eam.DAL.SendAndReceivePollAsync(byteRequest);
                
                var responseHandler = new ResponseHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var transactionResponse = responseHandler.GetTransactionResponse(byteResponse, voidRequest);
                
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw GetHandledException(e, "Void", "Could not void the transaction");
            }
        }

        /// <inheritdoc cref="IEFT.GetLastTransactionAsync" />
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");

            try
            {
                var requestHandler = new RequestHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var byteRequest = requestHandler.CreateGetLastTransactionRequest();
                
                var byteResponse = await _eam.DAL.SendAndReceivePollAsync(byteRequest);
                
                var responseHandler = new ResponseHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                // Passing null makes ResponseHandler take the bank from the stored
                // LastTransactionBankType (NETS if none is stored) and decode the reply as a
                // last-transaction response.
                var transactionResponse = responseHandler.GetTransactionResponse(byteResponse, null);
                
                // The type of the original transaction is not known here, so validation runs with
                // TransactionType.Unknown.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Unknown, this, _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw GetHandledException(e, "GetLastTransaction", "Could not get last transaction");
            }
        }

        /// <inheritdoc cref="IEFT.GetLastRawTransactionDataAsync" />
        public Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");

            try
            {
                // Produces its result without contacting the terminal or the DAL.
                return Task.Run(() => "");
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw GetHandledException(e, "GetLastRawTransactionData", "Could not get last raw transaction data");
            }
        }
        
        /// <summary>
        /// Requests an X-report
        /// </summary>
        /// <returns>The X-report</returns>
        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetXReportAsync()");

            try
            {
                var requestHandler = new RequestHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                // An X-report sends only the NETS pre-settlement to the terminal; no OCBC request
                // goes out.
                var byteRequest = requestHandler.CreateNETSPreSettlementRequest();
                
                var byteResponse = await _eam.DAL.SendAndReceivePollAsync(byteRequest);
                
                var responseHandler = new ResponseHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var netsXReport = responseHandler.GetReportResponse(byteResponse, ReceiptType.XReport, Constants.BankType.NETS);
                // The OCBC part is built from null bytes, since no OCBC reply was fetched for the
                // X-report.
                var ocbcXReport = responseHandler.GetReportResponse(null, ReceiptType.XReport, Constants.BankType.OCBC);

                // The caller gets one ReportResponse whose receipt holds both banks' lines.
                var combinedXReport = responseHandler.CombineReports(netsXReport, ocbcXReport);
                
                // Logged after combining, so the log shows the same text the caller receives.
                _pluginLogger.Log(LoggingLevel.DEBUG, $"X Report:\n{combinedXReport.Receipt.GetReceiptText()}");

                return combinedXReport;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw GetHandledException(e, "XReport", "Could not complete X-report");
            }
        }

        /// <summary>
        /// Requests a Z-report
        /// </summary>
        /// <returns>The Z-report</returns>
        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetZReportAsync()");

            try
            {
                var requestHandler = new RequestHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                // The two settlements run one after the other on the same connection: NETS first,
                // then OCBC. The OCBC request goes out only after the NETS reply has been decoded.
                var byteRequest = requestHandler.CreateNETSSettlementRequest();
                
                var byteResponse = await _eam.DAL.SendAndReceivePollAsync(byteRequest);
                
                var responseHandler = new ResponseHandler(_pluginLogger, _keyValueStore, _eam.GetSettingsService());
                var netsZReport = responseHandler.GetReportResponse(byteResponse, ReceiptType.ZReport, Constants.BankType.NETS);
                
                // If the NETS settlement or its decoding throws, this OCBC settlement is never
                // sent and no combined report is returned.
                var byteOcbcRequest = requestHandler.CreateOCBCSettlementRequest();
                
                var byteOcbcResponse = await _eam.DAL.SendAndReceivePollAsync(byteOcbcRequest);
                
                var ocbcZReport = responseHandler.GetReportResponse(byteOcbcResponse, ReceiptType.ZReport, Constants.BankType.OCBC);

                var combinedZReport = responseHandler.CombineReports(netsZReport, ocbcZReport);
                
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Z Report:\n{combinedZReport.Receipt.GetReceiptText()}");

                return combinedZReport;
            }
            catch (MelveDex.Domain.EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw GetHandledException(e, "ZReport", "Could not complete Z-report");
            }
        }
        
        /// <inheritdoc cref="IMidDay.XReportAsync(ReportRequest)" />
        public Task<ReportResponse> XReportAsync(ReportRequest reportRequest)
        {
            //This plugin does not support XReport(ReportRequest) officially.
            return XReportAsync();
        }

        /// <inheritdoc cref="IEndOfDay.ZReportAsync(ReportRequest)" />
        public Task<ReportResponse> ZReportAsync(ReportRequest reportRequest)
        {
            //This plugin does not support ZReport(ReportRequest) officially.
            return ZReportAsync();
        }
        
        /// <summary>
        /// Turns any caught exception into an EngineException for the caller to throw. An
        /// AggregateException, such as a faulted task's Wait or Result produces, is cut down to its
        /// first inner exception, and the other inner exceptions are dropped. If that inner
        /// exception is an EngineException, it is returned without logging; otherwise it is logged
        /// and wrapped. For example, an AggregateException holding an IOException, coming from
        /// PurchaseAsync, becomes an EFTException Unknown with the message "Could not complete the
        /// purchase".
        /// </summary>
        private EngineException GetHandledException(Exception e, string functionName, string exceptionMessage)
        {
            if (e is AggregateException aggregateException)
            {
                e = aggregateException.InnerExceptions.First();
                if (e is EngineException engineException)
                {
                    return engineException;
                }
            }
                
            // Names the operation, as in "Error in Refund: ...". EngineExceptions unwrapped above
            // skip this log.
            _pluginLogger.Log(LoggingLevel.ERROR, $"Error in {functionName}: {e}");
            
            return new EFTException(EFTException.EFTErrorCode.Unknown, exceptionMessage, e);
        }
    }
}
