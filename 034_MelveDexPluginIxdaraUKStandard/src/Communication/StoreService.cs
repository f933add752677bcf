/*
 * Persists transaction details in a key-value store so they can be read back later. The
 * transaction type is saved under its setting name and parsed back by name. The transaction and
 * additional ids are saved together and later copied onto a response whose additional id matches,
 * so SaveTransactionDetails must run first for any copy to happen.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Ixdara.UK.Standard.Communication
{
    internal class StoreService
    {
        private IKeyValueStoreService _keyValueStoreService;

        const string TRANSACTION_ID_KEY = "TransactionId";
        const string ADDITIONAL_ID_KEY = "AdditionalId";

        internal StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        // Store the type of transaction.
        internal void SaveTransactionType(Domain.EFT.TransactionType transactionType)
        {
            _keyValueStoreService.AddOrUpdateString(SettingType.TransactionType.ToString(), transactionType.ToString());
        }

        // Return the transaction type, defaulting to a sale.
        internal Domain.EFT.TransactionType GetTransactionType()
        {
            // Enum.TryParse also accepts numeric text; a stored string that names no member falls
            // through to default, the enum's zero value.
            if (Enum.TryParse(_keyValueStoreService.GetString(SettingType.TransactionType.ToString(), Domain.EFT.TransactionType.Purchase.ToString()), out Domain.EFT.TransactionType transactionType))
            {
                return transactionType;
            }

            return default(Domain.EFT.TransactionType);
        }

        internal void SaveTransactionDetails(TransactionResponse transactionResponse)
        {
            // Each save overwrites both keys, so only the latest pair is kept.
            _keyValueStoreService.AddOrUpdateString(TRANSACTION_ID_KEY, transactionResponse.Ids.TransactionId);
            _keyValueStoreService.AddOrUpdateString(ADDITIONAL_ID_KEY, transactionResponse.Ids.AdditionalId);
        }

        internal TransactionResponse AddIdsFromKeyValueStore(TransactionResponse transactionResponse)
        {
            var transactionId = _keyValueStoreService.GetString(TRANSACTION_ID_KEY, "");
            var additionalInfo = _keyValueStoreService.GetString(ADDITIONAL_ID_KEY, "");

            // The stored transaction id goes into both id fields only when the additional ids
            // match; otherwise the response is left unchanged. Either way the same instance is
            // returned.
            if (additionalInfo == transactionResponse.Ids.AdditionalId)
            {
                transactionResponse.Ids.TransactionId = transactionId;
                transactionResponse.Ids.EFTTransactionId = transactionId;
            }

            return transactionResponse;
        }
    }
}
