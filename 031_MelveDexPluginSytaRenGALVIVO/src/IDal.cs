/*
 * Declares the HTTP exchange layer with the terminal. Each call takes a RestSharp client and a
 * prepared RestRequest, and returns a typed response (transaction start, result, confirmation or
 * closing report) or the raw IRestResponse.
 */
using MelveDex.Plugin.SytaRen.GALVIVO.Responses;
using System.Threading.Tasks;
using RestSharp;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal interface IDal
    {
        Task<StartTransaction> SendAndReceiveAsync(IRestClient client, RestRequest restRequest);

        /// <summary>The terminal's id of the last transaction started, for the last-transaction recall.</summary>
        string LastTransactionId { get; }

        Task<ResultResponse> GetResponseAsync(IRestClient client, RestRequest restRequest);

        /// <summary>
        /// Unlike the other members, Poll takes the request before the client and yields no
        /// response object.
        /// </summary>
        Task Poll(RestRequest restRequest, IRestClient client);

        Task<ConfirmResponse> GetConfirmAsync(IRestClient client, RestRequest restRequest);

        Task<ClosingResponse> GetReportResponseAsync(IRestClient client, RestRequest restRequest);

        Task<IRestResponse> ExecuteRequestAsync(IRestClient client, RestRequest restRequest);
    }
}
