/*
 * Data classes that Newtonsoft.Json fills from payment-service replies: purchase requests, refunds
 * and paged lists of purchase requests, with nested amount, metadata, payment method and card
 * objects. ResponseHandler reads these to build host TransactionResponse values and relies on
 * nested objects being null when their key is absent. Each JsonProperty fixes the wire key, so a
 * C# name can differ in case or spelling without affecting parsing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Rennerix
{
#region Objects

    /// <summary>
    /// One purchase request as returned by the service. Besides the payment fields it carries code
    /// and description, and description is what ResponseHandler copies into EftMessage.
    /// </summary>
    internal class PurchaseDetails
    {
        [JsonProperty(PropertyName = "payment_request_id")]
        public string paymentRequestId { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public string createdAt { get; set; }

        [JsonProperty(PropertyName = "epos_instance_id")]
        public string EposInstanceId { get; set; }

        [JsonProperty(PropertyName = "requested_amount")]
        public RequestedAmountResponse RequestedAmount { get; set; }

        [JsonProperty(PropertyName = "merchant_reference")]
        public string MerchantReference { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "store_id")]
        public string StoreId { get; set; }

        [JsonProperty(PropertyName = "terminal_id")]
        public string TerminalId { get; set; }

        [JsonProperty(PropertyName = "transaction_type")]
        public string TransactionType { get; set; }

        /// <summary>
        /// Both update_at and updated_at are declared, each bound to its own key, so whichever key
        /// a body uses lands in its own property.
        /// </summary>
        [JsonProperty(PropertyName = "update_at")]
        public string UpdateAt { get; set; }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "gateway_payment_id")]
        public string GatewayPaymentID { get; set; }

        [JsonProperty(PropertyName = "metadata")]
        public Metadata Metadata { get; set; }

        [JsonProperty(PropertyName = "status_reason")]
        public string StatusReason { get; set; }

        [JsonProperty(PropertyName = "transaction_id")]
        public string TransactionId { get; set; }

        [JsonProperty(PropertyName = "updated_at")]
        public string UpdatedAt { get; set; }
    }

    /// <summary>
    /// Amounts are whole numbers in whatever unit the service sends, and ResponseHandler copies
    /// them without scaling; a missing amount or tip key leaves 0.
    /// </summary>
    internal class RequestedAmountResponse
    {
        [JsonProperty(PropertyName = "amount")]
        public int Amount { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        [JsonProperty(PropertyName = "tip")]
        public int Tip { get; set; }
    }

    /// <summary>
    /// Here the key amount maps to a nested Amounts object, not to a number as in
    /// RequestedAmountResponse.
    /// </summary>
    internal class RefundDetails
    {
        [JsonProperty(PropertyName = "amount")]
        public Amounts Amounts { get; set; }

        [JsonProperty(PropertyName = "created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty(PropertyName = "gateway_payment_id")]
        public string GatewayPaymentId { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        [JsonProperty(PropertyName = "status_reason")]
        public string StatusReason { get; set; }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
    }

    internal class Amounts
    {
        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        [JsonProperty(PropertyName = "total_amount")]
        public int TotalAmount { get; set; }
    }

    /// <summary>
    /// Nested wrapper; ResponseHandler checks both this and PaymentMethodDetails for null before
    /// reading verification and card data.
    /// </summary>
    internal class Metadata
    {
        [JsonProperty(PropertyName = "payment_method_details")]
        public PaymentMethodDetails PaymentMethodDetails { get; set; }
    }

    internal class PaymentMethodDetails
    {
        [JsonProperty(PropertyName = "application_id")]
        public string ApplicationId { get; set; }

        [JsonProperty(PropertyName = "authorisation_code")]
        public string AuthorisationCode { get; set; }

        [JsonProperty(PropertyName = "card")]
        public Card Card { get; set; }

        [JsonProperty(PropertyName = "entry_mode")]
        public string EntryMode { get; set; }

        [JsonProperty(PropertyName = "response_code")]
        public string ResponseCode { get; set; }

        [JsonProperty(PropertyName = "verification_method")]
        public string VerificationMethod { get; set; }

        [JsonProperty(PropertyName = "apn")]
        public string APN { get; set; }
    }

    /// <summary>
    /// Only Bin and Last4 are kept. ProcessResponse joins them into a masked number, while the list
    /// mapping uses Last4 alone.
    /// </summary>
    internal class Card
    {
        [JsonProperty(PropertyName = "brand")]
        public string Brand { get; set; }

        [JsonProperty(PropertyName = "last4")]
        public string Last4 { get; set; }

        [JsonProperty(PropertyName = "bin")]
        public string Bin { get; set; }
    }

    /// <summary>
    /// Paged list reply; ResponseHandler.ProcessResponsesList reads PaymentRequests and does not
    /// use Pagination.
    /// </summary>
    internal class RetrieveListResponse
    {
        [JsonProperty(PropertyName = "pagination")]
        public Pagination Pagination { get; set; }

        [JsonProperty(PropertyName = "payment_requests")]
        public List<PurchaseDetails> PaymentRequests { get; set; }

        [JsonProperty(PropertyName = "code")]
        public string Code { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }
    }

    internal class Pagination
    {
        [JsonProperty(PropertyName = "limit")]
        public int Limit { get; set; }

        /// <summary>
        /// Offsett binds to the offset key; the attribute, not the property name, controls
        /// matching.
        /// </summary>
        [JsonProperty(PropertyName = "offset")]
        public int Offsett { get; set; }

        [JsonProperty(PropertyName = "total_count")]
        public int TotalCount { get; set; }
    }

#endregion
}
