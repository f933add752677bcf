// RequestHandler of the Ixdara Point plugin, which the folder lacks: builds the XML requests the DAL
// writes, one TRANSACTION element whose fields carry the names the response parser reads back
// (COMMAND, TRANS_AMOUNT, TIP_AMOUNT, CASHBACK_AMNT, INVOICE, CTROUTD).
using System.Globalization;
using System.Xml.Linq;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    /// <summary>
    /// Every builder starts from the same TRANSACTION root holding FUNCTION_TYPE then COMMAND, and
    /// then appends only the optional fields that have values, so the order of the Add calls fixes
    /// the element order.
    /// </summary>
    internal static class RequestHandler
    {
        /// <summary>
        /// The command is passed through unchanged and originalIds may be null. For example, total
        /// 12.5, tip 0 and cashback 2 give TRANS_AMOUNT 12.50 and CASHBACK_AMNT 2.00, with no
        /// TIP_AMOUNT element.
        /// </summary>
        internal static XDocument CreatePaymentRequest(string command, BaseRequest request, TransactionIdentification originalIds)
        {
            var transaction = Transaction("PAYMENT", command);
            if (request.AmountBreakdown != null)
            {
                transaction.Add(new XElement("TRANS_AMOUNT", FormatAmount(request.AmountBreakdown.TotalAmount)));
                // Tip and cashback are left out when zero or negative rather than sent as 0.00.
                if (request.AmountBreakdown.TipAmount > 0)
                    transaction.Add(new XElement("TIP_AMOUNT", FormatAmount(request.AmountBreakdown.TipAmount)));
                if (request.AmountBreakdown.CashbackAmount > 0)
                    transaction.Add(new XElement("CASHBACK_AMNT", FormatAmount(request.AmountBreakdown.CashbackAmount)));
            }
            if (!string.IsNullOrEmpty(request.TransactionId))
                transaction.Add(new XElement("INVOICE", request.TransactionId));
            // CTROUTD is written only when an original EFT id is supplied, which links this
            // payment to an earlier transaction.
            if (!string.IsNullOrEmpty(originalIds?.EFTTransactionId))
                transaction.Add(new XElement("CTROUTD", originalIds.EFTTransactionId));
            return new XDocument(transaction);
        }

        internal static XDocument CreateVoidRequest(VoidRequest request)
        {
            var transaction = Transaction("PAYMENT", "VOID");
            // A void always carries a CTROUTD element, which is empty when the original id is
            // missing.
            transaction.Add(new XElement("CTROUTD", request.OriginalIds?.EFTTransactionId ?? string.Empty));
            if (!string.IsNullOrEmpty(request.TransactionId))
                transaction.Add(new XElement("INVOICE", request.TransactionId));
            return new XDocument(transaction);
        }

        internal static XDocument CreateCardDataRequest(Notification notification)
        {
            var transaction = Transaction("DEVICE", "CARD");
            // Without display text the CARD request holds only FUNCTION_TYPE and COMMAND.
            if (!string.IsNullOrEmpty(notification?.DisplayText))
                transaction.Add(new XElement("DISPLAY_TEXT", notification.DisplayText));
            return new XDocument(transaction);
        }

        internal static XDocument CreateCancelRequest()
        {
            // CANCEL goes under the SECONDARYPORT function type and carries no other fields.
            return new XDocument(Transaction("SECONDARYPORT", "CANCEL"));
        }

        internal static XDocument CreateTransactionQueryRequest(TransactionIdentification ids)
        {
            // A null ids selects LAST_TRAN. Any non-null ids selects TRAN_DETAILS, even when both
            // of its ids are empty, and then no filter field is added.
            var transaction = Transaction("REPORT", ids == null ? "LAST_TRAN" : "TRAN_DETAILS");
            if (!string.IsNullOrEmpty(ids?.EFTTransactionId))
                transaction.Add(new XElement("CTROUTD", ids.EFTTransactionId));
            if (!string.IsNullOrEmpty(ids?.TransactionId))
                transaction.Add(new XElement("INVOICE", ids.TransactionId));
            return new XDocument(transaction);
        }

        internal static XDocument CreateReportRequest(string command)
        {
            return new XDocument(Transaction("REPORT", command));
        }

        private static XElement Transaction(string functionType, string command)
        {
            return new XElement("TRANSACTION",
                new XElement("FUNCTION_TYPE", functionType),
                new XElement("COMMAND", command));
        }

        /// <summary>
        /// The invariant culture keeps the separator a dot whatever the machine locale, and the
        /// pattern adds no grouping: 1234.5 gives "1234.50".
        /// </summary>
        private static string FormatAmount(decimal amount)
        {
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
