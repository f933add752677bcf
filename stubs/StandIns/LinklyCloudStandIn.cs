// Stand-in for the Linkly cloud auth and transaction APIs (051): HTTP/JSON on 127.0.0.1, paths
// matched by their end so the auth and transaction base URLs can both point here. Pairing with a
// username, password and a numeric pair code gives a secret that any instance can check (an HMAC of
// the username); the secret buys a bearer token valid for this instance only (so a restarted
// stand-in answers 401 to an old token). Transactions are computed from the request: purchases
// ending in 13 cents are declined, ending in 77 are answered 202 first (the result then comes from
// GET on the session), a tip of 10 % is added when tipping is enabled, and each session keeps its
// last transaction; settlement P totals the day, S totals and closes it; a reprint must name a known
// transaction reference.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    /// <summary>
    /// This stub keeps tokens, each session's last response and the day's approved transactions
    /// only in memory behind one lock, so a restart loses sessions and settlement totals as well as
    /// tokens, whereas the hosted service keeps them on its side.
    /// </summary>
    public class LinklyCloudStandIn : IStandIn
    {
        public string Name => "linklycloud";

        public int DefaultPort => 8760;

        private static readonly byte[] SecretKey = Encoding.ASCII.GetBytes("linkly-stand-in");

        private readonly object _sync = new object();
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly Dictionary<string, JsonObject> _sessions = new Dictionary<string, JsonObject>();
        private readonly List<JsonObject> _day = new List<JsonObject>();
        private int _stan;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Handle(context), cancellationToken);

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            try
            {
                var json = string.IsNullOrWhiteSpace(body) ? null : JsonNode.Parse(body) as JsonObject;
                lock (_sync)
                {
                    if (request.HttpMethod == "POST" && path.EndsWith("/pairing/cloudpos"))
                    {
                        var user = (string)json?["username"];
                        var code = (string)json?["paircode"];
                        // Only presence is checked here, plus digits in the pair code: any
                        // password and any pair code give the same secret for a username, while
                        // the real pairing service rejects credentials that do not match an
                        // account.
                        if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty((string)json?["password"]) || string.IsNullOrEmpty(code) || !code.All(char.IsDigit))
                            Reply(context, 401, new JsonObject { ["message"] = "Invalid pairing" });
                        else
                            Reply(context, 200, new JsonObject { ["secret"] = Secret(user) });
                        return;
                    }
                    if (request.HttpMethod == "POST" && path.EndsWith("/tokens/cloudpos"))
                    {
                        var secret = (string)json?["secret"];
                        var user = secret?.Split(':')[0];
                        if (secret == null || !secret.Contains(':') || Secret(user) != secret || string.IsNullOrEmpty((string)json?["posId"]))
                        {
                            Reply(context, 401, new JsonObject { ["message"] = "Invalid secret" });
                            return;
                        }
                        var token = Guid.NewGuid().ToString("N");
                        _tokens.Add(token);
                        // The token is never removed from the set, so the 600-second expiry
                        // reported here is not enforced, unlike the hosted API, whose tokens stop
                        // working once they expire.
                        Reply(context, 200, new JsonObject { ["token"] = token, ["expirySeconds"] = "600" });
                        return;
                    }
                    var auth = request.Headers["Authorization"];
                    if (auth == null || !auth.StartsWith("Bearer ") || !_tokens.Contains(auth.Substring(7)))
                    {
                        Reply(context, 401, new JsonObject { ["message"] = "Unauthorized" });
                        return;
                    }
                    var parts = path.Split('/');
                    var sessionIndex = Array.IndexOf(parts, "sessions");
                    if (sessionIndex < 0 || sessionIndex + 2 >= parts.Length)
                    {
                        Reply(context, 404, new JsonObject { ["message"] = "Not found" });
                        return;
                    }
                    var sessionId = parts[sessionIndex + 1];
                    var action = parts[sessionIndex + 2];
                    var req = json?["Request"] as JsonObject;
                    if (action == "transaction" && request.HttpMethod == "GET")
                    {
                        if (_sessions.TryGetValue(sessionId, out var last))
                            Reply(context, 200, (JsonObject)last.DeepClone());
                        else
                            Reply(context, 404, new JsonObject { ["message"] = "No transaction for this session" });
                    }
                    else if (action == "transaction" && request.HttpMethod == "POST" && req != null)
                    {
                        var response = Transaction(sessionId, req);
                        _sessions[sessionId] = response;
                        var slow = (Int(req["AmtPurchase"])) % 100 == 77;
                        Reply(context, slow ? 202 : 200, slow ? new JsonObject { ["SessionId"] = sessionId } : (JsonObject)response.DeepClone());
                    }
                    else if (action == "settlement" && request.HttpMethod == "POST" && req != null)
                    {
                        Reply(context, 200, Settlement(sessionId, req));
                    }
                    else if (action == "reprintreceipt" && request.HttpMethod == "POST" && req != null)
                    {
                        var reference = (string)req["OriginalTxnRef"];
                        var found = string.IsNullOrEmpty(reference) ? _day.LastOrDefault() : _day.LastOrDefault(t => (string)t["Response"]["TxnRef"] == reference);
                        if (found == null)
                        {
                            Reply(context, 404, new JsonObject { ["message"] = "Transaction not found" });
                            return;
                        }
                        var text = found["Response"]["Receipts"].AsArray().Last()["ReceiptText"].DeepClone();
                        Reply(context, 200, new JsonObject
                        {
                            ["SessionId"] = sessionId,
                            ["ResponseType"] = "reprintreceipt",
                            ["Response"] = new JsonObject { ["Merchant"] = (string)req["Merchant"], ["ReceiptText"] = text, ["Success"] = "true", ["ResponseCode"] = "00", ["ResponseText"] = "REPRINTED" },
                        });
                    }
                    else
                    {
                        Reply(context, 404, new JsonObject { ["message"] = "Not found" });
                    }
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, new JsonObject { ["message"] = ex.Message });
            }
        }

        private JsonObject Transaction(string sessionId, JsonObject req)
        {
            var type = (string)req["TxnType"];
            var purchase = Int(req["AmtPurchase"]);
            var cash = Int(req["AmtCash"]);
            var currency = (string)req["CurrencyCode"] ?? "AUD";
            var approved = (type == "P" || type == "R") && purchase > 0 && purchase % 100 != 13;
            var tip = approved && type == "P" && string.Equals(req["EnableTip"]?.ToString(), "true", StringComparison.OrdinalIgnoreCase) ? purchase / 10 : 0;
            var stan = ++_stan;
            var reference = (string)req["TxnRef"];
            // Card details are made up in this stub (VISA, expiry 1228, a PAN whose last four
            // digits come from the reference's hash) rather than read from a presented card as on
            // the real service.
            var pan = "492181......" + (Math.Abs((reference ?? "").GetHashCode()) % 10000).ToString("D4");
            var lines = new[] { type == "R" ? "REFUND" : "PURCHASE", pan, $"{currency} {(purchase + tip + cash) / 100m:0.00}", approved ? "APPROVED" : "DECLINED" };
            var response = new JsonObject
            {
                ["SessionId"] = sessionId,
                ["ResponseType"] = "transaction",
                ["Response"] = new JsonObject
                {
                    ["TxnType"] = type,
                    ["Merchant"] = (string)req["Merchant"],
                    ["CardType"] = "VISA",
                    ["CardName"] = "05",
                    ["RRN"] = DateTime.UtcNow.ToString("yyMMdd") + stan.ToString("D6"),
                    ["DateSettlement"] = DateTime.Now.ToString("ddMMyyyy"),
                    ["AmtCash"] = approved ? cash : 0,
                    ["AmtPurchase"] = purchase,
                    ["AmtTip"] = tip,
                    ["AuthCode"] = approved ? ((stan * 7919) % 0x1000000).ToString("X6") : "",
                    ["TxnRef"] = reference,
                    ["Pan"] = pan,
                    ["DateExpiry"] = "1228",
                    ["TxnFlags"] = new JsonObject
                    {
                        ["Offline"] = "0", ["ReceiptPrinted"] = "0", ["CardEntry"] = "S", ["CommsMethod"] = "0",
                        ["Currency"] = currency == "AUD" ? "0" : "1", ["CurrencyCode"] = currency,
                    },
                    ["Success"] = approved,
                    ["ResponseCode"] = approved ? "00" : "TM",
                    ["ResponseText"] = approved ? "APPROVED" : "DECLINED",
                    ["Date"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                    ["Catid"] = "12345678",
                    ["Caid"] = "0123456789",
                    ["Stan"] = stan,
                    ["PurchaseAnalysisData"] = new JsonObject { ["RFN"] = (string)req["PurchaseAnalysisData"]?["RFN"], ["SUR"] = 0, ["AMT"] = purchase + tip + cash },
                    ["Receipts"] = new JsonArray(
                        new JsonObject { ["Type"] = "C", ["ReceiptText"] = new JsonArray(lines.Append("CUSTOMER COPY").Select(l => (JsonNode)l).ToArray()) },
                        new JsonObject { ["Type"] = "M", ["ReceiptText"] = new JsonArray(lines.Append("MERCHANT COPY").Select(l => (JsonNode)l).ToArray()) }),
                },
            };
            if (approved)
                _day.Add(response);
            return response;
        }

        private JsonObject Settlement(string sessionId, JsonObject req)
        {
            var type = (string)req["SettlementType"];
            var purchases = _day.Where(t => (string)t["Response"]["TxnType"] == "P").ToList();
            var refunds = _day.Where(t => (string)t["Response"]["TxnType"] == "R").ToList();
            int Total(List<JsonObject> list) => list.Sum(t => (int)t["Response"]["AmtPurchase"] + (int)t["Response"]["AmtTip"] + (int)t["Response"]["AmtCash"]);
            var title = type == "S" ? "SETTLEMENT" : "PRE-SETTLEMENT";
            var ok = type == "S" || type == "P";
            var data = ok ? $"{title} PURCHASES {purchases.Count} {Total(purchases) / 100m:0.00} REFUNDS {refunds.Count} {Total(refunds) / 100m:0.00}" : "";
            if (type == "S")
                _day.Clear();
            return new JsonObject
            {
                ["SessionId"] = sessionId,
                ["ResponseType"] = "settlement",
                ["Response"] = new JsonObject { ["Merchant"] = (string)req["Merchant"], ["SettlementData"] = data, ["Success"] = ok, ["ResponseCode"] = ok ? "00" : "N2", ["ResponseText"] = ok ? "APPROVED" : "INVALID SETTLEMENT TYPE" },
            };
        }

        /// <summary>A number sent as a JSON number or as text.</summary>
        private static int Int(JsonNode node) => node == null ? 0 : int.Parse(node.ToString(), CultureInfo.InvariantCulture);

        private static string Secret(string user)
        {
            using var hmac = new HMACSHA256(SecretKey);
            return user + ":" + Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(user ?? "")));
        }

        private static void Reply(HttpListenerContext context, int status, JsonObject body)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
