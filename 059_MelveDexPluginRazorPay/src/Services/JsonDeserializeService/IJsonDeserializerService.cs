/*
 * Parses raw response bodies into typed response models, one method per response type.
 */
using MelveDex.Plugin.RazorPay.Models.Responses;

namespace MelveDex.Plugin.RazorPay.Services.JsonDeserializeService
{
    internal interface IJsonDeserializerService
    {
        RazorStartPayResponse DeserializeRazorStartPayResponse(string responseBody);
        RazorRefundResponse DeserializeRazorRefundResponse(string responseBody);
        RazorVoidResponse DeserializeRazorVoidResponse(string responseBody);
        RazorGetLastTransResponse DeserializeRazorGetLastTransResponse(string responseBody);
        RazorReceiptResponse DeserializeRazorReceiptResponse(string responseBody);
        RazorReportResponse DeserializeRazorReportResponse(string responseBody);
        /// <summary>
        /// The cancel and status methods also report through out flags whether the transaction can
        /// still be canceled or has completed, so callers get both at once.
        /// </summary>
        RazorCancelResponse DeserializeRazorCancelResponse(string responseBody,out bool transactionCanBeCanceled);
        RazorStatusResponse DeserializeRazorStatusResponse(string responseBody, out bool transactionCompleted);
    }
}
