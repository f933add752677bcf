/*
 * Persists the current payment id under one fixed key in the host's key-value store, so only the
 * most recent id is kept.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Blikk.Services
{
    internal interface IStoreService
    {
        void SaveTransactionId(string transactionId);
        string GetTransactionId();
    }

    internal class StoreService : IStoreService
    {
        private readonly IKeyValueStoreService _keyValueStoreService;
        private const string TRANSACTION_ID_KEY = "transaction_id";
        
        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        public void SaveTransactionId(string transactionId)
        {
            _keyValueStoreService.AddOrUpdateString(TRANSACTION_ID_KEY, transactionId);
        }

        public string GetTransactionId()
        {
            // Returns an empty string when no id has been saved, which CancelAsync treats as
            // nothing to cancel.
            return _keyValueStoreService.GetString(TRANSACTION_ID_KEY, "");
        }
    }
}
