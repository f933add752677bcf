namespace ZalnoNex
{


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public partial class StandardIntegrationServiceClient : System.ServiceModel.ClientBase<IStandardIntegrationService>, IStandardIntegrationService
    {

        /// <summary>
        /// Implement this partial method to configure the service endpoint.
        /// </summary>
        /// <param name="serviceEndpoint">The endpoint to configure</param>
        /// <param name="clientCredentials">The client credentials</param>
        static partial void ConfigureEndpoint(System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, System.ServiceModel.Description.ClientCredentials clientCredentials);

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardIntegrationServiceClient"/> class.
        /// </summary>
        public StandardIntegrationServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(StandardIntegrationServiceClient.GetBindingForEndpoint(endpointConfiguration), StandardIntegrationServiceClient.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardIntegrationServiceClient"/> class.
        /// </summary>
        public StandardIntegrationServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(StandardIntegrationServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardIntegrationServiceClient"/> class.
        /// </summary>
        public StandardIntegrationServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(StandardIntegrationServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StandardIntegrationServiceClient"/> class.
        /// </summary>
        public StandardIntegrationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        public System.Threading.Tasks.Task<int> RetrieveStatusAsync()
        {
            return base.Channel.RetrieveStatusAsync();
        }

        public System.Threading.Tasks.Task<TransactionManager[]> RetrieveTransactionManagersAsync()
        {
            return base.Channel.RetrieveTransactionManagersAsync();
        }

        public System.Threading.Tasks.Task<TransactionManager> RetrieveTransactionManagerAsync(string id)
        {
            return base.Channel.RetrieveTransactionManagerAsync(id);
        }

        public System.Threading.Tasks.Task<TransactionManagerStatusDetails> RetrieveTransactionManagerStatusAsync(string transactionManagerId)
        {
            return base.Channel.RetrieveTransactionManagerStatusAsync(transactionManagerId);
        }

        public System.Threading.Tasks.Task<CardholderPaymentDeviceManager[]> RetrieveCardholderPaymentDeviceManagersAsync()
        {
            return base.Channel.RetrieveCardholderPaymentDeviceManagersAsync();
        }

        public System.Threading.Tasks.Task<CardholderPaymentDeviceManager> RetrieveCardholderPaymentDeviceManagerAsync(string id)
        {
            return base.Channel.RetrieveCardholderPaymentDeviceManagerAsync(id);
        }

        public System.Threading.Tasks.Task<CardholderPaymentDevice> RetrieveCardholderPaymentDeviceAsync(string cardholderPaymentDeviceManagerId, string id)
        {
            return base.Channel.RetrieveCardholderPaymentDeviceAsync(cardholderPaymentDeviceManagerId, id);
        }

        public System.Threading.Tasks.Task<CardholderPaymentDevice[]> RetrieveCardholderPaymentDevicesAsync(string cardholderPaymentDeviceManagerId)
        {
            return base.Channel.RetrieveCardholderPaymentDevicesAsync(cardholderPaymentDeviceManagerId);
        }

        public System.Threading.Tasks.Task PerformLogOnAsync(LogOnDetails logOnDetails)
        {
            return base.Channel.PerformLogOnAsync(logOnDetails);
        }

        public System.Threading.Tasks.Task PerformLogOffAsync()
        {
            return base.Channel.PerformLogOffAsync();
        }

        public System.Threading.Tasks.Task<System.Guid> StartTransactionAsync(TransactionDetails transactionDetails)
        {
            return base.Channel.StartTransactionAsync(transactionDetails);
        }

        public System.Threading.Tasks.Task CancelTransactionAsync(string id, CancelTransactionDetails cancelTransactionDetails)
        {
            return base.Channel.CancelTransactionAsync(id, cancelTransactionDetails);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeAcquirerIdAsync(int acquirerId)
        {
            return base.Channel.ProcessingDecisionMadeAcquirerIdAsync(acquirerId);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeCardAcceptorConnectivityToCardholderPaymentDevicesVerifiedAsync(bool retry)
        {
            return base.Channel.ProcessingDecisionMadeCardAcceptorConnectivityToCardholderPaymentDevicesVerifiedAsync(retry);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeVerifyTransactionSummaryStorageAvailabilityAsync()
        {
            return base.Channel.ProcessingDecisionMadeVerifyTransactionSummaryStorageAvailabilityAsync();
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeVerifyManagedServiceConnectivityAsync()
        {
            return base.Channel.ProcessingDecisionMadeVerifyManagedServiceConnectivityAsync();
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeCardholderSignatureVerificationAsync(bool signatureValid)
        {
            return base.Channel.ProcessingDecisionMadeCardholderSignatureVerificationAsync(signatureValid);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeAddressVerificationResultVerificationAsync(bool resultAccepted)
        {
            return base.Channel.ProcessingDecisionMadeAddressVerificationResultVerificationAsync(resultAccepted);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeBypassPersonalIdentificationNumberEntryAsync()
        {
            return base.Channel.ProcessingDecisionMadeBypassPersonalIdentificationNumberEntryAsync();
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeVoiceReferralAsync(VoiceReferralDetails voiceReferralDetails)
        {
            return base.Channel.ProcessingDecisionMadeVoiceReferralAsync(voiceReferralDetails);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadePaymentResultConfirmationAsync(bool resultAccepted)
        {
            return base.Channel.ProcessingDecisionMadePaymentResultConfirmationAsync(resultAccepted);
        }

        public System.Threading.Tasks.Task<string> StartPaymentAsync(string id, PaymentDetails paymentDetails)
        {
            return base.Channel.StartPaymentAsync(id, paymentDetails);
        }

        public System.Threading.Tasks.Task<Transaction> RetrieveTransactionAsync(string id)
        {
            return base.Channel.RetrieveTransactionAsync(id);
        }

        public System.Threading.Tasks.Task<Payment[]> RetrievePaymentsAsync(string transactionId)
        {
            return base.Channel.RetrievePaymentsAsync(transactionId);
        }

        public System.Threading.Tasks.Task<Payment> RetrievePaymentAsync(string transactionId, string id)
        {
            return base.Channel.RetrievePaymentAsync(transactionId, id);
        }

        public System.Threading.Tasks.Task<Transaction> RetrieveTransactionManagerTransactionAsync(string transactionManagerId, string id)
        {
            return base.Channel.RetrieveTransactionManagerTransactionAsync(transactionManagerId, id);
        }

        public System.Threading.Tasks.Task<Payment[]> RetrieveTransactionManagerPaymentsAsync(string transactionManagerId, string transactionId)
        {
            return base.Channel.RetrieveTransactionManagerPaymentsAsync(transactionManagerId, transactionId);
        }

        public System.Threading.Tasks.Task<Payment> RetrieveTransactionManagerPaymentAsync(string transactionManagerId, string transactionId, string id)
        {
            return base.Channel.RetrieveTransactionManagerPaymentAsync(transactionManagerId, transactionId, id);
        }

        public System.Threading.Tasks.Task<Currency[]> RetrieveCurrenciesAsync()
        {
            return base.Channel.RetrieveCurrenciesAsync();
        }

        public System.Threading.Tasks.Task<int> RetrieveRemainingLoggedOnIdleCountAsync()
        {
            return base.Channel.RetrieveRemainingLoggedOnIdleCountAsync();
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeCardholderElectronicReceiptDecisionAsync(ElectronicReceiptDetails electronicReceiptDetails)
        {
            return base.Channel.ProcessingDecisionMadeCardholderElectronicReceiptDecisionAsync(electronicReceiptDetails);
        }

        public System.Threading.Tasks.Task<UpdateManager[]> RetrieveUpdateManagersAsync()
        {
            return base.Channel.RetrieveUpdateManagersAsync();
        }

        public System.Threading.Tasks.Task<UpdateManager> RetrieveUpdateManagerAsync(string id)
        {
            return base.Channel.RetrieveUpdateManagerAsync(id);
        }

        public System.Threading.Tasks.Task<DownloadManager> RetrieveDownloadManagerAsync(string updateManagerId, string id)
        {
            return base.Channel.RetrieveDownloadManagerAsync(updateManagerId, id);
        }

        public System.Threading.Tasks.Task<DownloadManager[]> RetrieveDownloadManagersAsync(string updateManagerId)
        {
            return base.Channel.RetrieveDownloadManagersAsync(updateManagerId);
        }

        public System.Threading.Tasks.Task<TransactionStorageManager[]> RetrieveTransactionStorageManagersAsync()
        {
            return base.Channel.RetrieveTransactionStorageManagersAsync();
        }

        public System.Threading.Tasks.Task<TransactionStorageManager> RetrieveTransactionStorageManagerAsync(string id)
        {
            return base.Channel.RetrieveTransactionStorageManagerAsync(id);
        }

        public System.Threading.Tasks.Task StartUploadLogDataAsync(LogUploadDetails logUploadDetails)
        {
            return base.Channel.StartUploadLogDataAsync(logUploadDetails);
        }

        public System.Threading.Tasks.Task<LogUploadManager[]> RetrieveLogUploadManagersAsync()
        {
            return base.Channel.RetrieveLogUploadManagersAsync();
        }

        public System.Threading.Tasks.Task<LogUploadManager> RetrieveLogUploadManagerAsync(string id)
        {
            return base.Channel.RetrieveLogUploadManagerAsync(id);
        }

        public System.Threading.Tasks.Task StartStoredTransactionSubmissionAsync(StoredTransactionSubmissionDetails storedTransactionSubmissionDetails)
        {
            return base.Channel.StartStoredTransactionSubmissionAsync(storedTransactionSubmissionDetails);
        }

        public System.Threading.Tasks.Task<string> RetrieveProductVersionNumberAsync()
        {
            return base.Channel.RetrieveProductVersionNumberAsync();
        }

        public System.Threading.Tasks.Task StartInstallUpdateAsync(string id, InstallUpdateDetails installUpdateDetails)
        {
            return base.Channel.StartInstallUpdateAsync(id, installUpdateDetails);
        }

        public System.Threading.Tasks.Task<DepartmentCashbackRange[]> RetrieveDepartmentCashbackRangesAsync()
        {
            return base.Channel.RetrieveDepartmentCashbackRangesAsync();
        }

        public System.Threading.Tasks.Task<int[]> RetrieveAllowedAuthorizationTypesAsync()
        {
            return base.Channel.RetrieveAllowedAuthorizationTypesAsync();
        }

        public System.Threading.Tasks.Task<int[]> RetrieveAllowedCardholderEngagementMethodsAsync()
        {
            return base.Channel.RetrieveAllowedCardholderEngagementMethodsAsync();
        }

        public System.Threading.Tasks.Task<Department[]> RetrieveDepartmentsAsync()
        {
            return base.Channel.RetrieveDepartmentsAsync();
        }

        public System.Threading.Tasks.Task<ReportManager[]> RetrieveReportManagersAsync()
        {
            return base.Channel.RetrieveReportManagersAsync();
        }

        public System.Threading.Tasks.Task<ReportManager> RetrieveReportManagerAsync(string id)
        {
            return base.Channel.RetrieveReportManagerAsync(id);
        }

        public System.Threading.Tasks.Task StartGenerateReportAsync(string id, ReportDetails reportDetails)
        {
            return base.Channel.StartGenerateReportAsync(id, reportDetails);
        }

        public System.Threading.Tasks.Task<PrognosticManager[]> RetrievePrognosticManagersAsync()
        {
            return base.Channel.RetrievePrognosticManagersAsync();
        }

        public System.Threading.Tasks.Task<PrognosticManager> RetrievePrognosticManagerAsync(string id)
        {
            return base.Channel.RetrievePrognosticManagerAsync(id);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeProductInstallationAsync(bool installationTriggered)
        {
            return base.Channel.ProcessingDecisionMadeProductInstallationAsync(installationTriggered);
        }

        public System.Threading.Tasks.Task RequestTokenPaymentAsync(string id, RequestTokenPaymentDetails requestTokenPaymentDetails)
        {
            return base.Channel.RequestTokenPaymentAsync(id, requestTokenPaymentDetails);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeVendResultAsync(VendResultDetails vendResult)
        {
            return base.Channel.ProcessingDecisionMadeVendResultAsync(vendResult);
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadeExtendTimeoutAsync()
        {
            return base.Channel.ProcessingDecisionMadeExtendTimeoutAsync();
        }

        public System.Threading.Tasks.Task<UtilityManagerStatusDetails> RetrieveUtilityStatusAsync()
        {
            return base.Channel.RetrieveUtilityStatusAsync();
        }

        public System.Threading.Tasks.Task CardCaptureRequestAsync(CardCaptureDetails cardCaptureRequestDetails)
        {
            return base.Channel.CardCaptureRequestAsync(cardCaptureRequestDetails);
        }

        public System.Threading.Tasks.Task CancelCardCaptureRequestAsync(string cardCaptureId)
        {
            return base.Channel.CancelCardCaptureRequestAsync(cardCaptureId);
        }

        public System.Threading.Tasks.Task CheckForUpdatesAsync()
        {
            return base.Channel.CheckForUpdatesAsync();
        }

        public System.Threading.Tasks.Task ProcessingDecisionMadePrintingCompleteAsync()
        {
            return base.Channel.ProcessingDecisionMadePrintingCompleteAsync();
        }

        public System.Threading.Tasks.Task<PrintResponse> printRequestAsync(PrintRequest printRequest)
        {
            return base.Channel.printRequestAsync(printRequest);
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
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IStandardIntegrationService))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.WSHttpBinding_IStandardIntegrationService))
            {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = new System.ServiceModel.Channels.HttpTransportBindingElement();
                httpBindingElement.AllowCookies = true;
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IStandardIntegrationService))
            {
                return new System.ServiceModel.EndpointAddress("http://localhost:8001/Axept/IntegrationService/");
            }
            if ((endpointConfiguration == EndpointConfiguration.WSHttpBinding_IStandardIntegrationService))
            {
                return new System.ServiceModel.EndpointAddress(new System.Uri("http://localhost:8001/Axept/IntegrationService/ws"), new System.ServiceModel.DnsEndpointIdentity("localhost"), new System.ServiceModel.Channels.AddressHeader[0]);
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        public enum EndpointConfiguration
        {

            BasicHttpBinding_IStandardIntegrationService,

            WSHttpBinding_IStandardIntegrationService,
        }
    }
}
