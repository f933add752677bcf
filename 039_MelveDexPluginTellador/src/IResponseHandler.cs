/*
 * Declares conversions of terminal response models into TransactionResponse, pairing purchase,
 * refund and void responses with their originating requests.
 */
namespace MelveDex.Plugin.Tellador
{
    using MelveDex.Domain.EFT;
    using Services;
    using TelreVia.Models;

    internal interface IResponseHandler
    {
        TransactionResponse ProcessPurchaseResponse(PaymentResponseVm responseObject, PurchaseRequest purchaseRequest);

        TransactionResponse ProcessRefundResponse(RefundResponseVm responseObject, RefundRequest refundRequest);

        TransactionResponse ProcessVoidResponse(VoidResponseVm responseObject, VoidRequest voidRequest);

        /// <summary>
        /// Inquiry responses are paired with the stored StoreData rather than a request.
        /// </summary>
        TransactionResponse ProcessPaymentInquiryResponse(PaymentInquiryResponseVm responseObject, StoreData lastTransaction);
    }
}
