namespace MelveDex.Plugin.DNA
{
    using Domain.EFT;

    using Requests;

    using RestSharp;

    internal interface IRequestHandler
    {
        TransactionRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest);

        TransactionRequest CreateRefundRequest(RefundRequest refundRequest);

        /// <summary>
        /// Void and last-transaction requests return object, unlike the typed purchase and refund
        /// builders.
        /// </summary>
        object CreateVoidRequest(VoidRequest voidRequest);

        object CreateGetLastTransactionRequest();
        
        /// <summary>
        /// Uti is given apart from the request object and may identify the transaction in the call.
        /// </summary>
        RestRequest CreateRestRequest(TransactionRequest requestObject, Method method, string uti);

        IRestClient CreateRestClient();
    }
}
