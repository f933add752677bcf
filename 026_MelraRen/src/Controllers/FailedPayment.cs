/*
 * Holds the classes that Newtonsoft.Json fills from payment JSON messages. RapydBodyBase carries
 * the envelope fields with an untyped Data field, while RapydBodyFailed, PaymentData,
 * PaymentMethodData and BinDetails describe payloads and nested card details. Their ToString
 * overrides build multi-line log text, send most identifiers through
 * ResponseHandler.GetMaskedData, and nest the card classes' output inside their parents.
 */
using Newtonsoft.Json;

namespace MelraRen.Controllers
{ 
    public class RapydBodyBase
    {
        [JsonProperty("id")]
        public string ID { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Declared as object, so Newtonsoft.Json keeps a nested JSON object here as a JObject,
        /// which can be converted to a concrete payload class afterwards.
        /// </summary>
        [JsonProperty("data")]
        public object Data { get; set; }

        /// <summary>
        /// The JSON key trigger_operation_id is exposed under the shorter name OperationId.
        /// </summary>
        [JsonProperty("trigger_operation_id")]
        public string OperationId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }
    }

    public class RapydBodyFailed
    {
        [JsonProperty("customer_token")]
        public string CustomerToken { get; set; }

        [JsonProperty("failure_message")]
        public string FailureMessage { get; set; }

        [JsonProperty("payment_method_data")]
        public PaymentMethodData PaymentMethodData { get; set; }

        public override string ToString()
        {
            // PaymentMethodData prints empty when null; the customer token and failure message are
            // printed unmasked here.
            return $"[RapydBodyFailed: \nCustomerToken: {CustomerToken}\nFailureMessage: {FailureMessage}\nPaymentMethodData: {PaymentMethodData?.ToString()}]";
        }
    }

    public class BinDetails
    {
        [JsonProperty("bin_number")]
        public string BinNumber { get; set; }

        public override string ToString()
        {
            // Only the masked form of the bin number reaches the text.
            return $"[BinDetails: BinNumber: {ResponseHandler.GetMaskedData(BinNumber)}]";
        }
    }

    public class PaymentMethodData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("last4")]
        public string Last4 { get; set; }

        [JsonProperty("bin_details")]
        public BinDetails BinDetails { get; set; }

        [JsonProperty("expiration_year")]
        public string ExpirationYear { get; set; }

        [JsonProperty("expiration_month")]
        public string ExpirationMonth { get; set; }

        public override string ToString()
        {
            // Id and Name are masked; Type, Last4 and the expiry fields print as received, and a
            // null BinDetails leaves its slot empty.
            return $"[PaymentMethodData: \nId: {ResponseHandler.GetMaskedData(Id)}\nName: {ResponseHandler.GetMaskedData(Name)}\nType: {Type}\nLast4: {Last4}\nBinDetails: {BinDetails?.ToString()}\nExpirationYear: {ExpirationYear}\nExpirationMonth: {ExpirationMonth}]\n";
        }
    }

    public class PaymentData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("customer_token")]
        public string CustomerToken { get; set; }

        /// <summary>
        /// Decimal keeps the amount exact; a missing key leaves it at 0.
        /// </summary>
        [JsonProperty("original_amount")]
        public decimal OriginalAmount { get; set; }

        [JsonProperty("payment_method_data")]
        public PaymentMethodData PaymentMethodData { get; set; }

        public override string ToString()
        {
            // Here the customer token is masked, Id is printed as received, and the nested card
            // details are expanded inline.
            return $"\n[PaymentMethodData: \nId: {Id}\nCustomerToken: {ResponseHandler.GetMaskedData(CustomerToken)}\nOriginalAmount: {OriginalAmount.ToString()}\nPaymentMethodData: {PaymentMethodData.ToString()}]\n";
        }
    }
}
