// Stand-in for the Ixdara Point terminal that plugin 030 drives: XML over TCP on a main port (one
// TRANSACTION element per connection, answered by one RESPONSE, then the plugin closes it) and a
// secondary port (CANCEL and progress, the connection kept open). Answers are computed from the
// request: the command (SALE, CREDIT, VOID, AUTH, COMPLETE, card read, reports, last transaction),
// the amount (cents 06 decline with RESULT_CODE 6, cents 02 answer busy 59002), the invoice, and the
// transactions it approved (CTROUTD counter). Plain-text mode only: it reads no ETRANSACTION.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace StandIns
{
    public class IxdaraPointTerminal : IStandIn
    {
        public string Name => "ixdara-point";
        public int DefaultPort => 5030;

        /// <summary>The secondary port is the main port plus one.</summary>
        public static int SecondaryPortOf(int mainPort) => mainPort + 1;

        private readonly ConcurrentDictionary<string, XElement> approved = new ConcurrentDictionary<string, XElement>();
        private XElement last;
        private int counter = 1000;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            await Task.WhenAll(Listen(port, false, cancellationToken), Listen(SecondaryPortOf(port), true, cancellationToken));
        }

        private async Task Listen(int port, bool secondary, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using (cancellationToken.Register(() => listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(cancellationToken); }
                    catch (Exception) { break; }
                    _ = Task.Run(() => Serve(client, secondary, cancellationToken));
                }
            }
        }

        private async Task Serve(TcpClient client, bool secondary, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var text = new StringBuilder();
                var buffer = new byte[8192];
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        int read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                        if (read == 0) return;
                        text.Append(Encoding.UTF8.GetString(buffer, 0, read));
                        int end;
                        while ((end = text.ToString().IndexOf("</TRANSACTION>", StringComparison.Ordinal)) >= 0)
                        {
                            var request = XElement.Parse(text.ToString(0, end + "</TRANSACTION>".Length).Trim().TrimStart('\uFEFF'));
                            text.Remove(0, end + "</TRANSACTION>".Length);
                            var reply = Encoding.UTF8.GetBytes(Answer(request).ToString(SaveOptions.DisableFormatting));
                            await stream.WriteAsync(reply, 0, reply.Length, cancellationToken);
                        }
                    }
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    if (!(e is IOException)) Console.Error.WriteLine("ixdara-point: " + e.Message);
                }
            }
        }

        private XElement Answer(XElement request)
        {
            string function = (string)request.Element("FUNCTION_TYPE") ?? "";
            string command = (string)request.Element("COMMAND") ?? "";
            switch (function + "/" + command)
            {
                case "SECONDARYPORT/CANCEL":
                    // Transactions are answered at once, so none is ever in flight to cancel.
                    return new XElement("RESPONSE", new XElement("RESULT_CODE", "-1"), new XElement("SECONDARY_DATA", "2"),
                        new XElement("RESPONSE_TEXT", "No transaction in progress"));
                // A card read gives the same account number, expiry, entry mode and cardholder on
                // every call, whereas a real terminal returns the card it reads.
                case "DEVICE/CARD":
                    return new XElement("RESPONSE", new XElement("RESULT", "OK"), new XElement("RESULT_CODE", "-1"),
                        new XElement("RESPONSE_TEXT", "Card read"), new XElement("ACCT_NUM", "476173******0010"),
                        new XElement("CARD_EXP_MONTH", "12"), new XElement("CARD_EXP_YEAR", "28"),
                        new XElement("CARD_ENTRY_MODE", "SWIPE"), new XElement("CARDHOLDER", "TEST/CARD"));
                case "REPORT/LAST_TRAN":
                    return last != null ? new XElement(last) : Error("No transaction");
                case "REPORT/TRAN_DETAILS":
                    var id = (string)request.Element("CTROUTD");
                    return id != null && approved.TryGetValue(id, out var found) ? new XElement(found) : Error("Transaction not found");
                case "REPORT/DAYSUMMARY":
                case "REPORT/SETTLESUMMARY":
                    var records = new XElement("RECORDS",
                        new XElement("SEARCHFIELDS", new XElement("COMMAND", command), new XElement("COUNT", approved.Count)));
                    foreach (var t in approved.Values.OrderBy(t => (string)t.Element("CTROUTD")))
                        records.Add(new XElement("RECORD", new XElement("CTROUTD", (string)t.Element("CTROUTD")),
                            new XElement("COMMAND", (string)t.Element("COMMAND")), new XElement("TRANS_AMOUNT", (string)t.Element("TRANS_AMOUNT"))));
                    if (command == "SETTLESUMMARY") approved.Clear();
                    return new XElement("RESPONSE", new XElement("RESULT", "OK"), new XElement("RESULT_CODE", "-1"),
                        new XElement("TOTAL_AMOUNT", approved.Values.Sum(t => decimal.Parse((string)t.Element("TRANS_AMOUNT"), CultureInfo.InvariantCulture))), records);
                case "PAYMENT/SALE":
                case "PAYMENT/CREDIT":
                case "PAYMENT/AUTH":
                case "PAYMENT/COMPLETE":
                case "PAYMENT/VOID":
                    return Payment(command, request);
                default:
                    return new XElement("RESPONSE", new XElement("RESULT_CODE", "59006"), new XElement("RESPONSE_TEXT", "Command not supported"));
            }
        }

        private XElement Payment(string command, XElement request)
        {
            string original = (string)request.Element("CTROUTD");
            XElement originalTxn = null;
            if (command == "VOID" || command == "COMPLETE")
            {
                if (original == null || !approved.TryGetValue(original, out originalTxn))
                    return Error("Original transaction not found");
            }
            string amountText = (string)request.Element("TRANS_AMOUNT") ?? (string)originalTxn?.Element("TRANS_AMOUNT") ?? "0.00";
            decimal amount = decimal.Parse(amountText, CultureInfo.InvariantCulture);
            int cents = (int)(amount * 100 % 100);
            if (cents == 2)
                return new XElement("RESPONSE", new XElement("RESULT_CODE", "59002"), new XElement("RESPONSE_TEXT", "Device busy"));
            bool declined = cents == 6;
            string resultCode = declined ? "6" : command == "VOID" ? "7" : command == "SALE" || command == "COMPLETE" ? "4" : "5";
            string text = declined ? "DECLINED" : command == "VOID" ? "VOIDED" : command == "SALE" || command == "COMPLETE" ? "CAPTURED" : "APPROVED";
            string ctroutd = Interlocked.Increment(ref counter).ToString(CultureInfo.InvariantCulture);
            var now = DateTime.Now;
            string amountOut = amount.ToString("0.00", CultureInfo.InvariantCulture);
            var receipt = new XElement("RECEIPT_DATA",
                Receipt("MERCHANT COPY", command, amountOut, ctroutd, text),
                Receipt("CUSTOMER COPY", command, amountOut, ctroutd, text));
            // Every payment reply carries the same fixed card type, account number, expiry, entry
            // mode, cardholder and EMV tags, whereas a real terminal reports the card that was
            // actually used.
            var response = new XElement("RESPONSE",
                new XElement("RESULT_CODE", resultCode), new XElement("RESPONSE_TEXT", text),
                new XElement("TERMINATION_STATUS", "SUCCESS"), new XElement("COMMAND", command),
                new XElement("TRANS_AMOUNT", amountOut), new XElement("APPROVED_AMOUNT", declined ? "0.00" : amountOut),
                new XElement("CTROUTD", ctroutd),
                new XElement("TRANS_DATE", now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new XElement("TRANS_TIME", now.ToString("HH:mm:ss", CultureInfo.InvariantCulture)),
                new XElement("PAYMENT_TYPE", "CREDIT"), new XElement("PAYMENT_MEDIA", "VISA"),
                new XElement("ACCT_NUM", "476173******0010"), new XElement("CARD_EXP_MONTH", "12"), new XElement("CARD_EXP_YEAR", "28"),
                new XElement("CARD_ENTRY_MODE", "Chip Read"), new XElement("EMV_CVM", "PIN"), new XElement("CARDHOLDER", "TEST/CARD"),
                new XElement("AUTH_CODE", declined ? "" : (100000 + int.Parse(ctroutd) % 900000).ToString(CultureInfo.InvariantCulture)),
                new XElement("EMV_TAG_4F", "A0000000031010"), new XElement("EMV_TAG_95", "0000000000"),
                receipt);
            var invoice = (string)request.Element("INVOICE");
            if (invoice != null) response.Add(new XElement("INVOICE", invoice));
            if (request.Element("TIP_AMOUNT") != null) response.Add(new XElement("TIP_AMOUNT", (string)request.Element("TIP_AMOUNT")));
            if (request.Element("CASHBACK_AMNT") != null) response.Add(new XElement("CASHBACK_AMNT", (string)request.Element("CASHBACK_AMNT")));
            if (!declined)
            {
                if (command == "VOID" || command == "COMPLETE") approved.TryRemove(original, out _);
                if (command != "VOID") approved[ctroutd] = response;
            }
            last = response;
            return response;
        }

        private static XElement Receipt(string copy, string command, string amount, string ctroutd, string text) =>
            new XElement("RECEIPT",
                new XElement("TEXTLINE", copy), new XElement("TEXTLINE", command + " " + amount),
                new XElement("TEXTLINE", "REF " + ctroutd), new XElement("TEXTLINE", text));

        private static XElement Error(string text) =>
            new XElement("RESPONSE", new XElement("RESULT", "ERROR"), new XElement("RESULT_CODE", "-2"), new XElement("RESPONSE_TEXT", text));
    }
}
