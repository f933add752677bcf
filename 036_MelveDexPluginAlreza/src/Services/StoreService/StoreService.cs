/*
 * Persists the last transaction's type, id and currency code in a key-value store under fixed
 * keys, and reads them back with defaults when a key is absent. Types are stored as integers and
 * currency codes as their ToString text, which GetCurrencyCode resolves back through
 * CurrencyCodeService.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Alreza.Services.StoreService
{
    internal class StoreService : IStoreService
    {
        private const string LastTransactionTypeKey = "AlrezaLastTransactionType";
        private const string LastTransactionIdKey = "AlrezaLastTransactionId";
        private const string LastTransactionCurrencyCode = "AlrezaLastTransactionCurrencyCode";
        private readonly IKeyValueStoreService _keyValueStoreService;

        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        public void SaveTransactionType(TransactionType transactionType)
        {
            _keyValueStoreService.AddOrUpdateInt(LastTransactionTypeKey, (int)transactionType);
        }

        public TransactionType GetTransactionType()
        {
            // A missing key yields 0, which is cast to TransactionType without checking that it
            // names a member.
            return (TransactionType)_keyValueStoreService.GetInt(LastTransactionTypeKey, 0);
        }

        public void SaveTransactionId(string transactionId)
        {
            _keyValueStoreService.AddOrUpdateString(LastTransactionIdKey, transactionId);
        }

        public string GetTransactionId()
        {
            // A missing id comes back as an empty string, not null.
            return _keyValueStoreService.GetString(LastTransactionIdKey, "");
        }

        public void SaveCurrencyCode(CurrencyCode currencyCode)
        {
            // Stored as text so that GetCurrencyCode can resolve it by name.
            _keyValueStoreService.AddOrUpdateString(LastTransactionCurrencyCode, currencyCode.ToString());
        }

        public CurrencyCode GetCurrencyCode()
        {
            return CurrencyCodeService.Instance.GetCurrencyCode(
                _keyValueStoreService.GetString(LastTransactionCurrencyCode, ""));
        }
    }
}
