namespace ZalnoNex {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="LogOnDetails", Namespace="http://velletix.com/valdavex/terminal/integration")]
    public class LogOnDetails {
        
        private int MerchantDepartmentIdField;
        
        private string LogOnIdField;

        private string LogOnPasswordField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int MerchantDepartmentId {
            get {
                return this.MerchantDepartmentIdField;
            }
            set {
                this.MerchantDepartmentIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=1)]
        public string LogOnId {
            get {
                return this.LogOnIdField;
            }
            set {
                this.LogOnIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true, Order=2)]
        public string LogOnPassword {
            get {
                return this.LogOnPasswordField;
            }
            set {
                this.LogOnPasswordField = value;
            }
        }
    }
}
