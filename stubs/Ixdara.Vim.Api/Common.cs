// Replacement for the VIM SDK's common types (ids, enums, text holders): only what the plugin calls.
using System;

namespace Ixdara.Vim.Api.Common
{
    /// <summary>A transaction id paired with its time stamp.</summary>
    public class TransactionId
    {
        public TransactionId(string id, DateTime timestamp)
        {
            Id = id;
            Timestamp = timestamp;
        }

        public string Id { get; }
        public DateTime Timestamp { get; }
    }

    public enum CurrencyType { USD, EUR, GBP, DKK, NOK, SKR, ISK, HKD }

    public enum EcrCapabilitiesType
    {
        CARD_AUTHORIZATION, CARD_REFUND, RECONCILIATION, CASHBACK, EXTENDED_DEVICE_CONTROL,
        CANCEL_TRANSACTION, ECR_CONFIGURATION, FINISH_CONFIGURATION, AUTO_PROCESS_TRANSACTION_STATUS
    }

    public enum LanguageType { ENGLISH }

    public enum TransactionStatusType { NOT_COMPLETED }

    public enum ServiceIdentificationType { PRINT_LAST_RECEIPT, OPERATOR_SHIFT_REPORT, TERMINAL_SHIFT_REPORT }

    public enum ReconciliationType { ZALL }

    public enum ConfirmType { INPUT_CONFIRMED, INPUT_ABORTED }

    public enum TimeoutReason { NO_RESPONSE }

    public enum DocumentType { MerchantReceipt, CustomerReceipt, Report }

    public enum FailureErrorType
    {
        PurchaseRejected, PurchaseFailed, Timeout, Cancelled, TransactionInProgress, ServiceProviderTimeout,
        UnexpectedHostError, InvalidEcrRequest, EcrNotFound, TerminalIdNotSupported, InvalidStatusRequest,
        TerminalNotFound, UnexpectedError, DeviceBusy, DeviceFailure
    }

    /// <summary>The kind of a terminal transaction.</summary>
    public enum VimTransactionType { PURCHASE, REFUND, REVERSAL }

    /// <summary>How the card holder was verified.</summary>
    public enum AuthenticationMethodType
    {
        PAPERSIGNATURE, SIGNATURECAPTURE, ONLINEPIN, OFFLINEPIN, PIN_ONLINE_AND_SIGNATURE, PIN_OFFLINE_AND_SIGNATURE, NO_CVM
    }

    public enum TerminalGlobalStatus { READY, BUSY }

    /// <summary>A piece of text sent by the terminal.</summary>
    public class ContentText
    {
        public string PlainText { get; set; }
    }
}

namespace Ixdara.Vim.Api.Common.Token
{
    public enum TokenType { SIGNATURE }

    public class TokenRequest
    {
        public TokenType Type { get; private set; }

        public class Builder
        {
            private readonly TokenRequest request = new TokenRequest();
            public Builder Type(TokenType type) { request.Type = type; return this; }
            public TokenRequest Build() => request;
        }
    }
}

namespace Ixdara.Vim.Api.Common.Receipt
{
    public enum ReceiptFormatType { PlainText }
}

namespace Ixdara.Vim.Api.Common.ReceiptData
{
    using Ixdara.Vim.Api.Common.Receipt;

    /// <summary>A receipt document printed by the terminal.</summary>
    public class Receipt
    {
        public DocumentType DocumentType { get; set; }
        public bool? SignatureRequired { get; set; }
        public ReceiptContent Content { get; set; }
    }

    public class ReceiptContent
    {
        public ReceiptFormatType Format { get; set; }
        public ContentText Text { get; set; }
    }
}

namespace Ixdara.Vim.Api.Common.PaymentInstrumentData
{
    public enum EntryModeType { ICC, CONTACTLESS }

    public class PaymentInstrument
    {
        public CardData CardData { get; set; }
    }

    public class CardData
    {
        public EntryModeType EntryMode { get; set; }
        public string PaymentBrand { get; set; }
        public string MaskedPan { get; set; }
    }
}
