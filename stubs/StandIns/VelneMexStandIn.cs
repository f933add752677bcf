// Stand-in for the VelneMex iPP terminal (parts 008/028): JSON over TCP, one object per line each
// way, as the switch's RequestBuilder sends and its ResponseBuilder reads. Answers are computed
// from the request: amounts echoed, status from the amount's cents (.51 declined, .77 asks for a
// signature check, .88 asks for a voice authorisation code), a reversal undoes the last approved
// purchase, gift cards keep their balance.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class VelneMexStandIn : IStandIn
    {
        public string Name => "velnemex";
        public int DefaultPort => 5188;

        private readonly object gate = new object();
        private int sequence;
        private JsonObject lastFinal;
        private JsonObject lastApprovedPurchase;
        private long giftCardBalance;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var client = await listener.AcceptTcpClientAsync(cancellationToken);
                    _ = Task.Run(() => ServeAsync(client, cancellationToken));
                }
            }
            catch (OperationCanceledException) { }
            finally { listener.Stop(); }
        }

        private async Task ServeAsync(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, new UTF8Encoding(false));
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                try
                {
                    string line;
                    while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
                    {
                        if (line.Trim().Length == 0) continue;
                        await HandleAsync(JsonNode.Parse(line).AsObject(), reader, writer, cancellationToken);
                    }
                }
                catch (IOException) { }
                catch (OperationCanceledException) { }
            }
        }

        private async Task HandleAsync(JsonObject request, StreamReader reader, StreamWriter writer, CancellationToken ct)
        {
            string type = (string)request["message_type"];
            switch (type)
            {
                case "ping_server":
                    await Send(writer, new JsonObject { ["version"] = 1, ["message_type"] = "connection_success" });
                    return;
                case "get_properties":
                    await Send(writer, new JsonObject
                    {
                        ["version"] = 1,
                        ["message_type"] = "ok",
                        ["data"] = new JsonObject
                        {
                            ["currency_code"] = "EUR",
                            ["merchant_id"] = "100200300",
                            ["model"] = "iPP350",
                            ["serial"] = "SN" + Environment.ProcessId,
                            ["software_version_name"] = "1.0.0",
                            ["terminal_id"] = "T0001"
                        }
                    });
                    return;
                case "tms_update":
                    await Send(writer, new JsonObject { ["version"] = 1, ["message_type"] = "ok", ["data"] = new JsonObject { ["event_text"] = "TMS update done" } });
                    return;
                case "get_last_transaction":
                    JsonObject last;
                    lock (gate) last = lastFinal;
                    await Send(writer, last != null ? (JsonObject)last.DeepClone()
                        : Final(false, "8", new JsonObject(), "NO TRANSACTION"));
                    return;
                case "init_transaction":
                    await TransactionAsync(request["data"]?.AsObject() ?? new JsonObject(), reader, writer, ct);
                    return;
                default:
                    await Send(writer, new JsonObject { ["version"] = 1, ["message_type"] = "not_ok", ["data"] = new JsonObject { ["transaction_status"] = "9" }, ["receipt"] = new JsonObject { ["trx_status_merchant"] = "UNKNOWN MESSAGE " + type } });
                    return;
            }
        }

        private async Task TransactionAsync(JsonObject data, StreamReader reader, StreamWriter writer, CancellationToken ct)
        {
            string transactionType = (string)data["transaction_type"];
            long amount = data["amount_authorized"] != null ? (long)data["amount_authorized"] : 0;
            var echo = new JsonObject { ["transaction_type"] = transactionType };
            foreach (var key in new[] { "amount_authorized", "amount_other", "amount_surcharge", "tip_amount", "vat_amount", "posref" })
                if (data[key] != null) echo[key] = data[key].ToString();

            await Send(writer, Event("Present card"));

            switch (transactionType)
            {
                case "activate":
                case "deposit":
                case "balance":
                case "void_activate":
                    await Send(writer, GiftCard(transactionType, amount));
                    return;
                case "reversal":
                {
                    JsonObject original;
                    lock (gate) { original = lastApprovedPurchase; lastApprovedPurchase = null; }
                    JsonObject reply;
                    if (original == null)
                        reply = Final(false, "5", echo, "NO TRANSACTION TO REVERSE");
                    else
                    {
                        var d = original["data"].AsObject();
                        foreach (var key in new[] { "amount_authorized", "amount_other", "amount_surcharge", "tip_amount", "vat_amount", "posref" })
                            if (d[key] != null) echo[key] = d[key].ToString();
                        reply = Final(true, "0", echo, "REVERSED");
                    }
                    await Finish(writer, reply, false);
                    return;
                }
            }

            if (amount <= 0)
            {
                await Finish(writer, Final(false, "5", echo, "INVALID AMOUNT"), false);
                return;
            }
            long cents = amount % 100;
            if (cents == 51)
            {
                await Finish(writer, Final(false, "5", echo, "DECLINED"), false);
                return;
            }
            if (cents == 77)
            {
                echo["id_method"] = "signature";
                var prompt = new JsonObject { ["version"] = 1, ["message_type"] = "intermediate_response", ["data"] = (JsonObject)echo.DeepClone(), ["receipt"] = new JsonObject { ["text_merchant"] = "SIGNATURE: ____________" } };
                await Send(writer, prompt);
                var answer = JsonNode.Parse(await reader.ReadLineAsync(ct) ?? "{}").AsObject();
                bool accepted = (string)answer["message_type"] == "proceed";
                await Finish(writer, accepted ? Final(true, "0", echo, "APPROVED") : Final(false, "3", echo, "SIGNATURE REJECTED"), accepted && IsPurchase(transactionType));
                return;
            }
            if (cents == 88)
            {
                await Send(writer, new JsonObject { ["version"] = 1, ["message_type"] = "get_auth_code", ["data"] = new JsonObject { ["phone_number"] = "0800" + (amount % 10000).ToString("0000") } });
                var answer = JsonNode.Parse(await reader.ReadLineAsync(ct) ?? "{}").AsObject();
                string code = (string)answer["data"]?["authorization_code"];
                bool given = (string)answer["message_type"] == "auth_code" && !string.IsNullOrEmpty(code);
                var reply = given ? Final(true, "0", echo, "APPROVED", code) : Final(false, "6", echo, "CANCELLED");
                await Finish(writer, reply, given && IsPurchase(transactionType));
                return;
            }
            await Finish(writer, Final(true, "0", echo, "APPROVED"), IsPurchase(transactionType));
        }

        private static bool IsPurchase(string transactionType) => transactionType == "purchase" || transactionType == "cashback";

        private async Task Finish(StreamWriter writer, JsonObject reply, bool approvedPurchase)
        {
            lock (gate)
            {
                lastFinal = (JsonObject)reply.DeepClone();
                if (approvedPurchase) lastApprovedPurchase = (JsonObject)reply.DeepClone();
            }
            await Send(writer, reply);
        }

        private JsonObject GiftCard(string transactionType, long amount)
        {
            long balance;
            bool ok = true;
            lock (gate)
            {
                switch (transactionType)
                {
                    case "activate": ok = amount > 0; if (ok) giftCardBalance = amount; break;
                    case "deposit": ok = amount > 0; if (ok) giftCardBalance += amount; break;
                    case "void_activate": giftCardBalance = 0; break;
                }
                balance = giftCardBalance;
            }
            var echo = new JsonObject { ["transaction_type"] = transactionType, ["amount_authorized"] = balance.ToString(), ["account_option"] = "8" };
            return Final(ok, ok ? "0" : "5", echo, ok ? "GIFT CARD OK" : "INVALID AMOUNT");
        }

        private JsonObject Final(bool ok, string status, JsonObject echo, string text, string authCode = null)
        {
            int n = Interlocked.Increment(ref sequence);
            var data = (JsonObject)echo.DeepClone();
            data["transaction_status"] = status;
            data["retrieval_reference_number"] = "RRN" + n.ToString("000000000");
            data["stan"] = n.ToString("000000");
            if (data["id_method"] == null) data["id_method"] = "pin_online";
            if (data["account_option"] == null) data["account_option"] = "3";
            // Every result carries the same masked card number and VISA issuer, whatever card the
            // till expects. A real terminal reports the card it actually read.
            data["pan"] = "476173******0119";
            data["issuer_card_name"] = "VISA";
            if (ok) data["authorization_code"] = authCode ?? (100000 + (n * 7919) % 900000).ToString();
            string amount = (string)data["amount_authorized"] ?? "0";
            var receipt = new JsonObject
            {
                ["trx_status_merchant"] = text,
                ["text_merchant"] = $"MERCHANT COPY\n{data["transaction_type"]} {amount}\n{text}",
                ["text_customer"] = $"CUSTOMER COPY\n{data["transaction_type"]} {amount}\n{text}"
            };
            return new JsonObject { ["version"] = 1, ["message_type"] = ok ? "ok" : "not_ok", ["data"] = data, ["receipt"] = receipt };
        }

        private static JsonObject Event(string text) =>
            new JsonObject { ["version"] = 1, ["message_type"] = "event", ["data"] = new JsonObject { ["event_text"] = text } };

        private static Task Send(StreamWriter writer, JsonObject message) => writer.WriteLineAsync(message.ToJsonString());
    }
}
