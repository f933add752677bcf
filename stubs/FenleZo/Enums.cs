// Replacement for the FenleZo payment SDK: its enumerations, with the values the Ixdara Global plugin (002) uses.
// Where the plugin names one value under two spellings, both names are kept as one value.
namespace FenleZo
{
    public enum TransactionManagerState
    {
        Unitialized = 0,
        NotInitialized = Unitialized,
        Intializing = 1,
        Idle = 2,
        SessionOpen = 3,
        PaymentInProgress = 4,
        WaitingForDevice = 5,
        WaitingForReconciliation = 6,
        WaitingForTransactionStatus = 7,
        TransactionStatus = 8,
        Undefined = 9,
    }

    public enum PresentationMethod
    {
        MAGSTRIPE = 0,
        Swipe = MAGSTRIPE,
        Swiped = MAGSTRIPE,
        ICC = 1,
        Dip = ICC,
        Inserted = ICC,
        CONTACTLESS_EMV = 2,
        Tap = CONTACTLESS_EMV,
        ContactlessEmv = CONTACTLESS_EMV,
        ContactlessEmv_2 = CONTACTLESS_EMV,
        CONTACTLESS_MAGSTRIPE = 3,
        ContactlessReader = CONTACTLESS_MAGSTRIPE,
        CONTACTLESS_MAGSTRIPE_CVM = 4,
        CONTACTLESS_MAGSTRIPE_CVN18 = 5,
        KEYED = 6,
        Entered = KEYED,
        MANUAL = 7,
        Manual = MANUAL,
        RFID = 8,
        SCANNED = 9,
        FILE = 10,
        VAS = 11,
        CapturedForMSR = 12,
    }

    public enum OrderType
    {
        Sale,
        PreAuth,
        PreAuthAutoComplete,
        PreAuthComplete,
    }

    public enum TransactionType
    {
        PAYMENT,
        PAYMENT_CASH_VERIFY,
        PAYMENT_DIRECT_REFUND,
        PAYMENT_REFUND,
        RETURN,
        VOID,
        CREDIT_CARD,
        DEBIT_CARD,
        SVC_CARD,
        EBT_CARD,
        EBT_FOODSTAMP_CARD,
        EBT_CASH_BENEFIT_CARD,
        LOYALTY_CARD,
        GIFT_CARD,
        IXDARA_FIN_INQUIRY,
        ID_VERIFY,
        TOKENIZE,
        PreAuthorized,
        PreAuthorizedUpdate,
        Auth,
    }

    public enum AuthorizationResult
    {
        AUTHORIZED,
        DECLINED,
        REFUNDED,
        REFUND_DECLINED,
        VOIDED,
        VOID_DECLINED,
        USER_CANCELLED,
        DEVICE_CANCELLED,
        CASH_VERIFIED,
        AUTHORIZED_EXTERNALLY,
        CANCELED_EXTERNALLY,
    }

    public enum AuthorizationMethod
    {
        NONE,
        PIN,
        SIGNATURE,
        PIN_SIGNATURE,
        ID,
    }

    public enum AccountType
    {
        CREDIT,
        DEBIT,
        EBT_FOOD_STAMP,
        EBT_CASH,
        EBT_FOOD_STAMP_CASH,
    }

    public enum ReceiptType
    {
        CUSTOMER,
        MERCHANT,
        Copy,
        External,
    }

    public enum ContentType { PlainText, RawXml }

    public enum DisplayType { KeypadDisplay }

    public enum DeliveryMethod { LocalOnly }

    public enum InputType { Signature, Confirm, Text }

    public enum EarlyCaptureOperationType { EmvCashOut }

    public enum NotificationType { Information }
}
