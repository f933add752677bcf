/*
 * Turns service replies into the plugin's own types in two stages. Parse methods deserialise an
 * IRestResponse into InitiateResponse, QueryResponse or TokenResponse, and Process methods map a
 * reply, usually together with the originating EFT request, into a TransactionResponse.
 * CheckIfAccepted reduces an initiation reply to a yes or no, and HandleError builds a
 * TransactionResponse from the sent request, the original request and the initiation reply, and is
 * also handed the IStoreService.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RapydCloudLink.Requests;
using MelveDex.Plugin.RapydCloudLink.Responses;
using MelveDex.Plugin.RapydCloudLink.Services;
using RestSharp;

namespace MelveDex.Plugin.RapydCloudLink
{
    internal interface IResponseHandler
    {
        bool CheckIfAccepted(IRestResponse initiateResponse);

        /// <summary>
        /// This method receives the purchase response object,parses it to a transaction response
        /// </summary>
        /// <param name="responseObject"></param>
        /// <param name="purchaseRequest"></param>
        /// <returns></returns>
        TransactionResponse ProcessPurchaseResponse(object responseObject, PurchaseRequest purchaseRequest);

        TransactionResponse ProcessRefundResponse(object responseObject, RefundRequest refundRequest);

        TransactionResponse ProcessVoidResponse(object responseObject, VoidRequest voidRequest);

        /// <summary>
        /// Unlike the purchase, refund and void variants, this takes no originating request, only
        /// the reply object.
        /// </summary>
        TransactionResponse ProcessGetLastTransactionResponse(object responseObject);

        /// <summary>
        /// Needs the transaction type and base request besides the poll result, because a
        /// QueryResponse carries no transaction type of its own.
        /// </summary>
        TransactionResponse ProcessPollResults(QueryResponse pollResponse, TransactionType transactionType, BaseRequest baseRequest);

        QueryResponse ParseQueryResponse(IRestResponse queryResponse);

        InitiateResponse ParseInitiateResponse(IRestResponse initiateResponse);

        TokenResponse ParseTokenResponse(IRestResponse tokenResponse);

        TransactionResponse HandleError(TransactionRequest transactionRequest, BaseRequest baseRequest, InitiateResponse initiateResponse, IStoreService storeService);

        /// <summary>
        /// This method handles the cancel transaction request
        /// </summary>
        /// <param name="requestResponse"></param>
        /// <returns></returns>
        TransactionResponse ProcessCancelResponse(IRestResponse requestResponse);
    }
}
