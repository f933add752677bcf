/*
 * Holds the controller's single shared instance and the state its parts use: the database
 * controller, the in-memory plugin list, the service log and the SignalR hub clients. The list is
 * loaded lazily from the database, and each loaded plugin's EFT and EAM objects have their events
 * wired to that plugin's own handlers. GetPlugin is the lookup the per-plugin calls go through.
 * The hub methods push events either to one connection or to a group named after the plugin ID,
 * and the settings methods forward to each plugin's settings service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelveDex.Domain;
using MelveDex.Domain.EAM;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using ExternalAccessoryType = MelveDex.Factory.Standard2.ExternalAccessoryType;
using Microsoft.VisualBasic;
using MelraRen.Core;
using MelraRen.Core.SQLite;
using LogService = MelraRen.Core.LogService;
using Microsoft.AspNetCore.SignalR;
using System.Runtime;
using MelveDex.Domain.ECOM;

namespace MelraRen
{
    public partial class EngineServiceController
    {
        /// <summary>
        /// This is set once in the constructor, where a caller-supplied controller replaces the
        /// default DataBaseController.
        /// </summary>
        private readonly IDataBaseController db;

        /// <summary>
        /// These are the types that AddPaymentPlugin rejects and GetSupportedPlugins leaves out.
        /// </summary>
        private readonly List<ExternalAccessoryType> NotSupportedPlugins = new List<ExternalAccessoryType> { ExternalAccessoryType.None, ExternalAccessoryType.ReadThruPlugin, ExternalAccessoryType.EFTPOSPlugin };

        /// <summary>
        /// This is null until first loaded, and methods that read it call
        /// LoadPluginListFromDatabase first while it is null. RemoveAllPaymentPlugins sets it to an
        /// empty list, which counts as loaded.
        /// </summary>
        private List<PluginInformation> localPluginList;

        private readonly LogService logService;

        /// <summary>
        /// This is created by the first GetInstance call; later calls return it and ignore their
        /// argument.
        /// </summary>
        private static EngineServiceController instance;

        /// <summary>
        /// This stays null until UpdateHubClients is called. The hub methods use ?. on it, so
        /// events raised before then are not sent.
        /// </summary>
        IHubClients Clients { get; set; }

        /// <summary>
        /// The service log's level is read from the database before the plugin list loads, so
        /// startup logging already uses the stored level.
        /// </summary>
        private EngineServiceController(IDataBaseController dbController)
        {
            logService = new LogService("Service");

            if (dbController == null) { db = new DataBaseController(logService); }
            else { db = dbController; }

            logService.MinLoggingLevel = db.GetLogLevel();

            LoadPluginListFromDatabase();
        }

        private void LoadPluginListFromDatabase()
        {
            // This does nothing once the list exists. Events are wired only after the whole list
            // is assigned, because LoadEvents looks each plugin up in localPluginList.
            if (localPluginList == null)
            {
                logService.ServiceLog(LoggingLevel.INFO, "LS Pay startup");
                localPluginList = db.GetAllPluginInfos();

                foreach (PluginInformation plugin in localPluginList)
                {
                    LoadEvents(plugin.EFT, plugin.ID);
                    LoadEvents(plugin.EAM, plugin.ID);
                }
            }
        }

        /// <summary>
        /// dbController matters only on the first call, when it is passed to the constructor; a
        /// null argument there selects the default DataBaseController.
        /// </summary>
        public static EngineServiceController GetInstance(IDataBaseController dbController = null)
        {
            if (instance == null)
            {
                instance = new EngineServiceController(dbController);
            }
            return instance;
        }


        public void UpdateHubClients(IHubContext<MelveDex> context)
        {
            Clients = context.Clients;
        }

        public static EngineServiceController Instance
        {
            get
            {
                return GetInstance(null);
            }
        }

        /// <summary>
        /// The checks run in this order: empty ID, load the list if needed, find the first plugin
        /// with a matching ID, then the initialised flag when checkIfInitialized is true. Every
        /// exception, including the ServiceExceptions thrown here, goes through
        /// ExceptionHandler.HandleBasicException before reaching the caller.
        /// </summary>
        private PluginInformation GetPlugin(string id, bool checkIfInitialized = true)
        {
            try
            {
                if (string.IsNullOrEmpty(id))
                {
                    logService.ServiceLog(LoggingLevel.ERROR, "Plugin ID missing");
                    throw new ServiceException(ServiceException.ServiceErrorCode.PluginDoesNotExist, "Plugin ID missing");
                }
                if (localPluginList == null)
                {
                    LoadPluginListFromDatabase();
                }
                PluginInformation plugin = localPluginList.Where(p => p.ID == id).FirstOrDefault();

                if (plugin == null)
                {
                    logService.ServiceLog(LoggingLevel.ERROR, "Plugin not found");
                    throw new ServiceException(ServiceException.ServiceErrorCode.PluginDoesNotExist, "Plugin not found");
                }

                if (checkIfInitialized && !plugin.Initialized)
                {
                    logService.ServiceLog(LoggingLevel.WARNING, "Terminal connection is not initialized: " + id);
                    throw new ServiceException(ServiceException.ServiceErrorCode.PluginNotInitialized, "Terminal connection is not initialized");
                }

                return plugin;
            }
            catch (Exception ex)
            {
                throw ExceptionHandler.HandleBasicException(ex);
            }
        }
        /// <summary>
        /// The exception is logged and returned rather than thrown, so callers write throw
        /// GetEAMNotSupportedException(...). For example, "[IReader.Read]" yields the message
        /// "[IReader.Read] is not supported in this plugin".
        /// </summary>
        private EAException GetEAMNotSupportedException(string feature)
        {
            logService.ServiceLog(LoggingLevel.ERROR, feature + " is not supported in this plugin");
            return new EAException(EAException.EAErrorCode.NotSupported, feature + " is not supported in this plugin");
        }
        /// <summary>
        /// This uses the same message format but returns an EFTException with the NotSupported
        /// code.
        /// </summary>
        private EFTException GetEFTNotSupportedException(string feature)
        {
            logService.ServiceLog(LoggingLevel.ERROR, feature + " is not supported in this plugin");
            return new EFTException(EFTException.EFTErrorCode.NotSupported, feature + " is not supported in this plugin");
        }

        /// <summary>
        /// This subscribes the handlers of the plugin with this ID for each event interface the
        /// object itself implements, and one object can match several. The plugin must already be
        /// in localPluginList; otherwise the lookup yields null and building the handler throws
        /// NullReferenceException.
        /// </summary>
        private void LoadEvents(object obj, string pluginId)
        {
            if (obj is IEAManagement eam)
            {
                eam.ConnectionStatusChanged += (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnConnectionStatusChanged;
            }

            if (obj is IBarcodeReaderService ibcReader)
            {
                ibcReader.BarcodeRead += (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnBarcodeBarcodeRead;
            }

            if (obj is IPairOnTerminal ipPair)
            {
                ipPair.PairingCodeCreated += (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnPairingCodeCreated;
            }

            if (obj is IPrinterService printer)
            {
                printer.PrintingEvent += (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnPrintingEvent;
            }

            if (obj is IPED iPED)
            {
                iPED.ProgressUpdate += (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnPublishProgressUpdate;
            }

            if (obj is IECOM ecom)
            {
                ecom.UrlGeneratedEngine += (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnUrlGenerated;
            }
        }
        /// <summary>
        /// This mirrors LoadEvents. A handler built from the same plugin object and method equals
        /// the one added, so it is removed, but only while the plugin can still be found in the
        /// list.
        /// </summary>
        private void UnloadEvents(object obj, string pluginId)
        {
            if (obj is IEAManagement eam)
            {
                eam.ConnectionStatusChanged -= (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnConnectionStatusChanged;
            }

            if (obj is IBarcodeReaderService ibcReader)
            {
                ibcReader.BarcodeRead -= (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnBarcodeBarcodeRead;
            }

            if (obj is IPairOnTerminal ipPair)
            {
                ipPair.PairingCodeCreated -= (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnPairingCodeCreated;
            }

            if (obj is IPrinterService printer)
            {
                printer.PrintingEvent -= (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnPrintingEvent;
            }

            if (obj is IPED iPED)
            {
                iPED.ProgressUpdate -= (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnPublishProgressUpdate;
            }

            if (obj is IECOM ecom)
            {
                ecom.UrlGeneratedEngine -= (localPluginList.FirstOrDefault(p => p.ID == pluginId)).OnUrlGenerated;
            }
        }

        #region Web Hub Connection
        /// <summary>
        /// This is sent to one client by connection ID, unlike the other events, which go to the
        /// group named after the plugin ID. The task from SendCoreAsync is not awaited, so a send
        /// failure is not observed here.
        /// </summary>
        public void OnUrlGenerated(string url, string connectionId) => Clients?.Client(connectionId).SendCoreAsync("OnUrlGenerated", new object[] { url}, default);

        /// <summary>
        /// pluginId is carried in the payload as well as in the group name, whereas the other group
        /// events send only their own data.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus connectionStatus,string pluginId) => Clients?.Group(pluginId).SendCoreAsync("OnConnectionStatusChanged", new object[] { connectionStatus,pluginId }, default);
        

        public void OnBarcodeBarcodeRead(string code, BarcodeType type, string pluginId) => Clients?.Group(pluginId).SendCoreAsync("OnBarcodeBarcodeRead", new object[] { code, type }, default);

        public void OnPrintingEvent(string status, string pluginId) => Clients?.Group(pluginId).SendCoreAsync("OnPrintingEvent", new object[] { status }, default);
        public void OnPairingCodeCreated(string message, string pluginId) => Clients?.Group(pluginId).SendCoreAsync("OnPairingCodeCreated", new object[] { message }, default);
        public void OnPublishProgressUpdate(string message, string pluginId) => Clients?.Group(pluginId).SendCoreAsync("OnPublishProgressUpdate", new object[] { message }, default);

        #endregion

        #region Settings

        public List<Setting> GetAllSettings(string pluginId)
        {
            // Settings can be read without initialisation; they come from the plugin's settings
            // service.
            var plugin = GetPlugin(pluginId, false);

            return plugin.EAM.GetSettingsService().GetAllSettings();
        }

        public bool UpdateValue(SettingType key, object value, string pluginId)
        {
            var plugin = GetPlugin(pluginId, false);
            // The catch rethrows unchanged, so exceptions from the settings service reach
            // UpdateSettings exactly as thrown.
            try
            {
                return plugin.EAM.GetSettingsService().UpdateValue(key, value);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public bool UpdateSettings(List<Setting> settings, string pluginId)
        {
            try
            {
                var result = true;
                Exception lastException = null;
                // Read-only settings are skipped, and a failing setting does not stop the loop.
                // For example, with three writable settings where the second throws
                // ArgumentException and the third InvalidOperationException, all three are tried
                // and the ArgumentException is rethrown. If every failure is of another type, a
                // SettingException with code Unknown is thrown instead.
                foreach (var setting in settings)
                {
                    if (!setting.IsReadOnly)
                    {
                        try
                        {
                            UpdateValue(setting.Key, setting.Value, pluginId);
                        }
                        catch (Exception e)
                        {
                            if (e is EngineException || e is ArgumentException)
                            {
                                lastException = e;
                            }
                            result = false;
                        }
                    }
                }

                if (!result)
                {
                    if (lastException == null)
                    {
                        throw new global::MelveDex.Domain.Settings.SettingException(global::MelveDex.Domain.Settings.SettingErrorCode.Unknown, "Not all settings saved successfully, some values have been reset to default. Please verify your settings");
                    }
                    else
                    {
                        // Rethrowing the stored exception this way resets its stack trace to this
                        // line.
                        throw lastException;
                    }
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        public bool ClearPluginSettings(string pluginId)
        {
            // This always returns true, so a failure surfaces only as an exception from the
            // settings service.
            var plugin = GetPlugin(pluginId, false);
            plugin.EAM.GetSettingsService().ClearSettings();
            return true;
        }

        public bool ClearAllSettings()
        {
            // This clears the whole key-value store through a new KeyValueStoreService, not just
            // one plugin's settings; RemoveAllPaymentPlugins calls it when dropping every plugin.
            var kvs = new global::MelveDex.Core.KeyValueStoreService(null);
            kvs.ClearAllSettings();
            return true;
        }
        #endregion
    }

}
