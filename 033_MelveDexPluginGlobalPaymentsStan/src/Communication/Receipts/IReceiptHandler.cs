/*
 * Declares one operation that turns a string-array response and a receipt type into a Receipt.
 */
namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    internal interface IReceiptHandler
    {
        MelveDex.Domain.EFT.Receipt ProcessReceipt(string[] gpResponse, MelveDex.Domain.EFT.ReceiptType receiptType);
    }
}
