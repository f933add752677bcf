/*
 * Sends a prepared REST request to the endpoint held in settings and races it against a timeout
 * read from settings. A new client is built on each call. If the timer finishes first, a
 * connection-timeout error is raised. Otherwise the status code is logged and the response is
 * returned unchanged.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using RestSharp;

namespace MelveDex.Plugin.Rapyd 
{
    internal class DAL
    {
        private Domain.ISettingsService settingsService;
        private readonly PluginLogger _pluginLogger;

        public DAL(Domain.ISettingsService ss, PluginLogger pluginLogger)
        {
            settingsService = ss;
            _pluginLogger = pluginLogger;
        }

        public async Task<IRestResponse> ExecuteAsync(IRestRequest restRequest)
        {
            var url = settingsService.GetValueString(SettingType.HttpEndpoint);

            // A trailing slash is dropped so the resource path, which starts with a slash, joins
            // without a double slash.
            if(url != null && url[url.Length-1] == '/')
            {
                url = url.Remove(url.Length-1, 1);
            }
            // The setting is in seconds, so a value of 30 becomes a 30000 ms delay.
            var timeoutMs = settingsService.GetValueInt(SettingType.TimeoutValue)* 1000;
            var client = new RestClient(url);
            var httpTask = client.ExecuteAsync(restRequest);
            var timeoutTask = Task.Delay(timeoutMs);
            if (await Task.WhenAny(httpTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout on MelveDex side");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            var httpResponse = await httpTask;
            _pluginLogger.Log(LoggingLevel.INFO, "Status Code: " + httpResponse.StatusCode.ToString());
            return await httpTask;
        }
    }
}
