/*
 * Carries out card payments against a remote REST service: purchase, refund, void as refund,
 * lookups of the last or a given transaction, and cancel. Most operations follow the same path.
 * They validate the request, confirm the store and terminal through AuthenticationService, and
 * send the HTTP calls through DAL. Each response goes through
 * ResponseHandler.UpdateConnectionStatus. The JSON is deserialized, mapped to a
 * TransactionResponse and checked by TransactionResponseValidationService. PurchaseAsync stores
 * RequestId and CancelRequest, which CancelAsync later reads, so a cancel only sends a request
 * after a purchase has started on the same instance. Outside CancelAsync, EngineException passes
 * through and other exceptions are wrapped in an EFTException.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using RestSharp;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// The feature flags below are constants. Only IsReferencedRefund and IsVoidHandledAsRefund are
    /// true, which fits VoidAsync forwarding to RefundAsync with the original ids.
    /// </summary>
    public class EFT : IEFT, IPayFeatureFlag, IPED, IGetTransaction, ICancel
    {
        /// <summary>
        /// Payment request id of the last started purchase. It is assigned only in PurchaseAsync
        /// and stays null before that, which makes CancelAsync a no-op.
        /// </summary>
        public string RequestId;
        /// <summary>
        /// The purchase request that ProcessResponse receives when a cancel is processed.
        /// </summary>
        public PurchaseRequest CancelRequest;
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        private readonly ISettingsService _settingsService;

        #region FeatureFlags
        public bool IsCashbackFromPOS
        {
        get { return false; }
        }

        public bool IsCashbackOnTerminal 
        {
            get { return false; }
        }

        public bool IsTipFromPOS
        {
            get { return false; }
        }

        public bool IsTipOnTerminal
        {
            get { return false; }
        }

        public bool IsSurchargeFromPOS
        {
            get { return false; }
        }

        public bool IsTaxFromPOS
        {
            get { return false; }
        }

        public bool IsManualEntryFromPOS
        {
            get { return false; }
        }

        public bool IsMOTOFromPOS
        {
            get { return false; }
        }

        public bool IsTokenInResponse
        {
            get { return false; }
        }

        public bool IsTokenEFT
        {
            get { return false; }
        }

        /// <summary>
        /// True because refunds carry the OriginalIds of the transaction being refunded.
        /// </summary>
        public bool IsReferencedRefund
        {
            get { return true; }
        }

        public bool IsStandaloneRefund
        {
            get { return false; }
        }

        public bool IsVoidAny
        {
            get { return false; }
        }

        public bool IsProductLevelBlocking
        {
            get { return false; }
        }

        public bool IsVoucher
        {
            get { return false; }
        }

        public bool IsReceiptInResponse
        {
            get { return false; }
        }

        /// <summary>
        /// True because VoidAsync turns each void into a RefundRequest.
        /// </summary>
        public bool IsVoidHandledAsRefund
        {
            get { return true; }
        }

        public bool IsForceFlagPossible
        {
            get { return false; }
        }
        #endregion

        /// <summary>
        /// Installment support lies outside the region but is also reported as absent.
        /// </summary>
        public bool IsInstallmentFromPOS
        {
            get { return false; }
        }

        public bool IsInstallmentFromPED
        {
            get { return false; }
        }

        public EFT(EAManagement eam, PluginLogger pluginLogger)
        {
            _eam = eam;
            _pluginLogger = pluginLogger;
            _settingsService = eam.GetSettingsService();
        }

        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PurchaseAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "PurchaseRequest: " + purchaseRequest);
            try
            {
                PublishProgressUpdate("Processing purchase request");
                // Validation runs before any network call. The instance is passed in, so its
                // feature flags guide the checks.
                RequestValidationService.ValidatePurchaseRequest(purchaseRequest, this, _pluginLogger.GetLogHandle());

                var requestHandler = new RequestHandler(_eam);
                var responseHandler = new ResponseHandler(_eam);
                var transactionRequestUrl = new RequestUrl(_settingsService);
                var authService = new AuthenticationService(_eam, _pluginLogger);
                var dal = new DAL(_eam);


                // Check connectivity    
                if (!await _eam.IsPairedAsync())
                {
                    // An unpaired device gets a declined error response instead of an exception,
                    // and no HTTP call is made.
                    return new TransactionResponse(purchaseRequest)
                    {
                        ResultCode = ResultCode.Error,
                        AuthorizationStatus = AuthorizationStatus.Declined,
                        EftMessage = "Device Not Paired"
                    };
                }

                // Throws instead of returning false when the store or terminal is not found, so
                // the purchase stops here. The catch blocks below then pass the exception through
                // or wrap it, depending on its type.
                await authService.CheckTerminalAsync();

                // The same body is sent with the start POST and with the outcome GET.
                var body = requestHandler.CreatePurchaseRequest(purchaseRequest);
                var (startRequest, startClient) =
                    requestHandler.CreateRequest(transactionRequestUrl.StartTransaction, Method.POST, body);
                // The start call creates the payment request whose paymentRequestId identifies it
                // from here on.
                var response = await dal.ExecuteAsync(startRequest, startClient);
                responseHandler.UpdateConnectionStatus(response);
                //	Assign request id  
                var startTransactionResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseDetails>(response.Content)!;
                // Assigned before the outcome call, so a CancelAsync issued while the outcome is
                // pending can target this request.
                RequestId = startTransactionResponse.paymentRequestId;
                CancelRequest = purchaseRequest;

                // The outcome URL is the start URL plus the id, for example StartTransaction +
                // "/abc123".
                var finishUrl = transactionRequestUrl.StartTransaction + "/" + startTransactionResponse.paymentRequestId;

                var (finishRequest, finishClient) = requestHandler.CreateRequest(finishUrl,
                    Method.GET, body);
                // The outcome uses ExecuteTransactionAsync instead of the ExecuteAsync used for
                // the start call.
                var finishResponse = await dal.ExecuteTransactionAsync(finishRequest, finishClient);
                 // Only the outcome call's connection status is passed on to ProcessResponse as
                 // the online flag.
                 bool online = responseHandler.UpdateConnectionStatus(finishResponse);
                var finishTransactionResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseDetails>(finishResponse.Content)!;
                
                PublishProgressUpdate("Processing purchase response");
                // The outcome is mapped together with the original request, which supplies the
                // request fields of the response.
                var transactionResponse = responseHandler.ProcessResponse(finishTransactionResponse, purchaseRequest, online);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this,
                    _pluginLogger.GetLogHandle());
                return transactionResponse;

            }
            catch (EngineException) 
            {
                // Engine exceptions keep their type. Any other exception is logged and wrapped as
                // an Unknown EFTException, with the original kept as inner exception.
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", ex);
            }
        }

        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "RefundAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "RefundRequest: " + refundRequest);
            try
            {
                PublishProgressUpdate("Processing refund request");
                RequestValidationService.ValidateRefundRequest(refundRequest, this, _pluginLogger.GetLogHandle());

                RequestHandler requestHandler = new RequestHandler(_eam);
                ResponseHandler responseHandler = new ResponseHandler(_eam);
                RequestUrl transactionRequestUrl = new RequestUrl(_settingsService);
                AuthenticationService authService = new AuthenticationService(_eam, _pluginLogger);
                DAL dal = new DAL(_eam);

                //Check Connectivity
                if (!await _eam.IsPairedAsync())
                {
                    // Same unpaired result as a purchase: declined, with no request sent.
                    var transactionResponse = new TransactionResponse(refundRequest)
                    {
                        ResultCode = ResultCode.Error,
                        AuthorizationStatus = AuthorizationStatus.Declined,
                        EftMessage = "Device Not Paired"
                    };
                    return transactionResponse;
                }
                authService.CheckIfTokenIsEmpty();
                await authService.CheckTerminalAsync();

                // A refund is a single POST with no separate outcome call, unlike a purchase.
                var body = requestHandler.StartRefundTransaction(refundRequest);
                var (request, client) = requestHandler.CreateRequest(transactionRequestUrl.RefundTransaction, Method.POST, body);
                var response = await dal.ExecuteAsync(request, client);
                // The connection status of this one response is passed on as the online flag.
                var online = responseHandler.UpdateConnectionStatus(response);
                var stringContent = Newtonsoft.Json.JsonConvert.DeserializeObject<RefundDetails>(response.Content)!;

                // Refunds use their own mapping, ProcessRefundResponse, instead of
                // ProcessResponse.
                var refundResponse = responseHandler.ProcessRefundResponse(stringContent, refundRequest, online);
                TransactionResponseValidationService.ValidateTransactionResponse(refundResponse, TransactionType.Refund, this,
                    _pluginLogger.GetLogHandle());
                return refundResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", ex);
            }
        }

        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            // Treated as a refund by default
            _pluginLogger.Log(LoggingLevel.INFO, "VoidAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "VoidRequest: " + voidRequest);
            try
            {
                // Only these five fields are copied; every other RefundRequest field keeps its
                // default.
                RefundRequest refundRequest = new RefundRequest
                {
                    TransactionId = voidRequest.TransactionId,
                    AmountBreakdown = voidRequest.AmountBreakdown,
                    OriginalIds = voidRequest.OriginalIds,
                    AdditionalData = voidRequest.AdditionalData,
                    TenderType = voidRequest.TenderType
                };
                // The refund path supplies the pairing check, the progress messages and validation
                // as a Refund, so voids are reported as refunds.
                return await RefundAsync(refundRequest);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", ex);
            }
        }

        /// <summary>
        /// Unlike purchase and refund, there is no pairing check before the requests are sent.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            try
            {
                PublishProgressUpdate("Getting last transaction");
                RequestHandler requestHandler = new RequestHandler(_eam);
                ResponseHandler responseHandler = new ResponseHandler(_eam);
                RequestUrl transactionRequestUrl = new RequestUrl(_settingsService);
                AuthenticationService authService = new AuthenticationService(_eam, _pluginLogger);
                DAL dal = new DAL(_eam);
                authService.CheckIfTokenIsEmpty();
                await authService.CheckTerminalAsync();

                // Fetches a list from the StartTransaction endpoint. ProcessResponsesList then
                // builds one TransactionResponse from that list.
                var (request, client) = requestHandler.RetrieveListRequest(transactionRequestUrl.StartTransaction);
                var response = await dal.ExecuteAsync(request, client);
                bool online = responseHandler.UpdateConnectionStatus(response);
                var body = Newtonsoft.Json.JsonConvert.DeserializeObject<RetrieveListResponse>(response.Content)!;

                var transactionResponse = responseHandler.ProcessResponsesList(body, online);
                // Validated as TransactionType.Unknown because the kind of the last transaction is
                // not known in advance.
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Unknown,
                    this, _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", ex);
            }
        }

        /// <summary>
        /// Uses the same request as GetLastTransactionAsync.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastRawTransactionDataAsync()");
            try
            {
                PublishProgressUpdate("Getting last transaction");
                RequestHandler requestHandler = new RequestHandler(_eam);
                ResponseHandler responseHandler = new ResponseHandler(_eam);
                RequestUrl transactionRequestUrl = new RequestUrl(_settingsService);
                AuthenticationService authService = new AuthenticationService(_eam, _pluginLogger);
                DAL dal = new DAL(_eam);
                authService.CheckIfTokenIsEmpty();
                await authService.CheckTerminalAsync();

                var (request, client) = requestHandler.RetrieveListRequest(transactionRequestUrl.StartTransaction);
                var response = await dal.ExecuteAsync(request, client);
                responseHandler.UpdateConnectionStatus(response);
                var body = Newtonsoft.Json.JsonConvert.DeserializeObject<RetrieveListResponse>(response.Content)!;

                // Returns the typed object serialized again, not response.Content.
                return Newtonsoft.Json.JsonConvert.SerializeObject(body);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", ex);
            }
        }

        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            try
            {
                PublishProgressUpdate("Getting transaction");
                RequestHandler requestHandler = new RequestHandler(_eam);
                ResponseHandler responseHandler = new ResponseHandler(_eam);
                RequestUrl transactionRequestUrl = new RequestUrl(_settingsService);
                AuthenticationService authService = new AuthenticationService(_eam, _pluginLogger);
                DAL dal = new DAL(_eam);

                authService.CheckIfTokenIsEmpty();
                await authService.CheckTerminalAsync();

                // A GET carries an empty body.
                var body = "";
                // Same URL shape as the purchase outcome: StartTransaction + "/" + TransactionId,
                // for example ".../T42".
                var (request, client) = requestHandler.CreateRequest(transactionRequestUrl.StartTransaction + "/" + originalIds.TransactionId, Method.GET, body);
                var response = await dal.ExecuteAsync(request, client);
                bool online = responseHandler.UpdateConnectionStatus(response);

                PublishProgressUpdate("Processing response");
                var rennerixResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseDetails>(response.Content);
                // Passes a null request because no original request is available here. The result
                // is validated as a Purchase.
                var transactionResponse = responseHandler.ProcessResponse(rennerixResponse, null, online);
                TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, TransactionType.Purchase, this,
                    _pluginLogger.GetLogHandle());
                return transactionResponse;
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransaction: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", ex);
            }
        }

        public async Task<string> GetRawTransactionAsync(TransactionIdentification originalIds)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetLastTransactionAsync()");
            try
            {
                PublishProgressUpdate("Getting transaction");
                RequestHandler requestHandler = new RequestHandler(_eam);
                ResponseHandler responseHandler = new ResponseHandler(_eam);
                RequestUrl transactionRequestUrl = new RequestUrl(_settingsService);
                AuthenticationService authService = new AuthenticationService(_eam, _pluginLogger);
                DAL dal = new DAL(_eam);

                authService.CheckIfTokenIsEmpty();
                await authService.CheckTerminalAsync();

                var body = "";
                var (request, client) = requestHandler.CreateRequest(transactionRequestUrl.StartTransaction + "/" + originalIds.TransactionId, Method.GET, body);
                var response = await dal.ExecuteAsync(request, client);
                responseHandler.UpdateConnectionStatus(response);

                PublishProgressUpdate("Processing response");
                var rennerixResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseDetails>(response.Content);

                // Returns the typed object serialized again, not the raw content.
                return Newtonsoft.Json.JsonConvert.SerializeObject(rennerixResponse);
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransaction: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", ex);
            }
        }
        
        /// <summary>
        /// Does nothing unless a purchase has set RequestId. Unlike the other operations, every
        /// exception here, EngineException included, is logged and wrapped.
        /// </summary>
        public async Task CancelAsync()
        {
            try
            {
                PublishProgressUpdate("Canceling");
                RequestHandler requestHandler = new RequestHandler(_eam);
                ResponseHandler responseHandler = new ResponseHandler(_eam);
                RequestUrl transactionRequestUrl = new RequestUrl(_settingsService);
                DAL dal = new DAL(_eam);
                if (RequestId != null)
                {
                    var body = requestHandler.StartVoidRequest();
                    // The cancel URL is CancelTransaction + "/" + RequestId, sent as a PATCH.
                    var method = transactionRequestUrl.CancelTransaction + "/" + RequestId;
                    var (request, client) = requestHandler.CreateRequest(method, Method.PATCH, body);
                    var response = await dal.ExecuteAsync(request, client);
                    var online = responseHandler.UpdateConnectionStatus(response);
                    var cancelTransactionResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseDetails>(response.Content)!;

                    PublishProgressUpdate("Processing response");
                    // The mapped cancel result is only validated; it is not returned to the
                    // caller.
                    TransactionResponseValidationService.ValidateTransactionResponse(
                        responseHandler.ProcessResponse(cancelTransactionResponse, CancelRequest, online),
                        TransactionType.Unknown, this, _pluginLogger.GetLogHandle());
                }
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in cancel: " + ex);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not cancel the transaction", ex);
            }
        }

        /// <summary>
        /// Raised through PublishProgressUpdate with plain status text at each stage of an
        /// operation.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        private void PublishProgressUpdate(string message)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "PublishProgressUpdate(): Message="+message);
            // Without subscribers the message is only logged.
            ProgressUpdate?.Invoke(message);
        }
        
    }
}
