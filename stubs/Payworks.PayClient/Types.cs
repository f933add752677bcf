// Replacement for the PayClient SDK's value types: only the members the PayWorks plugin reads or sets.
using System.Collections.Generic;

namespace Payworks.PayClient
{
    public enum Environment { Unknown, Test, TestFixed, Live, LiveFixed, Jungle, Mock }

    /// <summary>ISO 4217 alphabetic codes, as the plugin maps them by name.</summary>
    public enum Currency { Unknown, EUR, USD, GBP, CHF, SEK, NOK, DKK, PLN, CZK, HUF, ISK, CAD, AUD, NZD, JPY, CNY, BRL, MXN, ZAR }

    public enum AbortStatus { Aborted, Failed, NotAbortable }
}

namespace Payworks.PayClient.Devices
{
    public class Device
    {
        public string Name { get; set; }
    }
}

namespace Payworks.PayClient.Errors
{
    public enum ErrorType { Unknown, ServerUnavailable, Authentication, Transaction, Parameter }

    public class Error
    {
        public string Message { get; set; }
        public string DeveloperMessage { get; set; }
        public ErrorType Type { get; set; }
    }
}

namespace Payworks.PayClient.Transactions
{
    public enum TransactionStatus { Unknown, Approved, Declined, Error }

    public enum TransactionMode { Unknown, Card }

    public enum PaymentDetailsScheme { Unknown, Visa, MasterCard, Maestro, AmericanExpress }

    public class PaymentDetails
    {
        public string MaskedAccountNumber { get; set; }
        public PaymentDetailsScheme Scheme { get; set; }
    }

    public class Transaction
    {
        public decimal Amount { get; set; }
        public Currency Currency { get; set; }
        public string CustomIdentifier { get; set; }
        public string Identifier { get; set; }
        public TransactionStatus Status { get; set; }
        public TransactionMode Mode { get; set; }
        public PaymentDetails PaymentDetails { get; set; } = new PaymentDetails();
        public Receipts.Receipt MerchantReceipt { get; set; }
        public Receipts.Receipt CustomerReceipt { get; set; }
    }

    public class TransactionProcessDetails
    {
        public string[] Information { get; set; } = new string[0];
    }
}

namespace Payworks.PayClient.Transactions.Actions
{
    public enum ActionType { Unknown, Signature, ApplicationSelection, CustomerVerification }
}

namespace Payworks.PayClient.Receipts
{
    public class ReceiptValue
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class ReceiptLineItem
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class Receipt
    {
        public ReceiptValue Type { get; set; }
        public ReceiptValue TransactionType { get; set; }
        public ReceiptValue AmountAndCurrency { get; set; }
        public ReceiptValue StatusText { get; set; }
        public ReceiptValue Date { get; set; }
        public ReceiptValue Time { get; set; }
        public List<ReceiptLineItem> PaymentDetails { get; set; } = new List<ReceiptLineItem>();
        public List<ReceiptLineItem> ClearingDetails { get; set; } = new List<ReceiptLineItem>();
        public bool TipLineRequired { get; set; }
        public bool SignatureLineRequired { get; set; }
    }
}
