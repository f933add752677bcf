/*
 * Maps the reply to a purchase and defines the Transaction type that the authorization and
 * transaction lookup replies also use. Each PurchaseResult has the same members as an
 * authorization Result, so the two replies can be read the same way.
 */
using System;
using System.Collections.Generic;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;
using Newtonsoft.Json;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class EFTResponse
    {
        [JsonProperty("result")]
        public List<PurchaseResult> Result { get; set; }
    }
    /// <summary>
    /// Shared by several replies; a response code arrives as a string and is not interpreted here.
    /// </summary>
    internal class Transaction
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
    }
    /// <summary>
    /// Uses the Card type declared with the authorization reply, so card token data is read the
    /// same way in both replies.
    /// </summary>
    internal class PurchaseResult
    {
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }
        [JsonProperty("amount")]
        public Amount Amount { get; set; }
        [JsonProperty("card")]
        public Card Card { get; set; }
        [JsonProperty("clerk")]
        public Clerk Clerk { get; set; }
        [JsonProperty("merchant")]
        public Merchant Merchant { get; set; }
        [JsonProperty("receipt")]
        public List<Receipt> Receipt { get; set; }
        [JsonProperty("server")]
        public Server Server { get; set; }
        [JsonProperty("transaction")]
        public Transaction Transaction { get; set; }
    }
}
