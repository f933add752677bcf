/*
 * Sends PrisaRex request objects as JSON POST bodies through the injected RestSharp client and
 * returns the raw responses. It throws EAException when a call takes too long or does not return
 * HTTP 200. The three Post*Async methods differ only in which response they log, and all of them
 * go through MakePostRequest, which serializes the body, posts it via ExecuteAsync and checks the
 * status. PollTransactionResult sends one prebuilt QueryOrder again and again until the parsed
 * status is neither 0 nor 9, or until a deadline taken from settings passes. The status from each
 * poll response is turned into text and raised through DalProgressUpdate.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PrisaRex.Requests;
using MelveDex.Plugin.PrisaRex.Services;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace MelveDex.Plugin.PrisaRex
{
    internal class DAL : IDAL
    {
        private readonly IRestClient _client;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IResponseHandler _responseHandler;
        /// <summary>
        /// Seconds added to the PollingTimeout setting, both for the overall polling deadline and
        /// for the wait on each single HTTP call; with PollingTimeout 60 each limit is 64 seconds.
        /// </summary>
        private const int POLLING_TIME_BUFFER = 4; //Seconds

        /// <summary>
        /// Raised with a status text after each poll response that carries a transaction status;
        /// see PublishTransactionStatus.
        /// </summary>
        public event EFTPublishProgress DalProgressUpdate;

        public DAL(ISettingsService settingsService,
                   IPluginLogger pluginLogger,
                   IRestClient restClient,
                   IResponseHandler responseHandler)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _client = restClient;
            _responseHandler = responseHandler;
        }

        public async Task<IRestResponse> PostTransactionRequestAsync(StartTransaction requestBody)
        {
            var result = await MakePostRequest(requestBody);

            _pluginLogger.Log(LoggingLevel.TRACE, "Response from StartTransaction: " + result.Content);

            return result;
        }

        /// <summary>
        /// logRequest controls logging of the serialized request body inside MakePostRequest and
        /// logQuery controls logging of the response here; polling passes false for both to keep
        /// repeated queries out of the trace log.
        /// </summary>
        public async Task<IRestResponse> PostQueryOrderRequestAsync(QueryOrder requestBody, bool logQuery = true, bool logRequest = true)
        {
            var result = await MakePostRequest(requestBody, logRequest);

            if(logQuery)
                _pluginLogger.Log(LoggingLevel.TRACE, "Response from QueryOrder: " + result.Content);

            return result;
        }

        public async Task<IRestResponse> PostReportRequestAsync(Report requestBody)
        {
            var result = await MakePostRequest(requestBody);

            _pluginLogger.Log(LoggingLevel.TRACE, "Response from Report: " + result.Content);

            return result;
        }

        public async Task<IRestResponse> MakePostRequest(IPrisaRexBaseRequest requestBody, bool logRequest = true)
        {
            // An empty resource means the request goes to the base URL configured on the injected
            // client; the operation is chosen by the Method field inside the body.
            var restRequest = new RestRequest("", Method.POST);
            
            // Null properties are dropped from the body, and decimals go through DecimalConverter
            // so whole amounts are written without a fractional part.
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                Converters = new List<JsonConverter>() { new DecimalConverter() }
            };
            var requestJson = JsonConvert.SerializeObject(requestBody, settings);
            if(logRequest)
                _pluginLogger.Log(LoggingLevel.TRACE, "Request Body: " + requestJson);

            restRequest.AddJsonBody(requestJson);

            var result = await ExecuteAsync(restRequest, _client);

            // Any status other than 200, including other 2xx codes, counts as failure and the
            // exception carries the response content; a local timeout never reaches this check
            // because ExecuteAsync throws ConnectionTimeout first.
            if (result.StatusCode != HttpStatusCode.OK)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not complete post request: " + result.Content);

                throw new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, "Failed to complete post request:" + result.Content);
            }

            return result;
        }

        /// <summary>
        /// Only queryOrder drives the polling; transactionNumber appears only in the log line.
        /// </summary>
        public async Task<Responses.QueryOrder> PollTransactionResult(string transactionNumber, TransactionType type, QueryOrder queryOrder)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Getting Transaction Status for ID: " + transactionNumber);
            Responses.QueryOrder queryResult = null;
            
            queryResult = await QueryPollAsync(queryOrder);

            _pluginLogger.Log(LoggingLevel.TRACE, "Polling Result: " + queryResult);

            return queryResult;
        }

        private async Task<Responses.QueryOrder> QueryPollAsync(QueryOrder queryOrder)
        {
            // The token is never passed to the delay or the HTTP call and is only checked at the
            // top of each pass, so a pass already under way finishes before the deadline stops the
            // loop.
            using (var cancelToken = new CancellationTokenSource())
            {
                //We wait the request timeout plus a buffer before cancelling the polling.
                cancelToken.CancelAfter(TimeSpan.FromSeconds(_settingsService.GetValueInt(SettingType.PollingTimeout) + POLLING_TIME_BUFFER));

                while (!cancelToken.Token.IsCancellationRequested)
                {
                    //We wait before sending off the request
                    await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue));

                    //We don't log every single query (for polling we know it will just be an in progress status)
                    var result = await PostQueryOrderRequestAsync(queryOrder, false, false);
                    var queryResult = _responseHandler.ParseQueryOrderPostResponse(result, false);

                    // Progress is published before the result code is checked, so listeners also
                    // see the status of responses that carry a non-zero code.
                    PublishTransactionStatus(queryResult.ParsedData.TransStatus);

                    // A non-zero code is not fatal here: it is logged and polling carries on until
                    // the deadline.
                    if (queryResult.Code != "0")
                    {
                        _pluginLogger.Log(LoggingLevel.WARNING, $"Warning in polling:\nCode: {queryResult.Code}\nMessage: {queryResult.Msg}");
                        continue;
                    }

                    // Status 0 or 9 keeps the loop going and any other status ends polling at
                    // once; for example code "0" with TransStatus 1 is returned on that pass.
                    if (queryResult.ParsedData.TransStatus != 0 &&
                        queryResult.ParsedData.TransStatus != 9)
                    {
                        _pluginLogger.Log(LoggingLevel.TRACE, "Transaction status (HAPPY PATH): " + queryResult.ParsedData.TransStatus);
                        return queryResult;
                    }
                }

                //Happens when the cancellation token triggers
                var timeoutResult = await PostQueryOrderRequestAsync(queryOrder, true, true); //We log this one to see why the transaction may have failed, since all polling attempts failed
                var queryTimeoutResult = _responseHandler.ParseQueryOrderPostResponse(timeoutResult, true);
                _pluginLogger.Log(LoggingLevel.TRACE, "Transaction status (UNHAPPY PATH): " + queryTimeoutResult.ParsedData.TransStatus);
                return queryTimeoutResult;
            }
        }

        private async Task<IRestResponse> ExecuteAsync(IRestRequest request, IRestClient client)
        {
            // The HTTP call gets no cancellation token, so when the timeout wins only the wait is
            // abandoned and the request task itself keeps running.
            var httpTask = client.ExecuteAsync(request, default(CancellationToken));
            var timeoutTask = Task.Delay(TimeSpan.FromSeconds(_settingsService.GetValueInt(SettingType.PollingTimeout) + POLLING_TIME_BUFFER));

            // Task.WhenAny yields whichever task completes first; if the delay finishes first the
            // caller gets ConnectionTimeout instead of a response.
            if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            return await httpTask;
        }

        private void PublishTransactionStatus(int? status)
        {
            // Responses without a status publish nothing.
            if (status == null) return;

            var statusString = _responseHandler.ParseTransactionStatus(status);

            // The null-conditional invoke lets this run with no subscribers attached.
            DalProgressUpdate?.Invoke(statusString);
        }
    }
}
