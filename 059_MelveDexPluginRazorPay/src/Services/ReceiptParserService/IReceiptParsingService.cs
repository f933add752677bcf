/*
 * Builds domain Receipt objects at a given width from a receipt response or a report response;
 * only the former takes a mandatory flag.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RazorPay.Models.Responses;

namespace MelveDex.Plugin.RazorPay.Services.ReceiptParserService
{
    internal interface IReceiptParsingService
    {
        Receipt ParseReceipt(RazorReceiptResponse receiptResponse, ReceiptType receiptType, bool mandatory, int receiptWidth);
        Receipt ParseReportReceipt(RazorReportResponse reportResponse, ReceiptType receiptType, int receiptWidth);
    }
}
