/*
 * Plain data records for the native payment library: the connection settings that DAL serializes
 * with Json.NET, the transaction record that both DAL transaction calls pass by ref, and the bank,
 * point, discount, print, info-request, bank-selection and campaign records nested in them. String
 * fields start as "", and nested records are created up front. Variable-length lists stay null
 * beside a separate count field, so code reading a list has to check both. Numeric fields start at
 * zero. Json.NET maps public fields by name, so renaming a field in a serialized record changes
 * its JSON key.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    /// <summary>
    /// BankIdList is allocated with 35 slots regardless of BankCount, which starts at 0 and, being
    /// a byte, cannot pass 255.
    /// </summary>
    internal class ST_BANK_LIST
    {
        public byte BankCount;
        public ushort DefaultBank;
        public ushort[] BankIdList;
        public ST_BANK_LIST()
        {
            BankCount = 0;
            BankIdList = new ushort[35];
        }
    }

    internal class ST_BANK_INFO
    {
        public ushort BkmID;
        /// <summary>
        /// A ushort, the same width as the IMP_BANK_APP_INFO_* constants in Defines.
        /// </summary>
        public ushort BankAppFlags;
        public string szBankVersiyon;
        public string szPosSerialNumber;
        public string szTerminalID;
        public string szMerchantID;
        public string szStan;
        public string szBatch;
        public string szPosDateTime;
        public string szCompileInfo;

        public ST_BANK_INFO()
        {
            BkmID = 0;
            BankAppFlags = 0;
            szBankVersiyon = "";
            szPosSerialNumber = "";
            szTerminalID = "";
            szMerchantID = "";
            szStan = "";
            szBatch = "";
            szPosDateTime = "";
            szCompileInfo = "";
        }
    }

    internal class ST_REVERSE_TRANSACTION_INFO
    {
        public ushort AuthorizedBankBkmID;
        public string szTransUniqueID;
        public byte VoidStatus;
        public string szTerminalID;
        public string szMerchantID;
        public string szStan;
        public string szBatch;
        public string szBankAppResponseDesc;

        public ST_REVERSE_TRANSACTION_INFO()
        {
            AuthorizedBankBkmID = 0;
            szTransUniqueID = "";
            VoidStatus = 0;
            szTerminalID = "";
            szMerchantID = "";
            szStan = "";
            szBatch = "";
            szBankAppResponseDesc = "";
        }
    }

    /// <summary>
    /// Connection settings that DAL.CreateInterface serializes to JSON and sends to the library.
    /// Fields it does not set, such as fParity, Parity, StopBit and the two licence strings, go out
    /// with their initial values.
    /// </summary>
    internal class ST_INTERFACE_XML_DATA
    {
        public byte RetryCounter;
        public byte IpRetryCount;
        public uint AckTimeOut;
        public uint CommTimeOut;
        public uint InterCharacterTimeOut;
        public int BaudRate;
        public int ByteSize;
        public int fParity;
        public int Parity;
        public int StopBit;
        /// <summary>
        /// A byte rather than a bool; DAL writes only 0 or 1 here, 0 when the Connection setting is
        /// true.
        /// </summary>
        public byte IsTcpConnection;
        public int Port;
        public string szLicensedCompany = "";
        public string szLicenceHash = "";
        public string szPortName = "";
        public string szIP = "";
    }

    internal class ST_ORIGINAL_TRANS_DATA
    {
        public ushort AuthorizedBankBkmID;
        public byte TransType;
        public byte SubTransType;
        public byte InstallmentCount;
        public uint AuthorizedAmount;
        public uint Amount;
        public string szAuthorizationNumber;
        public string szRRN;
        public string szTransactionDateTime;
        public string szMerchantID;
        public string szTransReferenceCode;
        public string szTransUniqueID;
        public string szStan;
        public string szBatch;
        public string szTerminalID;
        /// <summary>
        /// Created in the constructor, so a new record carries point and discount objects, though
        /// the lists inside them start null.
        /// </summary>
        public ST_POINT stPoint;
        public ST_DISCOUNT stDiscount;

        public ST_ORIGINAL_TRANS_DATA()
        {
            szAuthorizationNumber = "";
            szRRN = "";
            szTransactionDateTime = "";
            szMerchantID = "";
            szTransReferenceCode = "";
            szTransUniqueID = "";
            szStan = "";
            szBatch = "";
            szTerminalID = "";
            stPoint = new ST_POINT();
            stDiscount = new ST_DISCOUNT();
        }
    }

    internal class ST_INFO
    {
        public byte InfoType;
        public byte PointCode;
        public uint CardHolderPoint;
        public uint MaxUsable;
        public uint MinUsable;
        public uint Used;
        public string szCaption;
        public ST_INFO()
        {
            szCaption = "";
        }
    }

    /// <summary>
    /// InfoRequestCount and CurrentInfoRequest are bytes, so they count at most 255 entries;
    /// InfoList starts null.
    /// </summary>
    internal class ST_INFO_REQUEST
    {
        public byte InfoRequestCount;
        public byte CurrentInfoRequest;
        public bool IsAppPartialPointSupport;
        public ST_INFO[] InfoList;
        public ST_INFO_REQUEST()
        {
            InfoList = null;
        }
    }

    internal class ST_PRINT_SLIP_LINE
    {
        public byte TicketType;
        public byte LineFormat;
        public byte LineProperty;
        public string szLine;

        public ST_PRINT_SLIP_LINE()
        {
            szLine = "";
        }
    }

    /// <summary>
    /// Slip lines go in LineData, which starts null. SlipLineCount, IsLastLineReceived and
    /// ReceivedLastMessageIndex are separate fields beside it, and the three per-font character
    /// counts are bytes.
    /// </summary>
    internal class ST_PRINT_INFO
    {
        public ushort PrintMessageBufferSize;
        public byte HugeFontCharCount;
        public byte MediumFontCharCount;
        public byte SmallFontCharCount;
        public byte IsLastLineReceived;
        public uint SlipLineCount;
        public ushort ReceivedLastMessageIndex;
        public ST_PRINT_SLIP_LINE[] LineData;

        public ST_PRINT_INFO()
        {
            LineData = null;
        }
    }

    internal class ST_POINT_INFO
    {
        public uint CardHolderPoint;
        public uint Amount;
        public byte PointTypeCode;
        public string szDescription;

        public ST_POINT_INFO()
        {
            szDescription = "";
        }

    }

    /// <summary>
    /// Count is a byte next to an array that starts null, so check the array for null before
    /// trusting Count; ST_DISCOUNT below has the same shape.
    /// </summary>
    internal class ST_POINT
    {
        public byte Count;
        public ST_POINT_INFO[] stPointInfo;

        public ST_POINT()
        {
            stPointInfo = null;
        }
    }

    internal class ST_DISCOUNT_INFO
    {
        public uint Amount;
        public byte PointTypeCode;
        public string szDescription;

        public ST_DISCOUNT_INFO()
        {
            szDescription = "";
        }
    }

    internal class ST_DISCOUNT
    {
        public byte Count;
        public ST_DISCOUNT_INFO[] stDiscountInfo;
        public ST_DISCOUNT()
        {
            stDiscountInfo = null;
        }
    }

    /// <summary>
    /// No constructor: every field starts at zero.
    /// </summary>
    internal class ST_BANK_SELECTION_BANK_INFO
    {
        public ushort BankBkmID;
        public byte BankPriority;
        public byte CardType;
    }

    /// <summary>
    /// szPAN starts as "" and BankInfo as null, with BankCount kept as a separate byte.
    /// </summary>
    internal class ST_BANK_SELECTION_INFO
    {
        public byte CardInputType;
        public byte BankCount;
        public string szPAN;
        public ST_BANK_SELECTION_BANK_INFO[] BankInfo;

        public ST_BANK_SELECTION_INFO()
        {
            szPAN = "";
            BankInfo = null;
        }
    }

    internal class ST_PRODUCT_BASED_CAMPAIGN_DATA
    {
        public byte NumberOfPruduct;
        /// <summary>
        /// Amounts here are uint, like those in ST_TRANS and ST_ORIGINAL_TRANS_DATA, so they cannot
        /// be negative.
        /// </summary>
        public uint PruductAmount;
        public string szPruductCode;
        public uint MerchantDiscountAmount;

        public ST_PRODUCT_BASED_CAMPAIGN_DATA()
        {
            szPruductCode = "";
        }
    }

    internal class ST_PRODUCT_BASED_CAMPAIGN
    {
        public byte NumberOfCampaign;
        public ST_PRODUCT_BASED_CAMPAIGN_DATA[] stCampaignData;

        public ST_PRODUCT_BASED_CAMPAIGN()
        {
            stCampaignData = null;
        }
    }

    /// <summary>
    /// The widest record. DAL passes it by ref to both the step and the lookup call, so a call can
    /// fill its fields or replace the whole instance the caller holds.
    /// </summary>
    internal class ST_TRANS
    {
        public byte TransStep;
        /// <summary>
        /// Byte width matches the IMP_TRX_TYPE_* constants in Defines; SubTransType likewise
        /// matches the report sub-types.
        /// </summary>
        public byte TransType;
        public byte SubTransType;
        public byte PointUsageScenario;
        public byte TransactionResult;
        public byte CardInputType;
        public byte CardType;
        /// <summary>
        /// A uint, the same width as the TRANS_OPTION_FLAG_* constants, so several flags can be
        /// OR-ed into it.
        /// </summary>
        public uint TransOptionFlags;
        public byte SupportedCardTypes;
        public ushort TransCurrency;
        /// <summary>
        /// Amounts are uint: they cannot be negative and top out at 4294967295.
        /// </summary>
        public uint Amount;
        public uint AmountReceivedFromPOS;
        public uint AuthorizedAmount;
        public uint TransactionTimeout;
        public uint LoyaltyPoint;
        public uint PosTransStepInfo;
        public ushort IsEcrAccepted;
        public ushort IsEcrAcceptedResponse;
        public ushort BankSpecificResponseCode;
        public byte InstallmentCount;
        public string szTransUniqueID;
        public string szCompanyName;
        public string szCompanyHash;
        public string szEcrVersion;
        public string szEcrBrand;
        public string szEcrModel;
        public string szEcrSerialNumber;
        public string szEcrSicilNo;
        public string szPan;
        public string szEmvResponseCode;
        public string szBankAppResponseCode;
        public string szBankAppResponseDesc;
        public string szBankSpecificResponseDesc;
        public string szAuthorizationNumber;
        public string szRRN;
        public string szTransReferenceCode;
        public string szTerminalID;
        public string szMerchantID;
        public string szPosAppVersion;
        public string szBankAppVersion;
        public string szStan;
        public string szBatch;
        public string szTransactionDateTime;
        public string szPosDateTime;
        public ushort SessionID;
        public ushort ForceBankBkmID;
        public ushort DefaultBankBkmID;
        public ushort AuthorizedBankBkmID;
        public ushort TransactionInfoFlags;
        public ushort BankAppFlags;
        public uint LastErrorCode;
        public string szStoreID;
        public string szCustomerID;
        public string szUserData;
        public ST_ORIGINAL_TRANS_DATA stOriginalTransData;
        public ST_INFO_REQUEST stInfoRequest;
        public ST_PRINT_INFO stPrintInfo;
        public ST_BANK_SELECTION_INFO stBankSelectionInfo;
        public ST_POINT stPoint;
        public ST_DISCOUNT stDiscount;
        public ST_PRODUCT_BASED_CAMPAIGN stProductBasedCampaign;



        /// <summary>
        /// Sets all 27 strings to "" and creates every nested record, so a new ST_TRANS has no null
        /// strings or null nested records; the arrays inside those nested records are still null,
        /// and numeric fields are zero.
        /// </summary>
        public ST_TRANS()
        {
            szStan = "";
            szBatch = "";
            szTransactionDateTime = "";
            szPosDateTime = "";
            szTransUniqueID = "";
            szCompanyName = "";
            szCompanyHash = "";
            szEcrVersion = "";
            szEcrBrand = "";
            szEcrModel = "";
            szEcrSerialNumber = "";
            szEcrSicilNo = "";
            szPan = "";
            szEmvResponseCode = "";
            szBankAppResponseCode = "";
            szBankAppResponseDesc = "";
            szBankSpecificResponseDesc = "";
            szAuthorizationNumber = "";
            szRRN = "";
            szTransReferenceCode = "";
            szTerminalID = "";
            szMerchantID = "";
            szPosAppVersion = "";
            szBankAppVersion = "";
            szStoreID = "";
            szCustomerID = "";
            szUserData = "";
            stOriginalTransData = new ST_ORIGINAL_TRANS_DATA();
            stInfoRequest = new ST_INFO_REQUEST();
            stPrintInfo = new ST_PRINT_INFO();
            stBankSelectionInfo = new ST_BANK_SELECTION_INFO();
            stPoint = new ST_POINT();
            stDiscount = new ST_DISCOUNT();
            stProductBasedCampaign = new ST_PRODUCT_BASED_CAMPAIGN();
        }
    }
}
