/*
 * Receipt fields for receipts read as JSON, each class holding key, label and value strings. The
 * eleven classes share one shape and differ only in name, giving each receipt field its own type.
 * JsonReceiptToMelveDexReceipt prints the value of most fields, and the label plus value of
 * payment and clearing details.
 */
namespace MelveDex.Plugin.PayWorks.Standard.http.JsonObjects
{
    public class AmountAndCurrency
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Shares its name with the host receipt type, which is why ReceiptConstructor writes
    /// Domain.EFT.ReceiptType in full.
    /// </summary>
    public class ReceiptType
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Distinct from the host TransactionType that MappingService returns, since this namespace is
    /// not imported there.
    /// </summary>
    public class TransactionType
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class Subject
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class Date
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class Time
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class StatusText
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class Identifier
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class ClearingDetail
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class PaymentDetail
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class MerchantDetail
    {
        public string Key { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
