namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class TransactionManager {
        
        private System.Guid IdField;
        
        private TransactionManagerStatusDetails StatusField;

        private Transaction TransactionField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public TransactionManagerStatusDetails Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Transaction Transaction {
            get {
                return this.TransactionField;
            }
            set {
                this.TransactionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionManagerStatusDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Transaction))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AmountDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Payment[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Payment))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ElectronicReceiptDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardholderPaymentDeviceManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardholderPaymentDeviceManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardholderPaymentDevice[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardholderPaymentDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntegrationRequestDataValidationError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LogOnDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CancelTransactionDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VoiceReferralDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Currency[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Currency))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(UpdateManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(UpdateManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(DownloadManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(DownloadManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PendingUpdateDetails[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PendingUpdateDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionStorageManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionStorageManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LogUploadDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LogUploadManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LogUploadManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(StoredTransactionSubmissionDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(InstallUpdateDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(DepartmentCashbackRange[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(DepartmentCashbackRange))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Department[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Department))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReportManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReportManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrognosticManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrognosticManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(RequestTokenPaymentDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VendResultDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(UtilityManagerStatusDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardCaptureStatusDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardCaptureDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrintRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrintResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrintError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardFailedValidation))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardFailedValidationEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardFailedValidationEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionStartedPaymentRequired))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionStartedPaymentRequiredEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionStartedPaymentRequiredEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AmountPropertyListEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AmountPropertyListEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardIdentified))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrintReceipts))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrintDataContainer[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrintDataContainer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardAcceptorDecisionAcquirerId))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardAcceptorDecisionAcquirerIdEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardAcceptorDecisionAcquirerIdEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardAcceptorConnectivityToCardholderPaymentDevicesVerified))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VoiceReferralDecisionRequired))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardAcceptorDecisionSignatureVerification))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentManagerProcessing))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VoiceReferralDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardholderSignatureVerificationDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AddressVerificationResultDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentAuthorized))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VerifyAddressVerificationResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ServiceProcessingError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentDeclined))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentResultConfirmationDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ElectronicReceiptDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ElectronicReceiptOptions))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentStartingDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentStartingEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentStartingEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentStartedDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VendDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VendDetailsProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Data))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardAcceptor))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Acquirer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Payment1))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Charity))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Timestamp))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Outcome))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Declaration))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntegratedCircuitCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardDetailsBaseClass))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SwipeCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(KeyedCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AccountOnFileCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntegratedCircuitCardFallbackToSwipeCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ContactlessEmvCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ContactlessMagneticStripeDataCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Barcode))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<int, string>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<int, decimal>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(int[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(byte[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReportManagerStatusDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReportDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PrintReport))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReportDataContainer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ReportDataBaseClass))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardAcceptor1))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(Timestamp1))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(XZReport))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentOverview[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(PaymentOverview))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(CardDetails))]
    public class TransactionManagerStatusDetails {
        
        private int TransactionManagerStatusField;
        
        private int ReasonCodeField;

        private object StatusDataField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int TransactionManagerStatus {
            get {
                return this.TransactionManagerStatusField;
            }
            set {
                this.TransactionManagerStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int ReasonCode {
            get {
                return this.ReasonCodeField;
            }
            set {
                this.ReasonCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public object StatusData {
            get {
                return this.StatusDataField;
            }
            set {
                this.StatusDataField = value;
            }
        }
    }
}
