namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="TransactionDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class TransactionDetails {
        
        private int CurrencyIdField;
        
        private decimal AmountField;
        
        private int CardholderEngagementMethodField;
        
        private int AuthorizationTypeField;
        
        private string CardAcceptorTransactionReferenceField;

        private bool CancelOnPaymentDeclineField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int CurrencyId {
            get {
                return this.CurrencyIdField;
            }
            set {
                this.CurrencyIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public decimal Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int CardholderEngagementMethod {
            get {
                return this.CardholderEngagementMethodField;
            }
            set {
                this.CardholderEngagementMethodField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public int AuthorizationType {
            get {
                return this.AuthorizationTypeField;
            }
            set {
                this.AuthorizationTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string CardAcceptorTransactionReference {
            get {
                return this.CardAcceptorTransactionReferenceField;
            }
            set {
                this.CardAcceptorTransactionReferenceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public bool CancelOnPaymentDecline {
            get {
                return this.CancelOnPaymentDeclineField;
            }
            set {
                this.CancelOnPaymentDeclineField = value;
            }
        }
    }
}
