/*
 * Declares the asynchronous calls the plugin makes to the cloud terminal service. Registration,
 * sale, refund, void, pre-auth, cancel and the generic POST return the raw RestSharp response for
 * the caller to inspect, while token fetching yields a plain string and polling yields an already
 * deserialised QueryResponse.
 */
using System.Threading.Tasks;
using RestSharp;
using MelveDex.Plugin.RapydCloudLink.Requests;
using MelveDex.Plugin.RapydCloudLink.Responses;

namespace MelveDex.Plugin.RapydCloudLink
{
    internal interface IDAL
    {
        Task<IRestResponse> RegisterTerminal();
        Task<string> FetchDeviceToken();

        Task<IRestResponse> SendSaleRequest(TransactionRequest request);

        Task<IRestResponse> SendRefundRequest(TransactionRequest request);

        Task<IRestResponse> SendVoidRequest(TransactionRequest request);

        Task<IRestResponse> SendPreAuthRequest(TransactionRequest request);

        Task<IRestResponse> MakePostRequest(ICloudLinkRequest transactionRequest, string endpoint="");

        Task<QueryResponse> PollTransactionResult(QueryOrder queryOrderObject);
        Task<IRestResponse> SendCancelRequest(TransactionRequest request);
    }
}
