/*
 * Declares checks on transaction identifiers and on refund and void requests.
 */
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.NETSingapore
{
    interface IValidation
    {
        void ValidateTransactionId(BaseRequest baseRequest);
        void ValidateRefundRequest(RefundRequest refundRequest);
        void ValidateVoidRequest(VoidRequest voidRequest);
    }
}
