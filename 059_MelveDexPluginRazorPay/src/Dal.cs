/*
 * Posts JSON bodies to the payment service over one HttpClient kept for the object's lifetime. It
 * picks the base address from settings by request type, logs the response body, waits a configured
 * number of seconds, then returns the body as text.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace MelveDex.Plugin.RazorPay
{
    internal class Dal : IDal
    {
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly HttpClient _client;

        public Dal(ISettingsService settingsService, IPluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            _client = new HttpClient();
        }

        public async Task<string> SendAsync(string razorPayRequest, string requestType)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, GetUrl(requestType));
            request.Content = new StringContent(razorPayRequest, Encoding.UTF8, "application/json");
            var response = await _client.SendAsync(request);

            // A non-success status throws here, so the body is not logged or returned and the
            // delay below is skipped.
            response.EnsureSuccessStatusCode();

            string responseContent = await response.Content.ReadAsStringAsync();
            _pluginLogger.Log(LoggingLevel.DEBUG, "Response: " + responseContent);

            // DelayValue is in seconds: 3 gives a 3000 ms pause before returning, and 0 gives
            // none.
            await Task.Delay(_settingsService.GetValueInt(SettingType.DelayValue) * 1000);

            return responseContent;
        }

        private string GetUrl(string requestType)
        {
            // Only these three types use the Endpoint setting, and any other type goes to
            // HttpEndpoint. The type is appended with no separator, so "pay" yields the Endpoint
            // value followed directly by "pay".
            if (requestType == "pay" || requestType == "status" || requestType == "cancel")
            {
                return _settingsService.GetValueString(SettingType.Endpoint) + requestType;
            }

            return _settingsService.GetValueString(SettingType.HttpEndpoint) + requestType;
        }
    }
}
