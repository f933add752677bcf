using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace EcrComInterface
{
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [ServiceContract(ConfigurationName = "EcrComInterface.IEcrComInterface")]
    public interface IEcrComInterface
    {
        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/Sale", ReplyAction = "http://tempuri.org/IEcrComInterface/SaleResponse")]
        Task<SaleResponse> SaleAsync(SaleRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/Void", ReplyAction = "http://tempuri.org/IEcrComInterface/VoidResponse")]
        Task<VoidResponse> VoidAsync(VoidRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/PreAuthCompletion", ReplyAction = "http://tempuri.org/IEcrComInterface/PreAuthCompletionResponse")]
        Task<PreAuthCompletionResponse> PreAuthCompletionAsync(PreAuthCompletionRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/Settlement", ReplyAction = "http://tempuri.org/IEcrComInterface/SettlementResponse")]
        Task<SettlementResponse> SettlementAsync(SettlementRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/SettlementWithTotals", ReplyAction = "http://tempuri.org/IEcrComInterface/SettlementWithTotalsResponse")]
        Task<SettlementWithTotalsResponse> SettlementWithTotalsAsync(SettlementRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/SummaryReport", ReplyAction = "http://tempuri.org/IEcrComInterface/SummaryReportResponse")]
        Task<AuditReportResponse> SummaryReportAsync(AuditReportRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/RequestCancellation", ReplyAction = "http://tempuri.org/IEcrComInterface/RequestCancellationResponse")]
        Task<CancelResponse> RequestCancellationAsync(CancelRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/Enquiry", ReplyAction = "http://tempuri.org/IEcrComInterface/EnquiryResponse")]
        Task<EnquiryResponse> EnquiryAsync(EnquiryRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/EnquiryByRef", ReplyAction = "http://tempuri.org/IEcrComInterface/EnquiryByRefResponse")]
        Task<EnquiryResponse> EnquiryByRefAsync(EnquiryRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/SaleQR", ReplyAction = "http://tempuri.org/IEcrComInterface/SaleQRResponse")]
        Task<SaleQRResponse> SaleQRAsync(SaleQRRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/CashQR", ReplyAction = "http://tempuri.org/IEcrComInterface/CashQRResponse")]
        Task<CashQRResponse> CashQRAsync(CashQRRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/CashOut", ReplyAction = "http://tempuri.org/IEcrComInterface/CashOutResponse")]
        Task<CashOutResponse> CashOutAsync(CashOutRequest webReq);

        [OperationContract(Action = "http://tempuri.org/IEcrComInterface/Refund", ReplyAction = "http://tempuri.org/IEcrComInterface/RefundResponse")]
        Task<RefundResponse> RefundAsync(RefundRequest webReq);
    }

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [DataContract(Name = "Enums.WebCallStatus", Namespace = "http://schemas.datacontract.org/2004/07/Apex.Ecr.Entities")]
    public enum EnumsWebCallStatus : int
    {
        [EnumMember]
        Success = 0,

        [EnumMember]
        Pending = 10,

        [EnumMember]
        Faild = 99,
    }
}
