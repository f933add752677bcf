using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.DNA
{
    /// <summary>
    /// One instance per plugin id; the id picks both the settings store name and the key-value
    /// store used by each EFT object.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;
        private readonly string _id;
        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            _settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.DNA.Standard-"+id));
            _id = id;
            _pluginLogger = new PluginLogger();
            _dal = new Dal(_settingsService, _pluginLogger);
            _eamService = new EAMService(_dal);
        }

        /// <summary>
        /// Reports Connected without contacting the terminal.
        /// </summary>
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.Debug, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.Debug, "Plugin: MelveDex.Plugin.DNA.Standard");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Connected);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.Error, "Error in init: " + ex);
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.Debug, "TerminateAsync()");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Disconnected);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                OnConnectionStatusChanged(ConnectionStatus.Disconnected);
                _pluginLogger.Log(LoggingLevel.Error, "Error in terminate: " + ex);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.Debug, "GetEFT()");

            // Each call builds a new EFT object with its own store and services, sharing only the
            // Dal, settings and logger.
            return new EFT(_dal, _settingsService, _pluginLogger, _id);
        }

        /// <summary>
        /// The status is always Connected, since nothing inside the try block talks to the
        /// terminal.
        /// </summary>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.Debug, "GetConnectionStatusAsync()");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Connected);
                return Task.Run(() => ConnectionStatus.Connected);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.Warning, $"GetConnectionStatusAsync() failed: {ex}");
                OnConnectionStatusChanged(ConnectionStatus.NotConnected);
                return Task.Run(() => ConnectionStatus.NotConnected);
            }
        }


        public async Task<System.Collections.Generic.List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.Debug, "GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }


        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.Debug, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.Debug, "SetLogService()");
            _pluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// _connectionStatus starts at the enum default, so a first status equal to that default
        /// raises no event.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // only send events on changes
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.Notice, "Connection status changed to: " + status);
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
