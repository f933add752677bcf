/*
 * Keeps a copy of the most recent transaction response in a key-value store so it can be read back
 * later. SaveTransaction flattens the response into fixed string and decimal keys, writing enums
 * as their names. GetLastTransaction reads the same keys and builds a new TransactionResponse,
 * parsing those names back with Enum.Parse. It expects the three enum keys to hold names written
 * by a save, because Enum.Parse throws on text that names no member.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Moneris.Standard
{
    /// <summary>
    ///     Used to store last transaction response in settings
    /// </summary>
    internal class RecoveryVaultService : IRecoveryVaultService
    {
        /// <summary>
        /// All state lives in this store; the instance holds nothing else between a save and a
        /// read.
        /// </summary>
        private readonly IKeyValueStoreService _keyValueStoreService;
        #region Constant

        /// <summary>
        /// Fixed keys shared by SaveTransaction and GetLastTransaction. Each save overwrites the
        /// same entries, so only one transaction is kept, and renaming a key leaves earlier saved
        /// values out of reach under the new name.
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
        #endregion

        public RecoveryVaultService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        /// <summary>
        /// Store needed data in transactionResponse to KeyValueStore
        /// </summary>
        public void SaveTransaction(TransactionResponse transactionResponse)
        {
            // Enum values are stored through ToString, which gives the member name for a defined
            // value; GetResultCode and its two sibling methods parse that name back.
            _keyValueStoreService.AddOrUpdateString(RESULT_CODE_KEY, transactionResponse.ResultCode.ToString());
            _keyValueStoreService.AddOrUpdateString(AUTH_STATUS_KEY, transactionResponse.AuthorizationStatus.ToString());
            _keyValueStoreService.AddOrUpdateString(TRANSACTION_TYPE_KEY, transactionResponse.TransactionType.ToString());

            _keyValueStoreService.AddOrUpdateString(LAST_TRANSACTION_ID_KEY, transactionResponse.Ids.TransactionId);
            _keyValueStoreService.AddOrUpdateString(LAST_EFT_TRANSACTION_ID_KEY, transactionResponse.Ids.EFTTransactionId);
            _keyValueStoreService.AddOrUpdateString(LAST_MERCHANT_ORDER_ID_KEY, transactionResponse.Ids.MerchantOrderId);

            // The currency code is also stored as ToString text, but it is read back through
            // CurrencyCodeService rather than Enum.Parse.
            _keyValueStoreService.AddOrUpdateString(CURRENCY_CODE_KEY, transactionResponse.AmountBreakdown.CurrencyCode.ToString());
            _keyValueStoreService.AddOrUpdateString(CARD_NUMBER_KEY, transactionResponse.CardDetails.CardNumber);
            _keyValueStoreService.AddOrUpdateString(CARD_ISSUER_KEY, transactionResponse.CardDetails.CardIssuer);

            // Amounts use the decimal accessors, so they stay decimal on both the write and the
            // read side.
            _keyValueStoreService.AddOrUpdateDecimal(TOTAL_AMOUNT_KEY, transactionResponse.AmountBreakdown.TotalAmount);
            _keyValueStoreService.AddOrUpdateDecimal(TIP_AMOUNT_KEY, transactionResponse.AmountBreakdown.TipAmount);
            _keyValueStoreService.AddOrUpdateDecimal(CASHBACK_AMOUNT_KEY, transactionResponse.AmountBreakdown.CashbackAmount);
            _keyValueStoreService.AddOrUpdateDecimal(SURCHARGE_AMOUNT_KEY, transactionResponse.AmountBreakdown.SurchargeAmount);
            _keyValueStoreService.AddOrUpdateString(EFT_MESSAGE_KEY, transactionResponse.EftMessage);
        }

        /// <summary>
        /// Returns transactionResponse
        /// </summary>
        public TransactionResponse GetLastTransaction()
        {
            // Builds a fresh response in which missing strings fall back to empty text and missing
            // amounts to zero. The Ids, CardDetails and AmountBreakdown blocks have no new, so
            // they assign into the objects those properties already hold after construction.
            return new TransactionResponse()
            {
                ResultCode = GetResultCode(_keyValueStoreService.GetString(RESULT_CODE_KEY, "")),
                AuthorizationStatus = GetAuthorizationStatus(_keyValueStoreService.GetString(AUTH_STATUS_KEY, "")),
                TransactionType = GetTransactionType(_keyValueStoreService.GetString(TRANSACTION_TYPE_KEY, "")),
                Ids = { TransactionId = _keyValueStoreService.GetString(LAST_TRANSACTION_ID_KEY, ""), EFTTransactionId = _keyValueStoreService.GetString(LAST_EFT_TRANSACTION_ID_KEY, ""), MerchantOrderId = _keyValueStoreService.GetString(LAST_MERCHANT_ORDER_ID_KEY, "") },
                CardDetails = { CardNumber = _keyValueStoreService.GetString(CARD_NUMBER_KEY, ""), CardIssuer = _keyValueStoreService.GetString(CARD_ISSUER_KEY, "") },
                AmountBreakdown =
                {
                    CurrencyCode = CurrencyCodeService.Instance.GetCurrencyCode(_keyValueStoreService.GetString(CURRENCY_CODE_KEY, "")),
                    TotalAmount = _keyValueStoreService.GetDecimal(TOTAL_AMOUNT_KEY, decimal.Zero),
                    TipAmount = _keyValueStoreService.GetDecimal(TIP_AMOUNT_KEY, decimal.Zero),
                    CashbackAmount = _keyValueStoreService.GetDecimal(CASHBACK_AMOUNT_KEY, decimal.Zero),
                    SurchargeAmount = _keyValueStoreService.GetDecimal(SURCHARGE_AMOUNT_KEY, decimal.Zero)
                },
                EftMessage = _keyValueStoreService.GetString(EFT_MESSAGE_KEY, "")
            };
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive and accepts a member name or a numeric string. It
        /// throws for any other text, so a read before any save fails here instead of returning
        /// defaults.
        /// </summary>
        private ResultCode GetResultCode(string resultCode)
        {
            return (ResultCode)Enum.Parse(typeof(ResultCode), resultCode);
        }

        /// <summary>
        /// Uses the same parsing rule as GetResultCode, applied to the authorization status key.
        /// </summary>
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
