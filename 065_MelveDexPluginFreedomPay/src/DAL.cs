/*
 * Sends XML request strings by HTTP POST to an endpoint built from the IP address and main port
 * settings, and returns the response body as text. PostAsync reads the timeout setting on each
 * call, turns expiry of its own timer into a TimeoutException, and logs timings. CancelTransaction
 * rewrites the request's first RequestType element to Cancel and posts it through the same shared
 * client. Settings are read on each use, so a changed value applies to the next request.
 */
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using System.Xml.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Text;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace MelveDex.Plugin.FreedomPay
{
    internal class DAL
    {
        private readonly ISettingsService _settingsService;
        private readonly HttpClient _client;
        private readonly PluginLogger _pluginLogger;

        private int _port => _settingsService.GetValueInt(SettingType.MainPort);
        private string _ip => _settingsService.GetValueString(SettingType.IPAddress);

        public DAL(ISettingsService settingsService, PluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
            new Logger().SetLogService(pluginLogger);
            // No client-wide timeout: PostAsync applies the configured timeout to each request.
            _client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        }

        public async Task<string> PostAsync(string request)
        {
            // The value is in seconds: a setting of 30 gives a 30-second token, and 0 cancels the
            // request at once.
            var requestTimeout = _settingsService.GetValueInt(SettingType.TimeoutValue);
            var requestUrl = GetUrl();
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, requestUrl)
            {
                Content = new StringContent(request, Encoding.UTF8, "application/xml")
            };

            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(requestTimeout)))
            {
                var stopwatch = Stopwatch.StartNew();
                try
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Sending request to {requestUrl} with timeout of {requestTimeout} seconds.");
                    var response = await _client.SendAsync(httpRequestMessage, cts.Token);
                    stopwatch.Stop();
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Response received from {requestUrl} in {stopwatch.ElapsedMilliseconds} ms. Status Code: {response.StatusCode}");
                    // The status code is only logged, not checked, so an error response body is
                    // returned like any other.
                    return await response.Content.ReadAsStringAsync();
                }
                catch (TaskCanceledException ex) when (ex.CancellationToken.IsCancellationRequested)
                {
                    // The filter sends cancellations of the timer token here, so callers get a
                    // TimeoutException carrying the elapsed time.
                    stopwatch.Stop();
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Request to {requestUrl} timed out after {stopwatch.ElapsedMilliseconds} ms.");
                    throw new TimeoutException($"The request to {requestUrl} timed out after {stopwatch.ElapsedMilliseconds} ms.", ex);
                }
                catch (Exception ex)
                {
                    stopwatch.Stop();
                    _pluginLogger.Log(LoggingLevel.ERROR, $"An error occurred while requesting {requestUrl}: {ex.Message}");
                    // Plain rethrow keeps the original stack trace after logging the message.
                    throw;
                }
            }
        }

        public async Task<string> CancelTransaction(string request)
        {
            // Input that is not well-formed XML throws here, before anything is sent.
            var xmlDoc = XDocument.Parse(request);
            // Only the first RequestType anywhere in the document is changed; with none, the
            // request is sent without that change.
            if (xmlDoc.Descendants("RequestType").FirstOrDefault() != null)
                xmlDoc.Descendants("RequestType").FirstOrDefault().Value = Constants.CANCEL;
            _pluginLogger.Log(LoggingLevel.INFO, $"PosRequest: {xmlDoc}");

            var url = GetUrl();
            var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(xmlDoc.ToString(), Encoding.UTF8, "application/xml")
            };

            // The configured timeout is not applied here; the call is bounded by 100 seconds, the
            // HttpClient default.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(100));
            // Unlike PostAsync, failures here are neither logged nor converted, so expiry surfaces
            // as TaskCanceledException.
            var response = await _client.SendAsync(httpRequestMessage, cts.Token);
            return await response.Content.ReadAsStringAsync();
        }

        private string GetUrl()
        {
            return $"http://{_ip}:{_port}";
        }
    }
}
