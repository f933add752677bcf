/*
 * Extends the base reply with card, terminal, currency-conversion and receipt details for one
 * transaction, read by Newtonsoft.Json through the exact keys in each attribute. The keys mix
 * casing styles, such as AC, ExpiryDate, cardReadMode and DCCMargin, and serializing writes each
 * exactly as spelled, so renaming a key here changes the JSON produced. Nearly every value is kept
 * as text, leaving any parsing of dates, amounts or rates to the code that reads the reply.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveDex.Plugin.NetworkInternational.Communication.Model
{
    public class NITransactionResponse : NIBaseResponse
    {
        [JsonProperty("AC", NullValueHandling = NullValueHandling.Ignore)]
        public string AC { get; set; }

        [JsonProperty("AID", NullValueHandling = NullValueHandling.Ignore)]
        public string AID { get; set; }

        [JsonProperty("ApplicationVersion", NullValueHandling = NullValueHandling.Ignore)]
        public string ApplicationVersion { get; set; }

        [JsonProperty("CID", NullValueHandling = NullValueHandling.Ignore)]
        public string CID { get; set; }

        [JsonProperty("CardHolderName", NullValueHandling = NullValueHandling.Ignore)]
        public string CardHolderName { get; set; }

        [JsonProperty("EmvCvm", NullValueHandling = NullValueHandling.Ignore)]
        public string EmvCvm { get; set; }

        /// <summary>
        /// ExpiryDate is not parsed here, so its format is whatever the terminal sends.
        /// </summary>
        [JsonProperty("ExpiryDate", NullValueHandling = NullValueHandling.Ignore)]
        public string ExpiryDate { get; set; }

        [JsonProperty("Label", NullValueHandling = NullValueHandling.Ignore)]
        public string Label { get; set; }

        [JsonProperty("MID", NullValueHandling = NullValueHandling.Ignore)]
        public string MID { get; set; }

        [JsonProperty("ReceiptNo", NullValueHandling = NullValueHandling.Ignore)]
        public string ReceiptNo { get; set; }

        [JsonProperty("TID", NullValueHandling = NullValueHandling.Ignore)]
        public string TID { get; set; }

        [JsonProperty("TSI", NullValueHandling = NullValueHandling.Ignore)]
        public string TSI { get; set; }

        [JsonProperty("TVR", NullValueHandling = NullValueHandling.Ignore)]
        public string TVR { get; set; }

        /// <summary>
        /// Date and time arrive as two separate strings, and this model does not join them into one
        /// value.
        /// </summary>
        [JsonProperty("TransactionDate", NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionDate { get; set; }

        [JsonProperty("TransactionTime", NullValueHandling = NullValueHandling.Ignore)]
        public string TransactionTime { get; set; }

        [JsonProperty("cardReadMode", NullValueHandling = NullValueHandling.Ignore)]
        public string CardReadMode { get; set; }

        [JsonProperty("Cashback", NullValueHandling = NullValueHandling.Ignore)]
        public string Cashback { get; set; }

        /// <summary>
        /// Decimal places are text as well, so scaling Amount, Cashback or TipAmount by them needs
        /// both strings parsed first.
        /// </summary>
        [JsonProperty("currencyDecimalPlaces", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrencyDecimalPlaces { get; set; }

        [JsonProperty("cvm", NullValueHandling = NullValueHandling.Ignore)]
        public string CVM { get; set; }

        /// <summary>
        /// The DCC values come as strings too; DCCMargin's key is upper case while the other DCC
        /// keys start in lower case.
        /// </summary>
        [JsonProperty("dccAmount", NullValueHandling = NullValueHandling.Ignore)]
        public string DCCAmount { get; set; }

        [JsonProperty("dccCurrencyCode", NullValueHandling = NullValueHandling.Ignore)]
        public string DCCCurrencyCode { get; set; }

        [JsonProperty("dccDecimalPlaces", NullValueHandling = NullValueHandling.Ignore)]
        public string DCCDecimalPlaces { get; set; }

        [JsonProperty("dccExchangeRate", NullValueHandling = NullValueHandling.Ignore)]
        public string DCCExchangeRate { get; set; }


        [JsonProperty("dccExchangeRateProvider", NullValueHandling = NullValueHandling.Ignore)]
        public string DCCExchangeRateProvider { get; set; }

        [JsonProperty("DCCMargin", NullValueHandling = NullValueHandling.Ignore)]
        public string DCCMargin { get; set; }

        [JsonProperty("tipAmount", NullValueHandling = NullValueHandling.Ignore)]
        public string TipAmount { get; set; }

        /// <summary>
        /// As in the base reply, each flag left out or null in the JSON reads false, so false here
        /// can mean either a reported false or no value at all.
        /// </summary>
        [JsonProperty("signatureRequired", NullValueHandling = NullValueHandling.Ignore)]
        public bool SignatureRequired { get; set; }

        [JsonProperty("offline", NullValueHandling = NullValueHandling.Ignore)]
        public bool Offline { get; set; }

        [JsonProperty("eposCheckCard", NullValueHandling = NullValueHandling.Ignore)]
        public bool EposCheckCard { get; set; }

        [JsonProperty("dccOffered", NullValueHandling = NullValueHandling.Ignore)]
        public bool DCCOffered { get; set; }

        [JsonProperty("declined", NullValueHandling = NullValueHandling.Ignore)]
        public bool Declined { get; set; }

        [JsonProperty("dccAccepted", NullValueHandling = NullValueHandling.Ignore)]
        public bool DCCAccepted { get; set; }

        [JsonProperty("cardInserted", NullValueHandling = NullValueHandling.Ignore)]
        public bool CardInserted { get; set; }

        [JsonProperty("alipayid ", NullValueHandling = NullValueHandling.Ignore)]
        public string AlipayID { get; set; }

        /// <summary>
        /// UniqueOrderId is read from the all-lower-case key uniqueorderid, unlike the property's
        /// own casing.
        /// </summary>
        [JsonProperty("uniqueorderid", NullValueHandling = NullValueHandling.Ignore)]
        public string UniqueOrderId { get; set; }

        [JsonProperty("resultCodeDescription", NullValueHandling = NullValueHandling.Ignore)]
        public string ResultCodeDescription { get; set; }

        /// <summary>
        /// Either receipt list stays null when the reply omits it, so code reading it must check
        /// for null before looping over its lines.
        /// </summary>
        [JsonProperty("merchReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public List<NIReceiptLine> MerchReceipt { get; set; }

        [JsonProperty("custReceipt", NullValueHandling = NullValueHandling.Ignore)]
        public List<NIReceiptLine> CustReceipt { get; set; }
    }
}
