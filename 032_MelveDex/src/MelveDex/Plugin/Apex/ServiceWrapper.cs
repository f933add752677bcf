/*
 * Builds one WCF client from the plugin settings and forwards each terminal operation to it,
 * returning the service's response objects as they come. The endpoint, binding choice, send
 * timeout and certificate options are all fixed in the constructor, so the same client serves
 * every call for the wrapper's lifetime.
 */
using EcrComInterface;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel.Security;
using System.Threading.Tasks;

namespace MelveDex.Plugin.Apex
{
    class ServiceWrapper : IServiceWrapper
    {
        private EcrComInterfaceClient _interfaceClient;

        public ServiceWrapper(MelveDex.Domain.ISettingsService settingService)
        {
            // The binding follows the endpoint's scheme: https gets transport security, http (a local stand-in) none.
            var binding = settingService.GetValueString(SettingType.Endpoint).StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? EcrComInterfaceClient.EndpointConfiguration.BasicHttpBinding_IEcrComInterface : EcrComInterfaceClient.EndpointConfiguration.BasicHttpsBinding_IEcrComInterface;
            _interfaceClient = new EcrComInterfaceClient(binding, settingService.GetValueString(SettingType.Endpoint));
            // The same TimeoutValue setting that Dal multiplies by 1000 is read as seconds here,
            // so a value of 30 gives a 30-second send timeout.
            _interfaceClient.Endpoint.Binding.SendTimeout = TimeSpan.FromSeconds(settingService.GetValueInt(SettingType.TimeoutValue));

            var disableValidation = settingService.GetValueBool(SettingType.SkipAuthorization);
            if (disableValidation)
            {
                _interfaceClient.ClientCredentials.ServiceCertificate.SslCertificateAuthentication = new X509ServiceCertificateAuthentication
                {
                    CertificateValidationMode = X509CertificateValidationMode.None,
                    RevocationMode = X509RevocationMode.NoCheck
                };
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
            // Enquiry goes to the service's EnquiryByRef operation; the client's plain
            // EnquiryAsync is not used.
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
