// Stand-in for the NETS (Singapore) ECR terminal over TCP (052), NETS bank side: each message is
// a 2-byte BCD length, the data and an LRC (XOR of length and data). A request with a wrong LRC
// is answered NAK; otherwise ACK, then the reply: ECN(12), function(2), response code(2), "0",
// 0x1C, then field blocks (code(2), BCD value length(2), value, 0x1C). Computed from the request:
// sales (30, MOTO I0, CUP I7) are approved unless the amount ends in 13 cents (host decline 51);
// a MOTO refund (I4) or a void (13 by STAN, I1/I8 by A1) must name an approved sale not voided
// yet; 56 repeats the last reply; 86 (pre-settlement) and 81 (settlement, which closes the day)
// give the day's counts and amounts in BCD fields. OCBC frames (STX first) are not served.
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
    public class NETSingaporeStandIn : IStandIn
    {
        private const byte Ack = 0x06;
        private const byte Nak = 0x15;
        private const byte Separator = 0x1C;

        public string Name => "netsingapore";

        public int DefaultPort => 3000;

        private class Sale
        {
            public string Ecn;
            public string Stan;
            public string Function;
            public long Amount;
            public bool Voided;
        }

        private readonly object _sync = new object();
        private readonly List<Sale> _day = new List<Sale>();
        private int _stan;
        private byte[] _lastReplyData;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using var registration = cancellationToken.Register(() => listener.Stop());
            while (!cancellationToken.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(cancellationToken); }
                catch { return; }
                _ = Task.Run(() => Serve(client, cancellationToken));
            }
        }

        private async Task Serve(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var header = await ReadExactly(stream, 2, cancellationToken);
                        if (header == null) return;
                        if (header[0] == 0x02)
                        {
                            // An OCBC frame: not served.
                            await Drain(stream);
                            await stream.WriteAsync(new[] { Nak }, cancellationToken);
                            continue;
                        }
                        var length = int.Parse(((header[0] >> 4) * 1000 + (header[0] & 0xF) * 100 + (header[1] >> 4) * 10 + (header[1] & 0xF)).ToString());
                        var data = await ReadExactly(stream, length + 1, cancellationToken);
                        if (data == null) return;
                        var lrc = header.Concat(data.Take(length)).Aggregate((byte)0, (a, b) => (byte)(a ^ b));
                        if (lrc != data[length])
                        {
                            await stream.WriteAsync(new[] { Nak }, cancellationToken);
                            continue;
                        }
                        await stream.WriteAsync(new[] { Ack }, cancellationToken);
                        // The terminal works on the request before it answers; the plugin reads the ACK on its own first.
                        await Task.Delay(250, cancellationToken);
                        byte[] reply;
                        lock (_sync) reply = Answer(data.Take(length).ToArray());
                        await stream.WriteAsync(Frame(reply), cancellationToken);
                    }
                }
                catch (Exception ex) when (!(ex is OperationCanceledException))
                {
                    Console.Error.WriteLine($"netsingapore: {ex.Message}");
                }
            }
        }

        private byte[] Answer(byte[] data)
        {
            var ecn = Encoding.ASCII.GetString(data, 0, 12);
            var function = Encoding.ASCII.GetString(data, 12, 2);
            var fields = new Dictionary<string, string>();
            int i = 18;
            while (i + 4 <= data.Length)
            {
                var key = Encoding.ASCII.GetString(data, i, 2);
                var len = (data[i + 2] >> 4) * 1000 + (data[i + 2] & 0xF) * 100 + (data[i + 3] >> 4) * 10 + (data[i + 3] & 0xF);
                fields[key] = Encoding.ASCII.GetString(data, i + 4, Math.Max(0, len - 1));
                i += 4 + len;
            }
            switch (function)
            {
                case "30":
                case "I0":
                case "I7":
                    return SaleReply(ecn, function, fields);
                case "I4":
                    return ReversalReply(ecn, function, fields, fields.GetValueOrDefault("A1"), false);
                case "13":
                    return ReversalReply(ecn, function, fields, fields.GetValueOrDefault("65"), true);
                case "I1":
                case "I8":
                    return ReversalReply(ecn, function, fields, fields.GetValueOrDefault("A1"), true);
                case "56":
                    return LastReply(ecn);
                case "81":
                case "86":
                    return ReportReply(ecn, function);
                default:
                    return Reply(ecn, function, "01", new List<(string, byte[])> { ("02", Ascii("FEATURE UNAVAILABLE")) });
            }
        }

        private byte[] SaleReply(string ecn, string function, Dictionary<string, string> fields)
        {
            var amount = long.Parse(fields.GetValueOrDefault("40", "0"));
            var approved = amount > 0 && amount % 100 != 13;
            var stan = (++_stan).ToString("D6");
            if (approved)
                _day.Add(new Sale { Ecn = ecn, Stan = stan, Function = function, Amount = amount });
            return Remember(Reply(ecn, function, approved ? "00" : "51", Transaction(approved, stan, amount, function == "I7" ? "UNIONPAY" : "NETS")));
        }

        private byte[] ReversalReply(string ecn, string function, Dictionary<string, string> fields, string originalStan, bool isVoid)
        {
            var amount = long.Parse(fields.GetValueOrDefault("40", "0"));
            var original = _day.FirstOrDefault(s => s.Stan == originalStan && s.Amount > 0);
            var approved = original != null && !original.Voided && (isVoid || (amount > 0 && amount <= original.Amount));
            if (approved)
            {
                if (isVoid) original.Voided = true;
                else _day.Add(new Sale { Ecn = ecn, Stan = "", Function = function, Amount = -amount });
            }
            var stan = (++_stan).ToString("D6");
            return Remember(Reply(ecn, function, approved ? "00" : "51", Transaction(approved, stan, isVoid ? original?.Amount ?? 0 : amount, "NETS")));
        }

        private List<(string, byte[])> Transaction(bool approved, string stan, long amount, string scheme)
        {
            var now = DateTime.Now;
            return new List<(string, byte[])>
            {
                ("02", Ascii(approved ? "APPROVED" : "DECLINED BY HOST")),
                ("HC", Ascii(approved ? "00" : "51")),
                ("01", Ascii(approved ? ((int.Parse(stan) * 7919) % 1000000).ToString("D6") : "")),
                ("D1", Ascii("NETS000000001")),
                ("16", Ascii("TID00001")),
                ("40", Ascii(amount.ToString("D12"))),
                ("03", Ascii(now.ToString("yyMMdd"))),
                ("04", Ascii(now.ToString("HHmmss"))),
                ("65", Ascii(stan)),
                ("30", Ascii("4761********" + (int.Parse(stan) % 10000).ToString("D4"))),
                ("31", Ascii("2812")),
                ("D2", Ascii(scheme)),
                ("50", Ascii("000001")),
                ("D7", Ascii("NETS")),
            };
        }

        private byte[] LastReply(string ecn)
        {
            if (_lastReplyData == null)
                return Reply(ecn, "56", "Z0", new List<(string, byte[])> { ("02", Ascii("NO LAST TRANSACTION")) });
            var data = new List<byte>();
            data.AddRange(Ascii(ecn));
            data.AddRange(Ascii("56"));
            data.AddRange(Ascii("001" + DateTime.Now.ToString("yyMMddHHmmss")));
            data.AddRange(_lastReplyData);
            data.Add(Separator);
            return data.ToArray();
        }

        private byte[] ReportReply(string ecn, string function)
        {
            var sales = _day.Where(s => s.Amount > 0 && !s.Voided).ToList();
            var nets = sales.Where(s => s.Function != "I7").ToList();
            var cup = sales.Where(s => s.Function == "I7").ToList();
            var voids = _day.Where(s => s.Voided).ToList();
            var fields = new List<(string, byte[])>
            {
                ("02", Ascii(function == "81" ? "SETTLEMENT DONE" : "PRE-SETTLEMENT")),
                ("N1", Bcd(nets.Count, 2)), ("G1", Bcd(nets.Sum(s => s.Amount), 6)),
                ("N2", Bcd(voids.Count, 2)), ("G2", Bcd(voids.Sum(s => s.Amount), 6)),
                ("N3", Bcd(cup.Count, 2)), ("G3", Bcd(cup.Sum(s => s.Amount), 6)),
            };
            if (function == "81")
                _day.Clear();
            return Reply(ecn, function, "00", fields);
        }

        private byte[] Remember(byte[] replyData)
        {
            _lastReplyData = replyData;
            return replyData;
        }

        private static byte[] Reply(string ecn, string function, string code, List<(string Key, byte[] Value)> fields)
        {
            var data = new List<byte>();
            data.AddRange(Ascii(ecn));
            data.AddRange(Ascii(function));
            data.AddRange(Ascii(code));
            data.AddRange(Ascii("0"));
            data.Add(Separator);
            foreach (var (key, value) in fields)
            {
                data.AddRange(Ascii(key));
                data.AddRange(Bcd(value.Length, 2));
                data.AddRange(value);
                data.Add(Separator);
            }
            return data.ToArray();
        }

        private static byte[] Frame(byte[] data)
        {
            var frame = new List<byte>();
            frame.AddRange(Bcd(data.Length, 2));
            frame.AddRange(data);
            frame.Add(frame.Aggregate((byte)0, (a, b) => (byte)(a ^ b)));
            return frame.ToArray();
        }

        /// <summary>A number as packed BCD in the given number of bytes.</summary>
        private static byte[] Bcd(long value, int bytes)
        {
            var digits = value.ToString("D" + (bytes * 2));
            var result = new byte[bytes];
            for (int i = 0; i < bytes; i++)
                result[i] = (byte)(((digits[2 * i] - '0') << 4) | (digits[2 * i + 1] - '0'));
            return result;
        }

        private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text ?? "");

        private static async Task Drain(NetworkStream stream)
        {
            var buffer = new byte[4096];
            await Task.Delay(20);
            while (stream.DataAvailable)
                await stream.ReadAsync(buffer, 0, buffer.Length);
        }

        private static async Task<byte[]> ReadExactly(Stream stream, int count, CancellationToken cancellationToken)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = await stream.ReadAsync(buffer.AsMemory(read), cancellationToken);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }
    }
}
