/*
 * Maps the terminal's detailed transaction record: amounts, card and application data, acquirer
 * and issuer ids, timestamps, response code and message, and reversal flags. Json.NET fills each
 * property by its JsonProperty key, internal members included because they carry the attribute,
 * and leaves the default (null, 0 or false) wherever a key is missing. EmvResponseData gives two
 * EMV fields their own type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.SytaRen.GALVIVO.Responses
{
    internal class ResultResponse
    {
        [JsonProperty("aid")]
        internal string Aid { get; set; }

        /// <summary>
        /// Amount, AvailableBalance, Currency, PanSequenceNumber and SequenceNumber are int, so a
        /// missing key reads as 0 and cannot be told apart from a real 0.
        /// </summary>
        [JsonProperty("amount")]
        internal int Amount { get; set; }

        [JsonProperty("aosa")]
        internal string Aosa { get; set; }

        [JsonProperty("appLabel")]
        internal string AppLabel { get; set; }

        [JsonProperty("authCode")]
        internal string AuthCode { get; set; }

        [JsonProperty("availableBalance")]
        internal int AvailableBalance { get; set; }

        /// <summary>
        /// Reversal and IsReversed come from two separate keys, reversal and isReversed, and are
        /// filled independently; nothing here ties one to the other.
        /// </summary>
        [JsonProperty("reversal")]
        internal bool Reversal { get; set; }

        [JsonProperty("cardInputType")]
        internal string CardInputType { get; set; }

        [JsonProperty("conto")]
        internal string Conto { get; set; }

        [JsonProperty("currency")]
        internal int Currency { get; set; }

        /// <summary>
        /// A missing or null cvmTypeList leaves this list null rather than empty, so callers must
        /// check before iterating.
        /// </summary>
        [JsonProperty("cvmTypeList")]
        internal List<CvmTypeList> CvmTypeList { get; set; }

        [JsonProperty("dateTimeServer")]
        internal string DateTimeServer { get; set; }

        [JsonProperty("dateTimeTerminal")]
        internal string DateTimeTerminal { get; set; }

        [JsonProperty("emvResponseData")]
        internal object EmvResponseData { get; set; }

        [JsonProperty("expiration")]
        internal string Expiration { get; set; }

        [JsonProperty("invoiceNumber")]
        internal string InvoiceNumber { get; set; }

        [JsonProperty("isReversed")]
        internal bool IsReversed { get; set; }

        [JsonProperty("merchantIdAcquirer")]
        internal string MerchantIdAcquirer { get; set; }

        [JsonProperty("merchantIdIssuer")]
        internal string MerchantIdIssuer { get; set; }

        [JsonProperty("pan")]
        internal string Pan { get; set; }

        [JsonProperty("panSequenceNumber")]
        internal int PanSequenceNumber { get; set; }

        /// <summary>
        /// Kept as text, so leading zeros in the code are not lost.
        /// </summary>
        [JsonProperty("responseCode")]
        internal string ResponseCode { get; set; }

        [JsonProperty("responseMessage")]
        internal string ResponseMessage { get; set; }

        [JsonProperty("sequenceNumber")]
        internal int SequenceNumber { get; set; }

        [JsonProperty("terminalIdAcquirer")]
        internal string TerminalIdAcquirer { get; set; }

        [JsonProperty("terminalIdIssuer")]
        internal string TerminalIdIssuer { get; set; }

        [JsonProperty("transactionId")]
        internal string TransactionId { get; set; }

        [JsonProperty("transactionType")]
        internal string TransactionType { get; set; }

        [JsonProperty("tokens")]
        internal string Tokens { get; set; }
    }
    internal class EmvResponseData
    {
        [JsonProperty("smartCardScheme")]
        internal int SmartCardScheme { get; set; }

        [JsonProperty("authorisationResponseCode")]
        internal string AuthorisationResponseCode { get; set; }
    }
}
