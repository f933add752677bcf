namespace EcrComInterface {
    using System.Runtime.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SaleRequest", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class SaleRequest : object {
        
        private EcrConfig ConfigField;
        
        private decimal EcrAmountField;
        
        private EcrPrinter PrinterField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EcrConfig Config {
            get {
                return this.ConfigField;
            }
            set {
                this.ConfigField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public decimal EcrAmount {
            get {
                return this.EcrAmountField;
            }
            set {
                this.EcrAmountField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="EcrConfig", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class EcrConfig : object {
        
        private string EcrCurrencyCodeField;
        
        private string EcrTillerFullNameField;
        
        private string EcrTillerUserNameField;
        
        private string IntegratorNameField;
        
        private string MerchantSecureKeyField;
        
        private string MidField;
        
        private string TenantField;
        
        private string TidField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string EcrCurrencyCode {
            get {
                return this.EcrCurrencyCodeField;
            }
            set {
                this.EcrCurrencyCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string EcrTillerFullName {
            get {
                return this.EcrTillerFullNameField;
            }
            set {
                this.EcrTillerFullNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string EcrTillerUserName {
            get {
                return this.EcrTillerUserNameField;
            }
            set {
                this.EcrTillerUserNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string IntegratorName {
            get {
                return this.IntegratorNameField;
            }
            set {
                this.IntegratorNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string MerchantSecureKey {
            get {
                return this.MerchantSecureKeyField;
            }
            set {
                this.MerchantSecureKeyField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Mid {
            get {
                return this.MidField;
            }
            set {
                this.MidField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Tenant {
            get {
                return this.TenantField;
            }
            set {
                this.TenantField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Tid {
            get {
                return this.TidField;
            }
            set {
                this.TidField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="EcrPrinter", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class EcrPrinter : object {
        
        private int EnablePrintPosReceiptField;
        
        private int EnablePrintReceiptNoteField;
        
        private string InvoiceNumberField;
        
        private int PrinterWidthField;
        
        private string ReceiptNoteField;
        
        private string ReferenceNumberField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EnablePrintPosReceipt {
            get {
                return this.EnablePrintPosReceiptField;
            }
            set {
                this.EnablePrintPosReceiptField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int EnablePrintReceiptNote {
            get {
                return this.EnablePrintReceiptNoteField;
            }
            set {
                this.EnablePrintReceiptNoteField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string InvoiceNumber {
            get {
                return this.InvoiceNumberField;
            }
            set {
                this.InvoiceNumberField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PrinterWidth {
            get {
                return this.PrinterWidthField;
            }
            set {
                this.PrinterWidthField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ReceiptNote {
            get {
                return this.ReceiptNoteField;
            }
            set {
                this.ReceiptNoteField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ReferenceNumber {
            get {
                return this.ReferenceNumberField;
            }
            set {
                this.ReferenceNumberField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SaleResponse", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class SaleResponse : object {
        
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
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PosAmount {
            get {
                return this.PosAmountField;
            }
            set {
                this.PosAmountField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosAuthCode {
            get {
                return this.PosAuthCodeField;
            }
            set {
                this.PosAuthCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosBatchNumber {
            get {
                return this.PosBatchNumberField;
            }
            set {
                this.PosBatchNumberField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCVMId {
            get {
                return this.PosCVMIdField;
            }
            set {
                this.PosCVMIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCardEntryModeId {
            get {
                return this.PosCardEntryModeIdField;
            }
            set {
                this.PosCardEntryModeIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosCurrencyCode {
            get {
                return this.PosCurrencyCodeField;
            }
            set {
                this.PosCurrencyCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDate {
            get {
                return this.PosDateField;
            }
            set {
                this.PosDateField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccAmount {
            get {
                return this.PosDccAmountField;
            }
            set {
                this.PosDccAmountField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCommission {
            get {
                return this.PosDccCommissionField;
            }
            set {
                this.PosDccCommissionField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencyCode {
            get {
                return this.PosDccCurrencyCodeField;
            }
            set {
                this.PosDccCurrencyCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencySymbol {
            get {
                return this.PosDccCurrencySymbolField;
            }
            set {
                this.PosDccCurrencySymbolField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosDccIndicatorId {
            get {
                return this.PosDccIndicatorIdField;
            }
            set {
                this.PosDccIndicatorIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccMarkup {
            get {
                return this.PosDccMarkupField;
            }
            set {
                this.PosDccMarkupField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccRate {
            get {
                return this.PosDccRateField;
            }
            set {
                this.PosDccRateField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public DccReceiptLines PosDccReceiptLines {
            get {
                return this.PosDccReceiptLinesField;
            }
            set {
                this.PosDccReceiptLinesField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAid {
            get {
                return this.PosEmvAidField;
            }
            set {
                this.PosEmvAidField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAppName {
            get {
                return this.PosEmvAppNameField;
            }
            set {
                this.PosEmvAppNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvCryptogram {
            get {
                return this.PosEmvCryptogramField;
            }
            set {
                this.PosEmvCryptogramField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvTVR {
            get {
                return this.PosEmvTVRField;
            }
            set {
                this.PosEmvTVRField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosInvoiceNumber {
            get {
                return this.PosInvoiceNumberField;
            }
            set {
                this.PosInvoiceNumberField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosIssuerName {
            get {
                return this.PosIssuerNameField;
            }
            set {
                this.PosIssuerNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosPan {
            get {
                return this.PosPanField;
            }
            set {
                this.PosPanField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRRN {
            get {
                return this.PosRRNField;
            }
            set {
                this.PosRRNField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceipt {
            get {
                return this.PosReceiptField;
            }
            set {
                this.PosReceiptField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter1 {
            get {
                return this.PosReceiptFooter1Field;
            }
            set {
                this.PosReceiptFooter1Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter2 {
            get {
                return this.PosReceiptFooter2Field;
            }
            set {
                this.PosReceiptFooter2Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter3 {
            get {
                return this.PosReceiptFooter3Field;
            }
            set {
                this.PosReceiptFooter3Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter4 {
            get {
                return this.PosReceiptFooter4Field;
            }
            set {
                this.PosReceiptFooter4Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader1 {
            get {
                return this.PosReceiptHeader1Field;
            }
            set {
                this.PosReceiptHeader1Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader2 {
            get {
                return this.PosReceiptHeader2Field;
            }
            set {
                this.PosReceiptHeader2Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader3 {
            get {
                return this.PosReceiptHeader3Field;
            }
            set {
                this.PosReceiptHeader3Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader4 {
            get {
                return this.PosReceiptHeader4Field;
            }
            set {
                this.PosReceiptHeader4Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespCode {
            get {
                return this.PosRespCodeField;
            }
            set {
                this.PosRespCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosRespStatus {
            get {
                return this.PosRespStatusField;
            }
            set {
                this.PosRespStatusField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespText {
            get {
                return this.PosRespTextField;
            }
            set {
                this.PosRespTextField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosStan {
            get {
                return this.PosStanField;
            }
            set {
                this.PosStanField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTime {
            get {
                return this.PosTimeField;
            }
            set {
                this.PosTimeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTxnName {
            get {
                return this.PosTxnNameField;
            }
            set {
                this.PosTxnNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string WebResponseErrorDesc {
            get {
                return this.WebResponseErrorDescField;
            }
            set {
                this.WebResponseErrorDescField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="DccReceiptLines", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class DccReceiptLines : object {
        
        private string[] amountsField;
        
        private string currencyField;
        
        private string[] disclaimersField;
        
        private string exchangeRateField;
        
        private string markupField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] amounts {
            get {
                return this.amountsField;
            }
            set {
                this.amountsField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string[] disclaimers {
            get {
                return this.disclaimersField;
            }
            set {
                this.disclaimersField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string exchangeRate {
            get {
                return this.exchangeRateField;
            }
            set {
                this.exchangeRateField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string markup {
            get {
                return this.markupField;
            }
            set {
                this.markupField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="VoidRequest", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class VoidRequest : object {
        
        private EcrConfig ConfigField;
        
        private string OrigAuthCodeField;
        
        private string OrigInvoiceNumberField;
        
        private string OrigRrnField;
        
        private EcrPrinter PrinterField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EcrConfig Config {
            get {
                return this.ConfigField;
            }
            set {
                this.ConfigField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string OrigAuthCode {
            get {
                return this.OrigAuthCodeField;
            }
            set {
                this.OrigAuthCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string OrigInvoiceNumber {
            get {
                return this.OrigInvoiceNumberField;
            }
            set {
                this.OrigInvoiceNumberField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string OrigRrn {
            get {
                return this.OrigRrnField;
            }
            set {
                this.OrigRrnField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="VoidResponse", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class VoidResponse : object {
        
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
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public decimal PosAmount {
            get {
                return this.PosAmountField;
            }
            set {
                this.PosAmountField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosAuthCode {
            get {
                return this.PosAuthCodeField;
            }
            set {
                this.PosAuthCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosBatchNumber {
            get {
                return this.PosBatchNumberField;
            }
            set {
                this.PosBatchNumberField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCVMId {
            get {
                return this.PosCVMIdField;
            }
            set {
                this.PosCVMIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosCardEntryModeId {
            get {
                return this.PosCardEntryModeIdField;
            }
            set {
                this.PosCardEntryModeIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosCurrencyCode {
            get {
                return this.PosCurrencyCodeField;
            }
            set {
                this.PosCurrencyCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDate {
            get {
                return this.PosDateField;
            }
            set {
                this.PosDateField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccAmount {
            get {
                return this.PosDccAmountField;
            }
            set {
                this.PosDccAmountField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCommission {
            get {
                return this.PosDccCommissionField;
            }
            set {
                this.PosDccCommissionField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencyCode {
            get {
                return this.PosDccCurrencyCodeField;
            }
            set {
                this.PosDccCurrencyCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccCurrencySymbol {
            get {
                return this.PosDccCurrencySymbolField;
            }
            set {
                this.PosDccCurrencySymbolField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosDccIndicatorId {
            get {
                return this.PosDccIndicatorIdField;
            }
            set {
                this.PosDccIndicatorIdField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccMarkup {
            get {
                return this.PosDccMarkupField;
            }
            set {
                this.PosDccMarkupField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosDccRate {
            get {
                return this.PosDccRateField;
            }
            set {
                this.PosDccRateField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAid {
            get {
                return this.PosEmvAidField;
            }
            set {
                this.PosEmvAidField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvAppName {
            get {
                return this.PosEmvAppNameField;
            }
            set {
                this.PosEmvAppNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvCryptogram {
            get {
                return this.PosEmvCryptogramField;
            }
            set {
                this.PosEmvCryptogramField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosEmvTVR {
            get {
                return this.PosEmvTVRField;
            }
            set {
                this.PosEmvTVRField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosInvoiceNumber {
            get {
                return this.PosInvoiceNumberField;
            }
            set {
                this.PosInvoiceNumberField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosIssuerName {
            get {
                return this.PosIssuerNameField;
            }
            set {
                this.PosIssuerNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosPan {
            get {
                return this.PosPanField;
            }
            set {
                this.PosPanField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRRN {
            get {
                return this.PosRRNField;
            }
            set {
                this.PosRRNField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceipt {
            get {
                return this.PosReceiptField;
            }
            set {
                this.PosReceiptField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter1 {
            get {
                return this.PosReceiptFooter1Field;
            }
            set {
                this.PosReceiptFooter1Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter2 {
            get {
                return this.PosReceiptFooter2Field;
            }
            set {
                this.PosReceiptFooter2Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter3 {
            get {
                return this.PosReceiptFooter3Field;
            }
            set {
                this.PosReceiptFooter3Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptFooter4 {
            get {
                return this.PosReceiptFooter4Field;
            }
            set {
                this.PosReceiptFooter4Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader1 {
            get {
                return this.PosReceiptHeader1Field;
            }
            set {
                this.PosReceiptHeader1Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader2 {
            get {
                return this.PosReceiptHeader2Field;
            }
            set {
                this.PosReceiptHeader2Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader3 {
            get {
                return this.PosReceiptHeader3Field;
            }
            set {
                this.PosReceiptHeader3Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosReceiptHeader4 {
            get {
                return this.PosReceiptHeader4Field;
            }
            set {
                this.PosReceiptHeader4Field = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespCode {
            get {
                return this.PosRespCodeField;
            }
            set {
                this.PosRespCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosRespStatus {
            get {
                return this.PosRespStatusField;
            }
            set {
                this.PosRespStatusField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespText {
            get {
                return this.PosRespTextField;
            }
            set {
                this.PosRespTextField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosStan {
            get {
                return this.PosStanField;
            }
            set {
                this.PosStanField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTime {
            get {
                return this.PosTimeField;
            }
            set {
                this.PosTimeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTxnName {
            get {
                return this.PosTxnNameField;
            }
            set {
                this.PosTxnNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string WebResponseErrorDesc {
            get {
                return this.WebResponseErrorDescField;
            }
            set {
                this.WebResponseErrorDescField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
    [System.Runtime.Serialization.DataContractAttribute(Name="PreAuthCompletionRequest", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class PreAuthCompletionRequest : object {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PreAuthCompletionResponse", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class PreAuthCompletionResponse : object {
        
        private string valueField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SettlementRequest", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class SettlementRequest : object {
        
        private EcrConfig ConfigField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EcrConfig Config {
            get {
                return this.ConfigField;
            }
            set {
                this.ConfigField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SettlementResponse", Namespace="http://schemas.datacontract.org/2004/07/")]
    public class SettlementResponse : object {
        
        private string PosBatchNumberField;
        
        private string PosRespCodeField;
        
        private int PosRespStatusField;
        
        private string PosRespTextField;
        
        private string PosTxnNameField;
        
        private string WebResponseErrorDescField;
        
        private EnumsWebCallStatus WebResponseStatusField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosBatchNumber {
            get {
                return this.PosBatchNumberField;
            }
            set {
                this.PosBatchNumberField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespCode {
            get {
                return this.PosRespCodeField;
            }
            set {
                this.PosRespCodeField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int PosRespStatus {
            get {
                return this.PosRespStatusField;
            }
            set {
                this.PosRespStatusField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosRespText {
            get {
                return this.PosRespTextField;
            }
            set {
                this.PosRespTextField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string PosTxnName {
            get {
                return this.PosTxnNameField;
            }
            set {
                this.PosTxnNameField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string WebResponseErrorDesc {
            get {
                return this.WebResponseErrorDescField;
            }
            set {
                this.WebResponseErrorDescField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
