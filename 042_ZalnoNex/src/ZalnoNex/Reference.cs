namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentAuthorized", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class PaymentAuthorized {
        
        private string CardAcceptorDisplayDataField;
        
        private string CardAcceptorPrinterDataField;
        
        private string AuthorizationCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardAcceptorDisplayData {
            get {
                return this.CardAcceptorDisplayDataField;
            }
            set {
                this.CardAcceptorDisplayDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardAcceptorPrinterData {
            get {
                return this.CardAcceptorPrinterDataField;
            }
            set {
                this.CardAcceptorPrinterDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string AuthorizationCode {
            get {
                return this.AuthorizationCodeField;
            }
            set {
                this.AuthorizationCodeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="VerifyAddressVerificationResult", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class VerifyAddressVerificationResult {
        
        private int AddressVerificationSystemHouseNumberResultField;
        
        private int AddressVerificationSystemPostcodeResultField;
        
        private int CardSecurityCodeResultField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int AddressVerificationSystemHouseNumberResult {
            get {
                return this.AddressVerificationSystemHouseNumberResultField;
            }
            set {
                this.AddressVerificationSystemHouseNumberResultField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int AddressVerificationSystemPostcodeResult {
            get {
                return this.AddressVerificationSystemPostcodeResultField;
            }
            set {
                this.AddressVerificationSystemPostcodeResultField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int CardSecurityCodeResult {
            get {
                return this.CardSecurityCodeResultField;
            }
            set {
                this.CardSecurityCodeResultField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServiceProcessingError", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class ServiceProcessingError {
        
        private int ErrorCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                this.ErrorCodeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentDeclined", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class PaymentDeclined {
        
        private string CardAcceptorDisplayDataField;
        
        private string CardAcceptorPrinterDataField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardAcceptorDisplayData {
            get {
                return this.CardAcceptorDisplayDataField;
            }
            set {
                this.CardAcceptorDisplayDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardAcceptorPrinterData {
            get {
                return this.CardAcceptorPrinterDataField;
            }
            set {
                this.CardAcceptorPrinterDataField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentResultConfirmationDecisionProvided", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class PaymentResultConfirmationDecisionProvided {
        
        private bool DecisionField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public bool Decision {
            get {
                return this.DecisionField;
            }
            set {
                this.DecisionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ElectronicReceiptDecisionProvided", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class ElectronicReceiptDecisionProvided {
        
        private ElectronicReceiptDetails DecisionField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public ElectronicReceiptDetails Decision {
            get {
                return this.DecisionField;
            }
            set {
                this.DecisionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ElectronicReceiptOptions", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class ElectronicReceiptOptions {
        
        private int ElectronicReceiptSettingIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, EmitDefaultValue=false)]
        public int ElectronicReceiptSettingId {
            get {
                return this.ElectronicReceiptSettingIdField;
            }
            set {
                this.ElectronicReceiptSettingIdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentStartingDetails", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class PaymentStartingDetails {
        
        private PaymentStartingEntry[] SupportedPaymentProcessorsField;
        
        private Transaction TransactionField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public PaymentStartingEntry[] SupportedPaymentProcessors {
            get {
                return this.SupportedPaymentProcessorsField;
            }
            set {
                this.SupportedPaymentProcessorsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentStartingEntry", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class PaymentStartingEntry {
        
        private System.Guid PaymentProcessorIdField;
        
        private int PaymentProcessorTypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid PaymentProcessorId {
            get {
                return this.PaymentProcessorIdField;
            }
            set {
                this.PaymentProcessorIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int PaymentProcessorType {
            get {
                return this.PaymentProcessorTypeField;
            }
            set {
                this.PaymentProcessorTypeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentStartedDetails", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class PaymentStartedDetails {
        
        private System.Guid PaymentManagerIdField;
        
        private string PaymentIdField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid PaymentManagerId {
            get {
                return this.PaymentManagerIdField;
            }
            set {
                this.PaymentManagerIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public string PaymentId {
            get {
                return this.PaymentIdField;
            }
            set {
                this.PaymentIdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="VendDetails", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class VendDetails {
        
        private decimal AmountField;
        
        private decimal GratuityField;
        
        private decimal CashbackField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Gratuity {
            get {
                return this.GratuityField;
            }
            set {
                this.GratuityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public decimal Cashback {
            get {
                return this.CashbackField;
            }
            set {
                this.CashbackField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="VendDetailsProvided", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata" +
        "")]
    public class VendDetailsProvided {
        
        private decimal AmountField;
        
        private decimal GratuityField;
        
        private decimal CashbackField;
        
        private int VendDecisionField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal Gratuity {
            get {
                return this.GratuityField;
            }
            set {
                this.GratuityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public decimal Cashback {
            get {
                return this.CashbackField;
            }
            set {
                this.CashbackField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public int VendDecision {
            get {
                return this.VendDecisionField;
            }
            set {
                this.VendDecisionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Data", Namespace="http://velletix.com/axept/terminal/integration/printing/eft")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(TransactionManagerStatusDetails))]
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
    public class Data {
        
        private CardAcceptor CardAcceptorField;
        
        private Acquirer AcquirerField;
        
        private object CardDetailsField;
        
        private Payment1 PaymentField;
        
        private Timestamp TimestampField;
        
        private Outcome OutcomeField;
        
        private Declaration DeclarationField;
        
        private int CardholderVerificationMethodField;
        
        private int CardholderVerificationMethodPrintRequirementField;
        
        private bool SignatureBlockField;
        
        private int SignatureBlockPrintRequirementField;
        
        private string CultureCodeField;
        
        private int CultureCodePrintRequirementField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public CardAcceptor CardAcceptor {
            get {
                return this.CardAcceptorField;
            }
            set {
                this.CardAcceptorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public Acquirer Acquirer {
            get {
                return this.AcquirerField;
            }
            set {
                this.AcquirerField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public object CardDetails {
            get {
                return this.CardDetailsField;
            }
            set {
                this.CardDetailsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public Payment1 Payment {
            get {
                return this.PaymentField;
            }
            set {
                this.PaymentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public Timestamp Timestamp {
            get {
                return this.TimestampField;
            }
            set {
                this.TimestampField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public Outcome Outcome {
            get {
                return this.OutcomeField;
            }
            set {
                this.OutcomeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public Declaration Declaration {
            get {
                return this.DeclarationField;
            }
            set {
                this.DeclarationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public int CardholderVerificationMethod {
            get {
                return this.CardholderVerificationMethodField;
            }
            set {
                this.CardholderVerificationMethodField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=8)]
        public int CardholderVerificationMethodPrintRequirement {
            get {
                return this.CardholderVerificationMethodPrintRequirementField;
            }
            set {
                this.CardholderVerificationMethodPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=9)]
        public bool SignatureBlock {
            get {
                return this.SignatureBlockField;
            }
            set {
                this.SignatureBlockField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=10)]
        public int SignatureBlockPrintRequirement {
            get {
                return this.SignatureBlockPrintRequirementField;
            }
            set {
                this.SignatureBlockPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
        public string CultureCode {
            get {
                return this.CultureCodeField;
            }
            set {
                this.CultureCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=12)]
        public int CultureCodePrintRequirement {
            get {
                return this.CultureCodePrintRequirementField;
            }
            set {
                this.CultureCodePrintRequirementField = value;
            }
        }
    }
}
