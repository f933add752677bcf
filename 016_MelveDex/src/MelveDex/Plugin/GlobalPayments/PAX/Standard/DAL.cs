using MelveDex.Core;
using MelveDex.Domain.EFT;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.GlobalPayments.PAX.Standard
{
    /// <summary>
    /// Data Access Layer
    /// </summary>
    internal class DAL
    {
        /// <summary>
        /// Null until ConnectAsync runs; Connected throws before that, while the send methods check
        /// for null first.
        /// </summary>
        private MelveDexTcpClient tcpClient;

        public bool Connected { get { return tcpClient.Connected; } }

        /// <summary>
        /// Connects to a remote host
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <param name="timout"></param>
        /// <param name="pluginLogger"></param>
        /// <returns></returns>
        public async Task ConnectAsync(string ip, int port, int timout, PluginLogger pluginLogger)
        {
            // Each call replaces the client without closing the previous one.
            tcpClient = new MelveDexTcpClient(timout, pluginLogger.GetLogHandle());
            await tcpClient.Connect(ip, port);
        }

        /// <summary>
        /// Close the connection if it is in progress
        /// </summary>
        /// <returns></returns>
        public async Task CloseAsync()
        {
            // Throws if ConnectAsync has never been called, since tcpClient is still null.
            await tcpClient.Close();
        }

        /// <summary>
        /// Send the request to the terminal and retrieve a response
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        /// <exception cref="EFTException"></exception>
        public async Task<string> SendAndReceive(string request)
        {
            // connection verification
            if (tcpClient == null)
            {
                // The "no session" case is reported with CommunicationPortAlreadyOpened, so
                // callers must match on the message, not just the code.
                throw new EFTException(EFTException.EFTErrorCode.NoSession, "No active session");
            }

            // Responses are read up to a newline, so each terminal reply must be a single line of
            // JSON.
            return await tcpClient.SendAndReceive(request, "\n");
        }

        /// <summary>
        /// Sends request. No response.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task Send(string request)
        {
            if (tcpClient == null)
            {
                throw new EFTException(EFTException.EFTErrorCode.NoSession, "No active session");
            }

            // Same null check as SendAndReceive; no reply is read, so nothing is consumed from the
            // stream.
            await tcpClient.Send(request, true);
        }
    }
}
