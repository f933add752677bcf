// Stand-in for the Viva (Cyprus) ECR terminal (part 057): TCP on 127.0.0.1. A request is a 2-byte
// big-endian length and an ASCII message "ECR0102<cmd>/S<session>/F<minor>:<iso>:2/D../R../H../T<id>/G../M<tip>"
// (cmd A purchase, Z refund, S with /L last transaction, T X report, W Z report). Each answer is
// SOH, a length byte and "MEL0102<cmd>/..." in its own write: first the acknowledgement echoing the
// amount (F<minor>, F0 for reports and recalls), for amounts over 500.00 a currency-conversion notice
// (I/S../F<amount>:<currency>:2:<rate>, the card being a USD card), then the result
// ".../X00/<16 card subfields>" (X33, with no card data, declined when the cents are 51). Errors are E/<code>: 003 for a
// message it can't read, 004 for a currency other than EUR, 888 for a report of an empty batch,
// "DTRANS NOT FOUND" for a recall with nothing to recall.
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
    public class VivaCYStandIn : IStandIn
    {
        public string Name => "vivacy";
        public int DefaultPort => 8057;

        private const int Euro = 978;
        private readonly object sync = new object();
        private readonly List<(char Command, int Amount)> batch = new List<(char, int)>();
        private string lastResult;
        private char lastCommand;
        private int counter;
        private int batchNumber = 1;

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
                    while (true)
                    {
                        var header = ReadExactly(stream, 2);
                        if (header == null) return;
                        var body = ReadExactly(stream, (header[0] << 8) | header[1]);
                        if (body == null) return;
                        foreach (var message in Answer(Encoding.ASCII.GetString(body)))
                        {
                            var bytes = Encoding.ASCII.GetBytes(message);
                            var framed = new byte[bytes.Length + 2];
                            framed[0] = 0x01;
                            framed[1] = (byte)(bytes.Length & 0x7F);
                            bytes.CopyTo(framed, 2);
                            stream.Write(framed, 0, framed.Length);
                            stream.Flush();
                            // The ECR reads each message until nothing more is buffered: keep them apart
                            // by more than a loaded test process takes to start that read (60 ms was not).
                            Thread.Sleep(500);
                        }
                    }
                }
                catch (Exception)
                {
                    // The ECR closed the connection.
                }
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n == 0) return null;
                read += n;
            }
            return buffer;
        }

        private IEnumerable<string> Answer(string request)
        {
            var parts = request.Split('/');
            if (parts.Length < 2 || !parts[0].StartsWith("ECR0102") || parts[0].Length != 8)
            {
                return new[] { "MEL0102E/003" };
            }
            var command = parts[0][7];
            var field = parts.Skip(1).Where(p => p.Length > 0).GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.First().Substring(1));
            var session = field.TryGetValue('S', out var s) ? s : "";
            var header = "MEL0102" + command + "/S" + session;
            if (!field.TryGetValue('F', out var amountField))
            {
                return new[] { "MEL0102E/003" };
            }
            var amountParts = amountField.Split(':');
            if (amountParts.Length < 2 || !int.TryParse(amountParts[0], out var amount) || !int.TryParse(amountParts[1], out var currency))
            {
                return new[] { "MEL0102E/003" };
            }
            if (currency != Euro)
            {
                return new[] { "MEL0102E/004" };
            }
            lock (sync)
            {
                switch (command)
                {
                    case 'A':
                    case 'Z':
                        return Transaction(command, header, amount, field.TryGetValue('T', out var t) ? t : "0");
                    case 'S':
                        if (!field.ContainsKey('L')) return new[] { "MEL0102E/003" };
                        if (lastResult == null) return new[] { header + "/F0", "MEL0102E/DTRANS NOT FOUND" };
                        return new[] { header + "/F0", lastResult };
                    case 'T':
                    case 'W':
                        return Report(command, header);
                    default:
                        return new[] { "MEL0102E/003" };
                }
            }
        }

        private IEnumerable<string> Transaction(char command, string header, int amount, string transactionId)
        {
            var messages = new List<string> { header + "/F" + amount };
            bool foreignCard = amount > 50000;
            if (foreignCard && command == 'A')
            {
                // The card is a USD card: the terminal offers the customer its own currency.
                var rate = 1.0850m;
                messages.Add("MEL0102I/" + header.Substring(9) + "/F" + decimal.ToInt32(amount * rate) + ":840:2:" + rate.ToString(CultureInfo.InvariantCulture));
            }
            if (amount % 100 == 51)
            {
                lastResult = header + "/X33";
                lastCommand = command;
                messages.Add(lastResult);
                return messages;
            }
            counter++;
            var pan = foreignCard ? "5413330000009999" : "4761739001010119";
            var eftId = "VW" + counter.ToString("D6") + (transactionId == "0" ? "" : "-" + transactionId);
            var sub = new string[16];
            sub[0] = foreignCard ? "MASTERCARD" : "VISA";
            sub[1] = pan.Substring(0, 6) + "******" + pan.Substring(12);
            sub[2] = foreignCard ? "840" : "978";
            sub[3] = "C";
            sub[4] = "0";
            sub[5] = "0";
            sub[6] = amount.ToString();
            sub[7] = "2";
            sub[8] = ((counter * 7919 + amount) % 1000000).ToString("D6");
            sub[9] = "00";
            sub[10] = command == 'A' ? "SALE" : "REFUND";
            sub[11] = batchNumber.ToString("D3");
            sub[12] = counter.ToString("D6");
            sub[13] = transactionId;
            sub[14] = eftId;
            sub[15] = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            lastResult = header + "/X00/" + string.Join(":", sub);
            lastCommand = command;
            batch.Add((command, amount));
            messages.Add(lastResult);
            return messages;
        }

        private IEnumerable<string> Report(char command, string header)
        {
            if (batch.Count == 0)
            {
                return new[] { header + "/F0", "MEL0102E/888" };
            }
            var sales = batch.Where(b => b.Command == 'A').ToList();
            var refunds = batch.Where(b => b.Command == 'Z').ToList();
            var totals = $"{sales.Count}:{sales.Sum(b => b.Amount)}:{refunds.Count}:{refunds.Sum(b => b.Amount)}:{batchNumber:D3}";
            if (command == 'W')
            {
                batch.Clear();
                batchNumber++;
            }
            return new[] { header + "/F0", header + "/X00/" + totals };
        }
    }
}
