/*
 * Maps the reply to an authorization into a list of results. Each result combines the amount,
 * card, clerk, merchant, receipt lines, server data and a transaction block. Card and Token are
 * declared here in the Response namespace, so they take precedence over same-named imported types
 * for the other reply classes in this namespace.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class Authorization
    {
        [JsonProperty("result")]
        public List<Result> Result { get; set; }
    }
    /// <summary>
    /// Holds the card token string the service returns; other reply card types reuse it.
    /// </summary>
    internal class Token
    {
        [JsonProperty("value")]
        public string Value { get; set; }
    }
    internal class Card
    {
        [JsonProperty("entryMode")]
        public string EntryMode { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        /// <summary>
        /// Kept as a string, so the reply's raw value is stored without being converted to a bool.
        /// </summary>
        [JsonProperty("present")]
        public string Present { get; set; }
        [JsonProperty("token")]
        public Token Token { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }
    /// <summary>
    /// The transaction type is the one declared with EFTResponse, so authorization and purchase
    /// replies read the same transaction fields.
    /// </summary>
    internal class Result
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
        /// <summary>
        /// A list because the reply can return several receipt entries; it is null if the key is
        /// absent.
        /// </summary>
        [JsonProperty("receipt")]
        public List<Receipt> Receipt { get; set; }
        [JsonProperty("server")]
        public Server Server { get; set; }
        [JsonProperty("transaction")]
        public Transaction Transaction { get; set; }
    }
}
