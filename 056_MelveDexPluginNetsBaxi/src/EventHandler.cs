/*
 * Turns callbacks from the BBS.BAXI terminal library into results for the pending tasks held by a
 * shared TaskHandler, and into progress-text and connection-status events for the host. Each
 * Handle* method has the (sender, args) event signature. To decide which response to fill through
 * ResponseHandler and which task to complete, it checks which task fields on taskHandler are
 * non-null, in a fixed precedence. Both library error codes and exceptions thrown while handling
 * are turned into exceptions and passed to taskHandler.HandleError rather than rethrown. Card
 * insert status and issuer id persist across TLD events, so a later requested card read can use
 * the issuer id. The constructor does not set taskHandler, so it must be assigned before any event
 * arrives.
 */
using BBS.BAXI;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Text;

namespace MelveDex.Plugin.Nets.Baxi
{
    internal class EventHandler
    {
        /// <summary>
        /// Owns the pending tasks and response objects this class completes and fills. It must be
        /// assigned from outside before any handler runs.
        /// </summary>
        public TaskHandler taskHandler;

        public ISettingsService settingsService;

        public CardInsertStatus cardInsertStatus;

        /// <summary>
        /// -1 means no issuer id is known for the current card.
        /// </summary>
        public int CardIssuerId;

        /// <summary>
        /// Empty means no card read is waiting. It is set by StartTLDTask and cleared once a
        /// matching TLD event has completed the read.
        /// </summary>
        private string RequestedTLDTag;

        private readonly PluginLogger _pluginLogger;

        public event EFTProgressUpdate ProgressUpdateEvent;

        public event ConnectionStatusChanged ConnectionStatusChanged;

        /// <summary>
        /// The issuer id starts at -1 and the insert status at Unknown, so nothing from a card is
        /// assumed until TLD data arrives.
        /// </summary>
        public EventHandler(ISettingsService settingsService, PluginLogger pluginLogger)
        {
            this.settingsService = settingsService;
            RequestedTLDTag = string.Empty;
            CardIssuerId = -1;
            cardInsertStatus = CardInsertStatus.Unknown;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// The tag is stored before the task starts, so a TLD event arriving right after the start
        /// can already match it.
        /// </summary>
        public void StartTLDTask(string requestedTLDTag)
        {
            SetRequestedTLDTag(requestedTLDTag);
            taskHandler.StartTLDTask(_pluginLogger);
        }

        public void HandleDisplayTextEvent(object sender, DisplayTextEventArgs args)
        {
            // Leading and trailing whitespace is trimmed before the text is passed on. Nothing is
            // raised when no listener is attached.
            ProgressUpdateEvent?.Invoke(args.DisplayText.Trim());
        }

        public void HandlePrinterTextEvent(object sender, PrintTextEventArgs args)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "HandlePrinterTextEvent fired up. PrintText:\n" + args.PrintText);
                // Printer text containing "ERROR" anywhere (case-sensitive) is only logged and
                // fills no response.
                if (!args.PrintText.Contains("ERROR"))
                {
                    // Only one response receives the text, chosen in the order transaction, gift
                    // card, report. If all three are null, the text is only logged.
                    if (taskHandler.transactionResponse != null)
                    {
                        // Passed by ref, so ResponseHandler may replace the response object stored
                        // on taskHandler.
                        ResponseHandler.ProcessReceipt(args, ref taskHandler.transactionResponse, settingsService);
                    }
                    else if (taskHandler.giftCardResponse != null)
                    {
                        ResponseHandler.ProcessReceipt(args, ref taskHandler.giftCardResponse, settingsService);
                    }
                    else if (taskHandler.reportResponse != null)
                    {
                        ResponseHandler.ProcessReport(args, ref taskHandler.reportResponse, settingsService);
                    }
                }
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "HandlePrinterTextEvent exception raised: " + ex);
                // The exception goes to the pending task rather than back into the terminal
                // library.
                taskHandler.HandleError(ex);
            }
        }

        public void HandleLocalModeEvent(object sender, LocalModeEventArgs args)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "HandleLocalModeEvent fired up. " + StringFormat(args));
                // The literal cases share their numbers with TransactionResultEnum, and every case
                // except 99 and unknown values reports the connection as Active.
                switch (args.Result)
                {
                    case 0:
                    case 2:
                    case 3:
                        SetConnectionStatus(ConnectionStatus.Active);
                        // With results 0, 2 or 3, a pending report is failed, because reports
                        // complete only on result 1. Otherwise the first pending task among
                        // transaction, gift card and TLD read is handled.
                        if (taskHandler.reportTask != null)
                        {
                            taskHandler.HandleError(new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest, "Failed to get report."));
                        }
                        else if (taskHandler.transactionTask != null)
                        {
                            ResponseHandler.ProcessTransactionResponse(args, ref taskHandler.transactionResponse, settingsService);
                            taskHandler.transactionTask?.SetResult(taskHandler.transactionResponse);
                        }
                        else if (taskHandler.giftCardTask != null)
                        {
                            ResponseHandler.ProcessTransactionResponse(args, ref taskHandler.giftCardResponse, settingsService);
                            taskHandler.giftCardTask?.SetResult(taskHandler.giftCardResponse);
                        }
                        else if (taskHandler.TLDTask != null)
                        {
                            // A waiting card read is cancelled rather than completed when the
                            // transaction finishes first.
                            taskHandler.CancelTLDTask(_pluginLogger);
                        }
                        break;
                    // Result 1 completes only a gift card or report task. A pending transaction
                    // task is left waiting.
                    case 1:
                        {
                            SetConnectionStatus(ConnectionStatus.Active);
                            if (taskHandler.giftCardTask != null)
                            {
                                ResponseHandler.ProcessTransactionResponse(args, ref taskHandler.giftCardResponse, settingsService);
                                taskHandler.giftCardTask.SetResult(taskHandler.giftCardResponse);
                            }
                            else if (taskHandler.reportTask != null)
                            {
                                // The report response is returned as already filled by earlier
                                // printer events, with no processing of these args.
                                taskHandler.reportTask.SetResult(taskHandler.reportResponse);
                            }
                            break;
                        }
                    // Result 99 reports the status as Undefined and fails the pending task with
                    // CommunicationFailure.
                    case 99:
                        _pluginLogger.Log(LoggingLevel.ERROR, "Could not establish connection with the terminal");
                        SetConnectionStatus(ConnectionStatus.Undefined);
                        taskHandler.HandleError(new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not establish connection with the terminal"));
                        break;
                    // Any other result, for example 4, also sets the status to Undefined but fails
                    // with CouldNotParseData.
                    default:
                        _pluginLogger.Log(LoggingLevel.WARNING, "Unexpected result received");
                        SetConnectionStatus(ConnectionStatus.Undefined);
                        taskHandler.HandleError(new EAException(EAException.EAErrorCode.CouldNotParseData, "Unexpected result received"));
                        break;
                }
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "HandleLocalModeEvent exception raised: " + ex);
                taskHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// Groups library error codes into EAException codes, so callers see a few categories. For
        /// example, 2102 becomes ConnectionTimeout, 7016 becomes DeviceIsBusy, and a code not
        /// listed, such as 1234, becomes Unknown. Every code ends in HandleError.
        /// </summary>
        public void HandleErrorEvent(object sender, BaxiErrorEventArgs args)
        {
            _pluginLogger.Log(LoggingLevel.ERROR, "HandleErrorEvent fired up. ErrorString: " + args.ErrorString + ". ErrorCode: " + args.ErrorCode.ToString());
            switch (args.ErrorCode)
            {
                case 2011:
                case 2012:
                case 2101:
                case 2103:
                case 2104:
                case 2105:
                case 2111:
                case 2113:
                case 2115:
                case 6006:
                case 7009:
                case 7013:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.CommunicationFailure, "Could not communicate with the terminal"));
                    break;
                case 2102:
                case 2112:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.ConnectionTimeout, "Connection to the terminal timed out"));
                    break;
                case 2106:
                case 2116:
                case 7005:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.FailedToConnect, "Could not establish connection with the terminal"));
                    break;
                case 7012:
                case 7015:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.DeviceIsBusy, "Terminal is busy"));
                    break;
                case 7016:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.DeviceIsBusy, "Terminal Reboot Detected"));
                    break;
                case 7007:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.NotSupported, "Obsolete terminal version"));
                    break;
                case 7008:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, "Could not contact host"));
                    break;
                default:
                    taskHandler.HandleError(new EAException(EAException.EAErrorCode.Unknown, "Unexpected result received"));
                    break;
            }
        }

        /// <summary>
        /// This handler and the next only log their payload at DEBUG level and complete no task.
        /// </summary>
        public void HandleJsonReceivedEvent(object sender, JsonReceivedArgs args)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"HandleJsonReceivedEvent fired up. JsonString: {args.JsonString}\n");
        }

        public void HandleStdRspEvent(object sender, StdRspReceivedArgs args)
        {
            _pluginLogger.Log(LoggingLevel.DEBUG, $"HandleStdRspEvent fired up. Response: {args.Response}");
        }

        public void HandleTerminalReadyEvent(object sender, TerminalReadyEventArgs args)
        {
            _pluginLogger.Log(LoggingLevel.TRACE, "HandleTerminalReadyEvent fired up");
            // TrySetResult lets ready events after the first one pass without throwing once the
            // task is already complete.
            taskHandler.terminalReadyEventTask?.TrySetResult(result: true);
        }

        public void HandleLastFinancialResultEvent(object sender, LastFinancialResultEventArgs args)
        {
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "HandleLastFinancialResultEvent fired up. " + StringFormat(args));
                // A raw request takes precedence and receives the unparsed ResultData string,
                // skipping ResponseHandler. Only when no raw request is pending is the parsed
                // transaction response completed.
                if (taskHandler.rawTransactionTask != null)
                {
                    taskHandler.rawTransactionTask.SetResult(args.ResultData);
                }
                else if (taskHandler.transactionTask != null)
                {
                    ResponseHandler.ProcessTransactionResponse(args, ref taskHandler.transactionResponse, settingsService);
                    taskHandler.transactionTask.SetResult(taskHandler.transactionResponse);
                }
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "HandleLastFinancialResultEvent exception raised: " + ex);
                taskHandler.HandleError(ex);
            }
        }

        public void HandleTLDReceivedEvent(object sender, TLDReceivedArgs args)
        {
            try
            {
                // The TLD bytes are decoded as ASCII so that tags can be found with plain string
                // Contains checks.
                string text = ((args != null) ? Encoding.ASCII.GetString(args.TldData) : string.Empty);
                _pluginLogger.Log(LoggingLevel.TRACE, $"TLDReceived - TLD type={args.TldType}, TLD data={text}");
                // Status and issuer id are refreshed on every event carrying tag 1013, whether or
                // not a card read is pending.
                if (text.Contains("1013"))
                {
                    cardInsertStatus = ResponseHandler.GetTLDCardInsertStatus(args.TldData);
                    // The issuer id is parsed only when the card is Inserted or Swiped and tag
                    // 3002 is present. Any other status resets it to -1, so an id from an earlier
                    // card is not reused.
                    if ((cardInsertStatus == CardInsertStatus.Inserted || cardInsertStatus == CardInsertStatus.Swiped) && text.Contains("3002"))
                    {
                        CardIssuerId = ResponseHandler.GetTLDValueInt(args.TldData, "3002");
                    }
                    else
                    {
                        CardIssuerId = -1;
                    }
                }
                // Contains("") is always true, so the emptiness check is what keeps an event from
                // completing a read when none was requested. For example, after
                // StartTLDTask("3001"), the first event containing "3001" builds CardDetails using
                // the current CardIssuerId.
                if (text.Contains(RequestedTLDTag) && !string.IsNullOrEmpty(RequestedTLDTag))
                {
                    taskHandler.transactionResponse.CardDetails = ResponseHandler.ProcessReadCardResponse(args.TldData, CardIssuerId);
                    taskHandler.TLDTask?.TrySetResult(taskHandler.transactionResponse);
                    // Clearing the tag makes the read one-shot: later events with the same tag
                    // neither overwrite CardDetails nor complete the task again.
                    RequestedTLDTag = string.Empty;
                }
            }
            catch (Exception ex)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "HandleTLDReceivedEvent exception raised: " + ex);
                taskHandler.HandleError(ex);
            }
        }

        private void SetRequestedTLDTag(string requestedTLDTag)
        {
            // A null or empty tag leaves any earlier request in place instead of clearing it.
            if (!string.IsNullOrEmpty(requestedTLDTag))
            {
                _pluginLogger.Log(LoggingLevel.TRACE, $"EventHandler.SetRequestedTLDTag({requestedTLDTag})");
                RequestedTLDTag = requestedTLDTag;
            }
        }

        private void SetConnectionStatus(ConnectionStatus status)
        {
            ConnectionStatusChanged?.Invoke(status);
            // A pending reconnect wait receives the same status as the listeners. Local-mode
            // results 0 to 3 give Active, and 99 or unknown results give Undefined.
            taskHandler.reconnectTask?.SetResult(status);
        }

        private string StringFormat(LocalModeEventArgs args)
        {
            // Concatenates every property as "Name=value; " inside "[BBS.BAXI.LocalModeEventArgs:
            // ...]", closing with "TransactionType=value]". It is used only for the INFO log line.
            return string.Format("[{0}: ", "BBS.BAXI.LocalModeEventArgs") + string.Format("{0}={1}; ", "LocalModeResultData", args.LocalModeResultData) + string.Format("{0}={1}; ", "Result", args.Result) + string.Format("{0}={1}; ", "AccumulatorUpdate", args.AccumulatorUpdate) + string.Format("{0}={1}; ", "IssuerId", args.IssuerId) + string.Format("{0}={1}; ", "TruncatedPan", args.TruncatedPan)+ string.Format("{0}={1}; ", "Timestamp", args.Timestamp) + string.Format("{0}={1}; ", "VerificationMethod", args.VerificationMethod) + string.Format("{0}={1}; ", "TotalAmount", args.TotalAmount) + string.Format("{0}={1}; ", "TipAmount", args.TipAmount) + string.Format("{0}={1}; ", "SurchargeAmount", args.SurchargeAmount) + string.Format("{0}={1}; ", "SessionNumber", args.SessionNumber) + string.Format("{0}={1}; ", "StanAuth", args.StanAuth) + string.Format("{0}={1}; ", "SequenceNumber", args.SequenceNumber) + string.Format("{0}={1}; ", "RejectionSource", args.RejectionSource) + string.Format("{0}={1}; ", "RejectionReason", args.RejectionReason) + string.Format("{0}={1}; ", "TerminalID", args.TerminalID) + string.Format("{0}={1}; ", "AcquirerMerchantID", args.AcquirerMerchantID) + string.Format("{0}={1}; ", "CardIssuerName", args.CardIssuerName) + string.Format("{0}={1}; ", "ResponseCode", args.ResponseCode) + string.Format("{0}={1}; ", "TCC", args.TCC) + string.Format("{0}={1}; ", "AID", args.AID) + string.Format("{0}={1}; ", "TVR", args.TVR) + string.Format("{0}={1}; ", "TSI", args.TSI) + string.Format("{0}={1}; ", "ATC", args.ATC) + string.Format("{0}={1}; ", "AED", args.AED) + string.Format("{0}={1}; ", "IAC", args.IAC) + string.Format("{0}={1}; ", "OrganisationNumber", args.OrganisationNumber) + string.Format("{0}={1}; ", "BankAgent", args.BankAgent) + string.Format("{0}={1}; ", "EncryptedPAN", args.EncryptedPAN) + string.Format("{0}={1}; ", "AccountType", args.AccountType) + string.Format("{0}={1}; ", "OptionalData", args.OptionalData) + string.Format("{0}={1}; ", "XZCounter", args.XZCounter) + string.Format("{0}={1}]", "TransactionType", args.TransactionType);
        }

        private string StringFormat(LastFinancialResultEventArgs args)
        {
            // Uses the same layout as the local-mode version but starts with ResultData. It is
            // used only for logging the last financial result.
            return string.Format("[{0}: ", "BBS.BAXI.LastFinancialResultEventArgs") + string.Format("{0}={1}; ", "ResultData", args.ResultData) + string.Format("{0}={1}; ", "Result", args.Result) + string.Format("{0}={1}; ", "AccumulatorUpdate", args.AccumulatorUpdate) + string.Format("{0}={1}; ", "IssuerId", args.IssuerId) + string.Format("{0}={1}; ", "TruncatedPan", args.TruncatedPan) + string.Format("{0}={1}; ", "Timestamp", args.Timestamp) + string.Format("{0}={1}; ", "VerificationMethod", args.VerificationMethod) + string.Format("{0}={1}; ", "TotalAmount", args.TotalAmount) + string.Format("{0}={1}; ", "TipAmount", args.TipAmount) + string.Format("{0}={1}; ", "SurchargeAmount", args.SurchargeAmount) + string.Format("{0}={1}; ", "SessionNumber", args.SessionNumber) + string.Format("{0}={1}; ", "StanAuth", args.StanAuth) + string.Format("{0}={1}; ", "SequenceNumber", args.SequenceNumber) + string.Format("{0}={1}; ", "RejectionSource", args.RejectionSource) + string.Format("{0}={1}; ", "RejectionReason", args.RejectionReason) + string.Format("{0}={1}; ", "TerminalID", args.TerminalID) + string.Format("{0}={1}; ", "AcquirerMerchantID", args.AcquirerMerchantID) + string.Format("{0}={1}; ", "CardIssuerName", args.CardIssuerName) + string.Format("{0}={1}; ", "ResponseCode", args.ResponseCode) + string.Format("{0}={1}; ", "TCC", args.TCC) + string.Format("{0}={1}; ", "AID", args.AID) + string.Format("{0}={1}; ", "TVR", args.TVR) + string.Format("{0}={1}; ", "TSI", args.TSI) + string.Format("{0}={1}; ", "ATC", args.ATC) + string.Format("{0}={1}; ", "AED", args.AED) + string.Format("{0}={1}; ", "IAC", args.IAC) + string.Format("{0}={1}; ", "OrganisationNumber", args.OrganisationNumber) + string.Format("{0}={1}; ", "BankAgent", args.BankAgent) + string.Format("{0}={1}; ", "EncryptedPAN", args.EncryptedPAN) + string.Format("{0}={1}; ", "AccountType", args.AccountType) + string.Format("{0}={1}; ", "OptionalData", args.OptionalData) + string.Format("{0}={1}; ", "XZCounter", args.XZCounter) + string.Format("{0}={1}]", "TransactionType", args.TransactionType);
        }
    }
}
