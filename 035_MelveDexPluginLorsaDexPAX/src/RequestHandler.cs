/*
 * Drives the HTTP exchange with the terminal service: logging in for a JWT, starting purchase and
 * refund transactions, reversing a transaction, and polling a transaction until it leaves the
 * Pending state before fetching its details. Each public call builds a fresh RequestUrl from the
 * current settings and makes sure a token exists, logging in when it is missing. On a 401 it
 * refreshes or renews the token and retries once. Purchases and refunds share
 * StartBasicTransactionAsync, which passes the new transaction id to PollAndGetResponseAsync,
 * while voids hand back the raw response. HandleError turns terminal error codes into EFT or EA
 * exceptions.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Net;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.LorsaDex.PAX.Requests;
using MelveDex.Plugin.LorsaDex.PAX.Responses;
using MelveDex.Core;

namespace MelveDex.Plugin.LorsaDex.PAX
{
    // This class needs to implement all communication(http request) with the terminal.
    internal class RequestHandler
    {
        private readonly ISettingsService settingsService;
        private readonly EAManagement eam;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Milliseconds. It bounds each ExecuteAsync call and, in Poll, the time allowed without
        /// any change in the polled state.
        /// </summary>
        private readonly int timeout;

        public RequestHandler(EAManagement eam)
        {
            settingsService = eam.SettingsService;
            this.eam = eam;
            _pluginLogger = eam.PluginLogger;
            // Read once here: the multiplication treats the setting as seconds, so 30 becomes
            // 30000 ms, and later changes to the setting do not reach this instance.
            timeout = settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
        }

        /// <summary>
        /// Posts the configured application id, user name and password to the authentication
        /// endpoint and returns the parsed token data. It also serves as the fallback that
        /// CheckToken and RefreshToken use whenever no usable token is at hand.
        /// </summary>
        public async Task<Responses.Login> LoginAsync() {
            // Fails early with MissingInformation when any of the three credentials is empty,
            // before any request is built.
            CheckSettings();

            var reqUrl = new RequestUrl(settingsService);

            var client = new RestClient(reqUrl.AuthEndpoint);
            var request = new RestRequest(reqUrl.Login, Method.POST);
            var login = new Requests.Login {
                applicationId = settingsService.GetValueString(SettingType.ApplicationID),
                loginId = settingsService.GetValueString(SettingType.UserName),
                password = settingsService.GetValueString(SettingType.Password),
            };
            request.AddHeader("Content-type", "application/json");
            request.AddJsonBody(login);

            // Goes through the timeout wrapper, so a slow login throws ConnectionTimeout and
            // neither connection status below is raised.
            var response = await ExecuteAsync(request, client);

            // Only 200 counts as success; every other status, including other 2xx codes, reports
            // Undefined and throws FailedToConnect.
            if (response.StatusCode == HttpStatusCode.OK) {
                eam.OnConnectionStatusChanged(ConnectionStatus.Active);
                _pluginLogger.Log(LoggingLevel.INFO, "Response from Log(): " + response.StatusCode);
                return JsonConvert.DeserializeObject<Responses.Login>(response.Content);
            }
            eam.OnConnectionStatusChanged(ConnectionStatus.Undefined);
            _pluginLogger.Log(LoggingLevel.ERROR, "Could not login, response: " + response.Content);

            throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
        }

        /*======================================================================================*/

        public async Task<Details> StartPurchaseTransactionAsync(PurchaseRequest lsRequest, Responses.Login loginInfo)
        {
            // Rejects negative amounts, or amounts beyond the uint range, before anything is sent
            // to the terminal.
            ValidateAmount(lsRequest.AmountBreakdown);

            var req = new Requests.StartTransaction
            {
                cashierId = "cashierId",
                posTransactionId = lsRequest.TransactionId,
                currency = lsRequest.AmountBreakdown.CurrencyCode.ToString(),
                requestAmount = (int)lsRequest.AmountBreakdown.TotalAmount,
                totalAmount = (int)lsRequest.AmountBreakdown.TotalAmount,
                transactionType = "payment",
                originalTransactionId = null,
            };

            // Returns only after the terminal leaves the Pending state and the transaction details
            // have been fetched.
            return await StartBasicTransactionAsync(req, loginInfo);
        }

        /*======================================================================================*/

        public async Task<Details> StartRefundTransactionAsync(RefundRequest lsRequest, Responses.Login loginInfo)
        {
            ValidateAmount(lsRequest.AmountBreakdown);

            // For a refund the requested amount leaves out the tip while the total keeps it: total
            // 1000 with tip 150 sends requestAmount 850 and totalAmount 1000.
            var req = new Requests.StartTransaction
            {
                cashierId = "cashierId",
                posTransactionId = lsRequest.TransactionId,
                currency = lsRequest.AmountBreakdown.CurrencyCode.ToString(),
                requestAmount = (int)lsRequest.AmountBreakdown.TotalAmount - (int)lsRequest.AmountBreakdown.TipAmount,
                totalAmount = (int)lsRequest.AmountBreakdown.TotalAmount,
                transactionType = "refund",
            };

            // The original id is set only when one is given. An empty id is skipped here, and a
            // non-numeric one makes IdToInt throw.
            if(lsRequest.OriginalIds != null && !string.IsNullOrEmpty(lsRequest.OriginalIds.EFTTransactionId))
            {
                req.originalTransactionId = IdToInt(lsRequest.OriginalIds.EFTTransactionId);
            }

            // Set after the initializer, so every refund goes out with tip prompting off.
            req.promptTip = false;

            return await StartBasicTransactionAsync(req, loginInfo);
        }

        /*======================================================================================*/

        public async Task<IRestResponse> StartVoidTransactionAsync(VoidRequest lsRequest, Responses.Login loginInfo)
        {
            ValidateAmount(lsRequest.AmountBreakdown);

            CheckSettings();
            // A null or empty id becomes 0, and a non-numeric one throws EFTArgumentException
            // before any request is made.
            var transactionId = IdToInt(lsRequest.OriginalIds.EFTTransactionId);
            var termUrls = new RequestUrl(settingsService);
            var client = new RestClient(termUrls.Endpoint);
            // A reversal is a PUT to the transaction's state resource with the state value
            // Reversing in the query string.
            var request = new RestRequest(termUrls.Reverse(transactionId, "Reversing"), Method.PUT);

            // A missing or empty token triggers a full login before the first attempt.
            loginInfo = await CheckToken(loginInfo);
            client.Authenticator = new JwtAuthenticator(loginInfo.token);

            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // One retry with a refreshed token. A second 401 is returned like any other
                // response.
                response = await HandleUnauthorizedAsync(loginInfo, request, client);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Raw response from void: " + response.Content + " status code: " + response.StatusCode);
            // The status code is not checked here, so the caller has to judge success from the
            // returned response.
            return response;
        }

        /*======================================================================================*/
        public async Task<Details> PollAndGetResponseAsync(int transactionId, Responses.Login loginInfo)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "Getting Transaction Status for ID: " + transactionId);
            CheckSettings();
            var reqUrl = new RequestUrl(settingsService);
            var client = new RestClient(reqUrl.Endpoint);
            var request = new RestRequest(reqUrl.TransactionState(transactionId));
            loginInfo = await CheckToken(loginInfo);
            client.Authenticator = new JwtAuthenticator(loginInfo.token);
            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                response = await HandleUnauthorizedAsync(loginInfo, request, client);
            }

            // Anything other than 200 after the optional retry ends the call with FailedToConnect,
            // before polling starts.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not StartTransaction, response: " + response.Content);
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Failed to Start Transaction");
            }

            // Poll reuses this state request and client, so an authenticator swapped during
            // polling also covers the later details request made on the same client.
            await Poll(response.Content, request, client);

            _pluginLogger.Log(LoggingLevel.INFO, "Transaction done, calling transaction details");

            request = new RestRequest(reqUrl.TransactionDetails(transactionId));
            // The details request uses the timeout wrapper, unlike the state requests above.
            response = await ExecuteAsync(request, client);

            // The details status is not checked; an error body is deserialized as Details (its code
            // and message), which the callers report as an error. An empty body gives null.
            var details = JsonConvert.DeserializeObject<Details>(response.Content);
            _pluginLogger.Log(LoggingLevel.INFO, "Response: " + details?.ToString());
            return details;
        }
        /*======================================================================================*/

        private async Task Poll(string content, RestRequest request, RestClient client)
        {
            var transactionStatus = JsonConvert.DeserializeObject<TransactionStatus>(content);
            // A body that does not parse, or has no transactionState, is treated as an error
            // before the loop starts.
            if (transactionStatus?.transactionState == null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not get transaction status, response: " + content);
                throw new EAException(EAException.EAErrorCode.Unknown, "Failed to get transaction status");
            }
            string prevContent = string.Empty;
            // A single delay raced against every poll. It is replaced only when the response body
            // changes, so it limits the time spent without progress rather than the total time.
            Task timeoutTask = Task.Delay(timeout);
            while (transactionStatus.transactionState.state == "Pending") {
                var httpTask = client.ExecuteAsync(request);

                // Losing the race throws ConnectionTimeout. The HTTP task is then only no longer
                // awaited; it is not cancelled.
                if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side in polling");
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
                }

                var tsResponse = await httpTask;
                if (tsResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // With null login info RefreshToken falls back to a full login, and the new
                    // authenticator stays on the client for later polls.
                    tsResponse = await HandleUnauthorizedAsync(null, request, client);
                }
                // A non-200 status is mapped to null so that it hits the same error path as an
                // unparsable body.
                transactionStatus = tsResponse.StatusCode == HttpStatusCode.OK ? JsonConvert.DeserializeObject<TransactionStatus>(tsResponse.Content) : null;
                if (transactionStatus?.transactionState == null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Could not get transaction status, response: " + tsResponse.StatusCode + ": " + tsResponse.Content);
                    throw new EAException(EAException.EAErrorCode.Unknown, "Failed to get transaction status");
                }
               
                // Example with a 30 s timeout: if the body changes every 10 s, the window keeps
                // restarting and polling goes on, while 30 s of identical bodies ends it with a
                // timeout.
                if (prevContent != tsResponse.Content)
                {
                    timeoutTask = Task.Delay(timeout);
                    _pluginLogger.Log(LoggingLevel.INFO, "Polling the terminal, response: " + tsResponse.Content);
                }

                prevContent = tsResponse.Content;

                // This pause is not raced against the timeout, but the next poll is.
                await Task.Delay(300); // some delay before polling again
            }
        }

        /*======================================================================================*/

        private async Task<Details> StartBasicTransactionAsync(Requests.StartTransaction requestBody, Responses.Login loginInfo)
        {
            CheckSettings();
            var termUrls = new RequestUrl(settingsService);
            var client = new RestClient(termUrls.Endpoint);
            var request = new RestRequest(termUrls.StartTransaction, Method.POST);
            loginInfo = await CheckToken(loginInfo);
            client.Authenticator = new JwtAuthenticator(loginInfo.token);
            request.AddHeader("Content-type", "application/json");
            request.AddJsonBody(requestBody);
            var response = await client.ExecuteAsync(request);

            // The refresh happens inline here, but it behaves the same as HandleUnauthorizedAsync:
            // one retry with a renewed token.
            if (response.StatusCode == HttpStatusCode.Unauthorized) {
                loginInfo = await RefreshToken(loginInfo);
                client.Authenticator = new JwtAuthenticator(loginInfo.token);
                response = await client.ExecuteAsync(request);
            }

            if (response.StatusCode == HttpStatusCode.OK)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Response from StartTransaction: " + response.Content);
                var trans = JsonConvert.DeserializeObject<Responses.StartTransaction>(response.Content);
                // The possibly refreshed login info is passed on, so polling starts with the token
                // that just worked.
                return await PollAndGetResponseAsync(trans.transactionDetails.transactionId, loginInfo);
            } else {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not StartTransaction, response: " + response.Content);
                // The error body is read even for statuses without a JSON body. A null result from
                // an empty body gets its own exception that carries the status code.
                var error = JsonConvert.DeserializeObject<Error>(response.Content);
                if (error == null)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Response: " + response.StatusCode + ": " + response.Content);
                    throw new EAException(EAException.EAErrorCode.Unknown, response.StatusCode + ": Unable to parse error response, see log for more information");
                }

                // HandleError returns the exception rather than throwing it, so the throw happens
                // here.
                throw HandleError(error);
            }
        }

        /// <summary>
        /// Races the request against a fresh delay of the configured timeout and throws
        /// ConnectionTimeout if the delay finishes first. Otherwise it returns the response
        /// whatever its status.
        /// </summary>
        private async Task<IRestResponse> ExecuteAsync(RestRequest restRequest, RestClient client) 
        {
            var httpTask = client.ExecuteAsync(restRequest);
            var timeoutTask = Task.Delay(timeout);
            if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask) {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }
            return await httpTask;
        }

        /// <summary>
        /// Renews the token, puts it on the client and repeats the request once. The result is
        /// returned unchecked, so a second 401 passes through.
        /// </summary>
        private async Task<IRestResponse> HandleUnauthorizedAsync(Responses.Login loginInfo, RestRequest request, RestClient client) 
        {
            loginInfo = await RefreshToken(loginInfo);
            client.Authenticator = new JwtAuthenticator(loginInfo.token);
            return await client.ExecuteAsync(request);
        }
        /// <summary>
        /// Each of the total, tip and cashback amounts must be non-negative and within the uint
        /// range. The first check that fails throws.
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
        /// Turns the external transaction id into the numeric id used in terminal URLs: null or
        /// empty gives 0, digits parse normally, and anything else is logged and rejected as
        /// NotSupported.
        /// </summary>
        private int IdToInt(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return 0;
            }

            if (!int.TryParse(id, out var transactionId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not parse EFTTransaction id to int, EFTID: " + id);
                throw new EFTArgumentException(EFTException.EFTErrorCode.NotSupported,
                    ParamName.EFTTransactionId, "EFTTransactionId must be a valid number");
            }
            return transactionId;
        }

        /// <summary>
        /// Maps a terminal error code to the exception the caller throws. Some cases pass on the
        /// terminal's message and others replace it with a fixed text; the cases split into EFT
        /// errors and EA errors.
        /// </summary>
        private EngineException HandleError(Error error)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "Code: " + error.code + "\n Message: " + error.message);
            switch (error.code)
            {
                case 23: //SYSTEM_PROCESSING
                    return new EFTException(EFTException.EFTErrorCode.InvalidOperation, error.message);
                case 24: //DUPLICATE_POS_TRANSACTION
                    return new EFTException(EFTException.EFTErrorCode.InvalidOperation, error.message);
                case 26: //INVALID_POS_TRANSACTION_ID
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Unable to process the request");
                case 27: //NO_OPEN_SYSTEM
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Unable to process the request");
                case 28: //CLOSED_SYSTEM
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Unable to process the request");
                case 32: //NOT_AUTHORIZED
                    return new EAException(EAException.EAErrorCode.Authentication, "Could not authenticate");
                case 33: //INVALID_TRANSACTION_TYPE
                    return new EFTException(EFTException.EFTErrorCode.NotSupported, error.message);
                case 50: //NETWORK_UNAVAILABLE
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                case 61: //DEVICE_NOT_RESPONDING
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                case 62: //TERMINAL_INTERNAL_ERROR
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                case 100: //NOT_LOGGED_IN
                    return new EAException(EAException.EAErrorCode.ConnectionInterupted, error.message);
                case 101: //TRANSACTION_TIMEOUT
                    return new EFTException(EFTException.EFTErrorCode.Timeout, error.message);
                case 102: //OPERATION_TIMEOUT
                    return new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
                case 108: //NOT_AUTHENTICATED
                    return new EAException(EAException.EAErrorCode.Authentication, error.message);
                case 111: //DECLINED_SIGNATURE
                    return new EFTException(EFTException.EFTErrorCode.CardError, error.message);
                case 119: //CARD_READ_ERROR
                    return new EFTException(EFTException.EFTErrorCode.Timeout, error.message);
                case 120: //TRANSACTION_REJECTED_DEVICE
                    return new EFTException(EFTException.EFTErrorCode.CardError, error.message);
                case 121: //TRANSACTION_REJECTED_SYSTEM
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                case 122: //INVALID_PAYMENT_DEVICE
                    return new EAException(EAException.EAErrorCode.Authentication, error.message);
                case 126: //NO_TERMINAL_CONFIGURED
                    return new EAException(EAException.EAErrorCode.MissingInformation, error.message);
                case 146: //DEVICE_BUSY
                    return new EAException(EAException.EAErrorCode.DeviceIsBusy, error.message);
                case 148: //INVALID_USER_CREDENTIALS
                    return new EAException(EAException.EAErrorCode.Authentication, "Could not authenticate");
                case 149: //CURRENTLY_PERFORMING_OPERATION
                    return new EAException(EAException.EAErrorCode.DeviceIsBusy, "Terminal is busy");
                case 152: //AMOUNT_CHANGED_MISMATCH
                    return new EFTException(EFTException.EFTErrorCode.RequestArgumentError, error.message);
                case 156: //COULD_NOT_PARSE_REQUEST
                    return new EAException(EAException.EAErrorCode.DeviceIsBusy, error.message);
                case 169: //CERTIFICATE_ERROR
                    return new EAException(EAException.EAErrorCode.MissingInformation, error.message);
                case 176: //ORIGINAL_NOT_FOUND
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                case 177: //ORIGINAL_NOT_MATCH
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                case 178: //ORIGINAL_ALREADY_VOIDED
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                case 200: //UNKNOWN
                    return new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, error.message);
                // Codes not listed above are logged and become an EFT Unknown error that carries
                // the terminal's message.
                default:
                    _pluginLogger.Log(LoggingLevel.ERROR, "Unknown error code");
                    return new EFTException(EFTException.EFTErrorCode.Unknown, error.message);
            }
        }

        /// <summary>
        /// Gets a new token from the refresh endpoint using the stored refresh token. With no login
        /// info or a null token it performs a full login instead.
        /// </summary>
        private async Task<Responses.Login> RefreshToken(Responses.Login loginInfo)
        {
            if (loginInfo == null || loginInfo.token == null)
            {
                return await LoginAsync();
            }

            var reqUrl = new RequestUrl(settingsService);

            var client = new RestClient(reqUrl.AuthEndpoint);
            var request = new RestRequest(reqUrl.RefreshToken, Method.POST);
            var refresh = new Refresh
            {
                refreshToken = loginInfo.refreshToken,
            };
            request.AddHeader("Content-type", "application/json");
            request.AddJsonBody(refresh);

            // Sent without the timeout wrapper, and on success the connection status is left as it
            // was.
            var response = await client.ExecuteAsync(request);

            if (response.StatusCode == HttpStatusCode.OK) {
                _pluginLogger.Log(LoggingLevel.INFO, "Response from Log(): " + response.StatusCode);
                return JsonConvert.DeserializeObject<Responses.Login>(response.Content);
            }
            _pluginLogger.Log(LoggingLevel.ERROR, "Could not login, response: " + response.Content);

            // The response body is included in the exception message as well as in the log.
            throw new EAException(EAException.EAErrorCode.FailedToConnect, "Failed to login: " + response.Content);
        }

        /// <summary>
        /// Returns the given login info unchanged unless it is null or its token is null or empty,
        /// in which case it logs in. It does not check whether the token has expired; a 401 later
        /// handles that.
        /// </summary>
        private async Task<Responses.Login> CheckToken(Responses.Login loginInfo)
        {
            if (loginInfo == null || string.IsNullOrEmpty(loginInfo.token))
            {
                return await LoginAsync();
            }

            return loginInfo;
        }

        /// <summary>
        /// Reads the three credential settings afresh on each call and throws MissingInformation
        /// for the first empty one, checking in the order application id, user name, password.
        /// </summary>
        private void CheckSettings()
        {
            var appId = settingsService.GetValueString(SettingType.ApplicationID);
            var userName = settingsService.GetValueString(SettingType.UserName);
            var pass = settingsService.GetValueString(SettingType.Password);

            if (string.IsNullOrEmpty(appId))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Application ID is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Application ID is empty, please check your settings");
            }

            if (string.IsNullOrEmpty(userName))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "User name is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "User name is empty, please check your settings");
            }

            if (string.IsNullOrEmpty(pass))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Password is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Password is empty, please check your settings");
            }
        }
    }
}
