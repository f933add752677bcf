/*
 * Keeps a single last-transaction record in a key-value store under three fixed keys. Each save
 * overwrites all three keys, so only the most recent transaction survives, and a save made before
 * a TransNo is known clears the previous number.
 */
using System;
using System.Text;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.PrisaRex.Services
{
    internal class StoreService : IStoreService
    {
        private readonly IKeyValueStoreService _keyValueStoreService;

        private const string LAST_TRANSACTION_NUMBER_KEY = "last_transaction_number";
        private const string LAST_MERCHANT_ORDER_NO_KEY = "last_merchant_order_no";
        private const string TRANSACTION_TYPE_KEY = "transaction_type";

        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        public void SaveTransaction(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_NUMBER_KEY, storeData.TransNo);
            _keyValueStoreService.AddOrUpdateString(LAST_MERCHANT_ORDER_NO_KEY, storeData.MerchantOrderNo);
            _keyValueStoreService.AddOrUpdateString(TRANSACTION_TYPE_KEY, storeData.TransactionType.ToString());
        }

        public StoreData GetLastTransaction()
        {
            var storeData = new StoreData();
            storeData.TransNo = _keyValueStoreService.GetString(LAST_TRANSACTION_NUMBER_KEY, string.Empty);
            storeData.MerchantOrderNo = _keyValueStoreService.GetString(LAST_MERCHANT_ORDER_NO_KEY, string.Empty);
            // The type is stored as its enum name and parsed back. If the value is missing or
            // cannot be parsed, the constructor default of 0 stays, and the two numbers default to
            // empty strings.
            if(Enum.TryParse(_keyValueStoreService.GetString(TRANSACTION_TYPE_KEY, ""), out TransactionType transactionType))
            {
                storeData.TransactionType = transactionType;
            }

            return storeData;
        }

    }
}
