/*
 * Declares saving a transaction response and reading the last saved one back.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Moneris.Standard
{
    internal interface IRecoveryVaultService
    {
        void SaveTransaction(TransactionResponse transactionResponse);
        TransactionResponse GetLastTransaction();
    }
}
