// Stand-in for the WebLink REST service of the PAX terminal that part 014 (Dalmero WebLink) reaches over
// HTTPS on 127.0.0.1 (self-signed certificate). Routes, under any base path: GET pair (tid, pairingCode:
// 4 to 8 digits, gives a bearer token for that terminal), POST transaction (SALE, REFUND, REVERSAL of the
// terminal's last sale: answers 201 with a uti), GET transaction?uti (206 with the "Statuses" list while the
// card step runs, for two polls, then 200 with the result), DELETE transaction (cancels the running one)
// and GET reports (X or Z totals over the terminal's transactions; Z clears them). Every call but pair needs
// the terminal's bearer token (403 otherwise). A sale whose amount ends in 51 is declined (code 05); a
// reversal with no sale to reverse answers code 06.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// TlsHttpServer hands each request to Handle, which runs under one lock over the token table,
    /// the transaction list and the counter, takes the route from the last path segment and
    /// requires a tid query value on every call. Pairing stores a fresh token per tid, replacing
    /// any earlier one. Start records a transaction with amounts rounded to whole minor units, each
    /// GET poll raises its poll count, and DELETE cancels the newest of the terminal's transactions
    /// polled at most twice. Result builds the final JSON with both receipts, and Report counts and
    /// sums approved transactions only.
    /// </summary>
    public class DalmeroWeblinkStandIn : IStandIn
    {
        public string Name => "dalmero-weblink";
        public int DefaultPort => 8414;

        private sealed class Txn
        {
            public string Uti, Tid, Type, Reference, ResponseCode;
            public int Amount, Gratuity, Cashback, Polls;
            public bool Approved, Cancelled, Reversed;
        }

        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly List<Txn> transactions = new List<Txn>();
        private int counter;

        public Task RunAsync(int port, CancellationToken cancellationToken) => TlsHttpServer.RunAsync(port, Handle, cancellationToken);

        private static int MinorUnits(JsonNode node) => node == null ? 0 : (int)Math.Round(decimal.Parse(node.ToString(), CultureInfo.InvariantCulture));

        private (int, string) Handle(HttpRequestData request)
        {
            lock (transactions)
            {
                var route = request.Path.Substring(request.Path.LastIndexOf('/') + 1);
                request.Query.TryGetValue("tid", out var tid);
                if (string.IsNullOrEmpty(tid))
                    return (400, "{\"errorText\":\"tid is required\"}");
                if (route == "pair" && request.Method == "GET")
                {
                    request.Query.TryGetValue("pairingCode", out var code);
                    if (code == null || code.Length < 4 || code.Length > 8 || !code.All(char.IsDigit))
                        return (403, "{\"errorText\":\"Wrong pairing code\"}");
                    var token = Guid.NewGuid().ToString("N");
                    tokens[tid] = token;
                    return (200, new JsonObject { ["serialNumber"] = "PAX-" + tid, ["authToken"] = token }.ToJsonString());
                }
                request.Headers.TryGetValue("Authorization", out var auth);
                if (!tokens.TryGetValue(tid, out var expected) || auth != "Bearer " + expected)
                    return (403, "{\"errorText\":\"Terminal is not paired\"}");

                switch (route)
                {
                    case "transaction" when request.Method == "POST":
                        return Start(tid, JsonNode.Parse(request.Body).AsObject());
                    case "transaction" when request.Method == "GET":
                        request.Query.TryGetValue("uti", out var uti);
                        var txn = transactions.Find(t => t.Uti == uti && t.Tid == tid);
                        if (txn == null)
                            return (404, "{\"errorText\":\"No transaction " + uti + "\"}");
                        if (++txn.Polls <= 2 && !txn.Cancelled)
                        {
                            var statuses = new JsonArray { new JsonObject { ["statusValue"] = "1", ["statusDescription"] = "Present card" } };
                            if (txn.Polls == 2) statuses.Add(new JsonObject { ["statusValue"] = "2", ["statusDescription"] = "Authorising" });
                            return (206, new JsonObject { ["uti"] = txn.Uti, ["Statuses"] = statuses }.ToJsonString());
                        }
                        return (200, Result(txn).ToJsonString());
                    case "transaction" when request.Method == "DELETE":
                        var running = transactions.LastOrDefault(t => t.Tid == tid && t.Polls <= 2);
                        if (running == null)
                            return (404, "{\"errorText\":\"Nothing to cancel\"}");
                        running.Cancelled = true;
                        running.Approved = false;
                        return (200, "{}");
                    case "reports":
                        request.Query.TryGetValue("reportType", out var reportType);
                        return (200, Report(tid, reportType).ToJsonString());
                    default:
                        return (404, "{\"errorText\":\"Unknown route\"}");
                }
            }
        }

        private (int, string) Start(string tid, JsonObject body)
        {
            var type = (string)body["transactionType"] ?? "";
            var txn = new Txn { Uti = "UTI" + (++counter).ToString("D6") + "-" + tid, Tid = tid, Type = type, Reference = (string)body["userReference"] };
            switch (type)
            {
                case "SALE":
                case "REFUND":
                    txn.Amount = MinorUnits(body["amountTrans"]);
                    txn.Gratuity = MinorUnits(body["amountGratuity"]);
                    txn.Cashback = MinorUnits(body["amountCashback"]);
                    if (txn.Amount <= 0)
                        return (400, "{\"errorText\":\"amountTrans must be positive\"}");
                    txn.Approved = !(type == "SALE" && txn.Amount % 100 == 51);
                    txn.ResponseCode = txn.Approved ? "00" : "05";
                    break;
                case "REVERSAL":
                    var sale = transactions.LastOrDefault(t => t.Tid == tid && t.Type == "SALE" && t.Approved && !t.Reversed);
                    if (sale != null)
                    {
                        sale.Reversed = true;
                        txn.Amount = sale.Amount; txn.Gratuity = sale.Gratuity; txn.Cashback = sale.Cashback;
                    }
                    txn.Approved = sale != null;
                    txn.ResponseCode = sale != null ? "00" : "06";
                    break;
                default:
                    return (400, "{\"errorText\":\"Unknown transactionType\"}");
            }
            transactions.Add(txn);
            return (201, new JsonObject { ["uti"] = txn.Uti }.ToJsonString());
        }

        private static JsonObject Result(Txn t)
        {
            string Amount(int minor) => (minor / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            JsonArray Receipt(string copy) => new JsonArray
            {
                "WEBLINK TERMINAL " + t.Tid, t.Type, copy, "VISA 476173******0119",
                "AMOUNT " + Amount(t.Amount + t.Gratuity + t.Cashback) + " ISK",
                t.Cancelled ? "CANCELLED" : t.Approved ? "APPROVED" : "DECLINED " + t.ResponseCode, "UTI " + t.Uti
            };
            return new JsonObject
            {
                ["uti"] = t.Uti,
                ["transType"] = t.Type,
                ["transApproved"] = t.Approved,
                ["transCancelled"] = t.Cancelled,
                ["responseCode"] = t.Cancelled ? "17" : t.ResponseCode,
                ["amountTrans"] = t.Amount,
                ["amountGratuity"] = t.Gratuity,
                ["amountCashback"] = t.Cashback,
                ["transCurrencyCode"] = "ISK",
                ["cardPan"] = "476173******0119",
                ["cardScheme"] = "VISA",
                ["cardTypeExtra"] = "400",
                ["cardType"] = "EMV",
                ["cardExpiryDate"] = "1230",
                ["cvmPinVerified"] = t.Type == "SALE",
                ["cvmSigRequired"] = false,
                ["retrievalReferenceNumber"] = t.Uti.Substring(3, 6),
                ["merchantReference"] = t.Reference,
                ["merchantReceipt"] = Receipt("MERCHANT COPY"),
                ["cardholderReceipt"] = Receipt("CARDHOLDER COPY")
            };
        }

        private JsonObject Report(string tid, string reportType)
        {
            var done = transactions.Where(t => t.Tid == tid && t.Approved).ToList();
            int Sum(string type) => done.Where(t => t.Type == type).Sum(t => t.Amount + t.Gratuity + t.Cashback);
            int Count(string type) => done.Count(t => t.Type == type);
            var report = new JsonObject
            {
                ["reportType"] = reportType,
                ["reportResponse"] = true,
                ["saleCount"] = Count("SALE"), ["saleAmount"] = Sum("SALE"),
                ["refundCount"] = Count("REFUND"), ["refundAmount"] = Sum("REFUND"),
                ["receipt"] = new JsonArray
                {
                    reportType + " " + tid,
                    "SALES " + Count("SALE") + " " + (Sum("SALE") / 100m).ToString("0.00", CultureInfo.InvariantCulture),
                    "REFUNDS " + Count("REFUND") + " " + (Sum("REFUND") / 100m).ToString("0.00", CultureInfo.InvariantCulture),
                    "REVERSALS " + Count("REVERSAL")
                }
            };
            if (reportType != null && reportType.StartsWith("Z", StringComparison.OrdinalIgnoreCase))
                transactions.RemoveAll(t => t.Tid == tid);
            return report;
        }
    }
}
