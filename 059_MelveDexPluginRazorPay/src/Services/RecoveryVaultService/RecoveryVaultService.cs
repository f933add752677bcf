/*
 * Keeps one record of the most recent transaction's id and type in a key-value store under two
 * fixed keys. Each save overwrites the previous one, so reads return only the latest.
 */
namespace MelveDex.Plugin.RazorPay.Services.RecoveryVaultService;

using MelveDex.Domain;
using MelveDex.Plugin.RazorPay.Models;

internal class RecoveryVaultService : IRecoveryVaultService
{
    private readonly IKeyValueStoreService _keyValueStoreService;

    private const string LAST_TRANSACTION_ID_KEY = "last_transaction_id";
    private const string LAST_TRANSACTION_TYPE_KEY = "last_transaction_type";

    public RecoveryVaultService(IKeyValueStoreService keyValueStoreService)
    {
        _keyValueStoreService = keyValueStoreService;
    }

    public void SaveTransaction(RecoveryTransactionData recoveryTransactionData)
    {
        // The id is written before the type, each under its own key.
        _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_ID_KEY, recoveryTransactionData.TransactionId);
        _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_TYPE_KEY, recoveryTransactionData.TransactionType);
    }

    /// <summary>
    /// Missing keys come back as empty strings, never null.
    /// </summary>
    public RecoveryTransactionData GetLastTransaction()
    {
        var recoveryData = new RecoveryTransactionData
        {
            TransactionId = _keyValueStoreService.GetString(LAST_TRANSACTION_ID_KEY, ""),
            TransactionType = _keyValueStoreService.GetString(LAST_TRANSACTION_TYPE_KEY, "")
        };

        return recoveryData;
    }
}
