namespace ZalnoNex {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportManagerStatusDetails", Namespace="http://velletix.com/axept/terminal/integration/reportmanager")]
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
    public partial class ReportManagerStatusDetails {
        
        private int ReportManagerStatusField;
        
        private object StatusDataField;
        
        private int ReasonCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ReportManagerStatus {
            get {
                return this.ReportManagerStatusField;
            }
            set {
                this.ReportManagerStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object StatusData {
            get {
                return this.StatusDataField;
            }
            set {
                this.StatusDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int ReasonCode {
            get {
                return this.ReasonCodeField;
            }
            set {
                this.ReasonCodeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportDetails", Namespace="http://velletix.com/axept/terminal/integration/reportmanager")]
    public partial class ReportDetails {
        
        private int ReportTypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ReportType {
            get {
                return this.ReportTypeField;
            }
            set {
                this.ReportTypeField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrintReport", Namespace="http://velletix.com/axept/terminal/integration/reportmanagerstatusdata")]
    public partial class PrintReport {
        
        private ReportDataContainer ReportDataField;
        
        private string ReportTemplateField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public ReportDataContainer ReportData {
            get {
                return this.ReportDataField;
            }
            set {
                this.ReportDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string ReportTemplate {
            get {
                return this.ReportTemplateField;
            }
            set {
                this.ReportTemplateField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportDataContainer", Namespace="http://velletix.com/axept/terminal/integration/reportmanagerstatusdata")]
    public partial class ReportDataContainer {
        
        private int ReportTypeField;
        
        private ReportDataBaseClass ReportDataField;
        
        private int ReportDataPrintRequirementField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ReportType {
            get {
                return this.ReportTypeField;
            }
            set {
                this.ReportTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public ReportDataBaseClass ReportData {
            get {
                return this.ReportDataField;
            }
            set {
                this.ReportDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int ReportDataPrintRequirement {
            get {
                return this.ReportDataPrintRequirementField;
            }
            set {
                this.ReportDataPrintRequirementField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportDataBaseClass", Namespace="http://velletix.com/axept/terminal/integration/printing/report")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(XZReport))]
    public partial class ReportDataBaseClass {
        
        private CardAcceptor1 CardAcceptorField;
        
        private Timestamp1 TimestampField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public CardAcceptor1 CardAcceptor {
            get {
                return this.CardAcceptorField;
            }
            set {
                this.CardAcceptorField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Timestamp1 Timestamp {
            get {
                return this.TimestampField;
            }
            set {
                this.TimestampField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardAcceptor", Namespace="http://velletix.com/axept/terminal/integration/printing/report")]
    public partial class CardAcceptor1 {
        
        private byte[] LogoField;
        
        private int LogoPrintRequirementField;
        
        private string NameField;
        
        private int NamePrintRequirementField;
        
        private string StoreNameField;
        
        private int StoreNamePrintRequirementField;
        
        private string Address1Field;
        
        private int Address1PrintRequirementField;
        
        private string Address2Field;
        
        private int Address2PrintRequirementField;
        
        private string Address3Field;
        
        private int Address3PrintRequirementField;
        
        private string TownCityField;
        
        private int TownCityPrintRequirementField;
        
        private string CountyStateField;
        
        private int CountyStatePrintRequirementField;
        
        private string PostZipCodeField;
        
        private int PostZipCodePrintRequirementField;
        
        private string CountryNameField;
        
        private int CountryNamePrintRequirementField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Logo {
            get {
                return this.LogoField;
            }
            set {
                this.LogoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int LogoPrintRequirement {
            get {
                return this.LogoPrintRequirementField;
            }
            set {
                this.LogoPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                this.NameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int NamePrintRequirement {
            get {
                return this.NamePrintRequirementField;
            }
            set {
                this.NamePrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string StoreName {
            get {
                return this.StoreNameField;
            }
            set {
                this.StoreNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int StoreNamePrintRequirement {
            get {
                return this.StoreNamePrintRequirementField;
            }
            set {
                this.StoreNamePrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public string Address1 {
            get {
                return this.Address1Field;
            }
            set {
                this.Address1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public int Address1PrintRequirement {
            get {
                return this.Address1PrintRequirementField;
            }
            set {
                this.Address1PrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        public string Address2 {
            get {
                return this.Address2Field;
            }
            set {
                this.Address2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=9)]
        public int Address2PrintRequirement {
            get {
                return this.Address2PrintRequirementField;
            }
            set {
                this.Address2PrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=10)]
        public string Address3 {
            get {
                return this.Address3Field;
            }
            set {
                this.Address3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=11)]
        public int Address3PrintRequirement {
            get {
                return this.Address3PrintRequirementField;
            }
            set {
                this.Address3PrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=12)]
        public string TownCity {
            get {
                return this.TownCityField;
            }
            set {
                this.TownCityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=13)]
        public int TownCityPrintRequirement {
            get {
                return this.TownCityPrintRequirementField;
            }
            set {
                this.TownCityPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=14)]
        public string CountyState {
            get {
                return this.CountyStateField;
            }
            set {
                this.CountyStateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=15)]
        public int CountyStatePrintRequirement {
            get {
                return this.CountyStatePrintRequirementField;
            }
            set {
                this.CountyStatePrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=16)]
        public string PostZipCode {
            get {
                return this.PostZipCodeField;
            }
            set {
                this.PostZipCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=17)]
        public int PostZipCodePrintRequirement {
            get {
                return this.PostZipCodePrintRequirementField;
            }
            set {
                this.PostZipCodePrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=18)]
        public string CountryName {
            get {
                return this.CountryNameField;
            }
            set {
                this.CountryNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=19)]
        public int CountryNamePrintRequirement {
            get {
                return this.CountryNamePrintRequirementField;
            }
            set {
                this.CountryNamePrintRequirementField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="Timestamp", Namespace="http://velletix.com/axept/terminal/integration/printing/report")]
    public partial class Timestamp1 {
        
        private string DateOfPaymentField;
        
        private int DateOfPaymentPrintRequirementField;
        
        private string TimeOfPaymentField;
        
        private int TimeOfPaymentPrintRequirementField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string DateOfPayment {
            get {
                return this.DateOfPaymentField;
            }
            set {
                this.DateOfPaymentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int DateOfPaymentPrintRequirement {
            get {
                return this.DateOfPaymentPrintRequirementField;
            }
            set {
                this.DateOfPaymentPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string TimeOfPayment {
            get {
                return this.TimeOfPaymentField;
            }
            set {
                this.TimeOfPaymentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int TimeOfPaymentPrintRequirement {
            get {
                return this.TimeOfPaymentPrintRequirementField;
            }
            set {
                this.TimeOfPaymentPrintRequirementField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="XZReport", Namespace="http://velletix.com/axept/terminal/integration/printing/report/transaction")]
    public partial class XZReport : ReportDataBaseClass {
        
        private PaymentOverview[] PaymentDetailsField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public PaymentOverview[] PaymentDetails {
            get {
                return this.PaymentDetailsField;
            }
            set {
                this.PaymentDetailsField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentOverview", Namespace="http://velletix.com/axept/terminal/integration/printing/report/transaction")]
    public partial class PaymentOverview {
        
        private int TransactionTypeField;
        
        private int TransactionTypePrintRequirementField;
        
        private CardDetails CardDetailsField;
        
        private string CardAcceptorCashbackAmountField;
        
        private int CardAcceptorCashbackAmountPrintRequirementField;
        
        private string CardAcceptorGratuityAmountField;

        private int CardAcceptorGratuityAmountPrintRequirementField;
        
        private string CardAcceptorPaymentAmountField;
        
        private int CardAcceptorPaymentAmountPrintRequirementField;
        
        private string CardAcceptorTotalAmountField;
        
        private int CardAcceptorTotalAmountPrintRequirementField;
        
        private string CardAcceptorSurchargeAmountField;
        
        private int CardAcceptorSurchargeAmountPrintRequirementField;
        
        private string CardAcceptorCharitableDonationAmountField;
        
        private int CardAcceptorCharitableDonationAmountPrintRequirementField;
        
        private int PaymentCountField;
        
        private int PaymentCountPrintRequirementField;
        
        private int CardAcceptorCurrencyIdField;
        
        private int CardAcceptorCurrencyIdRequirementField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int TransactionType {
            get {
                return this.TransactionTypeField;
            }
            set {
                this.TransactionTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int TransactionTypePrintRequirement {
            get {
                return this.TransactionTypePrintRequirementField;
            }
            set {
                this.TransactionTypePrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public CardDetails CardDetails {
            get {
                return this.CardDetailsField;
            }
            set {
                this.CardDetailsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public string CardAcceptorCashbackAmount {
            get {
                return this.CardAcceptorCashbackAmountField;
            }
            set {
                this.CardAcceptorCashbackAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public int CardAcceptorCashbackAmountPrintRequirement {
            get {
                return this.CardAcceptorCashbackAmountPrintRequirementField;
            }
            set {
                this.CardAcceptorCashbackAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public string CardAcceptorGratuityAmount {
            get {
                return this.CardAcceptorGratuityAmountField;
            }
            set {
                this.CardAcceptorGratuityAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public int CardAcceptorGratuityAmountPrintRequirement {
            get {
                return this.CardAcceptorGratuityAmountPrintRequirementField;
            }
            set {
                this.CardAcceptorGratuityAmountPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public string CardAcceptorPaymentAmount {
            get {
                return this.CardAcceptorPaymentAmountField;
            }
            set {
                this.CardAcceptorPaymentAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=8)]
        public int CardAcceptorPaymentAmountPrintRequirement {
            get {
                return this.CardAcceptorPaymentAmountPrintRequirementField;
            }
            set {
                this.CardAcceptorPaymentAmountPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=9)]
        public string CardAcceptorTotalAmount {
            get {
                return this.CardAcceptorTotalAmountField;
            }
            set {
                this.CardAcceptorTotalAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=10)]
        public int CardAcceptorTotalAmountPrintRequirement {
            get {
                return this.CardAcceptorTotalAmountPrintRequirementField;
            }
            set {
                this.CardAcceptorTotalAmountPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
        public string CardAcceptorSurchargeAmount {
            get {
                return this.CardAcceptorSurchargeAmountField;
            }
            set {
                this.CardAcceptorSurchargeAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=12)]
        public int CardAcceptorSurchargeAmountPrintRequirement {
            get {
                return this.CardAcceptorSurchargeAmountPrintRequirementField;
            }
            set {
                this.CardAcceptorSurchargeAmountPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=13)]
        public string CardAcceptorCharitableDonationAmount {
            get {
                return this.CardAcceptorCharitableDonationAmountField;
            }
            set {
                this.CardAcceptorCharitableDonationAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=14)]
        public int CardAcceptorCharitableDonationAmountPrintRequirement {
            get {
                return this.CardAcceptorCharitableDonationAmountPrintRequirementField;
            }
            set {
                this.CardAcceptorCharitableDonationAmountPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=15)]
        public int PaymentCount {
            get {
                return this.PaymentCountField;
            }
            set {
                this.PaymentCountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=16)]
        public int PaymentCountPrintRequirement {
            get {
                return this.PaymentCountPrintRequirementField;
            }
            set {
                this.PaymentCountPrintRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=17)]
        public int CardAcceptorCurrencyId {
            get {
                return this.CardAcceptorCurrencyIdField;
            }
            set {
                this.CardAcceptorCurrencyIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=18)]
        public int CardAcceptorCurrencyIdRequirement {
            get {
                return this.CardAcceptorCurrencyIdRequirementField;
            }
            set {
                this.CardAcceptorCurrencyIdRequirementField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardDetails", Namespace="http://velletix.com/axept/terminal/integration/printing/report/transaction")]
    public partial class CardDetails {
        
        private string CardSchemeNameField;
        
        private int CardSchemeNamePrintRequirementField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string CardSchemeName {
            get {
                return this.CardSchemeNameField;
            }
            set {
                this.CardSchemeNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int CardSchemeNamePrintRequirement {
            get {
                return this.CardSchemeNamePrintRequirementField;
            }
            set {
                this.CardSchemeNamePrintRequirementField = value;
            }
        }
    }
}
