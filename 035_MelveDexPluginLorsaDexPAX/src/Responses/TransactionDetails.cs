/*
 * Holds the full record of one card transaction: identifiers, cashier, currency, amounts, card and
 * receipt data, creation time and state. ToString lays the fields out one per line, indented six
 * spaces, and ends with a newline so an enclosing Details string continues on its own line.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Responses {
    using System;

    internal class TransactionDetails {
        /// <summary>
        /// An int, so an unset id reads as 0 rather than null.
        /// </summary>
        public int transactionId {get; set;}
        public string terminalGuid {get; set;}
        public string cardAcceptorGuid {get; set;}
        public string posTransactionId {get; set;}
        public string terminalTransactionId {get; set;}
        public string switchTransactionId {get; set;}
        public string cashierId {get; set;}
        public string currency {get; set;}
        public bool promptTip {get; set;}
        /// <summary>
        /// The three amounts are ints with no unit stated here; each defaults to 0.
        /// </summary>
        public int totalAmount {get; set;}
        public int tipAmount {get; set;}
        public int requestAmount {get; set;}
        public string transactionType {get; set;}
        public string accountType {get; set;}
        public string authCode {get; set;}
        public string cardSchemeName {get; set;}
        public string cardMaskedNumber {get; set;}
        public string cardEntryMode {get; set;}
        public string cardVerificationType {get; set;}
        /// <summary>
        /// Receipt texts; ToString reports only their lengths, never their contents.
        /// </summary>
        public string cardAcceptorReceipt {get; set;}
        public string cardHolderReceipt {get; set;}
        /// <summary>
        /// DateTime is a value type, so if never set it holds DateTime.MinValue; concatenation
        /// formats it with the current culture.
        /// </summary>
        public DateTime createDate {get; set;}
        public string state {get; set;}
        public override string ToString() {
            // A null string field concatenates as empty text. For receipts, ?.Length turns null
            // into an empty value, so a 3-character receipt prints length: 3 and a missing one
            // prints length: with nothing after.
            return "[transactionDetails:\n      "
                + "transactionId: " + transactionId
                + "\n      terminalGuid: " + terminalGuid
                + "\n      cardAcceptorGuid: " + cardAcceptorGuid
                + "\n      posTransactionId: " + posTransactionId
                + "\n      terminalTransactionId: " + terminalTransactionId
                + "\n      switchTransactionId: " + switchTransactionId
                + "\n      cashierId: " + cashierId
                + "\n      currency: " + currency
                + "\n      promptTip: " + promptTip
                + "\n      totalAmount: " + totalAmount
                + "\n      tipAmount: " + tipAmount
                + "\n      requestAmount: " + requestAmount
                + "\n      transactionType: " + transactionType
                + "\n      accountType: " + accountType
                + "\n      authCode: " + authCode
                + "\n      cardSchemeName: " + cardSchemeName
                + "\n      cardMaskedNumber: " + cardMaskedNumber
                + "\n      cardEntryMode: " + cardEntryMode
                + "\n      cardVerificationType: " + cardVerificationType
                + "\n      cardAcceptorReceipt length: " + cardAcceptorReceipt?.Length
                + "\n      cardHolderReceipt length: " + cardHolderReceipt?.Length
                + "\n      createDate: " + createDate
                + "\n      state: " + state
                + "]\n";
        }
    }
}
