using System.Threading.Tasks;

namespace MelveDex.Domain.EFT
{
    /// <summary>
    /// Use this interface to be able to get the details of the last transaction
    /// for lookup.
    /// </summary>
    public interface IGetTransaction
    {
        /// <summary>
        /// This method is called to get the details of the last POS interacting with the PIS.
        /// </summary>
        /// <returns>Returns the last transaction processed through the application.</returns>
        Task<TransactionResponse> GetTransactionAsync(TransactionIdentification originalIds);

        /// <summary>
        /// This method is called to get the details of the last POS interacting with the PIS.
        /// </summary>
        /// <returns>Returns the last transaction processed through the application in its raw format.</returns>
        Task<string> GetRawTransactionAsync(TransactionIdentification originalIds);
    }
}
