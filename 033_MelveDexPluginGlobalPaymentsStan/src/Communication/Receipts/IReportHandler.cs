/*
 * Declares one operation that builds a Receipt from a list of header strings, a list of per-record
 * string arrays and a receipt type.
 */
namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    using System.Collections.Generic;
    using MelveDex.Domain.EFT;

    internal interface IReportHandler
    {
        Receipt ProcessReportReceipt(List<string> headerList, List<string[]> recordLists, ReceiptType receiptType);
    }
}
