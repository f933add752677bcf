namespace ZalnoNex
{
    using System.Runtime.Serialization;


    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardDetailsBaseClass", Namespace="http://velletix.com/axept/terminal/integration/printing/eft")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SwipeCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(KeyedCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(AccountOnFileCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntegratedCircuitCardFallbackToSwipeCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ContactlessEmvCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(ContactlessMagneticStripeDataCardDetails))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(IntegratedCircuitCardDetails))]
    public class CardDetailsBaseClass {
        
        private string PrimaryAccountNumberField;
        
        private int PrimaryAccountNumberPrintRequirementField;
        
        private Barcode TokenField;
        
        private int TokenPrintRequirementField;
        
        private string CardholderCultureField;
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string PrimaryAccountNumber {
            get {
                return this.PrimaryAccountNumberField;
            }
            set {
                this.PrimaryAccountNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int PrimaryAccountNumberPrintRequirement {
            get {
                return this.PrimaryAccountNumberPrintRequirementField;
            }
            set {
                this.PrimaryAccountNumberPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public Barcode Token {
            get {
                return this.TokenField;
            }
            set {
                this.TokenField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int TokenPrintRequirement {
            get {
                return this.TokenPrintRequirementField;
            }
            set {
                this.TokenPrintRequirementField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public string CardholderCulture {
            get {
                return this.CardholderCultureField;
            }
            set {
                this.CardholderCultureField = value;
            }
        }
    }
}
