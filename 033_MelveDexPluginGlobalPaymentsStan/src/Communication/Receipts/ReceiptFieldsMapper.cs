/*
 * Turns the raw codes in a terminal response into the text printed on a receipt. Language codes
 * are first resolved to the Language enum. The remaining methods read the wording for that
 * language from the IReceiptFields passed in, except card type names and entry-mode letters, which
 * are fixed literals. Every method is static and stateless and matches codes by exact string
 * comparison. For null or unrecognised codes each method falls back to a default (English, a
 * generic label, Declined, merchant copy or an empty string) instead of throwing.
 */
using System;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.GlobalPayments.Standard.Communication.Receipts
{
    internal class ReceiptFieldsMapper
    {
        /// <summary>
        /// Numeric values are set explicitly, so English is 0 and is also the default value of an
        /// uninitialised Language.
        /// </summary>
        internal enum Language
        {
            English = 0,
            French = 1
        }

        /// <summary>
        /// Only the exact string FR selects French. Lower-case fr, null or any other value gives
        /// English.
        /// </summary>
        internal static Language GetMerchantLanguage(string merchantLanguage)
        {
            if (merchantLanguage == "FR")
                return Language.French;
            else
                return Language.English;
        }

        /// <summary>
        /// The customer language uses a different encoding from the merchant language. Only the
        /// string 1 selects French, so passing FR here yields English.
        /// </summary>
        internal static Language GetCustomerLanguage(string customerLanguage)
        {
            if (customerLanguage == "1")
                return Language.French;
            else
                return Language.English;
        }

        /// <summary>
        /// For example, type 05 with original type 03 gives RefundVoid (VOID REFUND in English).
        /// Type 00 with card type 00 gives DEBIT SALE, and with card type 01 gives SALE. The
        /// original type is consulted only for voids, and the card type only for type 00.
        /// </summary>
        internal static string GetTransactionTypeText(string transactionType, string cardType, string originalTransactionType, IReceiptFields receiptFields)
        {
            switch (transactionType)
            {
                case "00":
                    if (cardType == "00")
                        return receiptFields.DebitSale;
                    else
                        return receiptFields.Sale;

                case "01":
                    return receiptFields.PreAuthSale;

                case "02":
                    return receiptFields.PreAuthComplete;

                case "03":
                    return receiptFields.Refund;

                case "05":
                    if (originalTransactionType == "00")
                        return receiptFields.SaleVoid;
                    else if (originalTransactionType == "03")
                        return receiptFields.RefundVoid;
                    else
                        return receiptFields.Void;

                default:
                    return receiptFields.Transaction;
            }
        }

        /// <summary>
        /// Codes 00 and 01 both count as approved and 12 as cancelled. Every other code, including
        /// null or empty, prints as declined.
        /// </summary>
        internal static string GetTransactionStatusText(string transactionStatus, IReceiptFields receiptFields)
        {
            switch (transactionStatus)
            {
                case "00":
                case "01":
                    return receiptFields.Approved;

                case "12":
                    return receiptFields.Cancelled;

                default:
                    return receiptFields.Declined;
            }
        }

        /// <summary>
        /// Card names are brand literals that do not change with language. Codes 11 and 12 both map
        /// to EBT, and an unknown code gives an empty string.
        /// </summary>
        internal static string GetCardTypeText(string cardType)
        {
            switch (cardType)
            {
                case "01":
                    return "Visa";

                case "02":
                    return "MasterCard";

                case "03":
                    return "Amex";

                case "04":
                    return "Diners";

                case "06":
                    return "JCB";

                case "05":
                    return "Discover";

                case "07":
                    return "Union Pay";

                case "08":
                    return "Credit card";

                case "00":
                    return "Debit";

                case "11":
                case "12":
                    return "EBT";

                case "09":
                    return "Gift card";

                case "10":
                    return "Cash";

                default:
                    return "";
            }
        }


        /// <summary>
        /// Returns a one-letter code that is the same in both languages. Codes 3, 5 and 6 give M, 0
        /// and 4 give S, 2 gives P, and 1 gives C.
        /// </summary>
        internal static string GetCardEntryModeText(string cardEntryMode, IReceiptFields receiptFields)
        {
            switch (cardEntryMode)
            {
                case "3":
                case "5":
                case "6":
                    return "M";

                case "0":
                case "4":
                    return "S";

                case "2":
                    return "P";

                case "1":
                    return "C";

                default: // None or unknown Card Entry Mode
                    return "";
            }
        }

        /// <summary>
        /// Account type 2 maps to Chequing, 1 to Savings and 0 to the Default label. Anything else
        /// leaves the field blank.
        /// </summary>
        internal static string GetAccountTypeText(string accountType, IReceiptFields receiptFields)
        {
            switch (accountType)
            {
                case "2":
                    return receiptFields.Chequing;

                case "1":
                    return receiptFields.Savings;

                case "0":
                    return receiptFields.Default;

                default: // None or unknown Account Type
                    return "";
            }
        }

        /// <summary>
        /// Any receipt type other than Customer gets the merchant-copy heading, not just the
        /// merchant type.
        /// </summary>
        internal static string GetReceiptCopyText(ReceiptType receiptType, IReceiptFields receiptFields)
        {
            if (receiptType == ReceiptType.Customer)
                return receiptFields.CustomerCopy;
            else
                return receiptFields.MerchantCopy;
        }
    }
}
