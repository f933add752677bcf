/*
 * Declares validation for the payment flows. There are overloads for base, finalize, purchase and
 * refund requests, plus checks of response data, original transaction identifiers and whether
 * webhooks are enabled.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Switch.Services
{
    public interface IValidationService
    {
        TransactionResponse ValidateResponseData(TransactionResponse response, BaseRequest request);

        void ValidateRequestData(BaseRequest baseRequest);

        void ValidateRequestData(FinalizePreAuthRequest finalizePreAuthRequest);

        void ValidateRequestData(PurchaseRequest purchaseRequest);

        void ValidateRequestData(RefundRequest refundRequest);

        void ValidateOriginalEFTTransactionId(TransactionIdentification originalIds);

        void ThrowErrorIfWebhookNotEnabled(string operationName);
    }
}
