/*
 * Declares builders for the terminal's request bodies, made from domain EFT requests or from ids
 * and flags. It also declares factories for RestRequest and IRestClient. CreateRestRequest wraps
 * any built body with a url and an HTTP method, and its result matches what IDal members take.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.SytaRen.GALVIVO.Requests;
using RestSharp;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IRequestHandler
    {
        TransactionRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest);

        TransactionRequest CreateRefundRequest(RefundRequest refundRequest);

        ReverseRequest CreateVoidRequest(VoidRequest voidRequest);

        ResultOrStatusRequest CreateResultOrStatusRequest(string transactionId, string secureString);

        ConfirmRequest CreateConfirmRequest(string secureString, string transactionId, bool confirm);

        PreAuthCompleteRequest CreateFinalizePreAuthRequest(FinalizePreAuthRequest finalizePreAuthRequest);

        /// <summary>
        /// The increment body is built from a PurchaseRequest, not from a separate domain type.
        /// </summary>
        PreAuthIncrementRequest CreateIncrementPreAuthRequest(PurchaseRequest purchaseRequest);

        /// <summary>
        /// Returns object rather than a typed body, so callers get no compile-time shape.
        /// </summary>
        object CreateGetLastTransactionRequest();

        RestRequest CreateRestRequest<T>(T request, string url, Method method);

        IRestClient CreateRestClient();

        ClosingRequest CreateZreport();
    }
}
