/*
 * Parses raw RestSharp responses into a PaymentId after a payment is started, or into a
 * PaymentResponse after polling. It then maps a PaymentResponse and its originating request into
 * the domain TransactionResponse.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Blikk.COM.Responses;
using Newtonsoft.Json;
using RestSharp;

namespace MelveDex.Plugin.Blikk
{
    using MelveDex.Domain;
    using Newtonsoft.Json.Linq;

    internal interface IResponseHandler
    {
        PaymentId ProcessInitiatePaymentResponse(IRestResponse requestResponse);
        PaymentResponse ProcessPollResponse(IRestResponse requestResponse);
        TransactionResponse ProcessTransactionResponse(PaymentResponse response, BaseRequest baseRequest);
    }
}
