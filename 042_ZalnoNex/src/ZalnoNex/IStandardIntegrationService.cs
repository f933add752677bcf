namespace ZalnoNex {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://velletix.com/axept/terminal/integration", ConfigurationName="ZalnoNex.IStandardIntegrationService")]
    public interface IStandardIntegrationService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveStatus", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveStatusResponse")]
        System.Threading.Tasks.Task<int> RetrieveStatusAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagersResponse")]
        System.Threading.Tasks.Task<TransactionManager[]> RetrieveTransactionManagersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerResponse")]
        System.Threading.Tasks.Task<TransactionManager> RetrieveTransactionManagerAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerStatus", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerStatusResponse")]
        System.Threading.Tasks.Task<TransactionManagerStatusDetails> RetrieveTransactionManagerStatusAsync(string transactionManagerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDeviceManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDeviceManagersResponse")]
        System.Threading.Tasks.Task<CardholderPaymentDeviceManager[]> RetrieveCardholderPaymentDeviceManagersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDeviceManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDeviceManagerResponse")]
        System.Threading.Tasks.Task<CardholderPaymentDeviceManager> RetrieveCardholderPaymentDeviceManagerAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDevice", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDeviceResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDeviceIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<CardholderPaymentDevice> RetrieveCardholderPaymentDeviceAsync(string cardholderPaymentDeviceManagerId, string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDevices", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCardholderPaymentDevicesResponse")]
        System.Threading.Tasks.Task<CardholderPaymentDevice[]> RetrieveCardholderPaymentDevicesAsync(string cardholderPaymentDeviceManagerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/PerformLogOn", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/PerformLogOnResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/PerformLogOnIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task PerformLogOnAsync(LogOnDetails logOnDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/PerformLogOff", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/PerformLogOffResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/PerformLogOffIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task PerformLogOffAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartTransaction", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartTransactionIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<System.Guid> StartTransactionAsync(TransactionDetails transactionDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CancelTransaction", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CancelTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CancelTransactionIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task CancelTransactionAsync(string id, CancelTransactionDetails cancelTransactionDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeAcquirerId", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeAcquirerIdResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeAcquirerIdIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeAcquirerIdAsync(int acquirerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardAcceptorConnectivityToCardholderPaymentDevicesVerified", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardAcceptorConnectivityToCardholderPaymentDevicesVerifiedResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardAcceptorConnectivityToCardholderPaymentDevicesVerifiedIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeCardAcceptorConnectivityToCardholderPaymentDevicesVerifiedAsync(bool retry);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVerifyTransactionSummaryStorageAvailability", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVerifyTransactionSummaryStorageAvailabilityResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVerifyTransactionSummaryStorageAvailabilityIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeVerifyTransactionSummaryStorageAvailabilityAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVerifyManagedServiceConnectivity", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVerifyManagedServiceConnectivityResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVerifyManagedServiceConnectivityIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeVerifyManagedServiceConnectivityAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardholderSignatureVerification", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardholderSignatureVerificationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardholderSignatureVerificationIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeCardholderSignatureVerificationAsync(bool signatureValid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeAddressVerificationResultVerification", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeAddressVerificationResultVerificationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeAddressVerificationResultVerificationIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeAddressVerificationResultVerificationAsync(bool resultAccepted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeBypassPersonalIdentificationNumberEntry", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeBypassPersonalIdentificationNumberEntryResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeBypassPersonalIdentificationNumberEntryIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeBypassPersonalIdentificationNumberEntryAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVoiceReferral", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVoiceReferralResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVoiceReferralIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeVoiceReferralAsync(VoiceReferralDetails voiceReferralDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadePaymentResultConfirmation", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadePaymentResultConfirmationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadePaymentResultConfirmationIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadePaymentResultConfirmationAsync(bool resultAccepted);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartPayment", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartPaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartPaymentIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<string> StartPaymentAsync(string id, PaymentDetails paymentDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransaction", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<Transaction> RetrieveTransactionAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePayments", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePaymentsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePaymentsIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<Payment[]> RetrievePaymentsAsync(string transactionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePayment", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePaymentIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<Payment> RetrievePaymentAsync(string transactionId, string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerTransaction", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerTransactionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerTransactionIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<Transaction> RetrieveTransactionManagerTransactionAsync(string transactionManagerId, string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerPayments", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerPaymentsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerPaymentsIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<Payment[]> RetrieveTransactionManagerPaymentsAsync(string transactionManagerId, string transactionId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerPayment", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerPaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionManagerPaymentIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<Payment> RetrieveTransactionManagerPaymentAsync(string transactionManagerId, string transactionId, string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCurrencies", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveCurrenciesResponse")]
        System.Threading.Tasks.Task<Currency[]> RetrieveCurrenciesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveRemainingLoggedOnIdleCount", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveRemainingLoggedOnIdleCountResponse")]
        System.Threading.Tasks.Task<int> RetrieveRemainingLoggedOnIdleCountAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardholderElectronicReceiptDecision", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardholderElectronicReceiptDecisionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeCardholderElectronicReceiptDecisionIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeCardholderElectronicReceiptDecisionAsync(ElectronicReceiptDetails electronicReceiptDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveUpdateManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveUpdateManagersResponse")]
        System.Threading.Tasks.Task<UpdateManager[]> RetrieveUpdateManagersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveUpdateManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveUpdateManagerResponse")]
        System.Threading.Tasks.Task<UpdateManager> RetrieveUpdateManagerAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDownloadManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDownloadManagerResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDownloadManagerIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<DownloadManager> RetrieveDownloadManagerAsync(string updateManagerId, string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDownloadManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDownloadManagersResponse")]
        System.Threading.Tasks.Task<DownloadManager[]> RetrieveDownloadManagersAsync(string updateManagerId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionStorageManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionStorageManagersResponse")]
        System.Threading.Tasks.Task<TransactionStorageManager[]> RetrieveTransactionStorageManagersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionStorageManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveTransactionStorageManagerResponse")]
        System.Threading.Tasks.Task<TransactionStorageManager> RetrieveTransactionStorageManagerAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartUploadLogData", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartUploadLogDataResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartUploadLogDataIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task StartUploadLogDataAsync(LogUploadDetails logUploadDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveLogUploadManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveLogUploadManagersResponse")]
        System.Threading.Tasks.Task<LogUploadManager[]> RetrieveLogUploadManagersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveLogUploadManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveLogUploadManagerResponse")]
        System.Threading.Tasks.Task<LogUploadManager> RetrieveLogUploadManagerAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartStoredTransactionSubmission", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartStoredTransactionSubmissionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartStoredTransactionSubmissionIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task StartStoredTransactionSubmissionAsync(StoredTransactionSubmissionDetails storedTransactionSubmissionDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveProductVersionNumber", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveProductVersionNumberResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveProductVersionNumberIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<string> RetrieveProductVersionNumberAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartInstallUpdate", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartInstallUpdateResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartInstallUpdateIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task StartInstallUpdateAsync(string id, InstallUpdateDetails installUpdateDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDepartmentCashbackRanges", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDepartmentCashbackRangesResponse")]
        System.Threading.Tasks.Task<DepartmentCashbackRange[]> RetrieveDepartmentCashbackRangesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveAllowedAuthorizationTypes", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveAllowedAuthorizationTypesResponse")]
        System.Threading.Tasks.Task<int[]> RetrieveAllowedAuthorizationTypesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveAllowedCardholderEngagementMethods", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveAllowedCardholderEngagementMethodsResponse")]
        System.Threading.Tasks.Task<int[]> RetrieveAllowedCardholderEngagementMethodsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDepartments", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveDepartmentsResponse")]
        System.Threading.Tasks.Task<Department[]> RetrieveDepartmentsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveReportManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveReportManagersResponse")]
        System.Threading.Tasks.Task<ReportManager[]> RetrieveReportManagersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveReportManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveReportManagerResponse")]
        System.Threading.Tasks.Task<ReportManager> RetrieveReportManagerAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartGenerateReport", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartGenerateReportResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/StartGenerateReportIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task StartGenerateReportAsync(string id, ReportDetails reportDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePrognosticManagers", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePrognosticManagersResponse")]
        System.Threading.Tasks.Task<PrognosticManager[]> RetrievePrognosticManagersAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePrognosticManager", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrievePrognosticManagerResponse")]
        System.Threading.Tasks.Task<PrognosticManager> RetrievePrognosticManagerAsync(string id);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeProductInstallation", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeProductInstallationResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeProductInstallationIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeProductInstallationAsync(bool installationTriggered);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RequestTokenPayment", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RequestTokenPaymentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RequestTokenPaymentIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task RequestTokenPaymentAsync(string id, RequestTokenPaymentDetails requestTokenPaymentDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVendResult", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVendResultResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeVendResultIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeVendResultAsync(VendResultDetails vendResult);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeExtendTimeout", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeExtendTimeoutResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadeExtendTimeoutIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadeExtendTimeoutAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveUtilityStatus", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/RetrieveUtilityStatusResponse")]
        System.Threading.Tasks.Task<UtilityManagerStatusDetails> RetrieveUtilityStatusAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CardCaptureRequest", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CardCaptureRequestResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CardCaptureRequestIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task CardCaptureRequestAsync(CardCaptureDetails cardCaptureRequestDetails);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CancelCardCaptureRequest", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CancelCardCaptureRequestResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CancelCardCaptureRequestIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task CancelCardCaptureRequestAsync(string cardCaptureId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CheckForUpdates", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CheckForUpdatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/CheckForUpdatesIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task CheckForUpdatesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadePrintingComplete", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadePrintingCompleteResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/ProcessingDecisionMadePrintingCompleteIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task ProcessingDecisionMadePrintingCompleteAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/printRequest", ReplyAction="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/printRequestResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(IntegrationRequestDataValidationError), Action="http://velletix.com/axept/terminal/integration/IStandardIntegrationService/printRequestIntegrationRequestDataValidationErrorFault", Name="IntegrationRequestDataValidationError")]
        System.Threading.Tasks.Task<PrintResponse> printRequestAsync(PrintRequest printRequest);
    }
}
