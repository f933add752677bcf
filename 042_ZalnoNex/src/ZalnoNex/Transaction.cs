namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Transaction", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class Transaction {
        
        private System.Guid IdField;
        
        private System.DateTime TransactionDateField;
        
        private AmountDetails AmountField;
        
        private int StatusField;
        
        private string CardAcceptorTransactionReferenceField;
        
        private int CardholderEngagementMethodField;
        
        private int AuthorizationTypeField;
        
        private int ErrorCodeField;

        private Payment[] PaymentsField;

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
        public System.DateTime TransactionDate {
            get {
                return this.TransactionDateField;
            }
            set {
                this.TransactionDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public AmountDetails Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public int Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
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
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public int CardholderEngagementMethod {
            get {
                return this.CardholderEngagementMethodField;
            }
            set {
                this.CardholderEngagementMethodField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=6)]
        public int AuthorizationType {
            get {
                return this.AuthorizationTypeField;
            }
            set {
                this.AuthorizationTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public int ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                this.ErrorCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=8)]
        public Payment[] Payments {
            get {
                return this.PaymentsField;
            }
            set {
                this.PaymentsField = value;
            }
        }
    }
}
