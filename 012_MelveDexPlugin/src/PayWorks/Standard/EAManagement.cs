/*
 * Connects a Payworks PosClient to a payment server using values from a per-instance settings
 * store, and tracks a connection status that it announces through an event. InitAsync reads the
 * tokens, environment, address and port, builds the client, and waits on a TaskCompletionSource
 * that the login callback completes with a device or null. A failure that the callback records in
 * a shared field becomes an exception, which InitAsync catches and logs, so callers learn the
 * outcome from the status. TerminateAsync reports Inactive, clears the device and asks the client
 * to disconnect. Every status change goes through OnConnectionStatusChanged.
 */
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
        /// <summary>
        /// Replaced by each InitAsync call and null before the first one, which is why
        /// TerminateAsync calls Disconnect through the null-conditional operator.
        /// </summary>
        public PosClient PosClient;
        public event ConnectionStatusChanged ConnectionStatusChanged;

        private readonly ISettingsService settingsService;
        private ConnectionStatus connectionStatus;
        /// <summary>
        /// Written by the login callback and read after the blocking wait; InitAsync resets it
        /// first so an earlier failure does not carry into a new attempt.
        /// </summary>
        private string errorInEvent;
        public Payworks.PayClient.Devices.Device CurrentDevice { get; set; }
        private PluginLogger _pluginLogger;
        /// <summary>
        /// Created on first access, so SetLogService and the logging calls work before InitAsync
        /// has run.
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

        public EAManagement(string id)
        {
            // The store name joins a fixed prefix with id, so instances built with different ids
            // read separate settings.
            settingsService = Settings.CreateSettings(new Core.SettingsService("MelveDex.Plugin.Payworks.Windows-" + id));
        }

        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "InitAsync()");
            PluginLogger.Log(LoggingLevel.DEBUG, $"Plugin: Payworks");
            try
            {
                // Runs on the thread pool because the body blocks on deviceSource.Task.Result
                // until the login callback fires.
                await Task.Run(() =>
                {
                    errorInEvent = null;
                    // Starts each connection attempt from Inactive. Subscribers get no event if the
                    // status is already Inactive.
                    OnConnectionStatusChanged(ConnectionStatus.Inactive);

                    string accessToken = settingsService.GetValueString(SettingType.Secret);
                    string merchantToken = settingsService.GetValueString(SettingType.MerchantID);
                    Payworks.PayClient.Environment env = StringToEnvironemnet(settingsService.GetValueString(SettingType.Environment));
                    PosClient = new PosClient(settingsService.GetValueString(SettingType.IPAddress), settingsService.GetValueInt(SettingType.MainPort));
                    // Turns the callback-based ConnectAndLogin into a blocking wait: the callback
                    // completes this source once, with a device on success or null on error.
                    TaskCompletionSource<Payworks.PayClient.Devices.Device> deviceSource = new TaskCompletionSource<Payworks.PayClient.Devices.Device>();
                    PosClient.ConnectAndLogin(accessToken,
                        merchantToken,
                        env,
                        (List<Payworks.PayClient.Devices.Device> devices, Payworks.PayClient.Errors.Error error) =>
                        {
                            if (error != null)
                            {
                                OnConnectionStatusChanged(ConnectionStatus.Inactive);
                                PluginLogger.Log(LoggingLevel.INFO, "Failed to connect, Check if the PayServer is On: " + error?.DeveloperMessage);
                                errorInEvent = error.Message;
                                deviceSource.SetResult(null);
                                return;
                            }
                            OnConnectionStatusChanged(ConnectionStatus.Active);
                            // Only the first device in the returned list becomes CurrentDevice.
                            deviceSource.SetResult(devices[0]);
                        });
                    // After an error this sets CurrentDevice to null, and the branch below then
                    // relies on errorInEvent rather than on the device.
                    CurrentDevice = deviceSource.Task.Result;

                    if (errorInEvent != null)
                    {
                        PluginLogger.Log(LoggingLevel.ERROR, "Error in InitAsync: " + errorInEvent);
                        OnConnectionStatusChanged(ConnectionStatus.Inactive);
                        throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
                    }
                    else
                    {
                        PluginLogger.Log(LoggingLevel.INFO, "connected to server. Device: " + CurrentDevice.Name);
                    }
                });
            }
            catch (Exception e)
            {
                // The FailedToConnect exception above and other failures, such as an unsupported
                // environment, end here. They are logged, InitAsync completes normally, and the
                // status stays Inactive.
                PluginLogger.Log(LoggingLevel.ERROR, "Exception in InitAsync() e: " + e);
            }
        }

        public Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "TerminateAsync()");
            return Task.Run(() =>
            {
                // Reports Inactive and drops the device before the disconnect request, so the
                // status is updated even if Disconnect does not complete.
                OnConnectionStatusChanged(ConnectionStatus.Inactive);
                CurrentDevice = null;
                // The callback only writes a log entry, and the returned task does not wait for
                // it.
                PosClient?.Disconnect((Error error) =>
                {
                    PluginLogger.Log(LoggingLevel.INFO, "Failed to disconnect from PosClient: " + error?.Message);
                });
            });
        }

        public Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetConnectionStatusAsync()");
            // Returns the cached field set by OnConnectionStatusChanged; the server is not
            // queried.
            return Task.Run(() => connectionStatus);
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetEFT()");
            // Each call builds a new EFT wrapper around this same instance.
            return new EFT(this);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetPluginFeaturesAsync()");
            return await Core.InterfaceService.GetTypesAsync(this);
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.DEBUG, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        private Payworks.PayClient.Environment StringToEnvironemnet(string env)
        {
            // Matching ignores case, so "test_fixed" maps to TestFixed. Any other string throws
            // ConfigurationError, which InitAsync catches and logs.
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
                        PluginLogger.Log(LoggingLevel.ERROR, "Wrong Environment sent in settings");
                        throw new EAException(EAException.EAErrorCode.ConfigurationError, "Environment " + env + " is not supported");
                    }
            }
        }

        public void OnConnectionStatusChanged(ConnectionStatus status)
        {
            // Raises the event only on a real change, so repeated Inactive calls stay silent. The
            // first comparison is against the enum's default value.
            if (status != connectionStatus)
            {
                PluginLogger.Log(LoggingLevel.WARNING, "Connection status changed to: " + status.ToString());
                // The field is updated before the event fires, so a handler that calls
                // GetConnectionStatusAsync sees the new value.
                connectionStatus = status;
                ConnectionStatusChanged?.Invoke(status);
            }
        }
    }
}
