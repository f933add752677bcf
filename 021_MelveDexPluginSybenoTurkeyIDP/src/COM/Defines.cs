/*
 * Numeric codes shared with the native payment library: timeouts and buffer sizes, transaction
 * step statuses, response and return codes, and the values that fill fields of ST_TRANS and the
 * related records. Most groups are plain enumerations compared by equality. The option, info,
 * database-state, slip-property and card-support groups use single-bit values instead, so several
 * of them can be combined with OR and tested with AND. The types (int, uint, byte, ushort) follow
 * the width of the field or call each group is used with.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP.COM
{
    internal class Defines
    {
        /// <summary>
        /// DAL passes TIMEOUT_DEFAULT to its bank list and last-transaction lookups, while a
        /// transaction step uses whatever timeout its caller supplies.
        /// </summary>
        public const int TIMEOUT_DEFAULT = 10000;

        /// <summary>
        /// Card transactions get ten times the default: 100000 against 10000.
        /// </summary>
        public const int TIMEOUT_CARD_TRANSACTIONS = 100000;

        public const int TIMEOUT_ECHO = 10000;

        public const int TIMEOUT_PRINT_MF = 20000;

        public const int TIMEOUT_DATABASE_EXECUTE = 20000;

        /// <summary>
        /// Buffer sizes; TRANS_BUFFER is ten times STANDART_BUFFER.
        /// </summary>
        public const int STANDART_BUFFER = 50000;

        public const int TRANS_BUFFER = 500000;

        /// <summary>
        /// TRAN_RESULT_OK and TRAN_STATUS_START share the value 0, so a zero alone does not tell
        /// which group it came from.
        /// </summary>
        public const int TRAN_RESULT_OK = 0;

        public const int TRAN_STATUS_START = 0;

        /// <summary>
        /// The step statuses after START run consecutively from 4097 to 4103 (0x1001 to 0x1007),
        /// ending at TRAN_STATUS_FINISH, and lie in a different range from the response codes
        /// below.
        /// </summary>
        public const int TRAN_STATUS_BANK_SELECTION_NEEDED = 4097;

        public const int TRAN_STATUS_INFO_REQUEST = 4098;

        public const int TRAN_STATUS_SLIP_INFO_RECEIVED = 4099;

        public const int TRAN_STATUS_STEP_INFO_RECEIVED = 4100;

        public const int TRAN_STATUS_TRANS_APPROVAL_REQUEST = 4101;

        public const int TRAN_STATUS_WAITING_NEXT_MESSAGE = 4102;

        public const int TRAN_STATUS_FINISH = 4103;

        /// <summary>
        /// IMP_RESP codes sit in two ranges: 8448 and 8449 start at 0x2100, and 20480 onward start
        /// at 0x5000.
        /// </summary>
        public const uint IMP_RESP_INCONSISTENT_DATA = 8448u;

        public const uint IMP_RESP_TRANSACTION_NOT_FOUND = 8449u;

        public const uint IMP_RESP_APP_NOT_FOUND = 20480u;

        public const uint IMP_RESP_CARD_READ_ERR = 20481u;

        public const uint IMP_RESP_CARD_NOT_SUPPORTED = 20482u;

        public const uint IMP_RESP_UNKNOWN_TAG = 20483u;

        public const uint IMP_RESP_INVALID_PASSWORD = 20484u;

        public const uint IMP_RESP_MF_PARAMETER_ERR = 20485u;

        public const uint IMP_RESP_RD_FALIED = 20736u;

        /// <summary>
        /// The 0x51xx codes are not contiguous: 20736, 20741, 20754, 20755 and 20768.
        /// </summary>
        public const uint IMP_RESP_USERCANCEL = 20741u;

        public const uint IMP_RESP_TIMEOUT = 20754u;

        public const uint IMP_RESP_APP_NOT_WORK = 20755u;

        public const uint IMP_RESP_ECR_CMD_NO_RESPONSE = 20768u;

        /// <summary>
        /// DLL_RETCODE values run from 61440 (0xF000) to 61516 (0xF04C) with gaps such as 61441 and
        /// 61442, so test them by equality, never by range.
        /// </summary>
        public const uint DLL_RETCODE_PORT_NOT_OPEN = 61440u;

        public const uint DLL_RETCODE_TIMEOUT = 61443u;

        public const uint DLL_RETCODE_DATA_SEND_ERR = 61444u;

        public const uint DLL_RETCODE_LENGHT_ERR = 61445u;

        public const uint DLL_RETCODE_SESSIONID_ERR = 61446u;

        public const uint DLL_RETCODE_DATA_RECV_ERR = 61447u;

        public const uint DLL_RETCODE_RETRY_ERR = 61448u;

        public const uint DLL_RETCODE_RECV_EOT = 61449u;

        public const uint DLL_RETCODE_LEN_TOO_LONG = 61450u;

        public const uint DLL_RETCODE_ERROR_STX = 61452u;

        public const uint DLL_RETCODE_ERROR_ETX = 61453u;

        public const uint DLL_RETCODE_ERROR_CRC = 61454u;

        public const uint DLL_RETCODE_ERROR_MSGTYPE = 61455u;

        public const uint DLL_RETCODE_ERROR_ERR = 61456u;

        public const uint DLL_RETCODE_ERROR_SID = 61457u;

        public const uint DLL_RETCODE_ERROR_EOT = 61458u;

        public const uint DLL_RETCODE_ACK_NOT_RECEIVED = 61467u;

        public const uint DLL_RETCODE_RECV_ACK = 61469u;

        public const uint DLL_RETCODE_RECV_NAK = 61470u;

        public const uint DLL_RETCODE_INTERCHAR_TIMEOUT = 61471u;

        public const uint DLL_RETCODE_MEMORY_ERROR = 61474u;

        public const uint DLL_RETCODE_PORT_OPEN_ERROR = 61476u;

        public const uint DLL_RETCODE_JSON_ERROR = 61477u;

        public const uint DLL_RETCODE_DECRYPTION_ERR = 61480u;

        public const uint DLL_RETCODE_INVALID_STRUCT_SIZE = 61482u;

        public const uint DLL_RETCODE_OLD_STYLE_FUNCTION_CALL_ERROR = 61490u;

        public const uint DLL_RETCODE_NEW_STYLE_FUNCTION_CALL_ERROR = 61491u;

        public const uint DLL_RETCODE_INTERFACE_HANDLE_ERROR = 61492u;

        public const uint DLL_RETCODE_INVALID_INTERFACE_HANDLE = 61493u;

        public const uint DLL_RETCODE_XML_FILE_ERROR = 61494u;

        public const uint DLL_RETCODE_INTERFACE_ID_ALREADY_EXIST = 61495u;

        public const uint DLL_RETCODE_PRINTER_FRONT_STATION_BUFFER_ERROR = 61496u;

        public const uint DLL_RETCODE_SEND_RETRY_ERROR = 61503u;

        public const uint DLL_RETCODE_RECEIVED_INVALID_CHAR = 61504u;

        public const uint DLL_RETCODE_PORT_NOT_CONNECTED = 61505u;

        public const uint DLL_RETCODE_ERROR_PROTOCOL = 61506u;

        public const uint DLL_RETCODE_INVALID_MESSAGE_RECEIVED = 61509u;

        public const uint DLL_RETCODE_ECR_VERSION_EMPTY = 61510u;

        public const uint DLL_RETCODE_ECR_BRAND_EMPTY = 61511u;

        public const uint DLL_RETCODE_ECR_MODEL_EMPTY = 61512u;

        public const uint DLL_RETCODE_ECR_SERIAL_NUMBER_EMPTY = 61513u;

        public const uint DLL_RETCODE_ECR_SICIL_NO_EMPTY = 61514u;

        public const uint DLL_RETCODE_SLIP_INFO_INDEX_ERROR = 61515u;

        public const uint DLL_RETCODE_INVALID_POINT_USAGE_SENARIO = 61516u;

        /// <summary>
        /// Database states are distinct bits from 1 to 32, so one stored int can hold several of
        /// them OR-ed together; for example APPROVED | VOID is 4 | 32 = 36.
        /// </summary>
        public const int TRAN_DB_STATE_START = 1;
        public const int TRAN_DB_STATE_PRINT_MESSAGE_RECEIVED = 2;
        public const int TRAN_DB_STATE_APPROVED = 4;
        public const int TRAN_DB_STATE_DECLINED = 8;
        public const int TRAN_DB_STATE_FINISHED_ABNORMAL = 16;
        public const int TRAN_DB_STATE_VOID = 32;

        /// <summary>
        /// Point usage scenarios are plain values 0 to 5, not bits; their byte width matches
        /// ST_TRANS.PointUsageScenario.
        /// </summary>
        public const byte POINT_SENARIO_WITHOUT_POINT = 0;

        public const byte POINT_SENARIO_POINT_FROM_ECR_WITHOUT_QUERY = 1;

        public const byte POINT_SENARIO_POINT_FROM_ECR_WITH_QUERY = 2;

        public const byte POINT_SENARIO_POINT_FROM_PLAYER = 3;

        public const byte POINT_SENARIO_POINT_FROM_POS = 4;

        public const byte POINT_SENARIO_POINT_FROM_ECR = 5;

        /// <summary>
        /// Point request types use 4, 5 and 6, plus byte.MaxValue (255) for the free type.
        /// </summary>
        public const byte POINT_REQUEST_TYPE_0_TO_AVALIABLE = 4;

        public const byte POINT_REQUEST_TYPE_0_OR_AVALIABLE = 5;

        public const byte POINT_REQUEST_TYPE_MINIMUM_TO_AVALIABLE = 6;

        public const byte POINT_REQUEST_TYPE_FREE = byte.MaxValue;

        /// <summary>
        /// Transaction types are byte values matching ST_TRANS.TransType; they are not contiguous,
        /// with no name for 7 and jumps to 34–39 and 241–245.
        /// </summary>
        public const byte IMP_TRX_TYPE_SALE = 1;

        public const byte IMP_TRX_TYPE_INSTALLMENT_SALE = 2;

        public const byte IMP_TRX_TYPE_LOYALTY_USAGE = 3;

        public const byte IMP_TRX_TYPE_FORWARD_SALE = 4;

        public const byte IMP_TRX_TYPE_REFUND = 5;

        public const byte IMP_TRX_TYPE_VOID = 6;

        public const byte IMP_TRX_TYPE_POINT_INQUIRY = 8;

        public const byte IMP_TRX_TYPE_BIZKART_PESIN_SALE = 37;

        public const byte IMP_TRX_TYPE_BIZKART_VADELI_SALE = 38;

        public const byte IMP_TRX_TYPE_BIZKART_VOID = 39;

        public const byte IMP_TRX_TYPE_ESNAFPOS_SALE = 34;

        public const byte IMP_TRX_TYPE_ESNAFPOS_REFUND = 35;

        public const byte IMP_TRX_TYPE_ESNAFPOS_VOID = 36;

        public const byte IMP_TRX_TYPE_PARAMETER_DOWNLOAD = 241;

        public const byte IMP_TRX_TYPE_EOD = 242;

        public const byte IMP_TRX_TYPE_GET_REPORT = 245;

        /// <summary>
        /// These sub-types match the byte width of ST_TRANS.SubTransType. 34 is also
        /// IMP_TRX_TYPE_ESNAFPOS_SALE, so a value only has meaning together with the field it sits
        /// in.
        /// </summary>
        public const byte IMP_TRX_SUB_TYPE_REPORT_SUMARY_REPORT = 33;

        public const byte IMP_TRX_SUB_TYPE_REPORT_DETAIL_REPORT = 34;

        /// <summary>
        /// Option flags are single bits (1, 2, 8 and 64 up to 4096) in a uint, the width of
        /// ST_TRANS.TransOptionFlags. For example, SLIP_PRINT_ON_ECR | STEP_INFO_NEEDED gives 2 |
        /// 1024 = 1026.
        /// </summary>
        public const uint TRANS_OPTION_FLAG_START_WITHOUT_CARD = 1u;

        public const uint TRANS_OPTION_FLAG_SLIP_PRINT_ON_ECR = 2u;

        public const uint TRANS_OPTION_FLAG_DO_CLESS_SALE = 8u;

        public const uint TRANS_OPTION_FLAG_ECR_TANSACTION_RESULT_SUPPORTED = 64u;

        public const uint TRANS_OPTION_FLAG_VOID_WITH_ORIGINAL_TRANS_DATA = 128u;

        public const uint TRANS_OPTION_FLAG_VOID_WITH_LOOKUP_TUID = 256u;

        public const uint TRANS_OPTION_FLAG_REFUND_WITH_ORIGINAL_TRANS_DATA = 512u;

        public const uint TRANS_OPTION_FLAG_STEP_INFO_NEEDED = 1024u;

        public const uint TRANS_OPTION_FLAG_DO_QR_TRANSACTION = 2048u;

        public const uint TRANS_OPTION_FLAG_NO_CARDINFO = 4096u;

        /// <summary>
        /// Step info codes group by their high byte: 0x01xx (257–265) for card reading, 0x02xx
        /// (513–520) for PIN entry and 0x03xx (769) for going online.
        /// </summary>
        public const ushort IMP_STEP_INFO_CLESS_SUCCESS_READ = 257;

        public const ushort IMP_STEP_INFO_CHIP_NOT_READ_OR_REMOVE_CARD = 258;

        public const ushort IMP_STEP_INFO_MAGSTRIPE_READ = 259;

        public const ushort IMP_STEP_INFO_CARD_MUST_BE_REMOVED = 260;

        public const ushort IMP_STEP_INFO_CARD_REMOVED = 261;

        public const ushort IMP_STEP_INFO_CARD_IN_CHIP_READER = 262;

        public const ushort IMP_STEP_INFO_CLESS_READ_ERROR = 263;

        public const ushort IMP_STEP_INFO_REMOVE_CARD_FOR_FALLBACK = 264;

        public const ushort IMP_STEP_INFO_WAITING_CARD_READ = 265;

        public const ushort IMP_STEP_INFO_PIN_IS_REQUESTED = 513;

        public const ushort IMP_STEP_INFO_PIN_IS_WRONG = 514;

        public const ushort IMP_STEP_INFO_PIN_IS_BYPASSED = 515;

        public const ushort IMP_STEP_INFO_PIN_IS_SUCCESS = 516;

        public const ushort IMP_STEP_INFO_PIN_IS_BLOCKED = 517;

        public const ushort IMP_STEP_INFO_PIN_RETRY = 518;

        public const ushort IMP_STEP_INFO_PIN_LAST_RETRY = 519;

        public const ushort IMP_STEP_INFO_PIN_END = 520;

        public const ushort IMP_STEP_INFO_TRANS_GO_ONLINE = 769;

        /// <summary>
        /// 32768 is bit 15 of a ushort; IMP_BANK_APP_INFO_OS_CONFIGURATION_IS_WRONG and
        /// IMP_APP_TRANS_INFO_FLAG_DEBIT_CARD use the same bit in their own fields.
        /// </summary>
        public const ushort IMP_ECR_TRANS_FLAGS_TRANSACTION_ACCEPTED = 32768;

        /// <summary>
        /// Slip ticket types are plain values 1 to 14, not bits, and all of them fit the byte field
        /// ST_PRINT_SLIP_LINE.TicketType.
        /// </summary>
        public const byte IMP_SLIP_TICKET_TYPE_CARDHOLDER_COPY = 1;

        public const byte IMP_SLIP_TICKET_TYPE_MERCHANT_COPY = 2;

        public const byte IMP_SLIP_TICKET_TYPE_EOD_REPORT = 3;

        public const byte IMP_SLIP_TICKET_TYPE_DETAILED_REPORT = 4;

        public const byte IMP_SLIP_TICKET_TYPE_ISSUER_REPORT = 5;

        public const byte IMP_SLIP_TICKET_TYPE_BARTER_REPORT = 6;

        public const byte IMP_SLIP_TICKET_TYPE_PRE_PAID_REPORT = 7;

        public const byte IMP_SLIP_TICKET_TYPE_LOUNGE_REPORT = 8;

        public const byte IMP_SLIP_TICKET_TYPE_UTILITY_REPORT = 9;

        public const byte IMP_SLIP_TICKET_TYPE_KEK_REPORT = 10;

        public const byte IMP_SLIP_TICKET_TYPE_PARAM_LOAD_REPORT = 11;

        public const byte ING_SLIP_TICKET_TYPE_TALIMAT_TOPLAMA = 12;

        public const byte ING_SLIP_TICKET_TYPE_BONUBON_REPORT = 13;

        public const byte ING_SLIP_TICKET_TYPE_TALIMATLI_ISLEM_REPORT = 14;

        /// <summary>
        /// Line formats are exclusive values 0 to 2, whereas the slip properties below are bits
        /// that can be combined.
        /// </summary>
        public const byte IMP_SLIP_LINE_FORMAT_MEDIUM = 0;

        public const byte IMP_SLIP_LINE_FORMAT_SMALL = 1;

        public const byte IMP_SLIP_LINE_FORMAT_HUGE = 2;

        /// <summary>
        /// Property bits skip 16; a bold last line, for example, is 1 | 4 = 5.
        /// </summary>
        public const byte IMP_SLIP_PROPERTY_BOLD = 1;

        public const byte IMP_SLIP_PROPERTY_LINE_FEED = 2;

        public const byte IMP_SLIP_PROPERTY_LAST_LINE = 4;

        public const byte IMP_SLIP_PROPERTY_LOGO = 8;

        public const byte IMP_SLIP_PROPERTY_IN_HEADER = 32;

        /// <summary>
        /// Transaction results: 0 while not finished, then 1 or 2; the byte width matches
        /// ST_TRANS.TransactionResult.
        /// </summary>
        public const byte IMP_TRANSACTION_RESULT_NOT_FINISHED = 0;

        public const byte IMP_TRANSACTION_RESULT_APPROVED = 1;

        public const byte IMP_TRANSACTION_RESULT_DECLINED = 2;

        /// <summary>
        /// Bank application info shares one ushort. The top four bits (32768 down to 4096) and the
        /// low eight bits (1 to 128) are separate flags, and bits 8 to 11 have no name. The width
        /// matches the BankAppFlags fields of ST_BANK_INFO and ST_TRANS.
        /// </summary>
        public const ushort IMP_BANK_APP_INFO_OS_CONFIGURATION_IS_WRONG = 32768;

        public const ushort IMP_BANK_APP_INFO_VALIDATOR_PARAM_NEEDED = 16384;

        public const ushort IMP_BANK_APP_INFO_MAX_TRANS_LIMIT = 8192;

        public const ushort IMP_BANK_APP_INFO_LOW_STORAGE = 4096;

        public const ushort IMP_BANK_APP_INFO_FLAG_SETUP_NEEDED = 1;

        public const ushort IMP_BANK_APP_INFO_FLAG_PARAMETER_NEEDED = 2;

        public const ushort IMP_BANK_APP_INFO_FLAG_SETTLEMENT_NEEDED = 4;

        public const ushort IMP_BANK_APP_INFO_FLAG_TERMINAL_CLOSED = 8;

        public const ushort IMP_BANK_APP_INFO_FLAG_WRONG_ECR_PROTOCOL = 16;

        public const ushort IMP_BANK_APP_INFO_FLAG_PENDING_EOD = 32;

        public const ushort IMP_BANK_APP_INFO_FLAG_KEK_NEEDED = 64;

        public const ushort IMP_BANK_APP_INFO_FLAG_OWNERSHIP_IS_WRONG = 128;

        /// <summary>
        /// Transaction info flags cover every bit from 3 to 15 of a ushort (8 up to 32768), each a
        /// separate condition; the width matches ST_TRANS.TransactionInfoFlags.
        /// </summary>
        public const ushort IMP_APP_TRANS_INFO_FLAG_DEBIT_CARD = 32768;

        public const ushort IMP_APP_TRANS_INFO_FLAG_INTERNATIONAL_CARD = 16384;

        public const ushort IMP_APP_TRANS_INFO_FLAG_CARD_IN_CHIP_READER = 8192;

        public const ushort IMP_APP_TRANS_INFO_FLAG_VALIDATOR_AKTARMA_ISLEM = 4096;

        public const ushort IMP_APP_TRANS_INFO_FLAG_VALIDATOR_NO_CONNECTTION_FOR_SETTLEMENT = 2048;

        public const ushort IMP_APP_TRANS_INFO_FLAG_FALLBACK_TO_MAGSTIPE = 1024;

        public const ushort IMP_APP_TRANS_INFO_FLAG_SALE_WITHOUT_CAMPAIGN = 512;

        public const ushort IMP_APP_TRANS_INFO_FLAG_ONUS_CARD = 256;

        public const ushort IMP_APP_TRANS_INFO_FLAG_APPROVED_OFFLINE = 128;

        public const ushort IMP_APP_TRANS_INFO_FLAG_APPROVED = 64;

        public const ushort IMP_APP_TRANS_INFO_FLAG_TRANSACTION_VOIDED = 32;

        public const ushort IMP_APP_TRANS_INFO_FLAG_PIN_USED = 16;

        public const ushort IMP_APP_TRANS_INFO_FLAG_SIGNATURE_REQUIRED = 8;

        /// <summary>
        /// Card types are values, not bits: IMP_CARD_TYPE_MAN is 3, which equals SMC | MAG, so
        /// compare these with equality.
        /// </summary>
        public const byte IMP_CARD_TYPE_NONE = 0;

        public const byte IMP_CARD_TYPE_SMC = 1;

        public const byte IMP_CARD_TYPE_MAG = 2;

        public const byte IMP_CARD_TYPE_MAN = 3;

        public const byte IMP_CARD_TYPE_CLESS = 4;

        public const byte IMP_CARD_TYPE_QR = 8;

        /// <summary>
        /// Card support types are single bits except ALL, which is 0. Because 0 has no bits set,
        /// ALL can't be found with AND and must be compared directly, while for example CHIP |
        /// CLESS = 9 combines two kinds.
        /// </summary>
        public const byte IMP_CARD_SUPPORT_TYPE_ALL = 0;

        public const byte IMP_CARD_SUPPORT_TYPE_CHIP = 1;

        public const byte IMP_CARD_SUPPORT_TYPE_SWIPE = 2;

        public const byte IMP_CARD_SUPPORT_TYPE_MANUAL = 4;

        public const byte IMP_CARD_SUPPORT_TYPE_CLESS = 8;

        public const byte IMP_CARD_SUPPORT_TYPE_QR_POS_PRESENT = 16;

    }
}
