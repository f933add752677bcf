using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nets.Standard.ComBridge;
using COMBRIDGELib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Nets.Standard
{
    /// <summary>
    /// Wraps the COM terminal control. It drives each operation as a loop that reads flags set by
    /// TerminalListener callbacks and waits on the listener signal.
    /// </summary>
    public class DAL
    {
        private readonly FlexiCtrl api;
        private readonly ISettingsService settingsService;

        /// <summary>
        /// This is changed only by the connect callback from the listener.
        /// </summary>
        private ConnectionStatus connectionStatus { get; set; } = ConnectionStatus.Inactive;
        private bool InReconnectionMode;
        private bool StopReconnectionProcess;

        /// <summary>
        /// The timeout used when waiting for server event responses
        /// </summary>
        private int Timeout => settingsService.GetValueInt(SettingType.TimeoutValue);
        /// <summary>
        /// The timeout used when waiting for the terminal to be loaded
        /// </summary>
        private int LoadTimeout => settingsService.GetValueInt(SettingType.DelayValue);
        /// <summary>
        /// Whether to run purchases using the SINGLE mode. This will only send cashback and total amount to the target even if tax and tip are not 0
        /// </summary>
        private bool PurchaseInSingleMode => settingsService.GetValueString(SettingType.PaymentMode).ToUpper().Equals("SINGLE");
        /// <summary>
        /// Indicates whether the terminal is waiting overloaded while waiting for the user to perform an action (like insert a card) 
        /// </summary>
        private bool TerminalInWaitMode { get; set; }
        /// <summary>
        /// Stores the last masked card number received from the terminal doing a purchase
        /// </summary>
        private string LastMaskedCardNumber { get; set; }
        /// <summary>
        /// Stores the last transaction id received from the terminal doing a purchase
        /// </summary>
        private string LastTransactionId { get; set; }
        /// <summary>
        /// The listener injected into the com bridge, containing implementation of all callback methods called when data is expected from the terminal
        /// </summary>
        private TerminalListener Listener { get; set; }
        /// <summary>
        /// Informs whether the terminal is currently open or if it is closed
        /// </summary>
        private bool IsTerminalOpen { get; set; }
        /// <summary>
        /// Tells us if call to FlexiCtrl.Init returns true
        /// </summary>
        private bool IsInitialized { get; set; }
        /// <summary>
        /// Event called when the service this plugin communicates with calls a method on the communication bridge
        /// </summary>
        public event ComBridgeEventHandler ComBridgeEvent;

        /// <summary>
        /// Creates a new instance of the DAL
        /// </summary>
        /// <param name="eamSettingsService">Used to retrieve the settings used by the plugin</param>
        /// <param name="pluginLogger"></param>
        public DAL(ISettingsService eamSettingsService, PluginLogger pluginLogger)
        {
            settingsService = eamSettingsService;
            _pluginLogger = pluginLogger;

            api = new FlexiCtrlClass();
            Listener = new TerminalListener(api, OnComBridgeEventActivated, OnComBridgeConnectEventActivated, _pluginLogger);
        }

        private PluginLogger _pluginLogger { get; }

        /// <summary>
        /// Initializes the connection to the terminal
        /// </summary>
        /// <returns>Returns true if the connection is opened and no error was raised during the initialization. Otherwise returns false</returns>
        public async Task<bool> InitializeConnection()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DAL.InitializeConnection");

            if (api == null) return IsTerminalOpen;

            _pluginLogger.Log(LoggingLevel.INFO, "Call Init");

            // If diagnostics already return a version, the terminal is taken as reachable and Init
            // is skipped.
            if (!IsTerminalOpen && !Diagnostics()) // try to open the connection
            {
                IsInitialized = api.Init() == (int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS;

                // Wait for terminal initialization
                await Listener.signal.WaitAsync(Timeout);
            }

            DateTime toCheck = DateTime.Now.AddMilliseconds(LoadTimeout);
            _pluginLogger.Log(LoggingLevel.TRACE, $"Start waiting: timeout={toCheck.ToLongTimeString()}; bar={DateTime.Now.ToLongTimeString()}");
            //if a connection has been initiated, wait until it is done and an error has not been reported
            while (!Listener.TerminalLocked)
            {
                if (Listener.ErrorInProcess) //Something went wrong, no terminal found
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "error in InitializeConnection: " + Listener.ErrorMessageFromProcess);
                    throw new EAException(EAException.EAErrorCode.DLLMissing, Listener.ErrorMessageFromProcess);
                }
                if (toCheck < DateTime.Now)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Timeout waiting for connection: timeout={toCheck.ToLongTimeString()}; bar={DateTime.Now.ToLongTimeString()}");
                    break;
                }
            }

            return IsTerminalOpen;
        }
        /// <summary>
        /// Gets the terminal status
        /// </summary>
        /// <returns>Returns the connection status to the terminal</returns>
        public ConnectionStatus GetTerminalStatus() => connectionStatus;

        /// <summary>
        /// Opens the terminal
        /// </summary>
        public async Task OpenConnectionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DAL.OpenConnectionAsync");
            await Task.Run(() =>
            {
                if (!connectionStatus.Equals(ConnectionStatus.Active))
                {
                    // The flag is cleared before opening so the reconnection loop reads this
                    // attempt's result, not an earlier one.
                    Listener.CouldNotOpenTerminal = false;
                    try
                    {
                        int openTerminalResult = api.OpenTerminal();
                        _pluginLogger.Log(LoggingLevel.TRACE, "OpenTerminal result=" + openTerminalResult);
                        IsTerminalOpen = openTerminalResult.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS);
                    }
                    catch (Exception e)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, $"Exception when opening terminal: e={e.Message}");
                    }
                }
            });
        }

        /// <summary>
        /// Clears all option entered. It may cancel an ongoing Purchase, Refund or Void process
        /// </summary>
        /// <returns>Returns when FlexiCtrl called ClearAll is ready and waits until we get notified about Ready_For_Commit</returns>
        public async Task FlushTerminalAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Dal.FlushTerminal");
            if (IsTerminalOpen)
            {
                // The listener is told a flush is running so it can report completion through
                // FlushDone.
                Listener.FlushInProgress = true;
                api.Flush();
                //wait until flushing done and terminal ready
                while (!Listener.FlushDone)
                {
                    await Listener.signal.WaitAsync(Timeout);
                }
            }
            else
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Terminal is not open and cannot be cleared");
                throw new EFTException(EFTException.EFTErrorCode.InvalidOperation, "Terminal is not open and cannot be cleared");
            }
        }

        /// <summary>
        /// Closes the terminal
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CloseConnectionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Dal.CloseConnection");

            // The reconnection loop is asked to stop only when one is running.
            StopReconnectionProcess = InReconnectionMode;
            await Listener.signal.WaitAsync(Timeout);
            // FlushDone is reset so a later flush waits for its own completion callback.
            Listener.FlushDone = false;

            //if Terminal is Open, close it and return true, unless there was some error or time limit was reached
            if (IsTerminalOpen)
            {
                api.CloseTerminal(); //This will be listened by FlexiCtrlEvents.OnTerminalLocked(int nLevel)
                while (!Listener.TerminalLocked)
                {
                    await Listener.signal.WaitAsync(Timeout);
                }
            }
            return true;
        }

        /// <summary>
        /// Brings the open status from the terminal
        /// </summary>
        /// <returns>Returns true if the terminal has an open connection</returns>
        public async Task<bool> IsOpenAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DAL.IsOpen");
            await OpenConnectionAsync();

            if (IsTerminalOpen)
            {
                string version = string.Empty;
                int diagnosticsResult = api.GetVersion(ref version);
                _pluginLogger.Log(LoggingLevel.TRACE, $"Result = {diagnosticsResult}; Version = {version}");
                // The terminal counts as open only if it reports a non-empty version.
                return await Task.Run(() => { return !string.IsNullOrEmpty(version); });
            }
            else if (!InReconnectionMode) //connection is not open, try and reestablish connection				
            {
                // This blocks the caller until reconnection succeeds, fails to open, is stopped,
                // or its two minutes expire.
                Task.Run(PingServiceForConnectionAsync).Wait();
            }

            return IsTerminalOpen;
        }

        /// <summary>
        /// Execute a purchase
        /// </summary>
        /// <param name="purchaseRequest">The Purchase request sent to the server containing the amount breakdown and transaction id</param>
        /// <param name="online">Indicates whether this is an offline purchase or if it needs to be resolved by the merchant</param>
        /// <returns>The card data in order to create a transaction on our side. Null will be returned if the card is declined </returns>
        public async Task<TransactionResponse> PurchaseAsync(PurchaseRequest purchaseRequest, bool online = true, bool contactless = true)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DAL.Purchase");

            AmountBreakdown amountBreakdown = purchaseRequest.AmountBreakdown;
            string currency = purchaseRequest.AmountBreakdown.CurrencyCode.ToString();
            string transactionId = purchaseRequest.TransactionId;
            bool purchaseInSingleMode = PurchaseInSingleMode;

            //Only the second call of a waiting sale (wait mode, same transaction, card read) skips the setup; anything else starts a new sale
            if (TerminalInWaitMode &&
                transactionId.Equals(LastTransactionId) &&
                !string.IsNullOrEmpty(LastMaskedCardNumber)
                )
            {
                //Nothing here
            }
            else if (!await IsOpenAsync())
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }
            else //if Terminal is Open and not in wait mode, reset data and start the process
            {
                ComBridgeEvent?.Invoke("Waiting for user action");

                ResetListenerItems();
                // This replaces the response created by ResetListenerItems so it carries the
                // request data.
                Listener.TransactionResponse = new TransactionResponse(purchaseRequest);

                int flexinetCashback = 0;

                _pluginLogger.Log(LoggingLevel.TRACE, "Call api.Purchase");
                // Offline purchases are flagged on the listener as well as passed to the terminal.
                int PurchaseType = online == true ? (int)FlexiPurchaseVar.FLEXI_PURCHASE_ONLINE : (int)FlexiPurchaseVar.FLEXI_PURCHASE_OFFLINE;
                Listener.OfflineTransaction = !online;
                DateTime dateCalled = DateTime.Now;
                int purchaseResult = api.Purchase(PurchaseType, flexinetCashback);

                if (!purchaseResult.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Device is busy");
                    throw new EAException(EAException.EAErrorCode.DeviceIsBusy, "Device is busy");
                }

                SetAmountData(amountBreakdown, transactionId, true);

                // When SetAmountData returns more than 5 seconds after Purchase, the link is
                // treated as stalled. If the process then finishes, the connection dropped and
                // came back (ConnectionLost). If it does not finish, the wait times out. Either
                // way the purchase throws.
                if (DateTime.Now > dateCalled.AddSeconds(5))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Device was not accessible for {(DateTime.Now - dateCalled).Seconds} seconds");
                    dateCalled = DateTime.Now;

                    //Wait until process is done and Amount has been introduced or timeout is reached
                    while (!Listener.ProcessDone && dateCalled.AddMilliseconds(Timeout) > DateTime.Now)
                    {
                        await Listener.signal.WaitAsync(Timeout);
                    }

                    if (dateCalled.AddMilliseconds(Timeout) < DateTime.Now)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Timeout waiting for connection");
                        throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
                    }

                    if (Listener.ProcessDone)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "Connection was lost but has been established");
                        throw new EAException(EAException.EAErrorCode.ConnectionInterupted, "Connection to the terminal was interrupted");
                    }
                }

                // This waits until the terminal asks for the amount or ends the process. Each
                // card-inserted callback is acknowledged exactly once, because the flag is cleared
                // straight after the acknowledgement.
                while (!Listener.InsertAmount && !Listener.ProcessDone)
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Waiting for card: Amount={Listener.InsertAmount}; ProcessDone={Listener.ProcessDone};");
                    await Listener.signal.WaitAsync(Timeout);
                    // The terminal expects confirmation that a card was inserted correctly before
                    // the purchase goes on.
                    if (Listener.CardInsertedCorrectly)
                    {
                        int save = api.CardInsertedCorrectly((int)FlexiPurchaseVar.FLEXI_NEEDED);
                        Listener.CardInsertedCorrectly = false;
                        _pluginLogger.Log(LoggingLevel.TRACE, $"Card inserted correctly={save}");
                    }
                }

                Listener.TransactionResponse.Ids.TransactionId = transactionId;
                Listener.TransactionResponse.AmountBreakdown = amountBreakdown;
                Listener.TransactionResponse.TransactionType = TransactionType.Purchase;

                // A process that ends before the amount is requested is reported as declined by
                // host and is returned, not thrown.
                if (Listener.ProcessDone)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Process stopped unexpectedly before authorization could begin");
                    Listener.TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    Listener.TransactionResponse.ResultCode = ResultCode.Error;
                    Listener.TransactionResponse.EftMessage = "Process stopped unexpectedly before authorization could begin";
                    return Listener.TransactionResponse;
                }

                //Need to collect pan in order to identify
                string cardName = null;
                string pan = null;
                string aid = null;
                string applicationLabel = null;
                api.GetCardName(ref cardName);
                api.GetCardPan(ref pan);
                api.GetICCCardData(ref aid, ref applicationLabel);
                _pluginLogger.Log(LoggingLevel.TRACE, $"Card: CardName={cardName}; pan={pan}; AID={aid}");
                Listener.TransactionResponse.CardDetails.CardNumber = pan;
                Listener.TransactionResponse.CardDetails.CardIssuer = cardName;

                // AmountBreakdown.SurchargeAmount was injected from outside and we are assuming that it has been calculated based on the card data
                if (amountBreakdown.SurchargeAmount > 0)
                {
                    // A surcharge already in the breakdown forces single mode, so the purchase
                    // never stops for a SurchargeNeeded round trip.
                    purchaseInSingleMode = true;
                    _pluginLogger.Log(LoggingLevel.INFO, "Surcharge included, no need to ask for an update, continue with request");
                }

                //Not done yet, user needs to add or remove surcharge
                if (!purchaseInSingleMode)
                {
                    Listener.TransactionResponse.ResultCode = ResultCode.FurtherInformationNeeded;
                    Listener.TransactionResponse.EftMessage = "SurchargeNeeded";
                    LastTransactionId = Listener.TransactionResponse.Ids.TransactionId;
                    LastMaskedCardNumber = Listener.TransactionResponse.CardDetails.CardNumber;
                    TerminalInWaitMode = true;
                    return Listener.TransactionResponse;
                }
            }

            //Not in wait mode, remove wait mode values
            TerminalInWaitMode = false;
            LastMaskedCardNumber = string.Empty;
            LastTransactionId = string.Empty;

            //Done
            Listener.TransactionResponse.ResultCode = ResultCode.Success;
            ComBridgeEvent?.Invoke("Card data received");
            Listener.TransactionResponse.AmountBreakdown = amountBreakdown;
            //If you are not running in single purchase mode, you need to resend the request
            _pluginLogger.Log(LoggingLevel.DEBUG, "Finalize purchase");
            // The second pass sends contactless as false, so SetAmount pushes the final total
            // (surcharge included) and sets InsertAmount, rather than only allowing contactless.
            SetAmountData(amountBreakdown, transactionId, false);
            await ManageResponseAsync();
            await FinalizeResponseAsync();
            return Listener.TransactionResponse;
        }

        /// <summary>
        /// Voids the last transaction sent from the terminal
        /// </summary>
        /// <param name="voidRequest">The Void request captured containing the details of what is being voided, including masked pan, transaction id and amount</param>
        /// <returns>A VoidResponse with the successfully voided transaction or an error thrown if no active transaction exists or the void does not match all mandatory parameters sent in the request object</returns>
        public async Task<TransactionResponse> VoidAsync(VoidRequest voidRequest)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Dal.Void");

            if (!await IsOpenAsync())
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }

            ResetListenerItems();
            Listener.TransactionResponse = new TransactionResponse(voidRequest);

            // The original card, id and amount are given to the listener before Cancellation so
            // the callbacks can match the reversal.
            Listener.ReversalInformation(voidRequest.CardDetails?.CardNumber, voidRequest.OriginalIds?.TransactionId, voidRequest.AmountBreakdown.TotalAmount);
            // Amounts go to the terminal in minor units. For example, 12.34 becomes 1234. The cast
            // truncates toward zero, so 12.345 also becomes 1234.
            int amount = (int)(voidRequest.AmountBreakdown.TotalAmount * 100);
            int reversalResult = api.Cancellation(amount, voidRequest.AmountBreakdown.CurrencyCode.ToString(), 0, voidRequest.TransactionId);
            if (!reversalResult.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Another transaction is already in progress, result=" + reversalResult);
                throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Another transaction already in progress");
            }

            if (Listener.LastJournalData != null)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, Listener.LastJournalData.ToString());
            }

            if (Listener.ErrorInProcess)
            {
                Listener.TransactionResponse.EftMessage = Listener.ErrorMessageFromProcess;
            }

            // Errors while waiting are only logged here, so receipts and journal data are still
            // collected for the void.
            try
            {
                await ManageResponseAsync();
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Exception when waiting for response after Void is sent: message=" + e.Message);
            }

            await FinalizeResponseAsync();

            return Listener.TransactionResponse;
        }

        /// <summary>
        /// Execute a refund
        /// </summary>
        /// <param name="refundRequest">The Refund request sent to the server containing the amount breakdown and transaction id</param>
        /// <param name="contactless">Determines whether this should be handled as a contactless transaction or not to vary some rules</param>
        /// <returns>The response containing the transaction info including receipts and card data</returns>
        public async Task<TransactionResponse> RefundAsync(RefundRequest refundRequest, bool contactless = true)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DAL.Refund");
            if (!await IsOpenAsync())
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }

            ResetListenerItems();
            Listener.TransactionResponse = new TransactionResponse(refundRequest);

            // The refund is started first. The amount is only sent after the terminal accepts the
            // refund session.
            int refundResult = api.Refund(1);
            if (!refundResult.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, $"Device is busy: refundResult={refundResult}");
                throw new EAException(EAException.EAErrorCode.DeviceIsBusy, "Device is busy");
            }

            AmountBreakdown amountBreakdown = refundRequest.AmountBreakdown;
            string currency = refundRequest.AmountBreakdown.CurrencyCode.ToString();
            string transactionId = refundRequest.TransactionId;

            Listener.TransactionResponse.AmountBreakdown = amountBreakdown;
            Listener.TransactionResponse.TransactionType = TransactionType.Refund;

            if (contactless)
            {
                int result = api.SetPartOfAmount((int)(amountBreakdown.TotalAmount * 100), currency, transactionId, (int)FlexiAmountType.AMT_ADD_ALLOW_CONTACTLESS);
                if (result.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Allow contactless ({(int)(amountBreakdown.TotalAmount * 100)},{currency})");
                }
            }
            else
            {
                if (api.SetAmount((int)(amountBreakdown.TotalAmount * 100), currency, transactionId).Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Total amount set ({(int)(amountBreakdown.TotalAmount * 100)},{currency})");
                    Listener.InsertAmount = true;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Could not send amount to terminal: amount={(int)(amountBreakdown.TotalAmount * 100)}; currency code={currency}");
                }
            }

            while (!Listener.InsertAmount && !Listener.ProcessDone)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Waiting for card");
                await Listener.signal.WaitAsync(Timeout);
            }

            if (Listener.ProcessDone)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Process stopped unexpectedly before authorization could begin");
                Listener.TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                Listener.TransactionResponse.ResultCode = ResultCode.Error;
                Listener.TransactionResponse.EftMessage = "Process stopped unexpectedly before authorization could begin";
                return Listener.TransactionResponse;
            }

            //update amount
            if (!api.SetAmount((int)(amountBreakdown.TotalAmount * 100), currency, transactionId).Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not send amount to terminal");
                throw new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal");
            }

            await ManageResponseAsync();

            await FinalizeResponseAsync();

            return Listener.TransactionResponse;
        }

        /// <summary>
        /// Receives the last Raw transaction (without commit or any user interaction, only card data
        /// </summary>
        /// <returns>A TransactionResponse object containing the card details of the last transaction if any</returns>
        public async Task<TransactionResponse> GetLastTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Dal.GetLastTransaction");

            if (!await IsOpenAsync())
            {
                //Returns if there is nothing in API (Not open)
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }

            Listener.TransactionResponse = new TransactionResponse();
            await GetLastRawTransactionAsync();

            await FinalizeResponseAsync();

            //Currently, receiving the transaction is needed to receive Receipt items
            //When data on the terminal is updated, it is better to use CardData than a journal information
            ReadJournalData();

            return Listener.TransactionResponse;
        }

        /// <summary>
        /// Receives the last Raw transaction (without commit or any user interaction
        /// </summary>
        /// <returns>A card receipt containing last transaction details</returns>
        public async Task<string> GetLastRawTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Dal.GetLastRawTransaction");

            if (!await IsOpenAsync())
            {
                //Returns if there is nothing in API (Not open)
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }

            ResetListenerItems();

            string cardData = string.Empty;
            int amount = 0;
            int result = api.GetLastResult(ref cardData, ref amount);
            if (result.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS)
                && !string.IsNullOrEmpty(cardData))
            {
                _pluginLogger.Log(LoggingLevel.TRACE, $"cardData={cardData}; amount={amount}");
                // An amount of zero or below means the terminal holds no transaction, and that
                // throws NoTransaction.
                if (amount > 0)
                {
                    Listener.TransactionResponse.AmountBreakdown = new AmountBreakdown()
                    {
                        TotalAmount = amount / 100m,
                        CurrencyCode = CurrencyCode.Unknown
                    };
                    Listener.TransactionResponse.CardDetails.CardNumber = cardData;
                    Listener.CustomerReceipt = string.Empty;
                    api.PrintReceiptCopy();
                    // This blocks until the printout callback fills the customer receipt, with no
                    // overall limit.
                    while (Listener.CustomerReceipt.Length.Equals(0))
                    {
                        await Listener.signal.WaitAsync(Timeout);
                    }

                    return Listener.CustomerReceipt;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Transaction not found, no transaction on terminal");
                    throw new EFTException(EFTException.EFTErrorCode.TransactionNotFound, "No transaction on terminal");
                }
            }
            else if (Listener.LastJournalData != null)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, Listener.LastJournalData.ToString());
            }

            return string.Empty;
        }

        /// <summary>
        /// Retrieve card data from the terminal, used when on a EFT operation, we are waiting for a card being presented
        /// </summary>
        /// <returns></returns>
        public async Task<Dictionary<string, string>> GetCardDataAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Dal.GetCardData");

            if (!await IsOpenAsync())
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }

            ResetListenerItems();
            Dictionary<string, string> cardData = new Dictionary<string, string>();
            api.WriteText("Insert card");
            while (!Listener.CardDataReceived && !Listener.ProcessDone)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Waiting for card");
                await Listener.signal.WaitAsync(Timeout);
            }

            if (!Listener.ProcessDone)
            {
                string cardName = null;
                string pan = null;
                string aid = null;
                string applicationLabel = null;
                api.GetCardName(ref cardName);
                api.GetCardPan(ref pan);
                api.GetICCCardData(ref aid, ref applicationLabel);
                cardData.Add("CardName", cardName);
                cardData.Add("pan", pan);
                cardData.Add("AID", aid);

                _pluginLogger.Log(LoggingLevel.INFO, "Card data: " + cardData.ToString());
            }

            return cardData;
        }

        /// <summary>
        /// Cancels a EFT transaction ongoing
        /// </summary>
        /// <returns></returns>
        public async Task<bool> CancelTransactionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Dal.Cancel");
            if (!await IsOpenAsync())
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }

            int clearAllResult = api.ClearAll();
            if (clearAllResult.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
            {
                Listener.CancelledByPOS = true;
                TerminalInWaitMode = false;
                LastMaskedCardNumber = string.Empty;
                LastTransactionId = string.Empty;
            }

            return clearAllResult.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS);
        }

        /// <summary>
        /// Requests a receipt print-out in the terminal
        /// </summary>
        /// <returns></returns>
        public async Task<Receipt> PrintReceiptCopyAsync()
        {
            ResetListenerItems();
            _ = api.PrintReceiptCopy();
            // This spins on the calling thread without yielding until either receipt has text.
            do { } while (Listener.CustomerReceipt.Length <= 0 && Listener.MerchantReceipt.Length <= 0);
            bool customerPrinted = Listener.CustomerReceipt.Length > 0;
            if (Listener.CustomerReceipt.Length > 0 || Listener.MerchantReceipt.Length > 0)
            {
                await ParseReceiptAsync();
            }
            Receipt receiptToReturn = new Receipt();
            // The customer receipt is returned when it was printed, otherwise the merchant
            // receipt is returned.
            if (customerPrinted)
                receiptToReturn = Listener.TransactionResponse.CustomerReceipt;
            else if (Listener.TransactionResponse.MerchantReceipt != null)
                receiptToReturn = Listener.TransactionResponse.MerchantReceipt;
            return receiptToReturn;
        }

        /// <summary>
        /// Takes an authorization number and sends it to the terminal to complete the voice authorization flow
        /// </summary>
        /// <param name="authorizationNumber">The authorization number to be sent</param>
        /// <returns></returns>
        public async Task<TransactionResponse> SendVoiceAuthenticationNumberAsync(string authorizationNumber)
        {
            OnComBridgeEventActivated($"Approving action for card ");
            _pluginLogger.Log(LoggingLevel.TRACE, "Sending approval");
            if (!Listener.CheckStopList || string.IsNullOrEmpty(Listener.CheckVoiceApproval?.MaskedCardData))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "No voice authentication session is in process");
                throw new EFTException(EFTException.EFTErrorCode.InvalidOperation, "No voice authentication session is in process");
            }

            // Flags are cleared before the approval is sent, so ManageResponseAsync waits for the
            // new outcome and does not exit on the old stop-list state.
            Listener.ProcessDone = false;
            Listener.CheckStopList = false;
            Listener.CheckVoiceApproval = null;

            // The code is left-padded with spaces to six characters. For example, "1234" becomes "
            // 1234", and longer codes are sent unchanged.
            api.CheckStopList((int)FlexiCheckStop.FLEXI_CHECK_APPROVAL, authorizationNumber.PadLeft(6, ' '));

            await ManageResponseAsync();
            Listener.TransactionResponse.VerificationMethod = EFTVerificationMethod.VoiceAuthentication;

            await FinalizeResponseAsync();
            return Listener.TransactionResponse;
        }

        public async Task<TransactionResponse> VerifySignatureAsync(bool verify)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Verifying signature");

            Listener.ProcessDone = false;
            Listener.MerchantReceipt = string.Empty;
            Listener.CustomerReceipt = string.Empty;
            Listener.VerifySignature = false;
            Listener.TransactionResponse.VerificationInfo = new List<Verification>();
            try
            {
                // A result of 1 is success. A rejection while declining the signature is expected
                // and does not throw. Any exception is logged, and the flow still continues into
                // ManageResponseAsync.
                if (api.VerifySignature(verify ? 1 : 0) != 1 && verify)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, "Signature verification not successful");
                    throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Signature verification not successful");
                }

                if (Listener.TransactionResponse?.MerchantReceipt != null)
                {
                    Listener.TransactionResponse.MerchantReceipt.Mandatory = false;
                }
                Listener.TransactionResponse.ResultCode = ResultCode.Success;
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.WARNING, $"Error received when verifying signature: verify={verify}; Message={e.Message}");
            }

            await ManageResponseAsync();

            // The verification method left by the listener is mapped to the final outcome. Any
            // other value is reported as Unknown.
            if (Listener.TransactionResponse.VerificationMethod == EFTVerificationMethod.MagneticStripe)
            {
                Listener.TransactionResponse.VerificationMethod = EFTVerificationMethod.MagneticStripeAndSignature;
            }
            else if (Listener.TransactionResponse.VerificationMethod == EFTVerificationMethod.CTL)
            {
                Listener.TransactionResponse.VerificationMethod = EFTVerificationMethod.Signature;
            }
            else
            {
                Listener.TransactionResponse.VerificationMethod = EFTVerificationMethod.Unknown;
            }

            await FinalizeResponseAsync();

            return Listener.TransactionResponse;
        }

        /// <summary>
        /// Synchronizes the terminal clock
        /// </summary>
        /// <returns></returns>
        public async Task ClockSync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "Clock synchronisation");

            if (!await IsOpenAsync())
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Terminal is not open, cannot finish process");
                throw new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal");
            }

            try
            {
                if (api.ClockSync() == 1)
                    _pluginLogger.Log(LoggingLevel.INFO, "Success sending clock syncronisation request");
                else
                    _pluginLogger.Log(LoggingLevel.INFO, "Clock synchronisation request rejected");
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error recieved when synching the clock on the terminal: " + e.Message);
            }
        }

        public void OnComBridgeEventActivated(string message) //This is triggered every time we do comms with terminal
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"ComBridgeEvent:  message={message}");
            ComBridgeEvent?.Invoke(message);
        }


        /// <summary>
        /// Checks diagnostics information. It gathers information and returns true or false depending if the version info is missing
        /// </summary>
        /// <returns>Returns true if the version information is not null or empty and false otherwise</returns>
        private bool Diagnostics()
        {
            _pluginLogger.Log(LoggingLevel.INFO, "Get Diagnosis information");
            if (api != null)
            {
                try
                {
                    string version = string.Empty;
                    int diagnosticsResult = api.GetDiagnostics(ref version);
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Result = {diagnosticsResult}; Diagnostics Info = {version}");

                    // A diagnostics result of 0 falls back to GetVersion to fill the version text.
                    if (diagnosticsResult.Equals(0))
                        diagnosticsResult = api.GetVersion(ref version);

                    return version?.Length > 0;
                }
                catch (Exception e)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Exception when fetching Diagnostics information from PED: Message={e.Message}");
                }
            }
            return false;
        }

        /// <summary>
        /// Periodically try to establish a connection. This should be attempted only if there is no connection established (e.g TerminalLocked not called yet
        /// </summary>
        private async Task PingServiceForConnectionAsync()
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, "DAL.PingServiceForConnectionAsync");

            // Reconnection retries OpenTerminal every Timeout milliseconds for up to two minutes.
            // CloseConnectionAsync can end it early through StopReconnectionProcess.
            DateTime timeoutCalled = DateTime.Now.AddMinutes(2);
            InReconnectionMode = true;
            while (!Listener.TerminalOpenAndReady && !Listener.CouldNotOpenTerminal)
            {
                int openTerminalResult = api.OpenTerminal();
                IsTerminalOpen = openTerminalResult.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS);
                await Task.Delay(Timeout);
                if (timeoutCalled < DateTime.Now || StopReconnectionProcess)
                {
                    if (StopReconnectionProcess)
                        _pluginLogger.Log(LoggingLevel.INFO, "Connection terminating");
                    else
                        _pluginLogger.Log(LoggingLevel.ERROR, "No connection established within timeout period");
                    return;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "Terminal not open - wait");
                }
            }
            // A ready callback also counts as open, even when the last OpenTerminal result was not
            // success.
            IsTerminalOpen = IsTerminalOpen || Listener.TerminalOpenAndReady;
            InReconnectionMode = false;
        }

        /// <summary>
        /// Based on an AmountBreakdown object, adds the data to the terminal
        /// </summary>
        /// <param name="amountBreakdown">An object containing the AmountBreakdown which allows to separate the total amount into cashback, tax, tip and total amounts</param>
        /// <param name="transactionId">The transaction id to be assigned to the amounts</param>
        /// <param name="contactless">The type of amount parts to add. For not contactless mode, the forma set will be the Purchase flow</param>
        private void SetAmountData(AmountBreakdown amountBreakdown, string transactionId, bool contactless = true)
        {
            string currency = amountBreakdown.CurrencyCode.ToString();
            // Each part is sent only when it is positive. A failed send is not logged and does not
            // stop the remaining parts.
            if (amountBreakdown.CashbackAmount > 0)
            {
                if (api.SetPartOfAmount((int)(amountBreakdown.CashbackAmount * 100), currency, transactionId, (int)FlexiAmountType.AMT_ADD_CASHBACK_AMOUNT).Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Cashback amount set ({(int)(amountBreakdown.CashbackAmount * 100)},{currency})");
                }
            }
            if (amountBreakdown.TaxAmount > 0)
            {
                if (api.SetPartOfAmount((int)(amountBreakdown.TaxAmount * 100), currency, transactionId, (int)FlexiAmountType.AMT_ADD_TAX).Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"MELVEDEX_LOG: Tax amount set ({(int)(amountBreakdown.TaxAmount * 100)},{currency})");
                }
            }
            if (amountBreakdown.TipAmount > 0)
            {
                if (api.SetPartOfAmount((int)(amountBreakdown.TipAmount * 100), currency, transactionId, (int)FlexiAmountType.AMT_ADD_TIP_AMOUNT).Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"MELVEDEX_LOG: Tip amount set ({(int)(amountBreakdown.TipAmount * 100)},{currency})");
                }
            }
            if (amountBreakdown.SurchargeAmount > 0)
            {
                if (api.SetPartOfAmount((int)(amountBreakdown.SurchargeAmount * 100), currency, transactionId, (int)FlexiAmountType.AMT_ADD_SURCHARGE).Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"MELVEDEX_LOG: Surcharge amount set ({(int)(amountBreakdown.SurchargeAmount * 100)},{currency})");
                }
            }

            // In contactless mode the total goes out as an allow-contactless part and InsertAmount
            // is left unset, so the caller waits for the terminal to ask for the amount.
            if (contactless)
            {
                int result = api.SetPartOfAmount((int)(amountBreakdown.TotalAmount * 100), currency, transactionId, (int)FlexiAmountType.AMT_ADD_ALLOW_CONTACTLESS);
                if (result.Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Allow contactless ({(int)(amountBreakdown.TotalAmount * 100)},{currency})");
                }
            }
            else
            {
                _pluginLogger.Log(LoggingLevel.TRACE, $"Call api.SetAmount");
                if (api.SetAmount((int)(amountBreakdown.TotalAmount * 100), currency, transactionId).Equals((int)COMBRIDGELib.ComBridgeActionResult.ACTION_SUCCESS))
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, $"Total amount set ({(int)(amountBreakdown.TotalAmount * 100)},{currency})");
                    Listener.InsertAmount = true;
                }
                else
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Could not send amount to terminal: amount={(int)(amountBreakdown.TotalAmount * 100)}; currency code={currency}");
                }
            }
        }

        /// <summary>
        /// Execute a loop until the response has been sent from the terminal returning errors if terminal does not respond within a determined threshold
        /// </summary>
        private async Task ManageResponseAsync()
        {
            // There is a hard two-minute ceiling for the whole loop. barrier is only refreshed
            // after a wait, so the ceiling is checked once per signal wait.
            DateTime timeoutCalled = DateTime.Now.AddMinutes(2);    //local var used to not use call a method every iteration to get info
            _pluginLogger.Log(LoggingLevel.TRACE, "Start event listening");
            DateTime barrier = DateTime.Now;
            while (timeoutCalled > barrier)
            {
                // Commit is sent once per ReadyForCommit callback. The flag is cleared so the next
                // pass does not commit again.
                if (Listener.ReadyForCommit)
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, "Call api.Commit");
                    api.Commit();
                    Listener.ReadyForCommit = false;
                }

                if (Listener.CanceledByCardholder)
                {
                    Listener.TransactionResponse.EftMessage = "Process canceled";
                }

                if (Listener.CheckStopList)
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, "Check stop list");
                    if (Listener.CheckVoiceApproval != null && !string.IsNullOrEmpty(Listener.CheckVoiceApproval.MaskedCardData))
                    {
                        _pluginLogger.Log(LoggingLevel.INFO, $"Voice authentication needed for card [{Listener.CheckVoiceApproval.MaskedCardData}]");
                        Listener.TransactionResponse.ResultCode = ResultCode.VoiceAuthenticationNeeded;
                        Listener.TransactionResponse.EftMessage = "VoiceAuthenticationNeeded";
                        Listener.TransactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                        Listener.TransactionResponse.VerificationInfo = new List<Verification> {
                            new Verification() {
                                DataType = DataType.String,
                                DisplayText = "Voice authentication needed for card",
                                VerificationType = VerificationType.VoiceAuthentication
                            }
                        };
                        if (string.IsNullOrEmpty(Listener.TransactionResponse.CardDetails?.CardNumber))
                        {
                            Listener.TransactionResponse.CardDetails.CardNumber = Listener.CheckVoiceApproval.MaskedCardData;
                        }
                        // This returns early with the session left open. CheckStopList and
                        // CheckVoiceApproval stay set, and SendVoiceAuthenticationNumberAsync
                        // relies on both to accept the approval code.
                        return;
                    }
                }
                if (Listener.VerifySignature)
                {
                    _pluginLogger.Log(LoggingLevel.INFO, "Signature verification needed");
                    Listener.TransactionResponse.ResultCode = ResultCode.SignatureVerificationNeeded;
                    Listener.TransactionResponse.EftMessage = "SignatureVerificationNeeded";
                    Listener.TransactionResponse.AuthorizationStatus = AuthorizationStatus.WaitingForInput;
                    Listener.TransactionResponse.VerificationInfo = new List<Verification> {
                            new Verification() {
                                DataType = DataType.Bool,
                                DisplayText = "Signature needed",
                                VerificationType = VerificationType.Signature
                            }
                        };
                    // This returns with VerifySignature still set. VerifySignatureAsync clears it
                    // before it answers the terminal.
                    return;
                }

                // A reported error outranks ProcessDone, so a process that fails and ends in the
                // same pass throws instead of returning.
                if (Listener.ErrorInProcess)
                {
                    _pluginLogger.Log(LoggingLevel.ERROR, $"Error in process {Listener.ErrorMessageFromProcess}");
                    throw new EFTException(EFTException.EFTErrorCode.UnexpectedResultReceived, "Unexpected result received");
                }

                if (Listener.ProcessDone)
                {
                    return;
                }

                // The loop only waits when the customer receipt is missing or no commit is
                // pending. When both are present it loops again at once to commit.
                if (Listener.CustomerReceipt.Length.Equals(0) || !Listener.ReadyForCommit)
                {
                    _pluginLogger.Log(LoggingLevel.TRACE, "Wait for answer");
                    await Listener.signal.WaitAsync(Timeout);
                    barrier = DateTime.Now;
                }
            }

            //this is when timeout was reached
            if (timeoutCalled < barrier)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Timeout when waiting for a response from server");
                throw new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out");
            }
        }

        /// <summary>
        /// Finalizes each process after receiving response from the terminal, including parsing receipts and receiving data from the last transaction
        /// </summary>
        private async Task FinalizeResponseAsync()
        {
            if (Listener.LastJournalData != null)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, Listener.LastJournalData.ToString());
                if (string.IsNullOrEmpty(Listener.TransactionResponse.CardDetails?.CardIssuer))
                {
                    Listener.TransactionResponse.CardDetails.CardIssuer = Listener.LastJournalData.CardReconciliationCounterName;
                }
                if (!string.IsNullOrEmpty(Listener.LastJournalData.ResponseCode))
                {
                    // A null message gives a null length, and null <= 0 is false. Only an empty
                    // message, the value ResetListenerItems sets, is replaced by the journal
                    // response code.
                    if (Listener.TransactionResponse.EftMessage?.Length <= 0)
                    {
                        Listener.TransactionResponse.EftMessage = Listener.LastJournalData.ResponseCode;
                    }
                }
            }

            if (Listener.ErrorInProcess)
            {
                Listener.TransactionResponse.EftMessage = Listener.ErrorMessageFromProcess;
            }

            if (Listener.CustomerReceipt.Length > 0 || Listener.MerchantReceipt.Length > 0)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, "Parse receipts");
                await ParseReceiptAsync();
            }
        }

        /// <summary>
        /// Reset all local variables from the listener to ensure consistency between actions and that data is not incorrectly used between calls to the terminal
        /// </summary>
        private void ResetListenerItems()
        {
            // This needs to be initialized in all final methods
            Listener.TransactionResponse = new TransactionResponse()
            {
                ResultCode = ResultCode.Error,
                AuthorizationStatus = AuthorizationStatus.None,
                VerificationMethod = EFTVerificationMethod.None,     //No cardholder verification required
                EftMessage = string.Empty
            };

            //Everything else here
            Listener.CustomerReceipt = string.Empty;
            Listener.MerchantReceipt = string.Empty;
            Listener.ErrorMessageFromProcess = string.Empty;
            Listener.EnterPIN = false;
            Listener.ReadyForCommit = false;
            Listener.ErrorInProcess = false;
            Listener.ProcessDone = false;
            Listener.TerminalOpenAndReady = false;
            Listener.InsertAmount = false;
            Listener.CanceledByCardholder = false;
            Listener.VerifySignature = false;
            Listener.CheckStopList = false;
            Listener.CardDataReceived = false;
            Listener.CancelledByPOS = false;
            Listener.CardInsertedCorrectly = false;
            Listener.OfflineTransaction = false;
        }

        private async Task ParseReceiptAsync()
        {
            await Task.Run(() =>
            {
                // A receipt with one line or fewer counts as not parsed yet. Splitting an empty
                // string gives one empty line, so a receipt built before its text arrived is
                // rebuilt on a later call.
                if (Listener.TransactionResponse.MerchantReceipt is null
                || Listener.TransactionResponse.MerchantReceipt.Lines.Count <= 1)
                {
                    var receipt = new Receipt(ReceiptType.Merchant, ReceiptService.CheckIfMandatoryToPrintMerchantReceipt(Listener.TransactionResponse))
                    {
                        Lines = new List<ReceiptLine>()
                    };

                    // Lines are split on '\n' and any '\r' is removed, so both CRLF and LF
                    // printouts give the same lines.
                    foreach (var line in Listener.MerchantReceipt.Split('\n').ToList())
                    {
                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = line.Replace("\r", string.Empty)
                        });
                    }

                    Listener.TransactionResponse.MerchantReceipt = receipt;
                    // The raw text is cleared after parsing. This stops the listener buffer from
                    // feeding the same receipt into the next transaction.
                    Listener.MerchantReceipt = string.Empty;
                }

                if (Listener.TransactionResponse.CustomerReceipt is null
                || Listener.TransactionResponse.CustomerReceipt.Lines.Count <= 1)
                {
                    var receipt = new Receipt(ReceiptType.Customer, ReceiptService.CheckIfMandatoryToPrintCustomerReceipt(Listener.TransactionResponse));

                    var receiptLines = Listener.CustomerReceipt.Split('\n').ToList();
                    receipt.Lines = new List<ReceiptLine>();
                    foreach (var line in receiptLines)
                    {
                        receipt.Lines.Add(new ReceiptLine()
                        {
                            Line = line.Replace("\r", string.Empty)
                        });
                    }

                    Listener.TransactionResponse.CustomerReceipt = receipt;
                    Listener.CustomerReceipt = string.Empty;
                }
            });
        }

        private void ReadJournalData()
        {
            if (Listener.LastJournalData != null)
            {
                // Journal amounts are in minor units and may be negative. For example, -1234
                // becomes 12.34 after the division and the sign flip below.
                decimal amount = (decimal)Listener.LastJournalData.Amount / 100;
                decimal responseAmount = Listener.TransactionResponse.AmountBreakdown?.TotalAmount ?? 0;

                // if we enforce cancelations to always be possible (amount of data is the same), we cannot guarantee that all transactions are the right ones
                if (amount < 0)
                {
                    amount *= -1;
                }

                // Journal data is applied only when both the amount and the PAN match the
                // response. Otherwise the response keeps the values it already holds.
                if (responseAmount.Equals(amount)
                    && Listener.LastJournalData.Pan.Equals(Listener.TransactionResponse.CardDetails?.CardNumber))
                {
                    Listener.TransactionResponse.AmountBreakdown = new AmountBreakdown()
                    {
                        TotalAmount = amount,
                        CurrencyCode = Core.CurrencyCodeService.Instance.GetCurrencyCode(Listener.LastJournalData.Currency)
                    };
                    Listener.TransactionResponse.Ids.EFTTransactionId = Listener.LastJournalData.Stan.ToString();
                    Listener.TransactionResponse.Ids.TransactionId = Listener.LastJournalData.TransactionId;
                    Listener.TransactionResponse.Ids.BatchNumber = Listener.LastJournalData.BatchNumber;
                    Listener.TransactionResponse.Ids.TransactionDateTime = Listener.LastJournalData.ReconciliationDate;
                    Listener.TransactionResponse.TransactionType = GetTransactionType(Listener.LastJournalData.TransactionType);
                    Listener.TransactionResponse.CardDetails.CardNumber = Listener.LastJournalData.Pan;
                    Listener.TransactionResponse.CardDetails.CardIssuer = Listener.LastJournalData.CardReconciliationCounterName;

                    int responseCode = 0;
                    // A response code that cannot be parsed is treated as not approved.
                    if (int.TryParse(Listener.LastJournalData.ResponseCode, out responseCode) && responseCode.Equals(0))
                    {
                        Listener.TransactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                        Listener.TransactionResponse.ResultCode = ResultCode.Success;
                    }
                    else
                    {
                        Listener.TransactionResponse.AuthorizationStatus = AuthorizationStatus.None;
                        Listener.TransactionResponse.ResultCode = ResultCode.Error;
                    }
                }
            }
        }

        /// <summary>
        /// Get EFT transaction type from the Nets transaction type
        /// </summary>
        /// <param name="type">The Nets transaction type as returned by the terminal</param>
        /// <returns>MelveDex transaction type</returns>
        private TransactionType GetTransactionType(NetsTransactionType type)
        {
            // Any other terminal type maps to Unknown.
            switch (type)
            {
                case NetsTransactionType.PURCHASE: return TransactionType.Purchase;
                case NetsTransactionType.REFUND: return TransactionType.Refund;
                case NetsTransactionType.REVERSAL: return TransactionType.Void;
                default: return TransactionType.Unknown;
            }
        }

        /// <summary>
        /// Event called when the connection status changes from the terminal
        /// </summary>
        /// <param name="connectionStatus">the new connection status</param>
        private void OnComBridgeConnectEventActivated(ConnectionStatus connectionStatus)
        {
            _pluginLogger.Log(LoggingLevel.INFO, $"ComBridgeConnectEvent:  connectionStatus={connectionStatus}");
            // This is the only writer of the status returned by GetTerminalStatus.
            this.connectionStatus = connectionStatus;
        }
    }
}
