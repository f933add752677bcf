/*
 * Builds and owns the plugin's shared services and tracks its reported connection status. The
 * constructor registers the plugin settings on a settings service named from the instance id, then
 * builds one logger, one data-access layer and an EAMService over them. GetEFT hands out payment
 * objects that share those instances. Connection status lives in one field. TerminateAsync and
 * GetConnectionStatusAsync report status only through OnConnectionStatusChanged, which raises
 * ConnectionStatusChanged when the value actually differs from the last one stored.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RenbeNor.DataAccessLayer;
using MelveDex.Plugin.RenbeNor.PluginLogger;
using MelveDex.Plugin.RenbeNor.Services;
using LoggingLevel = MelveDex.Domain.LoggingLevel;

namespace MelveDex.Plugin.RenbeNor
{
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        /// <summary>
        /// Starts at the enum's default value, so a first report of that same value raises no
        /// event.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The service name combines the plugin name with the id, so instances built with
            // different ids get differently named settings services. CreateSettings adds every
            // plugin setting and returns the instance it was given.
            _settingsService = Settings.CreateSettings(new SettingsService($"MelveDex.Plugin.RenbeNor-{id}"));
            _pluginLogger = new PluginLogger.PluginLogger();
            _dal = new Dal(_settingsService, _pluginLogger);
            _eamService = new EAMService(_dal);
        }
        /// <summary>
        /// Only logs. The returned task is already completed, so callers awaiting it continue at
        /// once.
        /// </summary>
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"InitAsync()");

            _pluginLogger.Log(LoggingLevel.INFO, "Plugin: MelveDex.Plugin.RenbeNor");
            try
            {
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in init: {e}");
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"TerminateAsync()");
            try
            {
                // Goes through OnConnectionStatusChanged, so subscribers hear UnInitialised only
                // if the stored status was something else.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);

                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, $"Error in terminate: {e}");
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Each call builds a new EFT, and each EFT creates its own EFTService and progress
        /// subscription. The data-access layer, settings and logger are shared with this object.
        /// </summary>
        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetEFT()");

            return new EFT(_dal, _settingsService, _pluginLogger);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetConnectionStatusAsync()");
            try
            {
                // The status is set to Active without contacting the terminal, and the event fires
                // before the task is returned. For example, two calls in a row raise the event
                // once but return Active both times.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active );
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, $"GetConnectionStatusAsync() failed: {e}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined );
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetPluginFeaturesAsync()");

            // Passes this object so InterfaceService can work out the features from it.
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"GetSettings()");

            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"SetLogService()");

            // The logger keeps the given service; log calls from before this point went through
            // whatever the logger had until then.
            _pluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// The event fires only on a real change. Reporting Active, Active, UnInitialised raises it
        /// twice, and the field is updated before subscribers run.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.DEBUG, $"Connection status changed to: {status}");
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
