/*
 * Converts protocol responses into domain results. Card service responses become
 * TransactionResponse objects, and purchase, refund and void processing is also given the original
 * request. A ServiceResponse becomes a ReportResponse.
 */
using MelveDex.Domain.EFT;
using MelveDex.Plugin.RenbeNor.Contracts;
using System.Collections.Generic;

namespace MelveDex.Plugin.RenbeNor.ResponseHandler
{
    internal interface IResponseHandler
    {
        TransactionResponse ProcessPurchaseResponse(CardServiceResponse responseObject, PurchaseRequest purchaseRequest);
        TransactionResponse ProcessRefundResponse(CardServiceResponse responseObject, RefundRequest refundRequest);
        TransactionResponse ProcessVoidResponse(CardServiceResponse responseObject, VoidRequest voidRequest);
        TransactionResponse ProcessGetLastTransactionResponse(CardServiceResponse responseObject);
        TransactionResponse ProcessVerificationRequiredResponse(CardServiceResponse response);
        /// <summary>
        /// Returns a DeviceResponse built from the given one plus the verification list.
        /// </summary>
        DeviceResponse CreateVerificationResponse(DeviceResponse deviceResponse, List<Verification> verifications);
        ReportResponse ProcessZReportResponse(ServiceResponse response);
    }
}
