namespace ZalnoNex
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="UtilityManagerStatusDetails", Namespace="http://velletix.com/axept/terminal/integration")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionManagerStatusDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Transaction))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.AmountDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Payment[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Payment))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ElectronicReceiptDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardholderPaymentDeviceManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardholderPaymentDeviceManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardholderPaymentDevice[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardholderPaymentDevice))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.IntegrationRequestDataValidationError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.LogOnDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CancelTransactionDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.VoiceReferralDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Currency[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Currency))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.UpdateManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.UpdateManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.DownloadManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.DownloadManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PendingUpdateDetails[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PendingUpdateDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionStorageManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionStorageManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.LogUploadDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.LogUploadManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.LogUploadManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.StoredTransactionSubmissionDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.InstallUpdateDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.DepartmentCashbackRange[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.DepartmentCashbackRange))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Department[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Department))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ReportManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ReportManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrognosticManager[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrognosticManager))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.RequestTokenPaymentDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.VendResultDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardCaptureStatusDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardCaptureDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrintRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrintResponse))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrintError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardFailedValidation))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardFailedValidationEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardFailedValidationEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionStartedPaymentRequired))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionStartedPaymentRequiredEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.TransactionStartedPaymentRequiredEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.AmountPropertyListEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.AmountPropertyListEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardIdentified))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrintReceipts))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrintDataContainer[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrintDataContainer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardAcceptorDecisionAcquirerId))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardAcceptorDecisionAcquirerIdEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardAcceptorDecisionAcquirerIdEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardAcceptorConnectivityToCardholderPaymentDevicesVerified))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.VoiceReferralDecisionRequired))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardAcceptorDecisionSignatureVerification))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentManagerProcessing))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.VoiceReferralDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardholderSignatureVerificationDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.AddressVerificationResultDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentAuthorized))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.VerifyAddressVerificationResult))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ServiceProcessingError))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentDeclined))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentResultConfirmationDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ElectronicReceiptDecisionProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ElectronicReceiptOptions))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentStartingDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentStartingEntry[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentStartingEntry))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentStartedDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.VendDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.VendDetailsProvided))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Data))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardAcceptor))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Acquirer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Payment1))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Charity))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Timestamp))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Outcome))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Declaration))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.IntegratedCircuitCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardDetailsBaseClass))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.SwipeCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.KeyedCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.AccountOnFileCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.IntegratedCircuitCardFallbackToSwipeCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ContactlessEmvCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ContactlessMagneticStripeDataCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Barcode))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<int, string>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(System.Collections.Generic.Dictionary<int, decimal>))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(int[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(byte[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ReportManagerStatusDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ReportDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PrintReport))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ReportDataContainer))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.ReportDataBaseClass))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardAcceptor1))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.Timestamp1))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.XZReport))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentOverview[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.PaymentOverview))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ZalnoNex.CardDetails))]
    public class UtilityManagerStatusDetails
    {
        
        private System.Guid IdField;
        
        private int StatusField;
        
        private object UtilityStatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id
        {
            get
            {
                return this.IdField;
            }
            set
            {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Status
        {
            get
            {
                return this.StatusField;
            }
            set
            {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object UtilityStatus
        {
            get
            {
                return this.UtilityStatusField;
            }
            set
            {
                this.UtilityStatusField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardCaptureStatusDetails", Namespace="http://velletix.com/axept/terminal/integration")]
    public class CardCaptureStatusDetails
    {
        
        private System.Guid IdField;
        
        private int ResponseCodeField;
        
        private int CaptureMethodField;
        
        private int CardTypeField;
        
        private int CardSchemeIdField;
        
        private string Track1DataField;
        
        private string Track2DataField;
        
        private string Track3DataField;
        
        private string PANField;
        
        private string AlternateStarredPANField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id
        {
            get
            {
                return this.IdField;
            }
            set
            {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ResponseCode
        {
            get
            {
                return this.ResponseCodeField;
            }
            set
            {
                this.ResponseCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public int CaptureMethod
        {
            get
            {
                return this.CaptureMethodField;
            }
            set
            {
                this.CaptureMethodField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public int CardType
        {
            get
            {
                return this.CardTypeField;
            }
            set
            {
                this.CardTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public int CardSchemeId
        {
            get
            {
                return this.CardSchemeIdField;
            }
            set
            {
                this.CardSchemeIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public string Track1Data
        {
            get
            {
                return this.Track1DataField;
            }
            set
            {
                this.Track1DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public string Track2Data
        {
            get
            {
                return this.Track2DataField;
            }
            set
            {
                this.Track2DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=7)]
        public string Track3Data
        {
            get
            {
                return this.Track3DataField;
            }
            set
            {
                this.Track3DataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        public string PAN
        {
            get
            {
                return this.PANField;
            }
            set
            {
                this.PANField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=9)]
        public string AlternateStarredPAN
        {
            get
            {
                return this.AlternateStarredPANField;
            }
            set
            {
                this.AlternateStarredPANField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardCaptureDetails", Namespace="http://velletix.com/axept/terminal/integration")]
    public class CardCaptureDetails
    {
        
        private int CaptureTypeField;
        
        private int DisplayPromptRequirementField;
        
        private string CardholderDevicePromptField;
        
        private int TimeoutField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int CaptureType
        {
            get
            {
                return this.CaptureTypeField;
            }
            set
            {
                this.CaptureTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int DisplayPromptRequirement
        {
            get
            {
                return this.DisplayPromptRequirementField;
            }
            set
            {
                this.DisplayPromptRequirementField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public string CardholderDevicePrompt
        {
            get
            {
                return this.CardholderDevicePromptField;
            }
            set
            {
                this.CardholderDevicePromptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public int Timeout
        {
            get
            {
                return this.TimeoutField;
            }
            set
            {
                this.TimeoutField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrintRequest", Namespace="http://velletix.com/axept/terminal/integration")]
    public class PrintRequest
    {
        
        private string PrintDataField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string PrintData
        {
            get
            {
                return this.PrintDataField;
            }
            set
            {
                this.PrintDataField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrintResponse", Namespace="http://velletix.com/axept/terminal/integration")]
    public class PrintResponse
    {
        
        private int PrintStatusCodeField;
        
        private PrintError PrintErrorDetailsField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int PrintStatusCode
        {
            get
            {
                return this.PrintStatusCodeField;
            }
            set
            {
                this.PrintStatusCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=1)]
        public PrintError PrintErrorDetails
        {
            get
            {
                return this.PrintErrorDetailsField;
            }
            set
            {
                this.PrintErrorDetailsField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrintError", Namespace="http://velletix.com/axept/terminal/integration")]
    public class PrintError
    {
        
        private int CodeField;
        
        private string MessageField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int Code
        {
            get
            {
                return this.CodeField;
            }
            set
            {
                this.CodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get
            {
                return this.MessageField;
            }
            set
            {
                this.MessageField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardFailedValidation", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata")]
    public class CardFailedValidation
    {
        
        private CardFailedValidationEntry[] CardValidationIssuesField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public CardFailedValidationEntry[] CardValidationIssues
        {
            get
            {
                return this.CardValidationIssuesField;
            }
            set
            {
                this.CardValidationIssuesField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardFailedValidationEntry", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata")]
    public class CardFailedValidationEntry
    {
        
        private System.Guid PaymentProcessorIdField;
        
        private int PaymentManagerTypeField;
        
        private int ValidationErrorField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid PaymentProcessorId
        {
            get
            {
                return this.PaymentProcessorIdField;
            }
            set
            {
                this.PaymentProcessorIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int PaymentManagerType
        {
            get
            {
                return this.PaymentManagerTypeField;
            }
            set
            {
                this.PaymentManagerTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int ValidationError
        {
            get
            {
                return this.ValidationErrorField;
            }
            set
            {
                this.ValidationErrorField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionStartedPaymentRequired", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata")]
    public class TransactionStartedPaymentRequired
    {
        
        private TransactionStartedPaymentRequiredEntry[] SupportedPaymentProcessorsField;
        
        private Transaction TransactionField;
        
        private bool AuthorizationTypePasswordRequiredField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public TransactionStartedPaymentRequiredEntry[] SupportedPaymentProcessors
        {
            get
            {
                return this.SupportedPaymentProcessorsField;
            }
            set
            {
                this.SupportedPaymentProcessorsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public Transaction Transaction
        {
            get
            {
                return this.TransactionField;
            }
            set
            {
                this.TransactionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public bool AuthorizationTypePasswordRequired
        {
            get
            {
                return this.AuthorizationTypePasswordRequiredField;
            }
            set
            {
                this.AuthorizationTypePasswordRequiredField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionStartedPaymentRequiredEntry", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata")]
    public class TransactionStartedPaymentRequiredEntry
    {
        
        private System.Guid PaymentProcessorIdField;
        
        private int PaymentProcessorTypeField;
        
        private AmountPropertyListEntry[] PaymentAmountPropertyListField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid PaymentProcessorId
        {
            get
            {
                return this.PaymentProcessorIdField;
            }
            set
            {
                this.PaymentProcessorIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int PaymentProcessorType
        {
            get
            {
                return this.PaymentProcessorTypeField;
            }
            set
            {
                this.PaymentProcessorTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public AmountPropertyListEntry[] PaymentAmountPropertyList
        {
            get
            {
                return this.PaymentAmountPropertyListField;
            }
            set
            {
                this.PaymentAmountPropertyListField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AmountPropertyListEntry", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata")]
    public class AmountPropertyListEntry
    {
        
        private int AmountPropertyIdField;
        
        private decimal MinimumValueField;
        
        private decimal MaximumValueField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int AmountPropertyId
        {
            get
            {
                return this.AmountPropertyIdField;
            }
            set
            {
                this.AmountPropertyIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public decimal MinimumValue
        {
            get
            {
                return this.MinimumValueField;
            }
            set
            {
                this.MinimumValueField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public decimal MaximumValue
        {
            get
            {
                return this.MaximumValueField;
            }
            set
            {
                this.MaximumValueField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardIdentified", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata")]
    public class CardIdentified
    {
        
        private string StarredPrimaryAccountNumberField;
        
        private int CardSchemeIdField;
        
        private string CardSchemeNameField;
        
        private string MerchantTokenIdField;
        
        private string ExpiryDateMMField;
        
        private string ExpiryDateYYField;
        
        private string AlternateStarredPrimaryAccountNumberField;
        
        private string CardholderNameField;
        
        private int CaptureMethodField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string StarredPrimaryAccountNumber
        {
            get
            {
                return this.StarredPrimaryAccountNumberField;
            }
            set
            {
                this.StarredPrimaryAccountNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int CardSchemeId
        {
            get
            {
                return this.CardSchemeIdField;
            }
            set
            {
                this.CardSchemeIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public string CardSchemeName
        {
            get
            {
                return this.CardSchemeNameField;
            }
            set
            {
                this.CardSchemeNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public string MerchantTokenId
        {
            get
            {
                return this.MerchantTokenIdField;
            }
            set
            {
                this.MerchantTokenIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string ExpiryDateMM
        {
            get
            {
                return this.ExpiryDateMMField;
            }
            set
            {
                this.ExpiryDateMMField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public string ExpiryDateYY
        {
            get
            {
                return this.ExpiryDateYYField;
            }
            set
            {
                this.ExpiryDateYYField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public string AlternateStarredPrimaryAccountNumber
        {
            get
            {
                return this.AlternateStarredPrimaryAccountNumberField;
            }
            set
            {
                this.AlternateStarredPrimaryAccountNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public string CardholderName
        {
            get
            {
                return this.CardholderNameField;
            }
            set
            {
                this.CardholderNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        public int CaptureMethod
        {
            get
            {
                return this.CaptureMethodField;
            }
            set
            {
                this.CaptureMethodField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="PrintReceipts", Namespace="http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata")]
    public class PrintReceipts
    {
        
        private PrintDataContainer[] ReceiptPrintDataField;
        
        private System.Collections.Generic.Dictionary<int, string> ReceiptPrintTemplatesField;
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public PrintDataContainer[] ReceiptPrintData
        {
            get
            {
                return this.ReceiptPrintDataField;
            }
            set
            {
                this.ReceiptPrintDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Collections.Generic.Dictionary<int, string> ReceiptPrintTemplates
        {
            get
            {
                return this.ReceiptPrintTemplatesField;
            }
            set
            {
                this.ReceiptPrintTemplatesField = value;
            }
        }
    }
}
