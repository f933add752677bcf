namespace EcrComInterface {
    using System;
    using System.Diagnostics;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class EcrComInterfaceClient : System.ServiceModel.ClientBase<EcrComInterface.IEcrComInterface>, EcrComInterface.IEcrComInterface
    {
        
        public enum EndpointConfiguration
        {
            BasicHttpBinding_IEcrComInterface,
            BasicHttpsBinding_IEcrComInterface,
        }
        
        public EcrComInterfaceClient(EndpointConfiguration endpointConfiguration) : base(GetBindingForEndpoint(endpointConfiguration), GetEndpointAddress(endpointConfiguration))
        {
            base.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public EcrComInterfaceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : base(GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            base.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public EcrComInterfaceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : base(GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            base.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public EcrComInterfaceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.SaleResponse> SaleAsync(EcrComInterface.SaleRequest webReq)
        {
            return base.Channel.SaleAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.VoidResponse> VoidAsync(EcrComInterface.VoidRequest webReq)
        {
            return base.Channel.VoidAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.PreAuthCompletionResponse> PreAuthCompletionAsync(EcrComInterface.PreAuthCompletionRequest webReq)
        {
            return base.Channel.PreAuthCompletionAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.SettlementResponse> SettlementAsync(EcrComInterface.SettlementRequest webReq)
        {
            return base.Channel.SettlementAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.SettlementWithTotalsResponse> SettlementWithTotalsAsync(EcrComInterface.SettlementRequest webReq)
        {
            return base.Channel.SettlementWithTotalsAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.AuditReportResponse> SummaryReportAsync(EcrComInterface.AuditReportRequest webReq)
        {
            return base.Channel.SummaryReportAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.CancelResponse> RequestCancellationAsync(EcrComInterface.CancelRequest webReq)
        {
            return base.Channel.RequestCancellationAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.EnquiryResponse> EnquiryAsync(EcrComInterface.EnquiryRequest webReq)
        {
            return base.Channel.EnquiryAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.EnquiryResponse> EnquiryByRefAsync(EcrComInterface.EnquiryRequest webReq)
        {
            return base.Channel.EnquiryByRefAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.SaleQRResponse> SaleQRAsync(EcrComInterface.SaleQRRequest webReq)
        {
            return base.Channel.SaleQRAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.CashQRResponse> CashQRAsync(EcrComInterface.CashQRRequest webReq)
        {
            return base.Channel.CashQRAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.CashOutResponse> CashOutAsync(EcrComInterface.CashOutRequest webReq)
        {
            return base.Channel.CashOutAsync(webReq);
        }
        
        public System.Threading.Tasks.Task<EcrComInterface.RefundResponse> RefundAsync(EcrComInterface.RefundRequest webReq)
        {
            return base.Channel.RefundAsync(webReq);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IEcrComInterface))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpsBinding_IEcrComInterface))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IEcrComInterface))
            {
                return new System.ServiceModel.EndpointAddress("http://ecr-host.example/EcrWebInterface/EcrComInterface.svc");
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpsBinding_IEcrComInterface))
            {
                return new System.ServiceModel.EndpointAddress("https://203.0.113.10:6610/EcrWebInterface/EcrComInterface.svc");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
    }
}
