/*
 * Wraps one MelveDexTcpClient for the plugin. Connect and close are skipped when the client is
 * already in the wanted state, and request/reply exchanges go through SendAndReceive.
 */
using System.Threading.Tasks;
using MelveDex.Core;

namespace MelveDex.Plugin.NetworkInternational
{
    internal class DAL
    {
        private readonly MelveDexTcpClient tcpClient;

        public DAL(PluginLogger PluginLogger)
        {
            tcpClient = new MelveDexTcpClient(PluginLogger.GetLogHandle());
        }

        public bool Connected
        {
            get { return tcpClient.Connected; }
        }

        public async Task ConnectAsync(string ip, int port)
        {
            if (tcpClient.Connected)
            {
                return;
            }
            await tcpClient.Connect(ip, port);
        }

        public async Task CloseAsync()
        {
            if (!tcpClient.Connected)
            {
                return;
            }
            await tcpClient.Close();
        }

        public async Task<string> SendAndReceive(string request)
        {
            string response = await tcpClient.SendAndReceive(request);

            // A reply that is only CR LF (ResponseHandler.Empty) holds no message, so the loop
            // keeps reading until a different reply arrives; nothing here limits the number of
            // reads.
            while (response == ResponseHandler.Empty)
            {
                response = await tcpClient.Receive();
            }

            return response;
        }

        public async Task Send(string request)
        {
           await tcpClient.Send(request, true);
        }
    }
}
