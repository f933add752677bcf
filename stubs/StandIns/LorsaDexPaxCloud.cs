// Stand-in for the PAX cloud REST API that plugin 035 (LorsaDex PAX) drives. Sign-in under
// <auth>/api/login and <auth>/api/jwt/refresh (JSON, JWT bearer tokens; a new sign-in of the same
// user ends that user's earlier tokens, which then get 401), transactions under
// <api>/terminals/{guid}/transactions: POST starts one, GET .../{id}/state is Pending on the first
// poll and then final, GET .../{id} gives the details with receipts, PUT .../{id}/state?state=Reversing
// reverses it. Computed from the requests: amount, type, POS id, original transaction; amounts
// ending in 13 are declined, amounts ending in 99 stay Pending; errors come as {code, message} (126 unknown terminal, 176 original
// not found, 178 already reversed, 32 bad credentials).
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class LorsaDexPaxCloud : IStandIn
    {
        public string Name => "lorsadex-pax";
        public int DefaultPort => 8035;

        public const string TerminalGuid = "6f1c2d3e-0000-4000-8000-000000000035";
        public const string LoginId = "cashier";
        public const string Password = "secret";

        private class Txn
        {
            public int Id;
            public JsonObject Request;
            public string State;
            public int Polls;
        }

        private readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> refreshTokens = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<int, Txn> txns = new ConcurrentDictionary<int, Txn>();
        private int counter = 700;
        private int tokenCounter;

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Serve(context), cancellationToken);

        private void Serve(HttpListenerContext context)
        {
            int status;
            JsonNode reply;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                var json = string.IsNullOrWhiteSpace(body) ? new JsonObject() : JsonNode.Parse(body).AsObject();
                (status, reply) = Answer(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimEnd('/'),
                    context.Request.QueryString["state"], context.Request.Headers["Authorization"], json);
            }
            catch (Exception e)
            {
                (status, reply) = (400, Error(156, e.Message));
            }
            var bytes = Encoding.UTF8.GetBytes(reply.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JsonObject Error(int code, string message) => new JsonObject { ["code"] = code, ["message"] = message };

        private static string Str(JsonObject json, string name) =>
            json[name] == null || json[name].GetValueKind() == System.Text.Json.JsonValueKind.Null ? null : json[name].ToString();

        private (int, JsonNode) Answer(string method, string path, string state, string authorization, JsonObject json)
        {
            if (path.EndsWith("/api/login"))
            {
                if (Str(json, "loginId") != LoginId || Str(json, "password") != Password)
                    return (401, Error(32, "Invalid user credentials"));
                return (200, Issue(Str(json, "loginId")));
            }
            if (path.EndsWith("/api/jwt/refresh"))
            {
                if (!refreshTokens.TryGetValue(Str(json, "refreshToken") ?? "", out var user))
                    return (401, Error(108, "Not authenticated"));
                return (200, Issue(user));
            }
            string token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
            if (!tokens.ContainsKey(token))
                return (401, Error(108, "Not authenticated"));

            var parts = path.Split('/');
            int t = Array.IndexOf(parts, "terminals");
            if (t < 0 || t + 2 >= parts.Length || parts[t + 2] != "transactions")
                return (404, Error(200, "Unknown resource"));
            if (parts[t + 1] != TerminalGuid)
                return (404, Error(126, "No terminal configured"));
            var rest = parts.Skip(t + 3).ToArray();

            if (rest.Length == 0 && method == "POST")
                return Start(json);
            if (rest.Length == 0 || !int.TryParse(rest[0], out var id) || !txns.TryGetValue(id, out var txn))
                return (404, Error(176, "Original transaction not found"));
            if (rest.Length == 2 && rest[1] == "state" && method == "PUT")
            {
                if (state != "Reversing") return (400, Error(156, "Unknown state " + state));
                if (txn.State == "Reversed") return (400, Error(178, "Original transaction already voided"));
                txn.State = "Reversed";
                return (200, new JsonObject { ["transactionState"] = new JsonObject { ["state"] = txn.State } });
            }
            if (rest.Length == 2 && rest[1] == "state")
            {
                if (txn.State == "Pending" && ++txn.Polls > 1 && (int.Parse(Str(txn.Request, "totalAmount") ?? "0") % 100) != 99)
                    txn.State = (int.Parse(Str(txn.Request, "totalAmount") ?? "0") % 100) == 13 ? "Declined" : "Approved";
                return (200, new JsonObject
                {
                    ["transactionState"] = new JsonObject { ["state"] = txn.State },
                    ["waitingForConfirmation"] = false, ["code"] = 0, ["message"] = ""
                });
            }
            if (rest.Length == 1 && method == "GET")
                return (200, Details(txn));
            return (404, Error(200, "Unknown resource"));
        }

        private JsonObject Issue(string user)
        {
            foreach (var old in tokens.Where(p => p.Value == user).Select(p => p.Key).ToList())
                tokens.TryRemove(old, out _);
            int n = Interlocked.Increment(ref tokenCounter);
            string token = "jwt-" + n + "-" + Guid.NewGuid().ToString("N"), refresh = "refresh-" + n + "-" + Guid.NewGuid().ToString("N");
            tokens[token] = user;
            refreshTokens[refresh] = user;
            return new JsonObject { ["token"] = token, ["refreshToken"] = refresh };
        }

        private (int, JsonNode) Start(JsonObject json)
        {
            string type = Str(json, "transactionType");
            if (type != "payment" && type != "refund")
                return (400, Error(33, "Invalid transaction type"));
            string original = Str(json, "originalTransactionId");
            if (type == "refund" && original != null && original != "0" && !txns.ContainsKey(int.Parse(original)))
                return (400, Error(176, "Original transaction not found"));
            var txn = new Txn { Id = Interlocked.Increment(ref counter), Request = json, State = "Pending" };
            txns[txn.Id] = txn;
            return (200, new JsonObject { ["transactionDetails"] = new JsonObject { ["transactionId"] = txn.Id } });
        }

        private static JsonObject Details(Txn txn)
        {
            var r = txn.Request;
            string amount = Str(r, "totalAmount") ?? "0";
            string receipt = "PAX STAND-IN\n" + (Str(r, "transactionType") == "refund" ? "REFUND" : "SALE") + " " + amount + " " + Str(r, "currency")
                + "\nVISA ************1111\nTXN " + txn.Id + "\n" + txn.State.ToUpperInvariant();
            return new JsonObject
            {
                ["transactionDetails"] = new JsonObject
                {
                    ["transactionId"] = txn.Id, ["terminalGuid"] = TerminalGuid, ["posTransactionId"] = Str(r, "posTransactionId"),
                    ["cashierId"] = Str(r, "cashierId"), ["currency"] = Str(r, "currency"), ["promptTip"] = false,
                    ["totalAmount"] = int.Parse(amount), ["tipAmount"] = int.Parse(Str(r, "tipAmount") ?? "0"),
                    ["requestAmount"] = int.Parse(Str(r, "requestAmount") ?? amount), ["transactionType"] = Str(r, "transactionType"),
                    ["authCode"] = txn.State == "Declined" ? "" : (100000 + txn.Id).ToString(CultureInfo.InvariantCulture),
                    ["cardSchemeName"] = "VISA", ["cardMaskedNumber"] = "************1111", ["cardEntryMode"] = "Chip",
                    ["cardVerificationType"] = "PIN", ["cardAcceptorReceipt"] = "MERCHANT COPY\n" + receipt,
                    ["cardHolderReceipt"] = "CUSTOMER COPY\n" + receipt,
                    ["createDate"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture), ["state"] = txn.State
                },
                ["waitingForConfirmation"] = false, ["code"] = 0, ["message"] = ""
            };
        }
    }
}
