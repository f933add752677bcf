namespace ZalnoNex
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "CardAcceptor", Namespace = "http://velletix.com/axept/terminal/integration/printing/eft")]
    public class CardAcceptor : object
    {

        private string LogoField;

        private int LogoPrintRequirementField;

        private string NameField;

        private int NamePrintRequirementField;

        private string StoreNameField;

        private int StoreNamePrintRequirementField;

        private string Address1Field;

        private int Address1PrintRequirementField;

        private string Address2Field;

        private int Address2PrintRequirementField;

        private string Address3Field;

        private int Address3PrintRequirementField;

        private string TownCityField;

        private int TownCityPrintRequirementField;

        private string CountyStateField;

        private int CountyStatePrintRequirementField;

        private string PostZipCodeField;

        private int PostZipCodePrintRequirementField;

        private string CountryNameField;

        private int CountryNamePrintRequirementField;

        private string ReceiptNumberField;

        private int ReceiptNumberPrintRequirementField;

        private string ReferenceField;

        private int ReferencePrintRequirementField;

        private string TelephoneNumberField;

        private int TelephoneNumberPrintRequirementField;

        private string CorporateRegistrationNumberField;

        private int CorporateRegistrationNumberPrintRequirementField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Logo
        {
            get
            {
                return this.LogoField;
            }
            set
            {
                this.LogoField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int LogoPrintRequirement
        {
            get
            {
                return this.LogoPrintRequirementField;
            }
            set
            {
                this.LogoPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                this.NameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int NamePrintRequirement
        {
            get
            {
                return this.NamePrintRequirementField;
            }
            set
            {
                this.NamePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string StoreName
        {
            get
            {
                return this.StoreNameField;
            }
            set
            {
                this.StoreNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int StoreNamePrintRequirement
        {
            get
            {
                return this.StoreNamePrintRequirementField;
            }
            set
            {
                this.StoreNamePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 6)]
        public string Address1
        {
            get
            {
                return this.Address1Field;
            }
            set
            {
                this.Address1Field = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 7)]
        public int Address1PrintRequirement
        {
            get
            {
                return this.Address1PrintRequirementField;
            }
            set
            {
                this.Address1PrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 8)]
        public string Address2
        {
            get
            {
                return this.Address2Field;
            }
            set
            {
                this.Address2Field = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 9)]
        public int Address2PrintRequirement
        {
            get
            {
                return this.Address2PrintRequirementField;
            }
            set
            {
                this.Address2PrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 10)]
        public string Address3
        {
            get
            {
                return this.Address3Field;
            }
            set
            {
                this.Address3Field = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 11)]
        public int Address3PrintRequirement
        {
            get
            {
                return this.Address3PrintRequirementField;
            }
            set
            {
                this.Address3PrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 12)]
        public string TownCity
        {
            get
            {
                return this.TownCityField;
            }
            set
            {
                this.TownCityField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 13)]
        public int TownCityPrintRequirement
        {
            get
            {
                return this.TownCityPrintRequirementField;
            }
            set
            {
                this.TownCityPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 14)]
        public string CountyState
        {
            get
            {
                return this.CountyStateField;
            }
            set
            {
                this.CountyStateField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 15)]
        public int CountyStatePrintRequirement
        {
            get
            {
                return this.CountyStatePrintRequirementField;
            }
            set
            {
                this.CountyStatePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 16)]
        public string PostZipCode
        {
            get
            {
                return this.PostZipCodeField;
            }
            set
            {
                this.PostZipCodeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 17)]
        public int PostZipCodePrintRequirement
        {
            get
            {
                return this.PostZipCodePrintRequirementField;
            }
            set
            {
                this.PostZipCodePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 18)]
        public string CountryName
        {
            get
            {
                return this.CountryNameField;
            }
            set
            {
                this.CountryNameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 19)]
        public int CountryNamePrintRequirement
        {
            get
            {
                return this.CountryNamePrintRequirementField;
            }
            set
            {
                this.CountryNamePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 20)]
        public string ReceiptNumber
        {
            get
            {
                return this.ReceiptNumberField;
            }
            set
            {
                this.ReceiptNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 21)]
        public int ReceiptNumberPrintRequirement
        {
            get
            {
                return this.ReceiptNumberPrintRequirementField;
            }
            set
            {
                this.ReceiptNumberPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 22)]
        public string Reference
        {
            get
            {
                return this.ReferenceField;
            }
            set
            {
                this.ReferenceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 23)]
        public int ReferencePrintRequirement
        {
            get
            {
                return this.ReferencePrintRequirementField;
            }
            set
            {
                this.ReferencePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 24)]
        public string TelephoneNumber
        {
            get
            {
                return this.TelephoneNumberField;
            }
            set
            {
                this.TelephoneNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 25)]
        public int TelephoneNumberPrintRequirement
        {
            get
            {
                return this.TelephoneNumberPrintRequirementField;
            }
            set
            {
                this.TelephoneNumberPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 26)]
        public string CorporateRegistrationNumber
        {
            get
            {
                return this.CorporateRegistrationNumberField;
            }
            set
            {
                this.CorporateRegistrationNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 27)]
        public int CorporateRegistrationNumberPrintRequirement
        {
            get
            {
                return this.CorporateRegistrationNumberPrintRequirementField;
            }
            set
            {
                this.CorporateRegistrationNumberPrintRequirementField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Acquirer", Namespace = "http://velletix.com/axept/terminal/integration/printing/eft")]
    public class Acquirer : object
    {

        private string CardAcceptorNumberField;

        private int CardAcceptorNumberPrintRequirementField;

        private string MessageNumberField;

        private int MessageNumberPrintRequirementField;

        private string TerminalIdField;

        private int TerminalIdPrintRequirementField;

        private string NameField;

        private int NamePrintRequirementField;

        private string ReferenceRetrievalNumberField;

        private int ReferenceRetrievalNumberPrintRequirementField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string CardAcceptorNumber
        {
            get
            {
                return this.CardAcceptorNumberField;
            }
            set
            {
                this.CardAcceptorNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int CardAcceptorNumberPrintRequirement
        {
            get
            {
                return this.CardAcceptorNumberPrintRequirementField;
            }
            set
            {
                this.CardAcceptorNumberPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string MessageNumber
        {
            get
            {
                return this.MessageNumberField;
            }
            set
            {
                this.MessageNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int MessageNumberPrintRequirement
        {
            get
            {
                return this.MessageNumberPrintRequirementField;
            }
            set
            {
                this.MessageNumberPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string TerminalId
        {
            get
            {
                return this.TerminalIdField;
            }
            set
            {
                this.TerminalIdField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int TerminalIdPrintRequirement
        {
            get
            {
                return this.TerminalIdPrintRequirementField;
            }
            set
            {
                this.TerminalIdPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 6)]
        public string Name
        {
            get
            {
                return this.NameField;
            }
            set
            {
                this.NameField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 7)]
        public int NamePrintRequirement
        {
            get
            {
                return this.NamePrintRequirementField;
            }
            set
            {
                this.NamePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 8)]
        public string ReferenceRetrievalNumber
        {
            get
            {
                return this.ReferenceRetrievalNumberField;
            }
            set
            {
                this.ReferenceRetrievalNumberField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 9)]
        public int ReferenceRetrievalNumberPrintRequirement
        {
            get
            {
                return this.ReferenceRetrievalNumberPrintRequirementField;
            }
            set
            {
                this.ReferenceRetrievalNumberPrintRequirementField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Payment", Namespace = "http://velletix.com/axept/terminal/integration/printing/eft")]
    public class Payment1 : object
    {

        private string AvailableToSpendAmountField;

        private int AvailableToSpendAmountPrintRequirementField;

        private string CardAcceptorCashbackAmountField;

        private int CardAcceptorCashbackAmountPrintRequirementField;

        private string CardAcceptorGratuityAmountField;

        private int CardAcceptorGratuityAmountPrintRequirementField;

        private string CardAcceptorPaymentAmountField;

        private int CardAcceptorPaymentAmountPrintRequirementField;

        private string SchemeDataField;

        private int SchemeDataPrintRequirementField;

        private string SchemeDataLogoField;

        private int SchemeDataLogoPrintRequirementField;

        private string CardAcceptorTotalAmountField;

        private int CardAcceptorTotalAmountPrintRequirementField;

        private int TransactionSourceField;

        private int TransactionSourcePrintRequirementField;

        private int CardholderEngagementMethodField;

        private int CardholderEngagementMethodPrintRequirementField;

        private int TransactionTypeField;

        private int TransactionTypePrintRequirementField;

        private string CardholderCashbackAmountField;

        private int CardholderCashbackAmountPrintRequirementField;

        private string CardholderGratuityAmountField;

        private int CardholderGratuityAmountPrintRequirementField;

        private string CardholderPaymentAmountField;

        private int CardholderPaymentAmountPrintRequirementField;

        private string CardholderTotalAmountField;

        private int CardholderTotalAmountPrintRequirementField;

        private Charity CharityField;

        private string CardAcceptorSurchargeAmountField;

        private int CardAcceptorSurchargeAmountPrintRequirementField;

        private string CardholderSurchargeAmountField;

        private int CardholderSurchargeAmountPrintRequirementField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string AvailableToSpendAmount
        {
            get
            {
                return this.AvailableToSpendAmountField;
            }
            set
            {
                this.AvailableToSpendAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int AvailableToSpendAmountPrintRequirement
        {
            get
            {
                return this.AvailableToSpendAmountPrintRequirementField;
            }
            set
            {
                this.AvailableToSpendAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardAcceptorCashbackAmount
        {
            get
            {
                return this.CardAcceptorCashbackAmountField;
            }
            set
            {
                this.CardAcceptorCashbackAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int CardAcceptorCashbackAmountPrintRequirement
        {
            get
            {
                return this.CardAcceptorCashbackAmountPrintRequirementField;
            }
            set
            {
                this.CardAcceptorCashbackAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string CardAcceptorGratuityAmount
        {
            get
            {
                return this.CardAcceptorGratuityAmountField;
            }
            set
            {
                this.CardAcceptorGratuityAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int CardAcceptorGratuityAmountPrintRequirement
        {
            get
            {
                return this.CardAcceptorGratuityAmountPrintRequirementField;
            }
            set
            {
                this.CardAcceptorGratuityAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string CardAcceptorPaymentAmount
        {
            get
            {
                return this.CardAcceptorPaymentAmountField;
            }
            set
            {
                this.CardAcceptorPaymentAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int CardAcceptorPaymentAmountPrintRequirement
        {
            get
            {
                return this.CardAcceptorPaymentAmountPrintRequirementField;
            }
            set
            {
                this.CardAcceptorPaymentAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SchemeData
        {
            get
            {
                return this.SchemeDataField;
            }
            set
            {
                this.SchemeDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int SchemeDataPrintRequirement
        {
            get
            {
                return this.SchemeDataPrintRequirementField;
            }
            set
            {
                this.SchemeDataPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 10)]
        public string SchemeDataLogo
        {
            get
            {
                return this.SchemeDataLogoField;
            }
            set
            {
                this.SchemeDataLogoField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 11)]
        public int SchemeDataLogoPrintRequirement
        {
            get
            {
                return this.SchemeDataLogoPrintRequirementField;
            }
            set
            {
                this.SchemeDataLogoPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 12)]
        public string CardAcceptorTotalAmount
        {
            get
            {
                return this.CardAcceptorTotalAmountField;
            }
            set
            {
                this.CardAcceptorTotalAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 13)]
        public int CardAcceptorTotalAmountPrintRequirement
        {
            get
            {
                return this.CardAcceptorTotalAmountPrintRequirementField;
            }
            set
            {
                this.CardAcceptorTotalAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 14)]
        public int TransactionSource
        {
            get
            {
                return this.TransactionSourceField;
            }
            set
            {
                this.TransactionSourceField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 15)]
        public int TransactionSourcePrintRequirement
        {
            get
            {
                return this.TransactionSourcePrintRequirementField;
            }
            set
            {
                this.TransactionSourcePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 16)]
        public int CardholderEngagementMethod
        {
            get
            {
                return this.CardholderEngagementMethodField;
            }
            set
            {
                this.CardholderEngagementMethodField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 17)]
        public int CardholderEngagementMethodPrintRequirement
        {
            get
            {
                return this.CardholderEngagementMethodPrintRequirementField;
            }
            set
            {
                this.CardholderEngagementMethodPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 18)]
        public int TransactionType
        {
            get
            {
                return this.TransactionTypeField;
            }
            set
            {
                this.TransactionTypeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 19)]
        public int TransactionTypePrintRequirement
        {
            get
            {
                return this.TransactionTypePrintRequirementField;
            }
            set
            {
                this.TransactionTypePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 20)]
        public string CardholderCashbackAmount
        {
            get
            {
                return this.CardholderCashbackAmountField;
            }
            set
            {
                this.CardholderCashbackAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 21)]
        public int CardholderCashbackAmountPrintRequirement
        {
            get
            {
                return this.CardholderCashbackAmountPrintRequirementField;
            }
            set
            {
                this.CardholderCashbackAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 22)]
        public string CardholderGratuityAmount
        {
            get
            {
                return this.CardholderGratuityAmountField;
            }
            set
            {
                this.CardholderGratuityAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 23)]
        public int CardholderGratuityAmountPrintRequirement
        {
            get
            {
                return this.CardholderGratuityAmountPrintRequirementField;
            }
            set
            {
                this.CardholderGratuityAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 24)]
        public string CardholderPaymentAmount
        {
            get
            {
                return this.CardholderPaymentAmountField;
            }
            set
            {
                this.CardholderPaymentAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 25)]
        public int CardholderPaymentAmountPrintRequirement
        {
            get
            {
                return this.CardholderPaymentAmountPrintRequirementField;
            }
            set
            {
                this.CardholderPaymentAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 26)]
        public string CardholderTotalAmount
        {
            get
            {
                return this.CardholderTotalAmountField;
            }
            set
            {
                this.CardholderTotalAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 27)]
        public int CardholderTotalAmountPrintRequirement
        {
            get
            {
                return this.CardholderTotalAmountPrintRequirementField;
            }
            set
            {
                this.CardholderTotalAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 28)]
        public Charity Charity
        {
            get
            {
                return this.CharityField;
            }
            set
            {
                this.CharityField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 29)]
        public string CardAcceptorSurchargeAmount
        {
            get
            {
                return this.CardAcceptorSurchargeAmountField;
            }
            set
            {
                this.CardAcceptorSurchargeAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 30)]
        public int CardAcceptorSurchargeAmountPrintRequirement
        {
            get
            {
                return this.CardAcceptorSurchargeAmountPrintRequirementField;
            }
            set
            {
                this.CardAcceptorSurchargeAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 31)]
        public string CardholderSurchargeAmount
        {
            get
            {
                return this.CardholderSurchargeAmountField;
            }
            set
            {
                this.CardholderSurchargeAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 32)]
        public int CardholderSurchargeAmountPrintRequirement
        {
            get
            {
                return this.CardholderSurchargeAmountPrintRequirementField;
            }
            set
            {
                this.CardholderSurchargeAmountPrintRequirementField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Charity", Namespace = "http://velletix.com/axept/terminal/integration/printing/eft")]
    public class Charity : object
    {

        private string CardAcceptorCharitableDonationAmountField;

        private int CardAcceptorCharitableDonationAmountPrintRequirementField;

        private string CardholderCharitableDonationAmountField;

        private int CardholderCharitableDonationAmountPrintRequirementField;

        private string ReceiptTextField;

        private int ReceiptTextPrintRequirementField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string CardAcceptorCharitableDonationAmount
        {
            get
            {
                return this.CardAcceptorCharitableDonationAmountField;
            }
            set
            {
                this.CardAcceptorCharitableDonationAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int CardAcceptorCharitableDonationAmountPrintRequirement
        {
            get
            {
                return this.CardAcceptorCharitableDonationAmountPrintRequirementField;
            }
            set
            {
                this.CardAcceptorCharitableDonationAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string CardholderCharitableDonationAmount
        {
            get
            {
                return this.CardholderCharitableDonationAmountField;
            }
            set
            {
                this.CardholderCharitableDonationAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int CardholderCharitableDonationAmountPrintRequirement
        {
            get
            {
                return this.CardholderCharitableDonationAmountPrintRequirementField;
            }
            set
            {
                this.CardholderCharitableDonationAmountPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string ReceiptText
        {
            get
            {
                return this.ReceiptTextField;
            }
            set
            {
                this.ReceiptTextField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int ReceiptTextPrintRequirement
        {
            get
            {
                return this.ReceiptTextPrintRequirementField;
            }
            set
            {
                this.ReceiptTextPrintRequirementField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Timestamp", Namespace = "http://velletix.com/axept/terminal/integration/printing/eft")]
    public class Timestamp : object
    {

        private string DateOfPaymentField;

        private int DateOfPaymentPrintRequirementField;

        private string TimeOfPaymentField;

        private int TimeOfPaymentPrintRequirementField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string DateOfPayment
        {
            get
            {
                return this.DateOfPaymentField;
            }
            set
            {
                this.DateOfPaymentField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int DateOfPaymentPrintRequirement
        {
            get
            {
                return this.DateOfPaymentPrintRequirementField;
            }
            set
            {
                this.DateOfPaymentPrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public string TimeOfPayment
        {
            get
            {
                return this.TimeOfPaymentField;
            }
            set
            {
                this.TimeOfPaymentField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int TimeOfPaymentPrintRequirement
        {
            get
            {
                return this.TimeOfPaymentPrintRequirementField;
            }
            set
            {
                this.TimeOfPaymentPrintRequirementField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Outcome", Namespace = "http://velletix.com/axept/terminal/integration/printing/eft")]
    public class Outcome : object
    {

        private int TransactionOutcomeField;

        private int TransactionOutcomePrintRequirementField;

        private string TextMessageField;

        private int TextMessagePrintRequirementField;

        private string ApprovedAmountField;

        private int ApprovedAmountPrintRequirementField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int TransactionOutcome
        {
            get
            {
                return this.TransactionOutcomeField;
            }
            set
            {
                this.TransactionOutcomeField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int TransactionOutcomePrintRequirement
        {
            get
            {
                return this.TransactionOutcomePrintRequirementField;
            }
            set
            {
                this.TransactionOutcomePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 2)]
        public string TextMessage
        {
            get
            {
                return this.TextMessageField;
            }
            set
            {
                this.TextMessageField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 3)]
        public int TextMessagePrintRequirement
        {
            get
            {
                return this.TextMessagePrintRequirementField;
            }
            set
            {
                this.TextMessagePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(Order = 4)]
        public string ApprovedAmount
        {
            get
            {
                return this.ApprovedAmountField;
            }
            set
            {
                this.ApprovedAmountField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true, Order = 5)]
        public int ApprovedAmountPrintRequirement
        {
            get
            {
                return this.ApprovedAmountPrintRequirementField;
            }
            set
            {
                this.ApprovedAmountPrintRequirementField = value;
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "Declaration", Namespace = "http://velletix.com/axept/terminal/integration/printing/eft")]
    public class Declaration : object
    {

        private int CourtesyMessagePrintRequirementField;

        private int DeclarationMessagePrintRequirementField;

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int CourtesyMessagePrintRequirement
        {
            get
            {
                return this.CourtesyMessagePrintRequirementField;
            }
            set
            {
                this.CourtesyMessagePrintRequirementField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public int DeclarationMessagePrintRequirement
        {
            get
            {
                return this.DeclarationMessagePrintRequirementField;
            }
            set
            {
                this.DeclarationMessagePrintRequirementField = value;
            }
        }
    }
}
