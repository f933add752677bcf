// Stand-in for the card terminal's local "PayServer" and its web API that part 012 (PayWorks) reaches, on
// one HTTP port on 127.0.0.1. WebSocket (any path): LOGIN_REQUEST (a merchant identifier and access token
// that are set, not "<...>" placeholders, log in and list the terminal), GET_DEVICES_REQUEST (the ping) and
// TRANSACTION_REQUEST (CHARGE, REFUND by amount, or REFUND of an earlier transaction by identifier): it
// sends a TRANSACTION_UPDATE, waits 1 s for an ABORT_REQUEST (30 s for a charge whose amount ends in .99: no
// card is presented until the POS aborts), then answers TRANSACTION_RESPONSE with the transaction and its
// receipts. A charge whose amount ends in .51 is declined; a refund of an unknown or already refunded
// transaction is refused. HTTP (needs the payworks-apiIdentifier Authorization header): GET /v2/transactions/
// (newest first), /v2/transactions/{id}, /v2/transactions/{id}/receipts/customer/{cur}.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class PayworksStandIn : IStandIn
    {
        public string Name => "payworks";
        public int DefaultPort => 8012;

        private sealed class Txn
        {
            public string Identifier, CustomIdentifier, Type, Status, Currency, Subject, Referenced, Created;
            public decimal Amount;
            public bool Refunded;
        }

        private readonly List<Txn> transactions = new List<Txn>();
        private int counter;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            using var stop = cancellationToken.Register(() => listener.Stop());
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var context = await listener.GetContextAsync();
                    _ = context.Request.IsWebSocketRequest ? ServeSocketAsync(context) : Task.Run(() => ServeHttp(context));
                }
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested) { }
            catch (HttpListenerException) { }
        }

        private static async Task<JsonObject> ReceiveAsync(WebSocket socket, CancellationToken token)
        {
            var buffer = new byte[8192];
            using var ms = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token);
                if (result.MessageType == WebSocketMessageType.Close) return null;
                ms.Write(buffer, 0, result.Count);
            } while (!result.EndOfMessage);
            return JsonNode.Parse(Encoding.UTF8.GetString(ms.ToArray())).AsObject();
        }

        private static Task SendAsync(WebSocket socket, JsonObject message) =>
            socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(message.ToJsonString())), WebSocketMessageType.Text, true, CancellationToken.None);

        private async Task ServeSocketAsync(HttpListenerContext context)
        {
            var socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            string device = null;
            Task<JsonObject> pending = null;
            try
            {
                while (true)
                {
                    var message = await (pending ?? ReceiveAsync(socket, CancellationToken.None));
                    pending = null;
                    if (message == null) break;
                    var tag = (string)message["tag"];
                    switch ((string)message["type"])
                    {
                        case "LOGIN_REQUEST":
                            var login = message["loginRequest"];
                            string merchant = (string)login?["merchantIdentifier"], token = (string)login?["accessToken"];
                            if (string.IsNullOrEmpty(merchant) || string.IsNullOrEmpty(token) || merchant.StartsWith("<") || token.StartsWith("<"))
                            {
                                await SendAsync(socket, new JsonObject { ["tag"] = tag, ["type"] = "LOGIN_RESPONSE", ["error"] = new JsonObject { ["type"] = "Authentication", ["message"] = "Merchant credentials were rejected", ["developerMessage"] = "unknown merchant or access token" } });
                                break;
                            }
                            device = "Miura M010 (" + merchant + ")";
                            await SendAsync(socket, new JsonObject { ["tag"] = tag, ["type"] = "LOGIN_RESPONSE", ["loginResponse"] = new JsonObject { ["devices"] = new JsonArray { new JsonObject { ["name"] = device } } } });
                            break;
                        case "GET_DEVICES_REQUEST":
                            await SendAsync(socket, new JsonObject { ["tag"] = tag, ["type"] = "GET_DEVICES_RESPONSE", ["getDevicesResponse"] = new JsonObject { ["devices"] = new JsonArray { new JsonObject { ["name"] = device ?? "Miura M010" } } } });
                            break;
                        case "TRANSACTION_REQUEST":
                            var p = message["transactionRequest"]?["parameters"];
                            await SendAsync(socket, new JsonObject { ["type"] = "TRANSACTION_UPDATE", ["information"] = new JsonArray { "Present card", "Amount " + (string)p?["currency"] + " " + p?["amount"] }, ["abortable"] = true });
                            // Waits for the card step, in which the POS may abort.
                            var next = ReceiveAsync(socket, CancellationToken.None);
                            var aborted = false;
                            var hold = (string)p?["kind"] == "CHARGE" && (((decimal?)p?["amount"] ?? 0m) * 100) % 100 == 99 ? 30000 : 1000;
                            if (await Task.WhenAny(next, Task.Delay(hold)) == next)
                            {
                                var m = await next;
                                if (m == null) return;
                                if ((string)m["type"] == "ABORT_REQUEST")
                                {
                                    aborted = true;
                                    await SendAsync(socket, new JsonObject { ["type"] = "ABORT_RESPONSE", ["aborted"] = true });
                                }
                            }
                            else
                                pending = next;
                            await SendAsync(socket, Complete(p?.AsObject() ?? new JsonObject(), aborted));
                            break;
                        case "ABORT_REQUEST":
                            await SendAsync(socket, new JsonObject { ["type"] = "ABORT_RESPONSE", ["aborted"] = false });
                            break;
                    }
                }
            }
            catch (Exception) { }
        }

        private JsonObject Complete(JsonObject p, bool aborted)
        {
            lock (transactions)
            {
                var kind = (string)p["kind"];
                var reference = (string)p["referencedTransactionIdentifier"];
                var txn = new Txn
                {
                    Identifier = "pw" + (++counter).ToString("D6") + Guid.NewGuid().ToString("N").Substring(0, 10),
                    CustomIdentifier = (string)p["customIdentifier"],
                    Type = kind,
                    Subject = (string)p["subject"],
                    Currency = (string)p["currency"],
                    Created = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)
                };
                if (!string.IsNullOrEmpty(reference))
                {
                    var original = transactions.Find(t => t.Identifier == reference && t.Type == "CHARGE" && t.Status == "APPROVED");
                    if (original == null || original.Refunded)
                        return new JsonObject { ["type"] = "TRANSACTION_RESPONSE", ["information"] = new JsonArray { "Refund refused" }, ["error"] = new JsonObject { ["type"] = "Transaction", ["message"] = original == null ? "Transaction " + reference + " not found" : "Transaction " + reference + " is already refunded" } };
                    txn.Amount = original.Amount;
                    txn.Currency = original.Currency;
                    txn.Referenced = reference;
                    if (!aborted) original.Refunded = true;
                }
                else
                    txn.Amount = (decimal?)p["amount"] ?? 0m;
                txn.Status = aborted ? "ABORTED" : kind == "CHARGE" && (txn.Amount * 100) % 100 == 51 ? "DECLINED" : "APPROVED";
                transactions.Add(txn);
                // The SDK reports an aborted transaction as a terminal-side error.
                var sdkStatus = txn.Status == "APPROVED" ? "Approved" : txn.Status == "DECLINED" ? "Declined" : "Error";
                return new JsonObject
                {
                    ["type"] = "TRANSACTION_RESPONSE",
                    ["information"] = new JsonArray { "Transaction " + txn.Status.ToLowerInvariant() },
                    ["transaction"] = new JsonObject
                    {
                        ["amount"] = txn.Amount,
                        ["currency"] = txn.Currency,
                        ["customIdentifier"] = txn.CustomIdentifier,
                        ["identifier"] = txn.Identifier,
                        ["status"] = sdkStatus,
                        ["mode"] = "Card",
                        ["paymentDetails"] = new JsonObject { ["maskedAccountNumber"] = "**** **** **** 0119", ["scheme"] = "Visa" },
                        ["merchantReceipt"] = SdkReceipt(txn, "Merchant receipt"),
                        ["customerReceipt"] = SdkReceipt(txn, "Customer receipt")
                    }
                };
            }
        }

        private static JsonObject Value(string label, string value) => new JsonObject { ["key"] = label.ToUpperInvariant().Replace(' ', '_'), ["label"] = label, ["value"] = value };

        private static string AmountText(Txn t) => t.Amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + t.Currency;

        private static JsonObject SdkReceipt(Txn t, string type) => new JsonObject
        {
            ["type"] = Value("Receipt", type),
            ["transactionType"] = Value("Transaction", t.Type == "CHARGE" ? "Sale" : "Refund"),
            ["amountAndCurrency"] = Value("Amount", AmountText(t)),
            ["statusText"] = Value("Status", t.Status),
            ["date"] = Value("Date", t.Created.Substring(0, 10)),
            ["time"] = Value("Time", t.Created.Substring(11, 8)),
            ["paymentDetails"] = new JsonArray { new JsonObject { ["label"] = "Visa", ["value"] = "**** 0119" } },
            ["clearingDetails"] = new JsonArray { new JsonObject { ["label"] = "TID", ["value"] = t.Identifier } },
            ["tipLineRequired"] = false,
            ["signatureLineRequired"] = false
        };

        private static JsonObject Datum(Txn t) => new JsonObject
        {
            ["identifier"] = t.Identifier,
            ["customIdentifier"] = t.CustomIdentifier,
            ["referencedTransactionIdentifier"] = t.Referenced,
            ["amount"] = t.Amount,
            ["currency"] = t.Currency,
            ["created"] = t.Created,
            ["status"] = t.Status,
            ["subject"] = t.Subject,
            ["type"] = t.Type,
            ["mode"] = "CARD",
            ["paymentDetails"] = new JsonObject { ["scheme"] = "VISA", ["maskedAccount"] = "476173******0119", ["customerVerification"] = new JsonObject { ["type"] = t.Type == "CHARGE" ? "ONLINE" : "NONE" } }
        };

        private static JsonObject Error(int code, string text) => new JsonObject
        {
            ["status"] = "error",
            ["error"] = new JsonObject { ["errorCode"] = code, ["errorOrigin"] = "API", ["errorDescription"] = text, ["errorDeveloperDescription"] = text }
        };

        private void ServeHttp(HttpListenerContext context)
        {
            int status = 200;
            JsonObject body;
            var auth = context.Request.Headers["Authorization"] ?? "";
            var parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            lock (transactions)
            {
                // Only the shape of the Authorization header is checked here, so any apiIdentifier
                // and apiSecretKey values pass; the real web API authenticates the credentials
                // themselves.
                if (!auth.StartsWith("payworks-apiIdentifier apiIdentifier=") || !auth.Contains(",apiSecretKey="))
                {
                    status = 401;
                    body = Error(401, "Missing or malformed API credentials");
                }
                else if (parts.Length == 2 && parts[0] == "v2" && parts[1] == "transactions")
                {
                    var list = new JsonArray();
                    foreach (var t in Enumerable.Reverse(transactions)) list.Add(Datum(t));
                    body = new JsonObject { ["status"] = "ok", ["data"] = list };
                }
                else if (parts.Length >= 3 && parts[0] == "v2" && parts[1] == "transactions")
                {
                    var t = transactions.Find(x => x.Identifier == parts[2]);
                    if (t == null)
                    {
                        status = 404;
                        body = Error(404, "Transaction " + parts[2] + " not found");
                    }
                    else if (parts.Length == 3)
                        body = new JsonObject { ["status"] = "ok", ["data"] = Datum(t) };
                    else if (parts.Length == 6 && parts[3] == "receipts" && parts[4] == "customer")
                        body = new JsonObject
                        {
                            ["status"] = "ok",
                            ["data"] = new JsonObject
                            {
                                ["receiptType"] = Value("Receipt", "Customer receipt"),
                                ["transactionType"] = Value("Transaction", t.Type == "CHARGE" ? "Sale" : "Refund"),
                                ["amountAndCurrency"] = Value("Amount", t.Amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + parts[5]),
                                ["statusText"] = Value("Status", t.Status),
                                ["date"] = Value("Date", t.Created.Substring(0, 10)),
                                ["time"] = Value("Time", t.Created.Substring(11, 8)),
                                ["identifier"] = Value("Transaction", t.Identifier),
                                ["paymentDetails"] = new JsonArray { Value("Visa", "**** 0119") },
                                ["clearingDetails"] = new JsonArray { Value("TID", t.Identifier) },
                                ["signatureLineRequired"] = false
                            }
                        };
                    else
                    {
                        status = 404;
                        body = Error(404, "Unknown route");
                    }
                }
                else
                {
                    status = 404;
                    body = Error(404, "Unknown route");
                }
            }
            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
