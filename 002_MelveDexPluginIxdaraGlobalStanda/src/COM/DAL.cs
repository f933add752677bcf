using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using FenleZo;
using Path = System.IO.Path;
using ReceiptType = FenleZo.ReceiptType;

namespace MelveDex.Plugin.Ixdara.Global.Standard.COM
{
    /// <summary>
    /// Purpose: The Data acccess layer used by the Ixdara Global Standard plugin to communicate with the terminal as well as to read and persist configuration data
    /// Schedule of Responsibilities:
    /// -Providing a method for initialzing the FenleZo
    /// -Providing Timeout logic for the communication bewteen the plugin and the terminal using the task completion sources
    /// -Providing wrappers for the fenleZo methods
    /// -Providing access to common configuration settings on the terminal between the RML and the plugin
    /// </summary>
    internal class DAL
    {
        private readonly PluginLogger _pluginLogger;
        private ISettingsService _ss;
        private PaymentSdk _paymentSdk;
        private string _pluginId;

        /// <summary>
        /// Listener used by the Payment SDK DLL to send back values from the terminal
        /// </summary>
        public Listener Listener;

        /// <summary>
        /// When output on the terminal is configued to use the receipt format
        /// </summary>
        public bool ReceiptFormat => _ss.GetValueBool(SettingType.AddHTMLSpaceInReceipt);

        /// <summary>
        /// The IP address in a standard IPV4 format
        /// </summary>
        public string IPAddress => _ss.GetValueString(SettingType.IPAddress);

        /// <summary>
        /// User Id on the terminal
        /// </summary>
        public string UserId => _ss.GetValueString(SettingType.UserName);

        /// <summary>
        /// Login password on the terminal
        /// </summary>
        public string Password => _ss.GetValueString(SettingType.Password);

        /// <summary>
        /// The shift number for the payment terminal
        /// </summary>
        public string ShiftNumber => _ss.GetValueString(SettingType.OperatorID);

        /// <summary>
        /// Time in seconds represented in miliseconds
        /// </summary>
        private int timeout => _ss.GetValueInt(SettingType.TimeoutValue) * 1000;

        /// <summary>
        /// SDK Version
        /// </summary>
        private string psdkVersion => _ss.GetValueString(SettingType.SoftwareVersion);

        /// <summary>
        /// Enable SDK logs
        /// </summary>
        private bool EnablePsdkLogs => _ss.GetValueBool(SettingType.EnablePspLogs);

        /// <summary>
        /// Path to where the data logic should be saved to
        /// </summary>
        private string Path => _ss.GetValueString(SettingType.FilePath);

        /// <summary>
        /// Can we communicate loyalty information to the terminal
        /// </summary>
        public bool EnableLoyalty => _ss.GetValueBool(SettingType.EnableLoyalty);

        /// <summary>
        /// Six or nine digit bin number to identify where costumers payment information should be sent; if blank the default host is used.
        /// </summary>
        public string Bin => _ss.GetValueString(SettingType.Specifications);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="settingsService"></param>
        /// <param name="id"></param>
        public DAL(ISettingsService settingsService, string id, PluginLogger pluginLogger)
        {
            _ss = settingsService;
            _pluginLogger = pluginLogger;

            // _paymentSdk is always null at this point in the constructor, so each DAL gets its
            // own PaymentSdk, and the Listener is bound to that instance.
            if (_paymentSdk is null)
            {
                _paymentSdk = new PaymentSdk();
            }

            Listener = new Listener(_paymentSdk, pluginLogger);
            _pluginId = id;
        }

        /// <summary>
        /// Initialize the Payment SDK
        /// </summary>
        /// <returns>1 if unsuccessful 0 if successful</returns>
        public async Task<int> InitializeAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "InitializeFromValues");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TCS = new TaskCompletionSource<int>();
            _pluginLogger.Log(LoggingLevel.TRACE, $"IP Address: {IPAddress}");


            Dictionary<string, string> kvdic = new Dictionary<string, string>
            {
                { "DEVICE_ADDRESS_KEY", IPAddress },
                { "DEVICE_CONNECTION_TYPE_KEY", "tcpip" },
                { "NETWORK_CONFIGURATION_KEY", PsdkInitializationConstants.NETWORK_CONFIGURATION_STATIC_VALUE }
            };

            // Releases any previously selected device before initializing again, so a
            // re-initialization after teardown starts from the address in the settings.
            if (_paymentSdk.DeviceInformation is PsdkDeviceInformation di)
            {
                _paymentSdk.UseDevice(di, false);
            }

            _paymentSdk.InitializeFromValues(Listener, kvdic);


            // The log file is configured after InitializeFromValues, and a failure here is only
            // logged, so a bad log path never turns a successful initialization into an error.
            if (EnablePsdkLogs)
            {
                try
                {
                    string folderPath = Path;

                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }

                    // The plugin id is part of the file name so that several plugin instances
                    // writing to one folder keep separate logs, for example "psdklog.7.log" for id
                    // "7".
                    string psdkLogFilePath = System.IO.Path.Combine(folderPath, "psdklog."+_pluginId+".log");

                    // 500000 is the size limit passed to the SDK for its log file.
                    PaymentSdk.ConfigureLogFile(psdkLogFilePath, 500000);
                }
                catch (Exception e)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Failed to configure log file: {e}");
                }
            }

            // Blocks until the listener completes TCS or the configured timeout elapses; the SDK
            // reports initialization through the listener, so this never resolves from
            // InitializeFromValues alone.
            return await ExecuteSecondAsync();
        }

        /// <summary>
        /// Call the terminate method on the Payment SDK
        /// </summary>
        /// <returns>1 if unsuccessful 0 if successful</returns>
        public async Task<int> TerminateAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "TearDown");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TCS = new TaskCompletionSource<int>();
            _paymentSdk.TearDown();
            return await ExecuteSecondAsync();
        }

        /// <summary>
        /// Call the Logout method on the Payment SDK
        /// </summary>
        /// <returns>1 if unsuccessful 0 if successful</returns>
        public async Task<int> LogoutAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LogoutAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TCS = new TaskCompletionSource<int>();
            _paymentSdk.TransactionManager.Logout();
            return await ExecuteSecondAsync();
        }

        /// <summary>
        /// Call the login method on the Payment SDK
        /// </summary>
        /// <returns>1 if unsuccessful 0 if successful</returns>
        public async Task<int> LoginAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "LoginAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TCS = new TaskCompletionSource<int>();
            LoginCredentials credentials = LoginCredentials.Create();
            credentials.UserId = UserId;
            credentials.Password = Password;
            credentials.ShiftNumber = ShiftNumber;
            _paymentSdk.TransactionManager.LoginWithCredentials(credentials);

            return await ExecuteSecondAsync();
        }

        /// <summary>
        /// Call the start session method on the Payment SDK
        /// </summary>
        /// <returns>1 if unsuccessful 0 if successful</returns>
        public async Task<int> StartSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartSessionAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TCS = new TaskCompletionSource<int>();
            // An empty Transaction is passed because the session start only needs a transaction
            // object, not payment details.
            _paymentSdk.TransactionManager.StartSession(new Transaction());
            return await ExecuteSecondAsync();
        }

        /// <summary>
        /// Call the End session method on the Payment SDK
        /// </summary>
        /// <returns>1 if unsuccessful 0 if successful</returns>
        public async Task<int> EndSessionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "EndSessionAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TCS = new TaskCompletionSource<int>();
            _paymentSdk.TransactionManager.EndSession();
            return await ExecuteSecondAsync();
        }

        /// <summary>
        /// Call the start payment method on the Payment SDK
        /// </summary>
        /// <param name="payment"></param>
        /// <returns></returns>
        public async Task<VGEvents> StartPaymentAsync(Payment payment)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartPaymentAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TransactionResultTCS = new TaskCompletionSource<VGEvents>();
            _paymentSdk.TransactionManager.StartPayment(payment);
            return await ExecuteMainAsync();
        }

        /// <summary>
        /// Call the start refund method on the Payment SDK
        /// </summary>
        /// <param name="payment"></param>
        /// <returns></returns>
        public async Task<VGEvents> StartRefundAsync(Payment payment)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartRefundAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TransactionResultTCS = new TaskCompletionSource<VGEvents>();
            _paymentSdk.TransactionManager.ProcessRefund(payment);

            return await ExecuteMainAsync();
        }

        /// <summary>
        /// Call the start void method on the Payment SDK
        /// </summary>
        /// <param name="payment"></param>
        /// <returns></returns>
        public async Task<VGEvents> StartVoidAsync(Payment payment)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartVoidAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TransactionResultTCS = new TaskCompletionSource<VGEvents>();
            _paymentSdk.TransactionManager.ProcessVoid(payment);
            return await ExecuteMainAsync();
        }

        /// <summary>
        /// Call the Get Last Transaction method on the Payment SDK
        /// </summary>
        /// <returns>Non-null response in case of response data</returns>
        public async Task<TransactionQueryEvent> StartGetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartGetLastTransactionAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.QueryResultTCS = new TaskCompletionSource<TransactionQueryEvent>();
            TransactionQuery query = TransactionQuery.Create();
            query.IsQueryingLastTransaction = true;
            // The null-conditional calls mean that, with no transaction manager or report manager,
            // nothing is sent and the wait ends only by timeout.
            _paymentSdk.TransactionManager?.ReportManager?.QueryTransactions(query);
            return await ExecuteQueryAsync();
        }

        /// <summary>
        /// Requests an X (active totals) or Z (close period) report on the Payment SDK
        /// </summary>
        public async Task<ReconciliationEvent> StartGetReportAsync(string type)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartGetReportAsync");
            Listener.ReportResultTCS = new TaskCompletionSource<ReconciliationEvent>();
            // Only "X" and "Z" trigger a request; any other type sends nothing and waits for the
            // report result until the timeout. Reading ActiveTotals is what triggers the X report,
            // so the read is kept even though the value is discarded.
            if (type == "X")
            {
                _ = _paymentSdk.TransactionManager.ReportManager.ActiveTotals;
            }
            if (type == "Z")
            {
                _paymentSdk.TransactionManager.ReportManager.ClosePeriod();
            }
            return await ExecuteReportAsync();
        }

        /// <summary>
        /// Call the Cancel method on the Payment SDK
        /// </summary>
        public void StartCancel()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartCancelAsync");
            // The check comes before Abort so that a missing connection is reported as
            // DeviceNotConnected and not as a null reference error.
            if (_paymentSdk.TransactionManager is null)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Transaction manager is null");
                throw new EAException(EAException.EAErrorCode.TerminalNotFound,"Transaction manager is null");
            }
            _paymentSdk.TransactionManager.Abort();          
        }

        public async Task<CommerceEvent> StartReprintAsync(Payment payment, ReceiptType type)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartReprintAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TransactionResultTCS = new TaskCompletionSource<VGEvents>();
            Listener.CommerceEventTCS = new TaskCompletionSource<CommerceEvent>();
            _paymentSdk.TransactionManager?.ReprintReceipt(payment, type, DeliveryMethod.LocalOnly, "");
            return await ExecutePrintAsync();
        }

        /// <summary>
        /// Call the Print method on the Payment SDK
        /// </summary>
        /// <param name="document">The receipt lines to be printed</param>
        public void StartPrint(List<ReceiptLine> document, ReceiptType type)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartPrintAsync");            
            // The receipt lines are sent to the terminal as raw XML. This call does not wait for a
            // terminal answer.
            string receipt = RequestHandler.CreatePrintRequest(document);
            _paymentSdk.TransactionManager?.Print(receipt, ContentType.RawXml, type, DeliveryMethod.LocalOnly, "");
        }

        /// <summary>
        /// Call the Get CardInformation method on the Payment SDK
        /// </summary>
        /// <returns>Non-null response in case of response data</returns>
        public async Task<CardInformationReceivedEvent> GetCardInformationAsync(AmountBreakdown amount)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "GetCardInformationAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.CardInformationTCS = new TaskCompletionSource<CardInformationReceivedEvent>();

            // These presentation methods are allowed in both branches; each branch then adds one
            // extra method.
            List<PresentationMethod> presentationMethods = new List<PresentationMethod> { PresentationMethod.Swiped, PresentationMethod.Entered, PresentationMethod.Inserted, PresentationMethod.ContactlessReader, PresentationMethod.ContactlessEmv };
            // With an amount, card data is requested for that amount. Without one, an early card
            // capture is started with a fixed prompt on the terminal.
            if (amount != null)
            {
                presentationMethods.Add(PresentationMethod.CapturedForMSR);
                List<string> countryCodeListToPass = new List<string>();
                List<string> currencyCodeListToPass = new List<string>();
                bool enableBinLookup = false;
                // The amount argument is the total followed directly by the currency code, for
                // example 12.50 and "USD" give "12.50USD". Bin lookup is off, and the country and
                // currency filters are passed as empty arrays.
                CardAcquisitionRequest cardAcquisitionRequest = CardAcquisitionRequest.Create(enableBinLookup, amount.TotalAmount.ToString()+amount.CurrencyCode.ToString(), presentationMethods.ToArray(), null, currencyCodeListToPass.ToArray(), countryCodeListToPass.ToArray(),null);
                _paymentSdk.TransactionManager?.RequestCardData2(cardAcquisitionRequest);
            }
            else
            {
                presentationMethods.Add(PresentationMethod.ContactlessEmv_2);
                CardAcquisitionRequest cardAcquisitionRequest = CardAcquisitionRequest.CreateEarlyCardCapture("Tap or Insert Card", presentationMethods.ToArray(), null, EarlyCaptureOperationType.EmvCashOut);
                _paymentSdk.TransactionManager?.RequestCardData2(cardAcquisitionRequest);
            }
            return await ExecuteGetCardInformation();
        }

        /// <summary>
        /// Uses the value from the Get State call and triggers either an intilize, login, session start, or error depending on the state
        /// </summary>
        /// <returns>the state and throws an exception on an error state</returns>
        public async Task<TransactionManagerState> HandleStateAsync()
        {
            // Dispatches on the state as it is read now; the recovery paths below run
            // sequentially, and any timeout exception from one step stops the sequence.
            TransactionManagerState tms = _paymentSdk.TransactionManager.State;
            _pluginLogger.Log(LoggingLevel.TRACE, $"State of terminal: {tms.ToString()}");
            switch (tms)
            {
                case TransactionManagerState.Unitialized:
                    // A non-zero result means the initialization failed; the recovery path tears
                    // down and runs initialize, login and start session again without checking
                    // their results.
                    if (await InitializeAsync() != 0)
                    {
                        await TerminateAsync();//Tearing down to recover if initialize returned an error
                        await InitializeAsync();//Calling it again to hopefully reconnect
                        await LoginAsync();
                        await StartSessionAsync();
                    }
                    else
                    {
                        // Login runs only after a successful initialize, and a session is only
                        // started after a successful login.
                        if (await LoginAsync() == 0)
                        {
                            await StartSessionAsync();
                        }
                        else
                        {
                            await TerminateAsync();//Tearing down to recover if login returned an error
                            await InitializeAsync();//Calling it again to hopefully reconnect
                            await LoginAsync();
                            await StartSessionAsync();
                        }
                    }

                    break;
                // In this state the SDK is already initialized, so only login and session start
                // are needed.
                case TransactionManagerState.Intializing:
                    if (await LoginAsync() == 0)
                    {
                        await StartSessionAsync();
                    }
                    else
                    {
                        await TerminateAsync();//Tearing down to recover if login returned an error
                        await InitializeAsync();//Calling it again to hopefully reconnect
                        await LoginAsync();
                        await StartSessionAsync();
                    }
                    break;
                // Already logged in; only a new session is needed.
                case TransactionManagerState.Idle:
                    await StartSessionAsync();
                    break;
                // These states cannot be recovered here, so the caller receives an UnableToProcess
                // error. Any state not listed in this switch falls through and is returned
                // unchanged.
                case TransactionManagerState.Undefined:
                case TransactionManagerState.TransactionStatus:
                case TransactionManagerState.WaitingForDevice:
                case TransactionManagerState.WaitingForReconciliation:
                case TransactionManagerState.WaitingForTransactionStatus:
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Invalid state on terminal: {tms.ToString()}");
                    throw new EAException(EAException.EAErrorCode.Unknown, $"Invalid state on terminal: {tms.ToString()}");
            }
            // Reads the state again, because the calls above may have moved it on from the value
            // read at the start.
            return _paymentSdk.TransactionManager.State;
        }

        /// <summary>
        /// Wrappper to return the current state on the payments SDK
        /// </summary>
        /// <returns>TransactionManagerState</returns>
        public Task<TransactionManagerState> GetStateAsync()
        {
            return Task.FromResult(_paymentSdk.TransactionManager.State);
        }

        /// <summary>
        /// Wrapper to execute the prsent customer method
        /// </summary>
        /// <returns>CommerceEvent</returns>
        public async Task<CommerceEvent> StartPresentCustomerContent(string text, int displayTime)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "StartPresentCustomerContentAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.CommerceEventTCS = new TaskCompletionSource<CommerceEvent>();
            // The display output is created here so that the same content can be passed to Abort2
            // once the display time has run out.
            DisplayOutput displayOutput = DisplayOutput.Create(text, ContentType.PlainText);
            _paymentSdk.TransactionManager.PresentCustomerContent2(text, ContentType.PlainText, displayTime, DisplayType.KeypadDisplay);
            // displayTime is in seconds, so for example 5 waits 5000 ms before the content is
            // removed. The overall timeout wait only starts after this delay.
            await Task.Delay(displayTime * 1000);
            _paymentSdk.TransactionManager.Abort2(displayOutput);
            return await ExecuteCommerceAsync();
        }
        #region Execution wrappers

        /// <summary>
        /// Wrapper for the method to call when waiting for a commerce event to return
        /// </summary>
        /// <returns>CommerceEvent</returns>
        async private Task<CommerceEvent> ExecuteCommerceAsync()
        {
            var commerceTask = Listener.CommerceEventTCS.Task;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cancellationToken.Token);

            // Task.WhenAny returns whichever task finishes first; only when the delay wins is it
            // treated as a timeout, and the listener's task is cancelled so a late terminal answer
            // cannot complete it.
            if (await Task.WhenAny(commerceTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ExecuteCommerceAsync() - Timeout on MelveDex side");
                Listener.CommerceEventTCS.TrySetCanceled();
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            // Cancels the pending delay once the answer has arrived, so the timer does not keep
            // running for the rest of the timeout.
            cancellationToken.Cancel();

            // Awaiting the completed task rethrows any exception or cancellation the listener set
            // on it, rather than returning a default value.
            return await commerceTask;
        }

        /// <summary>
        /// Wrapper for the method to call when waiting for a main event to return
        /// </summary>
        /// <returns>VGEvents</returns>
        async private Task<VGEvents> ExecuteMainAsync()
        {
            var mainTask = Listener.TransactionResultTCS.Task;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cancellationToken.Token);

            if (await Task.WhenAny(mainTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ExecuteMainAsync() - Timeout on MelveDex side");
                Listener.TransactionResultTCS.TrySetCanceled();
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            cancellationToken.Cancel();

            return await mainTask;
        }

        /// <summary>
        /// Wrapper for the method to call when waiting for a source event to return
        /// </summary>
        /// <returns>int</returns>
        async private Task<int> ExecuteSecondAsync()
        {
            var mainTask = Listener.TCS.Task;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cancellationToken.Token);

            if (await Task.WhenAny(mainTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ExecuteSecondAsync() - Timeout on MelveDex side");
                Listener.TCS.TrySetCanceled();
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            cancellationToken.Cancel();

            return await mainTask;
        }

        /// <summary>
        /// Wrapper for the method to call when waiting for a query event to return
        /// </summary>
        /// <returns>TransactionQueryEvent</returns>
        async private Task<TransactionQueryEvent> ExecuteQueryAsync()
        {
            var mainTask = Listener.QueryResultTCS.Task;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cancellationToken.Token);

            if (await Task.WhenAny(mainTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ExecuteQueryAsync() - Timeout on MelveDex side");
                Listener.QueryResultTCS.TrySetCanceled();
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            cancellationToken.Cancel();

            return await mainTask;
        }

        /// <summary>
        /// Wrapper for the method to call when waiting for a print event to return
        /// </summary>
        /// <returns>CommerceEvent</returns>
        async private Task<CommerceEvent> ExecutePrintAsync()
        {
            var mainTask = Listener.CommerceEventTCS.Task;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cancellationToken.Token);

            // This waits on CommerceEventTCS, which is the task that has to be completed for a
            // reprint to return.
            if (await Task.WhenAny(mainTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ExecutePrintAsync() - Timeout on MelveDex side");
                Listener.PrintResultTCS.TrySetCanceled();
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            cancellationToken.Cancel();

            return await mainTask;
        }

        /// <summary>
        /// Wrapper for the method to call when waiting for a report event to return
        /// </summary>
        /// <returns>ReconciliationEvent</returns>
        async private Task<ReconciliationEvent> ExecuteReportAsync()
        {
            var mainTask = Listener.ReportResultTCS.Task;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cancellationToken.Token);

            if (await Task.WhenAny(mainTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ExecuteReportAsync() - Timeout on MelveDex side");
                Listener.ReportResultTCS.TrySetCanceled();
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            cancellationToken.Cancel();

            return await mainTask;
        }

        /// <summary>
        /// Wrapper for the method to execute when waiting for a card information event to return
        /// </summary>
        /// <returns>CardInformationReceivedEvent</returns>
        async private Task<CardInformationReceivedEvent> ExecuteGetCardInformation()
        {
            var mainTask = Listener.CardInformationTCS.Task;
            CancellationTokenSource cancellationToken = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cancellationToken.Token);

            if (await Task.WhenAny(mainTask, timeoutTask) == timeoutTask)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "ExecuteGetCardInformationAsync() - Timeout on MelveDex side");
                Listener.CardInformationTCS.TrySetCanceled();
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection timed out");
            }

            cancellationToken.Cancel();

            return await mainTask;
        }

        public void LogDeviceInformation()
        {
            // .Value throws if no device information is available, so this should only be called
            // once a device is known.
            PsdkDeviceInformation PsdkDeviceInformation = _paymentSdk.DeviceInformation.Value;

            _pluginLogger.Log(LoggingLevel.INFO, $"PSDK Version: {psdkVersion}");
            _pluginLogger.Log(LoggingLevel.INFO, $"Device Serial number: {PsdkDeviceInformation.SerialNumber}");
        }

        public async Task<VGEvents> VerifySignatureAsync(bool signatureConfirmation)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "VerifySignatureAsync");
            //Clearing the completion source of any old data and prepping a new one for listening.
            Listener.TransactionResultTCS = new TaskCompletionSource<VGEvents>();
            
            // The listener passes the merchant's signature decision back to the SDK; the outcome
            // of the transaction arrives on TransactionResultTCS, which is reset above for this
            // reason.
            Listener.Handlesignature(signatureConfirmation);

            return await ExecuteMainAsync();
                       
        }
        #endregion
    }
}
