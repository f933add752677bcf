/*
 * Talks to the payment service's REST API for one plugin instance: it creates payments, cancels
 * them and polls a payment until it settles. Every call goes through MakeRestRequest, which adds
 * the key header, sends the JSON body built by the JSON service and turns any status other than
 * 200 or 202 into an EAException. PollPaymentResult repeats GetPollRequest until it sees a final
 * status or the configured timeout passes. On timeout it posts a cancel and polls once more.
 * Status changes seen while polling are raised through ProgressUpdateEvent, which EFT forwards to
 * the host.
 */
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using MelveDex.Plugin.Blikk.COM.Responses;
using MelveDex.Plugin.Blikk.Requests;
using MelveDex.Plugin.Blikk.Services;
using RestSharp;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Plugin.Blikk.Services.JsonService;
using System.Diagnostics;

namespace MelveDex.Plugin.Blikk
{
    internal class DAL : IDAL
    {
        private readonly IRestClient _client;
        private readonly IPluginLogger _pluginLogger;
        private readonly IRequestHandler _requestHandler;
        private readonly IResponseHandler _responseHandler;
        private readonly IJsonService _jsonService;
        private readonly ISettingsService _settingService;

        /// <summary>
        /// The key and POS id are read once at construction, so later setting changes reach only a
        /// newly built DAL.
        /// </summary>
        private readonly string _apiKey;
        private readonly string _posId;
        /// <summary>
        /// Starts at 30, but the constructor always overwrites it with the TimeoutValue setting, in
        /// seconds.
        /// </summary>
        private int _timeout = 30;

        private const string CREATE_PAYMENT_ENDPOINT = "/v2/payments";
        private const string GET_PAYMENT_ENDPOINT = "/v2/payments/{id}";
        private const string CANCEL_PAYMENT_ENDPOINT = "/payments/{id}/cancel";
        private const string API_KEY_HEADER = "Api-Key";
        private const string POS_ID_HEADER = "Pos-Id";

        /// <summary>
        /// Raised from ShowStatus only when a polled status differs from the previous poll; EFT
        /// subscribes and republishes the text.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdateEvent;

        public DAL(ISettingsService settingsService, IRestClient client, IPluginLogger pluginLogger, IRequestHandler requestHandler, IResponseHandler responseHandler, IJsonService jsonService)
        {
            _settingService = settingsService;
            _timeout = settingsService.GetValueInt(SettingType.TimeoutValue);
            _apiKey = settingsService.GetValueString(SettingType.ApiKey);
            _posId = settingsService.GetValueString(SettingType.POSId);
            _client = client;
            _pluginLogger = pluginLogger;
            _requestHandler = requestHandler;
            _responseHandler = responseHandler;
            _jsonService = jsonService;
        }

        /// <summary>
        /// Posts a new payment; MakeRestRequest adds the Pos-Id header only for this endpoint, and
        /// a non-success status throws before the response is logged.
        /// </summary>
        public async Task<IRestResponse> PostPaymentRequest(PaymentRequest paymentRequest)
        {
            var jsonBody = _jsonService.GenerateJsonBody(paymentRequest);
            var response = await MakeRestRequest(CREATE_PAYMENT_ENDPOINT, jsonBody, Method.POST);
            _pluginLogger.Log(LoggingLevel.DEBUG, "Payment post request response: " + response.Content);
            return response;
        }

        public async Task<IRestResponse> PostCancelRequest(CancelRequest cancelRequest)
        {
            var jsonBody = _jsonService.GenerateJsonBody(cancelRequest);
            // The payment id is substituted into the path, and the same request object is also
            // serialized as the body.
            var endpoint = CANCEL_PAYMENT_ENDPOINT.Replace("{id}", cancelRequest.Id);
            var response = await MakeRestRequest(endpoint, jsonBody, Method.POST);
            _pluginLogger.Log(LoggingLevel.DEBUG, "Cancel post request response: " + response.Content);
            return response;
        }

        /// <summary>
        /// Polls every 2 seconds until the status is SUCCESS, CANCELLED or REJECTED, or the timeout runs out.
        /// On timeout it cancels the payment and returns one final poll result, whatever its
        /// status.
        /// </summary>
        public async Task<PaymentResponse> PollPaymentResult(PaymentId pollRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Polling -> " + pollRequest.Id);
            var requestBody = _jsonService.GenerateJsonBody(pollRequest);
            _pluginLogger.Log(LoggingLevel.DEBUG, "Request: " + requestBody);
            int timeoutPOS = _settingService.GetValueInt(SettingType.TimeoutValue);
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutPOS)))
            {
                // CancelAfter replaces the schedule set by the constructor, so the deadline counts
                // from here and uses the value cached at construction; with a setting of 60 the
                // loop stops about 60 seconds after this line.
                cts.CancelAfter(TimeSpan.FromSeconds(_timeout));
                var response = new PaymentResponse();
                string lastStatus = null;
                var stopwatch = Stopwatch.StartNew();
                // The token is checked only before each iteration, and the 2-second delay is not
                // tied to it, so a poll that starts just before the deadline finishes after it; a
                // 30-second timeout allows at most about 15 polls.
                while (!cts.IsCancellationRequested)
                {
                    await Task.Delay(2000);
                    response = await GetPollRequest(pollRequest);
                    // Logging and progress messages fire only on a change, so a status that stays
                    // PENDING over many polls produces one message.
                    if (response.Status != lastStatus)
                    {
                        _pluginLogger.Log(LoggingLevel.TRACE, $"Polling for {stopwatch.ElapsedMilliseconds / 1000} seconds. Status Code: {response.Status}");
                        ShowStatus(response.Status);
                        lastStatus = response.Status;
                    }
                    // Unknown statuses do not end the loop. They keep polling until the timeout.
                    if (response.Status == "SUCCESS" || response.Status == "CANCELLED" || response.Status == "REJECTED")
                    {
                        return response;
                    }
                }

                // Reached only on timeout; the cancel response is not inspected, but a failed
                // cancel request throws out of this method before the final poll.
                _pluginLogger.Log(LoggingLevel.INFO, "Canceling payment - MelveDex Timeout");
                var cancelRequest = _requestHandler.CreateCancelRequest(pollRequest.Id, "MelveDex Timeout");
                await PostCancelRequest(cancelRequest);
                var finalResponse = await GetPollRequest(pollRequest);
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Final response: {finalResponse}");
                return finalResponse;
            }
        }

        /// <summary>
        /// Fetches one snapshot of the payment and hands the raw response to ResponseHandler, which
        /// unwraps the Data member of the JSON envelope.
        /// </summary>
        public async Task<PaymentResponse> GetPollRequest(PaymentId pollRequest)
        {
            var endpoint = GET_PAYMENT_ENDPOINT.Replace("{id}", pollRequest.Id);
            var requestBody = _jsonService.GenerateJsonBody(pollRequest);
            var requestData = await MakeRestRequest(endpoint, requestBody, Method.GET);
            return _responseHandler.ProcessPollResponse(requestData);
        }

        internal async Task<IRestResponse> MakeRestRequest(string endpoint, string jsonBody, Method method)
        {
            var request = new RestRequest(endpoint, method);
            request.AddHeader(API_KEY_HEADER, _apiKey);
            // Matched by exact string, so only the create-payment path gets the POS header; a path
            // with a substituted id never equals it.
            if (endpoint == CREATE_PAYMENT_ENDPOINT) { request.AddHeader(POS_ID_HEADER, _posId); }
            request.AddJsonBody(jsonBody);
            var response = await ExecuteAsync(request);
            // Only 200 and 202 pass; any other code, such as 201 or 404, logs the error text and
            // content and throws a CommunicationFailure EAException.
            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Accepted)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Response error message: " + response.ErrorMessage);
                _pluginLogger.Log(LoggingLevel.ERROR, "Response error content: " + response.Content);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Failed to complete rest request:" + response.ErrorMessage);
            }
            return response;
        }

        internal async Task<IRestResponse> ExecuteAsync(IRestRequest request)
        {
            // The task is started first and Result waits for it so the content and status code can
            // be logged; the await below then returns the same completed response.
            var response = _client.ExecuteAsync(request);
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Response: {response.Result.Content}, {response.Result.StatusCode}");
            return await response;
        }
        
        private void ShowStatus(string status)
        {
            // Groups raw statuses into the text sent to the host, one message per group; unknown
            // or null statuses fall to the default text.
            switch (status)
            {
                case "DRAFT":
                    ProgressUpdateEvent?.Invoke("Skannaðu Blikk QR kóðann til að ganga frá greiðslu");
                    break;
                case "PENDING":
                case "SCA_REQUIRED":
                case "SCA_COMPLETE":
                    ProgressUpdateEvent?.Invoke("Beðið eftir heimild…");
                    break;
                case "CANCELLED":
                case "REJECTED":
                    ProgressUpdateEvent?.Invoke("Villa við greiðslu");
                    break;
                case "SUCCESS":
                    ProgressUpdateEvent?.Invoke("Greiðsla tókst");
                    break;
                default:
                    ProgressUpdateEvent?.Invoke("Villa");
                    break;
            }
        }
    }
}
