/*
 * Carries the inputs of one terminal request: amount, ECR and RRN references, transaction date,
 * receipt and transaction types, and an Operation fixed at construction.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Alreza.Contracts
{
    internal class Request
    {
        public string Amount { get; set; }
        public string EcrNumber { get; set; }
        public string RrnNumber { get; set; }
        public string TransactionDate { get; set; }
        public ReceiptType ReceiptType { get; set; }
        public TransactionType TransactionType { get; set; }
        public Operation Operation { get; }

        public Request(Operation operation)
        {
            Operation = operation;
        }
    }
}
