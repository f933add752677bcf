// Replacement for the driver's COM class behind argpay. The real driver reaches the terminal over USB, or over TCP at
// the IP and port it is given, through the vendor's own link, which we can't have; here the driver holds one plain
// terminal per address (USB, or ip:port) and answers as that terminal would, from the request. On the TCP calls it also
// pushes the terminal's display lines to the status address, as the driver does. Card rules: an amount whose minor
// units are 51 is declined; up to 25.00 is approved offline (offline PIN), above online (online PIN). Offline approvals
// wait in the terminal until a realignment sends them (PED status 7, else 2). A void needs the STAN and the amount of
// an approved, not yet voided transaction; a referenced refund may not exceed its original.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PAGAMENTOLib
{
    public partial class argpayClass : argpay
    {
        private static readonly Dictionary<string, Terminal> Terminals = new Dictionary<string, Terminal>();
        private Terminal current;

        public void PagamentoPlus(int cashRegister, int amount, int flags, ref string transactionId, ref string response)
        {
            response = Use(null).Payment(amount);
        }

        public void PaymentPlusTCP(int amount, ref string ip, ref string port, ref string statusIp, ref string statusPort, int socketTimeout, int flags, ref string transactionId, ref string response)
        {
            var terminal = Use(ip + ":" + port);
            Status(statusIp, statusPort, "INSERT CARD", "AMOUNT " + Terminal.Minor(amount));
            response = terminal.Payment(amount, transactionId);
            Status(statusIp, statusPort, terminal.LastOutcome);
        }

        public void Refund(int cashRegister, int amount, ref string transactionId, ref string response)
        {
            response = Use(null).Refund(amount, transactionId);
        }

        public void RefundTCP(int amount, ref string ip, ref string port, ref string statusIp, ref string statusPort, int socketTimeout, int flags, ref string transactionId, ref string response)
        {
            var terminal = Use(ip + ":" + port);
            response = terminal.Refund(amount, transactionId);
            Status(statusIp, statusPort, "REFUND", "AMOUNT " + Terminal.Minor(amount), terminal.LastOutcome);
        }

        public void StornoPlus(int cashRegister, int flags, int amount, ref string transactionId, ref string response)
        {
            response = Use(null).Reversal(amount, transactionId);
        }

        public void ReversalPlusTCP(int amount, ref string ip, ref string port, ref string statusIp, ref string statusPort, int socketTimeout, int flags, ref string transactionId, ref string response)
        {
            var terminal = Use(ip + ":" + port);
            response = terminal.Reversal(amount, transactionId);
            Status(statusIp, statusPort, "REVERSAL", terminal.LastOutcome);
        }

        public void RePrintReceipt(ref string response)
        {
            response = Use(null).LastTransaction();
        }

        public void RePrintReceiptTCP(ref string ip, ref string port, ref string response)
        {
            response = Use(ip + ":" + port).LastTransaction();
        }

        public void RichiestaTotaliHost(int closing, int flags, ref string response)
        {
            response = (current ?? Use(null)).Totals(closing == 1);
        }

        public void GetPedInfo(ref string response)
        {
            response = (current ?? Use(null)).PedInfo();
        }

        public void Riallineamento(ref string response)
        {
            response = (current ?? Use(null)).Realign();
        }

        /// <summary>The terminal at this address (null: the USB one), which later address-less calls also reach.</summary>
        private Terminal Use(string address)
        {
            address = address ?? "USB";
            lock (Terminals)
            {
                if (!Terminals.TryGetValue(address, out var terminal))
                {
                    terminal = new Terminal(address);
                    Terminals[address] = terminal;
                }
                current = terminal;
                return terminal;
            }
        }

        /// <summary>Sends display lines to the status listener; a status listener that isn't there is no error.</summary>
        private static void Status(string ip, string port, params string[] lines)
        {
            if (!int.TryParse(port, out var statusPort))
            {
                return;
            }
            // The plugin opens its status listener on a worker thread just before the call, so it may not be up yet.
            for (var attempt = 0; attempt < 250; attempt++)
            {
                try
                {
                    using (var client = new TcpClient())
                    {
                        client.Connect(ip, statusPort);
                        var stream = client.GetStream();
                        foreach (var line in lines)
                        {
                            var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(line + "\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Flush();
                            // The terminal shows each line for a moment, as a card holder would see it.
                            Thread.Sleep(50);
                        }
                    }
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(20);
                }
            }
        }

        private sealed partial class Terminal
        {
            private const string Currency = "EUR";
            private readonly string terminalId;
            private readonly List<Entry> journal = new List<Entry>();
            private readonly Dictionary<string, (int Count, int Amount)> totals = new Dictionary<string, (int, int)>();
            private int stan;
            private int offlinePending;

            internal Terminal(string address)
            {
                var digits = new string(address.Where(char.IsDigit).ToArray());
                terminalId = (digits.Length > 8 ? digits.Substring(digits.Length - 8) : digits).PadLeft(8, '0');
            }

            internal string LastOutcome { get; private set; } = string.Empty;

            internal static string Minor(int amount) => (amount / 100m).ToString("0.00", CultureInfo.InvariantCulture);

            internal string Payment(int amount, string transactionId = null)
            {
                lock (this)
                {
                    var approved = amount % 100 != 51;
                    var entry = Add("PURCHASE", amount, approved, amount <= 2500 ? "Offline" : "Online");
                    entry.TransactionId = transactionId;
                    var f = Fields(58);
                    f[0] = terminalId; f[1] = amount.ToString(CultureInfo.InvariantCulture); f[2] = approved ? "OK" : "KO";
                    f[3] = entry.Outcome; f[4] = "00"; f[5] = entry.Receipt; f[7] = string.Empty; f[8] = entry.Pan;
                    f[9] = "ICC"; f[10] = entry.AuthCode; f[13] = entry.Stan; f[25] = "PURCHASE";
                    f[30] = entry.Time.ToString("dd/MM/yy", CultureInfo.InvariantCulture); f[31] = entry.Time.ToString("HH:mm", CultureInfo.InvariantCulture);
                    f[34] = entry.Mode; f[57] = Currency;
                    return string.Join(";", f);
                }
            }

            internal string Refund(int amount, string originalStan)
            {
                lock (this)
                {
                    var approved = true;
                    var reason = "TRANSACTION SUCCESSFUL";
                    if (!string.IsNullOrEmpty(originalStan))
                    {
                        var original = journal.FirstOrDefault(e => e.Stan == originalStan && e.Approved && e.Operation == "PURCHASE");
                        if (original == null || amount > original.Amount)
                        {
                            approved = false;
                            reason = original == null ? "ORIGINAL NOT FOUND - DECLINED" : "AMOUNT EXCEEDS ORIGINAL - DECLINED";
                        }
                    }
                    var entry = Add("REFUND", amount, approved, "Online", reason);
                    var f = Fields(47);
                    f[0] = terminalId; f[1] = amount.ToString(CultureInfo.InvariantCulture); f[2] = approved ? "OK" : "KO";
                    f[3] = entry.Outcome; f[4] = entry.Receipt; f[6] = entry.Pan; f[7] = "ICC"; f[8] = entry.AuthCode;
                    f[14] = "REFUND"; f[19] = entry.Time.ToString("dd/MM/yy", CultureInfo.InvariantCulture); f[20] = entry.Time.ToString("HH:mm", CultureInfo.InvariantCulture);
                    f[22] = entry.Stan; f[23] = entry.Mode; f[46] = Currency;
                    return string.Join(";", f);
                }
            }

            internal string Reversal(int amount, string originalStan)
            {
                lock (this)
                {
                    var original = journal.FirstOrDefault(e => (e.Stan == originalStan || (!string.IsNullOrEmpty(originalStan) && e.TransactionId == originalStan)) && e.Approved && e.Operation != "REVERSAL");
                    var approved = original != null && !original.Reversed && original.Amount == amount;
                    var reason = approved ? "TRANSACTION SUCCESSFUL" : original == null ? "ORIGINAL NOT FOUND - DECLINED" : original.Reversed ? "ALREADY REVERSED - DECLINED" : "AMOUNT MISMATCH - DECLINED";
                    if (approved)
                    {
                        original.Reversed = true;
                    }
                    var entry = Add("REVERSAL", amount, approved, "Online", reason);
                    var f = Fields(42);
                    f[0] = terminalId; f[1] = amount.ToString(CultureInfo.InvariantCulture); f[2] = approved ? "OK" : "KO";
                    f[3] = entry.Outcome; f[5] = entry.Receipt; f[9] = approved ? "REVERSAL COMPLETED" : "REVERSAL";
                    f[14] = entry.Time.ToString("dd/MM/yy", CultureInfo.InvariantCulture); f[15] = entry.Time.ToString("HH:mm", CultureInfo.InvariantCulture);
                    f[17] = entry.Stan; f[20] = entry.AuthCode; f[24] = original?.Pan ?? string.Empty; f[41] = Currency;
                    return string.Join(";", f);
                }
            }

            internal string LastTransaction()
            {
                lock (this)
                {
                    var last = journal.LastOrDefault();
                    if (last == null)
                    {
                        return "NO TRANSACTION";
                    }
                    var f = Fields(38);
                    f[0] = last.Receipt; f[4] = last.Operation; f[12] = last.Stan; f[13] = last.Mode; f[14] = "ICC";
                    f[19] = last.Pan; f[36] = Currency; f[37] = Minor(last.Amount);
                    return string.Join(";", f);
                }
            }

            internal string Totals(bool closing)
            {
                lock (this)
                {
                    var text = new StringBuilder();
                    text.Append(closing ? "CHIUSURA (Z)" : "TOTALI (X)").Append('\n');
                    text.Append("TERMINAL ").Append(terminalId).Append('\n');
                    foreach (var operation in new[] { "PURCHASE", "REFUND", "REVERSAL" })
                    {
                        totals.TryGetValue(operation, out var total);
                        text.Append(operation).Append(' ').Append(total.Count).Append(' ').Append(Minor(total.Amount)).Append(' ').Append(Currency).Append('\n');
                    }
                    if (closing)
                    {
                        totals.Clear();
                    }
                    var f = Fields(7);
                    f[0] = terminalId; f[2] = "OK"; f[3] = closing ? "CLOSING SUCCESSFUL" : "TOTALS SUCCESSFUL"; f[6] = text.ToString().TrimEnd('\n');
                    return string.Join(";", f);
                }
            }

            internal string PedInfo()
            {
                var f = Fields(8);
                f[0] = terminalId; f[1] = "OK"; f[2] = "SN" + terminalId; f[3] = "PLAIN-PED"; f[7] = "PEDOS 1.0";
                lock (this)
                {
                    f[4] = offlinePending > 0 ? "7" : "2";
                }
                return string.Join(";", f);
            }

            internal string Realign()
            {
                lock (this)
                {
                    var sent = offlinePending;
                    offlinePending = 0;
                    return "OK;REALIGNMENT SUCCESSFUL;" + sent.ToString(CultureInfo.InvariantCulture);
                }
            }

            private static string[] Fields(int count) => Enumerable.Repeat(string.Empty, count).ToArray();

            private Entry Add(string operation, int amount, bool approved, string mode, string reason = null)
            {
                stan++;
                var entry = new Entry
                {
                    Operation = operation,
                    Amount = amount,
                    Approved = approved,
                    Mode = mode,
                    Stan = stan.ToString("D6", CultureInfo.InvariantCulture),
                    Pan = "************0119",
                    Time = DateTime.Now,
                    AuthCode = approved ? ((stan * 7919) % 1000000).ToString("D6", CultureInfo.InvariantCulture) : string.Empty,
                    Outcome = approved ? "TRANSACTION SUCCESSFUL" : (reason ?? "TRANSACTION DECLINED")
                };
                entry.Receipt = string.Join("\n", new[]
                {
                    "TERMINAL " + terminalId,
                    operation,
                    "CARD " + entry.Pan,
                    "STAN " + entry.Stan,
                    "AMOUNT " + Currency + " " + Minor(amount),
                    entry.Outcome
                });
                journal.Add(entry);
                if (approved && mode == "Offline")
                {
                    offlinePending++;
                }
                if (approved)
                {
                    totals.TryGetValue(operation, out var total);
                    totals[operation] = (total.Count + 1, total.Amount + amount);
                }
                LastOutcome = entry.Outcome;
                return entry;
            }

            private sealed class Entry
            {
                internal string Operation;
                internal string TransactionId;
                internal int Amount;
                internal bool Approved;
                internal bool Reversed;
                internal string Mode;
                internal string Stan;
                internal string Pan;
                internal string AuthCode;
                internal string Outcome;
                internal string Receipt;
                internal DateTime Time;
            }
        }
    }
}
