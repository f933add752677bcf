/*
 * Keeps a single last-transaction record in a key-value store under four fixed keys, overwriting
 * it on each save and rebuilding it on each read.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Apex
{
    internal class StoreService : IStoreService
    {
        private const string LAST_TRANSACTION_NUMBER_KEY = "last_transaction_number";
        private const string SALE_TRANSACTION_ID = "sale_transaction_id";
        private const string CURRENCY_CODE = "currency_code";
        private const string TRANSACTION_TYPE = "transaction_type";

        private readonly IKeyValueStoreService _keyValueStoreService;

        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        /// <summary>
        /// Each save rewrites all four keys, so a refund passes a null sale id instead of keeping
        /// the earlier one; enums are written by name through ToString.
        /// </summary>
        public void SaveTransactionData(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_NUMBER_KEY, storeData.RefTransactionId);
            _keyValueStoreService.AddOrUpdateString(SALE_TRANSACTION_ID, storeData.SaleTransactionId);
            _keyValueStoreService.AddOrUpdateString(CURRENCY_CODE, storeData.CurrencyCode.ToString());
            _keyValueStoreService.AddOrUpdateString(TRANSACTION_TYPE, storeData.TransactionType.ToString());
        }

        /// <summary>
        /// Missing keys read back as empty strings. An empty or unrecognised enum name fails
        /// TryParse and leaves that property at its enum's zero value; for example, a stored Refund
        /// parses back to TransactionType.Refund.
        /// </summary>
        public StoreData GetLastTransaction()
        {
            var storeData = new StoreData();
            storeData.RefTransactionId = _keyValueStoreService.GetString(LAST_TRANSACTION_NUMBER_KEY, string.Empty);
            storeData.SaleTransactionId = _keyValueStoreService.GetString(SALE_TRANSACTION_ID, string.Empty);
            if (Enum.TryParse(_keyValueStoreService.GetString(CURRENCY_CODE, ""), out CurrencyCode currencyCode))
            {
                storeData.CurrencyCode = currencyCode;
            }
            if (Enum.TryParse(_keyValueStoreService.GetString(TRANSACTION_TYPE, ""), out TransactionType transactionType))
            {
                storeData.TransactionType = transactionType;
            }
            return storeData;
        }
    }
}
