/*
 * Keeps one last-transaction pair, a terminal reference and an order id, in a key-value store
 * under two fixed keys. Each save overwrites both keys, and a key that is missing reads back as an
 * empty string.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.Tellador.Services
{
    /// <summary>
    /// Both properties start as empty strings, so they hold null only if a caller assigns it.
    /// </summary>
    class StoreData
    {
        public string TransactionId { get; set; }
        public string OrderId { get; set; }


        public StoreData()
        {
            this.TransactionId = string.Empty;
            this.OrderId = string.Empty;
        }
       
    }

    class StoreService : IStoreService
    {
        private const string LAST_TRANSACTION_ID_KEY = "last_transaction_id";
        private const string LAST_ORDER_ID_KEY = "last_order_id";
        private readonly IKeyValueStoreService _keyValueStoreService;
        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        /// <summary>
        /// Both keys are always written, so empty values overwrite whatever was stored before.
        /// </summary>
        public void SaveTransaction(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_ID_KEY, storeData.TransactionId);
            _keyValueStoreService.AddOrUpdateString(LAST_ORDER_ID_KEY, storeData.OrderId);
        }
        /// <summary>
        /// Missing keys read as empty strings; GetLastTransactionAsync treats a pair with both
        /// empty as no transaction.
        /// </summary>
        public StoreData GetLastTransaction()
        {
            return new StoreData()
            {
                TransactionId = _keyValueStoreService.GetString(LAST_TRANSACTION_ID_KEY, string.Empty),
                OrderId = _keyValueStoreService.GetString(LAST_ORDER_ID_KEY, string.Empty)
            };
        }
    }
}
