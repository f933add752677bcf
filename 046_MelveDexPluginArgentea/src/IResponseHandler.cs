/*
 * Turns a raw reply string into a domain result: transaction operations return a
 * TransactionResponse and the X and Z reports return a ReportResponse; purchase, refund and void
 * also receive their originating request.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Argentea
{
    internal interface IResponseHandler
    {
        TransactionResponse ProcessPurchaseResponse(string cMsg, PurchaseRequest purchaseRequest);
        TransactionResponse ProcessRefundResponse(string cMsg, RefundRequest refundRequest);
        TransactionResponse ProcessVoidResponse(string cMsg, VoidRequest voidRequest);
        TransactionResponse ProcessGetLastTransResponse(string cMsg);
        ReportResponse ProcessZReportAsyncResponse(string cMsg);
        ReportResponse ProcessXReportAsyncResponse(string cMsg);
    }
}
