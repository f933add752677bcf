namespace EcrComInterface {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CashQRResponse", Namespace="http://schemas.datacontract.org/2004/07/")]
    public partial class CashQRResponse {
        
        private decimal PosAmountField;
        
        private string PosAuthCodeField;
        
        private string PosBatchNumberField;
        
        private int PosCVMIdField;
        
        private int PosCardEntryModeIdField;
        
        private string PosCurrencyCodeField;
        
        private string PosDateField;
        
        private string PosDccAmountField;
        
        private string PosDccCommissionField;
        
        private string PosDccCurrencyCodeField;
        
        private string PosDccCurrencySymbolField;
        
        private int PosDccIndicatorIdField;
        
        private string PosDccMarkupField;
        
        private string PosDccRateField;
        
        private DccReceiptLines PosDccReceiptLinesField;
        
        private string PosEmvAidField;
        
        private string PosEmvAppNameField;
        
        private string PosEmvCryptogramField;
        
        private string PosEmvTVRField;
        
        private string PosInvoiceNumberField;
        
        private string PosIssuerNameField;
        
        private string PosPanField;
        
        private string PosRRNField;
        
        private string PosReceiptField;
        
        private string PosReceiptFooter1Field;
        
        private string PosReceiptFooter2Field;
        
        private string PosReceiptFooter3Field;
        
        private string PosReceiptFooter4Field;
        
        private string PosReceiptHeader1Field;
        
        private string PosReceiptHeader2Field;
        
        private string PosReceiptHeader3Field;
        
        private string PosReceiptHeader4Field;
        
        private string PosRespCodeField;
        
        private int PosRespStatusField;
        
        private string PosRespTextField;
        
        private string PosStanField;
        
        private string PosTimeField;
        
        private string PosTxnNameField;
        
        private string WebResponseErrorDescField;
        
        private EnumsWebCallStatus WebResponseStatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PosAmount {
            get {
                return this.PosAmountField;
            }
            set {
                this.PosAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosAuthCode {
            get {
                return this.PosAuthCodeField;
            }
            set {
                this.PosAuthCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosBatchNumber {
            get {
                return this.PosBatchNumberField;
            }
            set {
                this.PosBatchNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCVMId {
            get {
                return this.PosCVMIdField;
            }
            set {
                this.PosCVMIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCardEntryModeId {
            get {
                return this.PosCardEntryModeIdField;
            }
            set {
                this.PosCardEntryModeIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosCurrencyCode {
            get {
                return this.PosCurrencyCodeField;
            }
            set {
                this.PosCurrencyCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDate {
            get {
                return this.PosDateField;
            }
            set {
                this.PosDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccAmount {
            get {
                return this.PosDccAmountField;
            }
            set {
                this.PosDccAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCommission {
            get {
                return this.PosDccCommissionField;
            }
            set {
                this.PosDccCommissionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencyCode {
            get {
                return this.PosDccCurrencyCodeField;
            }
            set {
                this.PosDccCurrencyCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencySymbol {
            get {
                return this.PosDccCurrencySymbolField;
            }
            set {
                this.PosDccCurrencySymbolField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosDccIndicatorId {
            get {
                return this.PosDccIndicatorIdField;
            }
            set {
                this.PosDccIndicatorIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccMarkup {
            get {
                return this.PosDccMarkupField;
            }
            set {
                this.PosDccMarkupField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccRate {
            get {
                return this.PosDccRateField;
            }
            set {
                this.PosDccRateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public DccReceiptLines PosDccReceiptLines {
            get {
                return this.PosDccReceiptLinesField;
            }
            set {
                this.PosDccReceiptLinesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAid {
            get {
                return this.PosEmvAidField;
            }
            set {
                this.PosEmvAidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAppName {
            get {
                return this.PosEmvAppNameField;
            }
            set {
                this.PosEmvAppNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvCryptogram {
            get {
                return this.PosEmvCryptogramField;
            }
            set {
                this.PosEmvCryptogramField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvTVR {
            get {
                return this.PosEmvTVRField;
            }
            set {
                this.PosEmvTVRField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosInvoiceNumber {
            get {
                return this.PosInvoiceNumberField;
            }
            set {
                this.PosInvoiceNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosIssuerName {
            get {
                return this.PosIssuerNameField;
            }
            set {
                this.PosIssuerNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosPan {
            get {
                return this.PosPanField;
            }
            set {
                this.PosPanField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRRN {
            get {
                return this.PosRRNField;
            }
            set {
                this.PosRRNField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceipt {
            get {
                return this.PosReceiptField;
            }
            set {
                this.PosReceiptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter1 {
            get {
                return this.PosReceiptFooter1Field;
            }
            set {
                this.PosReceiptFooter1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter2 {
            get {
                return this.PosReceiptFooter2Field;
            }
            set {
                this.PosReceiptFooter2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter3 {
            get {
                return this.PosReceiptFooter3Field;
            }
            set {
                this.PosReceiptFooter3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter4 {
            get {
                return this.PosReceiptFooter4Field;
            }
            set {
                this.PosReceiptFooter4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader1 {
            get {
                return this.PosReceiptHeader1Field;
            }
            set {
                this.PosReceiptHeader1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader2 {
            get {
                return this.PosReceiptHeader2Field;
            }
            set {
                this.PosReceiptHeader2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader3 {
            get {
                return this.PosReceiptHeader3Field;
            }
            set {
                this.PosReceiptHeader3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader4 {
            get {
                return this.PosReceiptHeader4Field;
            }
            set {
                this.PosReceiptHeader4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespCode {
            get {
                return this.PosRespCodeField;
            }
            set {
                this.PosRespCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosRespStatus {
            get {
                return this.PosRespStatusField;
            }
            set {
                this.PosRespStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespText {
            get {
                return this.PosRespTextField;
            }
            set {
                this.PosRespTextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosStan {
            get {
                return this.PosStanField;
            }
            set {
                this.PosStanField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTime {
            get {
                return this.PosTimeField;
            }
            set {
                this.PosTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTxnName {
            get {
                return this.PosTxnNameField;
            }
            set {
                this.PosTxnNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WebResponseErrorDesc {
            get {
                return this.WebResponseErrorDescField;
            }
            set {
                this.WebResponseErrorDescField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EnumsWebCallStatus WebResponseStatus {
            get {
                return this.WebResponseStatusField;
            }
            set {
                this.WebResponseStatusField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CashOutRequest", Namespace="http://schemas.datacontract.org/2004/07/")]
    public partial class CashOutRequest {
        
        private EcrConfig ConfigField;
        
        private decimal EcrAmountField;
        
        private EcrPrinter PrinterField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EcrConfig Config {
            get {
                return this.ConfigField;
            }
            set {
                this.ConfigField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal EcrAmount {
            get {
                return this.EcrAmountField;
            }
            set {
                this.EcrAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EcrPrinter Printer {
            get {
                return this.PrinterField;
            }
            set {
                this.PrinterField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CashOutResponse", Namespace="http://schemas.datacontract.org/2004/07/")]
    public partial class CashOutResponse {
        
        private decimal PosAmountField;
        
        private string PosAuthCodeField;
        
        private string PosBatchNumberField;
        
        private int PosCVMIdField;
        
        private int PosCardEntryModeIdField;
        
        private string PosCurrencyCodeField;
        
        private string PosDateField;
        
        private string PosDccAmountField;
        
        private string PosDccCommissionField;
        
        private string PosDccCurrencyCodeField;
        
        private string PosDccCurrencySymbolField;
        
        private int PosDccIndicatorIdField;
        
        private string PosDccMarkupField;
        
        private string PosDccRateField;
        
        private string PosEmvAidField;
        
        private string PosEmvAppNameField;
        
        private string PosEmvCryptogramField;
        
        private string PosEmvTVRField;
        
        private string PosInvoiceNumberField;
        
        private string PosIssuerNameField;
        
        private string PosPanField;
        
        private string PosRRNField;
        
        private string PosReceiptField;
        
        private string PosReceiptFooter1Field;
        
        private string PosReceiptFooter2Field;
        
        private string PosReceiptFooter3Field;
        
        private string PosReceiptFooter4Field;
        
        private string PosReceiptHeader1Field;
        
        private string PosReceiptHeader2Field;
        
        private string PosReceiptHeader3Field;
        
        private string PosReceiptHeader4Field;
        
        private string PosRespCodeField;
        
        private int PosRespStatusField;
        
        private string PosRespTextField;
        
        private string PosStanField;
        
        private string PosTimeField;
        
        private string PosTxnNameField;
        
        private string WebResponseErrorDescField;
        
        private EnumsWebCallStatus WebResponseStatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PosAmount {
            get {
                return this.PosAmountField;
            }
            set {
                this.PosAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosAuthCode {
            get {
                return this.PosAuthCodeField;
            }
            set {
                this.PosAuthCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosBatchNumber {
            get {
                return this.PosBatchNumberField;
            }
            set {
                this.PosBatchNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCVMId {
            get {
                return this.PosCVMIdField;
            }
            set {
                this.PosCVMIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCardEntryModeId {
            get {
                return this.PosCardEntryModeIdField;
            }
            set {
                this.PosCardEntryModeIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosCurrencyCode {
            get {
                return this.PosCurrencyCodeField;
            }
            set {
                this.PosCurrencyCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDate {
            get {
                return this.PosDateField;
            }
            set {
                this.PosDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccAmount {
            get {
                return this.PosDccAmountField;
            }
            set {
                this.PosDccAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCommission {
            get {
                return this.PosDccCommissionField;
            }
            set {
                this.PosDccCommissionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencyCode {
            get {
                return this.PosDccCurrencyCodeField;
            }
            set {
                this.PosDccCurrencyCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencySymbol {
            get {
                return this.PosDccCurrencySymbolField;
            }
            set {
                this.PosDccCurrencySymbolField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosDccIndicatorId {
            get {
                return this.PosDccIndicatorIdField;
            }
            set {
                this.PosDccIndicatorIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccMarkup {
            get {
                return this.PosDccMarkupField;
            }
            set {
                this.PosDccMarkupField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccRate {
            get {
                return this.PosDccRateField;
            }
            set {
                this.PosDccRateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAid {
            get {
                return this.PosEmvAidField;
            }
            set {
                this.PosEmvAidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAppName {
            get {
                return this.PosEmvAppNameField;
            }
            set {
                this.PosEmvAppNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvCryptogram {
            get {
                return this.PosEmvCryptogramField;
            }
            set {
                this.PosEmvCryptogramField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvTVR {
            get {
                return this.PosEmvTVRField;
            }
            set {
                this.PosEmvTVRField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosInvoiceNumber {
            get {
                return this.PosInvoiceNumberField;
            }
            set {
                this.PosInvoiceNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosIssuerName {
            get {
                return this.PosIssuerNameField;
            }
            set {
                this.PosIssuerNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosPan {
            get {
                return this.PosPanField;
            }
            set {
                this.PosPanField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRRN {
            get {
                return this.PosRRNField;
            }
            set {
                this.PosRRNField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceipt {
            get {
                return this.PosReceiptField;
            }
            set {
                this.PosReceiptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter1 {
            get {
                return this.PosReceiptFooter1Field;
            }
            set {
                this.PosReceiptFooter1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter2 {
            get {
                return this.PosReceiptFooter2Field;
            }
            set {
                this.PosReceiptFooter2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter3 {
            get {
                return this.PosReceiptFooter3Field;
            }
            set {
                this.PosReceiptFooter3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter4 {
            get {
                return this.PosReceiptFooter4Field;
            }
            set {
                this.PosReceiptFooter4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader1 {
            get {
                return this.PosReceiptHeader1Field;
            }
            set {
                this.PosReceiptHeader1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader2 {
            get {
                return this.PosReceiptHeader2Field;
            }
            set {
                this.PosReceiptHeader2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader3 {
            get {
                return this.PosReceiptHeader3Field;
            }
            set {
                this.PosReceiptHeader3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader4 {
            get {
                return this.PosReceiptHeader4Field;
            }
            set {
                this.PosReceiptHeader4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespCode {
            get {
                return this.PosRespCodeField;
            }
            set {
                this.PosRespCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosRespStatus {
            get {
                return this.PosRespStatusField;
            }
            set {
                this.PosRespStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespText {
            get {
                return this.PosRespTextField;
            }
            set {
                this.PosRespTextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosStan {
            get {
                return this.PosStanField;
            }
            set {
                this.PosStanField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTime {
            get {
                return this.PosTimeField;
            }
            set {
                this.PosTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTxnName {
            get {
                return this.PosTxnNameField;
            }
            set {
                this.PosTxnNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WebResponseErrorDesc {
            get {
                return this.WebResponseErrorDescField;
            }
            set {
                this.WebResponseErrorDescField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EnumsWebCallStatus WebResponseStatus {
            get {
                return this.WebResponseStatusField;
            }
            set {
                this.WebResponseStatusField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RefundRequest", Namespace="http://schemas.datacontract.org/2004/07/")]
    public partial class RefundRequest {
        
        private EcrConfig ConfigField;
        
        private decimal EcrAmountField;
        
        private EcrPrinter PrinterField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EcrConfig Config {
            get {
                return this.ConfigField;
            }
            set {
                this.ConfigField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal EcrAmount {
            get {
                return this.EcrAmountField;
            }
            set {
                this.EcrAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EcrPrinter Printer {
            get {
                return this.PrinterField;
            }
            set {
                this.PrinterField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RefundResponse", Namespace="http://schemas.datacontract.org/2004/07/")]
    public partial class RefundResponse {
        
        private decimal PosAmountField;
        
        private string PosAuthCodeField;
        
        private string PosBatchNumberField;
        
        private int PosCVMIdField;
        
        private int PosCardEntryModeIdField;
        
        private string PosCurrencyCodeField;
        
        private string PosDateField;
        
        private string PosDccAmountField;
        
        private string PosDccCommissionField;
        
        private string PosDccCurrencyCodeField;
        
        private string PosDccCurrencySymbolField;
        
        private int PosDccIndicatorIdField;
        
        private string PosDccMarkupField;
        
        private string PosDccRateField;
        
        private string PosEmvAidField;
        
        private string PosEmvAppNameField;
        
        private string PosEmvCryptogramField;
        
        private string PosEmvTVRField;
        
        private string PosInvoiceNumberField;
        
        private string PosIssuerNameField;
        
        private string PosPanField;
        
        private string PosRRNField;
        
        private string PosReceiptField;
        
        private string PosReceiptFooter1Field;
        
        private string PosReceiptFooter2Field;
        
        private string PosReceiptFooter3Field;
        
        private string PosReceiptFooter4Field;
        
        private string PosReceiptHeader1Field;
        
        private string PosReceiptHeader2Field;
        
        private string PosReceiptHeader3Field;
        
        private string PosReceiptHeader4Field;
        
        private string PosRespCodeField;
        
        private int PosRespStatusField;
        
        private string PosRespTextField;
        
        private string PosStanField;
        
        private string PosTimeField;
        
        private string PosTxnNameField;
        
        private string WebResponseErrorDescField;
        
        private EnumsWebCallStatus WebResponseStatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PosAmount {
            get {
                return this.PosAmountField;
            }
            set {
                this.PosAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosAuthCode {
            get {
                return this.PosAuthCodeField;
            }
            set {
                this.PosAuthCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosBatchNumber {
            get {
                return this.PosBatchNumberField;
            }
            set {
                this.PosBatchNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCVMId {
            get {
                return this.PosCVMIdField;
            }
            set {
                this.PosCVMIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCardEntryModeId {
            get {
                return this.PosCardEntryModeIdField;
            }
            set {
                this.PosCardEntryModeIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosCurrencyCode {
            get {
                return this.PosCurrencyCodeField;
            }
            set {
                this.PosCurrencyCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDate {
            get {
                return this.PosDateField;
            }
            set {
                this.PosDateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccAmount {
            get {
                return this.PosDccAmountField;
            }
            set {
                this.PosDccAmountField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCommission {
            get {
                return this.PosDccCommissionField;
            }
            set {
                this.PosDccCommissionField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencyCode {
            get {
                return this.PosDccCurrencyCodeField;
            }
            set {
                this.PosDccCurrencyCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencySymbol {
            get {
                return this.PosDccCurrencySymbolField;
            }
            set {
                this.PosDccCurrencySymbolField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosDccIndicatorId {
            get {
                return this.PosDccIndicatorIdField;
            }
            set {
                this.PosDccIndicatorIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccMarkup {
            get {
                return this.PosDccMarkupField;
            }
            set {
                this.PosDccMarkupField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccRate {
            get {
                return this.PosDccRateField;
            }
            set {
                this.PosDccRateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAid {
            get {
                return this.PosEmvAidField;
            }
            set {
                this.PosEmvAidField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAppName {
            get {
                return this.PosEmvAppNameField;
            }
            set {
                this.PosEmvAppNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvCryptogram {
            get {
                return this.PosEmvCryptogramField;
            }
            set {
                this.PosEmvCryptogramField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvTVR {
            get {
                return this.PosEmvTVRField;
            }
            set {
                this.PosEmvTVRField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosInvoiceNumber {
            get {
                return this.PosInvoiceNumberField;
            }
            set {
                this.PosInvoiceNumberField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosIssuerName {
            get {
                return this.PosIssuerNameField;
            }
            set {
                this.PosIssuerNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosPan {
            get {
                return this.PosPanField;
            }
            set {
                this.PosPanField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRRN {
            get {
                return this.PosRRNField;
            }
            set {
                this.PosRRNField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceipt {
            get {
                return this.PosReceiptField;
            }
            set {
                this.PosReceiptField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter1 {
            get {
                return this.PosReceiptFooter1Field;
            }
            set {
                this.PosReceiptFooter1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter2 {
            get {
                return this.PosReceiptFooter2Field;
            }
            set {
                this.PosReceiptFooter2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter3 {
            get {
                return this.PosReceiptFooter3Field;
            }
            set {
                this.PosReceiptFooter3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter4 {
            get {
                return this.PosReceiptFooter4Field;
            }
            set {
                this.PosReceiptFooter4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader1 {
            get {
                return this.PosReceiptHeader1Field;
            }
            set {
                this.PosReceiptHeader1Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader2 {
            get {
                return this.PosReceiptHeader2Field;
            }
            set {
                this.PosReceiptHeader2Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader3 {
            get {
                return this.PosReceiptHeader3Field;
            }
            set {
                this.PosReceiptHeader3Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader4 {
            get {
                return this.PosReceiptHeader4Field;
            }
            set {
                this.PosReceiptHeader4Field = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespCode {
            get {
                return this.PosRespCodeField;
            }
            set {
                this.PosRespCodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int PosRespStatus {
            get {
                return this.PosRespStatusField;
            }
            set {
                this.PosRespStatusField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespText {
            get {
                return this.PosRespTextField;
            }
            set {
                this.PosRespTextField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosStan {
            get {
                return this.PosStanField;
            }
            set {
                this.PosStanField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTime {
            get {
                return this.PosTimeField;
            }
            set {
                this.PosTimeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTxnName {
            get {
                return this.PosTxnNameField;
            }
            set {
                this.PosTxnNameField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string WebResponseErrorDesc {
            get {
                return this.WebResponseErrorDescField;
            }
            set {
                this.WebResponseErrorDescField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public EnumsWebCallStatus WebResponseStatus {
            get {
                return this.WebResponseStatusField;
            }
            set {
                this.WebResponseStatusField = value;
            }
        }
    }
}
