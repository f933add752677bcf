using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using RestSharp;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix
{
    /// <summary>
    /// Data Access Layer (DAL) class for communication between the back end and the API.
    /// </summary>
    internal class DAL
    {
        private readonly ISettingsService _settingsService;
        private readonly PluginLogger _pluginLogger;
        private readonly int _timeout;
        private readonly EAManagement _eam;
        private readonly AuthenticationService _authService;

        /// <summary>
        /// Initializes a new instance of the DAL class with the provided EAManagement.
        /// </summary>
        /// <param name="eam">The EAManagement instance to initialize the class with.</param>
        public DAL(EAManagement eam)
        {
            _eam = eam;
            _authService = new AuthenticationService(_eam, _eam.PluginLogger);
            _pluginLogger = _eam.PluginLogger;
            _settingsService = eam.GetSettingsService();
            // The setting is in seconds and is turned into milliseconds for Task.Delay and
            // CancelAfter. For example, a setting of 30 gives 30000.
            _timeout = _settingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
        }

        /// <summary>
        /// Executes an API call and returns a response.
        /// </summary>
        /// <param name="restRequest">The RestRequest used to get the response.</param>
        /// <param name="client">The RestClient used to communicate with the API.</param>
        /// <returns>An IRestResponse.</returns>
        /// <exception cref="EAException">Thrown when there is an Exception with the API.</exception>
        public async Task<IRestResponse> ExecuteAsync(RestRequest restRequest, RestClient client)
        {
            Task<IRestResponse> httpTask = client.ExecuteAsync(restRequest);
            Task timeoutTask = Task.Delay(_timeout);

            // The delay races the HTTP call. If the delay wins, a Timeout EAException is thrown.
            // The HTTP task is not cancelled and keeps running in the background.
            if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            IRestResponse response = await httpTask;

            _pluginLogger.Log(LoggingLevel.INFO, "Status Code: " + response.StatusCode + "\n" + response.Content);
            return response;
        }

        /// <summary>
        /// Executes a transaction and returns the response from the API.
        /// </summary>
        /// <param name="restRequest">The RestRequest that contains the details for the request.</param>
        /// <param name="client">The RestClient used to send the request and receive the response.</param>
        /// <returns>A task representing the asynchronous operation. The task result is an IRestResponse object containing the response from the API.</returns>
        /// <exception cref="EAException">Thrown when there is an error with the request.</exception>
        public async Task<IRestResponse> ExecuteTransactionAsync(RestRequest restRequest, RestClient client)
        {
            PurchaseDetails purchaseDetails = new PurchaseDetails();
            var response = default(IRestResponse);

            // The first pass always runs because the response starts null. Polling goes on while
            // the status is NEW, IN_PROGRESS or CANCELLING. Any other status ends the loop and
            // returns the last response.
            while (response == null || purchaseDetails.Status == "NEW" || purchaseDetails.Status == "IN_PROGRESS" || purchaseDetails.Status == "CANCELLING")
            {
                Task<IRestResponse> httpTask = client.ExecuteAsync(restRequest);
                // The request is already in flight, so this 500 ms pause overlaps it and spaces
                // out the polls.
                await Task.Run(() => Thread.Sleep(500));
                // A new delay is made on every pass. The timeout therefore limits each single
                // poll, not the whole polling loop.
                Task timeoutTask = Task.Delay(_timeout);

                if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                    throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
                }
                response = await httpTask;

                purchaseDetails = JsonConvert.DeserializeObject<PurchaseDetails>(response.Content);

                // On a 401 the terminal is re-checked, and the same request is sent again on the
                // next pass.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    await _authService.CheckTerminalAsync();
                }
            }
            return response;
        }

        /// <summary>
        /// Polls for the authentication response and checks the authentication response status.
        /// </summary>
        /// <param name="request">The RestRequest used to get the authentication response.</param>
        /// <param name="client">The RestClient used to communicate with the API.</param>
        /// <returns>The last IRestResponse received from the API.</returns>
        /// <exception cref="EAException">Thrown when there is an Exception with the API.</exception>
        public async Task<IRestResponse> PollAuthentication(RestRequest request, RestClient client)
        {
            Responses.Authentication authResponse = new Responses.Authentication();
            IRestResponse response = null;

            // One deadline covers all polls, unlike ExecuteTransactionAsync, which times each poll
            // separately.
            using var cts = new CancellationTokenSource();
            cts.CancelAfter(_timeout);

            // The deadline is only checked between polls. A request already sent is always awaited
            // to the end, so the wait can run past the timeout by one call plus the 1 s pause.
            while (response == null || (response.StatusCode != HttpStatusCode.OK && !cts.Token.IsCancellationRequested))
            {
                var httpTask = client.ExecuteAsync(request);
                // This pauses 1 second between authentication polls while the request runs.
                await Task.Run(() => Thread.Sleep(1000));

                response = await httpTask;
                authResponse = JsonConvert.DeserializeObject<Responses.Authentication>(response.Content);

                _pluginLogger.Log(LoggingLevel.INFO, "Status Code: " + response.StatusCode + "\n" + response.Content);
            }

            // This runs after the loop whatever the last status was. A 200 that comes back after
            // the deadline still ends in a Timeout exception.
            if (cts.Token.IsCancellationRequested)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            return response;
        }
    }
}
