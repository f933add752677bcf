/*
 * Stores one recovery record in the key-value store under four fixed keys and reads it back into a
 * RecoveryTransactionData.
 */
using MelveDex.Domain;

namespace MelveDex.Plugin.MultiPay.Standard
{
    internal class RecoveryVaultService : IRecoveryVaultService
    {
        private readonly IKeyValueStoreService _keyValueStoreService;

        /// <summary>
        /// Each save uses these same four keys, so the store holds one record under them at a time.
        /// </summary>
        private const string LAST_TRANSACTION_ID_KEY = "last_transaction_id";
        private const string CURRENCY_CODE_KEY = "currency_code";
        private const string CARD_NUMBER_KEY = "card_number";
        private const string TIP_AMOUNT_KEY = "tip_amount";

        public RecoveryVaultService(IKeyValueStoreService keyValueStoreService)
        {
            _keyValueStoreService = keyValueStoreService;
        }

        /// <summary>
        /// Writes the four fields one call at a time; if a later call throws, the calls before it
        /// have already reached the store.
        /// </summary>
        public void SaveTransaction(RecoveryTransactionData recoveryTransactionData)
        {
            _keyValueStoreService.AddOrUpdateString(
                LAST_TRANSACTION_ID_KEY,
                recoveryTransactionData.TransactionId
            );

            _keyValueStoreService.AddOrUpdateString(
                CURRENCY_CODE_KEY,
                recoveryTransactionData.CurrencyCode
            );

            _keyValueStoreService.AddOrUpdateString(
                CARD_NUMBER_KEY,
                recoveryTransactionData.CardNumber
            );

            _keyValueStoreService.AddOrUpdateDecimal(
                TIP_AMOUNT_KEY,
                recoveryTransactionData.TipAmount
            );
        }

        public RecoveryTransactionData GetLastTransaction()
        {
            // Builds a new object on each call from four separate reads, passing empty strings and
            // zero as the second arguments, the same values the RecoveryTransactionData
            // constructor sets.
            return new RecoveryTransactionData
            {
                TransactionId = _keyValueStoreService.GetString(
                    LAST_TRANSACTION_ID_KEY,
                    ""
                ),
                CurrencyCode = _keyValueStoreService.GetString(
                    CURRENCY_CODE_KEY,
                    ""
                ),
                CardNumber = _keyValueStoreService.GetString(
                    CARD_NUMBER_KEY,
                    ""
                ),
                TipAmount = _keyValueStoreService.GetDecimal(
                    TIP_AMOUNT_KEY,
                    decimal.Zero
                )
            };
        }
    }
}
