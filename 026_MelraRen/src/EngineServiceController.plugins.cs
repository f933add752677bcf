/*
 * Manages which plugins the engine knows about, along with their log files and log level. Adding
 * or removing a plugin writes the database first. If the in-memory list has already been loaded,
 * the list is then changed and the plugin's event handlers are attached or detached; otherwise the
 * list is loaded from the database instead. Each plugin gets its own LogService named after its
 * type and ID, and SetLoggingLevel rebuilds those per-plugin services as well as updating the
 * service log and the stored level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using ExternalAccessoryType = MelveDex.Factory.Standard2.ExternalAccessoryType;
using PluginFactory = MelveDex.Factory.Standard2.PluginFactory;
using LogService = MelraRen.Core.LogService;
using MelraRen.Core;
using System.Threading.Tasks;

namespace MelraRen
{
    public partial class EngineServiceController
    {

        public void AddPaymentPlugin(ExternalAccessoryType pspType, string id)
        {
            logService.ServiceLog(LoggingLevel.DEBUG, "AddPaymentPlugin()");

            // Types listed in NotSupportedPlugins are rejected before anything is built or stored.
            // A new plugin starts uninitialised, so Init is required before most device calls
            // accept it.
            if (!PluginIsSupported(pspType))
            {
                logService.ServiceLog(LoggingLevel.ERROR, $"{pspType} is not supported in LS Pay Service");
                throw new ServiceException(ServiceException.ServiceErrorCode.PSPTypeNotSupported, $"{pspType} is not supported in LS Pay Service");
            }

            var plugin = new PluginInformation
            {
                ID = id,
                EAM = PluginFactory.GetPluginFactory().GetEAM(pspType, id),
                PSPType = pspType,
                Initialized = false
            };
            
            //Add plugin id to the logService to separate logs from different plugins to seperate files.
            string fileName = pspType.ToString()+"-" + id;
            // The file name is the enum name, a hyphen and the ID, so type ReadThruPlugin with ID
            // "7" gives "ReadThruPlugin-7". GetLog and SetLoggingLevel rebuild the same name to
            // reach this file.
            LogService log = new LogService(fileName);
            log.MinLoggingLevel = logService.MinLoggingLevel;
            plugin.EAM.SetLogService(log);
            
            // The row is written before the list update so that the reload branch below finds the
            // new plugin.
            db.AddPluginInfo(plugin.ID, plugin.PSPType);

            //If the init has not already happened, that `localPluginList` is null
            if (localPluginList == null)
            {
                // In this branch the object built above is not added. The list, including the new
                // row, is built from the database, and its events are wired there.
                LoadPluginListFromDatabase();
            }
            else
            {
                // The plugin is added before LoadEvents because LoadEvents finds it in
                // localPluginList by ID to attach its handlers.
                localPluginList.Add(plugin);
                LoadEvents(plugin.EFT, plugin.ID);
                LoadEvents(plugin.EAM, plugin.ID);
            }

            logService.ServiceLog(LoggingLevel.INFO, "Payment plugin successfully added " + plugin.ToString());
        }

        public void RemovePaymentPlugin(string id)
        {
            logService.ServiceLog(LoggingLevel.DEBUG, "RemovePaymentPlugin()");

            // GetPlugin runs with false, so an uninitialised plugin can be removed. An unknown ID
            // throws inside the task, and Wait() surfaces that exception wrapped in an
            // AggregateException. The plugin is not terminated here.
            Task.Run(() =>
            {
                var plugin = GetPlugin(id, false);
                db.DeletePluginInfo(plugin.ID);

                //If the init has not already happened, that `localPluginList` is null
                if (localPluginList == null)
                {
                    LoadPluginListFromDatabase();
                }
                else
                {
                    // Handlers are detached before Remove because UnloadEvents looks the plugin up
                    // in localPluginList by ID.
                    UnloadEvents(plugin.EFT, plugin.ID);
                    UnloadEvents(plugin.EAM, plugin.ID);
                    localPluginList.Remove(plugin);
                }
                
                logService.ServiceLog(LoggingLevel.INFO, "Payment plugin successfully removed " + plugin.ToString());
            }).Wait();
        }

        public void RemoveAllPaymentPlugins()
        {
            logService.ServiceLog(LoggingLevel.DEBUG, "RemoveAllPaymentPlugins()");

            // The list is replaced with an empty one rather than null, so later calls do not
            // reload from the database. Handlers on the dropped plugins are not detached here, and
            // the plugins are not terminated.
            Task.Run(() =>
            {
                db.DeleteAllPlugins();
                
                // Clear out KeyValueStore
                ClearAllSettings();

                // Clear out list
                localPluginList = new List<PluginInformation>();

                logService.ServiceLog(LoggingLevel.INFO, "All payment plugins successfully removed");
            }).Wait();
        }

        /// <summary>
        /// PSPType is reported as the enum's numeric value, with PSPName holding its name.
        /// </summary>
        public List<TerminalConnection> GetAllPaymentPlugins()
        {
            logService.ServiceLog(LoggingLevel.DEBUG, "GetAllPaymentPlugins()");

            List<TerminalConnection> terminalConnections = new List<TerminalConnection>();

            if (localPluginList == null)
            {
                LoadPluginListFromDatabase();
            }

            foreach (var plugin in localPluginList)
            {
                terminalConnections.Add(new TerminalConnection
                {
                    ID = plugin.ID,
                    PSPType = (int)plugin.PSPType,
                    Initialized = plugin.Initialized,
                    PSPName = plugin.PSPType.ToString()
                });
            }

            return terminalConnections;
        }

        /// <summary>
        /// This walks every ExternalAccessoryType value and keeps those PluginIsSupported accepts,
        /// reporting each as its number and name.
        /// </summary>
        public List<SupportedPlugin> GetSupportedPlugins()
        {
            List<SupportedPlugin> overview = new List<SupportedPlugin>();
            
            Array values = Enum.GetValues(typeof(ExternalAccessoryType));

            foreach (int val in values)
            {
                if (PluginIsSupported((ExternalAccessoryType)val))
                {
                    overview.Add(new SupportedPlugin { PSPType = val, Name = ((ExternalAccessoryType)val).ToString() });
                }
            }

            return overview;
        }

        /// <summary>
        /// This returns false only for the types in NotSupportedPlugins; every other enum value
        /// counts as supported.
        /// </summary>
        private bool PluginIsSupported(ExternalAccessoryType type)
        {
            if (NotSupportedPlugins.Exists(x => x == type))
            {
                return false;
            }
            return true;
        }

        public byte[] GetLog(ExternalAccessoryType pspType, string id)
        {
            logService.ServiceLog(LoggingLevel.DEBUG, "GettingLog()");
            
            logService.ServiceLog(LoggingLevel.INFO, "PSPType: " + pspType.ToString() + " ID: " + id);

            //Add plugin id to the logService to separate logs from different plugins to seperate files.
            string fileName = pspType.ToString() + "-" + id;
            // This builds a LogService on the same type-and-ID file name used when the plugin was
            // added and returns its logs. The ID is not looked up, so no registered plugin is
            // needed.
            LogService log = new LogService(fileName);
            return log.GetLogs();
        }

        /// <summary>
        /// Each ConnectionType value becomes an anonymous object with Value set to its number and
        /// Name set to its name.
        /// </summary>
        public List<object> GetConnectionTypes()
        {
            List<object> connectionTypes = new List<object>();

            Array values = Enum.GetValues(typeof(ConnectionType));

            foreach (int val in values)
            {
                connectionTypes.Add(new { Value = val, Name = ((ConnectionType)val).ToString() });
            }

            return connectionTypes;
        }

        public void SetLoggingLevel(LoggingLevel newLogLevel)
        {
            logService.ServiceLog(LoggingLevel.DEBUG, "SetLoggingLevel()");
            //If the init has not already happened, that `localPluginList` is null
            if (localPluginList == null)
            {
                LoadPluginListFromDatabase();
            }

            // A new LogService replaces each plugin's existing one, while the service log's level
            // is changed in place below.
            foreach (PluginInformation plugin in localPluginList)
            {
                //Add plugin id to the logService to separate logs from different plugins to seperate files.
                string fileName = plugin.PSPType.ToString() + "-" + plugin.ID;
                LogService log = new LogService(fileName);
                log.MinLoggingLevel = newLogLevel;
                plugin.EAM.SetLogService(log);
            }

            this.logService.MinLoggingLevel = newLogLevel;

            // The level is stored, so the constructor restores it on the next start.
            db.SetLogLevel(newLogLevel);
        }

        public LoggingLevel GetLoggingLevel()
        {
            logService.ServiceLog(LoggingLevel.DEBUG, "GetLoggingLevel()");

            // This reads the stored level, not the in-memory one; the two match after
            // SetLoggingLevel.
            return db.GetLogLevel();
        }

        /// <summary>
        /// Each call applies at most one change. An empty dbList clears the list. Otherwise the
        /// first database entry missing from the list is added and the method returns; only if none
        /// is missing is the first list entry absent from dbList removed. Event handlers are not
        /// attached or detached here.
        /// </summary>
        private void UpdatePluginList(List<PluginInformation> dbList)
        {

            if (!dbList.Any())
            {
                localPluginList.Clear();
                return;
            }

            foreach (var plugin in dbList)
            {
                if (localPluginList.FirstOrDefault(p => p.ID == plugin.ID) == null)
                {
                    localPluginList.Add(plugin);
                    return;
                }
            }

            foreach (var plugin in localPluginList)
            {
                if (dbList.FirstOrDefault(p => p.ID == plugin.ID) == null)
                {
                    localPluginList.Remove(plugin);
                    // Returning right after Remove keeps the foreach from going on over a modified
                    // list, which would throw InvalidOperationException.
                    return;
                }
            }
        }
    }
}
