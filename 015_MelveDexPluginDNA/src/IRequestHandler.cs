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
        /// The void is typed like the purchase and refund builders; the last-transaction request
        /// returns object.
        /// </summary>
        TransactionRequest CreateVoidRequest(VoidRequest voidRequest);

        object CreateGetLastTransactionRequest();
        
        /// <summary>
        /// Uti is given apart from the request object and may identify the transaction in the call.
        /// </summary>
        RestRequest CreateRestRequest(TransactionRequest requestObject, Method method, string uti);

        IRestClient CreateRestClient();
    }
}
