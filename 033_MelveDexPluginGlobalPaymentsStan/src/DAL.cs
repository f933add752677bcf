/*
 * Wraps one TcpClient and runs each blocking socket call on the thread pool through Task.Run, so
 * callers can await it. ConnectAsync must come first: it builds the client that SendAsync and
 * ReceiveSingleMessageAsync use, and each call replaces the held client with a new one.
 */
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    internal class DAL
    {
        TcpClient tcpClient;

        public async Task<bool> ConnectAsync(string ip, int port, PluginLogger pluginLogger)
        {
            return await Task.Run(() =>
            {
                tcpClient = new TcpClient(pluginLogger);
                return tcpClient.Connect(ip, port);
            });
        }

        public async Task CloseAsync()
        {
            await Task.Run(() =>
            {
                // Lets CloseAsync run safely before any connect has happened.
                if(tcpClient != null)
                {
                    tcpClient.Close();
                }
            });
        }

        public async Task SendAsync(string message)
        {
            await Task.Run(() =>
            {
                tcpClient.Send(message);
            });
        }

        public async Task<string> ReceiveSingleMessageAsync()
        {
            return await Task.Run(() =>
            {
                return tcpClient.ReceiveSingleMessage();
            });
        }
    }
}
