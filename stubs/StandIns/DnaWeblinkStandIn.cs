// Stand-in for the WebLink 1.1.0 REST service of the terminal that part 015 (DNA) reaches over HTTPS on
// 127.0.0.1 (self-signed certificate): POST .../transaction?tid&disablePrinting starts a SALE, CNPSALE or
// REFUND (202 with the uti; 206 while another one runs on that terminal), GET .../transaction?tid&uti
// answers 206 with the terminal's DisplayData while the card step runs (1 s), then 200 with the
// transaction details (with the display's last lines), and DELETE .../transaction?tid cancels the running one. Calls need a bearer
// Authorization header (403 otherwise). A sale whose amount ends in 51 is declined (code 05).
// A REVERSAL (the plugin's void) names a sale this terminal holds by its uti (or, without one, its reference;
// 400 if none) and takes that sale's amounts; it is approved once for an approved sale, declined otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class DnaWeblinkStandIn : IStandIn
    {
        public string Name => "dna-weblink";
        public int DefaultPort => 8080;

        private static readonly TimeSpan CardStep = TimeSpan.FromMilliseconds(1000);

        private sealed class Txn
        {
            public string Uti, Tid, Type, Reference;
            public int Amount, Gratuity, Cashback, Number;
            public DateTime Started;
            public bool Approved, Cancelled, Reversed;
            public bool Running => !Cancelled && DateTime.UtcNow - Started < CardStep;
        }

        private readonly List<Txn> transactions = new List<Txn>();
        private int counter;

        public Task RunAsync(int port, CancellationToken cancellationToken) => TlsHttpServer.RunAsync(port, Handle, cancellationToken);

        private (int, string) Handle(HttpRequestData request)
        {
            lock (transactions)
            {
                if (!request.Path.EndsWith("/rest/transaction"))
                    return (404, "{\"errorText\":\"Unknown route\"}");
                request.Headers.TryGetValue("Authorization", out var auth);
                // Any non-empty bearer token passes in this stub, while the real WebLink service
                // checks the token itself and not only its form.
                if (auth == null || !auth.StartsWith("Bearer ") || auth.Length <= 7)
                    return (403, "{\"errorText\":\"Not authorised\"}");
                if (!request.Query.TryGetValue("tid", out var tid) || string.IsNullOrEmpty(tid))
                    return (400, "{\"errorText\":\"tid is required\"}");
                switch (request.Method)
                {
                    case "POST":
                        if (transactions.Any(t => t.Tid == tid && t.Running))
                            return (206, "{\"errorText\":\"A transaction is running\"}");
                        var node = JsonNode.Parse(request.Body);
                        // The body may come as a JSON text inside a JSON string.
                        var body = (node is JsonValue v && v.TryGetValue(out string inner) ? JsonNode.Parse(inner) : node).AsObject();
                        var type = (string)body["transType"];
                        if (type != "SALE" && type != "CNPSALE" && type != "REFUND" && type != "REVERSAL")
                            return (400, "{\"errorText\":\"Unknown transType\"}");
                        Txn sale = null;
                        if (type == "REVERSAL")
                        {
                            var saleUti = (string)body["uti"];
                            sale = transactions.LastOrDefault(t => t.Tid == tid && (t.Type == "SALE" || t.Type == "CNPSALE")
                                && (string.IsNullOrEmpty(saleUti) ? t.Reference == (string)body["reference"] : t.Uti == saleUti));
                            if (sale == null)
                                return (400, "{\"errorText\":\"No sale to reverse\"}");
                        }
                        var txn = new Txn
                        {
                            Uti = Guid.NewGuid().ToString(),
                            Tid = tid,
                            Type = type,
                            Reference = (string)body["reference"],
                            Amount = sale?.Amount ?? (int?)body["amountTrans"] ?? 0,
                            Gratuity = sale?.Gratuity ?? (int?)body["amountGratuity"] ?? 0,
                            Cashback = sale?.Cashback ?? (int?)body["amountCashback"] ?? 0,
                            Number = ++counter,
                            Started = DateTime.UtcNow
                        };
                        if (txn.Amount <= 0)
                            return (400, "{\"errorText\":\"amountTrans must be positive\"}");
                        txn.Approved = sale != null ? sale.Approved && !sale.Reversed : !(type != "REFUND" && txn.Amount % 100 == 51);
                        if (sale != null && txn.Approved)
                            sale.Reversed = true;
                        transactions.Add(txn);
                        return (202, new JsonObject { ["uti"] = txn.Uti, ["transType"] = txn.Type, ["amountTrans"] = txn.Amount, ["amountGratuity"] = txn.Gratuity, ["amountCashback"] = txn.Cashback }.ToJsonString());
                    case "GET":
                        request.Query.TryGetValue("uti", out var uti);
                        var found = transactions.Find(t => t.Uti == uti && t.Tid == tid);
                        if (found == null)
                            return (404, "{\"errorText\":\"Transaction not found\"}");
                        if (found.Running)
                            return (206, new JsonObject { ["DisplayData"] = new JsonArray { new JsonObject { ["value"] = "1", ["description"] = "PRESENT CARD" } } }.ToJsonString());
                        return (200, Details(found).ToJsonString());
                    case "DELETE":
                        var running = transactions.LastOrDefault(t => t.Tid == tid && t.Running);
                        if (running == null)
                            return (404, "{\"errorText\":\"Nothing to cancel\"}");
                        running.Cancelled = true;
                        running.Approved = false;
                        return (200, "{}");
                    default:
                        return (400, "{\"errorText\":\"Unsupported method\"}");
                }
            }
        }

        /// <summary>
        /// Card, merchant and currency details are fixed here (one Mastercard, GBP, one London
        /// address). A real terminal reports the card presented and its own merchant setup.
        /// </summary>
        private static JsonObject Details(Txn t) => new JsonObject
        {
            ["transApproved"] = t.Approved,
            ["transCancelled"] = t.Cancelled,
            ["amountTrans"] = t.Amount,
            ["amountGratuity"] = t.Gratuity,
            ["amountCashback"] = t.Cashback,
            ["transType"] = t.Type == "CNPSALE" ? "CARD_NOT_PRESENT" : t.Type,
            ["uti"] = t.Uti,
            ["transCurrencyCode"] = "GBP",
            ["terminalId"] = t.Tid,
            ["merchantId"] = "MID-" + t.Tid,
            ["transDateTime"] = t.Started.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture),
            ["paymentId"] = t.Uti.Replace("-", "").Substring(0, 20),
            ["responseCode"] = t.Cancelled ? "17" : t.Approved ? "00" : "05",
            ["stan"] = t.Number.ToString("D6"),
            ["authorisationCode"] = t.Approved ? (t.Amount * 31 % 1000000).ToString("D6") : "",
            ["cvmPinVerified"] = t.Approved && t.Type == "SALE",
            ["cvmSigRequired"] = false,
            ["receiptNumber"] = t.Number,
            ["cardPan"] = "543210******1234",
            ["cardExpiryDate"] = "12/30",
            ["cardScheme"] = "MASTERCARD",
            ["cardPanSequenceNumber"] = "01",
            ["cardType"] = t.Type == "CNPSALE" ? "Manual" : "EMV",
            ["emvAid"] = t.Type == "CNPSALE" ? "" : "A0000000041010",
            ["merchantReference"] = t.Reference,
            ["merchantName"] = "WEBLINK MERCHANT " + t.Tid,
            ["merchantLocation"] = new JsonArray { "1 HIGH STREET", "LONDON" },
            ["DisplayData"] = new JsonArray
            {
                new JsonObject { ["value"] = "1", ["description"] = "PRESENT CARD" },
                new JsonObject { ["value"] = "2", ["description"] = t.Cancelled ? "CANCELLED" : t.Approved ? "APPROVED" : "DECLINED" }
            }
        };
    }
}
