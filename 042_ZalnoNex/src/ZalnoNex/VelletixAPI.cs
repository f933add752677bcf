namespace ZalnoNex {
    using System;
    
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrintDataContainer", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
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
    public partial class PrintDataContainer : object
	{
		private int receiptTypeField;
        
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public int ReceiptType
		{
			get
			{
				return this.receiptTypeField;
			}
			set
			{
				this.receiptTypeField = value;
			}
        }

		private int receiptTypePrintRequirementField;

		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public int ReceiptTypePrintRequirement
		{
			get
			{
				return this.receiptTypePrintRequirementField;
			}
			set
			{
				this.receiptTypePrintRequirementField = value;
			}
        }

		private object receiptDataField;

		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
		public object ReceiptData
		{
			get
			{
				return this.receiptDataField;
			}
			set
			{
				this.receiptDataField = value;
			}
        }

		private int receiptDataPrintRequirementField;

		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
		public int ReceiptDataPrintRequirement
		{
			get
			{
				return this.receiptDataPrintRequirementField;
			}
			set
			{
				this.receiptDataPrintRequirementField = value;
			}
        }

		private int generationOrderField;

		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
		public int GenerationOrder
		{
			get
			{
				return this.generationOrderField;
			}
			set
			{
				this.generationOrderField = value;
			}
        }

        private int paymentTypeField;

		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
		public int PaymentType
		{
			get
			{
				return this.paymentTypeField;
			}
			set
			{
				this.paymentTypeField = value;
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardAcceptorDecisionAcquirerId", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
	public partial class CardAcceptorDecisionAcquirerId : object {
		
		private CardAcceptorDecisionAcquirerIdEntry[] availableAcquirersField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public CardAcceptorDecisionAcquirerIdEntry[] AvailableAcquirers {
			get {
				return this.availableAcquirersField;
			}
			set {
				this.availableAcquirersField = value;
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardAcceptorDecisionAcquirerIdEntry", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
	public partial class CardAcceptorDecisionAcquirerIdEntry : object {
		
		private int acquirerIdField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public int AcquirerId {
			get {
				return this.acquirerIdField;
			}
			set {
				this.acquirerIdField = value;
			}
		}
		
		private string acquirerNameField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string AcquirerName {
			get {
				return this.acquirerNameField;
			}
			set {
				this.acquirerNameField = value;
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardAcceptorConnectivityToCardholderPaymentDevicesVerified", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
	public partial class CardAcceptorConnectivityToCardholderPaymentDevicesVerified : object {
		
		private bool verificationDecisionField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public bool VerificationDecision {
			get {
				return this.verificationDecisionField;
			}
			set {
				this.verificationDecisionField = value;
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
	[System.Runtime.Serialization.DataContractAttribute(Name="VoiceReferralDecisionRequired", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
	public partial class VoiceReferralDecisionRequired : object {
		
		private string referralNumberField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string ReferralNumber {
			get {
				return this.referralNumberField;
			}
			set {
				this.referralNumberField = value;
			}
		}
		
		private string starredPrimaryAccountNumberField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string StarredPrimaryAccountNumber {
			get {
				return this.starredPrimaryAccountNumberField;
			}
			set {
				this.starredPrimaryAccountNumberField = value;
			}
		}
		
		private string cardAcceptorNumberField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
		public string CardAcceptorNumber {
			get {
				return this.cardAcceptorNumberField;
			}
			set {
				this.cardAcceptorNumberField = value;
			}
		}
		
		private string terminalIdentifierField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
		public string TerminalIdentifier {
			get {
				return this.terminalIdentifierField;
			}
			set {
				this.terminalIdentifierField = value;
			}
		}
		
		private bool voiceReferralPasswordRequiredField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(Order=4)]
		public bool VoiceReferralPasswordRequired {
			get {
				return this.voiceReferralPasswordRequiredField;
			}
			set {
				this.voiceReferralPasswordRequiredField = value;
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
	[System.Runtime.Serialization.DataContractAttribute(Name="CardAcceptorDecisionSignatureVerification", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
	public partial class CardAcceptorDecisionSignatureVerification : object {
		
		private PrintDataContainer receiptPrintDataField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public PrintDataContainer ReceiptPrintData {
			get {
				return this.receiptPrintDataField;
			}
			set {
				this.receiptPrintDataField = value;
			}
		}
		
		private string receiptPrintTemplateField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public string ReceiptPrintTemplate {
			get {
				return this.receiptPrintTemplateField;
			}
			set {
				this.receiptPrintTemplateField = value;
			}
		}
	}

	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PaymentManagerProcessing", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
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
	public partial class PaymentManagerProcessing : object
	{
		
		private System.Guid paymentManagerIdField;
		
		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public System.Guid PaymentManagerId
		{
			get
			{
				return this.paymentManagerIdField;
			}
			set
			{
				this.paymentManagerIdField = value;
			}
        }

        private int reasonCodeField;

		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
		public int ReasonCode
		{
			get
			{
				return this.reasonCodeField;
			}
			set
			{
				this.reasonCodeField = value;
			}
        }

        private object statusDataField;

		/// <remarks/>
		[System.Runtime.Serialization.DataMemberAttribute()]
		public object StatusData
		{
			get
			{
				return this.statusDataField;
			}
			set
			{
				this.statusDataField = value;
			}
		}
	}

	/// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="VoiceReferralDecisionProvided", Namespace="http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
    public partial class VoiceReferralDecisionProvided : object
	{
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public bool Decision { get; set; }

        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
		public string AuthorizationCode { get; set; }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "CardholderSignatureVerificationDecisionProvided", Namespace = "http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
    public partial class CardholderSignatureVerificationDecisionProvided : object
	{
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public bool Decision { get; set; }
    }

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "AddressVerificationResultDecisionProvided", Namespace = "http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata")]
    public partial class AddressVerificationResultDecisionProvided : object
	{
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public bool Decision { get; set; }
    }
}
