/*
 * Deserialisation target for a poll reply. The outer QueryResponse reports the stage the sale
 * reached through EventType and, when present, nests a TerminalResponse holding the card
 * terminal's result and receipts. Both ToString overrides build multi-line text, and the outer one
 * embeds the inner text directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveDex.Plugin.RapydCloudLink.Responses
{
    internal class QueryResponse
    {
        /// <summary>
        /// StringEnumConverter matches the JSON string against member names, so "SALE_COMPLETED"
        /// becomes EventType.SALE_COMPLETED; a name outside the six members makes deserialisation
        /// fail, while a missing eventType leaves the default SALE_RECEIVED.
        /// </summary>
        [JsonProperty("eventType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public EventType EventType { get; set; }

        [JsonProperty("callbackUrl")]
        public string CallbackUrl { get; set; }

        [JsonProperty("correlationId")]
        public string CorrelationId { get; set; }

        /// <summary>
        /// Null when the reply has no terminalResponse object; ToString then prints an empty value
        /// for it instead of throwing.
        /// </summary>
        [JsonProperty("terminalResponse")]
        public TerminalResponse TerminalResponse { get; set; }

        public override string ToString()
        {
            return "[QueryResponse: \n" + 
                    $"EventType={EventType}; \n" +
                    $"CallbackUrl={CallbackUrl}; \n" +
                    $"CorrelationId={CorrelationId}; \n" +
                    $"TerminalResponse={TerminalResponse};]";
        }
    }

    /// <summary>
    /// Member order sets the default: SALE_RECEIVED is value 0, which is what an EventType holds
    /// before anything is assigned.
    /// </summary>
    public enum EventType
    {
        SALE_RECEIVED,
        SALE_COMPLETED,
        SALE_CANCELLED,
        TERMINAL_BUSY,
        TERMINAL_ERROR,
        SALE_VOIDED
    }

    /// <summary>
    /// Every field stays a string, including amounts, dates, coordinates and flag-like values such
    /// as transCancelled and isSignature, so callers convert them themselves.
    /// </summary>
    public class TerminalResponse
    {
        [JsonProperty("cardholderReceipt")]
        public string CardholderReceipt { get; set; }

        [JsonProperty("merchantReceipt")]
        public string MerchantReceipt { get; set; }

        [JsonProperty("responseCode")]
        public string ResponseCode { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        [JsonProperty("transCancelled")]
        public string TransCancelled { get; set; }

        [JsonProperty("cardType")]
        public string CardType { get; set; }

        [JsonProperty("cardTypeExtra")]
        public string CardTypeExtra { get; set; }

        [JsonProperty("authorizationCode")]
        public string AuthorizationCode { get; set; }

        /// <summary>
        /// Amount and TipAmount arrive as text, and nothing here checks or converts their format.
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("cardPan")]
        public string CardPan { get; set; }

        [JsonProperty("stan")]
        public string Stan { get; set; }

        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        [JsonProperty("softwareVersion")]
        public string SoftwareVersion { get; set; }

        [JsonProperty("retrievalReferenceNumber")]
        public string RetrievalReferenceNumber { get; set; }

        [JsonProperty("longitude")]
        public string Longitude { get; set; }

        [JsonProperty("latitude")]
        public string Latitude { get; set; }

        [JsonProperty("radius")]
        public string Radius { get; set; }

        [JsonProperty("lastSync")]
        public string LastSync { get; set; }

        [JsonProperty("uti")]
        public string Uti { get; set; }

        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }

        [JsonProperty("tipAmount")]
        public string TipAmount { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        [JsonProperty("dateTime")]
        public string DateTime { get; set; }

        [JsonProperty("dccOriginalAmount")]
        public string DccOriginalAmount { get; set; }

        [JsonProperty("dccTransaction")]
        public string DccTransaction { get; set; }

        [JsonProperty("isSignature")]
        public string IsSignature { get; set; }

        [JsonProperty("errorMessage")] 
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Prints most fields one per line: Result appears twice, TipAmount follows Amount out of
        /// declaration order, and DateTime, DccOriginalAmount, DccTransaction and IsSignature are
        /// not printed.
        /// </summary>
        public override string ToString()
        {
            return "[TerminalResponse: \n" +
                    $"CardholderReceipt={CardholderReceipt}; \n" +
                    $"MerchantReceipt={MerchantReceipt}; \n" +
                    $"ResponseCode={ResponseCode}; \n" +
                    $"Result={Result}; \n" +
                    $"TransCancelled={TransCancelled}; \n" +
                    $"CardType={CardType}; \n" +
                    $"CardTypeExtra={CardTypeExtra}; \n" +
                    $"AuthorizationCode={AuthorizationCode}; \n" +
                    $"Amount={Amount}; \n" +
                    $"TipAmount={TipAmount}; \n" +
                    $"CardPan={CardPan}; \n" +
                    $"Stan={Stan}; \n" +
                    $"TerminalId={TerminalId}; \n" +
                    $"MerchantId={MerchantId}; \n" +
                    $"SoftwareVersion={SoftwareVersion}; \n" +
                    $"RetrievalReferenceNumber={RetrievalReferenceNumber}; \n" +
                    $"Longitude={Longitude}; \n" +
                    $"Latitude={Latitude}; \n" +
                    $"Radius={Radius}; \n" +
                    $"LastSync={LastSync}; \n" +
                    $"Uti={Uti}; \n" +
                    $"CurrencyCode={CurrencyCode}; \n" +
                    $"ErrorMessage={ErrorMessage}; \n" +
                    $"Signature={Signature}; \n" +
                    $"Result={Result};]";
        }
    }
}
