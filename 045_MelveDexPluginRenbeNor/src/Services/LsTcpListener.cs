// The POS end of the message channel (written from CommunicationService's use): it connects to
// the terminal's message server, raises MessageReceived for every device request that comes in,
// sends back the response a handler marks for the terminal, and sends the cashier's answers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Plugin.RenbeNor.Contracts;
using MelveDex.Plugin.RenbeNor.DataAccessLayer;
using MelveDex.Plugin.RenbeNor.PluginLogger;

namespace MelveDex.Plugin.RenbeNor.Services
{
    /// <summary>
    /// Client side of one TCP connection: ConnectToServer opens it and starts a background read
    /// loop, and Send may then be called both from that loop and from other callers.
    /// </summary>
    internal class LsTcpListener
    {
        private readonly IPAddress _ipAddress;
        private readonly int _port;
        private readonly int _timeoutSeconds;
        private readonly IPluginLogger _pluginLogger;
        /// <summary>
        /// Serializes writes so that a response sent from the read loop and a message sent by
        /// another caller at the same moment don't interleave their bytes on the stream.
        /// </summary>
        private readonly object _sendLock = new object();

        private TcpClient _client;
        private NetworkStream _stream;
        /// <summary>
        /// Replaced on every connect; cancelling it is what tells the read loop started by that
        /// connect to stop quietly.
        /// </summary>
        private CancellationTokenSource _cancellation;

        public event EventHandler<TcpMessageHandlerEventArgs> MessageReceived;

        /// <summary>
        /// False before the first connect and after DisconnectFromServer, which sets _client to
        /// null.
        /// </summary>
        public bool IsConnected => _client?.Connected ?? false;

        public LsTcpListener(IPAddress ipAddress, int port, int timeoutSeconds, IPluginLogger pluginLogger)
        {
            _ipAddress = ipAddress;
            _port = port;
            _timeoutSeconds = timeoutSeconds;
            _pluginLogger = pluginLogger;
        }

        /// <summary>Connects within the timeout and starts reading; the exception tells why it could not.</summary>
        public async Task<(bool, Exception)> ConnectToServer()
        {
            try
            {
                _cancellation = new CancellationTokenSource();
                _client = new TcpClient();
                var connect = _client.ConnectAsync(_ipAddress, _port);
                // ConnectAsync is raced against a delay of _timeoutSeconds; if the delay wins, the
                // TimeoutException goes to the catch below and the caller gets (false, ex).
                if (await Task.WhenAny(connect, Task.Delay(TimeSpan.FromSeconds(_timeoutSeconds))) != connect)
                    throw new TimeoutException($"Could not connect to the message server {_ipAddress}:{_port} within {_timeoutSeconds} s");
                // Awaiting the finished task rethrows any connection error, such as a refused
                // connection, into the same catch.
                await connect;
                _stream = _client.GetStream();
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Connected to the message server {_ipAddress}:{_port}");
                // The loop gets the stream and token as they are now, so a later connect that
                // replaces the fields does not redirect an older loop; its exceptions are handled
                // inside ReadLoop.
                _ = Task.Run(() => ReadLoop(_stream, _cancellation.Token));
                return (true, null);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Could not connect to the message server: {ex.Message}");
                return (false, ex);
            }
        }

        public void DisconnectFromServer()
        {
            // Cancel comes before Close, so the exception the closed stream raises in ReadLoop
            // meets a cancelled token and lands in the silent catch instead of being logged as an
            // error.
            _cancellation?.Cancel();
            _client?.Close();
            _client = null;
            _stream = null;
        }

        public void Send(DeviceResponse response)
        {
            // The field is read once into a local so a concurrent DisconnectFromServer cannot null
            // it between the check and the write.
            var stream = _stream ?? throw new InvalidOperationException("Not connected to the message server");
            var xml = response.ToXml();
            _pluginLogger.Log(LoggingLevel.TRACE, $"Sending to PED: {xml}");
            lock (_sendLock)
            {
                // The async write is blocked on because a lock cannot hold an await; the lock
                // stays held until the whole framed message is written.
                MessageFraming.WriteAsync(stream, xml).GetAwaiter().GetResult();
            }
        }

        private async Task ReadLoop(NetworkStream stream, CancellationToken cancellationToken)
        {
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    // A null result means the framing reader found no further message, which ends
                    // the loop without an error.
                    var xml = await MessageFraming.ReadAsync(stream, cancellationToken);
                    if (xml == null)
                        break;
                    var request = DataContract.FromXml<DeviceRequest>(xml);
                    var args = new TcpMessageHandlerEventArgs(request);
                    // Handlers run synchronously on the read loop and may fill MessageResponse and
                    // SendResponseToTerminal on the args; the next request is not read until they
                    // return.
                    MessageReceived?.Invoke(this, args);
                    // A response is sent only when it is both marked for the terminal and present.
                    if (args.SendResponseToTerminal && args.MessageResponse != null)
                        Send(args.MessageResponse);
                }
            }
            catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
            {
                // Reached only when no cancellation was requested; any failure in reading, parsing
                // or a handler ends the loop here and it does not reconnect.
                _pluginLogger.Log(LoggingLevel.ERROR, $"Message server connection ended: {ex.Message}");
            }
            catch (Exception)
            {
                // Closed by DisconnectFromServer.
            }
        }
    }
}
