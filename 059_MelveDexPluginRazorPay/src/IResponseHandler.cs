/*
 * Turns parsed responses into domain results. The purchase, refund and void methods each take the
 * parsed response, the customer and merchant receipt responses, and the originating request. The
 * last-transaction method takes RecoveryTransactionData in place of a request, and the report
 * method takes only the report response and returns a ReportResponse.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RazorPay.Models;
using MelveDex.Plugin.RazorPay.Models.Responses;

namespace MelveDex.Plugin.RazorPay
{
    internal interface IResponseHandler
    {
        TransactionResponse ProcessPurchaseResponse(RazorStatusResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, PurchaseRequest purchaseRequest);
        TransactionResponse ProcessRefundResponse(RazorRefundResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, RefundRequest refundRequest);
        TransactionResponse ProcessVoidResponse(RazorVoidResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, VoidRequest voidRequest);
        TransactionResponse ProcessGetLastTransactionResponse(RazorGetLastTransResponse response, RazorReceiptResponse customerReceiptResponse, RazorReceiptResponse merchantReceiptResponse, RecoveryTransactionData recoveryTransactionData);
        ReportResponse ProcessReportResponse(RazorReportResponse response);
    }
}
