/*
 * Names the parameters a payment transaction can carry, from amounts and identifiers to token and
 * tender details. Values are implicit from 0, so CurrencyCode is 0 and BatchId is 23.
 */
namespace MelveDex.Domain.EFT
{
    [System.Serializable]
    public enum ParamName
    {
        CurrencyCode,
        AmountBreakdown,
        TotalAmount,
        CashbackAmount,
        TipAmount,
        TransactionType,
        TransactionId,
        EFTTransactionId,
        AdditionalId,
        Other,
        Surcharge,
        OriginalEFTTransactionId,
        OriginalTransactionId,
        TaxAmount,
        SurchargeAmount,
        PointAmount,
        Token,
        VerificationValue,
        OriginalIds,
        OriginalAdditionalId,
        QRCode,
        TenderType,
        AskGratuity,
        BatchId
    }
}
