/*
 * Builds the request body string for each call: purchase, refund and void from their domain
 * requests, status and cancel from the current transaction id, last transaction by id, receipt by
 * URL and copy flag, and report with no input.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.RazorPay
{
    internal interface IRequestHandler
    {
        string CreatePurchaseRequest(PurchaseRequest purchaseRequest);
        string CreateRefundRequest(RefundRequest purchaseRequest);
        string CreateVoidRequest(VoidRequest purchaseRequest);
        string CreateStatusRequest(string currentTransactionId);
        string CreateCancelRequest(string currentTransactionId);
        string CreateGetLastTransactionRequest(string transactionId);
        string CreateGetReceiptRequest(string receiptUrl, bool isMerchantCopy);
        string CreateGetReportRequest();
    }
}
