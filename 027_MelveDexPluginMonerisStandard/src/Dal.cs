/*
 * Talks to the Moneris cloud terminal service and the Ernex gift-card host on behalf of the
 * plugin. Terminal operations take two steps: ProcessRequestAsync POSTs a JSON request to the
 * configured host and returns the raw reply, and the caller then hands that reply to the matching
 * Process*Response method. That method deserializes the reply and checks it with the validation
 * service. It then polls the receipt URL in the reply through GetCloudReceiptUrlAsync until the
 * receipt reports completion, an error or a client-side timeout, raising ProgressUpdateEvent on
 * every poll. Gift-card calls instead build an ErnexHttpsPostRequest from the secondary host
 * address, merchant ID and API token, and return its receipt.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Moneris;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Moneris.Standard {

    /// <summary>
    /// Implements IDal with no per-call state in fields. Each Process* method keeps its own
    /// cancellation source and completion flag for the length of one poll loop.
    /// </summary>
    internal class Dal : IDal {

        /// <summary>
        /// Receives request, response and error logging; full request and response bodies are
        /// written at INFO level.
        /// </summary>
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// Supplies every setting used here. HostAddress is used for terminal POSTs, and
        /// SecondaryHostAddress, MerchantID and ApiToken for gift cards. TimeoutValue and
        /// DelayValue are read as whole seconds and multiplied by 1000 before being passed to
        /// Task.Delay.
        /// </summary>
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Decides whether the first reply is acceptable through ValidateReponse, and builds the
        /// exceptions for validation and transaction failures. Its Throw* helpers return an
        /// exception object, which the callers raise with throw.
        /// </summary>
        private readonly IDataValidationService _validationService;

        /// <summary>
        /// Raised once per poll with the receipt's Message, so a subscriber sees each intermediate
        /// status the terminal reports.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdateEvent;

        /// <summary>
        /// Takes its three collaborators by injection. No null checks are made, so a null service
        /// fails only when a method first uses it.
        /// </summary>
        internal Dal(IDataValidationService validationService, ISettingsService settingsService,
            IPluginLogger pluginLogger)
        {
            _validationService = validationService;
            _pluginLogger = pluginLogger;
            _settingsService = settingsService;
        }

        /// <summary>
        /// The null-conditional invoke lets this run with no subscribers attached. Handlers run
        /// synchronously inside the poll loop, so a slow handler delays the next GET.
        /// </summary>
        public void RaiseProgressUpdateEvent(string message) {
            ProgressUpdateEvent?.Invoke(message);
        }

        /// <summary>
        /// First step of every terminal operation. It POSTs the JSON body to the HostAddress
        /// setting and returns the raw response text, which the caller passes to the matching
        /// Process*Response method. Any failure, including a non-OK status, reaches the caller as
        /// an EAException with code CommunicationFailure.
        /// </summary>
        public async Task<string> ProcessRequestAsync(string request) {

            _pluginLogger.Log(LoggingLevel.INFO, "Moneris POST request: \r\n " + request);


            try
            {
                // These ServicePointManager settings are process-wide, so they also apply to every
                // other HttpWebRequest in the process. Tls12 replaces whatever protocol set was
                // configured before.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                // The URL is read from settings on each call, so a changed HostAddress takes
                // effect on the next request.
                var webRequest = (HttpWebRequest)WebRequest.Create(_settingsService.GetValueString(SettingType.HostAddress));
                webRequest.Method = "POST";
                webRequest.ContentType = "application/json";

                // The body is written and the stream closed before GetResponse is called, which is
                // the point at which the request is completed and sent.
                using (var streamWriter = new StreamWriter(webRequest.GetRequestStream()))
                {
                    streamWriter.Write(request);
                    streamWriter.Flush();
                    streamWriter.Close();
                }

                var response = string.Empty;
                // GetResponse is synchronous and blocks the calling thread until the host replies;
                // only the body read is awaited.
                using (var httpResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    // The reply is decoded as ASCII, so any non-ASCII bytes in it come back as '?'
                    // characters.
                    using (var streamReader = new StreamReader(httpResponse.GetResponseStream(), Encoding.ASCII))
                    {
                        response = await streamReader.ReadToEndAsync();
                    }

                    // The status is checked only after the body has been read. HttpWebRequest
                    // reports most error statuses by throwing WebException from GetResponse, which
                    // lands in the catch below instead.
                    if (httpResponse.StatusCode != HttpStatusCode.OK) {
                        _pluginLogger.Log(LoggingLevel.FATAL, "ProcessRequest error: " + httpResponse.StatusDescription);
                        throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                    }
                }

                _pluginLogger.Log(LoggingLevel.INFO, "Moneris POST response: \r\n " + response);

                return response;
            }
            catch (Exception ex)
            {
                // Every exception in the try block is logged and rewrapped, including the
                // EAException thrown above for a non-OK status. Callers therefore receive an
                // EAException whose InnerException holds the original.
                _pluginLogger.Log(LoggingLevel.FATAL, "ProcessRequest error: " + ex.Message);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", ex);
            }
        }

        /// <summary>
        /// Fetches the current state of a pending terminal operation with a GET to the receipt URL
        /// from the first reply. Every poll loop below calls it once per iteration. Errors are
        /// wrapped in an EAException with code CommunicationFailure, the same way as in
        /// ProcessRequestAsync.
        /// </summary>
        private async Task<String> GetCloudReceiptUrlAsync(String receiptUrl)
        {
            try
            {
                // Reapplies the same process-wide settings, so polling does not depend on
                // ProcessRequestAsync having run first in this process.
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var cloudWebRequest = (HttpWebRequest)WebRequest.Create(receiptUrl);
                cloudWebRequest.Method = "GET";
                
                var response = string.Empty;

                // Unlike the POST path, the GET uses GetResponseAsync, so no thread is blocked
                // while waiting for the host.
                var webResponse = await cloudWebRequest.GetResponseAsync();
                using (var cloudWebResponse = (HttpWebResponse)webResponse)
                {
                    // Receipt bodies are decoded as UTF-8, whereas the initial POST reply is
                    // decoded as ASCII.
                    using (var streamReader = new StreamReader(cloudWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        response = await streamReader.ReadToEndAsync();
                    }

                    if (cloudWebResponse.StatusCode != HttpStatusCode.OK)
                    {
                        _pluginLogger.Log(LoggingLevel.FATAL, "GetReceiptAsync error: " + cloudWebResponse.StatusDescription);
                        throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                    }
                }

                return response;
            }
            catch (Exception ex)
            {
                // A failure on any single poll ends the caller's whole poll loop, because none of
                // the callers catch this exception.
                _pluginLogger.Log(LoggingLevel.FATAL, "GetReceiptAsync error: " + ex.Message);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", ex);
            }
        }

        /// <summary>
        /// Completes a payment. It validates the initial reply, then polls the receipt URL until
        /// the transaction finishes, an error is reported or TimeoutValue elapses, and returns the
        /// final MonerisTransResponse. Several error results are returned as answers instead of
        /// thrown, so callers must inspect the receipt's codes themselves.
        /// </summary>
        public async Task<MonerisTransResponse> ProcessEFTResponse(String response, BaseRequest request) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            // A reply that fails validation stops here, before any polling, with an exception
            // built from the reply's ResponseCode and Message.
            if (!_validationService.ValidateReponse(validateResponse))
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

            // Client-side timeout: a background task waits TimeoutValue seconds and then cancels
            // the source; a value of 60, for example, gives Task.Delay(60000). The task is not
            // awaited, and the loop only reads token.IsCancellationRequested between polls, so a
            // GET already in flight runs to its end.
            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var timeout = Task.Run(async () => {
                await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                tokenSource.Cancel();
            });

            bool requestCompleted = false;

            // requestCompleted is reused as the out target of both TryParse calls below, so its
            // value at the loop test depends on which branch ran last.
            while (!requestCompleted) {
                var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                // Each raw poll body is logged at WARNING level.
                _pluginLogger.Log(LoggingLevel.WARNING, "Raw response: " + receiptResponseBody);

                var receiptResponse = JsonConvert.DeserializeObject<MonerisTransResponse>(receiptResponseBody);

                RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                // The timeout is checked before the Completed flag. A finished receipt fetched
                // after the deadline therefore still ends in a transaction exception with code
                // 999.
                if(token.IsCancellationRequested) {
                    throw _validationService.ThrowTransactionException("999");
                }

                // bool.TryParse accepts 'true' in any letter case, while Error below is compared
                // to the exact lowercase string 'true'. An Error value of 'True' therefore counts
                // as no error in this branch.
                if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted) {
                    if (receiptResponse.Receipt.Error == "true") {
                        // When ResponseCode is numeric, only 000, 990, 991 and 810 are returned as
                        // results. Any other numeric code, such as 123, falls through to the throw
                        // below, which passes ErrorCode rather than ResponseCode.
                        if (int.TryParse(receiptResponse.Receipt.ResponseCode, out var retInt)) {
                            if (receiptResponse.Receipt.ResponseCode.Equals("000") || receiptResponse.Receipt.ResponseCode.Equals("990") ||
                                receiptResponse.Receipt.ResponseCode.Equals("991") || receiptResponse.Receipt.ResponseCode.Equals("810")) {
                                return receiptResponse;
                            }
                        } else if (int.TryParse(receiptResponse.Receipt.ErrorCode, out retInt)) {
                            if (receiptResponse.Receipt.ErrorCode.Equals("401") || 
                                receiptResponse.Receipt.ErrorCode.Equals("154") || receiptResponse.Receipt.ErrorCode.Equals("607") 
                                || receiptResponse.Receipt.ErrorCode.Equals("608")) {
                                return receiptResponse;
                            }
                        }

                        // Every other completed receipt with an error ends here. A null or empty
                        // ErrorCode is handed to the validation service as it is.
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    // A completed receipt whose Error is not the string 'true' is a finished
                    // transaction and is returned.
                    return receiptResponse;

                }
                // Not completed yet. Parsing Error into requestCompleted keeps the loop running
                // when Error is false, missing or unparseable, after a wait of DelayValue seconds.
                // With a 60-second timeout and a 2-second delay that is about 30 polls, fewer if
                // each GET is slow.
                if (!bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) || !requestCompleted) {
                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
                }
                else {
                    // An error reported before completion is still returned, not thrown, when
                    // ErrorCode is 401, 154 or 608. Code 607, accepted in the completed branch
                    // above, is not accepted here.
                    if (SpecialErrorHandling(receiptResponse.Receipt.ErrorCode)) {
                        return receiptResponse;
                    }

                    // The TimedOut flag is checked before the code fallbacks, and its exception
                    // uses ResponseCode.
                    if(bool.TryParse(receiptResponse.Receipt.TimedOut, out var timedOut) && timedOut) {
                        _pluginLogger.Log(LoggingLevel.FATAL, "Pinpad connection has timed out");
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ResponseCode);
                    }

                    // ResponseCode is used when it is the only code present. Otherwise ErrorCode
                    // is passed, even if it is empty.
                    if(String.IsNullOrEmpty(receiptResponse.Receipt.ErrorCode) && receiptResponse.Receipt.ResponseCode != null) {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ResponseCode);
                    }

                    throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                }
            }

            throw new EFTException(EFTException.EFTErrorCode.HostConnection, "ProcessGetReceiptResponse: Request did not complete correctly");
        }

        /// <summary>
        /// Polls for a receipt of an operation already submitted. Compared with ProcessEFTResponse,
        /// it returns the last receipt instead of throwing when it sees the timeout. An invalid
        /// first reply raises EFTException UnexpectedDataReceived rather than a validation
        /// exception.
        /// </summary>
        public async Task<GetReceiptResponse> ProcessGetReceiptResponse(String response, ReceiptType type) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (!_validationService.ValidateReponse(validateResponse))
            {
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedDataReceived, "Response is not valid");
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var timeout = Task.Run(async () => {
                await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                tokenSource.Cancel();
            });

            bool requestCompleted = false;

            while (!requestCompleted) {
                var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                var receiptResponse = JsonConvert.DeserializeObject<GetReceiptResponse>(receiptResponseBody);

                RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                // The timeout check comes before the Completed test, so once the deadline has
                // passed the next fetched receipt is returned whatever its state.
                if (token.IsCancellationRequested) {
                    return receiptResponse;
                }

                // A completed receipt with Error 'true' always throws here with its ErrorCode; no
                // code is exempt in this branch.
                if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted) {
                    if (receiptResponse.Receipt.Error == "true") {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    return receiptResponse;

                }
                // Both waits in this loop pass the token. If the timeout fires during a wait,
                // Task.Delay ends with a TaskCanceledException, which leaves the method instead of
                // reaching the return at the timeout check.
                if (!bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) || !requestCompleted) {
                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000, token);
                }
                else {
                    // An error with no ErrorCode is thrown at once with that null or empty code.
                    if(String.IsNullOrEmpty(receiptResponse.Receipt.ErrorCode)) {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    // Codes 401, 154 and 608 end the poll with the receipt returned.
                    if(SpecialErrorHandling(receiptResponse.Receipt.ErrorCode)) {
                        return receiptResponse;
                    }

                    // requestCompleted was set to true by parsing Error, so after this wait the
                    // loop ends and control reaches the HostConnection exception below. A code
                    // such as 305 therefore costs one extra DelayValue pause before failing.
                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000, token);
                }
            }

            // Reached when a pending receipt reports an error whose code is neither empty nor one
            // of the special codes.
            throw new EFTException(EFTException.EFTErrorCode.HostConnection, "ProcessGetReceiptResponse finished without getting a response");
        }

        /// <summary>
        /// Polls for a batch result. A completed receipt is returned even with an error when
        /// ErrorCode is 307, and every other completed error throws. An error reported before
        /// completion throws at once.
        /// </summary>
        public async Task<BatchResponse> ProcessBatchResponse(String response, String txnType) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (!_validationService.ValidateReponse(validateResponse))
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET response: \r\n " + validateResponse.Receipt.ReceiptUrl);

            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var timeout = Task.Run(async () => {
                await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                tokenSource.Cancel();
            });

            bool requestCompleted = false;

            while (!requestCompleted) {
                string receiptResponseBody;
                receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                // Batch poll bodies are logged at INFO level.
                _pluginLogger.Log(LoggingLevel.INFO, "Transaction Response: " + receiptResponseBody);

                var receiptResponse = JsonConvert.DeserializeObject<BatchResponse>(receiptResponseBody);

                RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted) {
                    // ErrorCode 307 is the only completed result with an error that is returned to
                    // the caller here.
                    if (receiptResponse.Receipt.Error == "true" && receiptResponse.Receipt.ErrorCode != "307") {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    return receiptResponse;

                }
                // Unlike ProcessEFTResponse, an error before completion is never returned; any
                // code throws.
                if (bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) && requestCompleted) {
                    throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                }

                // The timeout is tested after the completion and error checks, so a final receipt
                // fetched after the deadline is still accepted. Only a receipt that is still
                // pending raises code 999.
                if (token.IsCancellationRequested) {
                    throw _validationService.ThrowTransactionException("999");
                }

                // This wait takes no token, so a timeout that fires during it is noticed on the
                // next iteration, after one more GET.
                await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
            }

            throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
        }

        /// <summary>
        /// Polls for the result of a card read. It follows the same order as ProcessBatchResponse,
        /// but no code is exempt from the throw for a completed receipt with an error.
        /// </summary>
        public async Task<CardReadResponse> ProcessCardReadResponse(String response) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (!_validationService.ValidateReponse(validateResponse))
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

            var tokenSource = new CancellationTokenSource();
            var token = tokenSource.Token;
            var timeout = Task.Run(async () => {
                await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                tokenSource.Cancel();
            });

            bool requestCompleted = false;

            while (!requestCompleted) {
                var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                var receiptResponse = JsonConvert.DeserializeObject<CardReadResponse>(receiptResponseBody);

                RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted) {
                    if (receiptResponse.Receipt.Error == "true") {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    return receiptResponse;

                }
                // A pending receipt that reports an error throws with its ErrorCode.
                if (bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) && requestCompleted) {
                    throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                }

                // Checked after the result tests, so only a receipt still pending after the
                // deadline raises code 999.
                if (token.IsCancellationRequested) {
                    throw _validationService.ThrowTransactionException("999");
                }

                await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
            }

            throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
        }

        /// <summary>
        /// Pairs the terminal. Validation success and failure are split into if and else here
        /// rather than throwing early, with the same outcomes. Success requires a completed receipt
        /// whose Paired field is the lowercase string 'true'.
        /// </summary>
        public async Task ProcessPairResponse(String response) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (_validationService.ValidateReponse(validateResponse))
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;
                var timeout = Task.Run(async () => {
                    await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                    tokenSource.Cancel();
                });

                bool requestCompleted = false;

                while (!requestCompleted)
                {
                    var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                    var receiptResponse = JsonConvert.DeserializeObject<PairResponse>(receiptResponseBody);

                    RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                    // A completed receipt with no error but Paired other than 'true' leaves
                    // requestCompleted true. After the timeout check and one DelayValue wait the
                    // loop ends, and the method returns normally without logging a successful
                    // pairing.
                    if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted)
                    {
                        if (receiptResponse.Receipt.Error == "true")
                        {
                            throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                        } 
                        else if (receiptResponse.Receipt.Paired == "true")
                        {
                            _pluginLogger.Log(LoggingLevel.WARNING, "Device paired successfully");
                            return;
                        }

                    }
                    else if (bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) && requestCompleted)
                    {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    // Reached by pending receipts and by completed ones without a pairing result;
                    // after the deadline either kind throws code 999.
                    if (token.IsCancellationRequested)
                    {
                        throw _validationService.ThrowTransactionException("999");
                    }

                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
                }
            }
            else
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }
        }

        /// <summary>
        /// Unpairs the terminal. A completed receipt with no error does not return directly: it
        /// logs when Paired is 'false', then goes through the timeout check and one DelayValue
        /// wait. After that the loop test sees requestCompleted true and the method returns.
        /// </summary>
        public async Task ProcessUnPairResponse(String response) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (_validationService.ValidateReponse(validateResponse))
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;
                var timeout = Task.Run(async () => {
                    await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                    tokenSource.Cancel();
                });

                bool requestCompleted = false;

                while (!requestCompleted)
                {
                    var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                    var receiptResponse = JsonConvert.DeserializeObject<UnpairResponse>(receiptResponseBody);

                    RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                    if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted)
                    {
                        if (receiptResponse.Receipt.Error == "true")
                        {
                            throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                        }
                        else if (receiptResponse.Receipt.Paired == "false")
                        {
                            _pluginLogger.Log(LoggingLevel.WARNING, "Device unpaired successfully");
                        }

                    }
                    else if (bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) && requestCompleted)
                    {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    // If the deadline has passed, even a completed unpair throws code 999, because
                    // this check runs before the loop test.
                    if (token.IsCancellationRequested)
                    {
                        throw _validationService.ThrowTransactionException("999");
                    }

                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
                }
            }
            else
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }
        }

        /// <summary>
        /// Polls a terminal update. Once the receipt is completed, neither outcome throws:
        /// InitRequired 'false' is logged as success and any other value as failure. A timeout
        /// returns quietly with a warning.
        /// </summary>
        public async Task ProcessUpdateResponse(String response) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (_validationService.ValidateReponse(validateResponse))
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;
                var timeout = Task.Run(async () => {
                    await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                    tokenSource.Cancel();
                });

                bool requestCompleted = false;

                while (!requestCompleted)
                {
                    var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                    var receiptResponse = JsonConvert.DeserializeObject<UpdateResponse>(receiptResponseBody);

                    RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                    if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted)
                    {
                        if (receiptResponse.Receipt.Error == "true")
                        {
                            throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                        }

                        // The update result is only logged; callers get no sign of it beyond a
                        // normal return.
                        _pluginLogger.Log(LoggingLevel.WARNING, "Device update " + (receiptResponse.Receipt.InitRequired == "false" ? "succeed" : "failed"));

                    }
                    else if (bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) && requestCompleted)
                    {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    // Timeout ends the method without an exception, unlike the payment, batch,
                    // card-read and pairing loops.
                    if (token.IsCancellationRequested)
                    {
                        _pluginLogger.Log(LoggingLevel.WARNING, "Client-side timeout triggered");
                        return;
                    }

                    // After a completed receipt requestCompleted is true, so this wait is followed
                    // by the loop exit.
                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
                }
            }
            else
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }
        }

        /// <summary>
        /// Polls a terminal initialization. Unlike ProcessUpdateResponse, it returns as soon as the
        /// completed receipt is logged, without the extra wait.
        /// </summary>
        public async Task ProcessInitTerminalResponse(String response) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (_validationService.ValidateReponse(validateResponse))
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;
                var timeout = Task.Run(async () => {
                    await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                    tokenSource.Cancel();
                });

                bool requestCompleted = false;

                while (!requestCompleted)
                {
                    var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                    var receiptResponse = JsonConvert.DeserializeObject<InitResponse>(receiptResponseBody);

                    RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                    if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted)
                    {
                        if (receiptResponse.Receipt.Error == "true")
                        {
                            throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                        }

                        // InitRequired 'false' is logged as success and any other value as
                        // failure; either way the method returns normally.
                        _pluginLogger.Log(LoggingLevel.WARNING, "Device initialization " + (receiptResponse.Receipt.InitRequired == "false" ? "succeed" : "failed"));
                        
                        return;
                    }
                    else if (bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) && requestCompleted)
                    {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    // A pending receipt after the deadline ends the method quietly with a warning.
                    if (token.IsCancellationRequested)
                    {
                        _pluginLogger.Log(LoggingLevel.WARNING, "Client-side timeout triggered");
                        return;
                    }

                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
                }
            }
            else
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }
        }

        /// <summary>
        /// Polls the result of a tip-enablement change with the same control flow as
        /// ProcessInitTerminalResponse, including the quiet return on timeout.
        /// </summary>
        public async Task ProcessSetTipEnablementResponse(String response) {

            var validateResponse = JsonConvert.DeserializeObject<ValidateResponse>(response);

            if (_validationService.ValidateReponse(validateResponse))
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Moneris GET request: \r\n " + validateResponse.Receipt.ReceiptUrl);

                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;
                var timeout = Task.Run(async () => {
                    await Task.Delay(_settingsService.GetValueInt(SettingType.TimeoutValue) * 1000, token);
                    tokenSource.Cancel();
                });

                bool requestCompleted = false;

                while (!requestCompleted)
                {
                    var receiptResponseBody = await GetCloudReceiptUrlAsync(validateResponse.Receipt.ReceiptUrl);

                    var receiptResponse = JsonConvert.DeserializeObject<TipEnablement>(receiptResponseBody);

                    RaiseProgressUpdateEvent(receiptResponse.Receipt.Message);

                    if (bool.TryParse(receiptResponse.Receipt.Completed, out requestCompleted) && requestCompleted)
                    {
                        if (receiptResponse.Receipt.Error == "true")
                        {
                            throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                        }

                        // The InitRequired field also decides the logged outcome here, and neither
                        // outcome throws.
                        _pluginLogger.Log(LoggingLevel.WARNING, "Tip Enablement " + (receiptResponse.Receipt.InitRequired == "false" ? "succeed" : "failed"));

                        return;

                    }
                    else if (bool.TryParse(receiptResponse.Receipt.Error, out requestCompleted) && requestCompleted)
                    {
                        throw _validationService.ThrowTransactionException(receiptResponse.Receipt.ErrorCode);
                    }

                    if (token.IsCancellationRequested)
                    {
                        _pluginLogger.Log(LoggingLevel.WARNING, "Client-side timeout triggered");
                        return;
                    }

                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);
                }
            }
            else
            {
                throw _validationService.ThrowValidationException(validateResponse.Receipt.ResponseCode, validateResponse.Receipt.Message);
            }
        }

        /// <summary>
        /// Gift-card purchase through the library's Ernex request type. Only the
        /// ErnexHttpsPostRequest constructor runs inside Task.Run, and GetReceipt is called after
        /// the await on the resumed context. The host, merchant ID and token settings are read on
        /// every call.
        /// </summary>
        public async Task<ErnexReceipt> ProcessGiftCardPurchaseRequestAsync(EncErnexGiftPurchase ernexGiftPurchase) {
            ErnexHttpsPostRequest ernexHttpsPostRequest = null;
            await Task.Run(() => {
                // If the constructor throws, the exception propagates through the await and no
                // receipt is read.
                ernexHttpsPostRequest = new ErnexHttpsPostRequest(_settingsService.GetValueString(SettingType.SecondaryHostAddress), _settingsService.GetValueString(SettingType.MerchantID), _settingsService.GetValueString(SettingType.ApiToken), ernexGiftPurchase);
            });
            return ernexHttpsPostRequest.GetReceipt();
        }

        /// <summary>
        /// Same pattern as the purchase, with an individual refund request.
        /// </summary>
        public async Task<ErnexReceipt> ProcessGiftCardRefundRequestAsync(EncErnexGiftIndRefund ernexGiftRefund) {
            ErnexHttpsPostRequest ernexHttpsPostRequest = null;
            await Task.Run(() => {
                ernexHttpsPostRequest = new ErnexHttpsPostRequest(_settingsService.GetValueString(SettingType.SecondaryHostAddress), _settingsService.GetValueString(SettingType.MerchantID), _settingsService.GetValueString(SettingType.ApiToken), ernexGiftRefund);
            });
            return ernexHttpsPostRequest.GetReceipt();
        }

        /// <summary>
        /// Same pattern for a void. This is the only gift-card call that logs its request, as the
        /// XML from toXML.
        /// </summary>
        public async Task<ErnexReceipt> ProcessGiftCardVoidRequestAsync(ErnexGiftVoid ernexGiftVoid) {
            ErnexHttpsPostRequest ernexHttpsPostRequest = null;
            await Task.Run(() => {
                ernexHttpsPostRequest = new ErnexHttpsPostRequest(_settingsService.GetValueString(SettingType.SecondaryHostAddress), _settingsService.GetValueString(SettingType.MerchantID), _settingsService.GetValueString(SettingType.ApiToken), ernexGiftVoid);
                _pluginLogger.Log(LoggingLevel.INFO, "Moneris POST request: \r\n " + ernexGiftVoid.toXML().ToString());

            });
            return ernexHttpsPostRequest.GetReceipt(); ;
        }

        /// <summary>
        /// Same pattern for card activation.
        /// </summary>
        public async Task<ErnexReceipt> ProcessActivateGiftCardRequestAsync(EncErnexGiftActivation ernexGiftActivation) {
            ErnexHttpsPostRequest ernexHttpsPostRequest = null;
            await Task.Run(() => {
                ernexHttpsPostRequest = new ErnexHttpsPostRequest(_settingsService.GetValueString(SettingType.SecondaryHostAddress), _settingsService.GetValueString(SettingType.MerchantID), _settingsService.GetValueString(SettingType.ApiToken), ernexGiftActivation);
            });
            return ernexHttpsPostRequest.GetReceipt();
        }

        /// <summary>
        /// Same pattern for card deactivation.
        /// </summary>
        public async Task<ErnexReceipt> ProcessDeactivateGiftCardRequestAsync(EncErnexGiftDeactivation ernexGiftDeactivation) {
            ErnexHttpsPostRequest ernexHttpsPostRequest = null;
            await Task.Run(() => {
                ernexHttpsPostRequest = new ErnexHttpsPostRequest(_settingsService.GetValueString(SettingType.SecondaryHostAddress), _settingsService.GetValueString(SettingType.MerchantID), _settingsService.GetValueString(SettingType.ApiToken), ernexGiftDeactivation);
            });
            return ernexHttpsPostRequest.GetReceipt();
        }

        /// <summary>
        /// Same pattern for a balance inquiry.
        /// </summary>
        public async Task<ErnexReceipt> ProcessBalanceInquiryGiftCardRequestAsync(EncErnexGiftCardInq ernexGiftCardInq) {
            ErnexHttpsPostRequest ernexHttpsPostRequest = null;
            await Task.Run(() => {
                ernexHttpsPostRequest = new ErnexHttpsPostRequest(_settingsService.GetValueString(SettingType.SecondaryHostAddress),
                _settingsService.GetValueString(SettingType.MerchantID), _settingsService.GetValueString(SettingType.ApiToken), ernexGiftCardInq);
            });
            return ernexHttpsPostRequest.GetReceipt();
        }

        /// <summary>
        /// Same pattern for gift-card initialization.
        /// </summary>
        public async Task<ErnexReceipt> ProcessInitGiftCardRequestAsync(ErnexInitialization ernexInitialization) {
            ErnexHttpsPostRequest ernexHttpsPostRequest = null;
            await Task.Run(() => {
                ernexHttpsPostRequest = new ErnexHttpsPostRequest(_settingsService.GetValueString(SettingType.SecondaryHostAddress), _settingsService.GetValueString(SettingType.MerchantID), _settingsService.GetValueString(SettingType.ApiToken), ernexInitialization);
            });
            return ernexHttpsPostRequest.GetReceipt();
        }

        /// <summary>
        /// Used by ProcessEFTResponse and ProcessGetReceiptResponse to pick error codes that end a
        /// poll with the receipt returned instead of thrown. Matching is exact and case-sensitive,
        /// and a null code yields false. The completed branch of ProcessEFTResponse also accepts
        /// 607, which this list leaves out.
        /// </summary>
        private bool SpecialErrorHandling(String errorCode) {
            return (errorCode != null && (errorCode.Equals("401") || errorCode.Equals("154") || errorCode.Equals("608")));
        }
    }


}
