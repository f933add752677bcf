using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Plugin.PlanetPayment.Standard.COM;

namespace MelveDex.Plugin.PlanetPayment.Standard.COM
{
    /// <summary>
    /// Thin wrapper over one TCP client. ConnectAsync must run before any other call, because
    /// _tcpClient stays null until then.
    /// </summary>
    internal class DAL
    {
        private MelveDexTcpClient _tcpClient;

        /// <summary>
        /// Receive reads until this closing tag, so each reply must be one XML document whose root
        /// is Response.
        /// </summary>
        private const string EndOfMessage = "</Response>";

        /// <summary>
        /// Setup a TCP client and connects to the reader
        /// </summary>
        /// <param name="ip">IP Address of the reader</param>
        /// <param name="port">Port to establish the connection</param>
        public async Task ConnectAsync(string ip, int port, int timeoutValue, PluginLogger pluginLogger)
        {
            // Every connect replaces the client without closing the old one, so callers should
            // call CloseAsync first.
            _tcpClient = new MelveDexTcpClient(timeoutValue, pluginLogger.GetLogHandle());
            await _tcpClient.Connect(ip, port);
        }

        /// <summary>
        /// Closes the TCP client
        /// </summary>
        public async Task CloseAsync()
        {
            await _tcpClient.Close();
        }

        /// <summary>
        /// Sends a request message to the reader
        /// </summary>
        public async Task Send(string request)
        {
            await _tcpClient.Send(request, true);
        }

        public async Task<string> Receive()
        {
            return await _tcpClient.Receive(EndOfMessage);
        }

        /// <summary>
        /// Unlike Receive, this passes no end marker; how the reply ends is left to the TCP client.
        /// </summary>
        public async Task<string> SendAndReceive(string request)
        {
            return await _tcpClient.SendAndReceive(request);
        }
    }
}
