/*
 * Declares builders of terminal requests for refund, payment, void, cancel and transaction lookup.
 * It also declares a test for whether a refund is referenced and a guard that throws when webhooks
 * are not enabled.
 */
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT
{
    internal interface IEftRequestService
    {
        SaleToPOIRequest ConstructRefundRequest(RefundRequest requestData);
        SaleToPOIRequest ConstructPaymentRequest(PurchaseRequest purchaseRequest);
        SaleToPOIRequest ConstructVoidRequest(VoidRequest requestData);
        /// <summary>
        /// Takes the service identifier of the earlier request rather than a domain request.
        /// </summary>
        SaleToPOIRequest ConstructCancelRequest(string lastServiceId);
        SaleToPOIRequest ConstructGetTransactionRequest();
        bool IsReferencedRefundRequest(RefundRequest refundRequest);
        void ThrowExceptionIfWebhooksNotEnabled(string transactionType);
    }
}
