/*
 * Maps the reply to a transaction lookup. Each result holds the amount, a card block with balance,
 * security code check and token, customer, clerk, the shared Transaction, receipt lines and server
 * data. The lookup card differs from the capture card by replacing the deactivation reason with a
 * security code result.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelveDex.Plugin.Telsarel.Standard.JSON.CommonObjects;

namespace MelveDex.Plugin.Telsarel.Standard.JSON.Response
{
    internal class GetTransaction
    {
        [JsonProperty("result")]
        public List<GetTransactionResult> Result { get; set; }
    }

    /// <summary>
    /// Both fields stay as raw strings, so "valid" is not turned into a bool.
    /// </summary>
    internal class SecurityCode
    {
        [JsonProperty("result")]
        public string Result { get; set; }
        [JsonProperty("valid")]
        public string Valid { get; set; }
    }
    internal class GetTransactionCard
    {
        [JsonProperty("entryMode")]
        public string EntryMode { get; set; }
        /// <summary>
        /// Held as an int, as in the capture reply; a non-numeric value fails deserialization.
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
        [JsonProperty("securityCode")]
        public SecurityCode SecurityCode { get; set; }
        /// <summary>
        /// Uses the shared Token type from the authorization reply.
        /// </summary>
        [JsonProperty("token")]
        public Token Token { get; set; }
    }
    internal class GetTransactionResult
    {
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }
        [JsonProperty("amount")]
        public Amount Amount { get; set; }
        [JsonProperty("card")]
        public GetTransactionCard Card { get; set; }
        [JsonProperty("customer")]
        public Customer Customer { get; set; }
        [JsonProperty("clerk")]
        public Clerk Clerk { get; set; }
        /// <summary>
        /// Reuses the Transaction type from EFTResponse, so card-on-file and amex data are not read
        /// for lookups.
        /// </summary>
        [JsonProperty("transaction")]
        public Transaction Transaction { get; set; }
        [JsonProperty("receipt")]
        public List<Receipt> Receipt { get; set; }
        [JsonProperty("server")]
        public Server Server { get; set; }
    }
}
