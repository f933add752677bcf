/*
 * Persists and restores one recovery record for the last transaction.
 */
namespace MelveDex.Plugin.MultiPay.Standard
{
    internal interface IRecoveryVaultService
    {
        void SaveTransaction(RecoveryTransactionData transactionResponse);
        RecoveryTransactionData GetLastTransaction();
    }
}
