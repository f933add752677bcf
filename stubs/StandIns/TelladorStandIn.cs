// Stand-in for a Tellador payment terminal (part 039 through the cashier SDK 049/041/058). The SDK
// talks to the terminal over a serial line; here the terminal end listens on TCP 127.0.0.1 and a
// virtual serial pair (socat pty <-> tcp) joins the two. It reads one JSON request (no terminator: the
// object ends where its braces balance) and answers one JSON reply in a single write:
//   header.messageCode "purchase" with amount 0 is the SDK's connect probe: answered "terminal ready";
//   "payment" (or "purchase") is a card sale: approved, or declined when the amount's last two digits
//   (in piasters) are 51; "refund"/"voidRefund" refunds a sale named by body.transactionFCRN, up to
//   what is left of it; "void" voids it; "inquiry" looks a transaction up by FCRN or ORDER_ID.
//   A refund or void is kept under the orderId it names (a void naming none, under its sale's).
//   The raw text COMPORT_DISCONNECT_DEVICE is acknowledged.
// Status code 1 is success, as the SDK and the plugin read it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class TelladorStandIn : IStandIn
    {
        public string Name => "tellador";
        public int DefaultPort => 8039;

        private sealed class Txn
        {
            public string Fcrn, OrderId, Type, Currency;
            public double Amount, Refunded;
            public bool Voided;
            public string Pan, AuthId, Rrn, Timestamp, Btc;
        }

        private readonly List<Txn> transactions = new List<Txn>();
        private int counter;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using (cancellationToken.Register(() => listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    _ = Task.Run(() => Serve(client, cancellationToken));
                }
            }
        }

        private async Task Serve(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var pending = new StringBuilder();
                var buffer = new byte[4096];
                while (!cancellationToken.IsCancellationRequested)
                {
                    int read;
                    try
                    {
                        read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    if (read == 0) return;
                    pending.Append(Encoding.UTF8.GetString(buffer, 0, read));
                    string message;
                    while ((message = TakeMessage(pending)) != null)
                    {
                        var reply = Answer(message);
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                    }
                }
            }
        }

        /// <summary>Takes one whole message off the front of the buffer: a balanced JSON object or the disconnect text.</summary>
        private static string TakeMessage(StringBuilder pending)
        {
            var text = pending.ToString();
            const string disconnect = "COMPORT_DISCONNECT_DEVICE";
            var start = text.IndexOf('{');
            var disconnectAt = text.IndexOf(disconnect, StringComparison.Ordinal);
            if (disconnectAt >= 0 && (start < 0 || disconnectAt < start))
            {
                pending.Remove(0, disconnectAt + disconnect.Length);
                return disconnect;
            }
            if (start < 0) return null;
            int depth = 0;
            bool inString = false, escaped = false;
            for (int i = start; i < text.Length; i++)
            {
                char c = text[i];
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                    continue;
                }
                if (c == '"') inString = true;
                else if (c == '{') depth++;
                else if (c == '}' && --depth == 0)
                {
                    pending.Remove(0, i + 1);
                    return text.Substring(start, i + 1 - start);
                }
            }
            return null;
        }

        private string Answer(string message)
        {
            if (message == "COMPORT_DISCONNECT_DEVICE")
            {
                return Reply(null, 1, "Device disconnected", null).ToJsonString();
            }
            JsonNode request;
            try
            {
                request = JsonNode.Parse(message);
            }
            catch (Exception)
            {
                return Reply(null, 3, "Malformed request", null).ToJsonString();
            }
            var header = request?["header"];
            var body = request?["body"];
            var code = (string)header?["messageCode"] ?? "";
            // Every real request is signed and carries the encrypted password; an unsigned one is refused.
            if (body?["signature"] == null || string.IsNullOrEmpty((string)body["signature"]))
            {
                return Reply(header, 4, "Missing signature", null).ToJsonString();
            }
            lock (transactions)
            {
                switch (code)
                {
                    case "purchase":
                    case "payment":
                        return Sale(header, body).ToJsonString();
                    case "refund":
                    case "voidRefund":
                        return Refund(header, body).ToJsonString();
                    case "void":
                        return Void(header, body).ToJsonString();
                    case "inquiry":
                        return Inquiry(header, body).ToJsonString();
                    default:
                        return Reply(header, 2, $"Message code '{code}' not supported", null).ToJsonString();
                }
            }
        }

        private JsonObject Sale(JsonNode header, JsonNode body)
        {
            var amount = body?["amount"] == null ? 0 : (double)body["amount"];
            if (amount <= 0)
            {
                // The SDK's connect probe: a zero sale that the terminal answers without a transaction.
                return Reply(header, 1, "Terminal ready", null);
            }
            var cents = (long)Math.Round(amount * 100);
            var txn = NewTxn("Sale", amount, (string)body["currency"], (string)body["orderId"]);
            if (body["btc"] != null) txn.Btc = body["btc"].ToString();
            if (cents % 100 == 51)
            {
                return Reply(header, 0, "Declined by issuer", Body(txn));
            }
            transactions.Add(txn);
            return Reply(header, 1, "Approved", Body(txn));
        }

        private JsonObject Refund(JsonNode header, JsonNode body)
        {
            var original = Find((string)body?["transactionFCRN"], null);
            if (original == null || original.Type != "Sale")
            {
                return Reply(header, 5, "Original transaction not found", null);
            }
            var amount = body["amount"] == null ? original.Amount - original.Refunded : (double)body["amount"];
            if (original.Voided || amount <= 0 || amount > original.Amount - original.Refunded + 0.001)
            {
                return Reply(header, 6, "Refund amount exceeds the sale", null);
            }
            original.Refunded += amount;
            var txn = NewTxn("Refund", amount, original.Currency, (string)body["orderId"]);
            txn.Pan = original.Pan;
            transactions.Add(txn);
            return Reply(header, 1, "Refunded", Body(txn));
        }

        private JsonObject Void(JsonNode header, JsonNode body)
        {
            var original = Find((string)body?["transactionFCRN"], null);
            if (original == null || original.Type != "Sale")
            {
                return Reply(header, 5, "Original transaction not found", null);
            }
            if (original.Voided || original.Refunded > 0)
            {
                return Reply(header, 7, "Transaction cannot be voided", null);
            }
            original.Voided = true;
            var txn = NewTxn("Void", original.Amount, original.Currency, (string)body["orderId"] ?? original.OrderId);
            txn.Pan = original.Pan;
            transactions.Add(txn);
            return Reply(header, 1, "Voided", Body(txn));
        }

        private JsonObject Inquiry(JsonNode header, JsonNode body)
        {
            var idType = (string)body?["idType"];
            var id = (string)body?["transactionId"];
            var txn = idType == "ORDER_ID" ? Find(null, id) : Find(id, null);
            if (txn == null)
            {
                return Reply(header, 5, "Transaction not found", null);
            }
            return Reply(header, 1, "Transaction found", Body(txn));
        }

        private Txn Find(string fcrn, string orderId)
        {
            for (int i = transactions.Count - 1; i >= 0; i--)
            {
                var t = transactions[i];
                if (fcrn != null && t.Fcrn == fcrn) return t;
                if (orderId != null && t.OrderId == orderId) return t;
            }
            return null;
        }

        private Txn NewTxn(string type, double amount, string currency, string orderId)
        {
            var n = Interlocked.Increment(ref counter);
            var now = DateTime.Now;
            // The card "read" is derived from the amount and the sequence, so each sale has its own PAN tail.
            var panTail = ((long)Math.Round(amount * 100) * 7 + n * 131) % 10000;
            return new Txn
            {
                Fcrn = now.ToString("yyMMdd", CultureInfo.InvariantCulture) + n.ToString("D6"),
                OrderId = orderId,
                Type = type,
                Amount = amount,
                Currency = string.IsNullOrEmpty(currency) ? "EGP" : currency.ToUpperInvariant(),
                Pan = "512345******" + panTail.ToString("D4"),
                AuthId = (n * 7919 % 1000000).ToString("D6"),
                Rrn = now.ToString("yyMMddHH", CultureInfo.InvariantCulture) + n.ToString("D4"),
                Timestamp = now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture)
            };
        }

        private static JsonObject Body(Txn txn)
        {
            return new JsonObject
            {
                // The business transaction code: the one the request named, else the terminal's own per type.
                ["btc"] = txn.Btc ?? (txn.Type == "Sale" ? "101" : txn.Type == "Refund" ? "102" : "103"),
                ["telladorReference"] = txn.Fcrn,
                ["amount"] = txn.Amount,
                ["currency"] = txn.Currency,
                ["paymentOption"] = "MasterCard",
                ["transactionType"] = txn.Type,
                ["printReceipt"] = false,
                // Not a bnpl payment: the terminal sends the bnpl block as null.
                ["bnplInfo"] = null,
                ["receiptInfo"] = new JsonObject
                {
                    ["authId"] = txn.AuthId,
                    ["receiptNumber"] = txn.Fcrn.Substring(txn.Fcrn.Length - 6),
                    ["rrn"] = txn.Rrn,
                    ["merchantId"] = "000000039001",
                    ["terminalId"] = "39000001",
                    ["pinMode"] = "Online",
                    ["transactionType"] = txn.Type,
                    ["cardInfo"] = new JsonObject
                    {
                        ["cardAcctId"] = txn.Pan,
                        ["cardScheme"] = "MasterCard",
                        ["appID"] = "A0000000041010",
                        ["appName"] = "MASTERCARD"
                    }
                }
            };
        }

        private static JsonObject Reply(JsonNode requestHeader, long statusCode, string statusDesc, JsonObject body)
        {
            var reply = new JsonObject
            {
                ["header"] = new JsonObject
                {
                    ["requestUuid"] = (string)requestHeader?["requestUuid"],
                    ["messageCode"] = (string)requestHeader?["messageCode"],
                    ["userName"] = (string)requestHeader?["username"],
                    ["serverTimestamp"] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture),
                    ["type"] = "MCC",
                    ["status"] = new JsonObject { ["statusCode"] = statusCode, ["statusDesc"] = statusDesc }
                }
            };
            reply["body"] = body ?? new JsonObject();
            return reply;
        }
    }
}
