namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Payment", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class Payment {
        
        private string IdField;
        
        private int PaymentTypeField;
        
        private System.DateTime PaymentDateField;
        
        private AmountDetails AmountField;
        
        private int StatusField;
        
        private System.Guid TransactionIdField;
        
        private string CardAcceptorPaymentReferenceField;
        
        private int CardholderEngagementMethodField;
        
        private int AuthorizationTypeField;
        
        private int ErrorCodeField;
        
        private CardIdentified CardDetailsField;
        
        private PrintReceipts PrintReceiptsField;

        private string AuthorizationCodeField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int PaymentType {
            get {
                return this.PaymentTypeField;
            }
            set {
                this.PaymentTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public System.DateTime PaymentDate {
            get {
                return this.PaymentDateField;
            }
            set {
                this.PaymentDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public AmountDetails Amount {
            get {
                return this.AmountField;
            }
            set {
                this.AmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public int Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public System.Guid TransactionId {
            get {
                return this.TransactionIdField;
            }
            set {
                this.TransactionIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public string CardAcceptorPaymentReference {
            get {
                return this.CardAcceptorPaymentReferenceField;
            }
            set {
                this.CardAcceptorPaymentReferenceField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public int CardholderEngagementMethod {
            get {
                return this.CardholderEngagementMethodField;
            }
            set {
                this.CardholderEngagementMethodField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=8)]
        public int AuthorizationType {
            get {
                return this.AuthorizationTypeField;
            }
            set {
                this.AuthorizationTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=9)]
        public int ErrorCode {
            get {
                return this.ErrorCodeField;
            }
            set {
                this.ErrorCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=10)]
        public CardIdentified CardDetails {
            get {
                return this.CardDetailsField;
            }
            set {
                this.CardDetailsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
        public PrintReceipts PrintReceipts {
            get {
                return this.PrintReceiptsField;
            }
            set {
                this.PrintReceiptsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=12)]
        public string AuthorizationCode {
            get {
                return this.AuthorizationCodeField;
            }
            set {
                this.AuthorizationCodeField = value;
            }
        }
    }
}
