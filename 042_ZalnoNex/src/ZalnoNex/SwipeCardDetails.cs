namespace ZalnoNex
{
    using System.Runtime.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SwipeCardDetails", Namespace="http://velletix.com/axept/terminal/integration/printing/eft")]
    public class SwipeCardDetails : CardDetailsBaseClass {
        
        private string CardIssueNumberField;
        
        private int CardIssueNumberPrintRequirementField;
        
        private string CardSchemeNameField;
        
        private int CardSchemeNamePrintRequirementField;
        
        private string ExpiryDateField;
        
        private int ExpiryDatePrintRequirementField;
        
        private string StartDateField;
        
        private int StartDatePrintRequirementField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardIssueNumber {
            get {
                return this.CardIssueNumberField;
            }
            set {
                this.CardIssueNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int CardIssueNumberPrintRequirement {
            get {
                return this.CardIssueNumberPrintRequirementField;
            }
            set {
                this.CardIssueNumberPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string CardSchemeName {
            get {
                return this.CardSchemeNameField;
            }
            set {
                this.CardSchemeNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int CardSchemeNamePrintRequirement {
            get {
                return this.CardSchemeNamePrintRequirementField;
            }
            set {
                this.CardSchemeNamePrintRequirementField = value;
            }
        }

        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ExpiryDate {
            get {
                return this.ExpiryDateField;
            }
            set {
                this.ExpiryDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ExpiryDatePrintRequirement {
            get {
                return this.ExpiryDatePrintRequirementField;
            }
            set {
                this.ExpiryDatePrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string StartDate {
            get {
                return this.StartDateField;
            }
            set {
                this.StartDateField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int StartDatePrintRequirement {
            get {
                return this.StartDatePrintRequirementField;
            }
            set {
                this.StartDatePrintRequirementField = value;
            }
        }
    }
}
