/*
 * Drives a payment terminal through the Ixdara Vim API. It builds one IVim instance from settings,
 * registers a set of listener objects on it, logs in, and then sends purchase, refund, reversal,
 * status, admin-report and reconciliation requests. Every request follows the same pattern: check
 * that the vim listener has a VimApi, build parameters with the library builders, pass them to the
 * API together with a listener, put a fresh TaskCompletionSource on that listener's TCS, and await
 * it. The result is then read from the listener's fields. Login (which runs InitializeVim) has to
 * come first; otherwise the listener is null and most methods throw EAException. PurchaseAsync
 * fills the static state that VerifySignatureAsync and GetLastTransactionAsync read afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Listeners;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Model;
using MelveDex.Plugin.Ixdara.Nordic.Standard.Vim.Request;
using Newtonsoft.Json;
using Ixdara.Vim.Api;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Configuration;
using Ixdara.Vim.Api.DeviceRequests.Input;
using VCommon = Ixdara.Vim.Api.Common;
using VToken = Ixdara.Vim.Api.Common.Token;
using VParameters = Ixdara.Vim.Api.Parameters;
namespace MelveDex.Plugin.Ixdara.Nordic.Standard
{
    /// <summary>
    /// This class is responsible for the acutal Integration Logic within the DLL.
    /// </summary>
    internal class DAL
    {
        /// <summary>
        /// Used by every method here and handed to each listener that SetListeners creates, so
        /// listener and DAL messages go to the same log.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        public DAL(PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        /// <summary>Initializes the dal.</summary>
        /// <param name="settingsService">Initializes the vim for connection of terminal and pos</param>
        public async Task Initialize(ISettingsService settingsService)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.Initialize");

            // The vim is built only once; while the field holds an instance this method does
            // nothing, so changes to the port, log path or terminal limit take effect only when
            // the field is null.
            if (vim is null)
            {
                // The log folder is the FilePath setting with the main port as a subfolder. For
                // example, FilePath "C:\data" and MainPort 4000 give "C:\data\4000\vimLog", so
                // instances listening on different ports log to separate folders.
                var vimLogFolderPath = Path.Combine(settingsService.GetValueString(SettingType.FilePath), settingsService.GetValueInt(SettingType.MainPort).ToString());
                var logPath = Path.Combine(vimLogFolderPath, "vimLog");

                _pluginLogger.Log(LoggingLevel.INFO, "Creating log directory for vimLog " + logPath);

                // Only UnauthorizedAccessException is caught; the vim is still created with this
                // log path afterwards. Any other exception from CreateDirectory propagates out of
                // Initialize and no vim is built.
                try
                {
                    Directory.CreateDirectory(logPath);
                }
                catch (UnauthorizedAccessException)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Failed to create folder, Unauthorized access");
                }

                // Creation runs on a thread-pool thread so the caller is not blocked. The vim
                // field is assigned inside the lambda and is set once this await completes.
                await Task.Run(() =>
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "Create new vim");
                    // Logging is at debug level, broken-connection detection is on, and both the
                    // terminal limit and the listening port come from settings.
                    vim = VimFactory.CreateVim(new VimConfig.Builder()
                        .LogLocation(logPath)
                        .LogLevel(VimLogLevel.DEBUG)
                        .ConnectionBrokenDetection(true)
                        .MaxNumberOfConnectedTerminals(settingsService.GetValueInt(SettingType.MaxNumberOfConnectedTerminals))
                        .TerminalListeningPort(settingsService.GetValueInt(SettingType.MainPort)).Build());
                });
            }
        }

        /// <summary>Initializes the vim.</summary>
        /// <param name="settingsService">Initializes the vim for connection of terminal and pos</param>
        /// <param name="connectionStatusChanged">Event Listener for Connection Status</param>
        public async Task InitializeVim(ISettingsService settingsService, ConnectionStatusChanged connectionStatusChanged)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.InitializeVim");
            // Initialize repeats this null check; it is done here as well so the call is skipped
            // entirely when a vim already exists.
            if (vim is null)
            {
                await Initialize(settingsService);
            }

            // This must come after Initialize, because SetListeners registers the listeners on the
            // vim instance directly. Listeners are created only on the first call; later calls
            // re-register the same objects.
            SetListeners(connectionStatusChanged);
            // The admin listener receives the current settings service on every InitializeVim
            // call.
            adminResultListener.SettingsService = settingsService;

            _pluginLogger.Log(LoggingLevel.INFO, "Initializing vim");
            // Any exception from Initialise is taken to mean the vim is already running: it is
            // logged at INFO and the method returns without waiting for a terminal connection.
            try
            {
                await Task.Run(() =>
                {
                    vim?.Initialise();
                });
            }
            catch (Exception)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Already initialised");
                return;
            }

            // A new TCS is installed on the vim listener, and the method waits for either that
            // task or a timer. TimeoutValue is in seconds: a value of 30 gives Task.Delay(30000).
            vimListener.TCS = new TaskCompletionSource<bool>();
            var timeoutTask = Task.Delay(settingsService.GetValueInt(SettingType.TimeoutValue) * 1000);

            // If the timer wins, Cleanup unregisters the listeners and uninitialises the vim. The
            // method returns normally in both outcomes, and the bool carried by the TCS is never
            // read; Login decides by checking VimApi afterwards.
            if (await Task.WhenAny(vimListener.TCS.Task, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.INFO, "Connection to the terminal timed out");
                await Cleanup();
            }
        }

        /// <summary>Cleanups this instance.</summary>
        public async Task Cleanup()
        {
            // All steps run on a thread-pool thread and the null-conditional calls do nothing
            // while vim is null. The vim field keeps its instance after UnInitialise, so a later
            // InitializeVim skips Initialize and calls Initialise again on the same object.
            _pluginLogger.Log(LoggingLevel.TRACE, "VIM.Cleanup");

            // The catch rethrows unchanged; the finally block makes sure the vim listener's
            // CleanUp runs whether or not uninitialising threw.
            try
            {
                await Task.Run(() =>
                {
                    vim?.RemoveTerminalConnectListener();
                    vim?.RemoveVimListener(vimListener);
                    vim?.UnInitialise();
                });
            }
            catch
            {
                throw;
            }
            finally
            {
                vimListener?.CleanUp();
            }
        }

        /// <summary>Gets the login.</summary>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="connectionStatusChanged">The connection status changed.</param>
        public async Task<bool> Login(ISettingsService settingsService, ConnectionStatusChanged connectionStatusChanged)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, $"VIM Login; ecrId='{settingsService.GetValueString(SettingType.POSId)}'");

            // Every login goes through InitializeVim, which re-registers the listeners and waits
            // for a connection or the timeout before any login parameters are sent.
            await InitializeVim(settingsService, connectionStatusChanged);
            // A missing VimApi after initialisation (for example after the connection timed out)
            // turns into EAException Unknown, so the caller gets an exception rather than false.
            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Terminal is unable to connect to ECR, check settings on terminal. VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not perform device log in");
            }

            // Software and ECR identity come from settings; the capability list tells the terminal
            // which request kinds this integration may send, including cashback, cancel and status
            // processing.
            var loginParameters = new VParameters.LoginParameters.Builder()
                .SoftwareVersion(settingsService.GetValueString(SettingType.SoftwareVersion))
                .SoftwareName(settingsService.GetValueString(SettingType.SoftwareName))
                .SoftwareManufacturer(settingsService.GetValueString(SettingType.SoftwareManufacturer))
                .EcrId(settingsService.GetValueString(SettingType.POSId))
                .EcrSerial(settingsService.GetValueString(SettingType.SerialNumber))
                .AddEcrCapability(EcrCapabilitiesType.CARD_AUTHORIZATION)
                .AddEcrCapability(EcrCapabilitiesType.CARD_REFUND)
                .AddEcrCapability(EcrCapabilitiesType.RECONCILIATION)
                .AddEcrCapability(EcrCapabilitiesType.CASHBACK)
                .AddEcrCapability(EcrCapabilitiesType.EXTENDED_DEVICE_CONTROL)
                .AddEcrCapability(EcrCapabilitiesType.CANCEL_TRANSACTION)
                .AddEcrCapability(EcrCapabilitiesType.ECR_CONFIGURATION)
                .AddEcrCapability(EcrCapabilitiesType.FINISH_CONFIGURATION)
                .AddEcrCapability(EcrCapabilitiesType.AUTO_PROCESS_TRANSACTION_STATUS)
                .EcrLanguage(LanguageType.ENGLISH)
                .Build();


            // The login request is handed loginResultListener; the awaited bool below is whatever
            // that listener sets on the TCS placed on it next. This await has no timeout.
            vimListener?.VimApi.Login(loginParameters, loginResultListener);

            loginResultListener.TCS = new TaskCompletionSource<bool>();

            return await loginResultListener.TCS.Task;
        }
        /// <summary>Logs out from vim.</summary>
        /// <param name="ecrId">Unique machine id</param>
        public async Task<bool> Logout(string ecrId)
        {
            // Unlike the other requests, Logout neither initialises nor throws: with no VimApi it
            // simply returns false.
            _pluginLogger.Log(LoggingLevel.TRACE, $"VIM Logout; ecrId='{ecrId}'");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Terminal is unable to connect to ECR, check settings on terminal. VimApi is null");
                return false;
            }

            var logoutParameters = new VParameters.LogoutParameters.Builder()
                .EcrId(ecrId)
                .Build();

            // Same pattern as Login: the request is started with the logout listener, then a fresh
            // TCS is placed on it and awaited for the result.
            vimListener.VimApi.Logout(logoutParameters, logoutResultListener);
            logoutResultListener.TCS = new TaskCompletionSource<bool>();

            return await logoutResultListener.TCS.Task;
        }

        /// <summary>Run payment transaction request.</summary>
        /// <param name="request">The request.</param>
        /// <param name="settingsService">The settings service.</param>
        /// <param name="keyValueStoreService">The key value store service.</param>
        /// <param name="ProgressUpdate">The progress update.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        public async Task<TransactionResponse> PurchaseAsync(IVIMRequest request, ISettingsService settingsService, KeyValueStoreService keyValueStoreService, EFTProgressUpdate ProgressUpdate)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.PurchaseAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Purchase: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not complete the purchase");
            }

            // The terminal-side transaction id pairs the request's own id with the local current
            // time; ReversalAsync later needs both parts back to address this transaction.
            var eftTransactionId = new VCommon.TransactionId(request.TransactionId, DateTime.Now);
            _pluginLogger.Log(LoggingLevel.INFO, $"TransactionId: Id={eftTransactionId.Id}, Timestamp={eftTransactionId.Timestamp}");

            // Sends total and cashback amounts, maps the currency through GetCurrencyType, and
            // asks for a SIGNATURE token so the terminal can hand over a signature step.
            var txParams = new VParameters.TransactionParameters.PurchaseBuilder()
                .EcrId(request.ECRId)
                .EcrTransactionId(eftTransactionId)
                .Amount(request.TotalAmount)
                .CashbackAmount(request.CashbackAmount)
                .Currency(GetCurrencyType(request.CurrencyType))
                .AddTokenRequest(new VToken.TokenRequest.Builder()
                    .Type(VToken.TokenType.SIGNATURE)
                    .Build())
                .Build();

            // The progress handler and password are set on the shared transaction listener before
            // the request starts, replacing whatever an earlier transaction left there.
            transactionResultListener.SetProgressUpdateEvent(ProgressUpdate);
            transactionResultListener.Password = request.Password;

            vimListener.VimApi.StartTransaction(txParams, transactionResultListener);
            transactionResultListener.TCS = new TaskCompletionSource<bool>();

            // The bool from the listener is not checked; the outcome is read from the listener's
            // fields. The wait has no timeout.
            await transactionResultListener.TCS.Task;

            // The terminal's ServiceId is stored under the SaleId key; GetLastTransactionAsync
            // reads that key to query this transaction's status later.
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), transactionResultListener.ServiceId);

            // The input receiver is kept in a static field so a later VerifySignatureAsync can
            // send the signature confirmation back to the terminal.
            inputReceiver = transactionResultListener.InputReceiver;

            var response = transactionResultListener.transactionResponse;

            // The response's transaction id and currency are always taken from the request, not
            // from the terminal.
            response.Ids.TransactionId = request.TransactionId;
            response.AmountBreakdown.CurrencyCode = request.CurrencyType;

            // When the terminal reports a total of zero or less, the request amounts are used
            // instead. For example, a terminal total of 0 with a request of 150.00 and 20.00
            // cashback gives 150.00 and 20.00.
            if (response?.AmountBreakdown is null || response.AmountBreakdown.TotalAmount <= 0.0m)
            {
                response.AmountBreakdown.TotalAmount = request.TotalAmount;
                response.AmountBreakdown.CashbackAmount = request.CashbackAmount;
            }

            // Only successful purchases get a signature Verification entry, whose display text is
            // the EFT message.
            if (response.ResultCode == ResultCode.Success)
            {
                response.VerificationInfo.Add(new Verification()
                {
                    DataType = DataType.String,
                    DisplayText = response?.EftMessage,
                    VerificationType = VerificationType.Signature
                });
            }

            // Saved in a static field so VerifySignatureAsync and GetLastTransactionAsync can
            // restore amounts and currency; only a purchase sets it.
            originalAmountBreakdown = response.AmountBreakdown;

            // With AutoApproveSignature on, the signature is confirmed right away, and the
            // returned response is the one VerifySignatureAsync builds from the listener.
            if (settingsService.GetValueBool(SettingType.AutoApproveSignature))
            {
                response = await VerifySignatureAsync(true);
            }

            return response;
        }

        /// <summary>Send refund transaction.</summary>
        /// <param name="request">The request.</param>
        /// <param name="keyValueStoreService">The key value store service.</param>
        /// <param name="ProgressUpdate">The progress update.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        public async Task<TransactionResponse> RefundAsync(IVIMRequest request, KeyValueStoreService keyValueStoreService, EFTProgressUpdate ProgressUpdate)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.RefundAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Refund: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not complete the refund");
            }

            var eftTransactionId = new VCommon.TransactionId(request.TransactionId, DateTime.Now);
            _pluginLogger.Log(LoggingLevel.INFO, $"TransactionId: Id={eftTransactionId.Id}, Timestamp={eftTransactionId.Timestamp}");

            // A refund sends neither cashback nor a token request, and it does not store the input
            // receiver or the original amounts. Only the fallback below copies the request's
            // cashback.
            var txParams = new VParameters.TransactionParameters.RefundBuilder()
                .EcrId(request.ECRId)
                .EcrTransactionId(eftTransactionId)
                .Amount(request.TotalAmount)
                .Currency(GetCurrencyType(request.CurrencyType))
                .Build();

            transactionResultListener.SetProgressUpdateEvent(ProgressUpdate);
            transactionResultListener.Password = request.Password;

            vimListener.VimApi.StartTransaction(txParams, transactionResultListener);
            transactionResultListener.TCS = new TaskCompletionSource<bool>();

            await transactionResultListener.TCS.Task;

            // The refund's ServiceId replaces any stored sale id, so a later
            // GetLastTransactionAsync queries the refund.
            keyValueStoreService.AddOrUpdateString(SettingType.SaleId.ToString(), transactionResultListener.ServiceId);
            var response = transactionResultListener.transactionResponse;
            response.Ids.TransactionId = request.TransactionId;
            response.AmountBreakdown.CurrencyCode = request.CurrencyType;

            if (response?.AmountBreakdown is null || response.AmountBreakdown.TotalAmount <= 0.0m)
            {
                response.AmountBreakdown.TotalAmount = request.TotalAmount;
                response.AmountBreakdown.CashbackAmount = request.CashbackAmount;
            }

            return response;
        }

        /// <summary>Reverses the asynchronous.</summary>
        /// <param name="request">The request.</param>
        /// <param name="ProgressUpdate">The progress update.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        public async Task<TransactionResponse> ReversalAsync(IVIMRequest request, EFTProgressUpdate ProgressUpdate)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.ReversalAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Void: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not void the transaction");
            }

            // OriginalAdditionalId must hold JSON for IxdaraTransactionIds. Its terminal id, id
            // and timestamp identify the transaction to be reversed on the terminal.
            var ixdaraTransactionIds = JsonConvert.DeserializeObject<IxdaraTransactionIds>(request.OriginalAdditionalId);
            var eftTransactionId = new VCommon.TransactionId(ixdaraTransactionIds.Id, ixdaraTransactionIds.TimeStamp);

            // No currency is set for a reversal. The stored SaleId is also left untouched, so
            // status queries still refer to the previous purchase or refund.
            var txParams = new VParameters.TransactionParameters.ReversalBuilder()
                .EcrId(request.ECRId)
                .TerminalId(ixdaraTransactionIds.TerminalId)
                .TerminalTransactionId(eftTransactionId)
                .Amount(request.TotalAmount)
                .Build();

            transactionResultListener.SetProgressUpdateEvent(ProgressUpdate);
            transactionResultListener.Password = request.Password;

            vimListener.VimApi.StartTransaction(txParams, transactionResultListener);
            transactionResultListener.TCS = new TaskCompletionSource<bool>();

            await transactionResultListener.TCS.Task;
            var response = transactionResultListener.transactionResponse;
            response.Ids.TransactionId = request.TransactionId;
            response.AmountBreakdown.CurrencyCode = request.CurrencyType;

            if (response?.AmountBreakdown is null || response.AmountBreakdown.TotalAmount <= 0.0m)
            {
                response.AmountBreakdown.TotalAmount = request.TotalAmount;
                response.AmountBreakdown.CashbackAmount = request.CashbackAmount;
            }

            return response;
        }

        /// <summary>Gets the last transaction present in vim.</summary>
        /// <param name="ecrId">The ecr identifier.</param>
        /// <param name="keyvalueStoreSevice">The keyvalue store object.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        public async Task<TransactionResponse> GetLastTransactionAsync(string ecrId, KeyValueStoreService keyvalueStoreSevice)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.GetLastTransactionAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetLastTransactionAsync: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not get last transaction");
            }

            // With a stored sale id, the terminal is asked for the status of that not-completed
            // transaction. With an empty or missing id, the method instead returns the last
            // receipts and no other transaction data.
            if (!string.IsNullOrEmpty(keyvalueStoreSevice.GetString(SettingType.SaleId.ToString())))
            {
                var txStatusParams = new VParameters.TransactionStatusParameters.Builder()
                .EcrId(ecrId)
                .TransactionStatusType(TransactionStatusType.NOT_COMPLETED)
                .ReferenceServiceId(keyvalueStoreSevice.GetString(SettingType.SaleId.ToString()))
                .Build();

                vimListener.VimApi.TransactionStatus(txStatusParams, transactionStatusResultListener);
                transactionStatusResultListener.TCS = new TaskCompletionSource<bool>();

                await transactionStatusResultListener.TCS.Task;

                var response = transactionStatusResultListener.transactionResponse;

                // The currency is taken from the last purchase's saved amounts, and the whole
                // breakdown is replaced when the terminal reports no positive total.
                response.AmountBreakdown.CurrencyCode = originalAmountBreakdown.CurrencyCode;
                if (response?.AmountBreakdown is null || response.AmountBreakdown.TotalAmount <= 0.0m)
                {
                    response.AmountBreakdown = originalAmountBreakdown;
                }

                return response;
            }

            // Index 0 is used as the merchant receipt and index 1 as the customer receipt, so the
            // admin listener's list must hold at least two entries.
            var receiptlist = await PrintLastReceiptAsync(ecrId);
            return new TransactionResponse()
            {
                MerchantReceipt = receiptlist[0],
                CustomerReceipt = receiptlist[1]
            };
        }

        /// <summary>Verifies the signature asynchronously.</summary>
        /// <param name="signatureConfirmation">Signature confirmation status.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        public async Task<TransactionResponse> VerifySignatureAsync(bool signatureConfirmation)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.VerifySignatureAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "VerifySignatureAsync: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not verify the signature");
            }

            _pluginLogger.Log(LoggingLevel.DEBUG, $"Confirmation received: {signatureConfirmation}");

            // The terminal is contacted only when the transaction listener has flagged that a
            // confirmation is needed. true sends INPUT_CONFIRMED, false sends INPUT_ABORTED, and
            // the method then waits for the transaction to finish. Otherwise the current response
            // is returned as it is.
            if (transactionResultListener.ConfirmationNeeded)
            {
                inputReceiver.InputConfirmation(signatureConfirmation ? ConfirmType.INPUT_CONFIRMED : ConfirmType.INPUT_ABORTED);
                transactionResultListener.TCS = new TaskCompletionSource<bool>();

                await transactionResultListener.TCS.Task;
            }

            var response = transactionResultListener.transactionResponse;
            // The verification method is always marked as Signature, whichever value was passed
            // in.
            response.VerificationMethod = EFTVerificationMethod.Signature;
            response.AmountBreakdown.CurrencyCode = originalAmountBreakdown.CurrencyCode;

            if (response?.AmountBreakdown is null || response.AmountBreakdown.TotalAmount <= 0.0m)
            {
                response.AmountBreakdown = originalAmountBreakdown;
            }

            return response;
        }

        /// <summary>Prints the last receipt in vim.</summary>
        /// <param name="ecrId">The ecr identifier.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        /// <exception cref="MelveDex.Domain.EFT.EFTException">No results received. Please try again.</exception>
        public async Task<List<Receipt>> PrintLastReceiptAsync(string ecrId)
        {

            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.PrintLastReceiptAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "PrintLastReceiptAsync: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not print the last receipt");
            }

            // Print-last-receipt is an admin service. A true result returns the listener's receipt
            // list; false ends in EFTException EmptyBatch.
            var adminParameters = new VParameters.AdminParameters.Builder()
                .EcrId(ecrId)
                .ServiceIdentification(ServiceIdentificationType.PRINT_LAST_RECEIPT)
                .Build();

            vimListener.VimApi.StartAdmin(adminParameters, adminResultListener);
            adminResultListener.TCS = new TaskCompletionSource<bool>();

            if (await adminResultListener.TCS.Task)
            {
                return adminResultListener.GetReceiptList();
            }
            _pluginLogger.Log(LoggingLevel.ERROR, "PrintLastReceiptAsync error: No results received");
            throw new EFTException(EFTException.EFTErrorCode.EmptyBatch, "No results received. Please try again");
        }

        /// <summary>Gets the x report asynchronous.</summary>
        /// <param name="ecrId">The ecr identifier.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        /// <exception cref="MelveDex.Domain.EFT.EFTException">No results received. Please try again.</exception>
        public async Task<ReportResponse> GetXReportAsync(string ecrId)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.GetXReportAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetXReportAsync: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not complete X-report");
            }

            // The operator shift report is returned as the X report; the receipt type is set here,
            // not by the listener.
            var adminParameters = new VParameters.AdminParameters.Builder()
                .EcrId(ecrId)
                .ServiceIdentification(ServiceIdentificationType.OPERATOR_SHIFT_REPORT)
                .Build();

            vimListener.VimApi.StartAdmin(adminParameters, adminResultListener);
            adminResultListener.TCS = new TaskCompletionSource<bool>();

            if (await adminResultListener.TCS.Task)
            {
                var result = adminResultListener.GetReceipt();
                result.ReceiptType = ReceiptType.XReport;
                return new ReportResponse() { Receipt = result, };
            }
            _pluginLogger.Log(LoggingLevel.ERROR, "GetXReportAsync error: No results received");
            throw new EFTException(EFTException.EFTErrorCode.EmptyBatch, "No results received. Please try again");
        }

        /// <summary>Gets the z report asynchronous.</summary>
        /// <param name="ecrId">The ecr identifier.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        /// <exception cref="MelveDex.Domain.EFT.EFTException">No results received. Please try again.</exception>
        public async Task<ReportResponse> GetZReportAsync(string ecrId)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.GetZReportAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "GetZReportAsync: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not complete Z-report");
            }

            // The terminal shift report is returned as the Z report, handled the same way as the X
            // report.
            var adminParameters = new VParameters.AdminParameters.Builder()
                .EcrId(ecrId)
                .ServiceIdentification(ServiceIdentificationType.TERMINAL_SHIFT_REPORT).Build();

            vimListener.VimApi.StartAdmin(adminParameters, adminResultListener);
            adminResultListener.TCS = new TaskCompletionSource<bool>();

            if (await adminResultListener.TCS.Task)
            {
                var result = adminResultListener.GetReceipt();
                result.ReceiptType = ReceiptType.ZReport;
                return new ReportResponse() { Receipt = result, };
            }
            _pluginLogger.Log(LoggingLevel.ERROR, "GetZReportAsync error: No results received");
            throw new EFTException(EFTException.EFTErrorCode.EmptyBatch, "No results received. Please try again");
        }

        /// <summary>Starts the reconciliation.</summary>
        /// <param name="ecrId">The ecr identifier.</param>
        /// <exception cref="MelveDex.Domain.ExternalAccessoryManagement.EAException">VimApi is null. Vim is possibly busy with other requests.</exception>
        public async Task StartReconciliation(string ecrId)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.GetZReportAsync()");

            if (vimListener?.VimApi is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "StartReconciliation: VimApi is null");
                throw new EAException(EAException.EAErrorCode.Unknown, "Could not complete Z-report");
            }

            // Runs a ZALL reconciliation. Nothing is returned on success, and a false result from
            // the listener becomes EFTException EmptyBatch.
            var reconciliationParameters = new VParameters.ReconciliationParameters.Builder()
                .EcrId(ecrId)
                .ReconciliationType(ReconciliationType.ZALL)
                .Build();

            vimListener.VimApi.StartReconciliation(reconciliationParameters, reconciliationResultListener);
            reconciliationResultListener.TCS = new TaskCompletionSource<bool>();

            if (!await reconciliationResultListener.TCS.Task)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "StartReconciliation error: Reconciliation Failed");
                throw new EFTException(EFTException.EFTErrorCode.EmptyBatch, "Could not complete Z-report");
            }
        }

        /// <summary>Aborts the transaction.</summary>
        /// <param name="ecrId">The ecr identifier.</param>
        public async Task AbortAsync(string ecrId)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "DAL.AbortAsync()");

            // Unlike the other requests there is no VimApi check and no listener. The method must
            // only be called once a connection exists, and it returns as soon as the Abort call
            // itself returns.
            var abortParameters = new VParameters.AbortParameters.Builder()
               .EcrId(ecrId)
               .Build();

            await Task.Run(() =>
            {
                vimListener.VimApi.Abort(abortParameters);
            });
        }


        /// <summary> Cotains all Listeners desired for events, syncronization and connections.</summary>
        /// <param name="connectionStatusChanged">The connection status changed.</param>
        private void SetListeners(ConnectionStatusChanged connectionStatusChanged)
        {
            // Each listener is created only the first time. The connectionStatusChanged handler
            // from that first call is the one the vim, login and logout listeners keep.
            if (vimListener is null)
            {
                vimListener = new VimListener(connectionStatusChanged, _pluginLogger);
            }

            if (loginResultListener is null)
            {
                loginResultListener = new LoginResultListener(connectionStatusChanged, _pluginLogger);
            }

            if (logoutResultListener is null)
            {
                logoutResultListener = new LogoutResultListener(connectionStatusChanged, _pluginLogger);
            }

            if (transactionResultListener is null)
            {
                transactionResultListener = new TransactionResultListener(_pluginLogger);
            }

            if (transactionStatusResultListener is null)
            {
                transactionStatusResultListener = new TransactionStatusResultListener(_pluginLogger);
            }

            if (reconciliationResultListener is null)
            {
                reconciliationResultListener = new ReconciliationResultListener(_pluginLogger);
            }

            if (adminResultListener is null)
            {
                adminResultListener = new AdminResultListener(_pluginLogger);
            }

            _pluginLogger.Log(LoggingLevel.INFO, "Set terminal connect listener");
            // vim is used directly here, so Initialize must already have created it.
            vim.SetTerminalConnectListener(vimListener);

            _pluginLogger.Log(LoggingLevel.INFO, "Add vim listener");
            vim.AddVimListener(vimListener);
        }

        /// <summary>Gets the currency type.</summary>
        /// <param name="currencyCode">The currency code.</param>
        private VCommon.CurrencyType GetCurrencyType(CurrencyCode currencyCode)
        {
            // Maps the domain currency to the Vim currency type. SEK is sent as SKR, and any code
            // not listed here also falls back to SKR.
            switch (currencyCode)
            {
                case CurrencyCode.USD:
                    return VCommon.CurrencyType.USD;

                case CurrencyCode.EUR:
                    return VCommon.CurrencyType.EUR;

                case CurrencyCode.GBP:
                    return VCommon.CurrencyType.GBP;

                case CurrencyCode.DKK:
                    return VCommon.CurrencyType.DKK;

                case CurrencyCode.NOK:
                    return VCommon.CurrencyType.NOK;

                case CurrencyCode.SEK:
                    return VCommon.CurrencyType.SKR;

                case CurrencyCode.ISK:
                    return VCommon.CurrencyType.ISK;

                case CurrencyCode.HKD:
                    return VCommon.CurrencyType.HKD;

                default:
                    return VCommon.CurrencyType.SKR;
            }
        }

        /// <summary>
        /// Internal, so other classes in the assembly can reach the vim instance; it is null until
        /// Initialize runs.
        /// </summary>
        internal IVim vim;
        /// <summary>
        /// Static, so all DAL instances share the input receiver from the most recent purchase.
        /// </summary>
        private static IInputReceiver inputReceiver;
        /// <summary>
        /// Static and set only by PurchaseAsync; it stays null until a purchase completes.
        /// </summary>
        private static AmountBreakdown originalAmountBreakdown;
        /// <summary>
        /// The listener fields are created in SetListeners and reused for every call of their kind,
        /// with the TCS replaced on each request, so requests of the same kind must not overlap.
        /// </summary>
        private VimListener vimListener;
        private LoginResultListener loginResultListener;
        private LogoutResultListener logoutResultListener;
        private TransactionResultListener transactionResultListener;
        private TransactionStatusResultListener transactionStatusResultListener;
        private ReconciliationResultListener reconciliationResultListener;
        private AdminResultListener adminResultListener;
    }
}
