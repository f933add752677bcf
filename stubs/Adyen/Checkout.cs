// Replacement for the Adyen library's Checkout, classic Payment and Notification models: the classes, members and
// enum values that the Adyen plugins call. Property names follow the JSON wire names (camelCase on the wire).
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Adyen.Model.Checkout
{
    public class Amount
    {
        public Amount() { }
        public Amount(string currency = default, long? value = default)
        {
            Currency = currency;
            Value = value;
        }

        [JsonProperty("currency")] public string Currency { get; set; }
        [JsonProperty("value")] public long? Value { get; set; }
    }

    public class CardDetails
    {
        /// <summary>
        /// Serialized as the member names, such as "Scheme", because no EnumMember values are set.
        /// The Adyen library writes its wire values instead, such as "scheme", and defines more
        /// members than these three.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum TypeEnum { Scheme, NetworkToken, Card }

        [JsonProperty("storedPaymentMethodId")] public string StoredPaymentMethodId { get; set; }
        [JsonProperty("type")] public TypeEnum? Type { get; set; }
    }

    /// <summary>Holds one concrete payment method; on the wire it is that method's own object.</summary>
    [JsonConverter(typeof(CheckoutPaymentMethodConverter))]
    public class CheckoutPaymentMethod
    {
        public CheckoutPaymentMethod(CardDetails actualInstance)
        {
            ActualInstance = actualInstance;
        }

        public object ActualInstance { get; set; }
    }

    internal class CheckoutPaymentMethodConverter : JsonConverter<CheckoutPaymentMethod>
    {
        public override void WriteJson(JsonWriter writer, CheckoutPaymentMethod value, JsonSerializer serializer)
            => serializer.Serialize(writer, value.ActualInstance);

        /// <summary>
        /// Every payment method is read back as CardDetails. The Adyen library's oneOf wrapper
        /// instead tries each payment method type it knows.
        /// </summary>
        public override CheckoutPaymentMethod ReadJson(JsonReader reader, System.Type objectType, CheckoutPaymentMethod existingValue, bool hasExistingValue, JsonSerializer serializer)
            => new CheckoutPaymentMethod(serializer.Deserialize<CardDetails>(reader));
    }

    public class LineItem
    {
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("quantity")] public long? Quantity { get; set; }
        [JsonProperty("amountIncludingTax")] public long? AmountIncludingTax { get; set; }
    }

    public class PaymentRequest
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum RecurringProcessingModelEnum { CardOnFile, Subscription, UnscheduledCardOnFile }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum ShopperInteractionEnum { Ecommerce, ContAuth, Moto, POS }

        [JsonProperty("amount")] public Amount Amount { get; set; }
        [JsonProperty("merchantAccount")] public string MerchantAccount { get; set; }
        [JsonProperty("paymentMethod")] public CheckoutPaymentMethod PaymentMethod { get; set; }
        [JsonProperty("recurringProcessingModel")] public RecurringProcessingModelEnum? RecurringProcessingModel { get; set; }
        [JsonProperty("reference")] public string Reference { get; set; }
        [JsonProperty("shopperInteraction")] public ShopperInteractionEnum? ShopperInteraction { get; set; }
        [JsonProperty("shopperReference")] public string ShopperReference { get; set; }

        public string ToJson() => Json.Write(this);
        public override string ToString() => ToJson();
    }

    public class ResponsePaymentMethod
    {
        [JsonProperty("brand")] public string Brand { get; set; }
        [JsonProperty("type")] public string Type { get; set; }
    }

    public class PaymentResponse
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum ResultCodeEnum { AuthenticationFinished, AuthenticationNotRequired, Authorised, Cancelled, ChallengeShopper, Error, IdentifyShopper, PartiallyAuthorised, Pending, PresentToShopper, Received, RedirectShopper, Refused, Success }

        [JsonProperty("additionalData")] public Dictionary<string, string> AdditionalData { get; set; }
        [JsonProperty("amount")] public Amount Amount { get; set; }
        [JsonProperty("merchantReference")] public string MerchantReference { get; set; }
        [JsonProperty("paymentMethod")] public ResponsePaymentMethod PaymentMethod { get; set; }
        [JsonProperty("pspReference")] public string PspReference { get; set; }
        [JsonProperty("refusalReason")] public string RefusalReason { get; set; }
        [JsonProperty("resultCode")] public ResultCodeEnum? ResultCode { get; set; }

        public string ToJson() => Json.Write(this);
        public override string ToString() => ToJson();
    }

    public class PaymentCaptureRequest
    {
        [JsonProperty("amount")] public Amount Amount { get; set; }
        [JsonProperty("merchantAccount")] public string MerchantAccount { get; set; }
        [JsonProperty("reference")] public string Reference { get; set; }

        public override string ToString() => Json.Write(this);
    }

    public class PaymentCaptureResponse
    {
        [JsonProperty("amount")] public Amount Amount { get; set; }
        [JsonProperty("merchantAccount")] public string MerchantAccount { get; set; }
        [JsonProperty("paymentPspReference")] public string PaymentPspReference { get; set; }
        [JsonProperty("pspReference")] public string PspReference { get; set; }
        [JsonProperty("reference")] public string Reference { get; set; }
        [JsonProperty("status")] public string Status { get; set; }

        public override string ToString() => Json.Write(this);
    }

    public class PaymentAmountUpdateRequest
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public enum IndustryUsageEnum { DelayedCharge, InstallmentPayment, NoShow }

        [JsonProperty("amount")] public Amount Amount { get; set; }
        [JsonProperty("industryUsage")] public IndustryUsageEnum? IndustryUsage { get; set; }
        [JsonProperty("merchantAccount")] public string MerchantAccount { get; set; }
        [JsonProperty("reference")] public string Reference { get; set; }

        public override string ToString() => Json.Write(this);
    }

    public class PaymentAmountUpdateResponse
    {
        [JsonProperty("amount")] public Amount Amount { get; set; }
        [JsonProperty("merchantAccount")] public string MerchantAccount { get; set; }
        [JsonProperty("paymentPspReference")] public string PaymentPspReference { get; set; }
        [JsonProperty("pspReference")] public string PspReference { get; set; }
        [JsonProperty("reference")] public string Reference { get; set; }
        [JsonProperty("status")] public string Status { get; set; }

        public override string ToString() => Json.Write(this);
    }
}

namespace Adyen.Model.Payment
{
    public class CancelOrRefundRequest
    {
        [JsonProperty("merchantAccount")] public string MerchantAccount { get; set; }
        [JsonProperty("originalMerchantReference")] public string OriginalMerchantReference { get; set; }
        [JsonProperty("originalReference")] public string OriginalReference { get; set; }
        [JsonProperty("reference")] public string Reference { get; set; }

        public override string ToString() => Json.Write(this);
    }

    public class ModificationResult
    {
        [JsonProperty("pspReference")] public string PspReference { get; set; }
        [JsonProperty("response")] public string Response { get; set; }

        public override string ToString() => Json.Write(this);
    }
}

namespace Adyen.Model.Notification
{
    /// <summary>A webhook body: {"live": "...", "notificationItems": [{"NotificationRequestItem": {...}}]}.</summary>
    public class NotificationRequest
    {
        [JsonProperty("live")] public string Live { get; set; }
        [JsonProperty("notificationItems")] public List<NotificationRequestItemContainer> NotificationItemContainers { get; set; }
    }

    public class NotificationRequestItemContainer
    {
        [JsonProperty("NotificationRequestItem")] public NotificationRequestItem NotificationItem { get; set; }
    }

    public class NotificationRequestItem
    {
        [JsonProperty("amount")] public Adyen.Model.Checkout.Amount Amount { get; set; }
        [JsonProperty("eventCode")] public string EventCode { get; set; }
        [JsonProperty("merchantAccountCode")] public string MerchantAccountCode { get; set; }
        [JsonProperty("merchantReference")] public string MerchantReference { get; set; }
        [JsonProperty("originalReference")] public string OriginalReference { get; set; }
        [JsonProperty("pspReference")] public string PspReference { get; set; }
        [JsonProperty("reason")] public string Reason { get; set; }
        [JsonProperty("success")] public bool Success { get; set; }
        [JsonProperty("additionalData")] public Dictionary<string, string> AdditionalData { get; set; }
    }
}
