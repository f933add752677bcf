/*
 * Builds the plain-text request strings sent to the terminal. Each starts with a two-digit
 * TransactionType code, and every further field is a FieldSeparator followed by a three-digit tag
 * and its value. Amounts go out as whole cents, so a purchase of 12.50 with a 2.00 tip becomes
 * "00", FS, "0011250", FS, "105200". Every builder logs the raw string at DEBUG before returning
 * it; PrinterService passes the reprint string to DAL.SendAsync.
 */
using MelveDex.Domain;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.GlobalPayments.Standard
{
    internal class RequestHandler
    {
        /// <summary>
        /// Static, so one setting applies to every request built in the process; when it is on, a
        /// non-empty POS TransactionId is added under the invoice tag.
        /// </summary>
        public static bool UseUniquePOSId { get; set; }

        public static string CreateRequest(PurchaseRequest melveDexRequest, PluginLogger pluginLogger)
        {
            string amount = ConvertAmount(melveDexRequest.AmountBreakdown.TotalAmount);

            string request = TransactionType.Purchase + Separators.FieldSeparator +
                Tag.TransactionAmount + amount;

            // Cashback is added only when above zero; a zero or negative value adds no field, and
            // the same holds for the tip below.
            if (melveDexRequest?.AmountBreakdown?.CashbackAmount > 0)
            {
                string cashbackAmount = ConvertAmount(melveDexRequest.AmountBreakdown.CashbackAmount);
                request += Separators.FieldSeparator + Tag.CashbackAmount + cashbackAmount;
            }

            if (melveDexRequest?.AmountBreakdown?.TipAmount > 0)
            {
                string tipAmount = ConvertAmount(melveDexRequest.AmountBreakdown.TipAmount);
                request += Separators.FieldSeparator + Tag.TipAmount + tipAmount;
            }

            if (UseUniquePOSId && !string.IsNullOrEmpty(melveDexRequest.TransactionId))
            {
                request += Separators.FieldSeparator + Tag.TransactionDataInvoice + melveDexRequest.TransactionId;
            }

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreateRequest(RefundRequest melveDexRequest, PluginLogger pluginLogger)
        {
            string amount = ConvertAmount(melveDexRequest.AmountBreakdown.TotalAmount);

            string request = TransactionType.Refund + Separators.FieldSeparator +
                Tag.TransactionAmount + amount;

            if (UseUniquePOSId && !string.IsNullOrEmpty(melveDexRequest.TransactionId))
            {
                request += Separators.FieldSeparator + Tag.TransactionDataInvoice + melveDexRequest.TransactionId;
            }

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreateRequest(VoidRequest melveDexRequest, PluginLogger pluginLogger)
        {
            ConvertAmount(melveDexRequest.AmountBreakdown.TotalAmount);

            // A void carries no amount field. It identifies the transaction only through the
            // AuthCode field, and with no original EFTTransactionId the whole request is just
            // "05".
            string request = TransactionType.Void;

            if (!string.IsNullOrEmpty(melveDexRequest.OriginalIds?.EFTTransactionId))
            {
                request += Separators.FieldSeparator + Tag.AuthCode + melveDexRequest.OriginalIds.EFTTransactionId;
            }

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreateGetTransactionRequest(PluginLogger pluginLogger)
        {
            string request = TransactionType.RecallTransaction;

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreatePreAuthRequest(PurchaseRequest melveDexRequest, PluginLogger pluginLogger)
        {
            string amount = ConvertAmount(melveDexRequest.AmountBreakdown.TotalAmount);

            string request = TransactionType.PreAuth + Separators.FieldSeparator +
                Tag.TransactionAmount + amount;

            if (UseUniquePOSId && !string.IsNullOrEmpty(melveDexRequest.TransactionId))
            {
                request += Separators.FieldSeparator + Tag.TransactionDataInvoice + melveDexRequest.TransactionId;
            }

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreateFinalizePreAuthRequest(FinalizePreAuthRequest melveDexRequest, PluginLogger pluginLogger)
        {
            string request = TransactionType.Completion;

            // Completion puts the invoice field before the amount, and it sends no amount at all
            // when the total is zero or less.
            if (UseUniquePOSId && !string.IsNullOrEmpty(melveDexRequest.TransactionId))
            {
                request += Separators.FieldSeparator + Tag.TransactionDataInvoice + melveDexRequest.TransactionId;
            }

            if (melveDexRequest.AmountBreakdown.TotalAmount > 0)
            {
                string amount = ConvertAmount(melveDexRequest.AmountBreakdown.TotalAmount);
                request += Separators.FieldSeparator + Tag.TransactionAmount + amount;
            }


            // The response parser fills EFTTransactionId from the AuthId field; here the original
            // one is sent back under the AuthCode tag.
            if (!string.IsNullOrEmpty(melveDexRequest.OriginalIds?.EFTTransactionId))
            {
                request += Separators.FieldSeparator + Tag.AuthCode + melveDexRequest.OriginalIds.EFTTransactionId;
            }

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreateSettlementRequest(PluginLogger pluginLogger)
        {
            string request = TransactionType.Settlement;

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreateReprintRequest(PluginLogger pluginLogger)
        {
            string request = TransactionType.Reprint;

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        public static string CreatePrintConfirmationRequest(PluginLogger pluginLogger)
        {
            // No separator is used: the print code and the OK status are joined, giving "990".
            string request = TransactionType.Print + PrintStatus.OK;

            pluginLogger.Log(LoggingLevel.DEBUG, "Raw Request: " + request);

            return request;
        }

        /// <summary>
        /// Multiplies by 100 and truncates toward zero: 12.345 becomes 1234.5 and then "1234". A
        /// negative amount keeps its minus sign, and a value beyond the Int32 range throws
        /// OverflowException.
        /// </summary>
        static string ConvertAmount(decimal amount)
        {
            return decimal.ToInt32(amount * 100).ToString();
        }
    }
}
