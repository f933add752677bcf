namespace MelveDex.Plugin.Tellador
{
    using MelveDex.Domain.EFT;

    internal interface IRequestHandler
    {
        /// <summary>
        /// Each method maps a point-of-sale request into one Tellador request for the matching
        /// terminal call.
        /// </summary>
        TelladorRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest);

        TelladorRequest CreateRefundRequest(RefundRequest refundRequest);

        TelladorRequest CreateVoidRequest(VoidRequest voidRequest);

        /// <summary>
        /// Looks up a previous transaction by its stored transaction and order ids.
        /// </summary>
        TelladorRequest CreateGetLastTransactionRequest(string transactionId, string orderId);

        TelladorRequest CreateGetTransactionRequest(TransactionIdentification transactionIdentification);
    }
}
