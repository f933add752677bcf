using EcrComInterface;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Apex
{
    class ServiceWrapper : IServiceWrapper
    {
        private EcrComInterfaceClient _interfaceClient;

        public ServiceWrapper(MelveDex.Domain.ISettingsService settingService)
        {
            _interfaceClient = new EcrComInterfaceClient(EcrComInterfaceClient.EndpointConfiguration.BasicHttpsBinding_IEcrComInterface, settingService.GetValueString(SettingType.Endpoint));
            _interfaceClient.Endpoint.Binding.SendTimeout = TimeSpan.FromSeconds(settingService.GetValueInt(SettingType.TimeoutValue));

            var disableValidation = settingService.GetValueBool(SettingType.SkipAuthorization);
            if (disableValidation)
            {
                ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) => true;
            }
        }

        public async Task<SaleResponse> PurchaseAsync(SaleRequest salesRequest)
        {
            return await _interfaceClient.SaleAsync(salesRequest);
        }

        public async Task<RefundResponse> RefundAsync(RefundRequest refundRequest)
        {
            return await _interfaceClient.RefundAsync(refundRequest);
        }

        public async Task<VoidResponse> VoidAsync(VoidRequest voidRequest)
        {
            return await _interfaceClient.VoidAsync(voidRequest);
        }

        public async Task<EnquiryResponse> EnquiryAsync(EnquiryRequest enquiryRequest)
        {
            return await _interfaceClient.EnquiryByRefAsync(enquiryRequest);
        }

        public async Task<SettlementWithTotalsResponse> SettlementWithTotalsAsync(SettlementRequest settlementRequest)
        {
            return await _interfaceClient.SettlementWithTotalsAsync(settlementRequest);
        }

        public async Task<AuditReportResponse> SummaryReportAsync(AuditReportRequest auditReportRequest)
        {
            return await _interfaceClient.SummaryReportAsync(auditReportRequest);
        }
    }
}
