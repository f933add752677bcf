/*
 * Helpers that turn DNA response values into receipt text and fill in a Receipt step by step. Each
 * Receipt-returning member takes a Receipt and returns one, so the calls can be chained.
 */
namespace MelveDex.Plugin.DNA
{
    using Domain.EFT;

    using Responses;
    using TransactionDetails = MelveDex.Plugin.DNA.Responses.TransactionDetails;

    internal interface IReceiptParser
    {
        string GetPaymentMethod(string method);

        string GetVerificationMethodString(bool signature, bool pin);

        string GetAuthStatusString(bool approved, bool cancelled);

        Receipt SplitAddress(Receipt receipt, string[] address);

        Receipt SplitPaymentID(Receipt receipt, string paymentId);

        Receipt MaskIDs(Receipt receipt, TransactionDetails response, ReceiptType type, int width);

        Receipt CustomerOrMerchantCopy(Receipt receipt, ReceiptType type, int width);
    }
}
