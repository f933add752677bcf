namespace MelveDex.Domain.EFT.Recovery
{
    /// <summary>
    /// Get terminal transactions. <br />
    /// Make sure that the interface is supported.
    /// </summary>
    public interface IGetTransactionLocal
    {
        /// <summary>
        /// Returns a transaction resulted from the last transaction that was processed successfully or with an error.
        /// </summary>
        /// <returns></returns>
        TransactionResponse GetLastTransactionFromLocalStorage();

        /// <summary>
        /// Gets all raw response data from a last transaction occured in particular terminal
        /// </summary>
        /// <returns>terminalRawTransaction</returns>
        string GetLastRawTransactionFromLocalStorage();
    }
}
