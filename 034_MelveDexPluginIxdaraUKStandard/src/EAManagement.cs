/*
 * Manages the plugin's link to a payment terminal through a DAL. It opens and closes connections,
 * tracks a connection status, and pairs, unpairs and checks pairing by reading the terminal's
 * status codes. The pairing operations connect, query status, act, and then close in a finally
 * block, so a failed step still releases the connection. Status changes go through
 * UpdateConnectionStatusAndNotifyIfChanged, which raises ConnectionStatusChanged only on a real
 * change. Credentials and the admin key come from the per-id settings service. Requests are built
 * by RequestHandler and replies parsed by ResponseHandler.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using static MelveDex.Plugin.Ixdara.UK.Standard.Communication.Constants;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    public class EAManagement : IEAManagement, IPairOnTerminal, IPair, IPrinter
    {
        /// <summary>
        /// Set in the constructor; every method in this class reads this field directly rather than
        /// going through Dal, so they rely on the constructor having assigned it.
        /// </summary>
        internal DAL dal;
        internal KeyValueStoreService keyValueStoreService;
        internal ISettingsService settingsService;
        /// <summary>
        /// Starts as UnInitialised and is changed afterwards only by
        /// UpdateConnectionStatusAndNotifyIfChanged.
        /// </summary>
        protected ConnectionStatus connectionStatus;
        private PluginLogger _pluginLogger;

        /// <summary>
        /// Creates the single logger on first access. SetLogService later configures this same
        /// instance, so the DAL, EFT and printer objects given it share that configuration.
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

        /// <summary>
        /// Recreates the DAL from the current settings only when the field is null.
        /// </summary>
        internal DAL Dal
        {
            get
            {
                if (dal == null)
                {
                    dal = new DAL(settingsService, PluginLogger);
                }
                return dal;
            }
        }

        public event ConnectionStatusChanged ConnectionStatusChanged;
        /// <summary>
        /// Both accessors are empty, so added handlers are not stored and are never called.
        /// </summary>
        public event PairingEventHandler PairingCodeCreated
        {
            add { }
            remove { }
        }

        public EAManagement(string id)
        {
            // Settings and the key-value store use the same name built from id, so each id has its
            // own storage; for example, id "1" gives "MelveDex.Plugin.Ixdara.UK-1".
            settingsService = Settings.CreateSettings(new SettingsService("MelveDex.Plugin.Ixdara.UK-" + id));
            keyValueStoreService = new KeyValueStoreService("MelveDex.Plugin.Ixdara.UK-" + id);
            dal = new DAL(settingsService, PluginLogger);
            connectionStatus = ConnectionStatus.UnInitialised;
        }

        /// <summary>
        /// Opens and immediately closes a connection to probe the terminal. Connect records Active
        /// or Inactive along the way, and any exception is only logged, so initialisation never
        /// throws.
        /// </summary>
        public async Task InitAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "InitAsync()");
            PluginLogger.Log(LoggingLevel.INFO, "Plugin: Ixdara UK");

            try
            {
                await Connect();
                await Close();
            }
            catch (EngineException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
            }
        }

        public async Task TerminateAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "TerminateAsync()");
            PluginLogger.Log(LoggingLevel.TRACE, $"Connection status is '{ConnectionStatus.Inactive}'");

            try
            {
                await Close();
                // The status becomes Inactive only if Close succeeds; if Close throws, the error
                // is logged and the previous status stays.
                UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
            }
            catch (EngineException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
            }
        }

        public async Task<ConnectionStatus> GetConnectionStatusAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetConnectionStatusAsync()");

            // Makes no terminal call and only reads the field, so the result is whatever Connect,
            // Ping or TerminateAsync last recorded.
            return await Task.Run(() =>
            {
                PluginLogger.Log(LoggingLevel.DEBUG, "Connection status: " + connectionStatus.ToString());

                return connectionStatus;
            });
        }

        public async Task Connect()
        {
            try
            {
                // On success the status becomes Active. On failure it becomes Inactive only when
                // IsInactive recognises the exception, and otherwise stays unchanged. The caller
                // always receives an EAException wrapping the original error.
                await dal.Connect();
                UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Active);
            }
            catch (Exception e)
            {
                if (ResponseHandler.IsInactive(e))
                {
                    UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
                }
                PluginLogger.Log(LoggingLevel.ERROR, "Failed to connect: " + e.Message);
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal", e);
            }
        }

        /// <summary>
        /// Does not touch connectionStatus, so after the pairing methods close in their finally
        /// blocks the status can still read Active.
        /// </summary>
        public async Task Close()
        {
            await dal.Close();
        }

        internal async Task<StatusCodes> Ping()
        {
            PluginLogger.Log(LoggingLevel.INFO, "Ping()");

            try
            {
                // Without a DAL session it throws NoSession straight into the catch below, where
                // IsInactive decides whether the status drops to Inactive.
                if (!dal.IsStatusConnected)
                {
                    throw new EFTException(EFTException.EFTErrorCode.NoSession, "No active session");
                }

                string reason;
                StatusCodes status;
                status = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                PluginLogger.Log(LoggingLevel.TRACE, $"Ping: {status} - {reason}");

                ResponseHandler.CheckStatusForError(status, PluginLogger);

                // Logs in with the stored user name and password, reads the status once, and then
                // reopens the connection. The status read before reopening is the one the
                // following checks use.
                if (status == StatusCodes.LoginRequired)
                {
                    string pairingCode = settingsService.GetValueString(SettingType.UserName);
                    string secret = settingsService.GetValueString(SettingType.Password);

                    PluginLogger.Log(LoggingLevel.INFO, "Performing Login for user " + pairingCode);
                    await dal.Send(RequestHandler.CreatePairRequest(pairingCode, secret));

                    status = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                    await Close();
                    await Connect();
                }

                // Thread.Sleep blocks the calling thread for DelayValue milliseconds, even inside
                // this async method.
                System.Threading.Thread.Sleep(settingsService.GetValueInt(SettingType.DelayValue)); // allows the plugin sometime to process the received message

                // Sends at most two reconnect requests. If the status is still
                // ServerConnectionFailed after the second, it is returned to the caller rather
                // than thrown.
                if (status == StatusCodes.ServerConnectionFailed)
                {
                    PluginLogger.Log(LoggingLevel.INFO, "Server connection failed, request sent to reconnect to server");
                    await dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ReconnectToServer));

                    status = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);

                    if (status == StatusCodes.ServerConnectionFailed)
                    {
                        PluginLogger.Log(LoggingLevel.INFO, "Server connection failed, request sent to reconnect to server");
                        await dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ReconnectToServer));

                        status = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                    }
                }
                return status;
            }
            catch (Exception ex)
            {
                // The bare throw keeps the original exception and stack trace; only the status
                // flag may change here.
                if (ResponseHandler.IsInactive(ex))
                {
                    UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus.Inactive);
                }

                throw;
            }
        }

        /// <summary>
        /// Comparing before assigning means repeated calls with the same value raise no event and
        /// log nothing; for example, Active followed by Active again gives one notification.
        /// Handlers run synchronously on the caller's thread before the trace log.
        /// </summary>
        public void UpdateConnectionStatusAndNotifyIfChanged(ConnectionStatus status)
        {
            if (connectionStatus != status)
            {
                connectionStatus = status;
                if (ConnectionStatusChanged != null)
                {
                    ConnectionStatusChanged(status);
                }

                PluginLogger.Log(LoggingLevel.TRACE, "Connection status updated to:" + status.ToString());
            }
        }

        public ISettingsService GetSettingsService()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetSettings()");
            return settingsService;
        }

        public void SetLogService(ILogService logService)
        {
            PluginLogger.SetLogService(logService);
        }

        public IEFT GetEFT()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetEFT()");
            // Each call returns a new EFT bound to this instance and its shared logger, rather
            // than a cached one.
            return new EFT(this, PluginLogger);
        }

        public IPrinterService GetPrinterService()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPrinterService()");

            return new PrinterService(this, PluginLogger);
        }

        public async Task<List<InterfaceTypes>> GetPluginFeaturesAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "GetPluginFeaturesAsync()");

            return await InterfaceService.GetTypesAsync(this);
        }

        public async Task<bool> PairDeviceAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "PairDeviceAsync()");

            try
            {
                // Any result other than Ready from PollStatus returns false, for example
                // LoginRequired after two reconnect attempts or an UnexpectedLogin that persists.
                // Close still runs in the finally block after returning true.
                await Connect();

                if (await PollStatus() == StatusCodes.Ready)
                {
                    return true;
                }

                return false;
            }
            catch (EngineException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw new EAException(EAException.EAErrorCode.PairingError, "Could not pair with the terminal", ex);
            }
            finally
            {
                await Close();
            }
        }

        public async Task<bool> UnpairDeviceAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "UnpairDeviceAsync()");

            try
            {
                await Connect();

                string reason;
                StatusCodes statusCode;
                // Logout is sent only when the terminal first reports Ready; the status is then
                // re-read and a login response received. Returns true only when the final status
                // is LoginRequired. For example, Ready, then logout, then LoginRequired gives
                // true, and a terminal already at LoginRequired gives true with no logout sent.
                statusCode = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);

                if (statusCode == StatusCodes.Ready)
                {
                    PluginLogger.Log(LoggingLevel.INFO, "Performing Logout");
                    await dal.Send(RequestHandler.CreateUnPairRequest());

                    statusCode = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                    ResponseHandler.ProcessLoginResponse(await dal.Receive(), PluginLogger);
                }

                // One reconnect attempt, made whether ServerConnectionFailed came from the first
                // read or from the read after logout.
                if (statusCode == StatusCodes.ServerConnectionFailed)
                {
                    PluginLogger.Log(LoggingLevel.INFO, "Server connection failed, request sent to reconnect to server");
                    await dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ReconnectToServer));

                    statusCode = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                    ResponseHandler.ProcessLoginResponse(await dal.Receive(), PluginLogger);
                }

                return statusCode == StatusCodes.LoginRequired;
            }
            catch (EngineException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw new EAException(EAException.EAErrorCode.PairingError, "Could not unpair the terminal", ex);
            }
            finally
            {
                await Close();
            }
        }

        public async Task<bool> IsPairedAsync()
        {
            PluginLogger.Log(LoggingLevel.INFO, "IsPaired()");

            try
            {
                await Connect();

                string reason;
                // Only Ready gives true; LoginRequired and every other code give false, so the
                // explicit check matches the final comparison.
                var status = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                if (status == StatusCodes.LoginRequired)
                {
                    return false;
                }
                return status == StatusCodes.Ready;
            }
            catch (EngineException ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                PluginLogger.Log(LoggingLevel.ERROR, ex.Message);
                throw new EAException(EAException.EAErrorCode.PairingError, "Could not get pair status", ex);
            }
            finally
            {
                await Close();
            }
        }

        /// <summary>
        /// Polls the terminal status until it is Ready, logging in or asking for a server reconnect as needed.
        /// </summary>
        private async Task<StatusCodes> PollStatus()
        {
            PluginLogger.Log(LoggingLevel.INFO, "PollStatus");

            string reason;
            // Counts reconnect requests only, not login attempts. For example, after two
            // ServerConnectionFailed replies the counter is 2, and a later LoginRequired is
            // returned without sending credentials.
            int reconnectCounter = 0;
            StatusCodes statusCode;
            do
            {
                statusCode = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                PluginLogger.Log(LoggingLevel.TRACE, $"Ping: {statusCode} - {reason}");
                ResponseHandler.CheckStatusForError(statusCode, PluginLogger);

                string pairingCode, secret;
                // Codes not listed here just lead to another status read unless they are Ready.
                switch (statusCode)
                {
                    case StatusCodes.LoginRequired:
                        if (reconnectCounter == 2)
                        {
                            return statusCode;
                        }

                        pairingCode = settingsService.GetValueString(SettingType.UserName);
                        secret = settingsService.GetValueString(SettingType.Password);

                        PluginLogger.Log(LoggingLevel.INFO, "Performing Login for user " + pairingCode);
                        await dal.Send(RequestHandler.CreatePairRequest(pairingCode, secret));
                        break;
                    case StatusCodes.UnexpectedLogin:
                        PluginLogger.Log(LoggingLevel.INFO, "Unexpected login, request administration confirmation");
                        // Requests confirmation with ReplaceAccount and the stored admin key, then
                        // reads the status at once. If it is still UnexpectedLogin, that code is
                        // returned. Otherwise the newly read code drives the loop condition, so
                        // Ready ends the loop.
                        await dal.Send(RequestHandler.CreateAdminConfirmationRequest(ActionIds.ReplaceAccount, settingsService.GetValueString(SettingType.AdminKey)));

                        statusCode = ResponseHandler.ParseStatusCode(await dal.GetStatus(), out reason);
                        if (statusCode == StatusCodes.UnexpectedLogin)
                        {
                            return statusCode;
                        }


                        break;
                    case StatusCodes.ServerConnectionFailed:
                        PluginLogger.Log(LoggingLevel.INFO, "Server connection failed, request sent to reconnect to server");
                        await dal.Send(RequestHandler.CreateContinueTransactionRequest(ActionIds.ReconnectToServer));
                        // The only place the counter grows, so only ServerConnectionFailed replies
                        // move PollStatus toward its early LoginRequired return.
                        reconnectCounter++;
                        break;
                }
            } while (statusCode != StatusCodes.Ready);

            // Reached only when the status is Ready; the other outcomes leave through the early
            // returns inside the switch.
            return statusCode;
        }
    }
}
