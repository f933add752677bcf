/*
 * Maps the reply to a capture. It is a richer shape than the authorization reply, adding card
 * expiry, balance and deactivation reason, customer, signature, card-on-file and universal token
 * data. The types here are declared only for this reply and nest through CaptureResult, which each
 * element of the "result" list becomes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class Capture
    {
        [JsonProperty("result")]
        public List<CaptureResult> Result { get; set; }
    }
    /// <summary>
    /// A token that also carries a serial number; CaptureCard below uses the shared Token type
    /// instead.
    /// </summary>
    internal class CaptureToken
    {
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
    }
    internal class CaptureCard
    {
        [JsonProperty("entryMode")]
        public string EntryMode { get; set; }
        /// <summary>
        /// Held as an int, so Json.NET reads a JSON number or a numeric string here, and a value
        /// with letters or separators fails deserialization.
        /// </summary>
        [JsonProperty("expirationDate")]
        public int ExpirationDate { get; set; }
        [JsonProperty("levelResult")]
        public string LevelResult { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("present")]
        public string Present { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("balance")]
        public Balance Balance { get; set; }
        [JsonProperty("token")]
        public Token Token { get; set; }
        /// <summary>
        /// Present when the card was deactivated; otherwise it stays null.
        /// </summary>
        [JsonProperty("deactivationReason")]
        public string DeactivationReason { get; set; }
    }
    /// <summary>
    /// Signature data and its format are kept as strings and not decoded here.
    /// </summary>
    internal class Signature
    {
        [JsonProperty("data")]
        public string Data { get; set; }
        [JsonProperty("format")]
        public string Format { get; set; }
    }
    /// <summary>
    /// Card-on-file markers are kept as raw strings exactly as the service sends them.
    /// </summary>
    internal class CardOnFile
    {
        [JsonProperty("indicator")]
        public string Indicator { get; set; }
        [JsonProperty("usageIndicator")]
        public string UsageIndicator { get; set; }
        [JsonProperty("scheduledIndicator")]
        public string ScheduledIndicator { get; set; }
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
    }
    /// <summary>
    /// Same leading fields as the shared Transaction type, plus amex and card-on-file blocks that
    /// only the capture reply reads.
    /// </summary>
    internal class CaptureTransaction
    {
        [JsonProperty("authorizationCode")]
        public string AuthorizationCode { get; set; }
        [JsonProperty("authSource")]
        public string AuthSource { get; set; }
        [JsonProperty("invoice")]
        public string Invoice { get; set; }
        [JsonProperty("responseCode")]
        public string ResponseCode { get; set; }
        [JsonProperty("saleFlag")]
        public string SaleFlag { get; set; }
        [JsonProperty("amex")]
        public Amex Amex { get; set; }
        [JsonProperty("cardOnFile")]
        public CardOnFile CardOnFile { get; set; }
    }
    /// <summary>
    /// One entry of the capture reply; any block the service leaves out stays null.
    /// </summary>
    internal class CaptureResult
    {
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }
        [JsonProperty("amount")]
        public Amount Amount { get; set; }
        [JsonProperty("card")]
        public CaptureCard Card { get; set; }
        [JsonProperty("customer")]
        public Customer Customer { get; set; }
        [JsonProperty("clerk")]
        public Clerk Clerk { get; set; }
        [JsonProperty("receipt")]
        public List<Receipt> Receipt { get; set; }
        [JsonProperty("server")]
        public Server Server { get; set; }
        [JsonProperty("signature")]
        public Signature Signature { get; set; }
        [JsonProperty("transaction")]
        public CaptureTransaction Transaction { get; set; }
        [JsonProperty("universalToken")]
        public UniversalToken UniversalToken { get; set; }
    }
}
