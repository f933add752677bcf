/*
 * Declares the builders for outgoing requests: a login request; transaction requests for purchase,
 * refund, void and last-transaction lookup; and interaction requests for acknowledgment and
 * display. Several builders take the store service so they can read saved data. The two question
 * methods return text to show a user, built from a response or from a print message.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.Nepting.Interaction;
using MelveDex.Plugin.Nepting.Requests;
using MelveDex.Plugin.Nepting.Responses;
using MelveDex.Plugin.Nepting.Services;

namespace MelveDex.Plugin.Nepting
{
    internal interface IRequestHandler
    {
        LoginRequest CreateLoginRequest();
        TransactionRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest, IStoreService storeService);
        TransactionRequest CreateRefundRequest(RefundRequest refundRequest, IStoreService storeService);
        TransactionRequest CreateVoidRequest(VoidRequest voidRequest, IStoreService storeService);
        TransactionRequest CreateGetLastTransactionRequest();
        InteractionRequest CreateAcknowledgeRequest(Answer answer, IStoreService _storeService);
        InteractionRequest CreateDisplayRequest();
        string CreateQuestion(NeptingResponse response);
        string CreatePrintQuestion(string message);
    }
}
