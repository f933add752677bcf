// Stand-in for an EFTPOS NZ terminal (part 020) over TCP on 127.0.0.1. Frames are STX body ETX LRC (LRC = XOR of the
// body and ETX); each frame received is answered ACK (NAK when its LRC is wrong), then by the terminal's reply frame.
// POL answers status 80 (ready). PUR/CSH/REF show a DSP prompt, wait 1 s for the card (at cents 52 until a CAN, at
// most 20 s), then answer approved ("00"),
// declined ("01") when the amount's cents are 51, or ask for a signature (SIG) when they are 53; a SIG reply with
// YES/NO completes that payment. A CAN during the card wait cancels the payment. A reference already used repeats its
// stored reply (ERR 08 when used for another type). SET answers a settlement report of the session's totals and
// starts a new session; REP reprints the last receipt. CSH (cash only) answers in the refund layout, as the plugin reads it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandIns
{
    public class EftposNzStandIn : IStandIn
    {
        public string Name => "eftposnz";
        public int DefaultPort => 4444;

        private const char STX = '\x02', ETX = '\x03', ACK = '\x06', NAK = '\x15';

        private sealed class Stored
        {
            public string Type, Reply, Receipt;
            public decimal Amount;
        }

        private readonly Dictionary<string, Stored> journal = new Dictionary<string, Stored>();
        private readonly object gate = new object();
        private string lastReceipt = string.Empty;
        private readonly HashSet<string> cancelled = new HashSet<string>();
        private int authCounter;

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
                    _ = Task.Run(() => ServeAsync(client));
                }
            }
        }

        private static string Frame(string body)
        {
            var lrc = 0;
            foreach (var b in Encoding.Latin1.GetBytes(body + ETX))
            {
                lrc ^= b;
            }
            return STX + body + ETX + (char)lrc;
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var writeLock = new SemaphoreSlim(1, 1);
                async Task Write(string text)
                {
                    await writeLock.WaitAsync();
                    try
                    {
                        var bytes = Encoding.Latin1.GetBytes(text);
                        await stream.WriteAsync(bytes);
                        await stream.FlushAsync();
                    }
                    finally
                    {
                        writeLock.Release();
                    }
                }

                var buffer = new byte[4096];
                var pending = new StringBuilder();
                try
                {
                    while (true)
                    {
                        var n = await stream.ReadAsync(buffer);
                        if (n == 0) return;
                        pending.Append(Encoding.Latin1.GetString(buffer, 0, n));
                        while (true)
                        {
                            var text = pending.ToString();
                            var start = text.IndexOf(STX);
                            var end = start < 0 ? -1 : text.IndexOf(ETX, start);
                            if (start < 0 || end < 0 || end + 1 >= text.Length)
                            {
                                if (start < 0) pending.Clear();
                                break;
                            }
                            var body = text.Substring(start + 1, end - start - 1);
                            var lrc = text[end + 1];
                            pending.Remove(0, end + 2);
                            if (Frame(body)[^1] != lrc)
                            {
                                await Write(NAK.ToString());
                                continue;
                            }
                            await Write(ACK.ToString());
                            _ = Task.Run(() => AnswerAsync(body.Split(','), Write));
                        }
                    }
                }
                catch (Exception)
                {
                    // The plugin closes the connection after each operation.
                }
            }
        }

        private static string Amount(decimal amount) => amount.ToString("000000.00", CultureInfo.InvariantCulture);

        private async Task AnswerAsync(string[] f, Func<string, Task> write)
        {
            await Task.Delay(20);
            var id = f[0];
            var type = f.Length > 1 ? f[1] : string.Empty;
            switch (type)
            {
                case "POL":
                    await write(Frame($"{id},POL,2.8,80,READY,EFTPOS NZ,1.0"));
                    return;
                case "PUR":
                case "CSH":
                case "REF":
                    await PaymentAsync(f, write);
                    return;
                case "SIG":
                    await SignatureAsync(f, write);
                    return;
                case "CAN":
                    lock (gate)
                    {
                        cancelled.Add(id);
                    }
                    return;
                case "SET":
                    await write(Frame($"{id},SET,{f[2]},00,SETTLEMENT,{Settlement()}"));
                    return;
                case "REP":
                    await write(Frame($"{id},REP,{f[2]},00,REPRINT,{(string.IsNullOrEmpty(lastReceipt) ? "NO RECEIPT" : lastReceipt)}"));
                    return;
                default:
                    await write(Frame($"{id},ERR,{(f.Length > 2 ? f[2] : "0")},02,UNSUPPORTED {type}"));
                    return;
            }
        }

        private async Task PaymentAsync(string[] f, Func<string, Task> write)
        {
            var id = f[0];
            var type = f[1];
            Stored known;
            lock (gate)
            {
                journal.TryGetValue(id, out known);
            }
            if (known != null)
            {
                await write(known.Type == type || (known.Type == "SIG" && type == "PUR") ? Frame(known.Reply) : Frame($"{id},ERR,{f[2]},08,REFERENCE USED FOR {known.Type}"));
                return;
            }
            decimal.TryParse(f.Length > 3 ? f[3] : "0", NumberStyles.Number, CultureInfo.InvariantCulture, out var amount);
            decimal.TryParse(type == "PUR" && f.Length > 4 ? f[4] : "0", NumberStyles.Number, CultureInfo.InvariantCulture, out var cashback);
            var total = amount + cashback;
            var cents = (int)(total * 100) % 100;
            await write(Frame($"{id},DSP,{f[2]},PRESENT CARD,"));
            // At cents 52 the customer stays at the card step until a CAN for this payment arrives (at most 20 s).
            for (var held = 0; cents == 52 && held < 20000; held += 50)
            {
                lock (gate)
                {
                    if (cancelled.Contains(id)) break;
                }
                await Task.Delay(50);
            }
            await Task.Delay(cents == 52 ? 0 : 1000);
            bool wasCancelled;
            lock (gate)
            {
                wasCancelled = cancelled.Remove(id);
            }
            string code = wasCancelled ? "01" : cents == 51 ? "01" : "00";
            string text = wasCancelled ? "CANCELLED" : cents == 51 ? "DECLINED" : "APPROVED";
            // Authorisation codes come from a counter here (the first is 1 * 7919 = 007919), not
            // from a card issuer.
            var auth = (Interlocked.Increment(ref authCounter) * 7919 % 1000000).ToString("D6");
            var receipt = $"EFTPOS NZ\r\n{(type == "REF" ? "REFUND" : "PURCHASE")}\r\nTOTAL {Amount(total).TrimStart('0')}\r\n{text}\r\nAUTH {auth}";
            string reply;
            if (!wasCancelled && cents == 53 && type != "REF")
            {
                reply = $"{id},SIG,{f[2]},PLEASE CHECK SIGNATURE,{receipt}";
                lock (gate)
                {
                    journal[id] = new Stored { Type = "SIG", Amount = total, Receipt = receipt, Reply = reply };
                }
                await write(Frame(reply));
                return;
            }
            // The card number and scheme are fixed here (a VISA ending 1234), while a real
            // terminal reports the card presented.
            reply = type != "PUR"
                ? $"{id},{type},{f[2]},{Amount(amount)},{code},{text},,,4987********1234,,{receipt},{receipt},VISA,{auth}"
                : $"{id},{type},{f[2]},{Amount(amount)},{Amount(cashback)},{code},{text},,,4987********1234,,{receipt},{receipt},VISA,{auth},";
            lock (gate)
            {
                journal[id] = new Stored { Type = type, Amount = code == "00" ? (type == "REF" ? -total : total) : 0m, Receipt = receipt, Reply = reply };
                lastReceipt = receipt;
            }
            await write(Frame(reply));
        }

        private async Task SignatureAsync(string[] f, Func<string, Task> write)
        {
            var id = f[0];
            Stored waiting;
            lock (gate)
            {
                journal.TryGetValue(id, out waiting);
            }
            if (waiting == null || waiting.Type != "SIG")
            {
                await write(Frame($"{id},ERR,{f[2]},02,NO SIGNATURE PENDING"));
                return;
            }
            var accepted = f.Length > 3 && f[3] == "YES";
            var code = accepted ? "00" : "01";
            var text = accepted ? "APPROVED" : "SIGNATURE DECLINED";
            var receipt = waiting.Receipt.Replace("APPROVED", text);
            var reply = $"{id},PUR,{f[2]},{Amount(waiting.Amount)},{Amount(0)},{code},{text},,,4987********1234,,{receipt},{receipt},VISA,,";
            lock (gate)
            {
                journal[id] = new Stored { Type = "PUR", Amount = accepted ? waiting.Amount : 0m, Receipt = receipt, Reply = reply };
                lastReceipt = receipt;
            }
            await write(Frame(reply));
        }

        private string Settlement()
        {
            lock (gate)
            {
                var sales = journal.Values.Where(s => s.Amount > 0).ToList();
                var refunds = journal.Values.Where(s => s.Amount < 0).ToList();
                var report = $"SETTLEMENT\r\nPURCHASES {sales.Count} {sales.Sum(s => s.Amount).ToString("0.00", CultureInfo.InvariantCulture)}\r\nREFUNDS {refunds.Count} {(-refunds.Sum(s => s.Amount)).ToString("0.00", CultureInfo.InvariantCulture)}";
                journal.Clear();
                return report;
            }
        }
    }
}
