/*
 * Declares the pieces the EFT service is built from. A request handler turns domain requests into
 * generated contract request types, a data-access layer sends them, and a response handler turns
 * the replies back into domain responses. The data-access and service-wrapper interfaces declare
 * the same six calls with identical types. The enquiry and report handler methods take the store
 * service in place of a domain request.
 */
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Apex
{
    /// <summary>
    /// Each call uses the types of one contract operation: purchase uses the Sale request and
    /// response, and the settlement call uses SettlementWithTotals, which the Z report path relies
    /// on.
    /// </summary>
    internal interface IDal
    {
        Task<EcrComInterface.SaleResponse> PurchaseAsync(EcrComInterface.SaleRequest saleRequest);
        Task<EcrComInterface.RefundResponse> RefundAsync(EcrComInterface.RefundRequest refundRequest);
        Task<EcrComInterface.VoidResponse> VoidAsync(EcrComInterface.VoidRequest voidRequest);
        Task<EcrComInterface.EnquiryResponse> EnquiryAsync(EcrComInterface.EnquiryRequest enquiryRequest);
        Task<EcrComInterface.SettlementWithTotalsResponse> SettlementWithTotalsAsync(EcrComInterface.SettlementRequest settlementRequest);
        Task<EcrComInterface.AuditReportResponse> SummaryReportAsync(EcrComInterface.AuditReportRequest auditReportRequest);
    }

    internal interface IPluginLogger{
        void SetLogService(ILogService logService);
        void Log(LoggingLevel loggingLevel, string message);
        MelveDex.Core.Logger GetLogHandle();
    }

    /// <summary>
    /// Each Create method returns the contract request type for its operation; the three that take
    /// only the store service get no domain request, so that service is their only caller-supplied
    /// input.
    /// </summary>
    internal interface IRequestHandler
    {
        EcrComInterface.SaleRequest CreatePurchaseRequest(PurchaseRequest purchaseRequest);
        EcrComInterface.RefundRequest CreateRefundRequest(RefundRequest refundRequest);
        EcrComInterface.VoidRequest CreateVoidRequest(VoidRequest voidRequest);
        EcrComInterface.EnquiryRequest CreateGetLastTransactionRequest(IStoreService storeService);
        EcrComInterface.SettlementRequest CreateZReportRequest(IStoreService storeService);
        EcrComInterface.AuditReportRequest CreateXReportRequest(IStoreService storeService);
    }

    /// <summary>
    /// The purchase, refund and void handlers get the original domain request along with the reply,
    /// while the enquiry and report handlers get the store service instead.
    /// </summary>
    internal interface IResponseHandler
    {
        TransactionResponse ProcessPurchaseResponse(EcrComInterface.SaleResponse response, PurchaseRequest purchaseRequest);
        TransactionResponse ProcessRefundResponse(EcrComInterface.RefundResponse response, RefundRequest refundRequest);
        TransactionResponse ProcessVoidResponse(EcrComInterface.VoidResponse response, VoidRequest voidRequest);
        TransactionResponse ProcessGetLastTransactionResponse(EcrComInterface.EnquiryResponse responseObject, IStoreService storeService);
        ReportResponse ProcessSettlementResponse(EcrComInterface.SettlementWithTotalsResponse responseObject, IStoreService storeService);
        ReportResponse ProcessAuditReportResponse(EcrComInterface.AuditReportResponse response, IStoreService storeService);
    }

    /// <summary>
    /// Matches IDal call for call, with the same parameter and return types.
    /// </summary>
    internal interface IServiceWrapper
    {
        Task<EcrComInterface.SaleResponse> PurchaseAsync(EcrComInterface.SaleRequest salesRequest);
        Task<EcrComInterface.RefundResponse> RefundAsync(EcrComInterface.RefundRequest refundRequest);
        Task<EcrComInterface.VoidResponse> VoidAsync(EcrComInterface.VoidRequest voidRequest);
        Task<EcrComInterface.EnquiryResponse> EnquiryAsync(EcrComInterface.EnquiryRequest enquiryRequest);
        Task<EcrComInterface.SettlementWithTotalsResponse> SettlementWithTotalsAsync(EcrComInterface.SettlementRequest settlementRequest);
        Task<EcrComInterface.AuditReportResponse> SummaryReportAsync(EcrComInterface.AuditReportRequest auditReportRequest);
    }
}
