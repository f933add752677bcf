/*
 * Transaction kinds with explicit values 0 to 12, so their numbers stay fixed if members move;
 * Unknown, 0, is the default.
 */
using System;

namespace MelveDex.Domain.EFT
{
    [Serializable()]
    public enum TransactionType
    {
        Unknown = 0,
        Purchase = 1,
        Refund = 2,
        Void = 3,
        PreAuth = 4,
        FinalizePreAuth = 5,
        UpdatePreAuth = 6,
        CancelPreAuth = 7,
        Subscription = 8,
        Invoice = 9,
        CreditNote = 10,
        CreateToken = 11,
        Verification = 12
    }
}
