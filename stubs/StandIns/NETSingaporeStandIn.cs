// Stand-in for the NETS (Singapore) ECR terminal (052), which carries both banks, NETS and OCBC.
// NETS bank over TCP: each message is a 2-byte BCD length, the data and an LRC (XOR of length and
// data). Over serial (a socat pty joined to this port) and for every OCBC message: STX, 2-byte BCD
// length, data, ETX, LRC (XOR of all after the STX). A request with a wrong LRC is answered NAK;
// otherwise ACK, then the reply in the request's framing; a NAK from the plugin has the last reply
// sent again, its ACK of a reply is read and dropped.
// NETS reply: ECN(12), function(2), response code(2), "0", 0x1C, then field blocks (code(2), BCD
// value length(2), value, 0x1C). Computed from the request: sales (30, MOTO I0, CUP I7) are
// approved unless the amount ends in 13 cents (host decline 51), a sale's cashback (field 42)
// answered as sent; a MOTO refund (I4) or a void (13 by STAN, I1/I8 by A1) must name an approved
// sale not voided yet; 56 repeats the last reply; 86
// (pre-settlement) and 81 (settlement, which closes the day) give the day's counts and amounts in
// BCD fields.
// OCBC request data: "P", type ('0' sale, '1' credit sale, '4' void, '5' refund, 'S' settlement),
// "V18", then ECR reference(20), amount(12), original invoice(6); or for 'S' timestamp(14), POS
// ID(6), host(3), reserved(15). OCBC reply: sender "T", type, version, ECR reference(20),
// amount(12), response code(2), merchant ID(15), terminal ID(8), PAN(20), expiry(4), approval(6),
// card label(10), RRN(12), yyMMddHHmmss(12), batch(6), card type(2), cardholder(27), signature
// flag(1), entry mode(2), invoice(6), redeemed(12), net amount(12), then "AD" + 3-digit length
// and tags RT/AL/TR as tag(2) + 3-digit length + value. Sales are approved ("00") unless the
// amount is zero ("13") or ends in 13 cents ("51") or 14 cents (cancelled on the terminal, "TA");
// a void must name an approved invoice not voided yet ("25" otherwise); a refund of more than zero
// is approved; any other type gets "12". A request repeating an ECR reference, type and amount
// already answered (the plugin's recovery) gets the same reply again. Settlement reply: sender, 'S', version, the request's timestamp(14), POS
// ID(6), host(3), reserved(9), code ("00", or "NU" when the batch is empty), then the host count
// (2) and per host: number(2), name(9), result "0"(1), sale count(3), sale amount(12), refund
// count(3), refund amount(12); the batch is then closed.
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
        private const byte Stx = 0x02;
        private const byte Etx = 0x03;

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

        private class OcbcTransaction
        {
            public string Ecr;
            public char Type;
            public long Amount;
            public string Invoice;
            public bool Approved;
            public bool Voided;
            public byte[] Reply;
        }

        private readonly List<OcbcTransaction> _ocbcBatch = new List<OcbcTransaction>();
        private readonly List<OcbcTransaction> _ocbcAnswered = new List<OcbcTransaction>();
        private int _invoice;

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
                    byte[] lastFrame = null;
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        var first = await ReadExactly(stream, 1, cancellationToken);
                        if (first == null) return;
                        // The plugin's ACK of a reply.
                        if (first[0] == Ack) continue;
                        // The plugin found the reply's LRC wrong: send it again.
                        if (first[0] == Nak)
                        {
                            if (lastFrame != null) await stream.WriteAsync(lastFrame, cancellationToken);
                            continue;
                        }
                        // STX: serial framing (NETS over serial, or any OCBC message); else the NETS TCP framing.
                        var framed = first[0] == Stx;
                        var header = framed ? await ReadExactly(stream, 2, cancellationToken)
                            : first.Concat(await ReadExactly(stream, 1, cancellationToken) ?? new byte[0]).ToArray();
                        if (header == null || header.Length < 2) return;
                        var length = (header[0] >> 4) * 1000 + (header[0] & 0xF) * 100 + (header[1] >> 4) * 10 + (header[1] & 0xF);
                        var rest = await ReadExactly(stream, length + (framed ? 2 : 1), cancellationToken);
                        if (rest == null) return;
                        var data = rest.Take(length).ToArray();
                        var checkedBytes = header.Concat(rest.Take(rest.Length - 1));
                        var lrc = checkedBytes.Aggregate((byte)0, (a, b) => (byte)(a ^ b));
                        if (lrc != rest[rest.Length - 1] || (framed && rest[length] != Etx))
                        {
                            await stream.WriteAsync(new[] { Nak }, cancellationToken);
                            continue;
                        }
                        await stream.WriteAsync(new[] { Ack }, cancellationToken);
                        // The terminal works on the request before it answers; the plugin reads the ACK on its own first.
                        await Task.Delay(250, cancellationToken);
                        byte[] reply;
                        // A NETS header ends with the separator at byte 17 (ECN, function, version, RFU).
                        var isNets = data.Length > 17 && data[17] == Separator;
                        lock (_sync) reply = isNets ? Answer(data) : OcbcAnswer(data);
                        lastFrame = framed ? FramedWithStx(reply) : Frame(reply);
                        await stream.WriteAsync(lastFrame, cancellationToken);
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
            var reply = Transaction(approved, stan, amount, function == "I7" ? "UNIONPAY" : "NETS");
            // A sale's cashback (field 42, cents as 12 ASCII digits like the amount) is answered as sent.
            if (fields.TryGetValue("42", out var cashback))
                reply.Add(("42", Ascii(cashback)));
            return Remember(Reply(ecn, function, approved ? "00" : "51", reply));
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

        private byte[] OcbcAnswer(byte[] data)
        {
            var text = Encoding.ASCII.GetString(data);
            var type = text[1];
            var version = text.Substring(2, 3);
            if (type == 'S')
                return OcbcSettlement(version, text.Substring(5, 14), text.Substring(19, 6), text.Substring(25, 3));
            var ecr = text.Substring(5, 20);
            var amount = long.Parse(text.Substring(25, 12));
            var originalInvoice = text.Substring(37, 6);
            var repeated = _ocbcAnswered.FirstOrDefault(t => t.Ecr == ecr && t.Type == type && t.Amount == amount);
            if (repeated != null)
                return repeated.Reply;

            string code;
            long replyAmount = amount;
            switch (type)
            {
                case '0':
                case '1':
                    code = amount <= 0 ? "13" : amount % 100 == 13 ? "51" : amount % 100 == 14 ? "TA" : "00";
                    break;
                case '5':
                    code = amount > 0 ? "00" : "13";
                    break;
                case '4':
                    var original = _ocbcBatch.FirstOrDefault(t => t.Invoice == originalInvoice && t.Approved && (t.Type == '0' || t.Type == '1'));
                    code = original != null && !original.Voided ? "00" : "25";
                    if (code == "00")
                    {
                        original.Voided = true;
                        replyAmount = original.Amount;
                    }
                    break;
                default:
                    code = "12";
                    break;
            }
            var transaction = new OcbcTransaction { Ecr = ecr, Type = type, Amount = amount, Invoice = (++_invoice).ToString("D6"), Approved = code == "00" };
            transaction.Reply = OcbcTransactionReply(transaction, version, code, replyAmount);
            _ocbcAnswered.Add(transaction);
            if (transaction.Approved && type != '4')
                _ocbcBatch.Add(transaction);
            return transaction.Reply;
        }

        private static byte[] OcbcTransactionReply(OcbcTransaction transaction, string version, string code, long amount)
        {
            var approved = code == "00";
            var number = int.Parse(transaction.Invoice);
            var message = approved ? "APPROVED" : code == "TA" ? "CANCELLED" : "DECLINED";
            var tags = OcbcTag("RT", message) + OcbcTag("AL", "A0000000031010") + OcbcTag("TR", approved ? "0000008000" : "0000000000");
            var fields = new StringBuilder()
                .Append('T').Append(transaction.Type).Append(version)
                .Append(transaction.Ecr)
                .Append(amount.ToString("D12"))
                .Append(code)
                .Append("OCBC00000000001")
                .Append("OCBCT001")
                .Append(("4761********" + (number % 10000).ToString("D4")).PadRight(20))
                .Append("2812")
                .Append((approved ? ((number * 7919) % 1000000).ToString("D6") : "").PadRight(6))
                .Append("VISA".PadRight(10))
                .Append((number * 1000003L % 1000000000000L).ToString("D12"))
                .Append(DateTime.Now.ToString("yyMMddHHmmss"))
                .Append("000001")
                .Append("01")
                .Append("CARDHOLDER".PadRight(27))
                .Append('0')
                .Append("05")
                .Append(transaction.Invoice)
                .Append(0L.ToString("D12"))
                .Append(amount.ToString("D12"))
                .Append("AD").Append(tags.Length.ToString("D3")).Append(tags);
            return Ascii(fields.ToString());
        }

        private static string OcbcTag(string tag, string value) => tag + value.Length.ToString("D3") + value;

        private byte[] OcbcSettlement(string version, string timestamp, string posId, string host)
        {
            var sales = _ocbcBatch.Where(t => (t.Type == '0' || t.Type == '1') && !t.Voided).ToList();
            var refunds = _ocbcBatch.Where(t => t.Type == '5').ToList();
            var empty = sales.Count == 0 && refunds.Count == 0;
            var fields = new StringBuilder()
                .Append('T').Append('S').Append(version)
                .Append(timestamp).Append(posId).Append(host).Append(new string(' ', 9))
                .Append(empty ? "NU" : "00");
            if (empty)
                fields.Append("00");
            else
                fields.Append("01")
                    .Append("01").Append("OCBC".PadRight(9)).Append('0')
                    .Append(sales.Count.ToString("D3")).Append(sales.Sum(t => t.Amount).ToString("D12"))
                    .Append(refunds.Count.ToString("D3")).Append(refunds.Sum(t => t.Amount).ToString("D12"));
            _ocbcBatch.Clear();
            return Ascii(fields.ToString());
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

        /// <summary>STX, BCD length of the data, the data, ETX and the LRC of all after the STX.</summary>
        private static byte[] FramedWithStx(byte[] data)
        {
            var body = new List<byte>();
            body.AddRange(Bcd(data.Length, 2));
            body.AddRange(data);
            body.Add(Etx);
            var frame = new List<byte> { Stx };
            frame.AddRange(body);
            frame.Add(body.Aggregate((byte)0, (a, b) => (byte)(a ^ b)));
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
