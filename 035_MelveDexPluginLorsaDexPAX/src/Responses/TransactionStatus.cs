/*
 * Status reply holding a confirmation flag, code, message and a nested State object.
 */
namespace MelveDex.Plugin.LorsaDex.PAX.Responses {
    internal class TransactionStatus {
        public bool waitingForConfirmation {get; set;}
        public State transactionState {get; set;}
        public int code {get; set;}
        public string message {get; set;}
    }
}
