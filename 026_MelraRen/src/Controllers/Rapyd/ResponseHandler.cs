/*
 * Declares the shapes of Rapyd webhook payloads that RapydController and ResponseHandler
 * deserialize with Newtonsoft.Json, mapping Rapyd's snake_case keys to properties through
 * JsonProperty. RapydBodyBase is the envelope. Its untyped data is parsed again into
 * AddPaymentData, PaymentData, RapydBodyFailed or RapydPaymentSucceeded, which nest
 * PaymentMethodData, PaymentMethods, Datum and BinDetails. The ToString overrides build the text
 * written to the webhook log. They pass most ids, names, tokens and BINs through
 * ResponseHandler.GetMaskedData, while card type, last four digits and expiry are printed as
 * received.
 */
using System;
using System.Collections.Generic;
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using static MelraRen.Controllers.Rapyd.ResponseHandler;
using Newtonsoft.Json;

namespace MelraRen.Controllers.Rapyd
{

    /// <summary>
    /// One saved payment method in a customer's payment_methods.data list. ProcessCustomerUpdated
    /// matches its Id against default_payment_method and checks NextAction for "3d_verification".
    /// </summary>
    public class Datum
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("last4")]
        public string Last4 { get; set; }
        [JsonProperty("bin_details")]
        public global::MelraRen.Controllers.Rapyd.BinDetails BinDetails { get; set; }
        [JsonProperty("expiration_year")]
        public string ExpirationYear { get; set; }
        [JsonProperty("expiration_month")]
        public string ExpirationMonth { get; set; }
        [JsonProperty("next_action")]
        public string NextAction { get; set; }

        /// <summary>
        /// Only Id is masked here. BinDetails prints its own masked BIN, and a null BinDetails
        /// leaves that label empty.
        /// </summary>
        public override string ToString()
        {
            return $"[Datum: \n" +
                $"ID: {ResponseHandler.GetMaskedData(Id)}\n" +
                $"Type: {Type}\n" +
                $"Last4: {Last4}\n" +
                $"BinDetails: {BinDetails?.ToString()}" +
                $"ExpirationYear: {ExpirationYear}\n" +
                $"ExpirationMonth: {ExpirationMonth}\n" +
                $"NextAction: {NextAction}]\n";
        }

    }

    /// <summary>
    /// Wrapper for the list under payment_methods.data. ProcessCustomerUpdated reads its count,
    /// searches it by Id, and falls back to its first entry.
    /// </summary>
    public class PaymentMethods
    {
        [JsonProperty("data")]
        public List<global::MelraRen.Controllers.Rapyd.Datum> Data { get; set; }
        public override string ToString()
        {
            string datum = String.Empty;
            // Each entry's log text is followed by a newline. An empty list gives just
            // "[PaymentMethods: " and "]" around a newline.
            foreach(Datum d in Data)
            {
                datum += d.ToString() + "\n";
            }
            return $"[PaymentMethods: \n" +
                $"{datum}]";
        }

    }

    /// <summary>
    /// Customer object read by both the CUSTOMER_UPDATED and the PAYMENT_METHOD_CANCELED branches.
    /// Id is the value copied into PSPCustomerID.
    /// </summary>
    public class AddPaymentData
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("payment_methods")]
        public global::MelraRen.Controllers.Rapyd.PaymentMethods PaymentMethods { get; set; }
        [JsonProperty("default_payment_method")]
        public string DefaultPaymentMethod { get; set; }

        /// <summary>
        /// A null PaymentMethods adds nothing, so the rest of the log text is still built.
        /// </summary>
        public override string ToString()
        {
            return $"[AddPaymentData: \n" +
                $"ID: {ResponseHandler.GetMaskedData(Id)}\n" +
                $"Name: {ResponseHandler.GetMaskedData(Name)}\n" +
                $"{PaymentMethods?.ToString()}" +
                $"DefaultPaymentMethod: {ResponseHandler.GetMaskedData(DefaultPaymentMethod)}]";
        }

    }

    /// <summary>
    /// Envelope of every webhook call. Data stays an object so each event type can be parsed again
    /// from its JSON text into its own class.
    /// </summary>
    public class RapydBodyBase
    {
        [JsonProperty("id")]
        public string ID { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("data")]
        public object Data { get; set; }
        [JsonProperty("trigger_operation_id")]
        public string OperationId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

    }

    /// <summary>
    /// The part of a failed-payment payload read by the PAYMENT_FAILED branch. Newtonsoft ignores
    /// JSON keys that have no matching property here.
    /// </summary>
    public class RapydBodyFailed
    {
        [JsonProperty("customer_token")]
        public string CustomerToken { get; set; }
        [JsonProperty("failure_message")]
        public string FailureMessage { get; set; }
        [JsonProperty("payment_method_data")]
        public global::MelraRen.Controllers.Rapyd.PaymentMethodData PaymentMethodData { get; set; }

        public override string ToString()
        {
            return $"[RapydBodyFailed: \n" +
                $"CustomerToken: {ResponseHandler.GetMaskedData(CustomerToken)}\n" +
                $"FailureMessage: {FailureMessage}\n" +
                $"PaymentMethodData: {PaymentMethodData?.ToString()}]";
        }
    }

    /// <summary>
    /// Its ToString masks the BIN, while the controller and ResponseHandler put it in front of the
    /// asterisks in MaskedCardNumber.
    /// </summary>
    public class BinDetails
    {
        [JsonProperty("bin_number")]
        public string BinNumber { get; set; }

        public override string ToString()
        {
            return $"[BinDetails: " +
                $"BinNumber: {ResponseHandler.GetMaskedData(BinNumber)}]";
        }
    }

    /// <summary>
    /// Card details attached to a payment, shared by PaymentData, RapydBodyFailed and
    /// RapydPaymentSucceeded. Expiry month and year stay strings and are joined as month/year by
    /// the handlers.
    /// </summary>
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
        public global::MelraRen.Controllers.Rapyd.BinDetails BinDetails { get; set; }
        [JsonProperty("expiration_year")]
        public string ExpirationYear { get; set; }
        [JsonProperty("expiration_month")]
        public string ExpirationMonth { get; set; }
        public override string ToString()
        {
            return $"[PaymentMethodData: \n" +
                $"Id: {ResponseHandler.GetMaskedData(Id)}\n" +
                $"Name: {ResponseHandler.GetMaskedData(Name)}\n" +
                $"Type: {Type}\n" +
                $"Last4: {Last4}\n" +
                $"BinDetails: {BinDetails?.ToString()}" +
                $"\nExpirationYear: {ExpirationYear}\n" +
                $"ExpirationMonth: {ExpirationMonth}]\n";
        }
    }

    /// <summary>
    /// Completed-payment payload. ProcessPaymentCompleted uses Id as the transaction id and
    /// OriginalAmount as the payment amount.
    /// </summary>
    public class PaymentData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("customer_token")]
        public string CustomerToken { get; set; }

        [JsonProperty("original_amount")]
        public decimal OriginalAmount { get; set; }

        [JsonProperty("payment_method_data")]
        public global::MelraRen.Controllers.Rapyd.PaymentMethodData PaymentMethodData { get; set; }

        public override string ToString()
        {
            return $"\n[PaymentMethodData: \n" +
                $"Id: {Id}\n" +
                $"CustomerToken: {ResponseHandler.GetMaskedData(CustomerToken)}\n" +
                $"OriginalAmount: {OriginalAmount.ToString()}\n" +
                $"PaymentMethodData: {PaymentMethodData?.ToString()}]\n";
        }
    }

    /// <summary>
    /// Payment object read by ProcessPaymentSucceeded, which uses only CustomerToken,
    /// PaymentMethodData.Name, PaymentMethod, NextAction and RedirectUrl. With no ToString
    /// override, its log line shows just the class's full type name.
    /// </summary>
    public class RapydPaymentSucceeded
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("mid")]
        public string Mid { get; set; }
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("invoice")]
        public string Invoice { get; set; }
        [JsonProperty("error_code")]
        public string ErrorCode { get; set; }
        [JsonProperty("expiration")]
        public int Expiration { get; set; }
        [JsonProperty("fixed_side")]
        public string FixedSide { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("next_action")]
        public string NextAction { get; set; }
        [JsonProperty("country_code")]
        public string CountryCode { get; set; }
        [JsonProperty("failure_code")]
        public string FailureCode { get; set; }
        [JsonProperty("redirect_url")]
        public string RedirectUrl { get; set; }
        [JsonProperty("currency_code")]
        public string CurrencyCode { get; set; }
        [JsonProperty("receipt_email")]
        public string ReceiptEmail { get; set; }
        [JsonProperty("customer_token")]
        public string CustomerToken { get; set; }
        [JsonProperty("payment_method")]
        public string PaymentMethod { get; set; }
        [JsonProperty("receipt_number")]
        public string ReceiptNumber { get; set; }
        [JsonProperty("transaction_id")]
        public string TransactionId { get; set; }
        [JsonProperty("failure_message")]
        public string FailureMessage { get; set; }
        [JsonProperty("error_payment_url")]
        public string ErrorPaymentUrl { get; set; }
        [JsonProperty("payment_method_data")]
        public global::MelraRen.Controllers.Rapyd.PaymentMethodData PaymentMethodData { get; set; }
        [JsonProperty("payment_method_type")]
        public string PaymentMethodType { get; set; }
        [JsonProperty("complete_payment_url")]
        public string CompletePaymentUrl { get; set; }
        [JsonProperty("merchant_reference_id")]
        public string MerchantReferenceId { get; set; }
    }
}
