/*
 * Wraps the RapydCloudLink REST API for the plugin: registering a terminal and polling for its
 * device token, posting sale, refund, void, cancel and pre-auth requests, and polling a
 * transaction until the terminal reports a final state. Each request gets the API key header from
 * settings and runs through ExecuteAsync, which races the HTTP call against the TimeoutValue
 * setting. Requests built by MakeRequest are also passed to ValidateStatusCode, so their callers
 * get either a 200/202 response or an EAException. Pairing needs RegisterTerminal to run before
 * FetchDeviceToken, which waits for the token the registration produces.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RapydCloudLink.Requests;
using MelveDex.Plugin.RapydCloudLink.Responses;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.RapydCloudLink
{
    /// <summary>
    /// Holds no per-call state; every method reads the API key, serial number and timing values
    /// from the settings service at call time, so changed settings apply to the next request.
    /// </summary>
    internal class DAL : IDAL
    {
        private readonly IRestClient _client;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IResponseHandler _responseHandler;

        private const string API_KEY_HEADER = "x-api-key";

        private const string SALE_ENDPOINT = "/poll/sale";
        private const string REFUND_ENDPOINT = "/poll/refund";
        private const string VOID_ENDPOINT = "/poll/void";
        private const string CANCEL_ENDPOINT = "/poll/cancel";
        private const string PRE_AUTH_ENDPOINT = "/poll/preauth";
        private const string POLL_ENDPOINT = "/poll/terminalresponse";
        private const string REGISTER_ENDPOINT = "/poll/register";
        private const string DEVICE_TOKEN_ENDPOINT = "/poll/devicetoken";

        public event EFTProgressUpdate DalProgressUpdate;

        public DAL(ISettingsService settingsService, IPluginLogger pluginLogger, IResponseHandler responseHandler,
            IRestClient restClient)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _client = restClient;
            _responseHandler = responseHandler;
        }

        /// <summary>
        /// Posts the configured serial number to the register endpoint; the reply is not passed to
        /// ValidateStatusCode, so a non-OK status comes back to the caller instead of being thrown,
        /// while a timeout in ExecuteAsync still throws.
        /// </summary>
        public async Task<IRestResponse> RegisterTerminal()
        {
            var deviceId = _settingsService.GetValueString(SettingType.SerialNumber);
            var request = new RestRequest(REGISTER_ENDPOINT, Method.POST);
            request.AddHeader(API_KEY_HEADER, _settingsService.GetValueString(SettingType.ApiKey));
            var deviceTokenRequest = new RegisterRequest
            {
                SerialNumber = deviceId
            };
            var requestJson = JsonConvert.SerializeObject(deviceTokenRequest);
            request.AddJsonBody(requestJson);
            return await ExecuteAsync(request, _client);
        }

        /// <summary>
        /// Polls the token endpoint for this serial number until a 200 OK arrives or 60 seconds
        /// pass, then returns the parsed token or an empty string; any other status just leads to
        /// another try.
        /// </summary>
        public async Task<string> FetchDeviceToken()
        {
            var deviceId = _settingsService.GetValueString(SettingType.SerialNumber);
            var request = new RestRequest($"{DEVICE_TOKEN_ENDPOINT}/{deviceId}", Method.GET);
            request.AddHeader(API_KEY_HEADER, _settingsService.GetValueString(SettingType.ApiKey));

            using var cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromSeconds(60));
            IRestResponse response;
            while (!cts.Token.IsCancellationRequested)
            {
                // The one-second wait comes before every call, including the first, so a token
                // that is ready on the third call is returned after about three seconds plus
                // request time.
                await Task.Delay(1000);
                response = await ExecuteAsync(request, _client);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var tokenResponse = _responseHandler.ParseTokenResponse(response);
                    return tokenResponse.DeviceToken;
                }
            }

            //Timed out if we reach here
            return "";
        }

	    public async Task<IRestResponse> SendSaleRequest(TransactionRequest request)
        {
            return await MakePostRequest(request, SALE_ENDPOINT);
        }

        public async Task<IRestResponse> SendRefundRequest(TransactionRequest request)
        {
            return await MakePostRequest(request, REFUND_ENDPOINT);
        }

        public async Task<IRestResponse> SendVoidRequest(TransactionRequest request)
        {
            return await MakePostRequest(request, VOID_ENDPOINT);
        }

        public async Task<IRestResponse> SendCancelRequest(TransactionRequest request)
        {
            return await MakePostRequest(request, CANCEL_ENDPOINT);
        }

        public async Task<IRestResponse> SendPreAuthRequest(TransactionRequest request)
        {
            return await MakePostRequest(request, PRE_AUTH_ENDPOINT);
        }

        /// <summary>
        /// Both the GET and POST variants serialize the request object as a JSON body; the only
        /// difference is the HTTP method.
        /// </summary>
        public async Task<IRestResponse> MakeGetRequest(ICloudLinkRequest transactionRequest, string endpoint = "")
        {
            return await MakeRequest(transactionRequest, Method.GET, endpoint);
        }

        public async Task<IRestResponse> MakePostRequest(ICloudLinkRequest transactionRequest, string endpoint = "")
        {
            return await MakeRequest(transactionRequest, Method.POST, endpoint);
        }

        /// <summary>
        /// Builds a request for the given endpoint, serializes the object without its null
        /// properties, sends it and rejects any status other than 200 or 202, so callers only ever
        /// see successful responses.
        /// </summary>
        public async Task<IRestResponse> MakeRequest(ICloudLinkRequest transactionRequest, Method method, string endpoint)
        {
	        var request = new RestRequest(endpoint, method);

	        request.AddHeader(API_KEY_HEADER, _settingsService.GetValueString(SettingType.ApiKey));

            var serializerSettings = new JsonSerializerSettings()
            {
	            NullValueHandling = NullValueHandling.Ignore	//essential, even if it accepts nullable data
			};

            var requestJson = JsonConvert.SerializeObject(transactionRequest, serializerSettings);

            request.AddJsonBody(requestJson);

            var requestResponse = await ExecuteAsync(request, _client);

            // Runs before the response is returned, so a 404, 400, 408, 401 or any other
            // non-success status surfaces as an EAException instead of a response.
            ValidateStatusCode(requestResponse);

            return requestResponse;
        }

        /// <summary>
        /// Maps HTTP failures to EAException codes and logs each one; 200 and 202 are the only
        /// statuses that return normally.
        /// </summary>
        private void ValidateStatusCode(IRestResponse requestResponse)
        {
	        if (requestResponse.StatusCode == HttpStatusCode.OK || 
	            requestResponse.StatusCode == HttpStatusCode.Accepted)
	        {
		        return;
	        }

	        // For example, a 404 is logged and thrown as TerminalNotFound with the response body
	        // in the message, while a 500 falls through to the default case and becomes Unknown.
	        switch (requestResponse.StatusCode)
	        {
		        case HttpStatusCode.NotFound:
			        _pluginLogger.Log(LoggingLevel.ERROR, $"Not Found: {requestResponse.StatusCode}");
			        throw new EAException(EAException.EAErrorCode.TerminalNotFound,
				        $"Terminal Not Found: {requestResponse.Content}");

		        case HttpStatusCode.BadRequest:
			        _pluginLogger.Log(LoggingLevel.ERROR, $"Bad Request: {requestResponse.StatusCode}");
			        throw new EAException(EAException.EAErrorCode.MissingInformation,
				        $"Bad Request: {requestResponse.Content}");

		        case HttpStatusCode.RequestTimeout:
			        _pluginLogger.Log(LoggingLevel.ERROR, $"Request timed out: {requestResponse.Content}");
			        throw new EAException(EAException.EAErrorCode.ConnectionTimeout, $"Request timed out: {requestResponse.Content}");

		        case HttpStatusCode.Unauthorized:
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Unauthorized: {requestResponse.Content}");
                    throw new EAException(EAException.EAErrorCode.Authentication, $"Unauthorized: {requestResponse.Content}");

                default:
			        _pluginLogger.Log(LoggingLevel.ERROR, $"Unknown exception: {requestResponse.Content}");
			        throw new EAException(EAException.EAErrorCode.Unknown, $"Unknown exception: {requestResponse.Content}");
	        }
        }

        /// <summary>
        /// Logs the poll id, delegates the loop to QueryPollAsync and logs the result it returns.
        /// </summary>
        public async Task<QueryResponse> PollTransactionResult(QueryOrder queryOrderObject)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Getting transaction status for polling ID: " + queryOrderObject.PollId);

            var response = await QueryPollAsync(queryOrderObject);

            _pluginLogger.Log(LoggingLevel.DEBUG, $"Polling Result: {response}");

            return response;
        }

        /// <summary>
        /// Initiate query loop, until the terminal has completed/voided/cancelled the transaction or reported an error.
        /// If terminal processing a transaction longer than the value of <see cref="SettingType.Setting_TransactionTimeout"/>, stop the loop and return the result of one last poll.
        /// </summary>
        ///<param name="queryOrder">The query order object with null value property will be ignored when serializing.</param>
        private async Task<QueryResponse> QueryPollAsync(QueryOrder queryOrder)
        {
            var pollEndpoint = CreatePollEndpoint(queryOrder.PollId);
            using var cts = new CancellationTokenSource();
            // TimeoutValue is read as seconds and bounds the whole loop; the same setting also
            // bounds each single HTTP call in ExecuteAsync.
            cts.CancelAfter(TimeSpan.FromSeconds(_settingsService.GetValueInt(SettingType.TimeoutValue)));

            var queryResponse = new QueryResponse();

            while (!cts.Token.IsCancellationRequested)
            {
	            // DelayValue is passed as milliseconds; with TimeoutValue 120 and DelayValue 2000
	            // the loop makes at most about 60 polls, fewer once request time is counted.
	            await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue));

	            // MakeGetRequest validates the status code, so an error reply ends polling with an
	            // exception rather than another iteration.
	            var rapydResponse = await MakeGetRequest(queryOrder, pollEndpoint);

	            queryResponse = _responseHandler.ParseQueryResponse(rapydResponse);

	            // An unset event type or TERMINAL_BUSY means the transaction is still in progress;
	            // any event type not handled here is also skipped silently and polling continues.
	            if (queryResponse.EventType == default(EventType) ||
	                queryResponse.EventType == EventType.TERMINAL_BUSY)
	            {
		            _pluginLogger.Log(LoggingLevel.TRACE, $"Polling status: {queryResponse.EventType}");
	            }

	            /* Terminal has already processed the transaction or encountered an error during polling e.g. Screen Timeout, Terminal did not respond */
	            else if (queryResponse.EventType == EventType.SALE_COMPLETED ||
	                     queryResponse.EventType == EventType.TERMINAL_ERROR ||
	                     queryResponse.EventType == EventType.SALE_CANCELLED ||
                         queryResponse.EventType == EventType.SALE_VOIDED)
	            {
		            _pluginLogger.Log(LoggingLevel.DEBUG, $"Transaction status: {queryResponse.EventType}");
		            return queryResponse;
	            }
            }

            //Transaction timed out
            {
                // After the deadline one more poll is made, and its parsed result is returned
                // whatever its event type, so callers must check the event type themselves.
                var rapydResponse = await MakeGetRequest(queryOrder, pollEndpoint);

                //parse the last poll call
                queryResponse = _responseHandler.ParseQueryResponse(rapydResponse);

                _pluginLogger.Log(LoggingLevel.DEBUG, $"Transaction status: {queryResponse.EventType}");
                return queryResponse;
            }
        }

        /// <summary>
        /// The HTTP task is raced against a delay of TimeoutValue seconds; if the delay finishes
        /// first a ConnectionTimeout EAException is thrown, otherwise the HTTP response is awaited
        /// and returned.
        /// </summary>
        private async Task<IRestResponse> ExecuteAsync(IRestRequest request, IRestClient client)
        {
            var httpTask = client.ExecuteAsync(request);
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(_settingsService.GetValueInt(SettingType.TimeoutValue)));

            if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            return await httpTask;
        }

        /// <summary>
        /// For a poll id of "abc" this gives "/poll/terminalresponse/abc".
        /// </summary>
        private string CreatePollEndpoint(string pollid)
        {
	        return $"{POLL_ENDPOINT}/{pollid}";
        }
    }
}
