/*
 * Data-access contract: untyped send and receive, one REST exchange returning the raw response,
 * and a polling REST exchange that yields TransactionDetails.
 */
namespace MelveDex.Plugin.DNA
{
    using System.Threading.Tasks;

    using RestSharp;

    using Responses;

    internal interface IDal
    {
        Task SendAsync(object requestObject);

        Task<object> ReceiveAsync();

        Task<IRestResponse> SendAndReceiveAsync(IRestClient client, RestRequest restRequest);

        Task<TransactionDetails> PollAndGetResponseAsync(IRestClient client, RestRequest restRequest);
    }
}
