namespace MelveDex.Plugin.PrisaRex.Services
{
    /// <summary>
    /// Keeps the last transaction so it can be recovered after the fact.
    /// </summary>
    internal interface IStoreService
    {
        /// <summary>
        /// Saves the transaction data.
        /// </summary>
        /// <param name="storeData">The transaction data to save.</param>
        void SaveTransaction(StoreData storeData);

        /// <summary>
        /// Gets the last saved transaction data.
        /// </summary>
        /// <returns>The last saved transaction data.</returns>
        StoreData GetLastTransaction();
    }
}
