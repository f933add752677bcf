/*
 * Enums that name integer indexes for the fields of purchase, refund and report messages.
 * TransactionType is 1 in each, the same position PurchaseAsync reads from the comma-split
 * request.
 */
namespace MelveDex.Plugin.EFTPosNZ
{
    public enum PurchaseTransactionKey
    {
        TransactionId = 0,
        TransactionType = 1,
        MerchantId = 2,
        BaseAmount = 3,
        CashbackAmount = 4,
        Response = 5,
        Display = 6,
        PAN = 9,
        MerchantReceipt = 11,
        CustomerReceipt = 12,
        CardType = 13,


    }

    /// <summary>
    /// The indexes after BaseAmount are one lower than in PurchaseTransactionKey, because this
    /// layout has no CashbackAmount field.
    /// </summary>
    public enum RefundTransactionKey
    {
        TransactionId = 0,
        TransactionType = 1,
        MerchantId = 2,
        BaseAmount = 3,
        Response = 4,
        Display = 5,
        PAN = 8,
        CardType = 12
    }

    public enum ReportTransactionKey
    {
        TransactionId = 0,
        TransactionType = 1,
        MerchantId = 2,
        Response = 3,
        Display = 4,
        Receipt = 5,
        ResponseCode = 6,
    }
}
