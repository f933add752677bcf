/*
 * Gives the host a Planet Payment plugin that talks to the terminal through one short-lived TCP
 * exchange per call, using the IP address, port and timeout from settings. InitAsync and
 * GetConnectionStatusAsync both send a status-check request through ExchangeAsync. They map an
 * approved result to Active and anything else, including a thrown error, to Undefined, then pass
 * it to OnConnectionStatusChanged. That method keeps the last status in a field and raises
 * ConnectionStatusChanged only when the value differs. Each EFT handed out by GetEFT uses this
 * instance's settings, key-value store, logger and ExchangeAsync.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PlanetPayment.Standard.COM;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.PlanetPayment.Standard
{
    /// <summary>
    /// Plugin entry point for the Planet Payment terminal, reached over TCP with one XML request and
    /// one XML response per connection. Owns the settings, the key-value store that the request
    /// builders record the last transaction in, and the connection status.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Internal and not readonly so EFT can hand it to RequestHandler; its name, like the
        /// settings name, is built from the constructor id.
        /// </summary>
        internal KeyValueStoreService KeyValueStoreService;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// Starts at the enum's default value, and OnConnectionStatusChanged compares against it,
        /// so a first status equal to that default raises no event.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private PluginLogger _pluginLogger;

        /// <summary>
        /// Created on first use and then kept, so this class, every EFT and SetLogService all work
        /// on the same logger instance.
        /// </summary>
        internal PluginLogger PluginLogger => _pluginLogger ?? (_pluginLogger = new PluginLogger());

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The id becomes a suffix of both the settings and store names, so instances built
            // with different ids read and write under different names.
            _settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.PlanetPayment.Standard-" + id));
            KeyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.PlanetPayment.Standard.Store-" + id);
        }

        /// <summary>
        /// Asks the terminal for its status; the plugin is Active only when the terminal answers.
        /// </summary>
        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            PluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.PlanetPayment.Standard");
            // A failed check does not throw: CheckStatusAsync turns any error into Undefined, so
            // InitAsync completes even when the terminal is unreachable and the status reports it.
            OnConnectionStatusChanged(await CheckStatusAsync());
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
            // Only the status changes here; ExchangeAsync opens and closes its own connection each
            // time, so no connection is held between calls.
            OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
            return Task.CompletedTask;
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
            // A new EFT on every call, but all of them share this instance's logger, settings and
            // store.
            return new EFT(this);
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
            // Probes the terminal rather than returning the cached field, so each call costs a
            // round trip and can also raise the event.
            var status = await CheckStatusAsync();
            OnConnectionStatusChanged(status);
            return status;
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// One exchange with the terminal: connect, send the request, read one Response document, close.
        /// </summary>
        internal async Task<string> ExchangeAsync(string request)
        {
            // A new DAL per exchange, so overlapping calls, such as CancelAsync while a purchase
            // waits, each work on their own DAL instance.
            var dal = new DAL();
            // Settings are read on every exchange, so a changed address, port or timeout applies
            // to the next call. The connect sits before the try, so if it throws, CloseAsync is
            // not reached.
            await dal.ConnectAsync(_settingsService.GetValueString(SettingType.IPAddress), _settingsService.GetValueInt(SettingType.MainPort),
                _settingsService.GetValueInt(SettingType.TimeoutValue), PluginLogger);
            try
            {
                await dal.Send(request);
                return await dal.Receive();
            }
            finally
            {
                // Runs after Send and Receive whether they succeed or throw, so the connection is
                // closed before the response or the error reaches the caller.
                await dal.CloseAsync();
            }
        }

        private async Task<ConnectionStatus> CheckStatusAsync()
        {
            try
            {
                // A parse or network failure, or any result code other than
                // ResponseHandler.Approved, ends as Undefined; there is no separate failed state.
                var response = ResponseHandler.Parse(await ExchangeAsync(RequestHandler.CreateCheckStatusRequest()));
                return response.ResultCode == ResponseHandler.Approved ? ConnectionStatus.Active : ConnectionStatus.Undefined;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Status check failed: " + ex.Message);
                return ConnectionStatus.Undefined;
            }
        }

        /// <summary>
        /// Only a real change is logged and raised: two checks in a row that both return Active
        /// raise the event once.
        /// </summary>
        private void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status);
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
