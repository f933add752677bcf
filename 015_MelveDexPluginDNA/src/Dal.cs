/*
 * Turns RestSharp calls into terminal results. SendAndReceiveAsync runs one request and raises an
 * EAException when RestSharp reports an error message. PollAndGetResponseAsync runs a request and
 * passes its status to ResponseHandler. It then re-sends the same request while the terminal
 * answers 206 Partial Content, and sends it once more to read the final TransactionDetails. The
 * polling timeout is the TimeoutValue setting, read in seconds and stored in milliseconds. It
 * restarts whenever the response body changes, so it limits time without progress rather than
 * total time.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Threading;
using System.Net;
using MelveDex.Plugin.DNA.Responses;

namespace MelveDex.Plugin.DNA
{
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// Milliseconds, fixed at construction; a later change to the setting does not affect this
        /// instance.
        /// </summary>
        private readonly int _timeout;

        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            // This timeout is for when the terminal isn't responsive
            _timeout = settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
        }

        public async Task SendAsync(object requestObject)
        {
            return;
        }

        public async Task<object> ReceiveAsync()
        {
            return null;
        }



        public async Task<IRestResponse> SendAndReceiveAsync(IRestClient client, RestRequest restRequest)
        {
            // Only a non-null ErrorMessage counts as failure here; the status code is not checked,
            // so HTTP error responses are returned to the caller as they are.
            IRestResponse response = await client.ExecuteAsync(restRequest);

            // Error in comms
            if (response.ErrorMessage != null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, response.ErrorMessage);
                throw new EAException(EAException.EAErrorCode.Unknown, response.ErrorMessage);
            }

            return response;
        }

        public async Task<TransactionDetails> PollAndGetResponseAsync(IRestClient client, RestRequest restRequest)
        {
            var response = await client.ExecuteAsync(restRequest);
            // The status of the first response goes to ResponseHandler before any polling request
            // is sent.
            ResponseHandler.HandleResponseError(response.StatusCode, _pluginLogger);
            // Returns once the status is no longer 206, or throws ConnectionTimeout.
            await Poll(response, restRequest, client);
            _pluginLogger.Log(LoggingLevel.INFO, "Transaction done, calling transaction details");

            // The request is executed again after polling, so the details come from a fresh
            // response, not from the last poll.
            response = await client.ExecuteAsync(restRequest);
            var transactionDetails = JsonConvert.DeserializeObject<TransactionDetails>(response.Content);
            _pluginLogger.Log(LoggingLevel.INFO, "Response: " + response.Content);

            return transactionDetails;
        }

       private async Task Poll(IRestResponse restResponse, RestRequest restRequest, IRestClient client)
        {
            IRestResponse response = restResponse;
            var transactionDetails = JsonConvert.DeserializeObject<TransactionDetails>(response.Content);
            string prevContent = string.Empty;
            // With TimeoutValue at 30 this task finishes 30000 ms after creation, unless a
            // changed response replaces it first.
            var timeoutTask = Task.Delay(_timeout);
            // Any status other than 206, error codes included, ends polling; if the first response
            // is not 206, no poll request is sent.
            while (response.StatusCode == HttpStatusCode.PartialContent)
            {
                var httpTask = client.ExecuteAsync(restRequest);
                // timeoutTask is shared across iterations, so its countdown keeps running between
                // polls. When it wins, the pending HTTP task is left unawaited.
                var winner = await Task.WhenAny(httpTask, timeoutTask);

                if (winner == timeoutTask)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side in polling");
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
                }
                var currentStatus = "";
                response = await httpTask;
                try
                {
                    transactionDetails = JsonConvert.DeserializeObject<TransactionDetails>(response.Content);
                    // The last DisplayData entry's Description is used only in the progress log
                    // line below.
                    currentStatus = transactionDetails.DisplayData[transactionDetails.DisplayData.Length - 1].Description;
                }
                catch (JsonReaderException exception)
                {
                    // Only JSON reader errors are caught; currentStatus then stays empty and
                    // polling goes on.
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Json error getting status: {exception.Message}");
                }
                // With a 30000 ms timeout, identical bodies leave the timer counting from the last
                // change, so 30 s without a new body throws. On the first pass prevContent is
                // empty, so any non-empty body restarts the timer and is logged.
                if (prevContent != response.Content)
                {
                    timeoutTask = Task.Delay(_timeout);
                    _pluginLogger.Log(LoggingLevel.INFO, $"Polling the terminal, response: {currentStatus}");
                }
                prevContent = response.Content;
                // Adds a 300 ms pause after each request before the next poll.
                await Task.Delay(300);
            }
        }
    }
}
