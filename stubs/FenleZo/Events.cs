// Replacement for the FenleZo payment SDK: the listener base class whose callbacks the SDK raises, and the event
// records it hands over, with the members the Ixdara Global plugin (002) reads.
using System.Collections.Generic;

namespace FenleZo
{
    /// <summary>An event from the terminal: its type, status (0 = success, negative = failure) and text.</summary>
    public class CommerceEvent
    {
        public const string SESSION_STARTED = "SESSION_STARTED";
        public const string SESSION_ENDED = "SESSION_ENDED";
        public const string LOGIN_COMPLETED = "LOGIN_COMPLETED";
        public const string LOGOUT_COMPLETED = "LOGOUT_COMPLETED";
        public const string TRANSACTION_PAYMENT_COMPLETED = "TRANSACTION_PAYMENT_COMPLETED";
        public const string TRANSACTION_ENDED = "TRANSACTION_ENDED";
        public const string RECEIPT_REPRINTED = "RECEIPT_REPRINTED";
        public const string CUSTOMER_CONTENT_PRESENTED = "CUSTOMER_CONTENT_PRESENTED";
        public const string CUSTOMER_CONTENT_REMOVED = "CUSTOMER_CONTENT_REMOVED";
        public const string PRINT_REQUEST = "PRINT_REQUEST";
        public const string CARD_INFORMATION_RECEIVED = "CARD_INFORMATION_RECEIVED";
        public const string TRANSACTION_QUERY_COMPLETED = "TRANSACTION_QUERY_COMPLETED";
        public const string RECONCILIATION_COMPLETED = "RECONCILIATION_COMPLETED";
        public const string USER_INPUT_REQUEST = "USER_INPUT_REQUEST";

        public string Type { get; set; }
        public int Status { get; set; }
        public string Message { get; set; }
    }

    public class TransactionEvent : CommerceEvent { }

    public class PaymentCompletedEvent : CommerceEvent
    {
        public Payment Payment { get; set; }
    }

    public class TransactionQueryEvent : CommerceEvent
    {
        public List<Payment> Payments { get; set; } = new List<Payment>();
    }

    public class ReconciliationEvent : CommerceEvent
    {
        public Receipt Report { get; set; }
    }

    public class CardInformationReceivedEvent : CommerceEvent
    {
        public CardInformation CardInformation { get; set; }
        public StatusInformation StatusInformation { get; set; }
        public List<LoyaltyAccount> LoyaltyAccounts { get; set; }
    }

    /// <summary>The answer to an event, sent back through TransactionManager.SendEventResponse.</summary>
    public class CommerceResponse
    {
        internal CommerceResponse(string type)
        {
            Type = type;
        }

        public string Type { get; }
        public int Status { get; set; } = -1;
        public bool Successful { get; private set; }

        public void SetSuccessful() => Successful = true;
    }

    public class PrintEvent : CommerceEvent
    {
        public string Content { get; set; }

        public CommerceResponse GenerateEventResponse() => new CommerceResponse(Type);
    }

    public class AmountAdjustedEventResponse
    {
        internal AmountAdjustedEventResponse(AmountTotals amounts)
        {
            Amounts = amounts;
        }

        public AmountTotals Amounts { get; }

        public static CommerceResponse AsCommerceResponse(AmountAdjustedEventResponse response)
        {
            var commerceResponse = new CommerceResponse("AMOUNT_ADJUSTED");
            commerceResponse.SetSuccessful();
            commerceResponse.Status = 0;
            return commerceResponse;
        }
    }

    public class AmountAdjustedEvent : CommerceEvent
    {
        public AmountTotals Amounts { get; set; }

        public AmountAdjustedEventResponse GenerateAmountAdjustedEventResponse() => new AmountAdjustedEventResponse(Amounts);
    }

    public class UserInputRequestParameters
    {
        public InputType InputType { get; set; }
        public string Prompt { get; set; }
    }

    public class UserInputResponseValues
    {
        public bool IsConfirmed { get; set; }
        public string Value { get; set; }
    }

    public class UserInputEventResponse
    {
        internal UserInputEventResponse(UserInputEvent request)
        {
            Request = request;
        }

        internal UserInputEvent Request { get; }
        public UserInputResponseValues ResponseValues { get; } = new UserInputResponseValues();
    }

    public class UserInputEvent : CommerceEvent
    {
        public UserInputRequestParameters RequestParameters { get; set; }

        public UserInputEventResponse GenerateUserInputEventResponse() => new UserInputEventResponse(this);
    }

    public class NotificationEvent : CommerceEvent
    {
        public NotificationType NotificationType { get; set; }
    }

    public class BasketEvent : CommerceEvent { }
    public class BasketAdjustedEvent : CommerceEvent { }
    public class DeviceManagementEvent : CommerceEvent { }
    public class DeviceVitalsInformationEvent : CommerceEvent { }
    public class HostAuthorizationEvent : CommerceEvent { }
    public class HostFinalizeTransactionEvent : CommerceEvent { }
    public class LoyaltyReceivedEvent : CommerceEvent { }
    public class ReceiptDeliveryMethodEvent : CommerceEvent { }
    public class ReconciliationsListEvent : CommerceEvent { }
    public class ScannerDataEvent : CommerceEvent { }
    public class ScannerStateEvent : CommerceEvent { }
    public class StoredValueCardEvent : CommerceEvent { }
    public class PinEvent : CommerceEvent { }
    public class ConfigurationRequestEvent : CommerceEvent { }

    /// <summary>The callbacks through which the SDK reports every result; a client overrides the ones it needs.</summary>
    public abstract class CommerceListener2
    {
        public virtual void HandleAmountAdjustedEvent(AmountAdjustedEvent e) { }
        public virtual void HandleBasketAdjustedEvent(BasketAdjustedEvent e) { }
        public virtual void HandleBasketEvent(BasketEvent e) { }
        public virtual void HandleCardInformationReceivedEvent(CardInformationReceivedEvent e) { }
        public virtual void HandleCommerceEvent(CommerceEvent e) { }
        public virtual void HandleDeviceManagementEvent(DeviceManagementEvent e) { }
        public virtual void HandleDeviceVitalsInformationEvent(DeviceVitalsInformationEvent e) { }
        public virtual void HandleHostAuthorizationEvent(HostAuthorizationEvent e) { }
        public virtual void HandleHostFinalizeTransactionEvent(HostFinalizeTransactionEvent e) { }
        public virtual void HandleLoyaltyReceivedEvent(LoyaltyReceivedEvent e) { }
        public virtual void HandleNotificationEvent(NotificationEvent e) { }
        public virtual void HandlePaymentCompletedEvent(PaymentCompletedEvent e) { }
        public virtual void HandlePrintEvent(PrintEvent e) { }
        public virtual void HandleReceiptDeliveryMethodEvent(ReceiptDeliveryMethodEvent e) { }
        public virtual void HandleReconciliationEvent(ReconciliationEvent e) { }
        public virtual void HandleReconciliationsListEvent(ReconciliationsListEvent e) { }
        public virtual void HandleScannerDataEvent(ScannerDataEvent e) { }
        public virtual void HandleScannerStateEvent(ScannerStateEvent e) { }
        public virtual void HandleStatus(Status status) { }
        public virtual void HandleStoredValueCardEvent(StoredValueCardEvent e) { }
        public virtual void HandleTransactionEvent(TransactionEvent e) { }
        public virtual void HandleTransactionQueryEvent(TransactionQueryEvent e) { }
        public virtual void HandleUserInputEvent(UserInputEvent e) { }
        public virtual void HandlePinEvent(PinEvent e) { }
        public virtual void HandleTerminalConfigRequestEvent(ConfigurationRequestEvent e) { }
    }
}
