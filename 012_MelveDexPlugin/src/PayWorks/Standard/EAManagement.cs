using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Payworks.PayClient;
using Payworks.PayClient.Devices;
using Payworks.PayClient.Errors;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.PayWorks.Standard
{
    public class EAManagement : IEAManagement
    {
        public PosClient PosClient;
        public event ConnectionStatusChanged ConnectionStatusChanged;

        private readonly ISettingsService settingsService;
        private ConnectionStatus connectionStatus;
        private string errorInEvent;
        public Payworks.PayClient.Devices.Device CurrentDevice { get; set; }
        private PluginLogger _pluginLogger;
        internal PluginLogger PluginLogger
        {
            get
            {
                // Created on first use, so SetLogService can be called before or after other
                // members.
                if (_pluginLogger == null)
                {
                    _pluginLogger = new PluginLogger();
                }
                return _pluginLogger;
            }
        }

        public EAManagement(string id)
        {
            // Each id gets its own settings store, so several instances can hold different servers
            // and tokens.
            settingsService = Settings.CreateSettings(new Core.SettingsService("MelveDex.Plugin.Payworks.Windows-" + id));
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.Debug, "InitAsync()");
            PluginLogger.Log(LoggingLevel.Debug, $"Plugin: Payworks");
            try
            {
                await Task.Run(() =>
                {
                    // Cleared on every init so that an error from an earlier attempt cannot fail
                    // this one.
                    errorInEvent = null;
                    // Starts each connection attempt from Offline. Subscribers get no event if the
                    // status is already Offline.
                    OnConnectionStatusChanged(ConnectionStatus.Offline);

                    string accessToken = settingsService.GetValueString(SettingType.Payworks_AccessToken);
                    string merchantToken = settingsService.GetValueString(SettingType.Payworks_MerchantIdentifier);
                    Payworks.PayClient.Environment env = StringToEnvironemnet(settingsService.GetValueString(SettingType.Payworks_Environment));
                    PosClient = new PosClient(settingsService.GetValueString(SettingType.Payworks_PayServerUrl), settingsService.GetValueInt(SettingType.Payworks_PayServerPort));
                    TaskCompletionSource<Payworks.PayClient.Devices.Device> deviceSource = new TaskCompletionSource<Payworks.PayClient.Devices.Device>();
                    PosClient.ConnectAndLogin(accessToken,
                        merchantToken,
                        env,
                        (List<Payworks.PayClient.Devices.Device> devices, Payworks.PayClient.Errors.Error error) =>
                        {
                            if (error != null)
                            {
                                OnConnectionStatusChanged(ConnectionStatus.Offline);
                                PluginLogger.Log(LoggingLevel.Info, "Failed to connect, Check if the PayServer is On: " + error?.DeveloperMessage);
                                errorInEvent = error.Message;
                                deviceSource.SetResult(null);
                                return;
                            }
                            OnConnectionStatusChanged(ConnectionStatus.Online);
                            // Uses the first device the server reports as the terminal for all
                            // later work.
                            deviceSource.SetResult(devices[0]);
                        });
                    // Blocks this worker thread until the ConnectAndLogin callback sets a result.
                    // The error path sets null, so CurrentDevice is null after a failed login.
                    CurrentDevice = deviceSource.Task.Result;

                    // Failure is decided by errorInEvent, not by CurrentDevice. The callback
                    // records the error message before it releases the wait above, so the value is
                    // visible here.
                    if (errorInEvent != null)
                    {
                        PluginLogger.Log(LoggingLevel.Error, "Error in InitAsync: " + errorInEvent);
                        OnConnectionStatusChanged(ConnectionStatus.Offline);
                        throw new EAException(EAException.EAErrorCode.NoTerminalFound, "Could not establish connection with the terminal");
                    }
                    else
                    {
                        PluginLogger.Log(LoggingLevel.Info, "connected to server. Device: " + CurrentDevice.Name);
                    }
                });
            }
            catch (Exception e)
            {
                PluginLogger.Log(LoggingLevel.Error, "Exception in InitAsync() e: " + e);
            }
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.Debug, "TerminateAsync()");
            return Task.Run(() =>
            {
                // Reports Offline and drops the device before the disconnect request, so the
                // status is updated even if Disconnect does not complete.
                OnConnectionStatusChanged(ConnectionStatus.Offline);
                CurrentDevice = null;
                PosClient?.Disconnect((Error error) =>
                {
                    PluginLogger.Log(LoggingLevel.Info, "Failed to disconnect from PosClient: " + error?.Message);
                });
            });
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.Debug, "GetConnectionStatusAsync()");
            // Returns the last status recorded by OnConnectionStatusChanged without contacting the
            // server.
            return Task.Run(() => connectionStatus);
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.Debug, "GetEFT()");
            // A new EFT wraps this instance on every call, so it works against whatever PosClient
            // and CurrentDevice are current.
            return new EFT(this);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.Debug, "GetPluginFeaturesAsync()");
            return await Core.InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.Debug, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        private Payworks.PayClient.Environment StringToEnvironemnet(string env)
        {
            // Matching ignores case, so "live" and "LIVE" both select Live. A null setting fails
            // on ToUpper before any case is checked.
            switch (env.ToUpper())
            {
                case "UNKNOWN": return Payworks.PayClient.Environment.Unknown;
                case "TEST": return Payworks.PayClient.Environment.Test;
                case "TEST_FIXED": return Payworks.PayClient.Environment.TestFixed;
                case "LIVE": return Payworks.PayClient.Environment.Live;
                case "LIVE_FIXED": return Payworks.PayClient.Environment.LiveFixed;
                case "JUNGLE": return Payworks.PayClient.Environment.Jungle;
                case "MOCK": return Payworks.PayClient.Environment.Mock;
                default:
                    {
                        PluginLogger.Log(LoggingLevel.Error, "Wrong Environment sent in settings");
                        throw new EAException(EAException.EAErrorCode.WrongEnvironmentSent, "Environment " + env + " is not supported");
                    }
            }
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Raises the event only on a real change, so repeated Offline calls stay silent. The
            // first comparison is against the enum's default value.
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.Warning, "Connection status changed to: " + status.ToString());
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
