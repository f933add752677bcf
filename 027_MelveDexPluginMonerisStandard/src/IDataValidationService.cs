/*
 * Declares the checks around a payment call: request data, with an overload for finalizing a
 * pre-authorization, the completion amount, gift card purchase, refund and void arguments, and a
 * bool check of a ValidateResponse. Two members build an EngineException from error or response
 * codes for the caller.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Moneris.Standard
{
    internal interface IDataValidationService
    {
        void VerifyRequestData(BaseRequest request);
        void VerifyRequestData(FinalizePreAuthRequest request);
        void VerifyPreAuthCompletionAmount(decimal amount, string paramName, bool isRequired = false);
        EngineException ThrowTransactionException(string errorCode);
        EngineException ThrowValidationException(string responseCode, string message);
        bool ValidateReponse(ValidateResponse validateResponse);

        void VerifyGiftCardPurchase(string transactionId, decimal totalAmount);
        void VerifyGiftCardRefund(string transactionId, string referenceNumber, decimal totalAmount);
        void VerifyGiftCardVoid(string transactionId, string eftTransactionId);
    }
}
