using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    /// <summary>
    /// Entry point the payment engine creates for each plugin instance. It owns the settings, the
    /// logger and the data access object that every EFT instance shares.
    /// </summary>
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        private ConnectionStatus _connectionStatus;

        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        // constructor
        public EAManagement(string id)
        {
            // The id goes into the settings service name, so two instances with different ids keep
            // separate settings stores.
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.SytaRen.GALVIVO-{id}"));

            _pluginLogger = new PluginLogger();

            // One Dal per plugin instance. GetEFT hands this same object to every EFT it creates.
            _dal = new Dal(_settingsService, _pluginLogger);

            _eamService = new EAMService(_dal);
        }

        // interface method
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(InitAsync)}()");

            // log the plugin id
            _pluginLogger.Log(LoggingLevel.TRACE, "Plugin: MelveDex.Plugin.SytaRen.GALVIVO");

            try
            {
                // Marks the plugin Active without any contact with a terminal. The try block
                // only guards the subscriber that this raises.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in init: {e}");
                return Task.CompletedTask;
            }
        }

        // interface method
        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(TerminateAsync)}()");

            try
            {
                // When a subscriber throws, the catch sets UnInitialised again. That second call
                // does nothing, because the field was already updated before Invoke ran.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in terminate: {e}");
                return Task.CompletedTask;
            }
        }

        // interface method
        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetEFT)}()");
            // A new EFT is created on every call, but all of them share this instance's Dal,
            // settings and logger.
            return new EFT(_dal, _settingsService, _pluginLogger);
        }

        // interface method
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetConnectionStatusAsync)}()");

            try
            {
                // Always reports Active. The Undefined path runs only when a
                // ConnectionStatusChanged subscriber throws.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"{nameof(GetConnectionStatusAsync)}() failed: {e}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }

        // for gouping the plugin supported xternal accessory types
        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(GetPluginFeaturesAsync)}()");
            return await InterfaceService.GetTypesAsync(this);
        }

        // interface method
        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return _settingsService;
        }

        // interface method
        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"{nameof(SetLogService)}()");
            // Log calls made before this point go to a logger that has no log service attached.
            _pluginLogger.SetLogService(logService);
        }

        // interface method
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // The event fires only on a real change, so repeated Active reports from
            // GetConnectionStatusAsync raise it at most once. The field starts at the enum default
            // value, so the first call with that value raises nothing.
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.INFO, $"Connection status changed to: {status}");
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
