// The reply to a started transaction, which the folder lacks: RequestHandler reads the id of the
// new transaction from its transactionDetails.
namespace MelveDex.Plugin.LorsaDex.PAX.Responses {
    internal class StartTransaction {
        public TransactionDetails transactionDetails {get; set;}
    }
}
