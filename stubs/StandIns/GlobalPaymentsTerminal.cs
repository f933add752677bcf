// Stand-in for the Global Payments countertop terminal that plugin 033 drives (also for Paystone
// and TD Services): raw TCP, ASCII, no framing bytes. A request is a 2-digit command followed by
// FS (0x1C) separated fields of a 3-digit tag and its value; the reply (under 1024 bytes) starts
// with the command and a status digit (0 = final), then tagged fields (100 type, 101 status,
// 104/105/106/109 amounts in cents, 300 card type, 302 PAN, 400 auth id, 402 text, receipt tags,
// an empty 990 when receipts follow). The plugin then sends 990 (print confirmation) and reads one
// acknowledgement. Computed from the request: amount, tip, cashback, invoice, the authorisations it
// holds (void and completion find theirs by auth id; 17 not found, 18 already voided); cents 10
// decline (status 10); on a sale of cents 99 the terminal closes the line without an answer. Settlement (20) totals the batch in 5xx tags under one 900 record (GS split).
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
    public class GlobalPaymentsTerminal : IStandIn
    {
        public string Name => "globalpayments";
        public int DefaultPort => 8033;

        private const char FS = '\x1c';
        private const char GS = '\x1d';

        private class Txn
        {
            public string Command;
            public long Amount, Tip, Cashback;
            public string AuthId, Invoice, Status;
            public bool Voided;
        }

        private readonly List<Txn> batch = new List<Txn>();
        private string lastReply;
        private int sequence = 100;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            using (cancellationToken.Register(() => listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(cancellationToken); }
                    catch (Exception) { break; }
                    _ = Task.Run(() => Serve(client, cancellationToken));
                }
            }
        }

        private async Task Serve(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var buffer = new byte[1024];
                try
                {
                    while (!cancellationToken.IsCancellationRequested)
                    {
                        int read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                        if (read == 0) return;
                        string reply;
                        lock (batch) reply = Answer(Encoding.ASCII.GetString(buffer, 0, read));
                        if (reply == null) return;
                        var bytes = Encoding.ASCII.GetBytes(reply);
                        await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                    }
                }
                catch (Exception) { }
            }
        }

        private string Answer(string request)
        {
            var parts = request.Split(FS);
            string command = parts[0];
            var tags = parts.Skip(1).Where(p => p.Length >= 3).ToDictionary(p => p.Substring(0, 3), p => p.Substring(3));
            switch (command)
            {
                case "990":
                    return "990";
                case "91":
                    return lastReply ?? "910" + FS + "10117";
                case "22":
                    return lastReply == null ? "220" + FS + "10117" : "220" + lastReply.Substring(lastReply.IndexOf(FS));
                case "20":
                    return Settlement();
                case "00" when tags.TryGetValue("001", out var cents) && cents.EndsWith("99"):
                    return null;
                case "00":
                case "01":
                case "02":
                case "03":
                case "05":
                    return lastReply = Payment(command, tags);
                default:
                    return command + "0" + FS + "10114";
            }
        }

        private string Payment(string command, Dictionary<string, string> tags)
        {
            Txn original = null;
            string status = "00";
            if (command == "05" || command == "02")
            {
                tags.TryGetValue("005", out var authId);
                original = batch.FirstOrDefault(t => t.AuthId == authId && (command == "05" || t.Command == "01"));
                status = original == null ? "17" : original.Voided ? "18" : "00";
            }
            long Amount(string tag) => tags.TryGetValue(tag, out var v) && long.TryParse(v, out var a) ? a : 0;
            var txn = new Txn
            {
                Command = command,
                Amount = command == "05" ? original?.Amount ?? 0 : command == "02" && Amount("001") == 0 ? original?.Amount ?? 0 : Amount("001"),
                Tip = Amount("105"),
                Cashback = Amount("106"),
                Invoice = tags.TryGetValue("110", out var invoice) ? invoice : "",
                AuthId = (++sequence).ToString("000000", CultureInfo.InvariantCulture)
            };
            if (status == "00" && txn.Amount % 100 == 10) status = "10";
            txn.Status = status;
            if (status == "00")
            {
                if (command == "05" || command == "02") original.Voided = true;
                batch.Add(txn);
            }
            var now = DateTime.Now;
            // The card fields (300 card type, 302 masked PAN, 306) carry the same fixed values on
            // every reply, whereas a real terminal reports the card that was actually presented.
            var fields = new List<string>
            {
                command + "0",
                "100" + command, "101" + status,
                "102" + now.ToString("yyMMdd", CultureInfo.InvariantCulture), "103" + now.ToString("HHmmss", CultureInfo.InvariantCulture),
                "104" + txn.Amount, "109" + (txn.Amount + txn.Tip + txn.Cashback),
                "123CAD", "300" + "01", "302" + "************4242", "306" + "1",
                "112" + txn.AuthId, "500" + "001", "601" + "T1234567", "602" + "M7654321",
                "402" + (status == "00" ? "APPROVED" : status == "10" ? "DECLINED" : status == "17" ? "RECORD NOT FOUND" : "ALREADY VOIDED")
            };
            if (txn.Tip > 0) fields.Add("105" + txn.Tip);
            if (txn.Cashback > 0) fields.Add("106" + txn.Cashback);
            if (txn.Invoice != "") fields.Add("110" + txn.Invoice);
            if (status == "00") fields.Add("400" + txn.AuthId);
            fields.Add("990");
            return string.Join(FS.ToString(), fields);
        }

        private string Settlement()
        {
            var done = batch.Where(t => t.Status == "00").ToList();
            long sales = done.Where(t => t.Command == "00" || t.Command == "02").Sum(t => t.Amount);
            long refunds = done.Where(t => t.Command == "03").Sum(t => t.Amount);
            long voids = done.Where(t => t.Command == "05").Sum(t => t.Amount);
            string record = string.Join(GS.ToString(), new[]
            {
                "900",
                "504" + Cents(sales), "505" + done.Count(t => t.Command == "00" || t.Command == "02"),
                "506" + Cents(refunds), "507" + done.Count(t => t.Command == "03"),
                "508" + Cents(voids), "509" + done.Count(t => t.Command == "05"),
                "502" + Cents(sales - refunds - voids), "503" + done.Count
            });
            batch.Clear();
            var now = DateTime.Now;
            return string.Join(FS.ToString(), new[]
            {
                "000", "10020", "10100",
                "102" + now.ToString("yyMMdd", CultureInfo.InvariantCulture), "103" + now.ToString("HHmmss", CultureInfo.InvariantCulture),
                "500001", "601T1234567", "602M7654321", record
            });
        }

        private static string Cents(long cents) => cents.ToString(CultureInfo.InvariantCulture);
    }
}
