/*
 * Serves as the plugin's entry object. The constructor builds settings keyed by the id, then a
 * logger, then a Dal that reads its timeout from those settings, then an EAMService. GetEFT hands
 * the same Dal, settings and logger to every EFT it creates. Connection status is kept in one
 * field and reported through ConnectionStatusChanged only when it changes. Init and status queries
 * set Active and Terminate sets UnInitialised, and none of them contacts the terminal.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.DNA
{
    public class EAManagement : IEAManagement
    {
        private readonly EAMService _eamService;
        /// <summary>
        /// Starts at the enum's default value, so the first report of a different status raises the
        /// event.
        /// </summary>
        private ConnectionStatus _connectionStatus;
        private readonly ISettingsService _settingsService;
        private readonly IPluginLogger _pluginLogger;
        private readonly IDal _dal;
        private readonly string _id;
        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The key includes the id, so each instance reads its own settings. This must run
            // before the Dal is built, because the Dal constructor reads TimeoutValue from these
            // settings.
            _settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.DNA.Standard-"+id));
            _id = id;
            _pluginLogger = new PluginLogger();
            _dal = new Dal(_settingsService, _pluginLogger);
            _eamService = new EAMService(_dal);
        }

        /// <summary>
        /// Reports Active without contacting the terminal.
        /// </summary>
        public Task InitAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            _pluginLogger.Log(LoggingLevel.DEBUG, "Plugin: MelveDex.Plugin.DNA.Standard");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in init: " + ex);
                return Task.CompletedTask;
            }
        }

        public Task TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");

            try
            {
                // UnInitialised is set on both paths, so a later InitAsync raises the event with
                // Active again.
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                _pluginLogger.Log(LoggingLevel.ERROR, "Error in terminate: " + ex);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");

            // Each call builds a new EFT with its own validation, id-scoped key-value store and
            // EFTService, while sharing this instance's Dal, settings and logger.
            return new EFT(_dal, _settingsService, _pluginLogger, _id);
        }

        /// <summary>
        /// The status is always Active, since nothing inside the try block talks to the
        /// terminal.
        /// </summary>
        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");

            try
            {
                OnConnectionStatusChanged(ConnectionStatus.Active);
                // Task.Run only wraps a constant, so the result is always Active.
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, $"GetConnectionStatusAsync() failed: {ex}");
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return Task.Run(() => ConnectionStatus.Undefined);
            }
        }


        public async Task<System.Collections.Generic.List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");

            // This instance is passed in, so the feature list is worked out from this object.
            return await InterfaceService.GetTypesAsync(this);
        }


        public ISettingsService GetSettingsService()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "SetLogService()");
            // Dal and every EFT from GetEFT share this logger, so their later log calls also go to
            // the new service.
            _pluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// Handlers run synchronously inside this call. The field is set before Invoke, so a
        /// handler exception leaves the new status recorded. In GetConnectionStatusAsync that
        /// exception leads to Undefined being reported.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // only send events on changes
            if (status != _connectionStatus)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status);
                _connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
