using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MelveDex.Domain;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    /// <summary>
    /// TCPClient class that handles sending and receiving data
    /// </summary>
    public class TcpClient
    {
        /// <summary>
        /// One socket per instance; after Close this instance cannot be used again.
        /// </summary>
        private readonly Socket clientSocket;
        private readonly PluginLogger _pluginlogger;

        public TcpClient(PluginLogger pluginLogger)
        {
            _pluginlogger = pluginLogger;
            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public bool Connect(string ip, int port)
        {
            try
            {
                // IPAddress.Parse throws on a malformed address; that is caught below and reported
                // as false.
                clientSocket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));

                return clientSocket.Connected;
            }
            catch (Exception e)
            {
                _pluginlogger.Log(LoggingLevel.ERROR, "Failed to connect: " + e.Message);
                return false;
            }
            
        }

        public void Close()
        {
            // A socket that never connected is left unclosed.
            if(clientSocket.Connected)
            {
                clientSocket.Shutdown(SocketShutdown.Both);
                clientSocket.Close();
            }
        }

        public void Send(string message)
        {
            // ASCII encoding turns any non-ASCII character into '?'.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(message);
            clientSocket.Send(data);
        }

        public void Send(byte[] message)
        {
            clientSocket.Send(message);
        }

        /// <summary>
        /// Blocks until data arrives and does one read of up to 1024 bytes; a longer reply arrives
        /// over several calls, and only the bytes actually read are returned.
        /// </summary>
        public string ReceiveSingleMessage()
        {
            byte[] data = new byte[1024];

            // A read returning 0 means the peer closed the connection; that is reported as an
            // error, since the callers keep reading until a valid reply arrives.
            int received = clientSocket.Receive(data);
            if (received == 0)
            {
                throw new SocketException((int)SocketError.ConnectionReset);
            }

            return Encoding.ASCII.GetString(data, 0, received);
        }
    }
}
