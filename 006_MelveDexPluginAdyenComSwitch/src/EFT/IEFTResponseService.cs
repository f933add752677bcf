/*
 * Declares how terminal responses become transaction responses for payments, status queries and
 * refunds. It also declares a check on whether a referenced refund request succeeded.
 */
using Adyen.Model.Notification;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.EFT
{
    internal interface IEFTResponseService
    {
        TransactionResponse ConstructTransactionResponse(SaleToPOIResponse adyenResponse, MelveDex.Domain.EFT.TransactionType type, BaseRequest baseRequest);
        /// <summary>
        /// This overload builds the result from a notification item. It also receives the initial
        /// terminal response and the original request.
        /// </summary>
        TransactionResponse ConstructTransactionResponse(NotificationRequestItem notificationRequestItem, SaleToPOIResponse initialResponse, MelveDex.Domain.EFT.TransactionType type, BaseRequest baseRequest);
        TransactionResponse ConstructStatusResponse(SaleToPOIResponse adyenResponse);
        /// <summary>
        /// Builds a response for a referenced refund that timed out, using the original request and
        /// the initial terminal response.
        /// </summary>
        TransactionResponse ConstructTimedOutReferencedRefundResponse(BaseRequest baseRequest, SaleToPOIResponse initialResponse, MelveDex.Domain.EFT.TransactionType transactionType);
        bool IsReferencedRefundRequestSuccessful(SaleToPOIResponse adyenResponse);
    }
}
