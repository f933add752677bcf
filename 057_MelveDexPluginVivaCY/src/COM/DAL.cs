/*
 * Frames ASCII requests with a two-byte big-endian length prefix and passes them to a
 * MelveDexTcpClient configured from the plugin settings. The constructor reads the timeout once,
 * while the IP and port are read from the settings service on each ConnectAsync call, so address
 * changes apply to the next connection. Callers connect first, then use SendAndReceive for a
 * request with its reply, or Send followed by ReceiveValidMessageAsync.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Net;

namespace MelveDex.Plugin.VivaCY.COM
{
    internal class DAL
    {
        ISettingsService _settingsService;
        private readonly MelveDexTcpClient _tcpClient;
        private readonly PluginLogger _pluginLogger;
        private int _timeout
        {
            get
            {
                return _settingsService.GetValueInt(SettingType.TimeoutValue);
            }
        }

        private int _port
        {
            get
            {
                return _settingsService.GetValueInt(SettingType.MainPort);
            }
        }

        private string _ip
        {
            get
            {
                return _settingsService.GetValueString(SettingType.IPAddress);
            }
        }

        public DAL(EAManagement eam)
        {
            // This must be assigned first, because the _timeout getter used on the next line reads
            // from it.
            _settingsService = eam.GetSettingsService();
            _tcpClient = new MelveDexTcpClient(_timeout,eam.PluginLogger.GetLogHandle());
            _pluginLogger = eam.PluginLogger;
        }

        public bool Connected { get { return _tcpClient.Connected; } }

        public async Task ConnectAsync()
        {
            // Skips Connect when the client already reports a connection.
            if (_tcpClient.Connected)
            {
                return;
            }
            await _tcpClient.Connect(_ip, _port);
        }

        public async Task CloseAsync()
        {
            if (!_tcpClient.Connected)
            {
                return;
            }
            // Close the Streams and TcpClient

            await _tcpClient.Close();
        }

        public async Task<string> SendAndReceive(string request)
        {
            Byte[] bRequest = Encoding.ASCII.GetBytes(request);
            // Convert.ToInt16 throws OverflowException above 32767 bytes. HostToNetworkOrder plus
            // BitConverter gives big-endian bytes on any host, so a 300-byte request gets the
            // prefix 0x01 0x2C and a 302-byte frame.
            short bLen = IPAddress.HostToNetworkOrder(Convert.ToInt16(bRequest.Length));
            Byte[] byteLen = new Byte[2];
            byteLen = BitConverter.GetBytes(bLen);
            Byte[] bRequestWithLen = new Byte[byteLen.Length + bRequest.Length];


            byteLen.CopyTo(bRequestWithLen, 0);
            bRequest.CopyTo(bRequestWithLen, byteLen.Length);
            var response = await _tcpClient.SendAndReceive(bRequestWithLen);
            // Keeps reading while the client returns ResponseHandler.Empty. The loop ends only
            // with a non-empty response or an exception from Receive.
            while (response == ResponseHandler.Empty)
            {
                response = await _tcpClient.Receive();
            }
            return response;
        }
        /// <summary>
        /// Builds the same length-prefixed frame as SendAndReceive, but logs the request at DEBUG
        /// and does not wait for a reply. Pair it with ReceiveValidMessageAsync.
        /// </summary>
        public async Task Send(string request)
        {
            Byte[] bRequest = Encoding.ASCII.GetBytes(request);
            short bLen = IPAddress.HostToNetworkOrder(Convert.ToInt16(bRequest.Length));
            Byte[] byteLen = new Byte[2];
            byteLen = BitConverter.GetBytes(bLen);
            Byte[] bRequestWithLen = new Byte[byteLen.Length + bRequest.Length];


            byteLen.CopyTo(bRequestWithLen, 0);
            bRequest.CopyTo(bRequestWithLen, byteLen.Length);
            _pluginLogger.Log(LoggingLevel.DEBUG, "Sending : " + request);
            await _tcpClient.Send(bRequestWithLen); // Send request

        }
        public async Task<string> ReceiveValidMessageAsync()
        {
            return await _tcpClient.Receive();
        }

    }
}
