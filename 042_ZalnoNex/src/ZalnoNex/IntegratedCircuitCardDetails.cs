namespace ZalnoNex
{
    using System.Runtime.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="IntegratedCircuitCardDetails", Namespace="http://velletix.com/axept/terminal/integration/printing/eft")]
    public class IntegratedCircuitCardDetails : CardDetailsBaseClass {
        
        private string ApplicationEffectiveDateField;
        
        private int ApplicationEffectiveDatePrintRequirementField;
        
        private string ApplicationExpirationDateField;
        
        private int ApplicationExpirationDatePrintRequirementField;
        
        private string ApplicationIdentifierField;
        
        private int ApplicationIdentifierPrintRequirementField;

        private string ApplicationLabelField;
        
        private int ApplicationLabelPrintRequirementField;
        
        private string ApplicationPrimaryAccountNumberSequenceNumberField;
        
        private int ApplicationPrimaryAccountNumberSequenceNumberPrintRequirementField;
        
        private string ApplicationPreferredNameField;
        
        private int ApplicationPreferredNamePrintRequirementField;
        
        private string CardholderVerificationMethodResultField;
        
        private int CardholderVerificationMethodResultPrintRequirementField;
        
        private string CryptogramInformationDataField;
        
        private int CryptogramInformationDataPrintRequirementField;
        
        private string TerminalVerificationResultField;
        
        private int TerminalVerificationResultPrintRequirementField;
        
        private string TransactionStatusInformationField;

        private int IssuerCodeTableIndexPrintRequirementField;

        private int TransactionStatusInformationPrintRequirementField;
        
        private string IssuerCodeTableIndexField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApplicationEffectiveDate {
            get {
                return this.ApplicationEffectiveDateField;
            }
            set {
                this.ApplicationEffectiveDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ApplicationEffectiveDatePrintRequirement {
            get {
                return this.ApplicationEffectiveDatePrintRequirementField;
            }
            set {
                this.ApplicationEffectiveDatePrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApplicationExpirationDate {
            get {
                return this.ApplicationExpirationDateField;
            }
            set {
                this.ApplicationExpirationDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ApplicationExpirationDatePrintRequirement {
            get {
                return this.ApplicationExpirationDatePrintRequirementField;
            }
            set {
                this.ApplicationExpirationDatePrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string ApplicationIdentifier {
            get {
                return this.ApplicationIdentifierField;
            }
            set {
                this.ApplicationIdentifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ApplicationIdentifierPrintRequirement {
            get {
                return this.ApplicationIdentifierPrintRequirementField;
            }
            set {
                this.ApplicationIdentifierPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApplicationLabel {
            get {
                return this.ApplicationLabelField;
            }
            set {
                this.ApplicationLabelField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ApplicationLabelPrintRequirement {
            get {
                return this.ApplicationLabelPrintRequirementField;
            }
            set {
                this.ApplicationLabelPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ApplicationPrimaryAccountNumberSequenceNumber {
            get {
                return this.ApplicationPrimaryAccountNumberSequenceNumberField;
            }
            set {
                this.ApplicationPrimaryAccountNumberSequenceNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ApplicationPrimaryAccountNumberSequenceNumberPrintRequirement {
            get {
                return this.ApplicationPrimaryAccountNumberSequenceNumberPrintRequirementField;
            }
            set {
                this.ApplicationPrimaryAccountNumberSequenceNumberPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(Order=10)]
        public string ApplicationPreferredName {
            get {
                return this.ApplicationPreferredNameField;
            }
            set {
                this.ApplicationPreferredNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=11)]
        public int ApplicationPreferredNamePrintRequirement {
            get {
                return this.ApplicationPreferredNamePrintRequirementField;
            }
            set {
                this.ApplicationPreferredNamePrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=12)]
        public string CardholderVerificationMethodResult {
            get {
                return this.CardholderVerificationMethodResultField;
            }
            set {
                this.CardholderVerificationMethodResultField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=13)]
        public int CardholderVerificationMethodResultPrintRequirement {
            get {
                return this.CardholderVerificationMethodResultPrintRequirementField;
            }
            set {
                this.CardholderVerificationMethodResultPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=14)]
        public string CryptogramInformationData {
            get {
                return this.CryptogramInformationDataField;
            }
            set {
                this.CryptogramInformationDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=15)]
        public int CryptogramInformationDataPrintRequirement {
            get {
                return this.CryptogramInformationDataPrintRequirementField;
            }
            set {
                this.CryptogramInformationDataPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=16)]
        public string TerminalVerificationResult {
            get {
                return this.TerminalVerificationResultField;
            }
            set {
                this.TerminalVerificationResultField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=17)]
        public int TerminalVerificationResultPrintRequirement {
            get {
                return this.TerminalVerificationResultPrintRequirementField;
            }
            set {
                this.TerminalVerificationResultPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=18)]
        public string TransactionStatusInformation {
            get {
                return this.TransactionStatusInformationField;
            }
            set {
                this.TransactionStatusInformationField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=19)]
        public int IssuerCodeTableIndexPrintRequirement {
            get {
                return this.IssuerCodeTableIndexPrintRequirementField;
            }
            set {
                this.IssuerCodeTableIndexPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=20)]
        public int TransactionStatusInformationPrintRequirement {
            get {
                return this.TransactionStatusInformationPrintRequirementField;
            }
            set {
                this.TransactionStatusInformationPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=21)]
        public string IssuerCodeTableIndex {
            get {
                return this.IssuerCodeTableIndexField;
            }
            set {
                this.IssuerCodeTableIndexField = value;
            }
        }
    }
}
