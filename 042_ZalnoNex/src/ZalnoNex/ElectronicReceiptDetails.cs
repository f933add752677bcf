namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="ElectronicReceiptDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class ElectronicReceiptDetails {
        
        private int ElectronicReceiptSettingIdField;
        
        private string MobileNumberField;

        private string EmailAddressField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int ElectronicReceiptSettingId {
            get {
                return this.ElectronicReceiptSettingIdField;
            }
            set {
                this.ElectronicReceiptSettingIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false)]
        public string MobileNumber {
            get {
                return this.MobileNumberField;
            }
            set {
                this.MobileNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string EmailAddress {
            get {
                return this.EmailAddressField;
            }
            set {
                this.EmailAddressField = value;
            }
        }
    }
}
