// Replacement for the FenleZo payment SDK: the request and result records that the Ixdara Global plugin (002)
// builds and reads (payment, amounts, card data, receipts, credentials, queries).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenleZo
{
    /// <summary>An amount as the SDK carries it: text with up to two decimals.</summary>
    public class Decimal
    {
        private readonly decimal _value;

        private Decimal(decimal value)
        {
            _value = value;
        }

        public static Decimal Parse(string text) => new Decimal(decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture));

        internal static Decimal From(decimal value) => new Decimal(value);

        public decimal ToDecimal() => _value;

        public override string ToString() => _value.ToString("0.00", CultureInfo.InvariantCulture);
    }

    public class AmountTotals
    {
        public Decimal Total { get; set; }
        public Decimal Tax { get; set; }
        public Decimal Gratuity { get; set; }
        public Decimal OriginalAmount { get; set; }
        public Decimal Cashback { get; set; }
        public Decimal CheckCashback { get; set; }
        public Decimal TransactionTotal { get; set; }

        public void SetWithAmounts(Decimal total, Decimal tax, Decimal gratuity, Decimal originalAmount, Decimal cashback, Decimal checkCashback, Decimal transactionTotal)
        {
            Total = total;
            Tax = tax;
            Gratuity = gratuity;
            OriginalAmount = originalAmount;
            Cashback = cashback;
            CheckCashback = checkCashback;
            TransactionTotal = transactionTotal;
        }
    }

    public class Receipt
    {
        public Receipt(string plainText)
        {
            AsPlainText = plainText;
        }

        public string AsPlainText { get; }
    }

    public class CardInformation
    {
        public string CardPan { get; set; }
        public string CardExpiry { get; set; }
        public string PaymentBrand { get; set; }
        public string CardIssuerName { get; set; }
        public string AccountReference { get; set; }
        public string Bin { get; set; }
        public string VasData { get; set; }
        public PresentationMethod? PresentationMethod { get; set; }
        public Dictionary<string, string> EmvTags { get; set; } = new Dictionary<string, string>();
    }

    public class Payment
    {
        // What the point of sale asks for.
        public AmountTotals RequestedAmounts { get; set; }
        public string Currency { get; set; }
        public string LocalPaymentId { get; set; }
        public bool IsForceOffline { get; set; }
        public List<PresentationMethod> RequestedCardPresentationMethods { get; set; }
        public OrderType? OrderType { get; set; }
        public TransactionType? TransactionType { get; set; }
        /// <summary>On a request: the reference of the original payment; on a result: this payment's reference.</summary>
        public string AppSpecificData { get; set; }

        // What the terminal answers.
        public string PaymentId { get; set; }
        public string Timestamp { get; set; }
        public string MerchantId { get; set; }
        public string TerminalId { get; set; }
        public string AuthCode { get; set; }
        public string RetrievalReferenceNumber { get; set; }
        public AuthorizationResult? AuthResult { get; set; }
        public AuthorizationMethod? AuthorizationMethod { get; set; }
        public AccountType? AccountType { get; set; }
        public AmountTotals Amounts { get; set; }
        public CardInformation CardInformation { get; set; }
        public Dictionary<ReceiptType, Receipt> Receipts { get; set; }
    }

    public class LoginCredentials
    {
        public string UserId { get; set; }
        public string Password { get; set; }
        public string ShiftNumber { get; set; }

        public static LoginCredentials Create() => new LoginCredentials();
    }

    public class Transaction
    {
    }

    public class TransactionQuery
    {
        public bool IsQueryingLastTransaction { get; set; }

        public static TransactionQuery Create() => new TransactionQuery();
    }

    public class CardAcquisitionRequest
    {
        public string Amount { get; private set; }
        public string Prompt { get; private set; }
        public PresentationMethod[] PresentationMethods { get; private set; }

        public static CardAcquisitionRequest Create(bool enableBinLookup, string amount, PresentationMethod[] presentationMethods, object paymentBrands, string[] currencyCodes, string[] countryCodes, object vasRequest)
            => new CardAcquisitionRequest { Amount = amount, PresentationMethods = presentationMethods };

        public static CardAcquisitionRequest CreateEarlyCardCapture(string prompt, PresentationMethod[] presentationMethods, object paymentBrands, EarlyCaptureOperationType operationType)
            => new CardAcquisitionRequest { Prompt = prompt, PresentationMethods = presentationMethods };
    }

    public class DisplayOutput
    {
        public string Text { get; private set; }
        public ContentType ContentType { get; private set; }

        public static DisplayOutput Create(string text, ContentType contentType) => new DisplayOutput { Text = text, ContentType = contentType };
    }

    public struct PsdkDeviceInformation
    {
        public string SerialNumber { get; set; }
        public string Address { get; set; }
    }

    public static class PsdkInitializationConstants
    {
        public const string NETWORK_CONFIGURATION_STATIC_VALUE = "static";
    }

    public class LoyaltyAccount
    {
        public string LoyaltyId { get; set; }
        public string LoyaltyBrand { get; set; }
        public string AdditionalLoyaltyData { get; set; }
        public string IdentificationType { get; set; }
    }

    public class StatusInformation
    {
        public int Result_code { get; set; }
    }

    public class Status
    {
        public Status(int statusCode, string message)
        {
            StatusCode = statusCode;
            Message = message;
        }

        public int StatusCode { get; }
        public string Message { get; }
    }
}
