/*
 * Manages two TCP connections to one terminal address. The main channel, on MainPort, carries
 * requests and their replies, and the status channel, on the secondary port, reads newline-ended
 * status messages. Settings are read from the settings service on each property access, so a
 * changed value applies at the next connect or send. Connect opens the status channel before the
 * main one, and Close shuts them down in the same order.
 */
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Threading.Tasks;
using System.Net.Sockets;

namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    internal class DAL
    {
        private MelveDexTcpClient client;
        private MelveDexTcpClient status;
        private readonly PluginLogger _pluginLogger;
        private readonly ISettingsService settingsService;

        private string IPAddress => settingsService.GetValueString(SettingType.IPAddress);
        private int MainPort => settingsService.GetValueInt(SettingType.MainPort);
        private int MessagePort => settingsService.GetValueInt(SettingType.SecondaryPort);
        /// <summary>
        /// Pause, in milliseconds, taken before every Send.
        /// </summary>
        private int DelayInMilliseconds => settingsService.GetValueInt(SettingType.DelayValue);
        private int Timeout => settingsService.GetValueInt(SettingType.TimeoutValue);

        public bool IsMainConnected => client != null && client.Connected;
        public bool IsStatusConnected => status != null && status.Connected;
        
        public DAL(ISettingsService settings, PluginLogger pluginLogger)
        {
            settingsService = settings;
            _pluginLogger = pluginLogger;

            // Timeout is held in milliseconds but divided by 1000 with integer division, so 2500
            // gives 2 and any value under 1000 gives 0.
            client = new MelveDexTcpClient(Timeout / 1000, _pluginLogger.GetLogHandle(), "Main");
            status = new MelveDexTcpClient(Timeout / 1000, _pluginLogger.GetLogHandle(), "Status");
        }

        public async Task Connect()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Message port: " + (status != null && status.Connected == false ? "not connected" : "Already connected"));
            if (!IsStatusConnected)
            {
                try
                {
                    await status.Connect(IPAddress, MessagePort);
                }
                catch (SocketException)
                {
                    // A socket error on the first attempt discards the client and retries once
                    // with a fresh one. An error on the retry propagates, so the main channel is
                    // then not attempted at all.
                    status = new MelveDexTcpClient(Timeout / 1000, _pluginLogger.GetLogHandle(), "Status");
                    await status.Connect(IPAddress, MessagePort);
                }
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Client port: " + (client != null && client.Connected == false ? "not connected" : "Already connected"));
            if (!IsMainConnected)
            {
                try
                {
                    await client.Connect(IPAddress, MainPort);
                }
                catch (SocketException)
                {
                    client = new MelveDexTcpClient(Timeout / 1000, _pluginLogger.GetLogHandle(), "Main");
                    await client.Connect(IPAddress, MainPort);
                }
            }
        }

        public async Task Close()
        {
            try
            {
                await status.Close();
            }
            catch (SocketException)
            {
                // Clearing the field after a socket error makes IsStatusConnected report false.
                status = null;
            }

            try
            {
                await client.Close();
            }
            catch (SocketException)
            {
                client = null;
            }
        }

        public async Task<string> Receive()
        {
            return await client.Receive("\n");
        }

        public async Task<string> GetStatus()
        {
            return await status.Receive("\n");
        }

        public async Task Send(string request)
        {
            // The delay runs before the write on every call, so three sends in a row take at least
            // three times DelayInMilliseconds.
            await Task.Delay(DelayInMilliseconds);
            await client.Send(request, true);
        }
    }
}
