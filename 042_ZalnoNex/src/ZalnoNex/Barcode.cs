namespace ZalnoNex
{
    using System.Runtime.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="Barcode", Namespace="http://velletix.com/axept/terminal/integration/printing")]
    public class Barcode {
        
        private int BarcodeFormatField;
        
        private string BarcodeValueField;


        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public int BarcodeFormat {
            get {
                return this.BarcodeFormatField;
            }
            set {
                this.BarcodeFormatField = value;
            }
        }
        
        /// <remarks/>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired=true)]
        public string BarcodeValue {
            get {
                return this.BarcodeValueField;
            }
            set {
                this.BarcodeValueField = value;
            }
        }
    }
}
