/*
 * Settable fields describing a transaction to start, with the three amounts held as whole ints
 * rather than decimals.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Requests {
    internal class StartTransaction {
        public string cashierId {get; set;}
        public string posTransactionId {get; set;}
        public string currency {get; set;}
        public bool promptTip {get; set;}
        public int totalAmount {get; set;}
        public int tipAmount {get; set;}
        public int requestAmount {get; set;}
        public string transactionType {get; set;}
        /// <summary>
        /// Nullable, so it can be left null when no earlier transaction is referenced.
        /// </summary>
        public int? originalTransactionId {get; set;}
    }
}
