/*
 * Turns the callbacks of the ComBridge terminal control into state that a payment flow can poll
 * and wait on. TerminalListener subscribes to the control's events in its constructor. Each
 * handler logs the call, then may set public flags, fill the shared TransactionResponse or pass
 * readable text to the host through the message delegate. Completion-type events release a
 * semaphore that a caller can block on. State changes go through ErrorTextForErrorCode, which maps
 * status codes to flags, authorization results and connection-status notifications. For a
 * reversal, ReversalInformation must record the expected card, id and amount before the terminal
 * raises CheckReversal.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using COMBRIDGELib;
namespace MelveDex.Plugin.Nets.Standard.ComBridge
{
    #region Data structures
    /// <summary>
    /// Filled by Api_CheckStopListRequest with the masked card data and voice-approval value the
    /// terminal sent, for the caller to inspect when CheckStopList is set.
    /// </summary>
    public class VoiceApproval
    {
        public string MaskedCardData { get; set; }
        public int VoiceApprovalRequested { get; set; }
    }

    #endregion Data structures

    #region Terminal listener
    /// <summary>
    /// Holds the terminal's progress as plain properties, because ComBridge reports everything
    /// through events rather than return values; a caller reads the flags after waiting on signal.
    /// </summary>
    public class TerminalListener
    {
        /// <summary>
        /// Created once in the constructor and filled in piece by piece by the card, transaction,
        /// reversal, hash and state-code handlers.
        /// </summary>
        public TransactionResponse TransactionResponse { get; set; }
        public String CustomerReceipt { get; set; }
        public String MerchantReceipt { get; set; }
        public VoiceApproval CheckVoiceApproval { get; set; }
        public JournalData LastJournalData { get; set; }
        protected string ResultStringFromEvent { get; set; }
        public bool CardInsertedCorrectly { get; set; }
        public bool EnterPIN { get; set; }
        public bool InsertAmount { get; set; }
        public bool ReadyForCommit { get; set; }
        public bool ErrorInProcess { get; set; }
        public bool ProcessDone { get; set; }
        public string ErrorMessageFromProcess { get; set; }
        public bool CanceledByCardholder { get; set; }
        public bool VerifySignature { get; set; }
        public bool CheckStopList { get; set; }
        public bool CardDataReceived { get; set; }
        public bool RetryCard { get; set; }
        public bool OfflineTransaction { get; set; }
        public bool TerminalOpenAndReady { get; set; }
        public bool CouldNotOpenTerminal { get; set; }
        public bool TerminalLocked { get; set; }
        public bool FlushInProgress { get; set; }
        public bool CancelledByPOS { get; set; }
        /// <summary>
        /// Expected pan, transaction id and amount in cents for a pending reversal; null means no
        /// reversal is pending, which also decides how status code 487 is read.
        /// </summary>
        private Dictionary<string, string> reversalCardInformation { get; set; }
        public bool FlushDone { get; set; }
        public TransactionResponse GetTransactionResponse { get; }

        /// <summary>
        /// Starts at zero, so a wait on it blocks until a handler calls Release; each Release adds
        /// one count, so events that arrive before anyone waits are not lost but accumulate.
        /// </summary>
        public System.Threading.SemaphoreSlim signal;
        private readonly TimeZoneInfo cetZone;
        /// <summary>
        /// Delegate for human-readable status text; invoked only through OnCombridgeEventActivated,
        /// which filters empty text and catches subscriber exceptions.
        /// </summary>
        private readonly ComBridgeEventHandler ComBridgeEvent;
        /// <summary>
        /// Delegate for connection status, invoked directly from ErrorTextForErrorCode when the
        /// terminal reports ready, locked or level 000.
        /// </summary>
        private readonly ComBridgeConnectEventHandler ComBridgeConnectEvent;
        /// <summary>
        /// Logger
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// Hooks every callback to the terminal control's events, so the flags and the signal follow
        /// what the terminal reports.
        /// </summary>
        public TerminalListener(FlexiCtrl api, ComBridgeEventHandler onEvent, ComBridgeConnectEventHandler onConnectEvent, PluginLogger pluginLogger)
        {
            // All fields are set before the event subscriptions below, so a handler fired early
            // still finds the logger, delegates, semaphore and response in place.
            _pluginLogger = pluginLogger;
            ComBridgeEvent = onEvent;
            ComBridgeConnectEvent = onConnectEvent;
            signal = new System.Threading.SemaphoreSlim(0);
            // The terminal reports its local (Danish) time.
            cetZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Copenhagen");
            // Created before subscribing because most handlers write into it straight away.
            TransactionResponse = new TransactionResponse();
            api.hashValue += Api_hashValue;
            api.ClockSyncDone += Api_ClockSyncDone;
            api.VerifySignatureRequest += Api_VerifySignatureRequest;
            api.SystemOpenDone += Api_SystemOpenDone;
            // SystemOpenDone gets two handlers: the first only logs, the second notifies the host
            // and releases the semaphore.
            api.SystemOpenDone += SystemOpenDoneEventHandler;
            api.SystemCloseDone += Api_SystemCloseDone;
            api.TransactionAmountInfo += Api_TransactionAmountInfo;
            // StateChange is the main driver: its handler runs ErrorTextForErrorCode, which
            // carries most of the flag changes.
            api.StateChange += Api_StateChange;
            api.ReconciliationReportDone += Api_ReconciliationReportDone;
            api.LocalVerificationDone += Api_LocalVerificationDone;
            api.LocalPinDone += Api_LocalPinDone;
            api.CheckReversal += Api_CheckReversal;
            api.CardData += Api_CardData;
            api.AuthorizationDone += Api_AuthorizationDone;
            api.MakeChoice += Api_MakeChoice;
            api.PreviousTransactionStatusDone += Api_PreviousTransactionStatusDone;
            api.ErrorOccured += Api_ErrorOccured;
            api.ReadyForCommit += Api_ReadyForCommit;
            api.JournalData += Api_JournalData;
            api.PrintData += Api_PrintData;
            api.CheckStopListRequest += Api_CheckStopListRequest;
            api.CheckCardInsertedCorrectly += Api_CheckCardInsertedCorrectly;
            api.TransactionDone += Api_TransactionDone;
            api.TransactionData += Api_TransactionData;
            api.TerminalDisplayContent += Api_TerminalDisplayContent;
            api.OpenTerminalDone += Api_OpenTerminalDone;
            api.FlushDone += Api_FlushDone;
            api.CloseTerminalDone += Api_CloseTerminalDone;
        }

        #region Communication events, calls from ComBridge
        /// <summary>
        /// The terminal delivers the hash as an untyped object; it is cast to a byte array and
        /// stored as a hex token on the response.
        /// </summary>
        private void Api_hashValue(int schemeID, int saltVersion, int algorithmID, Object hash)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_hashValue: schemeId={0}, saltVersion={1}, alorithmId={2}, hash={3}", schemeID, saltVersion, algorithmID, hash.ToString()));
            // For example the bytes 0A and FF become the token "0x0aff".
            TransactionResponse.Token = ByteArrayToHexString(hash as byte[]);
        }
       
        /// <summary>
        /// Only a success value of exactly 1 counts as success; any other value is reported as
        /// failed, together with the time the terminal says it set.
        /// </summary>
        private void Api_ClockSyncDone(int success, string newDate)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_ClockSyncDone: success={0}; newDate={1}", success, newDate));

            string message = "Synchronisation";
            if (success == 1)
                message += " succeeded, new time is set to: " + newDate;
            else
                message += " failed, time set to: " + newDate;

            this.OnCombridgeEventActivated(message);
        }

        /// <summary>
        /// Only raises the flag; the signal is not released here, so a caller has to poll
        /// VerifySignature.
        /// </summary>
        private void Api_VerifySignatureRequest()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "Api_VerifySignatureRequest");
            this.VerifySignature = true;
        }

        private void Api_SystemOpenDone(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_SystemOpenDone: success={0};", success));
        }

        private void Api_SystemCloseDone(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_SystemCloseDone: success={0};", success));
        }

        /// <summary>
        /// Must be called before the terminal raises CheckReversal; without it
        /// CorrectReversalInformation finds no stored data and accepts whatever the terminal sends.
        /// </summary>
        public void ReversalInformation(string maskedCardNumber, string eftTransactionId, decimal amount)
        {
            // The amount is stored in cents and truncated, not rounded: 12.34 becomes "1234", and
            // 12.345 also becomes "1234", matching the integer cents the terminal reports.
            this.reversalCardInformation = new Dictionary<string, string>()
            {
                {"pan", maskedCardNumber }
               ,{"transactionId", eftTransactionId }
               ,{"amount", ((int)(amount * 100)).ToString() }
            };
        }

        /// <summary>
        /// Checks the terminal's reversal data against what ReversalInformation stored: amount
        /// first, then pan, then transaction id. The first mismatch sets ErrorMessageFromProcess
        /// and ErrorInProcess and returns false; with nothing stored, it returns true.
        /// </summary>
        private bool CorrectReversalInformation(string pan, string refTransactionID, decimal amount)
        {
            if (this.reversalCardInformation != null && this.reversalCardInformation.Count > 0)
            {
                string tmpString;

                // The stored amount is a cents string; if it does not parse, TryParse leaves zero,
                // so any non-zero amount from the terminal then counts as a mismatch.
                this.reversalCardInformation.TryGetValue("amount", out tmpString);
                decimal tmpDecimal = new decimal();
                Decimal.TryParse(tmpString, out tmpDecimal);
                // Both sides are cents here: the terminal's integer amount is widened to decimal
                // by the caller, so 1234 from the terminal matches a stored "1234".
                if (!tmpDecimal.Equals(amount))
                {
                    this.ErrorMessageFromProcess = "Amounts do not match";
                    this.ErrorInProcess = true;
                    return false;
                }
                this.reversalCardInformation.TryGetValue("pan", out tmpString);
                
                // If either pan is empty, the pan check is skipped and only the transaction id is
                // compared.
                if (pan.Length > 0 && tmpString.Length > 0)
                {
                    try
                    {
                        // Pans masked in different ways can differ in length, so only their last
                        // four characters are compared; for example "123456******1234" and
                        // "************1234" match. Pans of equal length must match exactly.
                        if (!pan.Length.Equals(tmpString.Length))
                        {
                            if (!pan.Substring(pan.Length - 4, 4).Equals(tmpString.Substring(tmpString.Length - 4, 4)))
                            {
                                this.ErrorMessageFromProcess = "pan information do not match";
                                this.ErrorInProcess = true;
                                return false;
                            }
                        }
                        else
                        {
                            if (!pan.Equals(tmpString))
                            {
                                this.ErrorMessageFromProcess = "pan information do not match";
                                this.ErrorInProcess = true;
                                return false;
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        _pluginLogger.Log(LoggingLevel.ERROR, "parsing error: " + e.Message);
                    }
                }
                this.reversalCardInformation.TryGetValue("transactionId", out tmpString);
                // An empty id on either side skips this check; only two non-empty ids that differ
                // reject the reversal.
                if (refTransactionID.Length > 0 && tmpString.Length > 0 && !refTransactionID.Equals(tmpString))
                {
                    this.ErrorMessageFromProcess = "Transaction id do not match";
                    this.ErrorInProcess = true;
                    return false;
                }
            }
            return true;
        }

        private void Api_TransactionAmountInfo(string transactionID, int amountType, int amount, string currency)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_TransactionAmountInfo: transactionID={0}; amountType={1}; amount={2}; currency={3}", transactionID, amountType, amount, currency));
        }

        private void Api_StateChange(string text, int errorCode)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_StateChange: text={0}; errCode={1}; code={2}", text, errorCode, this.ErrorTextForErrorCode(errorCode, text)));
            this.OnCombridgeEventActivated(text);
        }

        private void Api_ReconciliationReportDone(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_ReconciliationReportDone: success={0}", success));
        }

        private void Api_LocalVerificationDone(int errCode)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_LocalVerificationDone: errCode={0}", errCode));
        }

        private void Api_LocalPinDone(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_LocalPinDone: success={0}", success));
        }

        /// <summary>
        /// Copies card and id details into the response only when the stored reversal data agrees;
        /// on a mismatch the response is left as it was and the error flags tell the caller.
        /// </summary>
        private void Api_CheckReversal(int amount, string currency, string cardName, string pan, int refStan, string refTransactionID)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_CheckReversal: amount={0}; currency={1}; cardName={2}; pan={3}; refStan={4}; refTransactionID={5}", amount, currency, cardName, pan, refStan, refTransactionID));
            this.OnCombridgeEventActivated("Check Reversal");
            if (CorrectReversalInformation(pan, refTransactionID, amount))
            {
                this.TransactionResponse.CardDetails.CardNumber = pan;
                this.TransactionResponse.CardDetails.CardIssuer = cardName;
                // The terminal's reference transaction id goes into both id fields here, whereas
                // Api_TransactionData puts the stan into EFTTransactionId.
                this.TransactionResponse.Ids.EFTTransactionId = refTransactionID;
                this.TransactionResponse.Ids.TransactionId = refTransactionID;
            }
        }

        /// <summary>
        /// A cardType of 0 is recorded as magnetic stripe and every other value as contactless;
        /// status codes 1 and 5 later keep a magnetic-stripe choice and otherwise force
        /// contactless.
        /// </summary>
        private void Api_CardData(int cardType, string option1, string option2, string option3)
        {
            this._pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_CardData: cardType={0}; option1={1}; option2={2}; option3={3};", cardType, option1, option2, option3));

            if (cardType == 0)
            {
                TransactionResponse.VerificationMethod = EFTVerificationMethod.MagneticStripe;
            }
            else
            {
                TransactionResponse.VerificationMethod = EFTVerificationMethod.CTL;
            }
            this.CardDataReceived = true;
        }

        private void Api_AuthorizationDone(Object tokenData, int tokenLength)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_AuthorizationDone: tokenData={0}; tokenLength={1}", tokenData, tokenLength));
        }

        private void Api_MakeChoice(String header, int selectType, Object choices, int choiceCount)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_MakeChoice: header={0}; selectType={1}; choices={2}; choiceCount={3}", header, selectType, choices, choiceCount));
            this.OnCombridgeEventActivated("Make Choice");
        }

        private void Api_PreviousTransactionStatusDone(int result, string psamID, int stan, int amount, string currency, string localTransactionTime)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_PreviousTransactionStatusDone: result={0}; psamID={1}; stan={2}; amount={3}; currency={4}; localTransactionTime={5}", result, psamID, stan, amount, currency, localTransactionTime));
        }

        /// <summary>
        /// Besides notifying the host, this sets the error flags that a caller checks after
        /// waiting; it does not release the signal itself.
        /// </summary>
        private void Api_ErrorOccured(int errorCode, string errorText)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_ErrorOccurred: errorCode={0}; errorText={1}", errorCode, errorText));
            this.OnCombridgeEventActivated(string.Format("Terminal error: errorCode={0}; errorText={1}", errorCode, errorText));
            this.ErrorMessageFromProcess = errorText;
            this.ErrorInProcess = true;
        }

        /// <summary>
        /// Sets the flag and releases the signal, so a caller waiting for this step can continue to
        /// the commit.
        /// </summary>
        private void Api_ReadyForCommit()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "Api_ReadyForCommit");
            this.ReadyForCommit = true;
            this.signal.Release();
        }

        /// <summary>
        /// Each call replaces LastJournalData, so only the most recent journal record is kept.
        /// </summary>
        private void Api_JournalData(string batchNumber, string reconciliationDate, int reconciliationIndicator, int amount, string currency, int cardReconciliationCounterID, string cardReconciliationCounterName, int hasFinancielImpact, int stan, string psamID, string pan, string responseCode, string transactionID, int transactionType)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_JournalData: batchNumber={0}; reconciliationDate={1}; reconciliationIndicator={2}; amount={3}; currency={4}; cardReconciliationCounterId={5}; cardReconciliationCounterName={6}; hasFinancielImpact={7}; stan={8}; psamId={9}; pan={10}; responseCode={11}; transactionId={12}; transactionType={13}", batchNumber, reconciliationDate, reconciliationIndicator, amount, currency, cardReconciliationCounterID, cardReconciliationCounterName, hasFinancielImpact, stan, psamID, pan, responseCode, transactionID, transactionType));
            this.LastJournalData = new JournalData()
            {
                BatchNumber = batchNumber,
                ReconciliationDate = reconciliationDate,
                ReconciliationIndicator = reconciliationIndicator,
                Amount = amount,
                Currency = currency,
                CardReconciliationCounterId = cardReconciliationCounterID,
                CardReconciliationCounterName = cardReconciliationCounterName,
                HasFinancielImpact = hasFinancielImpact,
                Stan = stan,
                PsamId = psamID,
                Pan = pan,
                ResponseCode = responseCode,
                TransactionId = transactionID
            };
            // The numeric type goes through SetTransactionType, which parses its text into the
            // enum and keeps PURCHASE when parsing fails.
            this.LastJournalData.SetTransactionType(transactionType);
        }

        /// <summary>
        /// Blank receipts are ignored. Print types 2 and 5 fill the customer receipt, 3 and 4 the
        /// merchant receipt, and any other type is only logged. A later receipt of the same kind
        /// replaces the earlier one.
        /// </summary>
        private void Api_PrintData(string receipt, int type, int status)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_PrintData: receipt={0}; type={1}; status={2}", receipt, type, status));
            if (receipt.Trim().Length > 0)
            {
                if (type.Equals(2) || type.Equals(5))
                {
                    this.CustomerReceipt = receipt;
                }
                if (type.Equals(4) || type.Equals(3))
                {
                    this.MerchantReceipt = receipt;
                }
            }
        }

        /// <summary>
        /// Stores the request details before releasing the signal, so a waiting caller finds
        /// CheckVoiceApproval filled as soon as it wakes.
        /// </summary>
        private void Api_CheckStopListRequest(string pan, int VoiceApprovalRequested)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_CheckStopListRequest: pan={0}; voiceApprovalRequested={1}", pan, VoiceApprovalRequested));
            this.CheckStopList = true;
            this.CheckVoiceApproval = new VoiceApproval() { MaskedCardData = pan, VoiceApprovalRequested = VoiceApprovalRequested };
            this.signal.Release();
        }

        /// <summary>
        /// Sets the flag before releasing; status code 272 reads this flag to decide whether the
        /// process is done.
        /// </summary>
        private void Api_CheckCardInsertedCorrectly()
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "Api_CheckCardInsertedCorrectly");
            this.CardInsertedCorrectly = true;
            this.signal.Release();
        }

        /// <summary>
        /// Only releases the signal; the outcome of the transaction comes from the state codes and
        /// Api_TransactionData, not from result.
        /// </summary>
        private void Api_TransactionDone(int result)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_transactionDone: result={0}", result));
            this.signal.Release();
        }

        private void Api_TransactionData(string transactionID, int stan, string securityDeviceID, string pan, string cardName, string transactionDate, string batchNumber)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_TransactionData: transactionID={0}; stan={1}; securityDeviceID={2}; pan={3}; cardname={4}; transactionDate={5}; batchNumber={6}", transactionID, stan, securityDeviceID, pan, cardName, transactionDate, batchNumber));
            // The date comes as "yyyyMMddHHmmss" in terminal local time and is turned into UTC in
            // the sortable "s" format; a local 14:30:00 in winter becomes 13:30:00 UTC. A value in
            // any other format makes ParseExact throw.
            if (!string.IsNullOrEmpty(transactionDate))
            {
                transactionDate = TimeZoneInfo.ConvertTimeToUtc(DateTime.ParseExact(transactionDate, "yyyyMMddHHmmss", null), cetZone).ToString("s");
            }
            
            // These fields replace whatever an earlier handler, such as Api_CheckReversal, put in
            // the response.
            this.TransactionResponse.CardDetails.CardNumber = pan;
            this.TransactionResponse.Ids.TransactionId = transactionID;
            this.TransactionResponse.Ids.EFTTransactionId = stan.ToString();
            this.TransactionResponse.Ids.TransactionDateTime = transactionDate;
            this.TransactionResponse.Ids.BatchNumber = batchNumber;
            this.TransactionResponse.CardDetails.CardIssuer = cardName;

            _pluginLogger.Log(LoggingLevel.TRACE, "TransactionResponse(STATUS):" + this.TransactionResponse.ToString());
            // Released only after all fields are written, so a caller woken by this signal sees
            // the complete data.
            this.signal.Release();
        }

        /// <summary>
        /// Whitespace-only display updates are neither logged nor forwarded.
        /// </summary>
        private void Api_TerminalDisplayContent(int x, int y, string displayContent)
        {
            if (displayContent.Trim().Length > 0)
            {
                _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_TerminalDisplayContent: x={0}; y={1}; displayContent={2}", x, y, displayContent));
                this.OnCombridgeEventActivated(displayContent);
            }
        }
        #endregion
        #region ComBridgeEvents

        /// <summary>
        /// Second handler on SystemOpenDone; it releases the signal whatever the success value is,
        /// so the caller must not take the release as proof of success.
        /// </summary>
        private void SystemOpenDoneEventHandler(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("SystemOpenDoneEventHandler: success={0}", success));
            this.OnCombridgeEventActivated("System open");
            this.signal.Release();
        }

        /// <summary>
        /// Like the other completion handlers, this releases the signal whatever the success value;
        /// success is only logged.
        /// </summary>
        private void Api_OpenTerminalDone(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_OpenTerminalDone: success{0}", success));
            this.OnCombridgeEventActivated("Terminal Open");
            this.signal.Release();
        }

        /// <summary>
        /// FlushDone, the property, is set by status code 0 while FlushInProgress is set, not by
        /// this handler; this one only notifies and releases.
        /// </summary>
        private void Api_FlushDone(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_FlushDone: success{0}", success));
            this.OnCombridgeEventActivated("Flush done, ready to close terminal");
            this.signal.Release();
        }

        private void Api_CloseTerminalDone(int success)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, string.Format("Api_CloseTerminalDone: success{0}", success));
            this.OnCombridgeEventActivated("Terminal Closed");
            this.signal.Release();
        }
        #endregion

        /// <summary>
        /// Null or empty text is dropped, and an exception thrown by the host's handler is caught
        /// and logged so it does not travel back into the terminal control's event call.
        /// </summary>
        private void OnCombridgeEventActivated(string message)
        {
            try
            {
                if (!string.IsNullOrEmpty(message))
                {
                    this.ComBridgeEvent?.Invoke(message);
                }
            }
            catch (Exception e)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Error when fireing event for ComBridge: message=" + e.Message);
            }
        }
        #region Convert code
        /// <summary>
        /// Called from Api_StateChange while building its log line, so these flag and response
        /// changes happen on every state change before the text goes to the host. The returned name
        /// is only used for logging; unknown codes come back as the plain number, for example 42
        /// becomes "42".
        /// </summary>
        private string ErrorTextForErrorCode(int errCode, string text)
        {
            switch (errCode)
            {
                // Ready: marks the terminal open and unlocked, and completes a pending flush by
                // moving FlushInProgress to FlushDone. Both are flags, so a flush only completes
                // when this code arrives while FlushInProgress is set.
                case 0: 
                    //"CODE_READY: Ready"
                    TerminalOpenAndReady = true;
                    TerminalLocked = false;
                    if(FlushInProgress)
                    {
                        FlushInProgress = false;
                        FlushDone = true;
                    }
                    ProcessDone = true;
                    ComBridgeConnectEvent?.Invoke(ConnectionStatus.Active);
                    return "CODE_READY";
                case 1:
                    //"CODE_SELECT_PROGRAM:Select Program"
                    if (TransactionResponse.VerificationMethod != EFTVerificationMethod.MagneticStripe)
                    {
                        TransactionResponse.VerificationMethod = EFTVerificationMethod.CTL;
                    }
                    return "CODE_SELECT_PROGRAM";
                // Sets RetryCard and clears ProcessDone so a caller keeps waiting while the card
                // is checked again; code 494 does the same.
                case 2:
                    //"CODE_WAITING_FOR_CARD_VERIFICATION:Waiting for card verification"
                    RetryCard = true;
                    ProcessDone = false;
                    return "CODE_WAITING_FOR_CARD_VERIFICATION";
                case 5:
                    //"CODE_PIN_AND_PAY: Pin and Pay"
                    EnterPIN = true;
                    if (TransactionResponse.VerificationMethod != EFTVerificationMethod.MagneticStripe)
                    {
                        TransactionResponse.VerificationMethod = EFTVerificationMethod.CTL;
                    }
                    return "CODE_PIN_AND_PAY";
                // The same code names a different stage while a flush is running; no flags change
                // either way.
                case 6:
                    if (FlushInProgress)
                    {
                        return "CODE_ZREPORT_CALLED";
                    }
                    return "CODE_WAITING";
                case 7:
                    return "CODE_WAITING_FOR_ONLINE_AUTHORASATION";
                // Accepted, declined, technical failure and try-again all set ResultCode Success;
                // the outcome lies in AuthorizationStatus, with the code and text kept in
                // EftMessage.
                case 259:
                    //"CODE_TRANSFER_ACCEPTED: Transfer accepted"
                    TransactionResponse.ResultCode = ResultCode.Success;
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    return "CODE_TRANSFER_ACCEPTED";
                case 263:
                    //"CODE_DECLINED: Decline"
                    TransactionResponse.ResultCode = ResultCode.Success;
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    return "CODE_DECLINED";
                case 264:
                    //"CODE_INSERT_AMOUNT: Insert amount"
                    InsertAmount = true;
                    return "CODE_INSERT_AMOUNT";
                case 271:
                    //"CODE_TECHNICHAL_FAILURE: Technical failure"
                    TransactionResponse.ResultCode = ResultCode.Success;
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    return "CODE_TECHNICHAL_FAILURE";
                case 272:
                    //"CODE_TAKE_CARD: Take card"
                    if (CardInsertedCorrectly)
                        ProcessDone = true;
                    return "CODE_TAKE_CARD";
                case 275:
                    //"CODE_TRY_AGAIN: Try again"
                    TransactionResponse.ResultCode = ResultCode.Success;
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    return "CODE_TRY_AGAIN";
                // Unlike the neighbouring cases, this one leaves EftMessage unchanged.
                case 368:
                    //"CODE_EXCEEDS_FLOOR_LIMIT: Exceeds floor limit"
                    TransactionResponse.ResultCode = ResultCode.Success;
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    return "CODE_EXCEEDS_FLOOR_LIMIT";
                // One code, two meanings: with no pending reversal it is a cancel, reported as
                // Cancelled when CancelledByPOS is set and as UserRejected otherwise; with a
                // pending reversal it is a successful void.
                case 487:
                    //"CODE_PURCHASE_CANCELED: Purchase canceled"
                    //"CODE_VOIDED: Voided"
                    string responseString = string.Empty;
                    TransactionResponse.ResultCode = ResultCode.Success;
                    if (reversalCardInformation == null)
                    {
                        if (CancelledByPOS)
                        {
                            TransactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                        }
                        else
                        {
                            TransactionResponse.AuthorizationStatus = AuthorizationStatus.UserRejected;
                        }
                        TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                        responseString = "CODE_PURCHASE_CANCELED";
                        CanceledByCardholder = true;
                    }
                    else
                    {
                        this.TransactionResponse.AuthorizationStatus = AuthorizationStatus.Approved;
                        // Clearing the stored reversal data here means the next 487 counts as a
                        // cancel unless ReversalInformation is called again.
                        this.reversalCardInformation = null;
                        TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                        responseString = "CODE_VOIDED";
                        ProcessDone = true;
                        
                    }
                    return responseString;
                case 494:
                    //"CODE_INSERT_CARD_AGAIN: Insert card again"
                    RetryCard = true;
                    ProcessDone = false;
                    return "CODE_INSERT_CARD_AGAIN";
                // Codes 509 and 510 set only the status and message and leave ResultCode as an
                // earlier code set it.
                case 509:
                    //"CODE_IDENTICAL_PURCHASE: Identical purchase"
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    return "CODE_IDENTICAL_PURCHASE";
                case 510:
                    //"CODE_DECLINED: Decline"
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    return "CODE_DECLINED";

                // While OfflineTransaction is set, this code changes nothing and returns the
                // offline name; otherwise it ends the process as a declined void.
                case 511:
                    //"CODE_VOIDED_TRANSACTION: Voided transaction"
                    //"CODE_OFFLINE_ERROR: Technical difficulties. Failed to complete transactions"
                    if (this.OfflineTransaction)
                    {
                        return "CODE_OFFLINE_ERROR";
                    }
                    else
                    {
                        ProcessDone = true;
                        TransactionResponse.ResultCode = ResultCode.Success;
                        TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                        this.TransactionResponse.AuthorizationStatus = AuthorizationStatus.Declined;
                        return "CODE_VOIDED_TRANSACTION";
                    }
                // Locked clears TerminalOpenAndReady, which code 545 then reads; the host gets
                // Inactive right away.
                case 512:
                    //"CODE_TERMINAL_LOCKED: Terminal locked"
                    TerminalOpenAndReady = false;
                    TerminalLocked = true;
                    ComBridgeConnectEvent?.Invoke(ConnectionStatus.Inactive);
                    return "CODE_TERMINAL_LOCKED";
                case 513:
                    //"CODE_CLEAR_DATA_STORAGE: Clear data storage"
                    TransactionResponse.ResultCode = ResultCode.Success;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    
                    return "CODE_CLEAR_DATA_STORAGE";

                // Reads TerminalOpenAndReady, which only codes 0 and 512 change: without an
                // earlier ready the open has failed, so CouldNotOpenTerminal is set and the host
                // gets Inactive; otherwise it gets Active.
                case 545:
                    //"CODE_TERMINAL_LEVEL_000: Terminal level 000"
                    if(!this.TerminalOpenAndReady)
                    {
                        this.CouldNotOpenTerminal = true;
                        ComBridgeConnectEvent?.Invoke(ConnectionStatus.Inactive);
                    }
                    else
                    {
                        ComBridgeConnectEvent?.Invoke(ConnectionStatus.Active);
                    }
                    
                    return "CODE_TERMINAL_LEVEL_000";
                case 551:
                    //"CODE_CHIP_OR_MAG: Chip or mag?"
                    return "CODE_CHIP_OR_MAG";
                // This and 1536 are the only codes here that set ResultCode to Error.
                case 1618:
                    //"CODE_NO_HOST_DATA_RECEIVED: No host data received"
                    TransactionResponse.ResultCode = ResultCode.Error;
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.None;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    return "CODE_NO_HOST_DATA_RECEIVED";
                case 1536:
                    //"CODE_ERROR_READING_CARD: Error reading chip card"
                    //"CODE_ERROR_READING_CARD: Error reading contactless card"
                    //"CODE_ERROR_READING_CARD: Error reading mag card"
                    ProcessDone = true;
                    TransactionResponse.ResultCode = ResultCode.Error;
                    TransactionResponse.EftMessage = string.Format("({0}) {1}", errCode, text);
                    TransactionResponse.AuthorizationStatus = AuthorizationStatus.Cancelled;
                    return "CODE_ERROR_READING_CARD";
                default:
                    return errCode.ToString();
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Writes each byte as two lowercase hex digits after a "0x" prefix; an empty array gives
        /// just "0x".
        /// </summary>
        private static string ByteArrayToHexString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);

            return "0x" + hex.ToString();
        }
        #endregion
    }
    #endregion
}
