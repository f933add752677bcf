/*
 * Network layer contract that posts payment and cancel requests and returns raw RestSharp
 * responses. It also polls a payment id for a parsed PaymentResponse and raises progress events.
 */
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Blikk.COM.Responses;
using MelveDex.Plugin.Blikk.Requests;
using RestSharp;

namespace MelveDex.Plugin.Blikk
{
    internal interface IDAL
    {
        Task<IRestResponse> PostPaymentRequest(PaymentRequest paymentRequest);
        Task<IRestResponse> PostCancelRequest(CancelRequest cancelRequest);
        Task<PaymentResponse> PollPaymentResult(PaymentId pollRequest);
        
        event EFTProgressUpdate ProgressUpdateEvent;
    }
}
