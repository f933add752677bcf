
/*
 * Enums for a payment request's kind and a transaction's status.
 */
namespace MX.Models.PayByFace
{
    public enum PaymentRequestType
    {
        Credit = 1,
        Refund = 2
    }
    /// <summary>
    /// Only the first member is set and the rest count up from it, so TransactionFailed is 7.
    /// </summary>
    public enum PaymentTransactionStatus
    {
        WaitingForIdentification = 1,
        CustomerIdentified,
        CustomerIdentificationFailed,
        CustomerIdentificationCanceled,
        TransactionCanceled,
        TransactionApproved,
        TransactionFailed
    }
}
