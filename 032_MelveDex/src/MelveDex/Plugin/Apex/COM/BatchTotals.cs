/*
 * Defines the shape of the settlement totals JSON that Newtonsoft.Json reads. The top level holds
 * a list of per-batch details plus one separate grand detail. Each detail carries a grand total
 * and a list of per-issuer totals. Both of those use the same set of count-and-amount buckets.
 * Properties with a JsonProperty attribute map to the lower-case keys given; the rest bind by
 * property name, which Newtonsoft matches without regard to letter case on read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace MelveDex.Plugin.Apex.COM
{
    internal class BatchTotals
    {
        /// <summary>
        /// When a key is missing or null these stay null, so any reader must check them before
        /// iterating or dereferencing.
        /// </summary>
        [JsonProperty("batches", NullValueHandling = NullValueHandling.Ignore)]
        public List<BatchDetail> Batches { get; set; }

        /// <summary>
        /// A single detail object under the key grand, read separately from the batches list.
        /// </summary>
        [JsonProperty("grand", NullValueHandling = NullValueHandling.Ignore)]
        public BatchDetail Grand { get; set; }
    }
     
        /// <summary>    
        /// Represents batch detail information.
        /// </summary>
        internal class BatchDetail
        {
            /// <summary>
            /// These six plain strings have no attribute, so they bind to JSON keys of the same
            /// name in any letter case and stay null when a key is absent.
            /// </summary>
            public string CurrSymbol { get; set; }
            public string Tid { get; set; }
            public string Mid { get; set; }
            public string BatchId { get; set; }
            public string BatchNum { get; set; }
            public string AcquirerName { get; set; }

            /// <summary>
            /// StdTotal is kept as a raw string, unlike the structured grandTotal object below it.
            /// </summary>
            [JsonProperty("stdTotal", NullValueHandling = NullValueHandling.Ignore)]
            public string StdTotal { get; set; }

            [JsonProperty("grandTotal", NullValueHandling = NullValueHandling.Ignore)]
            public GrandTotal GrandTotals { get; set; }

            [JsonProperty("issuerTotals", NullValueHandling = NullValueHandling.Ignore)]
            public List<IssuerTotal> IssuerTotals { get; set; }
        }
    
     /// <summary>
        /// Represents Grand total settlement totals.
        /// </summary>
        internal class GrandTotal
        {
            /// <summary>
            /// Only the issuer name has a mapped key; every bucket below binds by its own property
            /// name and stays null when the response leaves it out, so callers must check each
            /// bucket they read.
            /// </summary>
            [JsonProperty("issuerName", NullValueHandling = NullValueHandling.Ignore)]
            public string IssuerName { get; set; }

            public TransactionInfo Debit { get; set; }
            public TransactionInfo Credit { get; set; }
            public TransactionInfo Grand { get; set; }
            public TransactionInfo Sale { get; set; }

            public TransactionInfo VoidSale { get; set; }

            public TransactionInfo SaleBase { get; set; }
            public TransactionInfo SaleTip { get; set; }
            public TransactionInfo SaleFee { get; set; }
            public TransactionInfo Offline { get; set; }
            public TransactionInfo VoidOffline { get; set; }
            public TransactionInfo Refund { get; set; }
            public TransactionInfo VoidRefund { get; set; }
            public TransactionInfo Cash { get; set; }
            public TransactionInfo VoidCash { get; set; }
            public TransactionInfo Auth { get; set; }
            public TransactionInfo VoidAuth { get; set; }
            public TransactionInfo AuthBase { get; set; }
            public TransactionInfo AuthTip { get; set; }
            public TransactionInfo AuthFee { get; set; }
            public TransactionInfo Completetion { get; set; }
            public TransactionInfo VoidCompletion { get; set; }
            public TransactionInfo Reload { get; set; }
            public TransactionInfo VoidReload { get; set; }
            public TransactionInfo WalletSale { get; set; }
            public TransactionInfo VoidWalletSale { get; set; }
            public TransactionInfo WalletSaleBase { get; set; }
            public TransactionInfo WalletSaleTip { get; set; }
            public TransactionInfo WalletSaleFee { get; set; }

            public TransactionInfo WalletCash { get; set; }
            public TransactionInfo VoidWalletCash { get; set; }
            public TransactionInfo WalletCashBase { get; set; }
            public TransactionInfo WalletCashFee { get; set; }

            public TransactionInfo SaleUcoin { get; set; }
            public TransactionInfo VoidSaleUcoin { get; set; }

        }
    
     /// <summary>
        /// Represents IssuerTotals response.
        /// </summary>
        internal class IssuerTotal : GrandTotal
        {
        }
    
     /// <summary>
        /// Represents basic generic detail for transaction.
        /// </summary>
        internal class TransactionInfo
        {
            /// <summary>
            /// Count and Amount are typed, so a non-numeric value for either in the response makes
            /// deserialization throw instead of leaving a default.
            /// </summary>
            public int Count { get; set; }
            public decimal Amount { get; set; }

            /// <summary>
            /// Dp and Sign are kept as the strings received; nothing in this class applies them to
            /// Amount.
            /// </summary>
            [JsonProperty("dp", NullValueHandling = NullValueHandling.Ignore)]
            public string Dp { get; set; }

            public string Sign { get; set; }
        }
}
