using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use ITransactionDetails to get details about a completed transaction.
    /// </summary>
    public interface ITransactionDetails
    {
        /// <summary>
        /// Use this method to send a TransactionDetails object which contains
        /// device and transaction information
        /// </summary>
        Task SendTransactionDetails(TransactionDetails info);

        /// <summary>
        /// Use this method to set the transaction type
        /// </summary>
        Task SetTransactionType(TransactionType transactionType);
    }
}
