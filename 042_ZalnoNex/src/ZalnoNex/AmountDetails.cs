namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AmountDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class AmountDetails {
        
        private int CurrencyIdField;
        
        private decimal AmountField;
        
        private decimal CashbackField;
        
        private decimal GratuityField;
        
        private decimal CharitableDonationField;
        
        private decimal TotalAmountField;

        private decimal SurchargeField;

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
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=2)]
        public decimal Cashback {
            get {
                return this.CashbackField;
            }
            set {
                this.CashbackField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public decimal Gratuity {
            get {
                return this.GratuityField;
            }
            set {
                this.GratuityField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public decimal CharitableDonation {
            get {
                return this.CharitableDonationField;
            }
            set {
                this.CharitableDonationField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=5)]
        public decimal TotalAmount {
            get {
                return this.TotalAmountField;
            }
            set {
                this.TotalAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public decimal Surcharge {
            get {
                return this.SurchargeField;
            }
            set {
                this.SurchargeField = value;
            }
        }
    }
}
