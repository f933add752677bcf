/*
 * Wraps a payment terminal driver, reached through the PAGAMENTOLib `argpay` interface, behind the
 * MelveDex plugin interfaces for accessory management, settings and properties. The constructor
 * only builds the settings service; the driver object is created in InitAsync, so
 * GetPropertiesAsync and UpdateAsync need InitAsync to have run first. GetEFT hands this instance
 * to a new EFT object, which can then reach the same `payAPI` field. Connection status is always
 * reported as Active, and the connection event keeps no subscribers.
 */
using System;
using System.Runtime.InteropServices;
using PAGAMENTOLib;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.SytaRen.Standard
{
    public class EAManagement : IEAManagement, IExternalConfiguration, IProperties
    {
        private readonly ISettingsService settingsService;

        /// <summary>
        /// Null until InitAsync assigns it; each InitAsync call replaces it with a new driver
        /// instance.
        /// </summary>
        public argpay payAPI;

        PluginLogger _pluginLogger;
        /// <summary>
        /// Created on first access, so the constructor can pass it to Settings before SetLogService
        /// has been called.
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

        #region MELVEDEX-SDK
        /// <summary>
        /// Both accessors discard the handler, so subscribing has no effect and the event is never
        /// raised.
        /// </summary>
        public event ConnectionStatusChanged ConnectionStatusChanged
        {
            add { }
            remove { }
        }

        /// <summary>
        /// The id makes each plugin instance use its own settings store, e.g. id "1" gives
        /// "MelveDex.Plugin.SytaRen-1".
        /// </summary>
        public EAManagement(string id)
        {
            settingsService = new Settings(PluginLogger).CreateSettings(new MelveDex.Core.SettingsService("MelveDex.Plugin.SytaRen-" + id));
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");
            // No call reaches the terminal here, so a driver that is missing or not yet created
            // still shows as Active.
            return Task.Run(() => ConnectionStatus.Active);
        }

        public MelveDex.Domain.EFT.IEFT GetEFT()
        {
            return new EFT(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.INFO,"GetSettings()");
            return settingsService;
        }

        public Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO,"InitAsync()");

            // Creates the driver's COM object by class ID; where COM has no such class (no
            // driver registered, or no COM at all) the driver's managed class is used.
            payAPI = (PAGAMENTOLib.argpay)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("6F14EC5C-B289-4B3D-8351-44F0899062F7")) ?? typeof(PAGAMENTOLib.argpayClass));
            
            // The driver object is created on the caller's thread before this already-trivial task
            // is returned.
            return Task.Run(() => 0);
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.Log(LoggingLevel.INFO, "SetLogService()");

            PluginLogger.SetLogService(logService);
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO,"TerminateAsync()");
            return Task.Run(() => true);
        }

        public async Task<Dictionary<EAMProperties, string>> GetPropertiesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPropertiesAsync()");
            return await Task.Run(() => 
            {
                string info = null;
                Dictionary<EAMProperties, string> properties = new Dictionary<EAMProperties, string>();
                try
                {
                    // The driver writes a semicolon-separated string into `info`; a null `payAPI`
                    // also fails here and becomes CommunicationFailure.
                    payAPI.GetPedInfo(ref info);
                }
                catch(Exception e)
                {
                    this.PluginLogger.Log(LoggingLevel.ERROR, "Could not get PED information"+e.Message);
                    throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not get terminal properties", e);
                }
                try
                {
                    // Needs at least eight fields; e.g. "a;b;SN1;M9;2;x;y;V1" yields SerialNumber
                    // SN1, DeviceModel M9, Status "No off-line transactions" and Version V1. Fewer
                    // fields or a null `info` throw here and surface as CouldNotParseData.
                    string[] infoString = info.Split(';');
                    properties.Add(EAMProperties.SerialNumber, infoString[2]);
                    properties.Add(EAMProperties.DeviceModel, infoString[3]);
                    properties.Add(EAMProperties.Status, GetPedStatus(infoString[4]));
                    properties.Add(EAMProperties.Version, infoString[7]);
                }
                catch(Exception e)
                {
                    this.PluginLogger.Log(LoggingLevel.ERROR, "Could not parse data from get ped info"+e.Message);
                    throw new EAException(EAException.EAErrorCode.CouldNotParseData, "Could not parse the response from the terminal", e);
                }
                
                return properties;
            });
        }

        public async Task UpdateAsync(Configuration config)
        {
            PluginLogger.Log(LoggingLevel.INFO, "UpdateAsync()");
            await Task.Run(() => {
                string ResultText = String.Empty;
                // The driver's result text is dropped, and any exception it throws reaches the
                // awaiting caller unwrapped.
                payAPI.Riallineamento(ref ResultText);
                return;
            });
        }

        /// <summary>
        /// Maps the code from field 4 of the terminal info; codes outside 2, 5, 7 and 9, including
        /// an empty one, give "Unknown status".
        /// </summary>
        private String GetPedStatus(String status)
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPedStatus");
            switch (status)
            {
                case "2":
                    return "No off-line transactions";
                case "5":
                    return "DDL required";
                case "7":
                    return "Off-line Transactions present";
                case "9":
                    return "Expired Certificate";
                default:
                    return "Unknown status";
            }
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");
            return await InterfaceService.GetTypesAsync(this);
        }

        public Task SetPropertyAsync(EAMProperties property, string value)
        {
            // Accepts any property and value and stores nothing.
            return Task.CompletedTask;
        }
        #endregion
    }
}
