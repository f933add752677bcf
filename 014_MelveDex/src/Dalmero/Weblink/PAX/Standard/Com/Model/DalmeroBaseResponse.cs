/*
 * Describes the JSON body of a terminal transaction result, read and written with Newtonsoft.Json.
 * Each property is bound to a fixed camelCase key by its JsonProperty attribute, so renaming a C#
 * property leaves the wire format unchanged. Every property carries NullValueHandling.Ignore. When
 * reading, a JSON null is skipped and the property keeps its default. When writing, null strings
 * and lists are left out.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalmero.Weblink.PAX.Standard.Com.Model {
    /// <summary>
    /// Amounts and the receipt number are int and the flags are bool, so a field that is absent or
    /// null in the JSON reads as 0 or false. For example, a body with no transApproved key yields
    /// TransApproved == false, the same as an explicit false, and callers cannot tell the two apart
    /// from this object alone.
    /// </summary>
    internal class DalmeroBaseResponse {
        [JsonProperty("amountCashback", NullValueHandling = NullValueHandling.Ignore)]
        public int AmountCashback { get; set; }

        [JsonProperty("amountDiscount", NullValueHandling = NullValueHandling.Ignore)]
        public int AmountDiscount { get; set; }

        [JsonProperty("amountGratuity", NullValueHandling = NullValueHandling.Ignore)]
        public int AmountGratuity { get; set; }

        [JsonProperty("amountTrans", NullValueHandling = NullValueHandling.Ignore)]
        public int AmountTrans { get; set; }

        [JsonProperty("authorisationCode", NullValueHandling = NullValueHandling.Ignore)]
        public string AuthorisationCode { get; set; }

        [JsonProperty("cardExpiryDate", NullValueHandling = NullValueHandling.Ignore)]
        public string CardExpiryDate { get; set; }

        [JsonProperty("cardPan", NullValueHandling = NullValueHandling.Ignore)]
        public string CardPan { get; set; }

        [JsonProperty("cardPanSequenceNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string CardPanSequenceNumber { get; set; }

        [JsonProperty("cardScheme", NullValueHandling = NullValueHandling.Ignore)]
        public string CardScheme { get; set; }

        [JsonProperty("cardStartDate", NullValueHandling = NullValueHandling.Ignore)]
        public string CardStartDate { get; set; }

        [JsonProperty("cardType", NullValueHandling = NullValueHandling.Ignore)]
        public string CardType { get; set; }

        [JsonProperty("cardTypeExtra", NullValueHandling = NullValueHandling.Ignore)]
        public string CardTypeExtra { get; set; }

        /// <summary>
        /// Receipt text arrives as a list of strings, one per element of the JSON array. When the
        /// key is missing the list stays null rather than empty, so readers must null-check before
        /// iterating.
        /// </summary>
        [JsonProperty("cardholderReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> CardholderReceipt { get; set; }

        [JsonProperty("cvmPinVerified", NullValueHandling = NullValueHandling.Ignore)]
        public bool CvmPinVerified { get; set; }

        [JsonProperty("cvmSigRequired", NullValueHandling = NullValueHandling.Ignore)]
        public bool CvmSigRequired { get; set; }

        [JsonProperty("emvAid", NullValueHandling = NullValueHandling.Ignore)]
        public string EmvAid { get; set; }

        [JsonProperty("emvCryptogramType", NullValueHandling = NullValueHandling.Ignore)]
        public string EmvCryptogramType { get; set; }

        [JsonProperty("emvTsi", NullValueHandling = NullValueHandling.Ignore)]
        public string EmvTsi { get; set; }

        [JsonProperty("emvTvr", NullValueHandling = NullValueHandling.Ignore)]
        public string EmvTvr { get; set; }

        /// <summary>
        /// ErrorCode and ErrorText stay null when the body has no such keys, and nothing in this
        /// class checks them against ResponseCode or the approval flags.
        /// </summary>
        [JsonProperty("errorCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorCode { get; set; }

        [JsonProperty("errorText", NullValueHandling = NullValueHandling.Ignore)]
        public string ErrorText { get; set; }

        [JsonProperty("merchantId", NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantId { get; set; }

        [JsonProperty("merchantReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> MerchantReceipt { get; set; }

        [JsonProperty("merchantReference", NullValueHandling = NullValueHandling.Ignore)]
        public string MerchantReference { get; set; }

        [JsonProperty("receiptNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int ReceiptNumber { get; set; }

        [JsonProperty("responseCode", NullValueHandling = NullValueHandling.Ignore)]
        public string ResponseCode { get; set; }

        [JsonProperty("retrievalReferenceNumber", NullValueHandling = NullValueHandling.Ignore)]
        public string RetrievalReferenceNumber { get; set; }

        [JsonProperty("softwareVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string SoftwareVersion { get; set; }

        [JsonProperty("stan", NullValueHandling = NullValueHandling.Ignore)]
        public string Stan { get; set; }

        [JsonProperty("terminalId", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalId { get; set; }

        /// <summary>
        /// TransApproved and TransCancelled are independent bools, and the class does not stop both
        /// being true, or both false, in one body.
        /// </summary>
        [JsonProperty("transApproved", NullValueHandling = NullValueHandling.Ignore)]
        public bool TransApproved { get; set; }

        [JsonProperty("transCancelled", NullValueHandling = NullValueHandling.Ignore)]
        public bool TransCancelled { get; set; }

        [JsonProperty("transCurrencyCode", NullValueHandling = NullValueHandling.Ignore)]
        public string TransCurrencyCode { get; set; }

        [JsonProperty("transType", NullValueHandling = NullValueHandling.Ignore)]
        public string TransType { get; set; }

        [JsonProperty("emvCryptogram", NullValueHandling = NullValueHandling.Ignore)]
        public string EmvCryptogram { get; set; }

        [JsonProperty("uti", NullValueHandling = NullValueHandling.Ignore)]
        public string Uti { get; set; }

        /// <summary>
        /// Unlike every other key here, this one starts with a capital letter, and serializing
        /// writes it exactly as given.
        /// </summary>
        [JsonProperty("Statuses", NullValueHandling = NullValueHandling.Ignore)]
        public string Statuses { get; set; }

    }
}
