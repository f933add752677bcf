namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardholderPaymentDeviceManager", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class CardholderPaymentDeviceManager {
        
        private System.Guid IdField;
        
        private int ConnectionStatusField;
        
        private int WaitStatusField;
        
        private CardholderPaymentDevice[] CardholderPaymentDevicesField;
        
        private int StorageSpaceRemainingPercentageField;
        
        private bool IntegratedCircuitCardReaderHasCardField;
        
        private string FunctionCodeField;

        private bool ContactlessCardPresentField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public int ConnectionStatus {
            get {
                return this.ConnectionStatusField;
            }
            set {
                this.ConnectionStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public int WaitStatus {
            get {
                return this.WaitStatusField;
            }
            set {
                this.WaitStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=3)]
        public CardholderPaymentDevice[] CardholderPaymentDevices {
            get {
                return this.CardholderPaymentDevicesField;
            }
            set {
                this.CardholderPaymentDevicesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=4)]
        public int StorageSpaceRemainingPercentage {
            get {
                return this.StorageSpaceRemainingPercentageField;
            }
            set {
                this.StorageSpaceRemainingPercentageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public bool IntegratedCircuitCardReaderHasCard {
            get {
                return this.IntegratedCircuitCardReaderHasCardField;
            }
            set {
                this.IntegratedCircuitCardReaderHasCardField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public string FunctionCode {
            get {
                return this.FunctionCodeField;
            }
            set {
                this.FunctionCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=7)]
        public bool ContactlessCardPresent {
            get {
                return this.ContactlessCardPresentField;
            }
            set {
                this.ContactlessCardPresentField = value;
            }
        }
    }
}
