// Stand-in for the local payment client that part 062 (Worldpay) reaches over three TCP ports on 127.0.0.1: the main
// port (requests and results), the message port (progress lines ending "99=0", prompt answers, cancel) and the receipt
// port (receipt text). A request is "<length>\n" + "k=v" lines ending "99=0"; a reply is "k=v" lines, each ending "\n",
// closed by "99=0\n" since the client drops what follows the last newline (2 type, 3 result code, 4 auth code, 5 masked
// PAN, 14 CVM, 28 EFT id, 38 amount in pence, 39 cashback in pence, 60 card code, 61 token,
// 98 the POS transaction id, 48 a one-line report). Card rules, from the amount: pence ending 51 is declined online,
// ending 11 asks for voice authorisation, ending 05 asks the till to confirm the cashback (405; the cashback it sends in
// field 5 is added to the amount and returned in 39), above 500.00 asks for a signature, above 45.00 is read by chip (card
// inserted, then removed) with PIN, else contactless. A void or completion needs the EFT id of a transaction it knows;
// a token sale needs a token it issued. The X report (36) shows the totals, the Z report (37) shows and clears them.
// The message and receipt ports are MessagePort and ReceiptPort (default 8000 and 20000, the plugin's defaults).
// With Subtotal set, each receipt prints a SUBTOTAL line above its TOTAL line; with CopiesApart set, the merchant and
// customer copies are sent one at a time rather than in one block.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class WorldpayStandIn : IStandIn
    {
        public string Name => "worldpay";
        public int DefaultPort => 10000;
        public int MessagePort { get; set; } = 8000;
        public int ReceiptPort { get; set; } = 20000;
        public bool Subtotal { get; set; }
        public bool CopiesApart { get; set; }

        private sealed class Txn
        {
            public string TxnId, EftId, Type, Result, AuthCode, Token, Cvm;
            public int Pence, Cashback;
            public bool Voided;
            public string Receipts;
        }

        private readonly object gate = new object();
        private readonly List<Txn> journal = new List<Txn>();
        private readonly Dictionary<string, int> totals = new Dictionary<string, int>();
        private NetworkStream main, message, receipt;
        private Txn pending;
        private string pendingPrompt;
        private int sequence;

        public Task RunAsync(int port, CancellationToken cancellationToken) =>
            Task.WhenAll(Listen(port, s => main = s, cancellationToken),
                Listen(MessagePort, s => message = s, cancellationToken),
                Listen(ReceiptPort, s => receipt = s, cancellationToken));

        private async Task Listen(int port, Action<NetworkStream> attach, CancellationToken cancellationToken)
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
                        return;
                    }
                    var stream = client.GetStream();
                    lock (gate)
                    {
                        attach(stream);
                    }
                    cancellationToken.Register(() => client.Close());
                    _ = Task.Run(() => Read(client, stream));
                }
            }
        }

        /// <summary>Reads "<length>\n<body>" frames (or a bare "cancel\n99=0") and answers each.</summary>
        private void Read(TcpClient client, NetworkStream stream)
        {
            using (client)
            {
                var buffer = new StringBuilder();
                var bytes = new byte[4096];
                try
                {
                    int read;
                    while ((read = stream.Read(bytes, 0, bytes.Length)) > 0)
                    {
                        buffer.Append(Encoding.UTF8.GetString(bytes, 0, read));
                        while (TryFrame(buffer, out var body))
                        {
                            Answer(body);
                        }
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

        private static bool TryFrame(StringBuilder buffer, out string body)
        {
            body = null;
            var text = buffer.ToString();
            var newline = text.IndexOf('\n');
            if (newline < 0)
            {
                return false;
            }
            if (!int.TryParse(text.Substring(0, newline), out var length))
            {
                var end = text.IndexOf("99=0", StringComparison.Ordinal);
                if (end < 0)
                {
                    return false;
                }
                body = text.Substring(0, end + 4);
                buffer.Remove(0, end + 4);
                return true;
            }
            if (text.Length < newline + 1 + length)
            {
                return false;
            }
            body = text.Substring(newline + 1, length);
            buffer.Remove(0, newline + 1 + length);
            return true;
        }

        private void Answer(string body)
        {
            var fields = body.Split('\n').Where(l => l.Contains('=')).Select(l => l.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First()[1]);
            if (body.StartsWith("cancel"))
            {
                Cancel();
                return;
            }
            fields.TryGetValue("1", out var txnId);
            fields.TryGetValue("2", out var type);
            fields.TryGetValue("3", out var third);
            lock (gate)
            {
                switch (type)
                {
                    case "24":
                        Send(main, "2=24\n3=45\n99=0\n");
                        return;
                    case "0":
                    case "1":
                    case "12":
                    case "20":
                    case "13":
                        Start(type, txnId, Pence(third), fields);
                        return;
                    case "2":
                    case "3":
                        Reference(type, txnId, Pence(third), fields);
                        return;
                    case "35":
                        var last = journal.LastOrDefault(t => t.TxnId == txnId) ?? journal.LastOrDefault();
                        if (last == null)
                        {
                            Send(message, "info:InvalidReq99=0");
                            return;
                        }
                        // Answered as the transaction was: receipts first, so the plugin holds both copies before it
                        // asks for each (it reads the type from the merchant copy when the 22 reply comes).
                        SendReceipts(last.Receipts);
                        Thread.Sleep(100);
                        Send(main, Result(last));
                        return;
                    case "22":
                    case "23":
                        var found = journal.LastOrDefault(t => t.TxnId == txnId) ?? journal.LastOrDefault();
                        if (found == null)
                        {
                            Send(message, "info:InvalidReq99=0");
                            return;
                        }
                        var half = found.Receipts.Split(new[] { "\r\nCUSTOMER:" }, StringSplitOptions.None);
                        Send(receipt, type == "22" ? half[0] : "CUSTOMER:" + half[1]);
                        Thread.Sleep(100);
                        Send(main, $"2={type}\n98={found.TxnId}\n99=0\n");
                        return;
                    case "36":
                    case "37":
                        Send(main, $"2={type}\n48={Report(type == "37")}\n99=0\n");
                        return;
                    case "400":
                    case "401":
                    case "405":
                        Prompted(type, third, fields);
                        return;
                    default:
                        Send(message, "info:InvalidReq99=0");
                        return;
                }
            }
        }

        private void Start(string type, string txnId, int pence, Dictionary<string, string> fields)
        {
            if (pending != null || pence <= 0)
            {
                Send(message, "info:InvalidReq99=0");
                return;
            }
            var txn = new Txn { TxnId = txnId, Type = type, Pence = pence, EftId = (++sequence).ToString("D8") };
            if (type == "12" || type == "13")
            {
                fields.TryGetValue("19", out var token);
                if (!journal.Any(t => t.Token == token && !string.IsNullOrEmpty(token)))
                {
                    Finish(txn, "30");
                    return;
                }
                txn.Token = token;
                txn.Cvm = "1";
                Finish(txn, "1");
                return;
            }
            Send(message, "info:PresentCard99=0");
            var chip = pence > 4500;
            txn.Cvm = chip ? "2" : "9";
            if (chip)
            {
                Send(message, "chipCardInserted99=0");
            }
            if (type == "0" && pence % 100 == 51)
            {
                Finish(txn, "4");
            }
            else if (type == "0" && pence % 100 == 11)
            {
                Prompt(txn, "400", "2=400\n3=REFERRAL 0800 123 456\n98=" + txnId + "\n99=0\n");
            }
            else if (type == "0" && pence % 100 == 5)
            {
                Prompt(txn, "405", "2=405\n98=" + txnId + "\n99=0\n");
            }
            else if (type == "0" && pence > 50000)
            {
                txn.Cvm = "10";
                Prompt(txn, "401", "2=401\n98=" + txnId + "\n99=0\n");
            }
            else
            {
                Finish(txn, type == "1" ? "20" : "1");
            }
        }

        private void Reference(string type, string txnId, int pence, Dictionary<string, string> fields)
        {
            fields.TryGetValue("13", out var eftId);
            var original = journal.FirstOrDefault(t => t.EftId == eftId && (t.Result == "1" || t.Result == "3" || t.Result == "20"));
            var txn = new Txn { TxnId = original?.TxnId ?? txnId, Type = type, Pence = original?.Pence ?? 0, EftId = (++sequence).ToString("D8"), Cvm = "1" };
            if (original != null && (!fields.TryGetValue("5", out var pan) || pan != Pan))
            {
                Finish(txn, "22");
                return;
            }
            if (type == "3")
            {
                txn.TxnId = txnId;
                if (original == null || original.Voided || original.Type == "1")
                {
                    Finish(txn, "25");
                    return;
                }
                original.Voided = true;
                Finish(txn, "1");
                return;
            }
            if (original == null || original.Type != "1" || original.Voided || pence > original.Pence)
            {
                Finish(txn, "21");
                return;
            }
            original.Voided = true;
            txn.Pence = pence;
            Finish(txn, "1");
        }

        private void Prompt(Txn txn, string prompt, string text)
        {
            pending = txn;
            pendingPrompt = prompt;
            Send(main, text);
        }

        private void Prompted(string type, string answer, Dictionary<string, string> fields)
        {
            if (pending == null || pendingPrompt != type)
            {
                Send(message, "info:InvalidReq99=0");
                return;
            }
            var txn = pending;
            pending = null;
            if (answer != "0")
            {
                Finish(txn, "4");
                return;
            }
            if (type == "400" && fields.TryGetValue("4", out var code))
            {
                txn.AuthCode = code;
                Finish(txn, "3");
                return;
            }
            if (type == "405" && fields.TryGetValue("5", out var cashback))
            {
                txn.Cashback = Pence(cashback);
                txn.Pence += txn.Cashback;
            }
            Finish(txn, "1");
        }

        private void Cancel()
        {
            lock (gate)
            {
                if (pending == null)
                {
                    Send(message, "info:InvalidReq99=0");
                    return;
                }
                var txn = pending;
                pending = null;
                Finish(txn, "9");
            }
        }

        private void Finish(Txn txn, string result)
        {
            txn.Result = result;
            var approved = result == "1" || result == "3" || result == "20";
            if (approved)
            {
                txn.AuthCode = txn.AuthCode ?? (int.Parse(txn.EftId) * 7919 % 1000000).ToString("D6");
                txn.Token = txn.Token ?? "TKN" + txn.EftId;
                var key = txn.Type == "20" || txn.Type == "13" ? "REFUND" : txn.Type == "3" ? "VOID" : "SALE";
                totals.TryGetValue(key, out var sum);
                totals[key] = sum + txn.Pence;
                totals.TryGetValue(key + "#", out var count);
                totals[key + "#"] = count + 1;
            }
            var title = txn.Type == "20" || txn.Type == "13" ? "REFUND" : txn.Type == "3" ? "VOID" : txn.Type == "1" ? "PRE-AUTH" : "SALE";
            var lines = new[] { title, "CARD ************0119", $"TOTAL GBP {txn.Pence / 100m:0.00}", approved ? "AUTH CODE " + txn.AuthCode : "DECLINED", txn.Cvm == "10" ? "PLEASE SIGN BELOW" : "PIN VERIFIED" };
            if (Subtotal)
                lines = lines.Take(2).Append($"SUBTOTAL {txn.Pence / 100m:0.00}").Concat(lines.Skip(2)).ToArray();
            txn.Receipts = "MERCHANT:" + string.Join("\r\n", lines) + "\r\nCUSTOMER:" + string.Join("\r\n", lines);
            journal.Add(txn);
            SendReceipts(txn.Receipts);
            Thread.Sleep(100);
            Send(main, Result(txn));
            if (txn.Cvm == "2" || (txn.Cvm == "10" && txn.Pence > 4500))
            {
                Thread.Sleep(50);
                Send(message, "info:CardRemoved99=0");
            }
        }

        private void SendReceipts(string receipts)
        {
            if (!CopiesApart)
            {
                Send(receipt, receipts);
                return;
            }
            var half = receipts.Split(new[] { "\r\nCUSTOMER:" }, StringSplitOptions.None);
            Send(receipt, half[0]);
            Thread.Sleep(100);
            Send(receipt, "CUSTOMER:" + half[1]);
        }

        private const string Pan = "************0119";

        private static string Result(Txn txn) =>
            $"2={txn.Type}\n3={txn.Result}\n4={txn.AuthCode}\n5={Pan}\n6=VISA CREDIT\n14={txn.Cvm}\n28={txn.EftId}\n" +
            $"37=1228\n38={txn.Pence}\n39={txn.Cashback}\n40=0\n60=004\n61={txn.Token}\n82=826\n98={txn.TxnId}\n99=0\n";

        private string Report(bool clear)
        {
            totals.TryGetValue("SALE", out var sales);
            totals.TryGetValue("SALE#", out var salesCount);
            totals.TryGetValue("REFUND", out var refunds);
            totals.TryGetValue("REFUND#", out var refundCount);
            var text = $"{(clear ? "Z" : "X")} REPORT SALES {salesCount} {sales / 100m:0.00} REFUNDS {refundCount} {refunds / 100m:0.00}";
            if (clear)
            {
                totals.Clear();
            }
            return text;
        }

        private static int Pence(string amount) =>
            decimal.TryParse(amount, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? (int)(value * 100) : 0;

        private static void Send(NetworkStream stream, string text)
        {
            try
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                stream?.Write(bytes, 0, bytes.Length);
                stream?.Flush();
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
