/*
 * Persists the last transaction type, the last purchase request and the last transaction response
 * to an injected key-value store as individual keyed values, and rebuilds them on request. Enum,
 * boolean and amount fields of the request are written as their ToString text and parsed back
 * through the private helpers, while response amounts use the store's decimal methods. Only the
 * purchase-request keys are removed by ClearLastPurchaseRequest. The latest request's amount,
 * currency, type and additional data are also kept in memory in LastFreedomPayRequest.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Core;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.EFT.Token.Enums;
using System;
using System.Collections.Generic;

namespace MelveDex.Plugin.FreedomPay.Services
{
    /// <summary>
    /// Wraps the stored transaction type; the constructor starts it as an empty string so a fresh
    /// instance does not carry null.
    /// </summary>
    internal class StoreData
    {
        public StoreData()
        {
            TransactionType = string.Empty;
        }
        public string TransactionType { get; set; }
    }

    internal class StoreService : IStoreService
    {
        /// <summary>
        /// Injected store that holds every value this class persists; all reads and writes go
        /// through it.
        /// </summary>
        private readonly IKeyValueStoreService _keyValueStoreService;
        /// <summary>
        /// Key for the value written by SaveTransactionType, separate from transaction_type, which
        /// holds the response's own type.
        /// </summary>
        private const string LAST_TRANSACTION_TYPE_KEY = "last_transaction_type";
        /// <summary>
        /// Keys for the saved purchase request, all removed together by ClearLastPurchaseRequest.
        /// </summary>
        private const string PURCHASE_TRANSACTION_ID = "purchase_transaction_id";
        private const string PURCHASE_MERCHANT_ORDER_ID = "purchase_merchant_order_id";
        private const string PURCHASE_TOTAL_AMOUNT = "purchase_total_amount";
        private const string PURCHASE_TIP_AMOUNT = "purchase_tip_amount";
        private const string PURCHASE_TENDER_TYPE = "purchase_tender_type";
        private const string PURCHASE_MANUAL_ENTRY = "purchase_manual_entry";
        private const string PURCHASE_TOKEN_DATA_VALUE = "purchase_token_data_value";
        private const string PURCHASE_TOKEN_DATA_ID = "purchase_token_data_id";
        private const string PURCHASE_TOKEN_DATA_INITIATOR_REASON = "purchase_token_data_initiator_reason";
        private const string PURCHASE_TOKEN_DATA_INITIAOR = "purchase_token_data_initiator";
        private const string PURCHASE_TOKEN_DATA_TOKEN_TYPE = "purchase_token_data_token_type";
        private const string PURCHASE_ORIGINAL_IDS_EFT_TRANSACTION_ID = "purchase_original_ids_eft_transaction_id";
        private const string PURCHASE_ORIGINAL_IDS_TRANSACTION_ID = "purchase_original_ids_transaction_id";

        /// <summary>
        /// Keys for the last transaction response, written by SaveLastTransactionResponse and left
        /// untouched by ClearLastPurchaseRequest.
        /// </summary>
        private const string RESULT_CODE_KEY = "result_code";
        private const string AUTH_STATUS_KEY = "auth_status";
        private const string TRANSACTION_TYPE_KEY = "transaction_type";
        private const string LAST_TRANSACTION_ID_KEY = "last_transaction_id";
        private const string LAST_EFT_TRANSACTION_ID_KEY = "last_eft_transaction_id";
        private const string LAST_MERCHANT_ORDER_ID_KEY = "last_merchant_order_id";
        private const string EFT_MESSAGE_KEY = "eft_message";
        private const string CARD_NUMBER_KEY = "card_number";
        private const string CARD_ISSUER_KEY = "card_issuer";
        private const string CURRENCY_CODE_KEY = "currency_code";
        private const string TOTAL_AMOUNT_KEY = "total_amount";
        private const string TIP_AMOUNT_KEY = "tip_amount";
        private const string CASHBACK_AMOUNT_KEY = "cashback_amount";
        private const string SURCHARGE_AMOUNT_KEY = "surcharge_amount";
        private const string LAST_TOKEN = "last_token";
        private const string LAST_TOKENDATA_VALUE = "last_tokendata_value";
        private const string LAST_TOKENDATA_ID = "last_tokendata_id";
        private const string LAST_TOKENDATA_INITIATIOR = "last_tokendata_initiator";
        private const string LAST_TOKENDATA_INITIATOR_REASON = "last_tokendata_initiator_reason";
        private const string LAST_TOKENDATA_TOKEN_TYPE = "last_tokendata_token_type";

        /// <summary>
        /// In-memory copy of the latest request; null until SaveLastRequest runs and not restored
        /// from the store, so a new instance starts without it.
        /// </summary>
        public FreedomPayRequest LastFreedomPayRequest { get; private set; }


        public StoreService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
            LastFreedomPayRequest = null;
        }
        /// <summary>
        /// Stores the caller's type under last_transaction_type, replacing any earlier value.
        /// </summary>
        public void SaveTransactionType(StoreData storeData)
        {
            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_TYPE_KEY, storeData.TransactionType);
        }

        public StoreData GetLastTransactionType()
        {
            // Falls back to an empty string when nothing was saved, matching the StoreData
            // default.
            return new StoreData { TransactionType = _keyValueStoreService.GetString(LAST_TRANSACTION_TYPE_KEY, string.Empty) };
        }

        /// <summary>
        /// Records a request twice: its amount, currency, type and additional data in memory, and
        /// its ids, amounts, tender, manual-entry flag and token data in the store.
        /// </summary>
        public void SaveLastRequest(BaseRequest request, string requestType)
        {
            LastFreedomPayRequest = new FreedomPayRequest();
            // The AdditionalData list is shared by reference, so later changes to the caller's
            // list show up here too.
            LastFreedomPayRequest.AdditionalData = request.AdditionalData;
            LastFreedomPayRequest.Amount = request.AmountBreakdown.TotalAmount;
            // Currency is held only in this in-memory copy; it has no store key and GetLastRequest
            // does not restore it.
            LastFreedomPayRequest.CurrencyCode = request.AmountBreakdown.CurrencyCode;
            LastFreedomPayRequest.RequestType = requestType;
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TRANSACTION_ID, request.TransactionId);
            _keyValueStoreService.AddOrUpdateString(PURCHASE_MERCHANT_ORDER_ID, request.MerchantOrderId);
            // Amounts go in as decimal.ToString text, which follows the current culture, so 12.5
            // is stored as "12.5" or "12,5"; GetLastRequest reads them back through
            // AmountService.ParseStringToDecimal.
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TOTAL_AMOUNT, request.AmountBreakdown.TotalAmount.ToString());
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TIP_AMOUNT, request.AmountBreakdown.TipAmount.ToString());
            // Enums and the bool are stored as text, an enum by its member name (or its number if
            // undefined) and the flag as True or False, so the private parse helpers can turn them
            // back.
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TENDER_TYPE, request.TenderType.ToString());
            _keyValueStoreService.AddOrUpdateString(PURCHASE_MANUAL_ENTRY, request.ManualEntry.ToString());
            // TokenData must be non-null here, since its members are read directly.
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TOKEN_DATA_VALUE, request.TokenData.Value);
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TOKEN_DATA_ID, request.TokenData.Id);
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TOKEN_DATA_INITIATOR_REASON, request.TokenData.InitiatorReason.ToString());
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TOKEN_DATA_INITIAOR, request.TokenData.Initiator.ToString());
            _keyValueStoreService.AddOrUpdateString(PURCHASE_TOKEN_DATA_TOKEN_TYPE, request.TokenData.TokenType.ToString());
        }

        public BaseRequest GetLastRequest()
        {
            // The nested AmountBreakdown and TokenData initializers assign into the objects
            // BaseRequest already holds rather than creating new ones, so those members must be
            // non-null after construction. Every missing key reads as an empty string, and
            // Enum.Parse and bool.Parse throw on empty text, so calling this before
            // SaveLastRequest, or when those keys hold no value, ends in an exception.
            return new BaseRequest
            {
                TransactionId = _keyValueStoreService.GetString(PURCHASE_TRANSACTION_ID, string.Empty),
                MerchantOrderId = _keyValueStoreService.GetString(PURCHASE_MERCHANT_ORDER_ID, string.Empty),
                AmountBreakdown = 
                { 
                    TotalAmount = AmountService.ParseStringToDecimal( _keyValueStoreService.GetString(PURCHASE_TOTAL_AMOUNT, string.Empty) ),
                    TipAmount = AmountService.ParseStringToDecimal(_keyValueStoreService.GetString(PURCHASE_TIP_AMOUNT, string.Empty))
                },
                TenderType = GetTenderType( _keyValueStoreService.GetString(PURCHASE_TENDER_TYPE, string.Empty) ),
                ManualEntry = GetManualEntry( _keyValueStoreService.GetString(PURCHASE_MANUAL_ENTRY, string.Empty) ),
                TokenData = 
                {
                    Value = _keyValueStoreService.GetString(PURCHASE_TOKEN_DATA_VALUE, string.Empty),
                    Id = _keyValueStoreService.GetString(PURCHASE_TOKEN_DATA_ID, string.Empty),
                    InitiatorReason = GetInitiatorReason( _keyValueStoreService.GetString(PURCHASE_TOKEN_DATA_INITIATOR_REASON, string.Empty) ),
                    Initiator = GetInitiator( _keyValueStoreService.GetString( PURCHASE_TOKEN_DATA_INITIAOR, string.Empty) ),
                    TokenType =  GetTokenType( _keyValueStoreService.GetString(PURCHASE_TOKEN_DATA_TOKEN_TYPE, string.Empty))
                }
            };
        }

        /// <summary>
        /// Writes every response field under its own key: ids, card details, token and text as
        /// strings, enums by name, and the four amounts through the store's decimal setter so they
        /// are read back with GetDecimal rather than parsed from text.
        /// </summary>
        public void SaveLastTransactionResponse(TransactionResponse transactionResponse)
        {
            _keyValueStoreService.AddOrUpdateString(RESULT_CODE_KEY, transactionResponse.ResultCode.ToString());
            _keyValueStoreService.AddOrUpdateString(AUTH_STATUS_KEY, transactionResponse.AuthorizationStatus.ToString());
            // TransactionType here is the response's own type, stored under transaction_type,
            // distinct from the last_transaction_type value of SaveTransactionType.
            _keyValueStoreService.AddOrUpdateString(TRANSACTION_TYPE_KEY, transactionResponse.TransactionType.ToString());
            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_ID_KEY, transactionResponse.Ids.TransactionId);
            _keyValueStoreService.AddOrUpdateString(LAST_EFT_TRANSACTION_ID_KEY, transactionResponse.Ids.EFTTransactionId);
            _keyValueStoreService.AddOrUpdateString(LAST_MERCHANT_ORDER_ID_KEY, transactionResponse.Ids.MerchantOrderId);
            // The currency enum is stored by name and read back through CurrencyCodeService rather
            // than Enum.Parse.
            _keyValueStoreService.AddOrUpdateString(CURRENCY_CODE_KEY, transactionResponse.AmountBreakdown.CurrencyCode.ToString());
            _keyValueStoreService.AddOrUpdateString(CARD_NUMBER_KEY, transactionResponse.CardDetails.CardNumber);
            _keyValueStoreService.AddOrUpdateString(CARD_ISSUER_KEY, transactionResponse.CardDetails.CardIssuer);
            _keyValueStoreService.AddOrUpdateDecimal(TOTAL_AMOUNT_KEY, transactionResponse.AmountBreakdown.TotalAmount);
            _keyValueStoreService.AddOrUpdateDecimal(TIP_AMOUNT_KEY, transactionResponse.AmountBreakdown.TipAmount);
            _keyValueStoreService.AddOrUpdateDecimal(CASHBACK_AMOUNT_KEY, transactionResponse.AmountBreakdown.CashbackAmount);
            _keyValueStoreService.AddOrUpdateDecimal(SURCHARGE_AMOUNT_KEY, transactionResponse.AmountBreakdown.SurchargeAmount);
            _keyValueStoreService.AddOrUpdateString(EFT_MESSAGE_KEY, transactionResponse.EftMessage);
            // Both the standalone Token and the TokenData fields are kept, under separate keys.
            _keyValueStoreService.AddOrUpdateString(LAST_TOKEN, transactionResponse.Token);
            _keyValueStoreService.AddOrUpdateString(LAST_TOKENDATA_VALUE, transactionResponse.TokenData.Value);
            _keyValueStoreService.AddOrUpdateString(LAST_TOKENDATA_ID, transactionResponse.TokenData.Id);
            _keyValueStoreService.AddOrUpdateString(LAST_TOKENDATA_INITIATIOR, transactionResponse.TokenData.Initiator.ToString());
            _keyValueStoreService.AddOrUpdateString(LAST_TOKENDATA_INITIATOR_REASON, transactionResponse.TokenData.InitiatorReason.ToString());
            _keyValueStoreService.AddOrUpdateString(LAST_TOKENDATA_TOKEN_TYPE, transactionResponse.TokenData.TokenType.ToString());
        }

        public TransactionResponse GetLastTransactionResponse()
        {
            // Missing amounts default to 0 and strings to empty, but the enum fields are parsed
            // from empty text and throw, so this needs a prior SaveLastTransactionResponse.
            // ResultCode is the first member evaluated, so its parse fails first. As with
            // GetLastRequest, Ids, CardDetails, AmountBreakdown and TokenData fill objects the new
            // TransactionResponse already holds.
            return new TransactionResponse
            {
                ResultCode = GetResultCode( _keyValueStoreService.GetString(RESULT_CODE_KEY, "") ),
                AuthorizationStatus = GetAuthorizationStatus( _keyValueStoreService.GetString(AUTH_STATUS_KEY, "") ),
                TransactionType = GetTransactionType( _keyValueStoreService.GetString(TRANSACTION_TYPE_KEY, "") ),
                Ids =
                {
                    TransactionId = _keyValueStoreService.GetString(LAST_TRANSACTION_ID_KEY, ""),
                    EFTTransactionId = _keyValueStoreService.GetString(LAST_EFT_TRANSACTION_ID_KEY, ""),
                    MerchantOrderId = _keyValueStoreService.GetString(LAST_MERCHANT_ORDER_ID_KEY, "")
                },
                CardDetails = 
                {
                    CardNumber = _keyValueStoreService.GetString(CARD_NUMBER_KEY, ""),
                    CardIssuer = _keyValueStoreService.GetString(CARD_ISSUER_KEY, "")
                },
                AmountBreakdown = 
                { 
                    CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode( _keyValueStoreService.GetString(CURRENCY_CODE_KEY, "") ),
                    TotalAmount = _keyValueStoreService.GetDecimal(TOTAL_AMOUNT_KEY, 0),
                    TipAmount =  _keyValueStoreService.GetDecimal(TIP_AMOUNT_KEY, 0),
                    CashbackAmount =  _keyValueStoreService.GetDecimal(CASHBACK_AMOUNT_KEY, 0),
                    SurchargeAmount =  _keyValueStoreService.GetDecimal(SURCHARGE_AMOUNT_KEY, 0)
                },
                EftMessage = _keyValueStoreService.GetString(EFT_MESSAGE_KEY, ""),
                Token = _keyValueStoreService.GetString(LAST_TOKEN, ""),
                TokenData =
                {
                    Value = _keyValueStoreService.GetString(LAST_TOKENDATA_VALUE, ""),
                    Id = _keyValueStoreService.GetString(LAST_TOKENDATA_ID, ""),
                    Initiator = GetInitiator( _keyValueStoreService.GetString(LAST_TOKENDATA_INITIATIOR, "") ),
                    InitiatorReason = GetInitiatorReason( _keyValueStoreService.GetString(LAST_TOKENDATA_INITIATOR_REASON, "") ),
                    TokenType = GetTokenType( _keyValueStoreService.GetString(LAST_TOKENDATA_TOKEN_TYPE, "") )
                }
            };
        }

        /// <summary>
        /// Removes only the purchase-request keys; the response keys, last transaction type and the
        /// in-memory LastFreedomPayRequest are all kept.
        /// </summary>
        public void ClearLastPurchaseRequest()
        {
            // For the clear to cover a saved request, this list has to name every PURCHASE_ key
            // that SaveLastRequest writes; the two original-ids keys are included as well.
            List<string> keys = new List<string>
            {
                PURCHASE_TRANSACTION_ID,
                PURCHASE_MERCHANT_ORDER_ID,
                PURCHASE_TOTAL_AMOUNT,
                PURCHASE_TIP_AMOUNT,
                PURCHASE_TENDER_TYPE,
                PURCHASE_MANUAL_ENTRY,
                PURCHASE_TOKEN_DATA_VALUE,
                PURCHASE_TOKEN_DATA_ID,
                PURCHASE_TOKEN_DATA_INITIATOR_REASON,
                PURCHASE_TOKEN_DATA_INITIAOR,
                PURCHASE_TOKEN_DATA_TOKEN_TYPE,
                PURCHASE_ORIGINAL_IDS_EFT_TRANSACTION_ID,
                PURCHASE_ORIGINAL_IDS_TRANSACTION_ID
            };
            _keyValueStoreService.ClearValues(keys);
        }

        /// <summary>
        /// Each enum helper uses Enum.Parse, which is case-sensitive, accepts a member name or
        /// numeric text such as "2", and throws ArgumentException on empty or unknown text.
        /// </summary>
        private TokenType GetTokenType(string tokenType)
        {
            return (TokenType)Enum.Parse( typeof(TokenType), tokenType );
        }

        private Initiator GetInitiator(string initiator)
        {
            return (Initiator)Enum.Parse(typeof(Initiator), initiator);
        }

        private InitiatorReason GetInitiatorReason(string reason)
        {
            return (InitiatorReason)Enum.Parse(typeof(InitiatorReason), reason);
        }

        /// <summary>
        /// bool.Parse accepts True or False in any letter case, matching what bool.ToString wrote,
        /// and throws FormatException otherwise.
        /// </summary>
        private bool GetManualEntry(string manualEntry)
        {
            return bool.Parse(manualEntry);
        }

        private TenderType GetTenderType(string tenderType)
        {
            return ((TenderType) Enum.Parse(typeof(TenderType), tenderType));
        }

        private ResultCode GetResultCode(string resultCode)
        {
            return (ResultCode)Enum.Parse(typeof(ResultCode), resultCode);
        }

        private AuthorizationStatus GetAuthorizationStatus(string authStatus)
        {
            return (AuthorizationStatus)Enum.Parse(typeof(AuthorizationStatus), authStatus);
        }

        private TransactionType GetTransactionType(string transactionType)
        {
            return (TransactionType)Enum.Parse(typeof(TransactionType), transactionType);
        }
    }
}
