// Stand-in for the SytaRen GALVIVO terminal's local HTTP/JSON API that plugin 031 drives: POST
// /api/switchio/pay/v2/<op> starts a transaction (payment, refund, reverse, preauth, preauth/complete,
// preauth/increment, preauth/cancel, closing), then /status is polled until Finished, /result gives
// the outcome and /confirm confirms it. Everything is computed from the requests: the amount and
// currency, the original transaction, the secure string (it must match the first one seen), the
// approved transactions (closing totals them). Amounts whose minor units end in 51 are declined
// (responseCode DECLINED); amounts ending in 99 never finish (the status stays InProgress).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json.Nodes;

namespace StandIns
{
    public class GalvivoTerminal : IStandIn
    {
        public string Name => "galvivo";
        public int DefaultPort => 33350;

        private const string Prefix = "/api/switchio/pay/v2/";

        private class Txn
        {
            public string Id;
            public string Op;
            public JsonObject Request;
            public int Polls;
            public JsonObject Result;
            public bool Confirmed;
        }

        private readonly ConcurrentDictionary<string, Txn> txns = new ConcurrentDictionary<string, Txn>();
        private int counter;
        private string secureString;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Serve(context), cancellationToken);

        private void Serve(HttpListenerContext context)
        {
            int status = 200;
            JsonNode reply;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var json = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject();
                string path = context.Request.Url.AbsolutePath;
                if (context.Request.HttpMethod != "POST" || !path.StartsWith(Prefix))
                    (status, reply) = (404, new JsonObject { ["message"] = "not found" });
                else
                    (status, reply) = Answer(path.Substring(Prefix.Length), json);
            }
            catch (Exception e)
            {
                (status, reply) = (400, new JsonObject { ["message"] = e.Message });
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, JsonNode) Answer(string op, JsonObject json)
        {
            string secure = Str(json["secureString"]);
            secureString ??= secure;
            if (secure != secureString)
                return (401, new JsonObject { ["message"] = "secure string mismatch" });
            Txn txn;
            switch (op)
            {
                case "status":
                    if (!txns.TryGetValue(Str(json["transactionId"]) ?? "", out txn)) return (404, new JsonObject { ["message"] = "unknown transaction" });
                    txn.Polls++;
                    bool finished = txn.Polls > 1 && !NeverFinishes(txn);
                    return (200, new JsonObject { ["transactionId"] = txn.Id, ["status"] = finished ? "Finished" : "InProgress" });
                case "result":
                    if (!txns.TryGetValue(Str(json["transactionId"]) ?? "", out txn)) return (404, new JsonObject { ["message"] = "unknown transaction" });
                    return (200, txn.Result ??= Result(txn));
                case "confirm":
                    if (!txns.TryGetValue(Str(json["transactionId"]) ?? "", out txn)) return (404, new JsonObject { ["message"] = "unknown transaction" });
                    txn.Confirmed = Bool(json["confirm"]) ?? false;
                    return (200, new JsonObject { ["transactionId"] = txn.Id, ["isConfirmed"] = txn.Confirmed });
                case "payment":
                case "refund":
                case "reverse":
                case "preauth":
                case "preauth/complete":
                case "preauth/increment":
                case "preauth/cancel":
                case "closing":
                    txn = new Txn { Id = "GV" + Interlocked.Increment(ref counter).ToString("000000", CultureInfo.InvariantCulture), Op = op, Request = json["request"] as JsonObject ?? new JsonObject() };
                    txns[txn.Id] = txn;
                    return (200, new JsonObject { ["transactionId"] = txn.Id, ["isStarted"] = true, ["status"] = "Started" });
                default:
                    return (404, new JsonObject { ["message"] = "unknown operation " + op });
            }
        }

        private static string Str(JsonNode node) => node == null ? null : node.GetValueKind() == System.Text.Json.JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        private static int? Int(JsonNode node) => node == null || node.GetValueKind() == System.Text.Json.JsonValueKind.Null ? (int?)null : node.GetValue<int>();
        private static bool? Bool(JsonNode node) => node == null ? (bool?)null : node.GetValue<bool>();

        private Txn Original(Txn txn)
        {
            txns.TryGetValue(Str(txn.Request["originalTransactionId"]) ?? "", out var original);
            return original;
        }

        private static int MinorOf(Txn txn, string field) => (int?)txn.Request[field] ?? 0;

        private bool NeverFinishes(Txn txn) => Amount(txn) % 100 == 99;

        private int Amount(Txn txn)
        {
            switch (txn.Op)
            {
                case "preauth/complete": return MinorOf(txn, "finalAmount");
                case "preauth/increment": return (Original(txn) == null ? 0 : Amount(Original(txn))) + MinorOf(txn, "incrementAmount");
                case "reverse":
                case "preauth/cancel": return Original(txn) == null ? 0 : Amount(Original(txn));
                default: return MinorOf(txn, "amount");
            }
        }

        private JsonObject Result(Txn txn)
        {
            var now = DateTime.Now.ToString("MMM dd, yyyy hh:mm:ss tt", CultureInfo.InvariantCulture);
            if (txn.Op == "closing")
            {
                var done = txns.Values.Where(t => t != txn && t.Result != null && Str(t.Result["responseCode"]) == "OK").ToList();
                int debits = done.Where(t => t.Op == "payment" || t.Op == "preauth/complete").Sum(Amount);
                int credits = done.Where(t => t.Op == "refund").Sum(Amount);
                foreach (var t in done) txns.TryRemove(t.Id, out _);
                return new JsonObject
                {
                    ["transactionId"] = txn.Id, ["responseCode"] = "OK", ["responseMessage"] = "Closing done",
                    ["transactionType"] = "CLOSING", ["dateTimeTerminal"] = now, ["dateTimeServer"] = now,
                    ["batchTotals"] = new JsonObject
                    {
                        ["adjsAmount"] = 0, ["adjsCount"] = 0, ["batchNumber"] = 1, ["shiftNumber"] = 1,
                        ["debitsAmount"] = debits, ["debitsCount"] = done.Count(t => t.Op == "payment" || t.Op == "preauth/complete"),
                        ["creditsAmount"] = credits, ["creditsCount"] = done.Count(t => t.Op == "refund")
                    }
                };
            }
            bool needsOriginal = txn.Op == "reverse" || txn.Op.StartsWith("preauth/");
            int amount = Amount(txn);
            bool declined = amount % 100 == 51 || (needsOriginal && Original(txn) == null);
            string type = txn.Op switch
            {
                "payment" => "SALE_ONLINE",
                "refund" => "RETURN_ONLINE",
                "preauth" => "PREAUTHORIZATION",
                "preauth/complete" => "PREAUTHORIZATION_COMPLETION",
                "preauth/increment" => "PREAUTHORIZATION_INCREMENT",
                _ => "UNDEFINED"
            };
            if (!declined && (txn.Op == "reverse" || txn.Op == "preauth/cancel"))
                Original(txn).Result["isReversed"] = true;
            return new JsonObject
            {
                ["transactionId"] = txn.Id, ["amount"] = amount,
                ["currency"] = Int(txn.Request["currencyCode"]) ?? Int(Original(txn)?.Request["currencyCode"]) ?? 978,
                ["responseCode"] = declined ? "DECLINED" : "OK",
                ["responseMessage"] = declined ? "Declined by issuer" : "Approved",
                ["authCode"] = declined ? "" : (100000 + amount % 900000).ToString(CultureInfo.InvariantCulture),
                ["pan"] = "************4242", ["expiration"] = "12/28", ["conto"] = "VISA", ["cardInputType"] = "CHIP",
                ["cvmTypeList"] = new JsonArray { "PIN_ONLINE" }, ["transactionType"] = type,
                ["invoiceNumber"] = Str(txn.Request["invoiceNumber"]) ?? "", ["sequenceNumber"] = txn.Id.Substring(2),
                ["dateTimeTerminal"] = now, ["dateTimeServer"] = now, ["isReversed"] = false,
                ["merchantIdIssuer"] = "M0001", ["terminalIdIssuer"] = "T0001", ["merchantIdAcquirer"] = "IM01", ["terminalIdAcquirer"] = "IT01"
            };
        }
    }
}
