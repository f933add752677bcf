/*
 * Receives callbacks from the payment SDK as a CommerceListener2 and turns them into results that
 * waiting plugin code can pick up. Most handlers only log. The ones that matter pass the event's
 * message to ProgressUpdateEvent subscribers and complete one of the public TaskCompletionSource
 * fields, so a caller starts an SDK operation and then awaits the matching source. Each source is
 * created once with the listener and is normally completed with TrySetResult, so only the first
 * event that reaches it counts unless a caller assigns a new source. Some handlers also answer the
 * SDK directly through the TransactionManager of the PaymentSdk given to the constructor.
 * HandleUserInputEvent stores the request that Handlesignature later answers.
 */
using System.Threading.Tasks;
using FenleZo;

namespace MelveDex.Plugin.Ixdara.Global.Standard.COM
{
    using System;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using FenleZo;

    /// <summary>
    /// Listener handler class.
    /// </summary>
    public class Listener : CommerceListener2
    {
        #region private fields
        /// <summary>
        /// SDK instance whose TransactionManager receives the event and input responses sent by the
        /// handlers.
        /// </summary>
        private PaymentSdk _paymentSdk;
        private readonly PluginLogger _pluginLogger;
        /// <summary>
        /// Last response sent back for a print event; it is public and each HandlePrintEvent call
        /// overwrites it.
        /// </summary>
        public CommerceResponse _commerceResponse;
        /// <summary>
        /// Latest user input request, saved by HandleUserInputEvent so Handlesignature can build
        /// its reply; it is null until the first such event arrives.
        /// </summary>
        private UserInputEvent _userInputEvent;
        #endregion

        /// <summary>
        /// Raised with the SDK's message text so the host can show progress; every raise uses
        /// ?.Invoke, so having no subscribers is allowed.
        /// </summary>
        public event EFTProgressUpdate ProgressUpdateEvent;

        /// <summary>
        /// Shared by HandleStatus and by the login, logout and session branches of
        /// HandleTransactionEvent; it carries the raw status code, zero or not, and leaves the
        /// success decision to the waiting caller.
        /// </summary>
        public TaskCompletionSource<int> TCS = new TaskCompletionSource<int>();

        /// <summary>
        /// Completed by whichever comes first, a payment completed event or a user input event; the
        /// VGEvents result has only the matching property set.
        /// </summary>
        public TaskCompletionSource<VGEvents> TransactionResultTCS = new TaskCompletionSource<VGEvents>();
        /// <summary>
        /// Each of these sources is completed by one handler in this class: transaction query,
        /// print, reconciliation, card information received and commerce event, in that order.
        /// </summary>
        public TaskCompletionSource<TransactionQueryEvent> QueryResultTCS = new TaskCompletionSource<TransactionQueryEvent>();
        public TaskCompletionSource<PrintEvent> PrintResultTCS = new TaskCompletionSource<PrintEvent>();
        public TaskCompletionSource<ReconciliationEvent> ReportResultTCS = new TaskCompletionSource<ReconciliationEvent>();
        public TaskCompletionSource<CardInformationReceivedEvent> CardInformationTCS = new TaskCompletionSource<CardInformationReceivedEvent>();
        public TaskCompletionSource<CommerceEvent> CommerceEventTCS = new TaskCompletionSource<CommerceEvent>();

        public Listener(PaymentSdk paymentSdk, PluginLogger pluginLogger)
        {
            _paymentSdk = paymentSdk;
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// The response from sdk.
        /// </summary>
        public TransactionResponse CurrencyCodeMismatch { get; private set; }

        public override void HandleAmountAdjustedEvent(AmountAdjustedEvent e)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleAmountAdjustedEvent");
            // The adjusted amount is acknowledged at once: the event builds its own response,
            // which is wrapped as a CommerceResponse and sent back unchanged.
            var response = AmountAdjustedEventResponse.AsCommerceResponse(e.GenerateAmountAdjustedEventResponse());
            _paymentSdk.TransactionManager.SendEventResponse(response);
        }

        public override void HandleBasketAdjustedEvent(BasketAdjustedEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleBasketAdjustedEvent");
        }

        public override void HandleBasketEvent(BasketEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleBasketEvent");
            _pluginLogger.Log(LoggingLevel.DEBUG, @event.Message);
        }

        public override void HandleCardInformationReceivedEvent(CardInformationReceivedEvent sdkEvent)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleCardInformationReceivedEvent");
            ProgressUpdateEvent?.Invoke(sdkEvent.Message);
            // Completes with the whole event, so the waiting caller reads the card details from
            // it; TrySetResult drops any later card events.
            CardInformationTCS.TrySetResult(sdkEvent);
        }

        /// <summary>
        /// When any kind of event is sent from Sdk
        /// </summary>
        /// <param name="sdkEvent"></param>
        public override void HandleCommerceEvent(CommerceEvent sdkEvent)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleCommerceEvent");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Action: {sdkEvent.Type} Message: {sdkEvent.Message}");
            ProgressUpdateEvent?.Invoke(sdkEvent.Message);

            // The source is completed before the reprint check below, so a waiting caller already
            // has the event when the exception is thrown.
            CommerceEventTCS.TrySetResult(sdkEvent);

            // A receipt reprint event with status -22 is turned into an EFTException carrying the
            // message below, thrown out of this callback.
            if (sdkEvent.Type == TransactionEvent.RECEIPT_REPRINTED && sdkEvent.Status == -22)
            {
                throw new EFTException(EFTException.EFTErrorCode.UnableToProcessRequest,
                    "Unable to reprint, gateway did not find the transaction");
            }
        }

        public override void HandleDeviceManagementEvent(DeviceManagementEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleDeviceManagementEvent");
        }

        public override void HandleDeviceVitalsInformationEvent(DeviceVitalsInformationEvent sdkEvent)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleDeviceVitalsInformationEvent");
            _pluginLogger.Log(LoggingLevel.DEBUG, $"Vitals: {sdkEvent.Message}");
        }

        public override void HandleHostAuthorizationEvent(HostAuthorizationEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleHostAuthorizationEvent");
        }

        public override void HandleHostFinalizeTransactionEvent(HostFinalizeTransactionEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleHostFinalizeTransactionEvent");
        }

        public override void HandleLoyaltyReceivedEvent(LoyaltyReceivedEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleLoyaltyReceivedEvent");
        }

        public override void HandleNotificationEvent(NotificationEvent e)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleNotificationEvent");
            _pluginLogger.Log(LoggingLevel.INFO, e.NotificationType.ToString());

            // Notifications without a message are only logged, so subscribers never receive null
            // from this handler.
            if (e.Message != null)
            {
                ProgressUpdateEvent?.Invoke(e.Message);
            }

        }

        /// <summary>
        /// When a transaction has been completed.
        /// </summary>
        /// <param name="sdkEvent"></param>
        public override void HandlePaymentCompletedEvent(PaymentCompletedEvent sdkEvent)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandlePaymentCompletedEvent");
            // Other payment completed event types are logged and otherwise ignored; only these two
            // complete the transaction result.
            if (sdkEvent.Type == TransactionEvent.TRANSACTION_PAYMENT_COMPLETED || sdkEvent.Type == TransactionEvent.TRANSACTION_ENDED)
            {
                VGEvents vGevent = new VGEvents();
                vGevent.PaymentCompletedEvent = sdkEvent;

                ProgressUpdateEvent?.Invoke(sdkEvent.Message);
                // If a user input event has already completed this source, TrySetResult discards
                // this result.
                TransactionResultTCS.TrySetResult(vGevent);
            }
        }

        public override void HandlePrintEvent(PrintEvent e)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandlePrintEvent");
            // When a source is present, the print is acknowledged as successful with status 0
            // before the source is completed, so the SDK gets its answer whether or not anything
            // awaits the print result.
            if (PrintResultTCS != null)
            {
                _commerceResponse = e.GenerateEventResponse();
                _commerceResponse.SetSuccessful();
                _commerceResponse.Status = 0;
                _paymentSdk.TransactionManager.SendEventResponse(_commerceResponse);

                PrintResultTCS.TrySetResult(e);
            }
        }

        public override void HandleReceiptDeliveryMethodEvent(ReceiptDeliveryMethodEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleReceiptDeliveryMethodEvent");
        }

        public override void HandleReconciliationEvent(ReconciliationEvent e)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleReconciliationEvent");

            ReportResultTCS.TrySetResult(e);
        }

        public override void HandleReconciliationsListEvent(ReconciliationsListEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleReconciliationsListEvent");
        }

        public override void HandleScannerDataEvent(ScannerDataEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleScannerDataEvent");
        }

        public override void HandleScannerStateEvent(ScannerStateEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleScannerStateEvent");
        }

        public override void HandleStatus(Status status)
        {
            // SetResult throws InvalidOperationException when TCS is already completed, for
            // example after a login event has completed it; the catch logs that at FATAL so it
            // does not reach the SDK.
            try
            {
                _pluginLogger.Log(LoggingLevel.INFO, "HandleStatus");
                _pluginLogger.Log(LoggingLevel.DEBUG, $"{status.StatusCode}: {status.Message}");
                // Both branches store the status code, so a nonzero code also completes TCS
                // normally rather than faulting it.
                if (status.StatusCode == 0)
                {
                    TCS.SetResult(status.StatusCode);
                }
                else
                {
                    TCS.SetResult(status.StatusCode);
                }
            }
            catch (Exception exc)
            {
                _pluginLogger.Log(LoggingLevel.FATAL, $"Error in HandleStatus:{exc.ToString()}");
            }

        }

        public override void HandleStoredValueCardEvent(StoredValueCardEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleStoredValueCardEvent");
        }

        public override void HandleTransactionEvent(TransactionEvent sdkEvent)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleTransactionEvent");
            _pluginLogger.Log(LoggingLevel.DEBUG, sdkEvent.Message);
            _pluginLogger.Log(LoggingLevel.DEBUG, $"{sdkEvent.Type} Status={sdkEvent.Status}");
            // Login, logout and session events use TrySetResult, so a repeat after the source
            // already completed is tolerated.
            if (sdkEvent.Type == TransactionEvent.LOGIN_COMPLETED)
            {
                // The status passes through unchanged for each of these event types, so a failed
                // login reaches the caller as a completed task with a nonzero result.
                if (sdkEvent.Status == 0)
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }
                else
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }
            }
            if (sdkEvent.Type == TransactionEvent.LOGOUT_COMPLETED)
            {
                if (sdkEvent.Status == 0)
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }
                else
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }
            }

            // Session events are compared with CommerceEvent constants, unlike the login and
            // logout checks above, but they complete the same TCS.
            if (sdkEvent.Type == CommerceEvent.SESSION_STARTED)
            {

                if (sdkEvent.Status == 0)
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }
                else
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }


            }

            if (sdkEvent.Type == CommerceEvent.SESSION_ENDED)
            {

                if (sdkEvent.Status == 0)
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }
                else
                {
                    TCS.TrySetResult(sdkEvent.Status);
                }


            }

        }

        public override void HandleTransactionQueryEvent(TransactionQueryEvent sdkEvent)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleTransactionQueryEvent");
            QueryResultTCS.TrySetResult(sdkEvent);
        }

        public override void HandleUserInputEvent(UserInputEvent sdkEvent)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleUserInputEvent");
            // Wraps the input request so the transaction waiter can tell it apart from a completed
            // payment, and keeps it for Handlesignature.
            VGEvents vGevent = new VGEvents();
            vGevent.UserInputEvent = sdkEvent;
            _userInputEvent = sdkEvent;

            TransactionResultTCS.TrySetResult(vGevent);
        }

        public override void HandlePinEvent(PinEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandlePinEvent");
        }

        /// <summary>
        /// Answers the stored user input request; HandleUserInputEvent must have stored one first,
        /// otherwise _userInputEvent is null when it is read.
        /// </summary>
        public void Handlesignature(bool confirmation)
        {
            var request = _userInputEvent.RequestParameters;
            var response = _userInputEvent.GenerateUserInputEventResponse();
            switch (request.InputType)
            {
                case InputType.Signature:
                    response.ResponseValues.IsConfirmed = confirmation;
                    // The value is the bool's text, "True" or "False".
                    response.ResponseValues.Value = confirmation.ToString();
                    _paymentSdk.TransactionManager.SendInputResponse(response);
                    break;

                case InputType.Confirm:
                    response.ResponseValues.IsConfirmed = confirmation;
                    _paymentSdk.TransactionManager.SendInputResponse(response);
                    break;

                // Any other input type is declined with IsConfirmed false, whatever the
                // confirmation argument is.
                default:
                    response.ResponseValues.IsConfirmed = false;
                    _paymentSdk.TransactionManager.SendInputResponse(response);
                    break;
            }
        }

        public override void HandleTerminalConfigRequestEvent(ConfigurationRequestEvent @event)
        {
            _pluginLogger.Log(LoggingLevel.INFO, "HandleTerminalConfigRequestEvent");
        }

    }
}
