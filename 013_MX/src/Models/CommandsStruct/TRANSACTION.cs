/*
 * Defines the XML shapes exchanged with the terminal: request classes derived from Transaction,
 * each under a TRANSACTION root, plus reply and nested element classes. Each request constructor
 * fixes FUNCTION_GROUP and COMMAND, and each subclass numbers its own elements from Order 7 so
 * XmlSerializer writes them in a fixed sequence. DISCOVERY and AUTHORIZE carry a nested
 * TRANSACTION_DETAILS object whose constructor turns decimal amounts, currency, type and an
 * original ID into fixed-width strings. TIMEOUT properties route through the base timeout setter,
 * and RECEIPT_ARR serializes itself back to text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using CommonInfra;

namespace MX.Models.CommandsStruct
{
    /// <summary>
    /// Because XmlElement sits on the list, each TRAN_DETAILS child directly under TRANSACTIONS
    /// becomes one entry, with no extra wrapper element.
    /// </summary>
    [XmlRoot("TRANSACTIONS")]
    public class Transactions
    {
        [XmlElement(ElementName = "TRAN_DETAILS")]
        public List<TRAN_DETAILS> Trans_details { get; set; }
    }

    [XmlRoot("TRAN_DETAILS")]
    public class TRAN_DETAILS
    {

        /// <summary>
        /// UID, Operation, MTI and BRAND are properties while the rest are fields; XmlSerializer
        /// maps both kinds by the element names given, and every value, amounts included, stays
        /// text.
        /// </summary>
        [XmlElement("UID")]
        public string UID    { get; set; }

        [XmlElement(ElementName = "Operation")]
        public string Operation { get; set; }

        [XmlElement("MTI")]
        public string MTI    { get; set; }

        [XmlElement(ElementName = "BRAND")]
        public string BRAND   { get; set; }

        [XmlElement("PROCESSOR_ERROR")]
        public string PROCESSOR_ERROR;

        [XmlElement("MASKED_PAN")]
        public string MASKED_PAN;

        [XmlElement("CREDIT_TERMS")]
        public string CREDIT_TERMS;

        [XmlElement("TRANSACTION_AMOUNT")]
        public string TRANSACTION_AMOUNT;

        [XmlElement("CASH_AMOUNT")]
        public string CASH_AMOUNT;

        [XmlElement("ORIGINAL_CURRENCY")]
        public string ORIGINAL_CURRENCY;

        [XmlElement("CONVERTED_AMOUNT")]
        public string CONVERTED_AMOUNT;

        [XmlElement("CONVERSION_PROVIDER")]
        public string CONVERSION_PROVIDER;

        [XmlElement("CONVERTED_CURRENCY")]
        public string CONVERTED_CURRENCY;

        [XmlElement("TRANS_ID")]
        public string TRANS_ID;

        [XmlElement("TRAN_TYPE")]
        public string TRAN_TYPE;

        [XmlElement("DEFER_MONTHES")]
        public string DEFER_MONTHES;

       [XmlElement("PAYMENTS_NUMBER")]
        public string PAYMENTS_NUMBER;

       [XmlElement("FIRST_PAYMENT_AMOUNT")]
       public string FIRST_PAYMENT_AMOUNT;

       [XmlElement("NEXT_PAYMENT_AMOUNT")]
       public string NEXT_PAYMENT_AMOUNT;

       [XmlElement("INDEX_PAYMENTS")]
       public string INDEX_PAYMENTS;


    }

    /// <summary>
    /// Shares the TRANSACTION root with every request class here, so the root name alone does not
    /// tell SETTLE apart; the FUNCTION_GROUP and COMMAND values set in the constructor do.
    /// </summary>
    [XmlRoot("TRANSACTION")]
    public class SETTLE : Transaction
    {
        /// <summary>
        /// Order 7 is where this subclass's own elements start, the same starting number every
        /// request class in this file uses.
        /// </summary>
        [XmlElement("BATCH_ID", Order = 7)]
        public string BATCH_ID;


        /// <summary>
        /// The group and command are set at construction, so a new SETTLE already has its ADMIN
        /// group and command, and only BATCH_ID is left for the caller.
        /// </summary>
        public SETTLE()
        {
            FUNCTION_GROUP = "ADMIN";
            COMMAND = "SETTLE";
        }
    }

    [XmlRoot("TRANSACTION")]
    public class EOD : Transaction
    {
        [XmlElement("BATCH_ID", Order = 7)]
        public string BATCH_ID;
        /// <summary>
        /// BATCH_DATE follows BATCH_ID at Order 8. Either is left out of the output when null,
        /// since XmlSerializer skips null string members.
        /// </summary>
        [XmlElement("BATCH_DATE", Order = 8)]
        public string BATCH_DATE;
        public EOD()
        {
            FUNCTION_GROUP = "ADMIN";
            COMMAND = "EOD";
        }

    }

    [XmlRoot("TRANSACTION")]
    public class CUSTOM_IMAGE_DISPLAY : Transaction
    {
        /// <summary>
        /// FREQUENCY is passed through as text; nothing here checks its format.
        /// </summary>
        [XmlElement("FREQUENCY", Order = 7)]
        public string FREQUENCY;
        public CUSTOM_IMAGE_DISPLAY()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "CUSTOM_IMAGE_DISPLAY";
        }
    }

    [XmlRoot("TRANSACTION")]
    public class CUSTOM_DISPLAY : Transaction
    {
        /// <summary>
        /// PAGE_HTML is a plain string, so XmlSerializer escapes any markup in it as element text
        /// instead of nesting it as child elements.
        /// </summary>
        [XmlElement("PAGE_HTML", Order = 7)]
        public string PAGE_HTML;

        public CUSTOM_DISPLAY()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "CUSTOM_DISPLAY";
        }
    }


    [XmlRoot("TRANSACTION")]
    public class ENHANCED_SIGNATURE : Transaction
    {
        /// <summary>
        /// TIMEOUT has no storage of its own. Reading it formats TerminalTimeOut; writing it parses
        /// the text and hands the number to SetTerminalTimeOut, so both deserialization and direct
        /// assignment go through that setter.
        /// </summary>
        [XmlElement("TIMEOUT", Order = 7)]
        public string TIMEOUT
        {
            get { return TerminalTimeOut.ToString(); }
            set
            {
                int timeOutVal=DefaultTimeout;
                int.TryParse(value, out timeOutVal);
                SetTerminalTimeOut(timeOutVal);
            }
        }

        [XmlElement("EMAIL_ADDRESS", Order = 8)]
        public string EMAIL_ADDRESS { get; set; }
        [XmlElement("TELEPHONE_NUMBER", Order = 9)]
        public string TELEPHONE_NUMBER { get; set; }
        [XmlElement("CUSTOMER_NAME", Order = 10)]
        public string CUSTOMER_NAME { get; set; }
        [XmlElement("CITY", Order = 11)]
        public string CITY { get; set; }
        [XmlElement("ID_NUMBER", Order = 12)]
        public string ID_NUMBER { get; set; }
        /// <summary>
        /// Nested list element; each ADDITIONAL_INFO_ITEM inside it becomes one entry.
        /// </summary>
        [XmlElement("ADDITIONAL_INFO_ITEMS", Order = 13)]
        public ADDITIONAL_INFO_ITEMS ADDITIONAL_INFO_ITEMS { get; set; }
        [XmlElement("CHECKBOX_TEXT", Order = 14)]
        public string CHECKBOX_TEXT { get; set; }
        /// <summary>
        /// CHECKBOX_ACTIVE is text like the other flags; this class does no conversion to bool.
        /// </summary>
        [XmlElement("CHECKBOX_ACTIVE", Order = 15)]
        public string CHECKBOX_ACTIVE { get; set; }
        [XmlElement("DISPLAY_TEXT_HEADER", Order = 16)]
        public string DISPLAY_TEXT_HEADER { get; set; }
        [XmlElement("CONTENT", Order = 17)]
        public string CONTENT { get; set; }

        public ENHANCED_SIGNATURE()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "ENHANCED_SIGNATURE";
        }
    }

    [XmlRoot("ADDITIONAL_INFO_ITEMS")]
    public class ADDITIONAL_INFO_ITEMS
    {

        /// <summary>
        /// XmlElement on the list writes each item as a repeated ADDITIONAL_INFO_ITEM child, with
        /// no further wrapper.
        /// </summary>
        [XmlElement("ADDITIONAL_INFO_ITEM")]
        public List<ADDITIONAL_INFO_ITEM> ADDITIONAL_INFO_ITEM { get; set; }

    }
    [XmlRoot("ADDITIONAL_INFO_ITEM")]
    public class ADDITIONAL_INFO_ITEM
    {
        [XmlElement("GENDER", Order = 1)]
        public string GENDER { get; set; }
        [XmlElement("NAME", Order = 2)]
        public string NAME { get; set; }
        [XmlElement("DATE_OF_BIRTH", Order = 3)]
        public string DATE_OF_BIRTH { get; set; }
    }

    [XmlRoot("TRANSACTION")]
    public class APPROVE_SIGNATURE : Transaction
    {
        /// <summary>
        /// Unlike most request classes here, TRANS_ID is a property rather than a field;
        /// XmlSerializer treats it the same way.
        /// </summary>
        [XmlElement("TRANS_ID", Order = 7)]
        public string TRANS_ID { get; set; }

        public APPROVE_SIGNATURE()
        {
            FUNCTION_GROUP = "DEVICE";
            COMMAND = "APPROVE_SIGNATURE";
        }
    }

    [XmlRoot("TRANSACTION")]
    public class LOAD : Transaction
    {
        /// <summary>
        /// AMOUNT is sent exactly as the caller formats it; unlike the TRANSACTION_DETAILS
        /// constructors, nothing here scales or pads it.
        /// </summary>
        [XmlElement("AMOUNT", Order = 7)]
        public string AMOUNT;
        [XmlElement("BATCH_ID", Order = 8)]
        public string BATCH_ID;


        public LOAD()
        {
            FUNCTION_GROUP = "PAYMENT";
            COMMAND = "LOAD";
        }
    }

    [XmlRoot("TRANSACTION")]
    public class AUTHORIZE : Transaction
    {
        /// <summary>
        /// Filled from a transactionDetails object. Its parameterized constructor produces the
        /// padded amount, currency and MTI strings, while the parameterless one only sets
        /// RESTRICT_TOKEN.
        /// </summary>
        [XmlElement("TRANSACTION_DETAILS", Order = 7)]
        public transactionDetails TRANSACTION_DETAILS;



        public AUTHORIZE()
        {
            FUNCTION_GROUP = "PAYMENT";
            COMMAND = "AUTHORIZE";
        }

    }

    [XmlRoot("TRANSACTION")]
    public class TOKEN_QUERY : Transaction
    {
        /// <summary>
        /// 0 - EMV (Default)
        /// 1 - Manual
        /// </summary>
        [XmlElement("MANUAL_ENTRY", Order=7)]
        public string MANUAL_ENTRY;

        /// <summary>
        /// RESTRICT_TOKEN is passed through as given; no pin pad version check is applied here,
        /// unlike in transactionDetails.
        /// </summary>
        [XmlElement("RESTRICT_TOKEN", Order=8)]
        public string RESTRICT_TOKEN;

        /// <summary>
        /// Same timeout routing as ENHANCED_SIGNATURE, but at Order 9, after the two token flags.
        /// </summary>
        [XmlElement("TIMEOUT", Order = 9)]
        public string TIMEOUT
        {
            get { return TerminalTimeOut.ToString(); }
            set
            {
                int timeOutVal=DefaultTimeout;
                int.TryParse(value, out timeOutVal);
                SetTerminalTimeOut(timeOutVal);
            }
        }
        public TOKEN_QUERY()
        {
            FUNCTION_GROUP = "PAYMENT";
            COMMAND = "TOKEN_QUERY";
        }

    }





    [XmlRoot("TRANSACTION")]
    public class ERASE_SHVA : Transaction
    {
        /// <summary>
        /// Adds no elements; the constructor alone makes this an ADMIN ERASE_SHVA request.
        /// </summary>
        public ERASE_SHVA()
        {
            FUNCTION_GROUP = "ADMIN";
            COMMAND = "ERASE_SHVA";
        }
    }

    /// <summary>
    /// Details block nested in DISCOVERY. It serializes under TRANSACTION_DETAILS like
    /// transactionDetails, but with its own member set and Order sequence.
    /// </summary>
    [XmlRoot("TRANSACTION_DETAILS")]
    public class discoverTransactionDetails
    {

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances; it leaves every
        /// member null, so nothing is emitted unless set.
        /// </summary>
        public discoverTransactionDetails() { }
        public discoverTransactionDetails(decimal Amount, int Currency, int TranType, bool IsVoidTransaction = false, string OriginalUID="", 
               bool IsManuelEntry = false , bool IsRestrictToken = false, bool EnableCTLS = true, bool AllowCancel = true, bool IsUnAttended = false)
        {
           
            // Each boolean becomes "1" or "0". With the defaults, CTLS and ALLOW_CANCEL are "1",
            // and MANUAL, UNATTENDED and RESTRICT_TOKEN are "0".
            MANUAL = IsManuelEntry ? "1" : "0";
            CTLS = EnableCTLS ? "1" : "0";
            ALLOW_CANCEL = AllowCancel ? "1" : "0";
            UNATTENDED = IsUnAttended ? "1" : "0";
            RESTRICT_TOKEN = IsRestrictToken ? "1" : "0";
            // The amount is made positive, scaled to minor units and padded to twelve digits:
            // 12.34 or -12.34 both give "000000001234".
            TRANSACTION_AMOUNT = (Math.Abs(Amount) * 100).ToString("000000000000");
            // Currency is written without padding here, so 1 gives "1"; transactionDetails pads
            // the same value to "001".
            ORIGINAL_CURRENCY =Currency.ToString();
            // The type is padded to two digits: 1 gives "01", and 12 stays "12".
            TRAN_TYPE = TranType.ToString("00");
            // Void requests get MTI "400"; all others get "100".
            MTI = IsVoidTransaction ? "400" : "100";
            if (!string.IsNullOrWhiteSpace(OriginalUID))
            {
                // An ID with exactly one dash, such as "abc-123", splits into two parts and is
                // taken as TRANS_ID. Any other ID, like "abc" or "a-b-c", goes to UID. A blank or
                // whitespace ID sets neither.
                if (OriginalUID.Split(new [] {'-'}).Length == 2)
                    TRANS_ID = OriginalUID;
                else
                    UID = OriginalUID;
            }
        }

        /// <summary>
        /// 1 or 0 , origin B2_004 .  use to indicate type of transaction.  
        /// </summary>
        [XmlElement("MANUAL", Order=1)]
        public string MANUAL;

        [XmlElement("MANUAL_REASON", Order = 2)]
        public string MANUAL_REASON;

        // Use False to indicate clean performing the discovery.Use True  was from Front End.(origin B2_004)
        [XmlElement("DISPLAY_OPERATION", Order=3)]
        public string DISPLAY_OPERATION;

        //Enable contact-less reading. (B2_004)
        [XmlElement("CTLS",Order=4)]
        public string CTLS;

        //Allow to cancel the operation,if value FALSE invokes a re-run of the on-going operation .(B2_004)
        [XmlElement("ALLOW_CANCEL", Order= 5)]
        public string ALLOW_CANCEL;

        [XmlElement("CARD_TOKEN", Order=6)]
        public string CARD_TOKEN;
        
        [XmlElement("EXIPIRY", Order=7)]
        public string EXIPIRY;

        //Instead of purchase use Pay with token 
        [XmlElement("RESTRICT_TOKEN", Order=8)]
        public string RESTRICT_TOKEN;

        //default is false. Card not Present.for purchase only refund .
        [XmlElement("UNATTENDED", Order=9)]
        public string UNATTENDED;

        //The Required Transaction Amount,(The sale amount without any extra amount).
        [XmlElement("TRANSACTION_AMOUNT", Order = 10)]
        public string TRANSACTION_AMOUNT;
        
        [XmlElement("ORIGINAL_CURRENCY", Order=11)]
        public string ORIGINAL_CURRENCY;
        
        //The cash amount that was given to the customer
        [XmlElement("CASH_AMOUNT", Order=12)]
        public string CASH_AMOUNT;
        
        [XmlElement("CONVERTED_AMOUNT", Order=13)]
        public string CONVERTED_AMOUNT;
        
        [XmlElement("CONVERTED_CURRENCY", Order=14)]
        public string CONVERTED_CURRENCY;
        
        [XmlElement("CONVERTION_RATE", Order=15)]
        public string CONVERTION_RATE;
        
        //For static tip req,the same amount of the basic amount .
        [XmlElement("TIP", Order=16)]
        public string TIP;
        
        [XmlElement("UID", Order=17)]
        public string UID;
        
        //TranId has to be unique for every Transaction request
        [XmlElement("TRANS_ID", Order=18)]
        public string TRANS_ID;
        
        [XmlElement("AUTH_CODE",Order=19)]
        public string AUTH_CODE;
        
        /// <summary>
        /// transaction type .
        /// </summary>
        [XmlElement("TRAN_TYPE", Order=20)]
        public string TRAN_TYPE;
        
        [XmlElement("MTI", Order=21)]
        public string MTI;
        
        [XmlElement("SPECIAL_CUSTOMER_IND",Order=22)]
        public string SPECIAL_CUSTOMER_IND;

        [XmlElement("HASHED_PAN", Order=23)]
        public string HASHED_PAN;
        
        [XmlElement("LOYALTY_CODE", Order=24)]
        public string LOYALTY_CODE;

        //Voice authorization code, Allowed for transaction types (11,12)
        [XmlElement("VOICE_AUTH", Order=25)]
        public string VOICE_AUTH;

        //ServiceType for Discover transactions
        [XmlElement("SERVICE_TYPE", Order = 26)]
        public string SERVICE_TYPE;


        #region "Pay By Face" members

        /// <summary>
        /// True to use Payface mode, False for regular transaction.
        /// </summary>
        [XmlIgnore]
        public bool PayByFace { get; set; }
        /// <summary>
        /// A 64 hex string ID that presents the Customer Unique Identifier
        /// </summary>
        [XmlIgnore]
        public string PayByFaceCustomerId { get; set; }
        /// <summary>
        /// A 12 Digit Alpha Numeric string that presents the transaction Unique Identifier
        /// </summary>
        [XmlIgnore]
        public string PayByFaceTransactionID { get; set; }

        #endregion

    }

    /// <summary>
    /// Set UID or TRANS_ID to pick the transaction; whichever is null is left out of the output.
    /// </summary>
    [XmlRoot("TRANSACTION")]
    public class GET_TRAN_DETAILS : Transaction
    {
        [XmlElement("UID", Order = 7)]
        public string UID;
        [XmlElement("TRANS_ID", Order = 8)]
        public string TRANS_ID;
        public GET_TRAN_DETAILS()
        {
            FUNCTION_GROUP = "REPORT";
            COMMAND = "GET_TRAN_DETAILS";
        }
    }

    [XmlRoot("TRANSACTION")]
    public class LAST_AUTH : Transaction
    {
        public LAST_AUTH()
        {
            FUNCTION_GROUP = "REPORT";
            COMMAND = "LAST_AUTH";
        }
    }

    /// <summary>
    /// TRAN_AUTH, like LAST_AUTH, adds no elements; the two differ only in COMMAND.
    /// </summary>
    [XmlRoot("TRANSACTION")]
    public class TRAN_AUTH : Transaction
    {
        public TRAN_AUTH()
        {
            FUNCTION_GROUP = "REPORT";
            COMMAND = "TRAN_AUTH";
        }
    }

    [XmlRoot("TRANSACTION")]
    public class DISCOVERY : Transaction
    {
        /// <summary>
        /// Handles the timeout like the other TIMEOUT properties; here it precedes
        /// TRANSACTION_DETAILS at Order 8.
        /// </summary>
        [XmlElement("TIMEOUT", Order = 7)]
        public string TIMEOUT
        {
            get { return TerminalTimeOut.ToString(); }
            set
            {
                int timeOutVal = DefaultTimeout;
                int.TryParse(value, out timeOutVal);
                SetTerminalTimeOut(timeOutVal);
            }
        }

        /// <summary>
        /// Built from discoverTransactionDetails, whose constructor converts amount, currency, type
        /// and original ID into the element strings.
        /// </summary>
        [XmlElement("TRANSACTION_DETAILS", Order = 8)]
        public discoverTransactionDetails TRANSACTION_DETAILS;
        public DISCOVERY()
        {
            FUNCTION_GROUP = "PAYMENT";
            COMMAND = "DISCOVERY";
        }

    }

    [XmlRoot("TRANSACTION_DETAILS")]
    public class transactionDetails
    {

        public transactionDetails()
        {
            // RESTRICT_TOKEN becomes "0" only when GeneralInfo reports a main version above 3, or
            // exactly 3 with PinPadMinurMinurVersion above 2. Otherwise it stays null and is
            // omitted. This runs before XmlSerializer fills members, so a RESTRICT_TOKEN element
            // being deserialized overrides it.
            if (GeneralInfo.PinPadMainVersion > (decimal)3 || (GeneralInfo.PinPadMainVersion == (decimal)3 && GeneralInfo.PinPadMinurMinurVersion > (decimal)2))
                RESTRICT_TOKEN = "0";
        }
        /// <summary>
        /// Fills the details for a payment request. CreditTerm and InstallmentsNo only change the
        /// output when CreditTerm equals the Shotef or NotFirst credit type.
        /// </summary>
        public transactionDetails(bool IsVoid, int TransactionType, decimal Amount, int Currency, string OriginalUID = null, int CreditTerm = 1, int InstallmentsNo = 2)
        {
            // OPERATION is fixed at "04" for every request built through this constructor.
            OPERATION = "04";
            CREDIT_TERMS = CreditTerm.ToString();
            // Currency is padded to three digits: 1 gives "001".
            ORIGINAL_CURRENCY = Currency.ToString("000");

            MTI = IsVoid ? "400" : "100";
            TRAN_TYPE = TransactionType.ToString("00");
            // As in the discovery details the sign is dropped, so a negative amount still gives
            // twelve padded digits.
            TRANSACTION_AMOUNT = (Math.Abs(Amount) * 100).ToString("000000000000");


            // Same version gate as in the parameterless constructor. This overload does not chain
            // to that one, so the check is repeated here.
            if (GeneralInfo.PinPadMainVersion > (decimal)3 || (GeneralInfo.PinPadMainVersion == (decimal)3 && GeneralInfo.PinPadMinurMinurVersion > (decimal)2))
                RESTRICT_TOKEN = "0";

            if (!string.IsNullOrWhiteSpace(OriginalUID))
                if (!string.IsNullOrWhiteSpace(OriginalUID))
                {
                    // One dash (two parts) routes the ID to TRANS_ID and anything else to UID, as
                    // in discoverTransactionDetails.
                    if (OriginalUID.Split(new[] { '-' }).Length == 2)
                        TRANS_ID = OriginalUID;
                    else
                        UID = OriginalUID;
                }

            //Added support for TCC 6 Soleka
            if (CreditTerm == (int)IDTechDirectInputMessage.Data.CreditTypes.Shotef)
            {
                // Only the count is sent for this credit type, padded to three digits (2 gives
                // "002"); no per-payment amounts are computed.
                PAYMENTS_NUMBER = InstallmentsNo.ToString("000");
            }

            //Support for 'Not First' TCC 8
            if (CreditTerm == (int)IDTechDirectInputMessage.Data.CreditTypes.NotFirst)
            {
                // Later payments are the whole-unit floor of an even split, and the first payment
                // absorbs the remainder. Example: Amount 100.50 and InstallmentsNo 3 give
                // otherPayments 33 and firstPayment 100.50 - 2*33 = 34.50. InstallmentsNo must not
                // be zero, or the division throws.
                decimal otherPayments = Math.Floor(Amount / InstallmentsNo);
                decimal firstPayment = Amount - ((InstallmentsNo - 1) * otherPayments);

                // PAYMENTS_NUMBER counts the payments after the first, so 3 installments give
                // "002". The two amounts are scaled to minor units and padded: "000000003300" and
                // "000000003450" in the example above.
                PAYMENTS_NUMBER = (InstallmentsNo - 1).ToString("000");
                NEXT_PAYMENT_AMOUNT = (otherPayments * 100).ToString("000000000000");
                FIRST_PAYMENT_AMOUNT = (firstPayment * 100).ToString("000000000000");
            }

        }


        /// <summary>
        /// Use to perform B2- POS requests only 
        /// </summary>

        #region "Added for B2"


        [XmlElement("UID", Order = 1)]
        public string UID;
        [XmlElement("TRANS_ID", Order = 2)]
        public string TRANS_ID;
        [XmlElement("OPERATION", Order = 3)]
        public string OPERATION;
        [XmlElement("AUTH_NUM", Order = 4)]
        public string AUTH_NUM;
        [XmlElement("TRAN_TYPE", Order = 5)]
        public string TRAN_TYPE;
        [XmlElement("BATCH_ID", Order = 6)]
        public string BATCH_ID;
        [XmlElement("BATCH_DATE", Order = 7)]
        public string BATCH_DATE;
        [XmlElement("MTI", Order = 8)]
        public string MTI;
        [XmlElement("TRANSACTION_AMOUNT", Order = 9)]
        public string TRANSACTION_AMOUNT;
        [XmlElement("CASH_AMOUNT", Order = 10)]
        public string CASH_AMOUNT;
        [XmlElement("CONVERTED_AMOUNT", Order = 11)]
        public string CONVERTED_AMOUNT;
        [XmlElement("TIP", Order = 12)]
        public string TIP;
        [XmlElement("COMMISSION", Order = 13)]
        public string COMMISSION;
        [XmlElement("PAYMENTS_NUMBER", Order = 14)]
        public string PAYMENTS_NUMBER;
        [XmlElement("FIRST_PAYMENT_AMOUNT", Order = 15)]
        public string FIRST_PAYMENT_AMOUNT;
        [XmlElement("NEXT_PAYMENT_AMOUNT", Order = 16)]
        public string NEXT_PAYMENT_AMOUNT;
        [XmlElement("IPAY_CODE", Order = 17)]
        public string IPAY_CODE;
        [XmlElement("IPAY_NUMBER", Order = 18)]
        public string IPAY_NUMBER;
        [XmlElement("IPAY_AMOUNT", Order = 19)]
        public string IPAY_AMOUNT;
        [XmlElement("IPAY_PRODUCT_CODE", Order = 20)]
        public string IPAY_PRODUCT_CODE;
        [XmlElement("IPAY_DISC_PERCENT", Order = 21)]
        public string IPAY_DISC_PERCENT;
        /// <summary>
        /// Order numbers have gaps (22, 27, 33, 41). XmlSerializer only uses them to sort, so the
        /// gaps change nothing in the output.
        /// </summary>
        [XmlElement("ORIGINAL_CURRENCY", Order = 23)]
        public string ORIGINAL_CURRENCY;
        [XmlElement("OFFER_CODE", Order = 24)]
        public string OFFER_CODE;
        [XmlElement("DUE_DATE", Order = 25)]
        public string DUE_DATE;
        [XmlElement("CONVERTED_CURRENCY", Order = 26)]
        public string CONVERTED_CURRENCY;
        [XmlElement("CONVERTION_RATE", Order = 28)]
        public string CONVERTION_RATE;
        [XmlElement("CONVERSION_PROVIDER", Order = 29)]
        public string CONVERSION_PROVIDER;
        [XmlElement("CREDIT_TERMS", Order = 30)]
        public string CREDIT_TERMS;
        [XmlElement("INDEX_PAYMENTS", Order = 31)]
        public string INDEX_PAYMENTS;
        [XmlElement("DEFER_MONTHES", Order = 32)]
        public string DEFER_MONTHES;
        [XmlElement("REFUND_REASON", Order = 34)]
        public string REFUND_REASON;
        [XmlElement("CUSTOMER_ID", Order = 35)]
        public string CUSTOMER_ID;
        [XmlElement("AVS_CITY", Order = 36)]
        public string AVS_CITY;
        [XmlElement("AVS_STREET", Order = 37)]
        public string AVS_STREET;
        [XmlElement("AVSZipCode", Order = 38)]
        public string AVSZipCode;
        [XmlElement("CELL_PHONE_NUN", Order = 39)]
        public string CELL_PHONE_NUN;
        [XmlElement("CELL_PASSWORD", Order = 40)]
        public string CELL_PASSWORD;
        [XmlElement("Addendum1", Order = 42)]
        public string Addendum1;
        /// <summary>
        /// Addendum1Settl is the string GetInvoiceID parses for the invoice ID.
        /// </summary>
        [XmlElement("Addendum1Settl", Order = 43)]
        public string Addendum1Settl;
        [XmlElement("Addendum2", Order = 44)]
        public string Addendum2;
        [XmlElement("Addendum2Settle", Order = 45)]
        public string Addendum2Settle;
        [XmlElement("ORIG_TRANS_ID", Order = 46)]
        public string ORIG_TRANS_ID;
        [XmlElement("ORIG_TRANS_DATE", Order = 47)]
        public string ORIG_TRANS_DATE;
        [XmlElement("ORIG_RRN", Order = 48)]
        public string ORIG_RRN;
        [XmlElement("ORIG_AMOUNT", Order = 49)]
        public string ORIG_AMOUNT;

        /// <summary>
        /// This is the field both constructors set from the pin pad version check.
        /// </summary>
        [XmlElement("RESTRICT_TOKEN", Order = 50)]
        public string RESTRICT_TOKEN;

        //Voice authorization code, Allowed for transaction types (11,12)
        [XmlElement("VOICE_AUTH", Order = 51)]
        public string VOICE_AUTH;
        
        [XmlElement("SAPAK_MUTAV", Order = 52)]
        public string SAPAK_MUTAV;

        [XmlElement("SAPAK_MUTAV_IND", Order = 53)]
        public string SAPAK_MUTAV_IND;

        [XmlElement("Z_DATA", Order = 54)]
        public string Z_DATA;

        [XmlElement("FORCE_INCLUDE", Order = 55)]
        public string FORCE_INCLUDE;

        [XmlElement("HASHED_PAN", Order = 56)]
        public string HASHED_PAN;

        /// <summary>
        /// The element is written as ROUTING_CODE even though the member is named Routing_code; the
        /// XmlElement name is what appears in the XML.
        /// </summary>
        [XmlElement("ROUTING_CODE", Order = 57)]
        public string Routing_code;

        [XmlElement("LOYALTY_CODE", Order = 58)]
        public string LOYALTY_CODE;

        [XmlElement("PL_CARD_TYPE", Order = 59)]
        public string PL_CARD_TYPE;

        #region "Pay By Face" members

        /// <summary>
        /// True to use Payface mode, False for regular transaction.
        /// </summary>
        [XmlIgnore]
        public bool PayByFace { get; set; }
        /// <summary>
        /// A 64 hex string ID that presents the Customer Unique Identifier
        /// </summary>
        [XmlIgnore]
        public string PayByFaceCustomerId { get; set; }
        /// <summary>
        /// A 12 Digit Alpha Numeric string that presents the transaction Unique Identifier
        /// </summary>
        [XmlIgnore]
        public string PayByFaceTransactionID { get; set; }

        #endregion

        #endregion

        //Get InvoiceID from ADD_NUM1_S
        public string GetInvoiceID()
        {
            // Starts as "", so the method returns "" rather than null whenever no ID can be read.
            string sInvoiceId = "";

            int iIdIndexStart = 0;
            int iIdLength = 0;

            // A null Addendum1Settl throws on IndexOf and also ends in the catch, giving "".
            try
            {
                // The first "B2" marks the start. The four characters after it give the ID length,
                // and the ID follows them. Example: "XXB20005INV12" finds B2 at index 2, reads
                // "0005" as 5 and returns "INV12".
                iIdIndexStart = Addendum1Settl.IndexOf("B2");

                // If fewer than four characters follow B2, Substring throws and the result stays
                // "". A non-numeric length leaves iIdLength at 0.
                if (iIdIndexStart >= 0)
                    int.TryParse(Addendum1Settl.Substring(iIdIndexStart + 2, 4), out iIdLength);

                if (iIdLength > 0)
                {
                    // Takes at most what remains after the length field, so a declared length
                    // longer than the string is cut short: "XXB20009INV12" still returns only
                    // "INV12".
                    int iToTake = Math.Min(Addendum1Settl.Length - (iIdIndexStart + 6), iIdLength);
                    if (iToTake > 0)
                        sInvoiceId = Addendum1Settl.Substring(iIdIndexStart + 6, iToTake);
                }

            }
            catch
            {
                //Do nothing
            }

            return sInvoiceId;
        }
    }

    /// <summary>
    /// Each AUTHORIZATION child becomes one entry in AutorizationsTransaction.
    /// </summary>
    [XmlRoot("AUTHORIZATIONS")]
    public class AUTHORIZATIONS
    {
        [XmlElement(ElementName = "AUTHORIZATION")]
        public List<AUTHORIZATION> AutorizationsTransaction { get; set; }
    }

    [XmlRoot("AUTHORIZATION")]
    public class AUTHORIZATION
    {
        [XmlElement("UID")]
        public string UID;

        [XmlElement("MASK_PAN")]
        public string MASK_PAN;

        [XmlElement("OPERATION")]
        public string OPERATION;

        [XmlElement("MTI")]
        public string MTI;

        [XmlElement("PROCESSOR_ERROR")]
        public string PROCESSOR_ERROR;

        [XmlElement("TRANSACTION_AMOUNT")]
        public string TRANSACTION_AMOUNT;

        [XmlElement("ORIGINAL_CURRENCY")]
        public string ORIGINAL_CURRENCY;

        [XmlElement("CASH_AMOUNT")]
        public string CASH_AMOUNT;

        [XmlElement("CONVERTED_AMOUNT")]
        public string CONVERTED_AMOUNT;

        [XmlElement("CONVERTED_CURRENCY")]
        public string CONVERTED_CURRENCY;
    }

    [XmlRoot("RECEIPT_ARR")]
    public class RECEIPT_ARR
    {
        /// <summary>
        /// Items are written as repeated RECEIPT_ARR_ITEM elements directly under RECEIPT_ARR.
        /// </summary>
        [XmlElement("RECEIPT_ARR_ITEM")]
        public List<RECEIPT_ARR_ITEM> RECEIPT_ARRAY;

        public string ToXml()
        {
            try
            {
                using (StringWriter textWriter = new StringWriter())
                {

                    // GetType() uses the runtime type, so a derived instance serializes with its
                    // own members. A new serializer is built on every call.
                    XmlSerializer xmlSerializer = new XmlSerializer(GetType());
                    xmlSerializer.Serialize(textWriter, this);
                    // StringWriter reports UTF-16, so the XML declaration in the returned text
                    // names utf-16.
                    return textWriter.ToString();
                }


            }
            catch
            {
                // Any serialization failure ends here, so callers get "" instead of an exception.
                return "";
            }


        }


    }


}
