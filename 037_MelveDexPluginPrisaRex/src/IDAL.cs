/*
 * Declares the HTTP layer contract: the post methods send a request body and return the raw
 * RestSharp IRestResponse, while PollTransactionResult yields an already parsed
 * Responses.QueryOrder. Unqualified QueryOrder here means the request type through the alias.
 */
using System.Threading.Tasks;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.PrisaRex.Requests;
using RestSharp;
using QueryOrder = MelveDex.Plugin.PrisaRex.Requests.QueryOrder;

namespace MelveDex.Plugin.PrisaRex
{
    using MelveDex.Plugin.PrisaRex.Services;

    internal interface IDAL
    {
        event EFTPublishProgress DalProgressUpdate;
        Task<IRestResponse> PostTransactionRequestAsync(StartTransaction requestBody);
        Task<IRestResponse> PostQueryOrderRequestAsync(QueryOrder requestBody, bool logQuery = true, bool logRequest = true);
        Task<IRestResponse> PostReportRequestAsync(Report requestBody);
        Task<IRestResponse> MakePostRequest(IPrisaRexBaseRequest requestBody, bool logRequest = true);
        Task<Responses.QueryOrder> PollTransactionResult(string transactionNumber, TransactionType type, QueryOrder queryOrder);
    }
}
