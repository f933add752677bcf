using MelveDex.Domain.EFT;
using MelveDex.Plugin.RapydCloudLink.Requests;
using MelveDex.Plugin.RapydCloudLink.Services;

namespace MelveDex.Plugin.RapydCloudLink
{
    internal interface IRequestHandler
    {
        /// <summary>
        /// This method creates and returns the purchase request
        /// </summary>
        /// <param name="purchaseRequest"></param>
        /// <param name="deviceToken"></param>
        /// <returns></returns>
        TransactionRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest, string deviceToken);

        /// <summary>
        /// This method creates the Refund request
        /// </summary>
        /// <param name="refundRequest"></param>
        /// <param name="deviceToken"></param>
        /// <returns></returns>
        TransactionRequest CreateRefundRequest(RefundRequest refundRequest, string deviceToken);

        /// <summary>
        /// This method creates the void request
        /// </summary>
        /// <param name="voidRequest"></param>
        /// <param name="deviceToken"></param>
        /// <returns></returns>
        TransactionRequest CreateVoidRequest(VoidRequest voidRequest, string deviceToken);

        /// <summary>
        /// cretae the query object
        /// </summary>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        QueryOrder CreateQueryObject(string transactionId);

        /// <summary>
        /// Builds a cancel for the transaction saved under the given correlation id; the type says
        /// which kind is cancelled.
        /// </summary>
        TransactionRequest CreateCancelRequest(string deviceToken, string correlationId, TransactionType transactionType);
    }
}
