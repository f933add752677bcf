// Replacement for the data types of the fiscal printer vendor's GMP3 SDK (its C# wrapper source
// and native GMPSmartDLL, which no registry serves): only the types and fields the Sybeno Turkey
// plugin (044) uses, worked out from its calls. The wrapper is source that builds into the plugin
// (its signatures use the plugin's own internal types), so 044's project compiles these files.
using System;

namespace MelveDex.Plugin.Sybeno.Turkey.Communication
{
    /// <summary>Return codes of the SDK calls; 0 is success.</summary>
    public enum EReturnCode : uint
    {
        GMP_EXT_TRAN_RCD_ROC_OK = 0,
        GMP_EXT_TRAN_RCD_ILLEGAL_TRANSACTION_STATE = 0x0101,
        GMP_EXT_TRAN_RCD_NO_ACTIVE_TRANSACTION = 0x0102,
        GMP_EXT_TRAN_RCD_INVALID_TRANSACTION_HANDLE = 0x0103,
        GMP_EXT_TRAN_RCD_PAIRING_NEEDED = 0x0104,
        GMP_EXT_TRAN_RCD_USB_TERMINAL_PAIRING_NEEDED = 0x0105,
        GMP_EXT_TRAN_RCD_INVALID_INTERFACE = 0x0106,
        GMP_EXT_TRAN_RCD_INVALID_PARAMETER = 0x0107,
        GMP_EXT_TRAN_RCD_PAYMENT_EXCEEDS_TOTAL = 0x0108,
        GMP_EXT_TRAN_RCD_TICKET_NOT_PAID = 0x0109,
        GMP_EXT_TRAN_RCD_WRONG_PASSWORD = 0x010A,
        GMP_EXT_TRAN_RCD_RECORD_NOT_FOUND = 0x010B,
        GMP_EXT_TRAN_RCD_PAYMENT_ALREADY_VOIDED = 0x010C,
    }

    /// <summary>Receipt header kinds set by FP3_TicketHeader.</summary>
    public enum TTicketType
    {
        TProcessSale = 1,
        TInvoice = 2,
        TGiderPusulasi = 3,
        TInfo = 4,
    }

    /// <summary>Payment type flags as the plugin sends them (typeOfPayment).</summary>
    public enum EPaymentTypes : uint
    {
        PAYMENT_KREDI_KARTI = 1,
        PAYMENT_NAKIT = 4,
        PAYMENT_YEMEK_CEKI = 32,
        PAYMENT_HEDIYE_CEKI = 64,
        PAYMENT_PUAN = 4096,
    }

    public enum EBankSubTransactionTypes : byte
    {
        BANK_SUB_TRANSACTION_INSTALLMENT = 1,
        BANK_SUB_TRANSACTION_BONUS = 2,
    }

    [Flags]
    public enum EBankPaymentFlags : uint
    {
        PAYMENT_FLAGS_NONE = 0,
        PAYMENT_FLAGS_WAITING_PAYMENT = 1,
        PAYMENT_FLAGS_VOIDED = 2,
    }

    internal class ST_CARD_INFO
    {
        public string pan = "";
        public int inputType;
    }

    internal class ST_BANK_PAYMENT
    {
        public uint stan;
        public uint batchNo;
        public ushort bankBkmId;
        public string rrn = "";
        public string authorizeCode = "";
        public string referenceCodeOfTransaction = "";
        public int numberOfInstallments;
        public ST_CARD_INFO stCard = new ST_CARD_INFO();
        public ST_BankSubPaymentInfo[] stBankSubPaymentInfo = new ST_BankSubPaymentInfo[0];
    }

    /// <summary>One payment on a ticket.</summary>
    internal class ST_PAYMENT
    {
        public uint typeOfPayment;
        public uint subtypeOfPayment;
        public uint payAmount;
        public ushort payAmountCurrencyCode;
        public uint cashBackAmountInTL;
        public uint flags;
        public ST_BANK_PAYMENT stBankPayment = new ST_BANK_PAYMENT();
    }

    /// <summary>The reply of a standalone bank refund; the same fields as a ticket payment.</summary>
    internal class ST_PAYMENT_RESPONSE : ST_PAYMENT
    {
    }

    internal class _ST_PAYMENT_REQUEST_ORGINAL_DATA
    {
        public byte TransactionType;
        public byte[] AuthorizationCode = new byte[0];
        public byte[] referenceCodeOfTransaction = new byte[0];
        public byte[] rrn = new byte[0];
    }

    internal class ST_PAYMENT_REQUEST
    {
        public uint typeOfPayment;
        public uint subtypeOfPayment;
        public uint payAmount;
        public ushort payAmountCurrencyCode;
        public byte[] terminalId = new byte[0];
        public string BankPaymentUniqueId = "";
        public ushort bankBkmId;
        public uint batchNo;
        public uint stanNo;
        public _ST_PAYMENT_REQUEST_ORGINAL_DATA OrgTransData;
    }

    /// <summary>The receipt (ticket) the device keeps for a transaction.</summary>
    internal class ST_TICKET
    {
        public TTicketType ticketType;
        public uint EJNo;
        public uint FNo;
        public uint ZNo;
        public string szTicketDate = "";
        public string szTicketTime = "";
        public int numberOfItemsInThis;
        public uint TotalReceiptAmount;
        public uint TotalReceiptPayment;
        public int totalNumberOfPayments;
        public ST_PAYMENT[] stPayment = new ST_PAYMENT[0];
        public ST_ITEM[] SaleInfo = new ST_ITEM[0];
        public string[] userMessages = new string[0];
        public ST_ONLINE_INVIOCE_INFO onlineInvoice;
        public ST_Gider_Pusulasi giderPusulasi;
    }

    internal class ST_ITEM
    {
        public byte type;
        public byte deptIndex;
        public uint amount;
        public ushort currency;
        public uint count;
        public byte unitType;
        public byte pluPriceIndex;
        public byte countPrecition;
        public string name = "";
        public string barcode = "";
        public promotion promotion;
        /// <summary>Set by the device when the item is voided.</summary>
        public bool voided;
    }

    internal class ST_DEPARTMENT
    {
        public string szDeptName = "";
        public byte u8TaxIndex;
        public MelveDex.Domain.CurrencyCode iCurrencyType;
        public ulong u64Price;
        public ulong u64Limit;
        public EItemUnitTypes iUnitType;
    }

    internal class ST_ONLINE_INVIOCE_INFO
    {
        public string CustomerName;
        public string VKN;
        public string HomeAddress;
        public string District;
        public string City;
        public string Country;
        public string Mail;
        public string TaxOffice;
    }

    internal class ST_INTERFACE_XML_DATA
    {
        public string PortName = "";
        public uint BaudRate;
        public byte ByteSize;
        public uint CommTimeOut;
        public uint AckTimeOut;
        public uint InterCharacterTimeOut;
        public int RetryCounter;
        public byte IsTcpConnection;
        public string IP = "";
        public int Port;
        public int IpRetryCount;
    }

    internal class ST_GMP_PAIR
    {
        public string szProcOrderNumber = "";
        public string szProcDate = "";
        public string szProcTime = "";
        public string szExternalDeviceBrand = "";
        public string szExternalDeviceModel = "";
        public string szExternalDeviceSerialNumber = "";
    }

    internal class ST_GMP_PAIR_RESP
    {
        public string szEcrBrand = "";
        public string szEcrModel = "";
        public string szEcrSerialNumber = "";
        public string szVersionNumber = "";
    }

    internal class ST_ECHO
    {
        public uint retcode;
        public string ecrDate = "";
        public string ecrTime = "";
        public string activeCashierName = "";
    }

    internal class ST_MULTIPLE_RETURN_CODE
    {
        public ushort indexOfSubCommand;
        public uint retcode;
    }

    public struct ST_BilgiFisleri
    {
        public ST_BilgiFisi stFaturaliSatis;
        public ST_BilgiFisi stYemekKarti;
        public ST_BilgiFisi stAvans;
    }

    internal class DEVICE_INFO_t
    {
        public string szSerialNumber = "";
        public string szBrand = "";
        public string szModel = "";
    }

    internal class EKU_INFO_t
    {
        public uint EKUNo;
        public EKU_STATUS_t Status;
    }
}
