/*
 * Declares save and get pairs for a transaction type, transaction ID and currency code, with
 * getters taking no arguments.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Alreza.Services.StoreService;

internal interface IStoreService
{
    void SaveTransactionType(TransactionType transactionType);
    TransactionType GetTransactionType();
    string GetTransactionId();
    void SaveTransactionId(string transactionId);
    CurrencyCode GetCurrencyCode();
    void SaveCurrencyCode(CurrencyCode currencyCode);
}
