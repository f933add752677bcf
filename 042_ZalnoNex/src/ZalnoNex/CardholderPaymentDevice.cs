namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="CardholderPaymentDevice", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class CardholderPaymentDevice {
        
        private System.Guid IdField;
        
        private int ConnectionStatusField;
        
        private int WaitStatusField;
        
        private string DeviceTypeField;
        
        private string SerialNumberField;
        
        private bool ProcessingRequestField;
        
        private bool IntegratedCircuitCardReaderHasCardField;
        
        private int StorageSpaceRemainingPercentageField;
        
        private string FunctionCodeField;
        
        private bool ContactlessCardPresentField;
        
        private int MerchantStoreKeyStatusField;
        
        private int SecureReadAndExchangeOfDataModuleStatusField;

        private string SoftwareVersionNumberField;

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
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=3)]
        public string DeviceType {
            get {
                return this.DeviceTypeField;
            }
            set {
                this.DeviceTypeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=4)]
        public string SerialNumber {
            get {
                return this.SerialNumberField;
            }
            set {
                this.SerialNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=5)]
        public bool ProcessingRequest {
            get {
                return this.ProcessingRequestField;
            }
            set {
                this.ProcessingRequestField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=6)]
        public bool IntegratedCircuitCardReaderHasCard {
            get {
                return this.IntegratedCircuitCardReaderHasCardField;
            }
            set {
                this.IntegratedCircuitCardReaderHasCardField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=7)]
        public int StorageSpaceRemainingPercentage {
            get {
                return this.StorageSpaceRemainingPercentageField;
            }
            set {
                this.StorageSpaceRemainingPercentageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=8)]
        public string FunctionCode {
            get {
                return this.FunctionCodeField;
            }
            set {
                this.FunctionCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=9)]
        public bool ContactlessCardPresent {
            get {
                return this.ContactlessCardPresentField;
            }
            set {
                this.ContactlessCardPresentField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=10)]
        public int MerchantStoreKeyStatus {
            get {
                return this.MerchantStoreKeyStatusField;
            }
            set {
                this.MerchantStoreKeyStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
        public int SecureReadAndExchangeOfDataModuleStatus {
            get {
                return this.SecureReadAndExchangeOfDataModuleStatusField;
            }
            set {
                this.SecureReadAndExchangeOfDataModuleStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=12)]
        public string SoftwareVersionNumber {
            get {
                return this.SoftwareVersionNumberField;
            }
            set {
                this.SoftwareVersionNumberField = value;
            }
        }
    }
}
