/*
 * Wraps transaction details with a confirmation flag, code and message, and renders them all as
 * multi-line text.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Responses {
    internal class Details {
        public TransactionDetails transactionDetails {get; set;}
        public bool waitingForConfirmation {get; set;}
        public int code {get; set;}
        public string message {get; set;}
        public override string ToString() {
            // transactionDetails may be null; ?. then yields null, which concatenates as nothing,
            // so the text runs straight on to waitingForConfirmation.
            return "[Details: \n"
                + transactionDetails?.ToString()
                + "waitingForConfirmation: " + waitingForConfirmation
                + "\ncode: " + code
                + "\nmessage: " + message
                + "\n]";
        }
    }
}
