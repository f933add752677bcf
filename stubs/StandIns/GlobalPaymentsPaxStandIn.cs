// Stand-in for the card-payment app on a PAX Android terminal that part 016 (GlobalPayments PAX) reaches
// over raw TCP on 127.0.0.1: one JSON object per line each way. It checks the merchant credentials, runs
// CHARGE and REFUND (a refund that names an identifier is linked to that charge, and may not exceed what
// is left of it), answers INQUIRY by identifier or for the last transaction, and keeps the transactions
// it made. Amounts are minor units as text. A charge whose amount ends in 51 is declined.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class GlobalPaymentsPaxStandIn : IStandIn
    {
        public string Name => "globalpayments-pax";
        public int DefaultPort => 3008;

        private sealed class Txn
        {
            public string Identifier, ReferenceId, PosTransactionId, Type, Status, Currency;
            public int Amount, Refunded;
        }

        private readonly List<Txn> transactions = new List<Txn>();
        private int counter;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using var stop = cancellationToken.Register(() => listener.Stop());
            try
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var client = await listener.AcceptTcpClientAsync(cancellationToken);
                    _ = ServeAsync(client, cancellationToken);
                }
            }
            catch (Exception) when (cancellationToken.IsCancellationRequested) { }
        }

        private async Task ServeAsync(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.UTF8);
                var writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                try
                {
                    string line;
                    while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
                    {
                        if (line.Trim().Length == 0) continue;
                        JsonObject answer;
                        try { answer = Answer(JsonNode.Parse(line).AsObject()); }
                        catch (Exception e) { answer = Error("400", "Malformed request: " + e.Message); }
                        await writer.WriteLineAsync(answer.ToJsonString());
                    }
                }
                catch (Exception) { }
            }
        }

        private static JsonObject Error(string code, string message) => new JsonObject
        {
            ["status_code"] = code,
            ["status"] = "ERROR",
            ["error_message"] = message
        };

        private JsonObject Answer(JsonObject request)
        {
            string merchantId = (string)request["merchant_id"], merchantKey = (string)request["merchant_key"];
            if (string.IsNullOrEmpty(merchantId) || string.IsNullOrEmpty(merchantKey))
                return Error("401", "Merchant id and key are required");
            var type = ((string)request["transaction_type"] ?? "").ToUpperInvariant();
            string identifier = (string)request["identifier"];
            lock (transactions)
            {
                switch (type)
                {
                    case "CHARGE":
                    case "REFUND":
                        if (!int.TryParse((string)request["amount"], out var amount) || amount <= 0)
                            return Error("415", "Amount must be a positive number of minor units");
                        Txn original = null;
                        if (type == "REFUND" && !string.IsNullOrEmpty(identifier))
                        {
                            original = transactions.Find(t => t.Identifier == identifier && t.Type == "CHARGE");
                            if (original == null)
                                return Error("404", "No charge with identifier " + identifier);
                            if (amount > original.Amount - original.Refunded)
                                return Error("400", "Refund exceeds the amount left on " + identifier);
                        }
                        var txn = new Txn
                        {
                            Identifier = "GP" + (++counter).ToString("D8"),
                            ReferenceId = (100000 + counter).ToString(),
                            PosTransactionId = (string)request["pos_transaction_id"],
                            Type = type,
                            Amount = amount,
                            Currency = (string)request["currency"] ?? "EUR",
                            Status = type == "CHARGE" && amount % 100 == 51 ? "DECLINED" : "APPROVED"
                        };
                        if (original != null && txn.Status == "APPROVED")
                            original.Refunded += amount;
                        transactions.Add(txn);
                        return Ok(txn);
                    case "INQUIRY":
                        Txn found = (string)request["scope"] == "last"
                            ? (transactions.Count > 0 ? transactions[transactions.Count - 1] : null)
                            : transactions.Find(t => t.Identifier == identifier || (t.ReferenceId != null && t.ReferenceId == (string)request["reference_id"]));
                        return found == null ? Error("404", "Transaction not found") : Ok(found);
                    default:
                        return Error("400", "Unknown transaction type " + type);
                }
            }
        }

        private static JsonObject Ok(Txn t) => new JsonObject
        {
            ["status_code"] = "200",
            ["status"] = "SUCCESS",
            ["pos_transaction_id"] = t.PosTransactionId,
            ["transaction_type"] = t.Type,
            ["processor_response_data"] = new JsonObject
            {
                ["amount"] = t.Amount.ToString(),
                ["tip_amount"] = "0",
                ["currency"] = t.Currency,
                ["identifier"] = t.Identifier,
                ["reference_id"] = t.ReferenceId,
                ["accountNumber"] = "476173******0119",
                ["scheme"] = "VISA",
                ["expiryMonth"] = "12",
                ["expiryYear"] = "30",
                ["paymentType"] = t.Type,
                ["status"] = t.Status,
                ["verificationMethod"] = t.Type == "CHARGE" ? "PIN" : "NONE",
                ["authorizationCode"] = t.Status == "APPROVED" ? (t.Amount * 7 % 1000000).ToString("D6") : null
            }
        };
    }
}
