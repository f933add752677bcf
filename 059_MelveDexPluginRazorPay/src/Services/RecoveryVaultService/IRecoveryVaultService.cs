/*
 * Saves transaction data for recovery and returns the last saved entry.
 */
using MelveDex.Plugin.RazorPay.Models;

namespace MelveDex.Plugin.RazorPay.Services.RecoveryVaultService
{
    internal interface IRecoveryVaultService
    {
        void SaveTransaction(RecoveryTransactionData transactionResponse);
        RecoveryTransactionData GetLastTransaction();
    }
}
