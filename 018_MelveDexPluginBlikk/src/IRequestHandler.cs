/*
 * Turns a domain PurchaseRequest into the API's PaymentRequest, and a transaction id plus a
 * message into a CancelRequest.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Blikk.Requests;

namespace MelveDex.Plugin.Blikk
{
    internal interface IRequestHandler
    {
        PaymentRequest CreatePurchaseRequest(PurchaseRequest request);
        CancelRequest CreateCancelRequest(string id, string cancelMessage);
    }
}
