// Stand-in for the Planet Payment terminal (part 055): TCP on 127.0.0.1, one XML Request document in,
// one XML Response document (root Response) out per connection. Answers by MainType: CheckStatus,
// EftSettlementEmv (Sale/Refund/Completion-Terminal and the -Reversal types), EftAuthorizationEmv
// (PreAuth-Terminal, TopUp, PreAuth-Reversal), EftData (a transaction by sequence number), ShiftCloseOpen
// (totals of the shift, then a new shift) and Cancel (of the transaction in progress, by sequence
// number). The customer takes 500 ms at the terminal (at cents 52 until a cancel, at most 20 s); the
// issuer declines an amount whose cents are 51;
// reversals, top-ups and completions must name a transaction the terminal made. A card-on-file request
// (COFIndicator) gets a token; a request with a token pays with the card it stands for.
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
using System.Xml.Linq;

namespace StandIns
{
    public class PlanetPaymentStandIn : IStandIn
    {
        public string Name => "planetpayment";
        public int DefaultPort => 8055;

        private sealed class Txn
        {
            public string TransRefNum, SequenceNumber, TransType, AuthCode, CardNumber, Token, ResultCode, ResultText, BankResponseCode, TimeStamp, Receipt;
            public decimal Amount;
            public bool Reversed, Open;
        }

        private readonly object sync = new object();
        private readonly List<Txn> journal = new List<Txn>();
        private readonly List<Txn> shift = new List<Txn>();
        private readonly Dictionary<string, CancellationTokenSource> inProgress = new Dictionary<string, CancellationTokenSource>();
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private int counter;
        private int shiftNumber = 1;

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
                    var reader = new StreamReader(stream, Encoding.UTF8);
                    var text = new StringBuilder();
                    int c;
                    while ((c = reader.Read()) != -1)
                    {
                        text.Append((char)c);
                        if (text.ToString().TrimEnd().EndsWith("</Request>")) break;
                    }
                    if (text.Length == 0) return;
                    var answer = Answer(XDocument.Parse(text.ToString().Trim()).Root);
                    var bytes = Encoding.UTF8.GetBytes(answer.ToString(SaveOptions.DisableFormatting));
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                    // Give the client time to read before the socket goes.
                    Thread.Sleep(50);
                }
                catch (Exception)
                {
                    // A client that goes away or sends no XML just loses its connection.
                }
            }
        }

        private XElement Answer(XElement request)
        {
            string F(string name) => (string)request.Element(name);
            var mainType = F("MainType");
            if (mainType != "CheckStatus" && string.IsNullOrEmpty(F("RequesterLocationId")))
            {
                return Response(mainType, "9", "LOCATION MISSING");
            }
            switch (mainType)
            {
                case "CheckStatus":
                    lock (sync) return Response(mainType, "0", "OK", ("TerminalStatus", inProgress.Count > 0 ? "Busy" : "Idle"));
                case "Cancel":
                    return Cancel(F("SequenceNumberToCancel"));
                case "EftData":
                    return EftData(F("SequenceNumber"));
                case "ShiftCloseOpen":
                    return CloseShift();
                case "EftSettlementEmv":
                    return Transaction(mainType, F("EftSettlementType"), request);
                case "EftAuthorizationEmv":
                    return Transaction(mainType, F("EftAuthorizationType"), request);
                default:
                    return Response(mainType, "9", "UNKNOWN REQUEST");
            }
        }

        private XElement Transaction(string mainType, string transType, XElement request)
        {
            string F(string name) => (string)request.Element(name);
            if (!decimal.TryParse(F("Amount"), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
            {
                return Response(mainType, "9", "INVALID AMOUNT", ("TransType", transType));
            }
            var sequence = F("SequenceNumber") ?? string.Empty;
            var reference = F("RequesterTransRefNum");

            // Follow-ups of an earlier transaction: the terminal looks the original up first.
            Txn original = null;
            string wanted = transType switch
            {
                "Sale-Reversal" => "Sale-Terminal",
                "Refund-Reversal" => "Refund-Terminal",
                "Completion-Reversal" => "Completion-Terminal",
                "Completion-Terminal" => "PreAuth-Terminal",
                "TopUp" => "PreAuth-Terminal",
                "PreAuth-Reversal" => "PreAuth-Terminal",
                _ => null
            };
            if (wanted == null && transType != "Sale-Terminal" && transType != "Refund-Terminal" && transType != "PreAuth-Terminal")
            {
                return Response(mainType, "9", "UNKNOWN TRANSACTION TYPE", ("TransType", transType));
            }
            if (wanted != null)
            {
                lock (sync) original = journal.FirstOrDefault(t => t.TransRefNum == reference && t.TransType == wanted && t.ResultCode == "0");
                bool usable = original != null && !original.Reversed && (wanted != "PreAuth-Terminal" || original.Open);
                if (!usable)
                {
                    return Record(new Txn { SequenceNumber = sequence, TransType = transType, Amount = amount, ResultCode = "1", ResultText = "ORIGINAL TRANSACTION NOT FOUND", BankResponseCode = "25" }, request);
                }
                if (transType == "Completion-Terminal" && (amount > original.Amount || F("BankAuthCode") != original.AuthCode))
                {
                    return Record(new Txn { SequenceNumber = sequence, TransType = transType, Amount = amount, ResultCode = "1", ResultText = "COMPLETION DOES NOT MATCH THE AUTHORIZATION", BankResponseCode = "13" }, request);
                }
            }

            // The customer at the terminal; a Cancel for this sequence number ends it.
            var cancel = new CancellationTokenSource();
            lock (sync) inProgress[sequence] = cancel;
            bool cancelled = cancel.Token.WaitHandle.WaitOne(original != null ? 50 : decimal.Remainder(amount * 100, 100) == 52 ? 20000 : 500);
            lock (sync) inProgress.Remove(sequence);

            var txn = new Txn { SequenceNumber = sequence, TransType = transType, Amount = amount };
            var token = F("Token");
            // Any payment without a known token is given one fixed card number, or the original's
            // card for a follow-up. A real terminal reports the card that was actually presented.
            txn.CardNumber = token != null && tokens.TryGetValue(token, out var tokenCard) ? tokenCard : original?.CardNumber ?? "4761739001010119";
            if (cancelled)
            {
                (txn.ResultCode, txn.ResultText, txn.BankResponseCode) = ("2", "CANCELLED", "");
            }
            else if (decimal.Remainder(amount * 100, 100) == 51)
            {
                (txn.ResultCode, txn.ResultText, txn.BankResponseCode) = ("1", "DECLINED INSUFFICIENT FUNDS", "51");
            }
            else
            {
                (txn.ResultCode, txn.ResultText, txn.BankResponseCode) = ("0", "APPROVED", "00");
                txn.AuthCode = original != null && transType != "TopUp" ? original.AuthCode : ((Interlocked.Increment(ref counter) * 7919 + (int)(amount * 100)) % 1000000).ToString("D6");
                lock (sync)
                {
                    if (original != null)
                    {
                        if (transType == "TopUp") original.Amount += amount;
                        else if (wanted == "PreAuth-Terminal") original.Open = false;
                        else original.Reversed = true;
                    }
                    txn.Open = transType == "PreAuth-Terminal";
                    if (!string.IsNullOrEmpty(F("COFIndicator")) && token == null)
                    {
                        txn.Token = "TK" + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
                        tokens[txn.Token] = txn.CardNumber;
                    }
                }
            }
            return Record(txn, request);
        }

        private XElement Record(Txn txn, XElement request)
        {
            lock (sync)
            {
                txn.TransRefNum = "PP" + Interlocked.Increment(ref counter).ToString("D8");
                txn.TimeStamp = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                txn.Receipt = string.Join("\n",
                    "TERMINAL " + ((string)request.Element("EmvTerminalId") ?? ""),
                    txn.TransType.ToUpperInvariant(),
                    "CARD " + Mask(txn.CardNumber),
                    "AMOUNT " + txn.Amount.ToString("0.00", CultureInfo.InvariantCulture),
                    "REF " + txn.TransRefNum + (txn.AuthCode != null ? " AUTH " + txn.AuthCode : ""),
                    txn.ResultText);
                journal.Add(txn);
                if (txn.ResultCode == "0") shift.Add(txn);
                return TxnResponse((string)request.Element("MainType"), txn);
            }
        }

        /// <summary>
        /// CardExpiryDate is always the fixed value 2812. EntryMode and Cvm depend only on whether
        /// the amount is at most 50. A real terminal takes these from the card it read and how it
        /// was read.
        /// </summary>
        private XElement TxnResponse(string mainType, Txn txn) => Response(mainType, txn.ResultCode, txn.ResultText,
            ("TransType", txn.TransType),
            ("BankResponseCode", txn.BankResponseCode),
            ("BankAuthCode", txn.AuthCode),
            ("TransRefNum", txn.TransRefNum),
            ("SequenceNumber", txn.SequenceNumber),
            ("Amount", txn.Amount.ToString("0.00", CultureInfo.InvariantCulture)),
            ("CardNumber", Mask(txn.CardNumber)),
            ("CardExpiryDate", "2812"),
            ("CardType", txn.CardNumber?.StartsWith("4") == true ? "VISA" : "MASTERCARD"),
            ("EntryMode", txn.Amount <= 50 ? "T" : "C"),
            ("Cvm", txn.ResultCode != "0" ? null : txn.Amount <= 50 ? "N" : "P"),
            ("Token", txn.Token),
            ("SCATransRef", txn.Token != null ? txn.TransRefNum : null),
            ("TimeStamp", txn.TimeStamp),
            ("Receipt", txn.Receipt + "\nCUSTOMER COPY"),
            ("MerchantReceipt", txn.Receipt + "\nMERCHANT COPY"));

        private XElement Cancel(string sequence)
        {
            // The cancel may overtake the request it cancels on its own connection: wait for it briefly.
            for (int i = 0; i < 20; i++)
            {
                lock (sync)
                {
                    if (sequence != null && inProgress.TryGetValue(sequence, out var cts))
                    {
                        cts.Cancel();
                        return Response("Cancel", "0", "CANCEL ACCEPTED", ("SequenceNumber", sequence));
                    }
                }
                Thread.Sleep(10);
            }
            return Response("Cancel", "1", "NO TRANSACTION IN PROGRESS", ("SequenceNumber", sequence));
        }

        private XElement EftData(string sequence)
        {
            lock (sync)
            {
                var txn = journal.LastOrDefault(t => t.SequenceNumber == sequence) ?? journal.LastOrDefault(t => t.TransRefNum == sequence);
                return txn == null ? Response("EftData", "9", "TRANSACTION NOT FOUND", ("SequenceNumber", sequence)) : TxnResponse("EftData", txn);
            }
        }

        private XElement CloseShift()
        {
            lock (sync)
            {
                var lines = new List<string> { "SHIFT " + shiftNumber + " CLOSED" };
                foreach (var group in shift.GroupBy(t => t.TransType).OrderBy(g => g.Key))
                {
                    lines.Add($"{group.Key} {group.Count()} {group.Sum(t => t.Amount).ToString("0.00", CultureInfo.InvariantCulture)}");
                }
                lines.Add("TRANSACTIONS " + shift.Count);
                shift.Clear();
                shiftNumber++;
                lines.Add("SHIFT " + shiftNumber + " OPEN");
                return Response("ShiftCloseOpen", "0", "SHIFT CLOSED", ("Receipt", string.Join("\n", lines)));
            }
        }

        private static string Mask(string pan) => pan == null || pan.Length < 10 ? pan : pan.Substring(0, 6) + new string('*', pan.Length - 10) + pan.Substring(pan.Length - 4);

        private static XElement Response(string mainType, string resultCode, string resultText, params (string name, string value)[] fields)
        {
            var response = new XElement("Response", new XElement("MainType", mainType));
            foreach (var (name, value) in fields.Where(f => f.name == "TransType" && f.value != null)) response.Add(new XElement(name, value));
            response.Add(new XElement("ResultCode", resultCode), new XElement("ResultText", resultText));
            foreach (var (name, value) in fields.Where(f => f.name != "TransType" && f.value != null)) response.Add(new XElement(name, value));
            return response;
        }
    }
}
