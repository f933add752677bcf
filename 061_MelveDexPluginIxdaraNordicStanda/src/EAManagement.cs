using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.Nordic.Standard
{
    /// <summary>
    /// Ixdara Nordic's EAManagement: Init starts the VIM, waits for the terminal to connect and
    /// logs in; Terminate logs out and shuts the VIM down.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// The service that allows you to store key/value in a storage
        /// </summary>
        internal KeyValueStoreService KeyValueStoreService;
        /// <summary>
        /// The setting service that allows you to retrieve values from MelveDexAgent's setting
        /// </summary>
        internal ISettingsService SettingsService;

        /// <summary>
        /// Handling connection with Terminal
        /// </summary>
        internal DAL Dal;

        private ConnectionStatus _connectionStatus;
        private PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Plugin's Logger
        /// </summary>
        internal PluginLogger PluginLogger
        {
            get
            {
                if (_pluginLogger == null)
                {
                    _pluginLogger = new PluginLogger();
                }
                return _pluginLogger;
            }
        }

        public EAManagement(string id)
        {
            SettingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Ixdara.Nordic.Standard-" + id));
            KeyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Ixdara.Nordic.Standard-" + id);
            Dal = new DAL(PluginLogger);
        }

        /// <summary>
        /// Starts the VIM and logs in to the terminal once it has connected.
        /// </summary>
        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");

            if (!await Dal.Login(SettingsService, OnConnectionStatusChanged))
            {
                PluginLogger.Log(LoggingLevel.ERROR, "Login to the terminal failed");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not perform device log in");
            }
        }

        /// <summary>
        /// Logs out from the terminal and shuts the VIM down.
        /// </summary>
        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            try
            {
                await Dal.Logout(SettingsService.GetValueString(SettingType.POSId));
                await Dal.Cleanup();
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.FATAL, "Something failed in Terminate: " + e.ToString());
            }
            OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            return new EFT(this, PluginLogger);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            return Task.FromResult(_connectionStatus);
        }

        public async Task<System.Collections.Generic.List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return SettingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status.ToString());
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
