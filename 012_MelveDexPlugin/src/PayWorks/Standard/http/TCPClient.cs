/*
 * Talks to the local pay server over a WebSocket and to an HTTP endpoint, with address, port and
 * keys from the settings service. PingPayServer opens a new socket, sends a get-devices request
 * and reads one whole reply, turning any failure into an EAException. Get sends a GET with a JSON
 * Accept header and an authorization header built from the API key and secret, and returns the
 * body as text. The HttpClient lives as long as the instance, and its default headers are
 * rewritten on each call.
 */
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using EAException = MelveDex.Domain.ExternalAccessoryManagement.EAException;
using LoggingLevel = MelveDex.Domain.LoggingLevel;

namespace MelveDex.Plugin.PayWorks.Standard.http
{
    class TCPClient
    {
        private readonly ISettingsService _settingsService;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Replaced on each PingPayServer call; ReadString reads from whichever socket was opened
        /// last.
        /// </summary>
        private ClientWebSocket socket;
        private readonly HttpClient client = new HttpClient();
        public TCPClient (ISettingsService settingsService, PluginLogger pluginLogger)
        {
            _settingsService = settingsService;
            _pluginLogger = pluginLogger;
        }
        public async Task PingPayServer()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "PingPayServer()");
            try
            {
                socket = new ClientWebSocket();
                socket.Options.SetRequestHeader("ContentType", "application/json");
                CancellationToken token = CancellationToken.None;
                Uri url = new Uri("ws://" + _settingsService.GetValueString(SettingType.IPAddress) + ":" + _settingsService.GetValueInt(SettingType.MainPort));
                _pluginLogger.Log(LoggingLevel.DEBUG, "Pinging the URI: " + url);
                await socket.ConnectAsync(url, token);
                // The reply is only logged, so the ping checks that the server answers at all.
                string DevicesRequest = "{\"tag\": \"3cd89f74-4c53-4c2d-b3a2-189d9a225385\",\"type\": \"GET_DEVICES_REQUEST\",\"getDevicesRequest\": { }}";
                byte[] bUserData = UTF8Encoding.UTF8.GetBytes(DevicesRequest);
                ArraySegment<byte> asData = new ArraySegment<byte>(bUserData, 0, bUserData.Length);
                await socket.SendAsync(asData, WebSocketMessageType.Text, true, token);
                string answer = await ReadString();
                _pluginLogger.Log(LoggingLevel.DEBUG, "Answer from ping request: " + answer);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "While trying to connect to websocket: " + ex.Message);
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal", ex);
            }
           
        }

        /// <summary>
        /// Receives into an 8192-byte buffer until EndOfMessage and appends each frame to a memory
        /// stream. UTF-8 is decoded once at the end, so a character split across frames still
        /// decodes. A 20000-byte reply needs at least three receives.
        /// </summary>
        private async Task<string> ReadString()
        {
            var buffer = new ArraySegment<byte>(new byte[8192]);
            WebSocketReceiveResult result = null;
            using (var ms = new MemoryStream())
            {

                do
                {
                    result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    ms.Write(buffer.Array, buffer.Offset, result.Count);
                } while (!result.EndOfMessage);

                // Writing left the position at the end; without the rewind ReadToEnd would return
                // an empty string.
                ms.Seek(0, SeekOrigin.Begin);

                using (var reader = new StreamReader(ms, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        public async Task<string> Get(string uri)
        {
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // Key and secret are read from settings on every call and sent as one parameter of the
            // payworks-apiIdentifier scheme.
            var authValue = new AuthenticationHeaderValue("payworks-apiIdentifier", "apiIdentifier=" + _settingsService.GetValueString(SettingType.ApiKey)
                                            + ",apiSecretKey=" + _settingsService.GetValueString(SettingType.ApiSecret));
            client.DefaultRequestHeaders.Authorization = authValue;
            HttpResponseMessage response = await client.GetAsync(uri);
            // The body is returned whatever the status code, so an error reply arrives as text for
            // the caller to parse.
            return await response.Content.ReadAsStringAsync();
        }
    }
}
