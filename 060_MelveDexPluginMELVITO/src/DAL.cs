/*
 * Wraps a RestSharp client bound to the configured host address and runs requests for the plugin.
 * Requests either race against a configured timeout or, when starting a transaction, have their
 * response turned into TransactionDetails or a thrown error. The constructor reads TimeoutValue
 * and HostAddress once, so both stay fixed for the life of the instance. CheckSettings validates
 * the settings that request building reads, and the ping flow calls it before creating its
 * request. Failures reach callers as EAException or EFTException, after the details are written to
 * the PluginLogger.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.MELVITO.Responses;
using TransactionDetails = MelveDex.Plugin.MELVITO.Responses.TransactionDetails;
using Newtonsoft.Json;
using RestSharp;
using System.Net;

namespace MelveDex.Plugin.MELVITO
{
    internal class DAL
    {
        internal ISettingsService SettingsService;
        internal PluginLogger PluginLogger;
        /// <summary>
        /// Timeout in milliseconds, derived from the seconds setting in the constructor.
        /// </summary>
        internal int Timeout;
        internal string BaseURL;

        /// <summary>
        /// Created once from BaseURL, so a later change to HostAddress does not reach this client.
        /// </summary>
        internal RestClient Client;

        public DAL(ISettingsService dalSettingsService, PluginLogger pluginLogger)
        {
            // The setting is in seconds, and Task.Delay needs milliseconds. For example, a setting
            // of 30 gives 30000.
            Timeout = dalSettingsService.GetValueInt(SettingType.TimeoutValue) * 1000;
            PluginLogger = pluginLogger;
            SettingsService = dalSettingsService;
            BaseURL = SettingsService.GetValueString(SettingType.HostAddress);
            Client = new RestClient(BaseURL);
        }

        /// <summary>
        /// Execute Async
        /// </summary>
        /// <param name="restRequest"></param>
        /// <returns></returns>
        public async Task<IRestResponse> ExecuteAsync(RestRequest restRequest)
        {
            // Starts the HTTP call and a delay side by side. Task.WhenAny returns whichever task
            // finishes first.
            var httpTask = Client.ExecuteAsync(restRequest);
            var timeoutTask = Task.Delay(Timeout);
            var completedTask = await Task.WhenAny(httpTask, timeoutTask);
            // If the delay wins, a ConnectionTimeout EAException is thrown instead of waiting for
            // the HTTP call.
            if (completedTask == timeoutTask)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            // Awaiting the already finished task gives its result, or rethrows its exception.
            return await httpTask;
        }

        /// <summary>
        /// Used to start the transaction
        /// </summary>
        /// <param name="restRequest"></param>
        /// <returns></returns>
        public async Task<TransactionDetails> StartTransactionAsync(RestSharp.RestRequest restRequest)
        {
            // This path awaits the client directly, without the Timeout race that ExecuteAsync
            // uses.
            var response = await Client.ExecuteAsync(restRequest);

            // Only 200 OK is treated as success. Any other status, including other 2xx codes, goes
            // down the error path.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                PluginLogger.Log(LoggingLevel.INFO, "Response from StartTransaction: " + response.Content);
                return JsonConvert.DeserializeObject<TransactionDetails>(response.Content);
            }

            PluginLogger.Log(LoggingLevel.ERROR, "Could not StartTransaction, response: " + response.Content);

            // The server is expected to send an error body in the same TransactionDetails shape.
            // An empty body or a literal null deserializes to null.
            var errorResponse = JsonConvert.DeserializeObject<TransactionDetails>(response.Content);
            if (errorResponse == null)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Response: " + response.StatusCode.ToString() + ": " + response.Content);
                throw new EAException(EAException.EAErrorCode.Unknown, response.StatusCode.ToString() + ": Unable to parse error response, see log for more information");
            }

            // HandleError builds the exception and does not throw it, so the throw happens here.
            throw HandleError(errorResponse);
        }

        /// <summary>
        /// Handle error received from server
        /// </summary>
        /// <param name="error"></param>
        private EngineException HandleError(TransactionDetails error)
        {
            // The log entry and the exception message carry the same three fields from the error
            // response.
            PluginLogger.Log(LoggingLevel.ERROR, "success: " + error.Response.success.ToString() + "\n host_response_code: " + error.Response.host_response_code + "\n host_response_text: " + error.Response.host_response_text);
            return new EFTException(EFTException.EFTErrorCode.Unknown, "success: " + error.Response.success.ToString() + "\n host_response_code: " + error.Response.host_response_code + "\n host_response_text: " + error.Response.host_response_text);
        }

        /// <summary>
        /// Used for validating plugin's requirments
        /// </summary>
        public void CheckSettings()
        {
            // Company, Version and ContentType feed the request headers, and HostAddress feeds
            // every URL.
            string posName = SettingsService.GetValueString(SettingType.Company);
            string posVersion = SettingsService.GetValueString(SettingType.Version);
            string contentType = SettingsService.GetValueString(SettingType.ContentType);
            string endPoint = SettingsService.GetValueString(SettingType.HostAddress);

            // The checks run in this order, and the first empty value throws. A missing name is
            // therefore reported even when the other settings are also empty.
            if (string.IsNullOrEmpty(posName))
            {
                PluginLogger.Log(LoggingLevel.ERROR, "POS Name is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "POS Name is empty, please check your settings");
            }
            if (string.IsNullOrEmpty(posVersion))
            {
                PluginLogger.Log(LoggingLevel.ERROR, "POS Version is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "POS Version is empty, please check your settings");
            }
            if (string.IsNullOrEmpty(contentType))
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Content Type is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Content Type is empty, please check your settings");
            }
            if (string.IsNullOrEmpty(endPoint))
            {
                PluginLogger.Log(LoggingLevel.ERROR, "End Point is empty");
                throw new EAException(EAException.EAErrorCode.MissingInformation, "End Point is empty, please check your settings");
            }
        }
    }
}
