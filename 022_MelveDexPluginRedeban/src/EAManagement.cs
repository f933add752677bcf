/*
 * Manages the Redeban plugin's lifecycle and reports its connection status to the host. InitAsync
 * builds the DAL once from a per-instance settings service, then opens the port through the static
 * DAL.Open and closes it again through DAL.Close. TerminateAsync closes the port and clears the
 * DAL. Every status change goes through OnConnectionStatusChanged, which drops repeated values
 * before raising ConnectionStatusChanged. GetEFT hands this instance to each new EFT object.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using static MelveDex.Domain.LoggingLevel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ConnectionStatus = MelveDex.Domain.ExternalAccessoryManagement.ConnectionStatus;

namespace MelveDex.Plugin.Redeban
{
    public class EAManagement : IEAManagement
    {
        /// <summary>
        /// Starts as UnInitialised, so the first report of any other status raises the event.
        /// </summary>
        private ConnectionStatus _connectionStatus = ConnectionStatus.UnInitialised;

        private readonly ISettingsService _settingsService;
        /// <summary>
        /// A null value means the plugin is not initialised. TerminateAsync sets it back to null,
        /// and RequestValidation throws when it is given a null DAL.
        /// </summary>
        internal DAL dal;
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Created on first use, so logging works even before SetLogService has been called.
        /// </summary>
        internal PluginLogger PluginLogger => _pluginLogger ?? (_pluginLogger = new PluginLogger());

        public event ConnectionStatusChanged ConnectionStatusChanged;

        public EAManagement(string id)
        {
            // The store name includes the id, so each plugin instance keeps its own settings.
            _settingsService = Settings.CreateSettings(new SettingsService(" MelveDex.Plugin.Redeban-" + id));
        }

        public Task InitAsync()
        {
            PluginLogger.Log(INFO, "InitAsync()");
            PluginLogger.Log(INFO, "Plugin: MelveDex.Plugin.Redeban");
            try
            {
                // Only the first call builds the DAL. Later calls return at once, but the finally
                // block below still runs DAL.Close and reports Inactive.
                if (dal == null)
                {
                    PluginLogger.Log(DEBUG, "Initializing plugin");
                    // The status returned by DAL.Open is reported straight away, so subscribers
                    // see it before the finally block replaces it.
                    dal = new DAL(_settingsService);
                    //Open && Close to check if communication with the device its ok.
                    OnConnectionStatusChanged(DAL.Open(PluginLogger));
                    return Task.CompletedTask;
                }
                PluginLogger.Log(DEBUG, "Plugin already initialized");
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                PluginLogger.Log(WARNING, "Something failed in Init: " + e);
                return Task.CompletedTask;
            }
            finally
            {
                // Runs on every path through InitAsync. After Open reports Active, a successful
                // Close then reports Inactive, so a finished init leaves the status at Inactive.
                // If Close throws, the status becomes UnInitialised.
                try
                {
                    DAL.Close(PluginLogger);
                    OnConnectionStatusChanged(ConnectionStatus.Inactive);
                }
                catch (Exception e)
                {
                    OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                    PluginLogger.Log(WARNING, "Something failed in Init. The system tried to Close the COM Port after attempting to Opening it: " + e);
                }
            }
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(INFO, "TerminateAsync()");
            try
            {
                // If Close throws, the next line never runs and dal keeps its value, so a later
                // InitAsync will skip building a new DAL.
                DAL.Close(PluginLogger);
                dal = null;
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                PluginLogger.Log(WARNING, "Something failed in Terminate: " + e);
                return Task.CompletedTask;
            }
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(INFO, "GetEFT()");
            // Each call returns a new EFT bound to this instance.
            return new EFT(this);
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(INFO, "GetConnectionStatusAsync()");
            try
            {
                // Reports Active without asking the device. The event fires only if the stored
                // status was something else.
                OnConnectionStatusChanged(ConnectionStatus.Active);
                return Task.Run(() => ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                PluginLogger.Log(WARNING, "GetConnectionStatusAsync() failed: " + e);
                OnConnectionStatusChanged(ConnectionStatus.Inactive);
                return Task.Run(() => ConnectionStatus.Inactive);
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(INFO, "GetPluginFeaturesAsync()");
            // InterfaceService reads the feature list from this instance.
            return await InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(INFO, "GetSettings()");
            return _settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(INFO, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Filters out repeated statuses: two Inactive reports in a row raise only one event.
            if (status != _connectionStatus)
            {
                PluginLogger.Log(TRACE, "Connection status changed to: " + status);
                _connectionStatus = status;
                // The null-conditional call allows the plugin to run with no subscribers.
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
