/*
 * Sends the plugin's REST requests to the payment terminal and turns the JSON replies into typed
 * responses. Every one-shot call goes through ExecuteRequestAsync, which pauses and rejects any
 * non-200 status before anything is parsed. Poll and GetConfirmAsync repeat the same request until
 * the terminal reports it is finished or confirmed. Both loops race each request against one
 * deadline built from the TimeoutValue setting. SendAndReceiveAsync also records the last
 * transaction id, which outlives single calls.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.SytaRen.GALVIVO.Responses;
using Newtonsoft.Json;
using RestSharp;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    /// <summary>
    /// One instance is shared by every caller that holds it, so LastTransactionId carries over
    /// between operations.
    /// </summary>
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// Polling deadline in milliseconds; the setting is read once, so later changes to it have
        /// no effect on this instance.
        /// </summary>
        private readonly int _timeout;

        internal Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            // The setting is in seconds. For example, a value of 30 gives 30000 ms for Task.Delay.
            _timeout = settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
        }

        public async Task<StartTransaction> SendAndReceiveAsync(IRestClient client, RestRequest restRequest)
        {
            var response = await ExecuteRequestAsync(client, restRequest);
            var startResult = JsonConvert.DeserializeObject<StartTransaction>(response.Content);
            // The id is replaced only when the reply parses and carries an id. If the previous id
            // was "A" and the reply has none, it stays "A".
            LastTransactionId = startResult?.TransactionId ?? LastTransactionId;
            return startResult;
        }

        public string LastTransactionId { get; private set; }

        public async Task<ResultResponse> GetResponseAsync(IRestClient client, RestRequest restRequest)
        {
            var response = await ExecuteRequestAsync(client, restRequest);
            var resultResult = JsonConvert.DeserializeObject<ResultResponse>(response.Content);
            // Any code other than exactly "OK" (ordinal, case-sensitive) is treated as a failure,
            // and the terminal's message becomes the exception text.
            if (resultResult.ResponseCode != "OK")
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in response: {resultResult.ResponseMessage}");
                throw new EAException(EAException.EAErrorCode.Unknown, resultResult.ResponseMessage);
            }
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Result response: {response.Content}");
            return resultResult;
        }

        public async Task Poll(RestRequest restRequest, IRestClient client)
        {
            // This first call bypasses ExecuteRequestAsync, so its status is checked here the same
            // way before the loop below starts.
            var response = await client.ExecuteAsync(restRequest);
            await Task.Delay(500);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, response.ErrorMessage);
                throw new EAException(EAException.EAErrorCode.Unknown, response.Content);
            }
            var statusResult = JsonConvert.DeserializeObject<StatusResponse>(response.Content);

            var prevContent = string.Empty;
            // The deadline is created once, before the loop, so it bounds the whole polling
            // session rather than each request. Slow replies plus the 300 ms pauses all count
            // against it.
            var timeoutTask = Task.Delay(_timeout);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var currentStatus = "";
                // The loop ends only on the exact status "Finished"; any other status, or none,
                // keeps polling until the deadline.
                while (currentStatus != "Finished")
                {
                    var httpTask = client.ExecuteAsync(restRequest);
                    // If the shared deadline completes first, polling stops with a communication
                    // failure. The pending request is not awaited.
                    if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side in polling");
                        throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Connection timed out");
                    }
                    response = await httpTask;
                    try
                    {
                        statusResult = JsonConvert.DeserializeObject<StatusResponse>(response.Content);
                        // A reply without a status keeps the last known one, so a partial reply
                        // does not reset progress.
                        currentStatus = statusResult.Status ?? currentStatus;
                    }
                    catch (JsonReaderException e)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Json error getting status: " + e.Message);
                    }

                    // Logs only when the body differs from the previous poll, so a terminal that
                    // repeats the same status does not flood the debug log.
                    if (prevContent != response.Content)
                    {
                        _pluginLogger.Log(LoggingLevel.DEBUG, "Polling the terminal, response: " + currentStatus);
                    }
                    prevContent = response.Content;
                    await Task.Delay(300);
                }
            }
        }

        public async Task<ConfirmResponse> GetConfirmAsync(IRestClient client, RestRequest restRequest)
        {
            var response = await ExecuteRequestAsync(client, restRequest);
            var confirmResponse = JsonConvert.DeserializeObject<ConfirmResponse>(response.Content);
            // Same single-deadline scheme as Poll: the timer starts after the first request and
            // covers every retry.
            var timeoutTask = Task.Delay(_timeout);
            // Retries until the terminal answers with IsConfirmed true. Unlike Poll, a reply that
            // fails to parse is not caught here.
            while (!confirmResponse.IsConfirmed)
            {
                var httpTask = client.ExecuteAsync(restRequest);
                if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side in polling");
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Connection timed out");
                }
                response = await httpTask;
                confirmResponse = JsonConvert.DeserializeObject<ConfirmResponse>(response.Content);
                await Task.Delay(300);
            }
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Confirm response: {response.Content}");
            return confirmResponse;
        }

        public async Task<ClosingResponse> GetReportResponseAsync(IRestClient client, RestRequest restRequest)
        {
            var response = await ExecuteRequestAsync(client, restRequest);
            var reportResponse = JsonConvert.DeserializeObject<ClosingResponse>(response.Content);
            if (reportResponse.ResponseCode != "OK")
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in response: {reportResponse.ResponseMessage}");
                throw new EAException(EAException.EAErrorCode.Unknown, reportResponse.ResponseMessage);
            }
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Result response: {response.Content}");
            return reportResponse;
        }

        /// <summary>
        /// Shared gate for the one-shot calls. It returns the raw response only on HTTP 200, so
        /// callers may parse Content without checking the status again.
        /// </summary>
        public async Task<IRestResponse> ExecuteRequestAsync(IRestClient client, RestRequest restRequest)
        {
            var response = await client.ExecuteAsync(restRequest);
            // The 500 ms pause runs after every request, including ones about to be rejected, so
            // each one-shot call costs at least half a second.
            await Task.Delay(500);
            // RestSharp reports a transport failure with no HTTP status, so that case fails this
            // check as well.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, response.ErrorMessage);
                throw new EAException(EAException.EAErrorCode.Unknown, response.Content);
            }
            return response;
        }
    }
}
