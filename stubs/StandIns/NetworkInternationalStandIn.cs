// Stand-in for the local payment service (NGPAS) that part 064 (Network International) reaches over TCP on 127.0.0.1.
// Commands come one per line: connect(), getStatus(), startTransaction {json}, updateTransaction {json},
// cancelTransaction(), getResult(<sourceid>), report(X|Z), updatePed(). Each reply is one line "<word> {json}";
// a refused command gets "error {"status":N,"message":…}" (110 busy, 203 bad request, 204 already voided or PAN
// mismatch, 207 not found, 200 nothing to cancel). A transaction runs on the PED as the plugin polls getStatus():
// "PRESENT CARD", "PROCESSING", then its end, where it may stop for the till: a sale above 500.00 asks for the
// signature, a sale whose fils end in 77 is a magstripe read that asks for the card's last four digits, a refund
// without its approval code asks for it, an Alipay sale without a barcode asks for it (the till may also send it at once). Fils ending in 51 are declined
// (51); a rejected signature ends 97; a cancel ends 95. A refund needs the approval code of an approved sale and at
// most its amount; a void needs the source id of a transaction not yet voided. report(X) prints the totals, report(Z)
// prints and clears them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class NetworkInternationalStandIn : IStandIn
    {
        public string Name => "networkinternational";
        public int DefaultPort => 8085;

        private const string Pan = "424242******4242";

        private sealed class Txn
        {
            public string SourceId, Type, AuthCode, Rrn, Parameter, ResultCode, Cvm, Display, AliPayId, OriginalCode;
            public int Amount, Step;
            public bool Complete, Voided;
        }

        private readonly object gate = new object();
        private readonly Dictionary<string, Txn> journal = new Dictionary<string, Txn>();
        private readonly Dictionary<string, (int Count, int Amount)> totals = new Dictionary<string, (int, int)>();
        private Txn current;
        private int sequence;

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
                        client = await listener.AcceptTcpClientAsync().ConfigureAwait(false);
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                    cancellationToken.Register(() => client.Close());
                    _ = Task.Run(() => Serve(client));
                }
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }
                        string reply;
                        lock (gate)
                        {
                            reply = Answer(line.Trim());
                        }
                        var bytes = Encoding.UTF8.GetBytes(reply + "\r\n");
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Flush();
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private string Answer(string line)
        {
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var body = space < 0 ? null : JsonNode.Parse(line.Substring(space + 1))?.AsObject();
            if (command == "connect()")
            {
                return "connect " + new JsonObject { ["success"] = true }.ToJsonString();
            }
            if (command == "updatePed()")
            {
                return "updatePed " + new JsonObject { ["success"] = true, ["displayText"] = "PED UPDATED" }.ToJsonString();
            }
            if (command == "getStatus()")
            {
                return "status " + Status(Advance()).ToJsonString();
            }
            if (command == "cancelTransaction()")
            {
                if (current == null || current.Complete || current.Step >= 3 && current.Parameter == null)
                {
                    return Error(200, "Cannot cancel transaction");
                }
                Finish(current, "95", "CANCELLED");
                return "cancel " + new JsonObject { ["inProgress"] = true, ["displayText"] = "CANCELLING" }.ToJsonString();
            }
            if (command.StartsWith("getResult(") && command.EndsWith(")"))
            {
                var id = command.Substring(10, command.Length - 11);
                return journal.TryGetValue(id, out var found) && found.Complete ? "result " + Full(found).ToJsonString() : Error(207, "Transaction not found");
            }
            if (command == "report(X)" || command == "report(Z)")
            {
                return "report " + Report(command == "report(Z)").ToJsonString();
            }
            if (command == "startTransaction" && body != null)
            {
                return Start(body);
            }
            if (command == "updateTransaction" && body != null)
            {
                return Update((string)body["parameter"], (string)body["parameterValue"]);
            }
            return Error(203, "Unknown command " + command);
        }

        private string Start(JsonObject body)
        {
            if (current != null && !current.Complete)
            {
                return Error(110, "Terminal busy");
            }
            var type = (string)body["type"];
            var sourceId = (string)body["sourceid"];
            if (string.IsNullOrEmpty(sourceId) || journal.ContainsKey(sourceId))
            {
                return Error(203, "Missing or repeated sourceid");
            }
            var txn = new Txn { SourceId = sourceId, Type = type, Display = "PRESENT CARD" };
            int.TryParse((string)body["amount"], out txn.Amount);
            if (type == "eposVoid" || type == "eposAlipayVoid")
            {
                if (!journal.TryGetValue((string)body["voidOriginalId"] ?? "", out var original) || original.ResultCode != "00")
                {
                    return Error(207, "Transaction not found");
                }
                if (original.Voided)
                {
                    return Error(204, "Transaction has already been voided");
                }
                txn.Amount = original.Amount;
                txn.OriginalCode = original.SourceId;
            }
            else if (txn.Amount <= 0)
            {
                return Error(203, "Invalid amount");
            }
            if (type == "eposRefund")
            {
                txn.OriginalCode = (string)body["refundApprovalCode"];
            }
            if (type == "eposAlipaySale" && (string)body["barcode"] != null)
            {
                txn.AliPayId = (string)body["barcode"];
            }
            if (type == "eposAlipayRefund")
            {
                txn.OriginalCode = (string)body["aliPayId"];
            }
            current = txn;
            journal[sourceId] = txn;
            return "startTransaction " + Status(txn).ToJsonString();
        }

        /// <summary>One poll moves the PED one step on, unless it waits for the till.</summary>
        private Txn Advance()
        {
            var txn = current;
            if (txn == null || txn.Complete || txn.Parameter != null)
            {
                return txn;
            }
            txn.Step++;
            if (txn.Step == 1)
            {
                txn.Display = "PROCESSING";
                return txn;
            }
            if (txn.Type == "eposRefund" && string.IsNullOrEmpty(txn.OriginalCode))
            {
                return Ask(txn, "refundapprovalcode", "ENTER APPROVAL CODE");
            }
            if (txn.Type == "eposAlipaySale" && txn.AliPayId == null)
            {
                return Ask(txn, "alipaybarcode", "SCAN CUSTOMER CODE");
            }
            if (txn.Type == "eposSale" && txn.Amount % 100 == 77 && txn.Cvm == null)
            {
                txn.Cvm = "NONE";
                return Ask(txn, "magstripeconfirm", "ENTER LAST 4 DIGITS");
            }
            if (txn.Type == "eposSale" && txn.Amount > 50000 && txn.Cvm == null)
            {
                txn.Cvm = "SIGN";
                return Ask(txn, "signature", "PLEASE CHECK SIGNATURE");
            }
            return Conclude(txn);
        }

        private Txn Ask(Txn txn, string parameter, string display)
        {
            txn.Parameter = parameter;
            txn.Display = display;
            return txn;
        }

        private Txn Conclude(Txn txn)
        {
            if (txn.Type == "eposRefund" || txn.Type == "eposAlipayRefund")
            {
                var original = journal.Values.FirstOrDefault(t => t.ResultCode == "00" && !t.Voided
                    && (txn.Type == "eposRefund" ? t.Type == "eposSale" && t.AuthCode == txn.OriginalCode : t.Type == "eposAlipaySale" && t.AliPayId == txn.OriginalCode));
                return original == null || txn.Amount > original.Amount ? Finish(txn, "25", "DECLINED") : Finish(txn, "00", "APPROVED");
            }
            if (txn.Type == "eposVoid" || txn.Type == "eposAlipayVoid")
            {
                journal[txn.OriginalCode].Voided = true;
                return Finish(txn, "00", "APPROVED");
            }
            txn.Cvm = txn.Cvm ?? (txn.Amount > 10000 ? "PIN" : "NONE");
            return Finish(txn, txn.Amount % 100 == 51 ? "51" : "00", txn.Amount % 100 == 51 ? "DECLINED" : "APPROVED");
        }

        private string Update(string parameter, string value)
        {
            var txn = current;
            if (txn != null && !txn.Complete && parameter == "alipaybarcode" && txn.Type == "eposAlipaySale" && txn.AliPayId == null)
            {
                txn.Parameter = parameter;
            }
            if (txn == null || txn.Complete || txn.Parameter != parameter)
            {
                return Error(203, "No prompt for " + parameter);
            }
            switch (parameter)
            {
                case "signature":
                    txn.Parameter = null;
                    if (value != "true")
                    {
                        Finish(txn, "97", "SIGNATURE DECLINED");
                    }
                    else
                    {
                        Conclude(txn);
                    }
                    break;
                case "magstripeconfirm":
                    if (value != Pan.Substring(Pan.Length - 4))
                    {
                        return Error(204, "PAN does not match card value");
                    }
                    txn.Parameter = null;
                    Conclude(txn);
                    break;
                case "refundapprovalcode":
                    txn.Parameter = null;
                    txn.OriginalCode = value;
                    Conclude(txn);
                    break;
                case "alipaybarcode":
                    txn.Parameter = null;
                    txn.AliPayId = value;
                    Conclude(txn);
                    break;
                default:
                    return Error(203, "Unknown parameter " + parameter);
            }
            return "status " + Status(txn).ToJsonString();
        }

        private Txn Finish(Txn txn, string resultCode, string display)
        {
            sequence++;
            txn.Parameter = null;
            txn.Complete = true;
            txn.ResultCode = resultCode;
            txn.Display = display;
            txn.Rrn = sequence.ToString("D12");
            if (resultCode == "00")
            {
                txn.AuthCode = txn.Type.StartsWith("eposAlipay") ? txn.AuthCode : (sequence * 7919 % 1000000).ToString("D6");
                if (txn.Type == "eposAlipaySale")
                {
                    txn.AliPayId = "ALI" + sequence.ToString("D10");
                }
                var key = txn.Type.Contains("Refund") ? "REFUND" : txn.Type.Contains("Void") ? "VOID" : "SALE";
                totals.TryGetValue(key, out var total);
                totals[key] = (total.Count + 1, total.Amount + txn.Amount);
            }
            return txn;
        }

        private static JsonObject Status(Txn txn)
        {
            if (txn == null)
            {
                return new JsonObject { ["inProgress"] = false, ["complete"] = false, ["displayText"] = "IDLE" };
            }
            var status = new JsonObject
            {
                ["inProgress"] = !txn.Complete,
                ["complete"] = txn.Complete,
                ["success"] = txn.ResultCode == "00",
                ["displayText"] = txn.Display,
                ["sourceid"] = txn.SourceId,
                ["amount"] = txn.Amount.ToString(),
                ["type"] = txn.Type
            };
            if (txn.Parameter != null)
            {
                status["parameter"] = txn.Parameter;
            }
            if (txn.Complete)
            {
                status["resultCode"] = txn.ResultCode;
            }
            return status;
        }

        private static JsonObject Full(Txn txn)
        {
            var full = Status(txn);
            full["authCode"] = txn.AuthCode;
            full["rrn"] = txn.Rrn;
            full["currency"] = "AED";
            full["cvm"] = txn.Cvm ?? "NONE";
            full["offline"] = false;
            full["resultCodeDescription"] = txn.ResultCode == "00" ? "Approved" : txn.Display;
            full["uniqueorderid"] = txn.AliPayId;
            if (!txn.Type.StartsWith("eposAlipay"))
            {
                full["panMasked"] = Pan;
                full["cardType"] = "VISA";
            }
            full["merchReceipt"] = Receipt(txn, "MERCHANT COPY");
            full["custReceipt"] = Receipt(txn, "CUSTOMER COPY");
            return full;
        }

        private static JsonArray Receipt(Txn txn, string copy) => new JsonArray
        {
            new JsonObject { ["style"] = "bold-text medium-text", ["text"] = copy },
            new JsonObject { ["textLeft"] = "TYPE", ["textRight"] = txn.Type },
            new JsonObject { ["textLeft"] = "AMOUNT", ["textRight"] = $"AED {txn.Amount / 100m:0.00}" },
            new JsonObject { ["textLeft"] = "RESULT", ["textRight"] = txn.ResultCode + " " + txn.Display },
            new JsonObject { ["text"] = "----------------------------------------------------------" }
        };

        private JsonObject Report(bool clear)
        {
            var lines = new JsonArray { new JsonObject { ["style"] = "bold-text large-text", ["text"] = clear ? "Z REPORT" : "X REPORT" } };
            foreach (var key in new[] { "SALE", "REFUND", "VOID" })
            {
                totals.TryGetValue(key, out var total);
                lines.Add(new JsonObject { ["textLeft"] = $"{key} {total.Count}", ["textRight"] = $"AED {total.Amount / 100m:0.00}" });
            }
            if (clear)
            {
                totals.Clear();
            }
            return new JsonObject { ["reportType"] = clear ? "Z" : "X", ["receipt"] = lines };
        }

        private static string Error(int status, string message) =>
            "error " + new JsonObject { ["status"] = status, ["message"] = message }.ToJsonString();
    }
}
