// EAManagement of the LorsaDex PAX plugin, which the folder lacks and PluginFactory creates: the
// members RequestHandler calls (SettingsService, PluginLogger, OnConnectionStatusChanged) and the
// Domain calls, after the siblings' pattern (034). It keeps the sign-in between calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorsaDex.PAX
{
    /// <summary>
    /// Holds one instance's settings, key-value store, sign-in and connection status. Each EFT and
    /// RequestHandler is handed this object and reads those members from it.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        private readonly ISettingsService settingsService;
        /// <summary>
        /// This single logger is shared with every EFT created here through the PluginLogger
        /// property, so SetLogService reaches all of them.
        /// </summary>
        private readonly PluginLogger pluginLogger = new PluginLogger();
        /// <summary>
        /// Starts as UnInitialised and changes only through OnConnectionStatusChanged.
        /// </summary>
        private ConnectionStatus connectionStatus = ConnectionStatus.UnInitialised;

        internal readonly KeyValueStoreService keyValueStoreService;
        /// <summary>
        /// InitAsync sets this and TerminateAsync clears it, and EFT passes its current value to
        /// each RequestHandler call, so it can be null after a failed start.
        /// </summary>
        internal Responses.Login LoginInfo { get; set; }

        internal ISettingsService SettingsService => settingsService;
        internal PluginLogger PluginLogger => pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // Settings and store are keyed by the same name plus the id, so instances with
            // different ids keep separate settings and stored transactions.
            settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.LorsaDex.PAX-" + id));
            keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.LorsaDex.PAX-" + id);
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, "Plugin: LorsaDex PAX");
            try
            {
                // Signs in once to check the settings; a failure is logged and the next call signs in again.
                LoginInfo = await new RequestHandler(this).LoginAsync();
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is swallowed, so InitAsync still
                // completes and LoginInfo keeps its earlier value.
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
            }
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            // The sign-in is dropped before the status change is announced.
            LoginInfo = null;
            OnConnectionStatusChanged(ConnectionStatus.Inactive);
            await Task.CompletedTask;
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            return await Task.FromResult(connectionStatus);
        }

        internal void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // A repeated status raises nothing; reporting Inactive twice fires the event once.
            if (connectionStatus != status)
            {
                // The field is set before the event fires, so a handler that calls
                // GetConnectionStatusAsync already sees the new status.
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
                PluginLogger.Log(LoggingLevel.TRACE, "Connection status updated to:" + status.ToString());
            }
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            // Each call builds a new EFT, but all of them share this object's sign-in, store and
            // logger.
            return new EFT(this);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }
    }
}
