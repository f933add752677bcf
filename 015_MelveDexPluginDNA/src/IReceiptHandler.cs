/*
 * Receipt-building contract that turns DNA TransactionDetails into a Receipt of the requested type
 * at a given width.
 */
namespace MelveDex.Plugin.DNA
{
    using Domain.EFT;

    using Responses;
    using TransactionDetails = MelveDex.Plugin.DNA.Responses.TransactionDetails;

    internal interface IReceiptHandler
    {
        Receipt GetReceipt(TransactionDetails response, ReceiptType type, int width);
    }
}
