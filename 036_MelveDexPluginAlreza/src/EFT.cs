using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Alreza.Sdk;
using System;
using MelveDex.Plugin.Alreza.Services.StoreService;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Alreza
{
    /// <summary>
    /// This class should contain all EFT operations such as login, purchase, voids etc.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IReport
    {
        private readonly EFTService _eftService;
        private readonly IPluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;
        private readonly IStoreService _storeService;

        /// <summary>
        /// Progress text shown to the user while the terminal works. The same text is used for
        /// every operation.
        /// </summary>
        private const string GenericProgressUpdateMessage = "قيد المعالجة";


        public event EFTProgressUpdate ProgressUpdate;

        // Payment-related Feature Flags
        // Flags that PoS app will use to prepare for possible transaction command options.

        /// <summary>
        /// Plugin accepts cashback from POS.
        /// Cashback amount is transferred as part of the request from POS to plugin.
        /// </summary>
        public bool IsCashbackFromPOS { get; } = false;
        /// <summary>
        /// Plugin collects cashback amount from customer from within the plugin.
        /// </summary>
        public bool IsCashbackOnTerminal { get; } = false;

        /// <summary>
        /// Plugin accepts tip from POS.
        /// Tip amount is transferred as part of the request from POS to plugin.
        /// </summary>
        public bool IsTipFromPOS { get; } = false;
        /// <summary>
        /// Plugin collects tip amount from the customer from within the plugin.
        /// </summary>
        public bool IsTipOnTerminal { get; } = false;
        /// <summary>
        /// Plugin accepts surcharge from the POS.
        /// </summary>
        public bool IsSurchargeFromPOS { get; } = false;

        /// <summary>
        /// Plugin accepts tax from the POS, and could do the calculation internally.
        /// </summary>
        public bool IsTaxFromPOS { get; } = false;

        /// <summary>
        /// Plugin has manual entry implemented when the card reader does not work and the card number needs to be entered from the POS.
        /// </summary>
        public bool IsManualEntryFromPOS { get; } = false;
        /// <summary>
        /// Plugin has MOTO entry implemented when the card reader does not work and the card number needs to be entered from the POS.
        /// </summary>
        public bool IsMOTOFromPOS { get; } = false;

        // Token-related Feature Flags

        /// <summary>
        /// Plugin supports tokenization, and returns it from the TransactionResponse.
        /// </summary>
        public bool IsTokenInResponse { get; } = false;
        /// <summary>
        /// Plugin supports tokenization, from which the Payment Engine can do all the rest of the operations.
        /// </summary>
        public bool IsTokenEFT { get; } = false;

        /// <summary>
        /// Requires a reference to the original transaction.
        /// </summary>
        public bool IsReferencedRefund { get; } = false;
          /// <summary>
        /// Does not require a reference to the original transaction.
        /// </summary>
        public bool IsStandaloneRefund { get; } = false;
        /// <summary>
        /// All Voids are approved.
        /// Ex: If a single card reader only has 1,000 SAR of floating limit from a prior refund of 1,000 and the customer is trying to void a 
        /// 2,000 SAR transaction, is the void going to be rejected since it would exceed the given floating limit? In the Standuard, "No"
        /// </summary>
        public bool IsVoidAny { get; } = false;


        /// <summary>
        /// The plugin prevents the POS from issuing extra transactions with products that are being purchased in a v
        /// transaction that is awaiting a void or a void-and-refund response
        /// </summary>
        public bool IsProductLevelBlocking { get; } = false;

        /// <summary>
        /// Plugin handles Voucher Receipts.
        /// </summary>
        public bool IsVoucher { get; } = false;

        // Display-related Feature Flags

        /// <summary>
        /// Plugin returns a receipt from the plugin.
        /// </summary>
        public bool IsReceiptInResponse { get; } = true;

        /// <summary>
        /// Plugin handles and returns void response as refund response (with negative amount) without including reference to the original purchase record.
        /// </summary>
        public bool IsVoidHandledAsRefund { get; } = true;

        /// <summary>
        /// Some payment engines implement a non-mandatory "force" flag in order to prevent the payment engine
        /// from checking stuff (PoS amount within network floor limit?, contactless velocity accomodated by the card?)
        /// and return an approved response to the app no matter what.
        /// </summary>
        public bool IsForceFlagPossible { get; } = false;

        // Downpayment-related Feature Flags

        /// <summary>
        /// Plugin accepts downpayment from POS.
        /// </summary>
        public bool IsInstallmentFromPOS { get; } = false;

        /// <summary>
        /// Plugin has the feature to divide transaction into installments without connecting with PoS.
        /// </summary>
        public bool IsInstallmentFromPED { get; } = false;
        /// <summary>
        /// This constructor is only called when the [GetEFT()] method is called by the Android app.
        /// A new EFT object will be created for every transaction.
        /// So it is impossible to use this object to store states across transactions.
        /// Besides, our application does not create these objectives, we can only get one from the method you implement and then call the methods.
        /// </summary>
        internal EFT(IDal dal, ISettingsService settingsService, IPluginLogger pluginLogger, string id)
        {
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
            _eftService = new EFTService(dal);

            var storeService = new KeyValueStoreService($"MelveDex.Plugin.Alreza-{id}");
            _storeService = new Services.StoreService.StoreService(storeService);
        }


        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseAsync()");
            
            try
            {
                // The type, id and currency are saved before the terminal is contacted. If the
                // call fails or the app dies, GetLastTransactionAsync can still rebuild the
                // response context.
                _storeService.SaveTransactionType(TransactionType.Purchase);
                _storeService.SaveTransactionId(purchaseRequest.TransactionId);
                _storeService.SaveCurrencyCode(purchaseRequest.AmountBreakdown.CurrencyCode);


                // The boolean result is ignored here; any failure has to surface as an exception.
                MadaSdkWrapper.CheckSetup(_pluginLogger);

                RequestValidationService.ValidatePurchaseRequest(
                    purchaseRequest,
                    this,
                    _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService,_pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService,_pluginLogger);

                PublishProgressUpdate(GenericProgressUpdateMessage);

                var transactionResponse = await _eftService.PurchaseAsync(purchaseRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(
                    transactionResponse, 
                    TransactionType.Purchase,
                    this,
                    _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Purchase exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }


        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundAsync()");

            try
            {
                _storeService.SaveTransactionType(TransactionType.Refund);
                _storeService.SaveTransactionId(refundRequest.TransactionId);
                _storeService.SaveCurrencyCode(refundRequest.AmountBreakdown.CurrencyCode);

                MadaSdkWrapper.CheckSetup(_pluginLogger);

                RequestValidationService.ValidateRefundRequest(
                    refundRequest,
                    this,
                    _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService,_pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService,_pluginLogger);

                PublishProgressUpdate(GenericProgressUpdateMessage);
                
                var transactionResponse = await _eftService.RefundAsync(refundRequest, requestHandler, responseHandler);

                TransactionResponseValidationService.ValidateTransactionResponse(
                    transactionResponse, 
                    TransactionType.Refund,
                    this,
                    _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Refund exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }


        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidAsync()");

            try
            {
                _storeService.SaveTransactionType(TransactionType.Void);
                _storeService.SaveTransactionId(voidRequest.TransactionId);
                _storeService.SaveCurrencyCode(voidRequest.AmountBreakdown.CurrencyCode);

                MadaSdkWrapper.CheckSetup(_pluginLogger);

                RequestValidationService.ValidateVoidRequest(
                    voidRequest,
                    this,
                    _pluginLogger.GetLogHandle());

                IRequestHandler requestHandler = new RequestHandler(_settingsService,_pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService,_pluginLogger);

                PublishProgressUpdate(GenericProgressUpdateMessage);
                
                var transactionResponse = await _eftService.VoidAsync(voidRequest, requestHandler, responseHandler);
                // The terminal handles voids as refunds, so the type is forced back to Void before
                // the response is validated against TransactionType.Void.
                transactionResponse.TransactionType = TransactionType.Void; // Always set void type for void requests

                TransactionResponseValidationService.ValidateTransactionResponse(
                    transactionResponse,
                    TransactionType.Void,
                    this,
                    _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Void exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }


        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTransactionAsync()");

            try
            {
                MadaSdkWrapper.CheckSetup(_pluginLogger);

                // These values come from the store written by the most recent purchase, refund or
                // void. They describe that request, not necessarily the transaction the terminal
                // resends.
                var transactionType = _storeService.GetTransactionType();
                var transactionId = _storeService.GetTransactionId();
                var currencyCode = _storeService.GetCurrencyCode();

                IRequestHandler requestHandler = new RequestHandler(_settingsService,_pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService,_pluginLogger);

                PublishProgressUpdate(GenericProgressUpdateMessage);

                var transactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler, transactionType, transactionId, currencyCode);

                // The response is validated against its own reported type, because the caller does
                // not know which kind of transaction was last.
                TransactionResponseValidationService.ValidateTransactionResponse(
                    transactionResponse,
                    transactionResponse.TransactionType,
                    this,
                    _pluginLogger.GetLogHandle());

                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Get last transaction exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }


        /// <summary>
        /// Runs the same recovery as GetLastTransactionAsync but returns the response's string form
        /// instead of the object.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastRawTransactionDataAsync()");

            try
            {
                MadaSdkWrapper.CheckSetup(_pluginLogger);

                var transactionType = _storeService.GetTransactionType();
                var transactionId = _storeService.GetTransactionId();
                var currencyCode = _storeService.GetCurrencyCode();

                IRequestHandler requestHandler = new RequestHandler(_settingsService,_pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService,_pluginLogger);

                PublishProgressUpdate(GenericProgressUpdateMessage);

                var transactionResponse = await _eftService.GetLastTransactionAsync(requestHandler, responseHandler, transactionType, transactionId, currencyCode);

                TransactionResponseValidationService.ValidateTransactionResponse(
                    transactionResponse,
                    transactionResponse.TransactionType,
                    this,
                    _pluginLogger.GetLogHandle());

                return transactionResponse.ToString();
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"Get last raw transaction exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown,
                    "Could not get last raw transaction data", ex);
            }
        }


        public Task<ReportResponse> XReportAsync()
        {
            // Throws synchronously rather than returning a faulted task, so callers see the
            // exception at the call itself.
            throw new NotSupportedException("X-report is not supported.");
        }


        public async Task<ReportResponse> ZReportAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetZReportAsync()");

            try
            {
                MadaSdkWrapper.CheckSetup(_pluginLogger);
                
                IRequestHandler requestHandler = new RequestHandler(_settingsService,_pluginLogger);
                IResponseHandler responseHandler = new ResponseHandler(_settingsService,_pluginLogger);

                PublishProgressUpdate(GenericProgressUpdateMessage);
                
                var reportResponse = await _eftService.GetZReport(requestHandler, responseHandler);
                
                return reportResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR,"ZReport Exception: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete Z-report", ex);
            }
        }


        /// <summary>
        /// Handlers run synchronously on the calling thread before the terminal request starts.
        /// </summary>
        private void PublishProgressUpdate(string message)
        {           
            _pluginLogger.Log(LoggingLevel.TRACE, $"PublishProgressUpdate(): Message={message}");
            ProgressUpdate?.Invoke(message);
        }
    }
}
