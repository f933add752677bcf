namespace MelveDex.Plugin.Ixdara.UK.Standard.Communication
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// Field positions in the terminal's request and response messages.
    /// </summary>
    internal class UKParams
    {
        /// <summary>
        /// Each value is the field's index in the request; gaps are unused positions.
        /// </summary>
        public enum TransactionRequestParams
        {
            // The transaction request type
            MessageType = 0,

            // The EFT transaction type
            TransactionType = 2,

            // The transaction modifier
            Modifier = 3,

            // Transaction amount
            Amount = 10,

            // Cashback amount. Set to 0 for cash transactions
            CashbackValue = 11,

            // Transaction reference
            Reference = 22,

            // Gratuity amount (not mandatory)
            Gratuity = 24,

            // Boolean flag, ‘true’ or ‘false’, indicating if the customer should be registered for Account On File. This tag is only applicable to ‘account on file’ transactions which create a token and setup an external account as the default payment method
            RegisterForAccountOnFile = 26,

            // Make a payment from ‘account on file’ using this previously registered token
            TokenId = 27,

            // Switches off the Charity button on the terminal so that no choice is given to the customer.
            SuppressCharity = 28,

            // Switches off the gratuity button on the terminal so that no choice is given to the customer.
            SuppressGratuity
        }

        /// <summary>
        /// Response field positions. Members without a value count up from the one before, so
        /// inserting a member shifts every later index.
        /// </summary>
        public enum TransactionResponseParams
        {
            /// <summary>
            /// Result to OriginalTxnCurrencyCode run 0 to 23 in order.
            /// </summary>
            Result = 0,
            LoopTermination,
            Amount,
            CashbackAmount,
            GratuityAmount,
            MaskedPAN,
            CardExpiryDate,
            CardIssueNumber,
            CardStartDate,
            TransactionDate,
            MerchantNumber,
            TerminalId,
            CardScheme,
            FloorLimit,
            EFTSequence,
            AuthCode,
            ReferralPhoneNo,
            Message,
            CaptureMethod,
            CurrencyCode,
            OriginalTxnValue,
            OriginalCashbackValue,
            OriginalGratuityValue,
            OriginalTxnCurrencyCode,
            /// <summary>
            /// Jumps to 26; from here on each member counts up, so TokenId is 27 and
            /// TerminalSerialNo is 41.
            /// </summary>
            AccountOnFileResult = 26,
            TokenId,
            AVSPostCodeResult,
            AVSHouseNoResult,
            CSCResult,
            CardNumberHashed,
            VGISReference,
            Track1Data,
            CharityValue,
            CharityMerchant,
            OriginalCharityValue,
            TransactionId,
            AuthServerName,
            CardSchemeId,
            PermanentTID,
            TerminalSerialNo,
            
        }
    }
}
