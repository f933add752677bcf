using System;
using System.Dynamic;
using System.Runtime.InteropServices;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    /// <summary>
    /// Data a conditional jump can test. Numbering starts at 1.
    /// </summary>
    public enum EConditionIds
    {
        GMP3_CONTITION_ID_PAYMENT_TOTAL_AMOUNT = 1,
        GMP3_CONTITION_ID_IS_TICKET_PAYMENT_COMPLETED,
    }

    /// <summary>
    /// Comparison between the value read for id and ui64TestValue. Values run from 0 to 4 in
    /// declaration order.
    /// </summary>
    public enum EConditionTest
    {
        EIsEqual,
        EIsBigger,
        EIsEqualOrBigger,
        EIsSmaller,
        EIsEqualOrSmaller
    }

    /// <summary>
    /// A conditional GOTO step. The value named by id is compared with ui64TestValue using
    /// eTestFormule, and execution continues at IfTrue_GOTO or IfFalse_GOTO.
    /// </summary>
    public struct ST_CONDITIONAL_IF
    {
        public EConditionIds id;  /** GO TO can be defind with a condition. With this words we will define the condition. */
        public EConditionTest eTestFormule; /** You define which the formule that you will use like Equal,Smaller are. */
        public UInt64 ui64TestValue;        /** The value that will be used to compare with the data that pull from id. */
        public UInt16 IfTrue_GOTO;  /** If the test is true the program will go to this numbered line. Result is ZERO. */ 
        public UInt16 IfFalse_GOTO; /** If the test if false the program will go to this numbered line. Result is ZERO. */
    }

    /// <summary>
    /// Implicit values from 0 to 4, so reordering the names changes what each value means.
    /// </summary>
    public enum ETransactionFiscalType
    {
        TRANSACTION_FISCAL_TYPE_SALE,
        TRANSACTION_FISCAL_TYPE_REFUND,
        TRANSACTION_FISCAL_TYPE_VOID,
        TRANSACTION_FISCAL_TYPE_NON_FISCAL_SALE,
        TRANSACTION_FISCAL_TYPE_INFO
    }

    /// <summary>
    /// Values are ISO 4217 numeric codes. ResponseHandler formats CURRENCY_TL as "949" to look up
    /// the currency.
    /// </summary>
    public enum ECurrency
    {
        CURRENCY_NONE = 0, /** Denotes that no currency is used. */
        CURRENCY_TL = 949, /** Turkish Currency */
        CURRENCY_DOLAR = 840, /** US Currency */
        CURRENCY_EU = 978, /** EU Currency */
        CURRENCY_GPR = 826, /** British Currency */
    }

    /// <summary>
    /// Bit flags. Two names share 4096, so ToString on that value may return either name; compare
    /// by value instead. With VAT included, a 2.00 price at 25% carries 2.00 / 125 * 25 = 0.40 tax.
    /// </summary>
    public enum EItemOptions
    {
        ITEM_OPTION_TAX_EXCEPTION_TAXLESS = 4096, /**< 0001 0000 0000 0000 In case of enabling this option, all the amount given for the department will accept as last amount without any tax change. For example: Product 1 with quantity 2, price 2.00 with department VAT %25. Then tax will be heavcult given wiith formule Calculated KDV = (Selling Price / (100 + KDV))*KDV  and no change will happen. */
        ITEM_TAX_EXCEPTION_VAT_INCLUDED_TO_PRICE = 4096, /**< 0001 0000 0000 0000 In case of enabling this option, all the amount given for the department will accept as last amount without any tax change. For example: Product 1 with quantity 2, price 2.00 with department VAT %25. Then tax will be heavcult given wiith formule Calculated KDV = (Selling Price / (100 + KDV))*KDV  and no change will happen. */
        ITEM_TAX_EXCEPTION_VAT_NOT_INCLUDED_TO_PRICE = 32768 /**< 1000 0000 0000 0000 In case of enabling this option, tax will be added to product selling price. Product 1 with quantity 2, price 2.00 with department VAT %25. In this case Price taxless should be given, not with tax. So, price 1.6 will be accepted as given. But due to legal restriktions VAT additional calculated = Selling Price / (100 + KDV))*KDV, and device prints 0.40 in final bill. */
    }

    /// <summary>
    /// Values are grouped by dimension in blocks starting at 0, 11, 31, 51, 71 and 91. Each name is
    /// one more than the previous, so inserting a name shifts the rest of its block.
    /// ProcessProperties writes the name, so renaming a member changes the JSON.
    /// </summary>
    public enum EItemUnitTypes
    {   // Numara & Paket
        ITEM_NONE,
        ITEM_NUMBER,
        ITEM_KILOGRAM,
        ITEM_GRAM,
        ITEM_LITRE,
        ITEM_DUZINE = 11,
        ITEM_DEMET,
        ITEM_KASA,
        ITEM_BAG,
        // Kütle
        ITEM_MILIGRAM = 31,
        ITEM_TON,
        ITEM_ONS,
        ITEM_DESIGRAM,
        ITEM_SANTIGRAM,
        ITEM_POUND,
        ITEM_KENTAL,
        // Uzunlik
        ITEM_METRE = 51,
        ITEM_SANTIMETRE,
        ITEM_MILIMETRE,
        ITEM_DEKAMETRE,
        ITEM_HEKTAMETRE,
        ITEM_KILOMETRE,
        ITEM_DESIMETRE,
        ITEM_MIKRON,
        ITEM_INC,
        ITEM_FOOT,
        ITEM_YARD,
        ITEM_MIL,
        // Hacim
        ITEM_METREKUP = 71,
        ITEM_DESIMETREKUP,
        ITEM_SANTIMETREKUP,
        ITEM_MILIMETREKUP,
        ITEM_DEKALITRE,
        ITEM_HEKTOLITRE,
        ITEM_KILOLITRE,
        ITEM_DESILITRE,
        ITEM_SANTILITRE,
        ITEM_MILILITRE,
        ITEM_INCKUP,
        ITEM_GALLON,
        ITEM_BUSHEL,
        // Alan
        ITEM_METREKARE = 91,
        ITEM_DEKAMETREKARE,
        ITEM_AR,
        ITEM_KILOMETREKARE,
        ITEM_DESIMETREKARE,
        ITEM_SANTIMETREKARE,
        ITEM_MILIMETREKARE,
        ITEM_DONUM,
        ITEM_HEKTAR,
        ITEM_INCKARE,
    }

    /// <summary>
    /// Single bits that can be combined. Bits 0, 3 to 7, 10, 11 and 16 have no name. Bits 17 to 20
    /// are output flags.
    /// </summary>
    public enum ETransactionFlags
    {
        FLG_XTRANS_GMP3 = (1 << 1),  /**< 0000 0000 0000 0010. Check out the bank with the total amount during payment. */
        FLG_XTRANS_FROM_FILE = (1 << 2),  /**< 0000 0000 0000 0100. */
        FLG_XTRANS_TAXFREE_PARAMETERS_SET = (1 << 8),  /**< 0000 0001 0000 0000*/
        FLG_XTRANS_TICKETTING_EXISTS = (1 << 9),  /**< 0000 0010 0000 0000*/
        FLG_XTRANS_FULL_RCPT_CANCEL = (1 << 12), /**< 0001 0000 0000 0000 */
        FLG_XTRANS_NONEY_COLLECTION_EXISTS = (1 << 13), /**< 0010 0000 0000 0000 */
        FLG_XTRANS_TAXLESS_ITEM_EXISTS = (1 << 14), /**< 0100 0000 0000 0000 */
        FLG_XTRANS_INVOICE_PARAMETERS_SET = (1 << 15), /**< 1000 0000 0000 0000 */

        //** OUTPUT FLAGS */
        FLG_XTRANS_TICKET_HEADER_PRINTED = (1 << 17),
        FLG_XTRANS_TICKET_TOTALS_AND_PAYMENTS_PRINTED = (1 << 18),
        FLG_XTRANS_TICKET_FOOTER_BEFORE_MF_PRINTED = (1 << 19),
        FLG_XTRANS_TICKET_FOOTER_MF_PRINTED = (1 << 20),

        FLG_XTRANS_ONLINE_INVOICE_PARAMETERS_SET = (1 << 21),
    }

    /** Constant defines if the current start is considered as virgin. */
    public enum EKU_STATUS_t
    {
        /// <summary>
        /// Implicit values from 0 to 3 in declaration order.
        /// </summary>
        EKU_STATUS_VIRGIN,
        EKU_STATUS_ACTIVE,
        EKU_STATUS_CLOSED,
        EKU_STATUS_UNDEFINED
    }

    /// <summary>
    /// ZNo and FNo are 16-bit here but 32-bit in ST_FUNCTION_PARAMETERS_POINT.
    /// </summary>
    public struct EKU_INI_CLS_t
    {
        public UInt32 DateTime;
        public UInt16 ZNo;
        public UInt16 FNo;
    }

    /// <summary>
    /// Receipt FLAGS for EInvoiceFlags.
    /// </summary>
    public enum EInvoiceFlags
    {
        /// <summary>
        /// Single-bit flag, so it can be combined with future flags by OR.
        /// </summary>
        INVOICE_FLAG_IRSALIYE = (1 << 0),
    }

    /// <summary>
    /// Values start at 1, so 0 is not a named subtype.
    /// </summary>
    public enum DiscountSubtypes
    {
        /** It is normal discount that is done by banks */
        DICOUNT_SUBTYPE_BANKING_INDIRIM = 1,
        /** Receipt Discount Done by the user in POS */
        DICOUNT_SUBTYPE_RECEIPT_INDIRIM = 2,
        /** Bank discounts for which VAT cannot be billed */
        DICOUNT_SUBTYPE_BANKING_INDIRIM_MATRAHSIZ = 3,
        /** Functions are done by the user that can only be specified for VAS. */
        DICOUNT_SUBTYPE_VAS_INDIRIM = 4,
    }

    public enum EInfo
    {
        /// <summary>
        /// Consecutive tags from 0xEF10 to 0xEF16. Any new tag must keep its exact value.
        /// </summary>
        TLV_FUNC_INFO_DEVICE = 0xEF10,
        TLV_FUNC_INFO_FISCAL = 0xEF11,
        TLV_FUNC_INFO_FRAM = 0xEF12,
        TLV_FUNC_INFO_DB = 0xEF13,
        TLV_FUNC_INFO_DAILY = 0xEF14,
        TLV_FUNC_INFO_EVENT = 0xEF15,
        TLV_FUNC_INFO_EKU = 0xEF16,
    }

    public struct MEMORY_INFO_t
    {
        public Byte[] ID;
        public UInt16 Size;
    }

    public struct FISCAL_INTEGRITY_t
    {
        public Byte Fiscal;
        public Byte Event;
        public Byte Daily;
        public Byte RFU;
    }

    /// <summary>
    /// Numbering starts at 1 and continues in declaration order. Inserting or reordering a name
    /// shifts every later value.
    /// </summary>
    enum FunctionFlags
    {
        GMP_EXT_DEVICE_FUNC_BIT_PARAM_YUKLE = 1,
        GMP_EXT_DEVICE_FUNC_BIT_Z_RAPOR,
        GMP_EXT_DEVICE_FUNC_BIT_X_RAPOR,
        GMP_EXT_DEVICE_FUNC_BIT_MALI_RAPOR,
        GMP_EXT_DEVICE_FUNC_BIT_EKU_RAPOR,
        GMP_EXT_DEVICE_FUNC_BIT_MALI_KUMULATIF,
        GMP_EXT_DEVICE_FUNC_BIT_Z_RAPOR_GONDER,
        GMP_EXT_DEVICE_FUNC_BIT_KASIYER_SEC,
        GMP_EXT_DEVICE_FUNC_BIT_KASIYER_LOGOUT,
        GMP_EXT_DEVICE_FUNC_BIT_AVANS,
        GMP_EXT_DEVICE_FUNC_BIT_ODEME,
        GMP_EXT_DEVICE_FUNC_BIT_CEKMECE_ACMA,
        GMP_EXT_DEVICE_FUNC_READ_CARD,
        GMP_EXT_DEVICE_FUNC_GET_CARD_PUAN,
        GMP_EXT_DEVICE_FUNC_BIT_BANKA_GUN_SONU,
        GMP_EXT_DEVICE_FUNC_BIT_BANKA_PARAM_YUKLE,
        GMP_EXT_DEVICE_FUNC_BANKA_IADE,
        GMP_EXT_DEVICE_FUNC_GET_UNIQUE_ID_LIST,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_SON_FIS_KOPYA,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_SON_KOPYA,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_IKI_Z_ARASI,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_IKI_TARIH_ARASI,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_FISTEN_FISE,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_Z_KOPYA,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_DETAIL,
        GMP_EXT_DEVICE_FUNC_EKU_RAPOR_SUMMARY,
        GMP_EXT_DEVICE_FUNC_CHANGE_RECEIPT_HEADER,
        GMP_EXT_DEVICE_FUNC_BANKA_IPTAL,
        GMP_EXT_DEVICE_FUNC_KASIYER_TANIMLA,
        GMP_EXT_DEVICE_FUNC_TRANS_INQUERY,
        GMP_EXT_DEVICE_FUNC_TRANS_STATUS,
        GMP_EXT_DEVICE_FUNC_CREATE_UNIQUE_ID,
        GMP_EXT_DEVICE_FUNC_LOAD_BACKGROUND_TO_FRONT,
        GMP_EXT_DEVICE_FUNC_LOYALTY_IDENTIFICATION,
        GMP_EXT_DEVICE_FUNC_GET_INVOICE_INFO,
        GMP_EXT_DEVICE_FUNC_PAYMENT_VAS_IPTAL,
        GMP_EXT_DEVICE_FUNC_CHECK_PAYMENT_STATUS,
        GMP_EXT_DEVICE_FUNC_BIT_AYLIK_RAPOR_GONDER,
    }

    /// <summary>
    /// Explicit values from 1 to 4, so 0 is not a named type.
    /// </summary>
    public enum ETypeOfMatrahsiz
    {
        MATRAHSIZ_TYPE_ILAC = 1,
        MATRAHSIZ_TYPE_MUAYANE = 2,
        MATRAHSIZ_TYPE_MUAYANE_RECETE = 3,
        MATRAHSIZ_TYPE_INVOICE_COLLECTION = 4,
    }

    public enum EItemPromotionType
    {
        /// <summary>
        /// Values start at 1, and INCREASE follows as 2.
        /// </summary>
        ITEM_PROMOTION_DISCOUNT = 1, /** Item is defect ==> Discount*/
        ITEM_PROMOTION_INCREASE, /** Item is not enough pasination ==> Increase*/
    }

    /// <summary>
    /// CharSet.Ansi makes the String field marshal as an ANSI string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ST_FILE
    {
        public String fileName;
        public Int32 fileSize;
    }

    /// <summary>
    /// Z_sale, Z_refund and Z_invoiceSale have identical fields, so a change to one likely belongs
    /// in all three.
    /// </summary>
    public struct Z_sale
    {
        public UInt16 KoltukSayisi;
        public UInt16 reserved;
        public Int64 totalAmount;
        public Int64 totalTax;
    }

    public struct Z_refund
    {
        public UInt16 KoltukSayisi;
        public UInt16 reserved;
        public Int64 totalAmount;
        public Int64 totalTax;
    }

    public struct Z_invoiceSale
    {
        public UInt16 KoltukSayisi;
        public UInt16 reserved;
        public Int64 totalAmount;
        public Int64 totalTax;
    }

    /// <summary>
    /// Per-type invoice totals as 64-bit integers alongside an overall TotalAmount.
    /// </summary>
    public struct Z_invoice
    {
        public Int64 TotalAmount;
        /** Total amount for Classic Invoices */
        public Int64 classicTotalAmount;
        /** Total amount for EInvoices */
        public Int64 e_invoiceTotalAmount;
        /** Total Amount for E-Archive invoices */
        public Int64 e_archiveTotalAmount;
        /** Total amount of credit invoices */
        public Int64 creditTotalAmount;
        /** Cash Total Amount */
        public Int64 cashTotalAmount;
    }

    /** Structure of DATE */
    public struct ST_DATE
    {
        public Byte day;
        public Byte month;
        public UInt16 year;
    }

    /** Structure of DATE */
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct ST_DATE_TIME
    {
        /// <summary>
        /// Unlike ST_DATE, year comes first here, so the two structures cannot be swapped.
        /// </summary>
        public UInt16 year;
        public Byte month;
        public Byte day;
        public Byte hour;
        public Byte minute;
        public Byte second;
    }

    /** Structure of TIME. */
    public struct ST_TIME
    {
        public Byte hour;
        public Byte minute;
        public Byte second;
    }

    /** Group structure in (Programm) PLU DB.*/
    public struct ST_PLU_GROUP_RECORD
    {
        /** Id of the Group for future reference.*/
        public UInt32 groupId;
        /** Group flags.*/
        public UInt32 groupFlag;
        /** Group Description*/
        public String name;
    }

    /** VAT Rates. */
    [Serializable]
    public struct ST_TAX_RATE
    {
        /// <summary>
        /// U2 marshals the field as a 16-bit unsigned value matching UInt16. ProcessProperties
        /// copies it into an Int32 Rate unchanged.
        /// </summary>
        [MarshalAs(UnmanagedType.U2)]
        public UInt16 taxRate;
    }

    public struct ST_BilgiFisi
    {
        /// <summary>
        /// Counts and totals are held as strings, not numbers.
        /// </summary>
        public String Adedi;
        public String ToplamTutari;
    }

    public struct ST_OKC_BelgeTipi
    {
        public String ToplamAdedi;
        public String KDV_Toplami;
        public String SatisTutariToplami;
    }

    public struct ST_Diger
    {
        public ST_OKC_BelgeTipi stFatura;
        public ST_OKC_BelgeTipi stSMM;
        public ST_OKC_BelgeTipi stGiderPusulasi;
        public ST_OKC_BelgeTipi stMM;
        public ST_OKC_BelgeTipi stBilet;
    }

    public struct ST_KDV_Grubu
    {
        public String VergiToplamTutari;
        public String VergiOrani;
        public String VergiToplamKDV;
    }

    public struct ST_OKC_Belge
    {
        public ST_OKC_BelgeTipi stOKCFisi;
        public ST_BilgiFisleri stBilgiFisleri;
        public ST_Diger stDiger;
    }

    /**Refólct EKU report generation, EKU number, date and times.*/
    public struct ST_FUNCTION_PARAMETERS
    {
        /**EKU report range is used to determine the last lines of the EKU from which the report will be taken.*/
        public UInt32 EKUNo;
        public ST_FUNCTION_PARAMETERS_PASSWORD Password;
        public ST_FUNCTION_PARAMETERS_POINT start;
        public ST_FUNCTION_PARAMETERS_POINT finish;
    }

    public struct ST_FUNCTION_PARAMETERS_PASSWORD
    {
        public String supervisor;
        public String cashier;
    }

    /// <summary>
    /// A report range endpoint. ZNo and FNo are 32-bit here, unlike EKU_INI_CLS_t.
    /// </summary>
    public struct ST_FUNCTION_PARAMETERS_POINT
    {
        /**Retrieval Z record number for GMP3 to create EKU.*/
        public UInt32 ZNo;
        /**Details from which fiscal make up the EKU from GMP3.*/
        public UInt32 FNo;
        /**EKU Date Created*/
        public ST_DATE date;
        public ST_TIME time;
    }
}
