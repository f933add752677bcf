/*
 * Adapts a Payworks PayClient terminal to the MelveDex EFT interfaces. Purchases and standalone
 * refunds start a terminal transaction, linked refunds and voids amend an existing one, and
 * lookups read the Pay web service over HTTP. Terminal operations first pass CheckConnectionAsync,
 * then run on a worker thread where the shared TransactionEvents object is prepared with StartTCS
 * and its GetResult supplies the response. transactionProcess holds the running process between
 * StartTransaction and GetResult so CancelAsync can abort it. Every public call except CancelAsync
 * refreshes the receipt line width first, and typed responses go through
 * TransactionResponseValidationService with this instance supplying the capability flags.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PayWorks.Standard.http;
using MelveDex.Plugin.PayWorks.Standard.http.JsonObjects;
using Newtonsoft.Json;
using Payworks.PayClient.Modules;
using Payworks.PayClient.Processes;
using Payworks.PayClient.Transactions;
using Payworks.PayClient.Transactions.Process;
using Transaction = MelveDex.Plugin.PayWorks.Standard.http.JsonObjects.Transaction;
using TransactionType = MelveDex.Domain.EFT.TransactionType;

namespace MelveDex.Plugin.PayWorks.Standard
{
    /// <summary>
    /// One instance serves all operations through a single TransactionEvents object and a single
    /// transactionProcess field, so overlapping terminal operations would share that state.
    /// </summary>
    class EFT : IEFT, IPayFeatureFlag, IPED, ICancel, IGetTransaction
    {
        private readonly EAManagement _eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Receives the PayClient status, action and completion callbacks passed to every terminal
        /// operation, and forwards progress text through ProgressUpdateEvent.
        /// </summary>
        private readonly TransactionEvents transactionEvents;
        /// <summary>
        /// Set by StartTransaction in PurchaseAsync and StandaloneRefund and cleared after
        /// GetResult; it stays null during a linked refund, so CancelAsync then has nothing to
        /// abort.
        /// </summary>
        private IInteractiveProcess transactionProcess;
        /// <summary>
        /// Capability flags, available to ValidateTransactionResponse because it receives this
        /// instance; the only ones set true are referenced and standalone refunds, void of any
        /// transaction, voids handled as refunds and receipts in responses.
        /// </summary>
        public bool IsCashbackFromPOS => false;
        public bool IsCashbackOnTerminal => false;
        public bool IsTipFromPOS => false;
        public bool IsTipOnTerminal => false;
        public bool IsSurchargeFromPOS => false;
        public bool IsTaxFromPOS => false;
        public bool IsManualEntryFromPOS => false;
        public bool IsMOTOFromPOS => false;
        public bool IsTokenInResponse => false;
        public bool IsTokenEFT => false;
        public bool IsReferencedRefund => true;
        public bool IsStandaloneRefund => true;
        public bool IsProductLevelBlocking => false;
        public bool IsVoidAny => true;
        public bool IsVoucher => false;
        public bool IsReceiptInResponse => true;
        /// <summary>
        /// Matches VoidAsync, which performs every void as a linked refund through
        /// AmendTransaction.
        /// </summary>
        public bool IsVoidHandledAsRefund => true;
        public bool IsForceFlagPossible => false;
        public bool IsInstallmentFromPOS => false;
        public bool IsInstallmentFromPED => false;
        
        /// <summary>
        /// Raised with terminal progress text from TransactionEvents and with "Failed to cancel"
        /// from CancelAsync.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdate;

        public EFT(EAManagement eam)
        {
            _eam = eam;
            _pluginLogger = eam.PluginLogger;
            transactionEvents = new TransactionEvents(_pluginLogger);
            // Subscribing once here routes the progress messages of every later transaction to
            // ProgressUpdate.
            transactionEvents.ProgressUpdateEvent += PublishProgressUpdate;
            // Sets an initial width; each operation reads the setting again, so a changed setting
            // applies without rebuilding this object.
            UpdateReceiptWidth();
        }

        /// <summary>
        /// Checks the connection, then on a worker thread validates the request, starts the
        /// terminal transaction with default process parameters and waits on GetResult, so the
        /// awaiting caller is not blocked while the terminal runs.
        /// </summary>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PurchaseAsync()");
            try
            {
                // The connection check runs outside Task.Run and before anything is built, so a
                // failed connection throws before any request reaches the terminal.
                await CheckConnectionAsync();
                UpdateReceiptWidth();

                return await Task.Run(() =>
                {
                    // Validation precedes StartTCS, so a rejected request never touches the shared
                    // event state.
                    RequestConstructor.VerifyRequestData(purchaseRequest, _pluginLogger);
                    transactionEvents.StartTCS();
                    _pluginLogger.Log(LoggingLevel.INFO, "Sending purchase request");
                    var pr = RequestConstructor.CreatePurchaseRequest(purchaseRequest);
                    // Built with no options, so the PayClient defaults apply.
                    var ask = new TransactionProcessParameters.Builder()
                        .Build();
                    transactionProcess = _eam.PosClient.GetTransactionModule().StartTransaction(_eam.CurrentDevice, pr, ask,
                        transactionEvents.TransactionStatusUpdated, transactionEvents.TransactionActionRequired,
                        transactionEvents.TransactionCompleted
                    );
                    // Waits on this worker thread until transactionEvents yields the response.
                    var response = transactionEvents.GetResult();
                    // An Error result code becomes an EFTException, so the transaction type and
                    // validation below only apply to non-error responses.
                    CheckIfError(response);
                    response.TransactionType = TransactionType.Purchase;
                    // Cleared once the result arrives so a later CancelAsync does not try to abort
                    // a finished transaction.
                    transactionProcess = null;
                    // Runs after transactionProcess is cleared, so a validation failure leaves no
                    // stored process behind.
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Purchase, this, _pluginLogger.GetLogHandle());
                    return response;
                });
            }
            catch (EngineException)
            {
                // EngineException types pass through unchanged; anything else is logged and
                // wrapped as EFTException Unknown with the original as inner exception.
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in purchase: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the purchase", e);
            }
        }
        
        /// <summary>
        /// Verifies the request before the connection check, unlike PurchaseAsync, so an invalid
        /// refund fails without contacting the terminal or the Pay server.
        /// </summary>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest)
        {
            TransactionResponse response;
            _pluginLogger.Log(LoggingLevel.TRACE, "RefundAsync()");
            try
            {
                RequestConstructor.VerifyRequestData(refundRequest, _pluginLogger);
                UpdateReceiptWidth();
                await CheckConnectionAsync();
                response = null;
                return await Task.Run(() =>
                {
                    // Example: a null OriginalIds makes the ?. chain yield null, IsNullOrEmpty is
                    // true and a standalone refund for the request's amounts runs; a non-empty id
                    // instead amends that transaction.
                    if (String.IsNullOrEmpty(refundRequest.OriginalIds?.EFTTransactionId))
                    {
                        response = StandaloneRefund(refundRequest);
                    }
                    else
                    {
                        response = LinkedRefund(refundRequest.OriginalIds?.EFTTransactionId);
                    }
                    
                    // The type is set before CheckIfError, so an error response still carries
                    // Refund in the log and exception path.
                    response.TransactionType = TransactionType.Refund;
                    CheckIfError(response);
                    TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Refund, this, _pluginLogger.GetLogHandle());
                    return response;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in refund: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not complete the refund", e);
            }
        }
        
        /// <summary>
        /// Every void is a linked refund; with no original EFT id, the most recent transaction
        /// reported by the web service is voided.
        /// </summary>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "VoidAsync()");
            try
            {
                UpdateReceiptWidth();
                await CheckConnectionAsync();
                return await Task.Run(async () =>
                {
                    if (String.IsNullOrEmpty(voidRequest.OriginalIds?.EFTTransactionId))
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Getting last transaction");
                        // Reuses the public lookup, which also converts and validates that last
                        // transaction before the void starts.
                        var lastTransaction = await GetLastTransactionAsync();
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Last transaction ID: " + lastTransaction.Ids.EFTTransactionId);
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Voiding last transaction");
                        var response = LinkedRefund(lastTransaction.Ids.EFTTransactionId);
                        // Both branches stamp Void on the response and validate it against Void.
                        response.TransactionType = TransactionType.Void;
                        TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                        return response;
                    }
                    else
                    {
                        var response = LinkedRefund(voidRequest.OriginalIds?.EFTTransactionId);
                        response.TransactionType = TransactionType.Void;
                        TransactionResponseValidationService.ValidateTransactionResponse(response, TransactionType.Void, this, _pluginLogger.GetLogHandle());
                        return response;
                    }
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in void: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not void the transaction", e);
            }
        }
        
        /// <summary>
        /// Reads the transaction list from the web service, takes its first entry and fetches that
        /// entry's customer receipt; only HTTP is used, with no terminal connection check.
        /// </summary>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastTransactionAsync()");
            try
            {
                UpdateReceiptWidth();
                return await Task.Run(async () =>
                {
                    var endPoint = GetAPIEndPoint();
                    var client = new TCPClient(_eam.GetSettingsService(), _pluginLogger);
                    // Paths are appended directly to the endpoint, so the setting must end with a
                    // separator, giving {endpoint}v2/transactions/.
                    var jsonResponse = await client.Get(endPoint + "v2/transactions/"); 
                    var response = JsonConvert.DeserializeObject<Transactions.RootObject>(jsonResponse);
                    _pluginLogger.Log(LoggingLevel.DEBUG, "raw response: " + response);
                    // data[0] is taken as the latest transaction; an empty or missing list throws
                    // here and surfaces as EFTException Unknown from the catch below.
                    var receiptResponse = await client.Get(endPoint + "v2/transactions/" +  response.data[0].identifier + "/receipts/customer/" +  response.data[0].currency); 
                    _pluginLogger.Log(LoggingLevel.DEBUG,
                        "Get all transactions response from webservice: " + jsonResponse);
                    // The raw strings are passed on and parsed again there, after CheckForError
                    // inspects the list body.
                    TransactionResponse transactionResponse = JsonToLastTransactionResponse(jsonResponse, receiptResponse);
                    TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                    return transactionResponse;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastTransaction: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last transaction", e);
            }
        }
        
        /// <summary>
        /// Fetches one transaction by its EFT id, then its customer receipt in that transaction's
        /// currency, and converts both into a TransactionResponse.
        /// </summary>
        public async Task<TransactionResponse> GetTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetTransactionAsync()");
            try
            {
                UpdateReceiptWidth();
                return await Task.Run(async () =>
                {
                    var endPoint = GetAPIEndPoint();
                    var client = new TCPClient(_eam.GetSettingsService(), _pluginLogger);
                    var jsonResponse = await client.Get(endPoint + "v2/transactions/" + transactionIdentification.EFTTransactionId);
                    var response = JsonConvert.DeserializeObject<Transaction.RootObject>(jsonResponse);
                    _pluginLogger.Log(LoggingLevel.DEBUG, "raw response: " + response);
                    // The service reports failures in the body with status "error", so each body
                    // is checked before its data is used; a null status throws here and is
                    // reported as Unknown.
                    if (response.status.Equals("error"))
                    {
                        var errorObject = JsonConvert.DeserializeObject<ErrorResponse.RootObject>(jsonResponse);
                        _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransaction: " + errorObject.error.errorDeveloperDescription);
                        throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                    }

                    // The receipt path needs the currency from the first response, so this request
                    // can only follow the transaction read.
                    var receiptResponse = await client.Get(endPoint + "v2/transactions/" + transactionIdentification.EFTTransactionId + "/receipts/customer/" + response.data.currency); 
                    var receiptObject = JsonConvert.DeserializeObject<ReceiptResponse>(receiptResponse);
                    if (receiptObject.status.Equals("error"))
                    {
                        var errorObject = JsonConvert.DeserializeObject<ErrorResponse.RootObject>(receiptResponse);
                        _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransaction: " + errorObject.error.errorDeveloperDescription);
                        throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                    }
                    _pluginLogger.Log(LoggingLevel.DEBUG,
                        "Get transaction with id response from webservice: " + jsonResponse);
                    TransactionResponse transactionResponse = ConstructTransactionResponse(response, receiptObject);
                    TransactionResponseValidationService.ValidateTransactionResponse(transactionResponse, transactionResponse.TransactionType, this, _pluginLogger.GetLogHandle());
                    return transactionResponse;
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetTransaction: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the transaction", e);
            }
        }

        /// <summary>
        /// Runs the same two requests and error checks as GetTransactionAsync but returns both
        /// bodies verbatim in the form "raw json [...] raw receipt [...]", with no conversion or
        /// validation.
        /// </summary>
        public async Task<string> GetRawTransactionAsync(TransactionIdentification transactionIdentification)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetRawTransactionAsync()");
            try
            {
                UpdateReceiptWidth();
                return await Task.Run(async () =>
                {
                    var endPoint = GetAPIEndPoint();
                    var client = new TCPClient(_eam.GetSettingsService(), _pluginLogger);
                    var jsonResponse = await client.Get(endPoint + "v2/transactions/" + transactionIdentification.EFTTransactionId);
                    var response = JsonConvert.DeserializeObject<Transaction.RootObject>(jsonResponse);
                    _pluginLogger.Log(LoggingLevel.DEBUG, "raw response: " + response);
                    if (response.status.Equals("error"))
                    {
                        var errorObject = JsonConvert.DeserializeObject<ErrorResponse.RootObject>(jsonResponse);
                        _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransaction: " + errorObject.error.errorDeveloperDescription);
                        throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                    }

                    var receiptResponse = await client.Get(endPoint + "v2/transactions/" + transactionIdentification.EFTTransactionId + "/receipts/customer/" + response.data.currency);
                    var receiptObject = JsonConvert.DeserializeObject<ReceiptResponse>(receiptResponse);
                    if (receiptObject.status.Equals("error"))
                    {
                        var errorObject = JsonConvert.DeserializeObject<ErrorResponse.RootObject>(receiptResponse);
                        _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransaction: " + errorObject.error.errorDeveloperDescription);
                        throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "Transaction not found");
                    }
                    _pluginLogger.Log(LoggingLevel.DEBUG,
                        "Get transaction with id response from webservice: " + jsonResponse);
                    return $"raw json [{jsonResponse}] raw receipt [{receiptResponse}]";
                });
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetRawTransaction: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get the raw transaction data", e);
            }
        }
        /// <summary>
        /// Returns the transaction list body as received; it reads HttpEndpoint directly whatever
        /// the Environment setting, and runs without Task.Run or a connection check.
        /// </summary>
        public async Task<string> GetLastRawTransactionDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetLastRawTransactionDataAsync()");
            try
            {
                UpdateReceiptWidth();
                var client = new TCPClient(_eam.GetSettingsService(), _pluginLogger);
                return await client.Get(_eam.GetSettingsService().GetValueString(SettingType.HttpEndpoint) + "v2/transactions/"); 
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in GetLastRawTransactionData: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.Unknown, "Could not get last raw transaction data", e);
            }
        }
        
        /// <summary>
        /// Aborts only when a process is stored and transactionEvents reports it abortable, passing
        /// AbortOperationCompleted as the abort callback; otherwise subscribers receive "Failed to
        /// cancel".
        /// </summary>
        public Task CancelAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "CancelAsync()");
            return Task.Run((Action) (() =>
            {
                if (transactionProcess != null && transactionEvents.Abortable)
                    ((IAbortableProcess)transactionProcess).Abort(transactionEvents.AbortOperationCompleted);
                else
                {
                    PublishProgressUpdate("Failed to cancel");
                }
            }));
        }

        /// <summary>
        /// Any failure reading the setting falls back to 40 characters and logs a warning instead
        /// of failing the operation.
        /// </summary>
        private void UpdateReceiptWidth()
        {
            try
            {
                transactionEvents.ReceiptLineWidth = _eam.GetSettingsService().GetValueInt(SettingType.ReceiptLineWidth);
            }
            catch
            {
                transactionEvents.ReceiptLineWidth = 40;
                _pluginLogger.Log(LoggingLevel.WARNING, "Unable to get line width from settings.");
            }
        }
        
        /// <summary>
        /// Only ResultCode.Error becomes an exception, carrying the terminal's EftMessage as its
        /// text; every other result code is returned to the caller.
        /// </summary>
        private void CheckIfError(TransactionResponse response)
        {
            if (response.ResultCode == ResultCode.Error)
            {
                throw new EFTException(EFTException.EFTErrorCode.Unknown, response.EftMessage);
            }
        }
        
        /// <summary>
        /// Amends the transaction named by transactionReference into a refund and waits on
        /// GetResult; the transaction type is left for the caller to set, as RefundAsync and
        /// VoidAsync do.
        /// </summary>
        private TransactionResponse LinkedRefund(string transactionReference)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "LinkedRefund()");
            transactionEvents.StartTCS();
            var pr = RequestConstructor.CreateRefundRequest(transactionReference);
            _eam.PosClient.GetTransactionModule().AmendTransaction(pr, transactionEvents.TransactionStatusUpdated,
                transactionEvents.TransactionCompleted
            );
            var response = transactionEvents.GetResult();
            // Clearing here also drops any process left stored by an earlier StartTransaction.
            transactionProcess = null;
            return response;
        }

        /// <summary>
        /// Starts a new refund transaction on the current device for the given amounts and
        /// TransactionId, waiting on GetResult as PurchaseAsync does.
        /// </summary>
        private TransactionResponse StandaloneRefund(RefundRequest refundRequest)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "StandaloneRefund()");
            transactionEvents.StartTCS();
            var pr = RequestConstructor.CreateRefundRequest(refundRequest.AmountBreakdown,refundRequest.TransactionId);
            var ask = new TransactionProcessParameters.Builder()
                .Build();
            transactionProcess = _eam.PosClient.GetTransactionModule().StartTransaction(_eam.CurrentDevice, pr, ask,
                transactionEvents.TransactionStatusUpdated, transactionEvents.TransactionActionRequired,
                transactionEvents.TransactionCompleted
            );
            var response = transactionEvents.GetResult();
            response.TransactionType = TransactionType.Refund;
            transactionProcess = null;
            return response;
        }

        /// <summary>
        /// If the terminal is disconnected or no device is selected, the link is rebuilt by
        /// terminating and reinitialising. The Pay server is then pinged. Every failure sets the
        /// status to Inactive and throws an EAException.
        /// </summary>
        private async Task CheckConnectionAsync()
        {
            try
            {
                // Reconnects when the status is anything but Active or no device is selected; for
                // example, Active with a null device still reconnects.
                if (await _eam.GetConnectionStatusAsync() != ConnectionStatus.Active ||
                    _eam.CurrentDevice == null)
                {
                    // Terminate precedes Init so the reconnection starts from a torn-down link.
                    await _eam.TerminateAsync();
                    await _eam.InitAsync();
                    if (_eam.CurrentDevice == null)
                    {
                        _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                        throw new EAException(EAException.EAErrorCode.FailedToConnect,
                            "Could not establish connection with the terminal - check if Pay server is on");
                    }
                }
                // The Pay server is pinged even when no reconnect was needed, so every terminal
                // operation first costs one HTTP round trip.
                var client = new TCPClient(_eam.GetSettingsService(), _pluginLogger);
                await client.PingPayServer();
            }
            catch (EngineException)
            {
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                throw;
            }
            catch (Exception e)
            {
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in CheckConnection: " + e.Message);
                throw new EAException(EAException.EAErrorCode.FailedToConnect,
                    "Could not establish connection with the terminal");
            }
            // Reached only after the ping succeeds; checking the device again means a device
            // cleared during the awaits above still fails the operation.
            if (_eam.CurrentDevice == null)
            {
                _eam.OnConnectionStatusChanged(ConnectionStatus.Inactive);
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in CheckConnection: CurrentDevice is null");
                throw new EAException(EAException.EAErrorCode.FailedToConnect,
                    "Could not establish connection with the terminal");
            }
        }

        /// <summary>
        /// Reads ReceiptLineWidth directly, without the fallback of 40 in UpdateReceiptWidth, so a
        /// failing setting here is reported as UnableToProcessResponse.
        /// </summary>
        private TransactionResponse ConstructTransactionResponse(Transaction.RootObject response, ReceiptResponse receiptObject)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "JsonToTransactionResponse()");
            try
            {
                return Transaction.ToTransactionResponse(response, receiptObject, _eam.GetSettingsService().GetValueInt(SettingType.ReceiptLineWidth), _pluginLogger);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in ConstructTransactionResponse: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }
        private TransactionResponse JsonToLastTransactionResponse(string json, string receipt)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "JsonToTransactionResponse()");
            // CheckForError runs outside the try, so its exception is not rewrapped as
            // UnableToProcessResponse by this method.
            CheckForError(json);
            try
            {
                ReceiptResponse receiptObject = JsonConvert.DeserializeObject<ReceiptResponse>(receipt);
                var response = JsonConvert.DeserializeObject<Transactions.RootObject>(json);
                return Transactions.ToTransactionResponse(response, receiptObject, _eam.GetSettingsService().GetValueInt(SettingType.ReceiptLineWidth), _pluginLogger);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in JsonToLastTransactionResponse: " + e.Message);
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessResponse, "Could not parse the response from the terminal", e);
            }
        }
        /// <summary>
        /// Treats the body as an error when it deserializes to a non-null ErrorResponse object; an
        /// EngineException is rethrown, and any other exception, such as a parse failure or a
        /// missing error member, is ignored so parsing goes on.
        /// </summary>
        private void CheckForError(string json)
        {
            try
            {
                var errorResponse = JsonConvert.DeserializeObject<ErrorResponse.RootObject>(json);
                if (errorResponse != null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Error in the response: " + errorResponse.error.errorCode + ": " + errorResponse.error.errorDeveloperDescription);
                    throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Unexpected result received: " + errorResponse.error.errorDeveloperDescription);
                }
            }
            catch (EngineException)
            {
                throw;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The null-conditional invoke drops progress messages when nothing is subscribed.
        /// </summary>
        private void PublishProgressUpdate(string message) => ProgressUpdate?.Invoke(message);

        /// <summary>
        /// The Environment setting must equal "TEST" exactly and is case-sensitive. Any other value
        /// selects the production API.
        /// </summary>
        private string GetAPIEndPoint()
        {
            // Example: "TEST" selects HttpEndpoint, while "test" selects Endpoint; a null setting
            // value throws here.
            return _eam.GetSettingsService().GetValueString(SettingType.Environment).Equals("TEST")
                ? _eam.GetSettingsService().GetValueString(SettingType.HttpEndpoint)
                : _eam.GetSettingsService().GetValueString(SettingType.Endpoint);
        }
    }
}
