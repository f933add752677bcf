/*
 * Plugin entry point for the Ixdara Israel terminal. It exposes connection handling, status
 * properties, card reading and an EFT object, all over one DAL instance. Each operation calls into
 * the DAL and passes the outcome to OnConnectionStatusChanged, which caches connectionStatus and
 * raises ConnectionStatusChanged only when the value differs. InitAsync checks the DAL file
 * directory and then connects and pings, which readies the DAL for the later calls. Settings and
 * key-value storage are named after the namespace plus the constructor's id, so instances built
 * with different ids use separate stores.
 */
using MelveDex.Core;
using MelveDex.Domain;
using System;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Threading.Tasks;
using System.Collections.Generic;
using MX.Models;
using CommandsStruct = MX.Models.CommandsStruct;
using System.Timers;
using MelveDex.Domain.EFT;
using System.IO;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    public class EAManagement : IEAManagement, IProperties, IReader
    {
        internal DAL dal;
        internal ISettingsService settingsService;
        internal KeyValueStoreService keyValueStoreService;
        protected ConnectionStatus connectionStatus;
        private PluginLogger _pluginLogger;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// Created on first access and then reused. The constructor reads it when building the DAL,
        /// so the DAL, every EFT returned by GetEFT and this class all share one logger instance.
        /// </summary>
        internal PluginLogger PluginLogger
        {
            get
            {
                if (this._pluginLogger == null)
                {
                    this._pluginLogger = new PluginLogger();
                }

                return this._pluginLogger;
            }
        }
        public EAManagement(string id)
        {
            // The id is appended with no separator, so id "2" gives the store name
            // "MelveDex.Plugin.Ixdara.Israel.Standard2"; the settings service on the next line
            // uses the same name.
            keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Ixdara.Israel.Standard" + id);
            settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Ixdara.Israel.Standard" + id));
            dal = new DAL(settingsService, keyValueStoreService, PluginLogger);
            // Starts at UnInitialised so the first Active or Undefined reported by InitAsync counts as a
            // change and raises the event.
            this.connectionStatus = ConnectionStatus.UnInitialised;
        }

        /// <summary>
        /// Returns the dal field, and builds a new DAL from the current settings service, key-value
        /// store and shared logger when the field is null. The methods below read the field
        /// directly rather than through this property.
        /// </summary>
        internal DAL Dal
        {
            get
            {
                if (dal == null)
                {
                    dal = new DAL(settingsService, keyValueStoreService, PluginLogger);
                }
                return dal;
            }
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "InitAsync()");
            PluginLogger.Log(LoggingLevel.TRACE, "Plugin: Ixdara Israel");
            try
            {
                // Without the DAL file directory the terminal is not contacted at all and the
                // status stays UnInitialised rather than Undefined, so a missing folder is not reported as a
                // connection fault.
                if (!Directory.Exists(dal.Filepath))
                {
                    PluginLogger.Log(LoggingLevel.ERROR, string.Format("The directory {0} does not exist", dal.Filepath));
                    OnConnectionStatusChanged(ConnectionStatus.UnInitialised);
                }
                else
                {
                    // Connect must complete before Ping. Ping sets Active when the terminal
                    // answers and Undefined when it does not, and anything either call throws is
                    // handled by the catch clauses below.
                    await dal.Connect();
                    await Ping();
                }
            }
            catch (EngineException)
            {
                // An EngineException is mapped to Undefined without logging here; one that comes
                // from Ping has already been logged inside Ping before it was rethrown.
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.ToString());
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "TerminateAsync()");
            try
            {
                // Disconnect reports its outcome as a bool, and that result alone picks the status
                // set below.
                if (await dal.Disconnect())
                {
                    // A successful disconnect is reported as Active and a failed one as Undefined;
                    // exceptions here only log and leave the status as it was.
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                }
                else
                {
                    OnConnectionStatusChanged(ConnectionStatus.Undefined);
                }
            }
            catch (EngineException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.ToString());
            }
            catch (Exception ex2)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex2.ToString());
            }
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetConnectionStatusAsync()");
            try
            {
                await Ping();
                await dal.GetStatus();
                // Reached only if both Ping and GetStatus complete without throwing. A Ping that
                // returns false has already set Undefined, and this line then sets Active again.
                OnConnectionStatusChanged(ConnectionStatus.Active);
            }
            catch (EngineException)
            {
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
            catch (Exception ex2)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex2.ToString());
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
            }
            // The returned value is whatever the steps above left in connectionStatus. For
            // example, a Ping that throws yields Undefined, and a Ping and GetStatus that both
            // complete yield Active.
            return await Task.Run(delegate
            {
                PluginLogger.Log(LoggingLevel.DEBUG, "Connection status: " + connectionStatus.ToString());
                return connectionStatus;
            });
        }

        /// <summary>
        /// Compares against the cached status, so repeated reports of one value neither log nor
        /// raise the event. For example, Active, Active, Undefined raises twice. The field is
        /// updated before the event fires, and the event is skipped when nothing is subscribed.
        /// </summary>
        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.INFO, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetEFT()");
            // Each call builds a new EFT object that holds a reference to this instance.
            return new EFT(this, PluginLogger);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetPluginFeaturesAsync()");
            // Passes this instance to InterfaceService, so the list returned depends on how that
            // service inspects the plugin.
            return await InterfaceService.GetTypesAsync(this);
        }

        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetPropertiesAsync()");

            Dictionary<EAMProperties, string> properties = new Dictionary<EAMProperties, string>();

            // A single GetStatus call supplies both values. Any exception it throws propagates to
            // the caller, and the connection status is not changed here.
            CommandsStruct.Response statusResponse = await dal.GetStatus();

            // The dictionary starts empty and receives two distinct keys, so Add cannot collide;
            // the values are stored exactly as the response gives them.
            properties.Add(EAMProperties.Status, statusResponse.SHVA_STATUS);
            properties.Add(EAMProperties.TerminalId, statusResponse.SHVA_TERM_ID);

            PluginLogger.Log(LoggingLevel.TRACE, "SHVA_STATUS: " + statusResponse.SHVA_STATUS);
            PluginLogger.Log(LoggingLevel.TRACE, "SHVA_TERM_ID: " + statusResponse.SHVA_TERM_ID);

            return properties;
        }

        public Task SetPropertyAsync(EAMProperties property, string value)
        {
            PluginLogger.Log(LoggingLevel.TRACE, "SetProperty is not supported in Ixdara Israel");
            // The method is not async, so the exception is thrown at call time instead of being
            // returned inside a faulted Task.
            throw new EAException(EAException.EAErrorCode.NotSupported, "SetProperty is not supported in the Ixdara Israel plugin.");
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.TRACE, "SetLogService()");
            PluginLogger.SetLogService(logService);
        }

        /// <summary>
        /// Returns the DAL ping result and records it as Active or Undefined. Every failure also
        /// sets Undefined and then leaves as an exception, so callers learn of errors by the throw
        /// and not through a false return.
        /// </summary>
        internal async Task<bool> Ping()
        {
            PluginLogger.Log(LoggingLevel.TRACE, "Ping()");
            try
            {
                if (await dal.Ping())
                {
                    OnConnectionStatusChanged(ConnectionStatus.Active);
                    return true;
                }
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                return false;
            }
            catch (EngineException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.ToString());
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                // The rethrow keeps the original type and stack, so callers' EngineException
                // clauses still match it.
                throw;
            }
            catch (Exception ex2)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex2.ToString());
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                // Any other failure is wrapped as a FailedToConnect EAException, with the original
                // kept as its inner exception.
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal", ex2);
            }
        }

        public async Task<ReaderResponse> ReadAsync(ReaderRequest readerRequest)
        {
            try
            {
                PluginLogger.Log(LoggingLevel.TRACE, "ReadAsync()");
                PluginLogger.Log(LoggingLevel.DEBUG, "ReaderRequest: " + readerRequest.ToString());
                return await dal.ReadCardDataAsync(readerRequest);
            }
            catch (EngineException)
            {
                // EngineException passes through unchanged and, unlike other failures, leaves the
                // connection status as it was.
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.ToString());
                OnConnectionStatusChanged(ConnectionStatus.Undefined);
                // Other failures are logged, mark the connection Undefined, and surface as a
                // CardReaderFailure EAException that keeps the original as its inner exception.
                throw new EAException(EAException.EAErrorCode.CardReaderFailure, "Data reading failed", ex);
            }
        }
    }
}
