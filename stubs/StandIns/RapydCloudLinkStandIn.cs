// Stand-in for the Rapyd CloudLink polling API (050): HTTP/JSON on 127.0.0.1, every call needing
// an x-api-key header. A terminal is registered by serial number and then has a device token;
// sale, refund, void and pre-auth requests are accepted (202) for a known device token (else
// answered 200 with a problem body) and
// answered through GET poll/terminalresponse/{pollId}: TERMINAL_BUSY on the first poll, then the
// result computed from the request (amounts ending in 13 are declined, amounts ending in 99 wait
// for a card that never comes until cancelled or their time to live runs out, a void must name
// the uti of an approved sale not voided yet). Paths are matched by their end, so any base path works.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class RapydCloudLinkStandIn : IStandIn
    {
        public string Name => "rapydcloudlink";

        public int DefaultPort => 8750;

        private const string Currency = "GBP";

        private class Transaction
        {
            public string Kind;
            public string PollId;
            public string CorrelationId;
            public string Uti;
            public long Amount;
            public int Polls;
            public bool WaitsForCard;
            public bool Cancelled;
            public bool Voided;
            public DateTime Expires;
            public JsonObject Final;
        }

        private readonly object _sync = new object();
        private readonly Dictionary<string, string> _tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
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
                if (string.IsNullOrEmpty(request.Headers["x-api-key"]))
                {
                    Reply(context, 401, Problem(401, "Unauthorized", "Missing x-api-key"));
                    return;
                }
                var json = Parse(body);
                lock (_sync)
                {
                    if (request.HttpMethod == "POST" && path.EndsWith("/poll/register"))
                    {
                        var serial = (string)json?["serialNumber"];
                        if (string.IsNullOrEmpty(serial)) { Reply(context, 400, Problem(400, "Bad Request", "serialNumber missing")); return; }
                        _tokens[serial] = "dev-" + Hash(serial).ToString("x8");
                        Reply(context, 200, new JsonObject());
                    }
                    else if (request.HttpMethod == "GET" && path.Contains("/poll/devicetoken/"))
                    {
                        var serial = path.Substring(path.LastIndexOf('/') + 1);
                        if (_tokens.TryGetValue(serial, out var token))
                            Reply(context, 200, new JsonObject { ["deviceToken"] = token });
                        else
                            Reply(context, 404, Problem(404, "Not Found", "Device not registered"));
                    }
                    else if (request.HttpMethod == "GET" && path.Contains("/poll/terminalresponse/"))
                    {
                        var pollId = path.Substring(path.LastIndexOf('/') + 1);
                        if (!_transactions.TryGetValue(pollId, out var transaction))
                            Reply(context, 404, Problem(404, "Not Found", "Unknown pollId"));
                        else
                            Reply(context, 200, Poll(transaction));
                    }
                    else if (request.HttpMethod == "POST" && path.EndsWith("/poll/cancel"))
                    {
                        var transaction = _transactions.Values.FirstOrDefault(t => t.CorrelationId == (string)json?["correlationId"] && t.Final == null);
                        if (transaction == null)
                        {
                            Reply(context, 400, Problem(400, "Bad Request", "No transaction in progress"));
                            return;
                        }
                        transaction.Cancelled = true;
                        Reply(context, 200, new JsonObject());
                    }
                    else if (request.HttpMethod == "POST" && new[] { "sale", "refund", "void", "preauth" }.Any(k => path.EndsWith("/poll/" + k)))
                    {
                        Start(context, path.Substring(path.LastIndexOf('/') + 1), json);
                    }
                    else
                    {
                        Reply(context, 404, Problem(404, "Not Found", path));
                    }
                }
            }
            catch (Exception ex)
            {
                Reply(context, 500, Problem(500, "Internal Server Error", ex.Message));
            }
        }

        private void Start(HttpListenerContext context, string kind, JsonObject json)
        {
            var token = (string)json?["deviceToken"];
            if (string.IsNullOrEmpty(token) || !_tokens.ContainsValue(token))
            {
                // Taken but not accepted: 200 with the problem, as against 202 for an accepted request.
                Reply(context, 200, Problem(400, "Bad Request", "DeviceID not registered"));
                return;
            }
            var pollId = (string)json["pollId"];
            if (string.IsNullOrEmpty(pollId) || !long.TryParse((string)json["amount"], out var amount) || amount <= 0)
            {
                Reply(context, 400, Problem(400, "Bad Request", "pollId and a positive amount are required"));
                return;
            }
            var ttl = (int?)json["timeToLive"] ?? 60;
            _transactions[pollId] = new Transaction
            {
                Kind = kind,
                PollId = pollId,
                CorrelationId = (string)json["correlationId"],
                Uti = kind == "void" ? (string)json["uti"] : Guid.NewGuid().ToString("N"),
                Amount = amount,
                WaitsForCard = amount % 100 == 99,
                Expires = DateTime.UtcNow.AddSeconds(ttl),
            };
            Reply(context, 202, new JsonObject { ["pollId"] = pollId });
        }

        private JsonObject Poll(Transaction transaction)
        {
            transaction.Polls++;
            if (transaction.Final == null)
            {
                if (transaction.Cancelled)
                    transaction.Final = new JsonObject { ["eventType"] = "SALE_CANCELLED", ["correlationId"] = transaction.CorrelationId, ["terminalResponse"] = new JsonObject { ["transCancelled"] = "true" } };
                else if (transaction.WaitsForCard && DateTime.UtcNow > transaction.Expires)
                    transaction.Final = Event("TERMINAL_ERROR", transaction, Response(transaction, "Declined", "Timed out waiting for card"));
                else if (transaction.Polls == 1 || transaction.WaitsForCard)
                    return new JsonObject { ["eventType"] = "TERMINAL_BUSY", ["correlationId"] = transaction.CorrelationId };
                else
                    transaction.Final = Complete(transaction);
            }
            return (JsonObject)transaction.Final.DeepClone();
        }

        private JsonObject Complete(Transaction transaction)
        {
            if (transaction.Kind == "void")
            {
                var original = _transactions.Values.FirstOrDefault(t => t.Kind == "sale" && t.Uti == transaction.Uti && t.Final?["eventType"]?.ToString() == "SALE_COMPLETED"
                    && (string)t.Final["terminalResponse"]["result"] == "Approved");
                if (original == null || original.Voided)
                    return Event("TERMINAL_ERROR", transaction, Response(transaction, "Declined", original == null ? "Original transaction not found" : "Transaction already voided"));
                original.Voided = true;
                return Event("SALE_VOIDED", transaction, Response(original, "Voided", null));
            }
            // Approval depends only on the amount's last two digits, so any amount ending in 13 is
            // declined. A real terminal gets this decision from the card issuer.
            var declined = transaction.Amount % 100 == 13;
            return Event("SALE_COMPLETED", transaction, Response(transaction, declined ? "Declined" : "Approved", null));
        }

        private JsonObject Event(string eventType, Transaction transaction, JsonObject terminalResponse)
        {
            return new JsonObject { ["eventType"] = eventType, ["correlationId"] = transaction.CorrelationId, ["terminalResponse"] = terminalResponse };
        }

        private JsonObject Response(Transaction transaction, string result, string error)
        {
            var stan = (++_stan).ToString("D6");
            var approved = result == "Approved" || result == "Voided";
            var pan = "************" + (Hash(transaction.Uti ?? "") % 10000).ToString("D4");
            var amount = (transaction.Amount / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            string Receipt(string copy) => $"[[RAPYD,5,C,B],[{transaction.Kind.ToUpperInvariant()},1,L,N],[{pan},1,L,N],[{Currency} {amount},1,R,B],[{result.ToUpperInvariant()},1,C,B],[{copy},1,C,N]]";
            // The terminal and merchant ids are fixed, card type is always VISA, and the PAN tail
            // comes from a hash of the uti rather than a card read. A real terminal reports its
            // own configured ids and the card presented.
            return new JsonObject
            {
                ["result"] = result,
                ["responseCode"] = approved ? "00" : "05",
                ["amount"] = transaction.Amount.ToString(CultureInfo.InvariantCulture),
                ["tipAmount"] = "0",
                ["cardPan"] = pan,
                ["cardType"] = "VISA",
                ["authorizationCode"] = approved ? (Hash(transaction.PollId) % 1000000).ToString("D6") : "",
                ["stan"] = stan,
                ["uti"] = transaction.Uti,
                ["terminalId"] = "T0001",
                ["merchantId"] = "M0001",
                ["retrievalReferenceNumber"] = DateTime.UtcNow.ToString("yyMMdd") + stan,
                ["dateTime"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                ["currencyCode"] = Currency,
                ["cardholderReceipt"] = Receipt("CARDHOLDER COPY"),
                ["merchantReceipt"] = Receipt("MERCHANT COPY"),
                ["isSignature"] = "false",
                ["transCancelled"] = "false",
                ["errorMessage"] = error,
            };
        }

        private static JsonObject Problem(int status, string title, string detail) => new JsonObject
        {
            ["type"] = "https://tools.ietf.org/html/rfc7231",
            ["title"] = title,
            ["status"] = status,
            ["detail"] = detail,
            ["traceId"] = Guid.NewGuid().ToString("N"),
        };

        /// <summary>The body as a JSON object; a body sent as a JSON string holding the object is unwrapped.</summary>
        private static JsonObject Parse(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return null;
            var node = JsonNode.Parse(body);
            if (node is JsonValue value && value.TryGetValue<string>(out var inner))
                node = JsonNode.Parse(inner);
            return node as JsonObject;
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

        private static int Hash(string text)
        {
            int hash = 17;
            foreach (var c in text ?? "")
                hash = unchecked(hash * 31 + c) & 0x7fffffff;
            return hash;
        }
    }
}
