// The concrete transport behind IDAL (missing from the first commit): a TCP client to the terminal,
// one JSON object per line each way.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using Newtonsoft.Json.Linq;
using EFTDevice = MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Velnemex.Switch
{
    /// <summary>
    /// Connects to the terminal at the IPAddress and MainPort settings. The terminal's "event"
    /// messages are handed to the progress callback; every other message is a reply.
    /// </summary>
    public class DAL : IDAL
    {
        /// <summary>
        /// Starts as a fresh Core logger, and SetLogger replaces it.
        /// </summary>
        private Logger logger = new Logger();
        private TcpClient tcpClient;
        private StreamReader reader;
        private StreamWriter writer;
        /// <summary>
        /// Set by ProcessTransactionAsync for each transaction and read by WaitForReceivedMessage
        /// for every event line. It stays set after the call returns.
        /// </summary>
        private EFTDevice.EFTProgressUpdate progressUpdate;

        public void OpenConnection(ISettingsService settingsService)
        {
            // Closing first means a second OpenConnection on the same instance drops the previous
            // socket before it makes a new one.
            CloseConnection();
            string address = settingsService.GetValueString(SettingType.IPAddress);
            int port = settingsService.GetValueInt(SettingType.MainPort);
            try
            {
                tcpClient = new TcpClient();
                // The connect is synchronous. A SocketException is logged, the partly built state
                // is torn down, and the error is rethrown as FailedToConnect with the original
                // exception kept as the inner one.
                tcpClient.Connect(address, port);
            }
            catch (SocketException ex)
            {
                logger.Log(LoggingLevel.ERROR, $"Unable to connect to the terminal at {address}:{port}: {ex.Message}");
                CloseConnection();
                throw new EAException(EAException.EAErrorCode.FailedToConnect, $"Could not connect to the terminal at {address}:{port}", ex);
            }
            var stream = tcpClient.GetStream();
            // UTF8Encoding(false) emits no byte-order mark, so the first bytes sent and expected
            // are the JSON itself.
            reader = new StreamReader(stream, new UTF8Encoding(false));
            // AutoFlush pushes each line out as soon as it is written. NewLine "\n" ends each
            // message with a single LF rather than CRLF.
            writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            logger.Log(LoggingLevel.INFO, $"Connected to the terminal at {address}:{port}");
        }

        public void CloseConnection()
        {
            // Only the reader is disposed. By default a StreamReader also closes the network
            // stream it shares with the writer.
            reader?.Dispose();
            writer = null;
            reader = null;
            tcpClient?.Close();
            tcpClient = null;
        }

        /// <summary>
        /// It sends, then awaits the first reply that is not an event. A caller therefore gets one
        /// reply per request, while the events in between go to the callback.
        /// </summary>
        public async Task<string> ProcessTransactionAsync(string request, EFTDevice.EFTProgressUpdate progressUpdate)
        {
            this.progressUpdate = progressUpdate;
            await SendInTransactionMessage(request);
            return await WaitForReceivedMessage();
        }

        public async Task<string> WaitForReceivedMessage()
        {
            if (reader == null)
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "No connection to the terminal");
            // A null from ReadLineAsync means the terminal closed the stream. It becomes
            // CommunicationFailure, so the loop never returns null.
            while (true)
            {
                string line = await reader.ReadLineAsync();
                if (line == null)
                {
                    logger.Log(LoggingLevel.ERROR, "Connection closed by the terminal");
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Connection closed by the terminal");
                }
                // Blank and whitespace-only lines are skipped, never returned as a reply.
                if (line.Trim().Length == 0)
                    continue;
                logger.Log(LoggingLevel.DEBUG, "Received: " + line);
                if (IsEvent(line, out string eventText))
                {
                    progressUpdate?.Invoke(eventText);
                    continue;
                }
                return line;
            }
        }

        public async Task SendInTransactionMessage(string message)
        {
            if (writer == null)
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "No connection to the terminal");
            logger.Log(LoggingLevel.DEBUG, "Sending: " + message);
            await writer.WriteLineAsync(message);
        }

        public void SetLogger(Logger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns true only when the line parses as a JSON object whose message_type is "event".
        /// For example, {"message_type":"event","data":{"event_text":"Insert card"}} passes "Insert
        /// card" to the callback. A line that is not valid JSON counts as a reply.
        /// </summary>
        private static bool IsEvent(string line, out string eventText)
        {
            eventText = null;
            try
            {
                var json = JObject.Parse(line);
                if ((string)json["message_type"] != "event")
                    return false;
                eventText = (string)json["data"]?["event_text"];
                return true;
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return false;
            }
        }
    }
}
