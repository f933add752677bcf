// Stand-in for the Redeban card terminal (part 022), serial-over-TCP: a run links the plugin's COM
// port to this listener with a virtual serial pair (socat PTY,link=COMnn,raw,echo=0 TCP:127.0.0.1:port).
// Frames are STX, 2-byte BCD length, 17-byte header ("6000000000", '1', indicator, 2-digit
// transaction code, 2-digit response code, '0'), fields (FS, 2 ASCII digits type, 2-byte binary
// length, value), ETX, LRC (XOR of length..ETX); a lone 0x06 is an ACK. Answers are computed from
// the request: the card read answers (card number as BIN, two masked digits, last four) the init message (total ending in 13: no card read), the
// purchase answer echoes the amounts (total ending in 51: declined "01", in 02: wrong PIN "02"),
// a void needs the supervisor password 1234 and the receipt number of an approved purchase.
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
    public class RedebanStandIn : IStandIn
    {
        public string Name => "redeban";
        public int DefaultPort => 7039;

        public const string SupervisorPassword = "1234";
        private static readonly HashSet<int> TextFields = new HashSet<int> { 1, 3, 30, 11, 33, 34, 35, 66, 67, 71, 74, 75, 78, 79, 80, 81, 82, 84, 92, 93, 94, 95, 96 };

        private readonly object gate = new object();
        private readonly Dictionary<string, long> approved = new Dictionary<string, long>();
        private int sequence;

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

        private async Task ServeAsync(TcpClient client, CancellationToken ct)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new List<byte>();
                var chunk = new byte[4096];
                try
                {
                    while (true)
                    {
                        int n = await stream.ReadAsync(chunk, 0, chunk.Length, ct);
                        if (n == 0) return;
                        buffer.AddRange(chunk.Take(n));
                        while (TryTakeFrame(buffer, out var frame))
                        {
                            var reply = Answer(frame);
                            var bytes = new List<byte> { 6 };
                            bytes.AddRange(reply);
                            await stream.WriteAsync(bytes.ToArray(), 0, bytes.Count, ct);
                        }
                    }
                }
                catch (IOException) { }
                catch (OperationCanceledException) { }
            }
        }

        /// <summary>Drops ACKs and noise before STX, takes one whole frame when its length and ETX/LRC are in.</summary>
        private static bool TryTakeFrame(List<byte> buffer, out byte[] body)
        {
            body = null;
            int stx = buffer.IndexOf(2);
            if (stx < 0) { buffer.Clear(); return false; }
            if (stx > 0) buffer.RemoveRange(0, stx);
            if (buffer.Count < 3) return false;
            int length = Bcd(buffer[1]) * 100 + Bcd(buffer[2]);
            int total = 1 + 2 + length + 2;
            if (buffer.Count < total) return false;
            body = buffer.GetRange(3, length).ToArray();
            buffer.RemoveRange(0, total);
            return true;
        }

        private static int Bcd(byte b) => (b >> 4) * 10 + (b & 0xF);

        private byte[] Answer(byte[] body)
        {
            string header = Encoding.ASCII.GetString(body, 0, 17);
            int code = int.Parse(header.Substring(12, 2), CultureInfo.InvariantCulture);
            var fields = ReadFields(body);
            fields.TryGetValue(40, out var totalText);
            long total = long.TryParse(totalText, out var t) ? t : 0;

            if (code == 2)
                return Void(fields);

            // Purchase: the init message (carries field 69) is answered by the card read, the
            // purchase message by the authorisation.
            if (fields.ContainsKey(69))
            {
                // Every card read in this stub returns the same masked test number (or all zeros
                // for a total ending in 13), not a number read from a card.
                string card = total % 100 == 13 ? "000000000000" : "411111**1111";
                return Frame(0, "00", new[] { (30, card), (40, Digits(total, 12)) });
            }

            string responseCode = total <= 0 ? "01" : total % 100 == 51 ? "01" : total % 100 == 2 ? "02" : "00";
            int n = Interlocked.Increment(ref sequence);
            string receipt = n.ToString("000000", CultureInfo.InvariantCulture);
            if (responseCode == "00")
                lock (gate) approved[receipt] = total;
            var now = DateTime.Now;
            var reply = new List<(int, string)>
            {
                (0, responseCode),
                (1, responseCode == "00" ? ((total * 7 + n) % 1000000).ToString("000000", CultureInfo.InvariantCulture) : "      "),
                (3, "050"),
                (30, "411111**1111"),
                (35, "VISA"),
                (40, Digits(total, 12)),
                (41, fields.TryGetValue(41, out var iva) ? iva : Digits(0, 12)),
                (43, fields.TryGetValue(43, out var tip) ? tip : Digits(0, 12)),
                (65, receipt),
                (66, fields.TryGetValue(66, out var invoice) ? invoice : ""),
                (67, total >= 1000 ? "03" : "00"),
                (77, Digits(n, 12)),
                (78, "TERM0001"),
                (79, "0012345678"),
                (80, now.ToString("yyMMdd", CultureInfo.InvariantCulture)),
                (81, now.ToString("HHmmss", CultureInfo.InvariantCulture))
            };
            return Frame(0, responseCode, reply);
        }

        private byte[] Void(Dictionary<int, string> fields)
        {
            fields.TryGetValue(65, out var receipt);
            fields.TryGetValue(84, out var password);
            long amount;
            bool found;
            lock (gate)
            {
                // The supervisor password is fixed to 1234 in this stub, whereas a live terminal
                // takes the password set up for it.
                found = receipt != null && approved.TryGetValue(receipt, out amount) && password?.Trim() == SupervisorPassword;
                if (!found || !approved.Remove(receipt, out amount)) amount = 0;
            }
            string responseCode = found ? "00" : "01";
            return Frame(2, responseCode, new[]
            {
                (0, responseCode),
                (1, found ? "V" + receipt.Substring(1) : "      "),
                (3, "050"),
                (30, "411111**1111"),
                (35, "VISA"),
                (40, Digits(amount, 12)),
                (65, receipt ?? "")
            });
        }

        private static Dictionary<int, string> ReadFields(byte[] body)
        {
            var fields = new Dictionary<int, string>();
            int i = 17;
            while (i < body.Length)
            {
                if (body[i] != 0x1C) { i++; continue; }
                int type = (body[i + 1] & 0xF) * 10 + (body[i + 2] & 0xF);
                int length = (body[i + 3] << 8) | body[i + 4];
                var value = body.Skip(i + 5).Take(length).ToArray();
                fields[type] = TextFields.Contains(type)
                    ? Encoding.ASCII.GetString(value).Trim()
                    : new string(value.Select(b => (char)('0' + (b & 0xF))).ToArray());
                i += 5 + length;
            }
            return fields;
        }

        private static string Digits(long value, int width) => value.ToString(new string('0', width), CultureInfo.InvariantCulture);

        private static byte[] Frame(int transactionCode, string responseCode, IEnumerable<(int Type, string Value)> fields)
        {
            var body = new List<byte>();
            body.AddRange(Encoding.ASCII.GetBytes("6000000000" + "1" + "1" + transactionCode.ToString("00", CultureInfo.InvariantCulture) + responseCode + "0"));
            foreach (var (type, value) in fields)
            {
                var bytes = Encoding.ASCII.GetBytes(value ?? "");
                body.Add(0x1C);
                body.AddRange(Encoding.ASCII.GetBytes(type.ToString("00", CultureInfo.InvariantCulture)));
                body.Add((byte)(bytes.Length >> 8));
                body.Add((byte)(bytes.Length & 0xFF));
                body.AddRange(bytes);
            }
            int length = body.Count;
            var framed = new List<byte> { (byte)(((length / 1000) % 10) << 4 | (length / 100) % 10), (byte)(((length / 10) % 10) << 4 | length % 10) };
            framed.AddRange(body);
            framed.Add(3);
            byte lrc = 0;
            foreach (var b in framed) lrc ^= b;
            framed.Add(lrc);
            framed.Insert(0, 2);
            return framed.ToArray();
        }
    }
}
