/*
 * Describes the JSON body of a terminal report, plus two shapes for sets of reconciliation
 * figures. DalmeroReportResponse holds per-category totals as amount/count pairs, an optional
 * receipt and report metadata. CurrentReconciliationFigures and PreviousReconciliationFigures
 * share the same key set. As in the other models, NullValueHandling.Ignore on every property means
 * absent or null numbers read as 0, and absent strings or lists stay null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Dalmero.Weblink.PAX.Standard.Com.Model {
    /// <summary>
    /// Each category pairs an amount with a count, e.g. saleAmount and saleCount. The class keeps
    /// no check that they agree, so a count of 0 with a non-zero amount deserializes as given.
    /// </summary>
    internal class DalmeroReportResponse {
        [JsonProperty("cashbackAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int CashbackAmount { get; set; }

        [JsonProperty("cashbackCount", NullValueHandling = NullValueHandling.Ignore)]
        public int CashbackCount { get; set; }

        [JsonProperty("completionAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int CompletionAmount { get; set; }

        [JsonProperty("completionCount", NullValueHandling = NullValueHandling.Ignore)]
        public int CompletionCount { get; set; }
        /// <summary>
        /// Typed as string, so this property does not use the CurrentReconciliationFigures class
        /// declared further down; the two are separate types that share a name.
        /// </summary>
        [JsonProperty("currentReconciliationFigures", NullValueHandling = NullValueHandling.Ignore)]
        public string CurrentReconciliationFigures { get; set; }
        [JsonProperty("gratuityAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int GratuityAmount { get; set; }

        [JsonProperty("gratuityCount", NullValueHandling = NullValueHandling.Ignore)]
        public int GratuityCount { get; set; }
        /// <summary>
        /// Also a string, separate from the PreviousReconciliationFigures class below.
        /// </summary>
        [JsonProperty("previousReconciliationFigures", NullValueHandling = NullValueHandling.Ignore)]
        public string PreviousReconciliationFigures { get; set; }

        /// <summary>
        /// Receipt lines as a list of strings; null, not empty, when the report carries no receipt
        /// key.
        /// </summary>
        [JsonProperty("receipt", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Receipt { get; set; }

        [JsonProperty("refundAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int RefundAmount { get; set; }

        [JsonProperty("refundCount", NullValueHandling = NullValueHandling.Ignore)]
        public int RefundCount { get; set; }

        /// <summary>
        /// A plain bool, so a body without this key reads as false.
        /// </summary>
        [JsonProperty("reportResponse", NullValueHandling = NullValueHandling.Ignore)]
        public bool ReportResponse { get; set; }

        [JsonProperty("reportType", NullValueHandling = NullValueHandling.Ignore)]
        public string ReportType { get; set; }

        [JsonProperty("saleAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int SaleAmount { get; set; }

        [JsonProperty("saleCount", NullValueHandling = NullValueHandling.Ignore)]
        public int SaleCount { get; set; }
    }

    /// <summary>
    /// Figures are split into debits, credits, their reversals and a net result, each given as an
    /// amount and a number. The set also holds a first and last value for both the apacs message
    /// number and the transaction date-time.
    /// </summary>
    internal class CurrentReconciliationFigures {
        [JsonProperty("apacsFirstMessageNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int ApacsFirstMessageNumber { get; set; }

        [JsonProperty("apacsLastMessageNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int ApacsLastMessageNumber { get; set; }
        [JsonProperty("authorisationsNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int AuthorisationsNumber { get; set; }

        [JsonProperty("creditsAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsAmount { get; set; }

        [JsonProperty("creditsNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsNumber { get; set; }

        [JsonProperty("creditsReversalAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsReversalAmount { get; set; }

        [JsonProperty("creditsReversalNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsReversalNumber { get; set; }

        [JsonProperty("debitsAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsAmount { get; set; }

        [JsonProperty("debitsNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsNumber { get; set; }

        [JsonProperty("debitsReversalAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsReversalAmount { get; set; }

        [JsonProperty("debitsReversalNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsReversalNumber { get; set; }
        [JsonProperty("netReconciliationAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int NetReconciliationAmount { get; set; }

        [JsonProperty("netReconciliationNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int NetReconciliationNumber { get; set; }

        /// <summary>
        /// Both date-times are long here, so values above int.MaxValue (2147483647) fit; how the
        /// date-time is encoded is not defined in this class.
        /// </summary>
        [JsonProperty("transFirstDateTime", NullValueHandling = NullValueHandling.Ignore)]
        public long TransFirstDateTime { get; set; }

        [JsonProperty("transLastDateTime", NullValueHandling = NullValueHandling.Ignore)]
        public long TransLastDateTime { get; set; }
    }

    /// <summary>
    /// Same keys as CurrentReconciliationFigures. The two classes are not related by inheritance,
    /// so a change to one key set must be made in both.
    /// </summary>
    internal class PreviousReconciliationFigures {
        [JsonProperty("apacsFirstMessageNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int ApacsFirstMessageNumber { get; set; }
        [JsonProperty("apacsLastMessageNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int ApacsLastMessageNumber { get; set; }
        [JsonProperty("authorisationsNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int AuthorisationsNumber { get; set; }

        [JsonProperty("creditsAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsAmount { get; set; }

        [JsonProperty("creditsNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsNumber { get; set; }

        [JsonProperty("creditsReversalAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsReversalAmount { get; set; }

        [JsonProperty("creditsReversalNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int CreditsReversalNumber { get; set; }

        [JsonProperty("debitsAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsAmount { get; set; }

        [JsonProperty("debitsNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsNumber { get; set; }

        [JsonProperty("debitsReversalAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsReversalAmount { get; set; }

        [JsonProperty("debitsReversalNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int DebitsReversalNumber { get; set; }

        [JsonProperty("netReconciliationAmount", NullValueHandling = NullValueHandling.Ignore)]
        public int NetReconciliationAmount { get; set; }

        [JsonProperty("netReconciliationNumber", NullValueHandling = NullValueHandling.Ignore)]
        public int NetReconciliationNumber { get; set; }

        /// <summary>
        /// Here the first and last date-times are int rather than long, so the previous set can
        /// only hold values up to 2147483647 while the current set can go beyond it.
        /// </summary>
        [JsonProperty("transFirstDateTime", NullValueHandling = NullValueHandling.Ignore)]
        public int TransFirstDateTime { get; set; }

        [JsonProperty("transLastDateTime", NullValueHandling = NullValueHandling.Ignore)]
        public int TransLastDateTime { get; set; }
    }

}
