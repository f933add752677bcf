// Stand-in for the Ixdara Israel (Shva) terminal that 013_MX drives for plugin 007: XML over TCP,
// one connection per command. It reads one <TRANSACTION> document (no terminator), answers with
// <RESPONSE> documents (a STARTED event for payment commands, then COMPLETED with RESULT_CODE and
// AGGREGATED_CODE; a gateway record whose STATUS_CODE 4 is approved), computed from the request: the amount and type it carries, the lane and session
// state, the transactions it approved. Amounts whose agorot end in 40 are declined (RESULT_CODE 40),
// in 41 referred (RESULT_CODE 41); every other amount is approved.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace StandIns
{
    public class IxdaraIsraelTerminal : IStandIn
    {
        public string Name => "ixdara-israel";
        public int DefaultPort => 5015;

        /// <summary>The SHVA terminal id it reports; the plugin compares it with its TerminalID setting.</summary>
        public const string ShvaTerminalId = "0880123";

        private readonly ConcurrentDictionary<string, XElement> transactions = new ConcurrentDictionary<string, XElement>();
        private bool laneOpen;
        private string shvaStatus = "2";
        private string pendingId;
        private bool sessionOpen;
        private int sequence;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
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
                    _ = Task.Run(() => Serve(client, cancellationToken));
                }
            }
        }

        private async Task Serve(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new byte[65536];
                var text = new StringBuilder();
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
                            string request = text.ToString(0, end + "</TRANSACTION>".Length);
                            text.Remove(0, end + "</TRANSACTION>".Length);
                            foreach (var reply in Answer(XElement.Parse(request.Trim())))
                            {
                                var bytes = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
                                await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                                await Task.Delay(30, cancellationToken);
                            }
                        }
                    }
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    Console.Error.WriteLine("ixdara-israel: " + e.Message);
                }
            }
        }

        private XElement[] Answer(XElement request)
        {
            string group = (string)request.Element("FUNCTION_GROUP") ?? "";
            string command = (string)request.Element("COMMAND") ?? "";
            var details = request.Element("TRANSACTION_DETAILS");
            var response = Response(request, "COMPLETED", "0");
            switch (command)
            {
                case "PING":
                    response.Add(new XElement("CHAIN", "1"), new XElement("STORE", "1"), new XElement("LANE", "1"),
                        new XElement("MODEL", "P400"), new XElement("APP_VERSION", "3_5_1"));
                    break;
                case "STATUS":
                    response.Add(new XElement("SHVA_STATUS", shvaStatus), new XElement("SHVA_TERM_ID", ShvaTerminalId),
                        new XElement("TMS_MERCHANT_NAME", "Stand-in"), new XElement("IS_LANE_OPEN", laneOpen ? "1" : "0"), new XElement("IS_SESSION_OPEN", sessionOpen ? "1" : "0"),
                        new XElement("APP_VERSION", "3_5_1"));
                    break;
                case "OPEN_LANE":
                    laneOpen = true;
                    break;
                case "CLOSE_LANE":
                    laneOpen = false;
                    break;
                case "START_TRAN":
                    if (sessionOpen) return new[] { Fail(response, "41") };
                    sessionOpen = true;
                    break;
                case "FINISH_TRAN":
                    if (!sessionOpen) return new[] { Fail(response, "40") };
                    sessionOpen = false;
                    break;
                case "DISCOVERY":
                    pendingId = NewId();
                    response.Add(Discovery(details));
                    response.Element("TRANSACTION_DETAILS").Add(new XElement("TRANS_ID", pendingId));
                    return new[] { Response(request, "STARTED", null), response };
                case "AUTHORIZE":
                    return new[] { Response(request, "STARTED", null), Authorize(details, response) };
                case "GET_TRAN_DETAILS":
                    var wanted = request.Descendants().Where(e => e.Name == "TRANS_ID" || e.Name == "UID").Select(e => e.Value).ToList();
                    var match = transactions.Values.FirstOrDefault(t => wanted.Contains((string)t.Element("TRANS_ID")) || wanted.Contains((string)t.Element("UID")));
                    if (match == null) return new[] { Fail(response, "61") };
                    response.Add(new XElement("GW_RESP", Convert.ToBase64String(Encoding.UTF8.GetBytes(GatewayRecord(match)))),
                        new XElement("TRANSACTIONS", new XElement("TRAN_DETAILS",
                            new XElement("UID", (string)match.Element("UID")), new XElement("MTI", (string)match.Element("MTI")),
                            new XElement("PROCESSOR_ERROR", "0"), new XElement("TRANS_ID", (string)match.Element("TRANS_ID")),
                            new XElement("CREDIT_TERMS", (string)match.Element("CREDIT_TERMS")), new XElement("TRAN_TYPE", (string)match.Element("TRAN_TYPE")),
                            new XElement("PAYMENTS_NUMBER", (string)match.Element("PAYMENTS_NUMBER") ?? ""))));
                    break;
                case "EOD":
                    response.Add(new XElement("SETTLEMENT_REPORT", Convert.ToBase64String(Encoding.UTF8.GetBytes(Settlement()))));
                    transactions.Clear();
                    shvaStatus = "1";
                    break;
                case "CARD_DATA":
                    response.Add(new XElement("DATA", ";4580000000001234=2812101?"), new XElement("PAN", "4580000000001234"), new XElement("EXPIRY", "2812"));
                    break;
                case "SIGNATURE":
                    response.Add(new XElement("SIGNATURE", Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47 })));
                    break;
                case "CANCEL":
                    break;
            }
            return new[] { response };
        }

        private const string GiftCardBalance = "150.00";

        private static bool IsBalanceCheck(XElement details) => (string)details?.Element("TRAN_TYPE") == "30";

        private XElement Discovery(XElement details)
        {
            string amount = (string)details?.Element("TRANSACTION_AMOUNT") ?? "0";
            if (IsBalanceCheck(details))
                return new XElement("TRANSACTION_DETAILS",
                    new XElement("MASKED_PAN", "600000******0006"), new XElement("CARD_EXPIRY", "2812"),
                    new XElement("BRAND", "00"), new XElement("ISSUER", "00"), new XElement("ENTRY_MODE", "80"),
                    new XElement("TRANSACTION_AMOUNT", amount), new XElement("SPECIAL_CARD_TYPE", "06"),
                    new XElement("BALANCE", GiftCardBalance), new XElement("MAIN_CLUB", "00"), new XElement("GC_TRACK", "6000000000000006=2812"));
            return new XElement("TRANSACTION_DETAILS",
                new XElement("MASKED_PAN", "458000******1234"), new XElement("CARD_EXPIRY", "2812"),
                new XElement("BRAND", "2"), new XElement("ISSUER", "2"), new XElement("ENTRY_MODE", "50"),
                new XElement("TRANSACTION_AMOUNT", amount),
                new XElement("TERMS_REGULAR", "1"), new XElement("TERMS_SPECIAL", "0"), new XElement("TERMS_IMMEDIATE", "0"),
                new XElement("TERMS_CREDIT", "1"), new XElement("TERMS_INSTALLMENTS", "1"), new XElement("TERMS_DEFER", "0"),
                new XElement("MAX_PAYMENTS", "12"), new XElement("MIN_PAYMENTS", "2"),
                new XElement("CREDIT_MAX_PAYMENTS", "36"), new XElement("CREDIT_MIN_PAYMENTS", "3"),
                new XElement("SPECIAL_CARD_TYPE", "00"), new XElement("MAIN_CLUB", "00"),
                new XElement("GC_TRACK", "4580000000001234=2812101"));
        }

        private XElement Authorize(XElement details, XElement response)
        {
            string amount = (string)details?.Element("TRANSACTION_AMOUNT") ?? "0";
            string agorot = amount.TrimStart('-').PadLeft(2, '0');
            string last = agorot.Substring(agorot.Length - 2);
            string resultCode = last == "40" ? "40" : last == "41" ? "41" : "0";
            string mti = (string)details?.Element("MTI") ?? "100";
            string id = pendingId ?? NewId();
            pendingId = null;
            shvaStatus = "2";
            var result = new XElement("TRANSACTION_DETAILS",
                new XElement("MASKED_PAN", "458000******1234"), new XElement("CARD_EXPIRY", "2812"),
                new XElement("BRAND", "2"), new XElement("ISSUER", "2"), new XElement("ENTRY_MODE", "50"),
                new XElement("CREDIT_TERMS", (string)details?.Element("CREDIT_TERMS") ?? "1"),
                new XElement("TRANSACTION_AMOUNT", amount), new XElement("TRAN_TYPE", (string)details?.Element("TRAN_TYPE") ?? "01"),
                new XElement("MTI", mti), new XElement("PAYMENTS_NUMBER", (string)details?.Element("PAYMENTS_NUMBER") ?? ""),
                new XElement("TRAN_TIME_STAMP", DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)),
                new XElement("TRANS_ID", id), new XElement("UID", id.Replace("-", "") + "00"),
                new XElement("AQUIRER_AUTH_NUM", resultCode == "0" ? (Math.Abs(amount.GetHashCode()) % 1000000).ToString("000000") : ""),
                new XElement("PROCESSOR_ERROR", resultCode == "0" ? "0" : resultCode),
                new XElement("RECEIPT_ARR",
                    Item("1", "סכום", FormatAmount(amount)),
                    Item("2", "כרטיס", "458000******1234"),
                    Item("3", "אסמכתא", id)));
            response.Element("RESULT_CODE").Value = resultCode;
            response.Element("AGGREGATED_CODE").Value = resultCode == "0" ? "0" : "1";
            if (IsBalanceCheck(details))
            {
                result.Add(new XElement("SPECIAL_CARD_TYPE", "06"), new XElement("BALANCE", GiftCardBalance));
                response.Add(result);
                return response;
            }
            response.Add(result);
            if (resultCode == "0")
                transactions[id] = result;
            return response;
        }

        /// <summary>The gateway's search reply (UGPRESPONSE) for one stored transaction, as GW_RESP carries it.</summary>
        private static string GatewayRecord(XElement t)
        {
            string amount = FormatAmount((string)t.Element("TRANSACTION_AMOUNT"));
            return new XElement("UGPRESPONSE",
                new XElement("FUNCTION_TYPE", "REPORT"), new XElement("COMMAND", "SEARCH"), new XElement("RESULT", "OK"),
                new XElement("RESULT_CODE", "0"), new XElement("STAN", "100123"), new XElement("CURRENCY_CODE", "376"),
                new XElement("NUM_RECORDS_FOUND", "1"),
                new XElement("SEARCH_FIELDS", new XElement("PROCESSOR_TRANS_ID", (string)t.Element("UID"))),
                new XElement("RECORDS", new XElement("RECORD",
                    new XElement("ACCT_NUM", (string)t.Element("MASKED_PAN")), new XElement("INVOICE", "1"),
                    new XElement("PAYMENT_TYPE", "CREDIT"), new XElement("COMMAND", "SALE"),
                    new XElement("TRANS_AMOUNT", amount), new XElement("TRANS_DATETIME", (string)t.Element("TRAN_TIME_STAMP")),
                    new XElement("AUTH_CODE", (string)t.Element("AQUIRER_AUTH_NUM")), new XElement("CURRENCY_CODE", "376"),
                    new XElement("STATUS_CODE", "4"), new XElement("INSTALLMENT_COUNT", string.IsNullOrEmpty((string)t.Element("PAYMENTS_NUMBER")) ? "0" : (string)t.Element("PAYMENTS_NUMBER")),
                    new XElement("TRANS_ID", (string)t.Element("TRANS_ID")), new XElement("ABS_TRAN_TYPE", (string)t.Element("TRAN_TYPE")),
                    new XElement("CREDIT_TERMS", (string)t.Element("CREDIT_TERMS")), new XElement("CARD_BRAND", (string)t.Element("BRAND")),
                    new XElement("PRV_DATA_S_40", (string)t.Element("ENTRY_MODE")))),
                new XElement("TRANS_ID", (string)t.Element("TRANS_ID")))
                .ToString(SaveOptions.DisableFormatting);
        }

        private string NewId() =>
            "1" + Interlocked.Increment(ref sequence).ToString("00000") + "-" + DateTime.Now.ToString("MMdd", CultureInfo.InvariantCulture);

        private static XElement Item(string id, string title, string value) =>
            new XElement("RECEIPT_ARR_ITEM", new XElement("ID", id), new XElement("HEBREW_TITLE", title), new XElement("VALUE", value));

        private static string FormatAmount(string minor)
        {
            long value = long.Parse(minor, CultureInfo.InvariantCulture);
            return (value / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        private string Settlement()
        {
            decimal total = 0;
            foreach (var t in transactions.Values)
                total += long.Parse((string)t.Element("TRANSACTION_AMOUNT"), CultureInfo.InvariantCulture) / 100m;
            string report = "Settlement " + ShvaTerminalId + "\nTransactions: " + transactions.Count + "\nTotal: " + total.ToString("0.00", CultureInfo.InvariantCulture);
            return new XElement("UGPRESPONSE",
                new XElement("RESULT_CODE", "0"),
                new XElement("SETTLED_TERMS", new XElement("SETTLED_TERM", new XElement("TERMID", ShvaTerminalId), new XElement("REPORT", report))))
                .ToString(SaveOptions.DisableFormatting);
        }

        private static XElement Response(XElement request, string evt, string resultCode)
        {
            var response = new XElement("RESPONSE",
                new XElement("FUNCTION_GROUP", (string)request.Element("FUNCTION_GROUP") ?? ""),
                new XElement("COMMAND", (string)request.Element("COMMAND") ?? ""),
                new XElement("SESSION_ID", (string)request.Element("SESSION_ID") ?? "0"),
                new XElement("EVENT", evt),
                new XElement("EVENT_TIME", DateTime.Now.ToString("M.d.yyyy H:m:s", CultureInfo.InvariantCulture)));
            if (resultCode != null)
                response.Add(new XElement("RESULT_CODE", resultCode), new XElement("AGGREGATED_CODE", resultCode));
            return response;
        }

        private static XElement Fail(XElement response, string resultCode)
        {
            response.Element("RESULT_CODE").Value = resultCode;
            response.Element("AGGREGATED_CODE").Value = "1";
            return response;
        }
    }
}
