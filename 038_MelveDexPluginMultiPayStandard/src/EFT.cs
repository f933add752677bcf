/*
 * Serves as the payment front end the host drives. Each operation logs its name, validates the
 * request where one is given and builds a fresh RequestHandler and ResponseHandler. It hands them
 * to the shared EFTService and, for transactions, validates the returned response with this
 * instance passed along. The constructor wires Dal, a TCP client service and a recovery vault into
 * that EFTService, and routes the TCP client's progress messages to ProgressUpdate.
 * EngineException passes through untouched. Other failures are logged at FATAL and rethrown as
 * EFTException Unknown, with the original kept as the inner exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.MultiPay.Standard
{
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IMultiPayMapperService _multiPayMapperService;
        /// <summary>
        /// Each capability answer is a constant, and the validators below receive this instance.
        /// Changing a value here changes what every EFT reports for every operation.
        /// </summary>
        public bool IsCashbackFromPOS           => false;
        public bool IsCashbackOnTerminal        => false;
        public bool IsTipFromPOS                => false;
        public bool IsTipOnTerminal             => true;
        public bool IsSurchargeFromPOS          => false;
        public bool IsTaxFromPOS                => false;
        public bool IsManualEntryFromPOS        => false;
        public bool IsMOTOFromPOS               => false;
        public bool IsTokenInResponse           => true;
        public bool IsTokenEFT                  => false;
        public bool IsReferencedRefund          => false;
        public bool IsStandaloneRefund          => true;
        public bool IsVoidAny                   => false;
        public bool IsProductLevelBlocking      => false;
        public bool IsVoucher                   => false;
        public bool IsReceiptInResponse         => true;
        public bool IsVoidHandledAsRefund       => false;
        public bool IsForceFlagPossible         => false;
        public bool IsInstallmentFromPOS        => false;
        public bool IsInstallmentFromPED        => false;


        /// <summary>
        /// Raised by PublishProgressUpdate with the text the TCP client service reports.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

         internal EFT(ISettingsService settingsService, IPluginLogger pluginLogger, string pluginId)
         {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            IDal dal = new Dal(settingsService);
            // For plugin id "2" the store name is "MelveDex.Plugin.MultiPay.Standard - 2". It has
            // spaces around the dash, unlike the settings name EAManagement builds.
            IRecoveryVaultService recoveryVaultService =
                new RecoveryVaultService(new KeyValueStoreService("MelveDex.Plugin.MultiPay.Standard - " + pluginId));
            ITcpClientService tcpClientService = new TcpClientService(settingsService, pluginLogger);
            // Subscribed before the EFTService exists, so progress from any TCP traffic it starts
            // is forwarded.
            tcpClientService.ProgressUpdateEvent += PublishProgressUpdate;
            _eftService = new EFTService(dal, tcpClientService, recoveryVaultService);
            _multiPayMapperService = new MultiPayMapperService();
         }
        
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseAsync()");
            try
            {
                // Validation runs before any handler is built, so a rejected request fails without
                // reaching the terminal. Whatever it throws is handled by the catch blocks below.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());
                // Handlers are new on each call. RequestHandler reads IP, ports and timeout from
                // settings whenever it builds a request, so changed settings apply to the next
                // operation.
                IRequestHandler requestHandler  = new RequestHandler(_settingsService, _pluginLogger);  
                IResponseHandler responseHandler = new ResponseHandler(_multiPayMapperService, _pluginLogger);
                var transactionResponse = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);
                // The response is checked against TransactionType.Purchase; refund and void below
                // pass their own type.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                // The bare throw keeps the original stack trace, and engine exceptions are neither
                // wrapped nor logged here.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in purchase: " + e);
                // Any other exception, including one from a validator that is not an
                // EngineException, is logged with its full text and wrapped.
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }
        
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundAsync()");
            try
            {
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);
                IResponseHandler responseHandler =  new ResponseHandler(_multiPayMapperService, _pluginLogger);       
                var transactionResponse = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in refund: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }
          
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidAsync()");
            try
            {
                RequestValidationService.ValidateVoidRequest(voidRequest, this, _pluginLogger.GetLogHandle());
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger); 
                IResponseHandler responseHandler = new ResponseHandler(_multiPayMapperService, _pluginLogger);     
                var transactionResponse = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in void: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }

        /// <summary>
        /// Takes no request, so there is no request validation, but the assembled response is still
        /// validated.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastTransactionAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);   
                IResponseHandler responseHandler = new ResponseHandler(_multiPayMapperService, _pluginLogger);    
                // Makes two terminal calls in sequence: the last-transaction query first, then a
                // reprint.
                var response = await _eftService.GetTransactionResponseAsync(requestHandler, responseHandler);
                // The pause is DelayValue seconds: 3 gives three seconds and 0 continues at once.
                // A negative value makes Task.Delay throw ArgumentOutOfRangeException, which
                // surfaces as the EFTException below.
                await Task.Delay(TimeSpan.FromSeconds(_settingsService.GetValueInt(SettingType.DelayValue)));
                var receipts = await _eftService.RePrintResponseAsync(requestHandler, responseHandler);
                // Only the two receipt fields come from the reprint; every other field stays as
                // the first call returned it.
                response.MerchantReceipt = receipts.MerchantReceipt;
                response.CustomerReceipt = receipts.CustomerReceipt;
                // The transaction type used for validation comes from the terminal's response, not
                // from a request.
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this,_pluginLogger.GetLogHandle());
                return response;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastTransactionAsync: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }

        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetLastRawTransactionDataAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);  
                IResponseHandler responseHandler =  new ResponseHandler(_multiPayMapperService, _pluginLogger);  
                var response = await _eftService.GetTransactionResponseAsync(requestHandler, responseHandler);
                // Unlike GetLastTransactionAsync, the pause here is a fixed 5 seconds regardless
                // of DelayValue. It blocks the current thread instead of awaiting.
                Thread.Sleep(5000);
                var receipts = await _eftService.RePrintResponseAsync(requestHandler, responseHandler);
                response.MerchantReceipt = receipts.MerchantReceipt;
                response.CustomerReceipt = receipts.CustomerReceipt;
                TransactionResponseValidationService.ValidateTransactionResponse(response, response.TransactionType, this, _pluginLogger.GetLogHandle());
                // The raw text is the ToString of the merged response, so it includes the
                // reprinted receipts copied in above.
                return response.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in GetLastRawTransactionData: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }

        public async Task<ReportResponse> XReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetXReportAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);    
                IResponseHandler responseHandler =  new ResponseHandler(_multiPayMapperService, _pluginLogger);   
                // Reports skip request and response validation, and the EFTService result is
                // returned unchanged.
                return await _eftService.XReport(requestHandler, responseHandler); 
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in XReport: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete X-report", e);
            }
        }

        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetZReportAsync()");
            try
            {
                IRequestHandler requestHandler = new RequestHandler(_settingsService, _pluginLogger);      
                IResponseHandler responseHandler =  new ResponseHandler(_multiPayMapperService, _pluginLogger);    
                // Follows the same path as XReportAsync; only the EFTService method differs.
                return await _eftService.ZReport(requestHandler, responseHandler); 
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, "Error in ZReport: " + e);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", e);
            }
        }
        
        

        /// <summary>
        /// Runs on whatever thread the TCP client service raises its event on. The message is
        /// logged at WARNING before listeners get it, and with no listeners only the log entry
        /// happens.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.WARNING, "PublishProgressUpdate() Message: " + message);
            ProgressUpdate?.Invoke(message);
        }
    }
}
