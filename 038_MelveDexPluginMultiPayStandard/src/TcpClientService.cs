namespace MelveDex.Plugin.MultiPay.Standard
{
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    /// <inheritdoc />
    internal class TcpClientService : ITcpClientService
    {
        private readonly IPluginLogger _pluginLogger;
        private readonly IPAddress _serverIp;
        private readonly int _serverPort;
        private TcpListener _server;
        private TcpClient _client;

        /// <inheritdoc />
        public event EFTProgressUpdate ProgressUpdateEvent;

        /// <summary>
        /// The listener always binds to loopback. The ListenerIp setting is not read here; only
        /// ListenerPort is used.
        /// </summary>
        public TcpClientService(ISettingsService settingService, IPluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;

            _serverIp = IPAddress.Parse("127.0.0.1");
            _serverPort = settingService.GetValueInt(SettingType.MessagePort);
        }

        /// <inheritdoc />
        public bool StartListening()
        {
            try
            {
                // A second StartListening replaces _server without stopping the previous listener.
                _server = new TcpListener(_serverIp, _serverPort);
                _server.Start();

                // Fire-and-forget. Exceptions inside ListenForMessages are logged there and are
                // not observed by this caller.
                Task.Run(() => ListenForMessages());

                return true;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "An error occurred while starting the listener: " + e.Message);
                return false;
            }
        }

        /// <inheritdoc />
        public bool StopListening()
        {
            try
            {
                _server?.Stop();

                return true;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "An error occurred while stopping the listener: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Listens for incoming messages using a TCP connection.
        /// </summary>
        private async Task ListenForMessages()
        {
            try
            {
                // Accepts exactly one client, then returns. Further callback connections wait
                // unaccepted until StartListening runs again.
                using (_client = await _server.AcceptTcpClientAsync())
                {
                    ProcessClient(_client);
                }
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "An error occurred while listening for messages: " + e.Message);
            }
        }

        /// <summary>
        /// Processes incoming data from a TCP client.
        /// </summary>
        /// <param name="client">The TCP client from which data is being received.</param>

        private void ProcessClient(TcpClient client)
        {
            // A message longer than 256 bytes, or one that TCP splits, comes in several reads; the
            // reads are gathered until the message's end (LF, or NUL) and raised as one event.
            byte[] receiveDataBuffer = new byte[256];
            string receiveDataString = null;
            try
            {
                using (NetworkStream nwStream = client.GetStream())
                {
                    int bytesRead;
                    while ((bytesRead = nwStream.Read(receiveDataBuffer, 0, receiveDataBuffer.Length)) > 0)
                    {
                        // ISO-8859-1 maps each byte to one character, so no multi-byte sequence
                        // can be broken at a read boundary.
                        receiveDataString += Encoding.GetEncoding("ISO8859-1").GetString(receiveDataBuffer, 0, bytesRead);
                        if (!receiveDataString.EndsWith('\n') && !receiveDataString.EndsWith('\0'))
                        {
                            continue;
                        }

                        // Removes null terminations and carriage return from the received data.
                        receiveDataString = receiveDataString.TrimEnd('\0', '\n', '\r');

                        // Inform the client to use this data
                        RaiseProgressUpdateEvent(receiveDataString);

                        // The event is raised before this check, so subscribers also receive the
                        // empty string. An empty string comes from a chunk made only of NUL, CR or
                        // LF characters.
                        if (string.IsNullOrEmpty(receiveDataString))
                        {
                            return; // the server has close the connection, break from loop
                        }
                        receiveDataString = null;
                    }
                }
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "An error occurred while reading data: " + ex.Message);
            }
        }

        /// <inheritdoc />
        public void RaiseProgressUpdateEvent(string message)
        {
            ProgressUpdateEvent?.Invoke(message);
        }
    }
}
