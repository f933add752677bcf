// Stand-in for the Ixdara UK terminal that plugin 034 drives: comma-separated text lines ending in
// "\n" on two TCP ports. The main port takes commands (L2 login, O logout, T transaction, CONTTXN
// continue, GETLASTTXN, REP receipts and reports, OLS) and answers result lines; the status port
// (main port + 1) carries status lines "0,0,<status code>,<text>[,XML=...]": one on connect, one
// after each state change, paced so the plugin reads one line per read. Answers are computed from
// the request: the amount and type of the transaction, the login state, the transactions taken
// (X and Z reports total them, Z clears them). Pence 05 are declined (result 5). Other pence raise
// the prompt whose status code they read as, each answered by its own CONTTXN actions (5 sends the
// last receipt again): pence 11 ask for cashback before authorising (29 with CASHBACK= adds it to the
// total, 30 takes none); pence 24 give a voice referral (7 with AUTHCODE= approves with that code,
// 8 declines); pence 20 ask to confirm the auth code, the amount in pence as 6 digits (20 approves
// with it, 21 declines); pence 18 ask for a signature check after the merchant receipt (3 accepts,
// 4 declines); pence 56 ask after authorising whether to print the customer receipt (status 256:
// 73 prints it, 74 does not). Any other action counts as the prompt's second one. Cashback and auth
// code go onto the receipts, the cashback (and the total with it) into the result line too. Pence 19
// give a short result line of 19 fields (up to the verification method, no currency).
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
    public class IxdaraUKTerminal : IStandIn
    {
        public string Name => "ixdara-uk";
        public int DefaultPort => 25000;

        public static int StatusPortOf(int mainPort) => mainPort + 1;

        private class Txn
        {
            public string Type, Reference, Result, Line, AuthCode;
            public decimal Amount, Cashback;
            public bool NoCustomerCopy;
        }

        private readonly object sync = new object();
        private readonly List<Txn> batch = new List<Txn>();
        private NetworkStream statusStream;
        private TcpListener statusListener;
        private bool loggedIn;
        private Txn pending, last;
        private int prompt;
        private string lastReceiptLine;
        private bool idle = true;
        private int counter = 5000;

        public async Task RunAsync(int port, CancellationToken cancellationToken)
        {
            await Task.WhenAll(Listen(port, false, cancellationToken), Listen(StatusPortOf(port), true, cancellationToken));
        }

        private async Task Listen(int port, bool status, CancellationToken cancellationToken)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            if (status) statusListener = listener;
            using (cancellationToken.Register(() => listener.Stop()))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(cancellationToken); }
                    catch (Exception) { break; }
                    if (status)
                    {
                        lock (sync) statusStream = client.GetStream();
                        Push(loggedIn ? "46,Ready" : "45,Login Required");
                        _ = Task.Run(() => Drain(client, cancellationToken));
                    }
                    else
                        _ = Task.Run(() => ServeMain(client, cancellationToken));
                }
            }
        }

        private static async Task Drain(TcpClient client, CancellationToken cancellationToken)
        {
            var buffer = new byte[256];
            try { while (await client.GetStream().ReadAsync(buffer, 0, buffer.Length, cancellationToken) > 0) { } }
            catch (Exception) { }
        }

        /// <summary>Writes one status line and waits so that the plugin reads it alone.</summary>
        private void Push(string codeAndText)
        {
            lock (sync)
            {
                try
                {
                    var bytes = Encoding.ASCII.GetBytes("0,0," + codeAndText + "\n");
                    statusStream?.Write(bytes, 0, bytes.Length);
                }
                catch (Exception) { }
            }
            if (codeAndText.StartsWith("170,") || codeAndText.StartsWith("530,"))
                lastReceiptLine = codeAndText;
            idle = codeAndText.StartsWith("46,") || codeAndText.StartsWith("45,");
            Thread.Sleep(200);
        }

        private async Task ServeMain(TcpClient client, CancellationToken cancellationToken)
        {
            using (client)
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                try
                {
                    string line;
                    while ((line = await reader.ReadLineAsync(cancellationToken)) != null)
                    {
                        // The plugin opens the status port before it sends; take that connection first.
                        SpinWait.SpinUntil(() => statusListener == null || !statusListener.Pending(), 500);
                        Thread.Sleep(20);
                        string reply = Answer(line.Trim());
                        if (reply != null)
                        {
                            var bytes = Encoding.ASCII.GetBytes(reply + "\n");
                            await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        private string Answer(string line)
        {
            var fields = line.Split(',');
            switch (fields[0])
            {
                case "L2":
                    bool ok = fields.Length > 2 && fields[1] != "" && fields[2] != "";
                    loggedIn = loggedIn || ok;
                    Push(loggedIn ? "46,Ready" : "45,Login Required");
                    return ok ? "0,1,Login OK" : "-85,1,Login failed";
                case "O":
                    loggedIn = false;
                    Push("45,Login Required");
                    return "0,1,Logout OK";
                case "T":
                    return Transaction(fields);
                case "CONTTXN":
                    return Continue(fields);
                case "GETLASTTXN":
                    return last?.Line ?? "-30,1,No transaction";
                case "REP":
                    return Report(fields.Length > 1 ? fields[1] : "");
                case "OLS":
                    return "0,1,No offline transactions";
                default:
                    return "-99,1,Unknown command";
            }
        }

        private string Transaction(string[] fields)
        {
            if (!loggedIn)
                return "-85,1,Login required";
            var txn = new Txn
            {
                Type = fields.Length > 2 && fields[2] == "02" ? "Refund" : "Sale",
                Amount = decimal.Parse(fields[10], CultureInfo.InvariantCulture),
                Reference = fields.Length > 22 && fields[22] != "" ? fields[22] : (++counter).ToString(CultureInfo.InvariantCulture)
            };
            int pence = (int)(txn.Amount * 100 % 100);
            txn.Result = pence == 5 ? "5" : "0";
            Push("32,Starting Transaction");
            return Steps(txn, 0);
        }

        /// <summary>Goes on from step <paramref name="from"/> (1 after the cashback prompt, 2 after the prompts that
        /// follow authorising, 3 after the signature check) and stops at the prompt the pence ask for.</summary>
        private string Steps(Txn txn, int from)
        {
            int pence = (int)(txn.Amount * 100 % 100);
            if (from < 1 && pence == 11)
                return Ask(txn, 11, "Waiting For Cashback");
            if (from < 2)
            {
                Push("14,Authorising");
                if (pence == 24)
                    return Ask(txn, 24, "Referral Pending;Tel 0800 555 0123;Ref " + txn.Reference);
                if (pence == 20)
                {
                    txn.AuthCode = ((int)(txn.Amount * 100)).ToString("D6", CultureInfo.InvariantCulture);
                    return Ask(txn, 20, "Check The Auth Code;AuthCode " + txn.AuthCode);
                }
                if (pence == 56)
                    return Ask(txn, 256, "Customer Receipt Required");
            }
            if (from < 3)
            {
                Push("17,Printing Merchant Receipt");
                Push("170,Merchant Receipt," + Voucher(txn, "Merchant"));
                if (pence == 18 && txn.Result == "0")
                    return Ask(txn, 18, "Verify Signature");
            }
            return Finish(txn);
        }

        private string Ask(Txn txn, int code, string text)
        {
            pending = txn;
            prompt = code;
            Push(code + "," + text);
            return null;
        }

        private string Continue(string[] fields)
        {
            string action = fields.Length > 1 ? fields[1] : "";
            string value = fields.Length > 2 ? fields[2].Substring(fields[2].IndexOf('=') + 1) : "";
            if (action == "5")
            {
                // Reprint: the last receipt is sent again, then the state it was in.
                bool done = idle;
                if (lastReceiptLine != null) Push(lastReceiptLine);
                if (done) Push("46,Ready");
                return null;
            }
            var txn = pending;
            pending = null;
            if (txn == null)
                return "-30,1,No transaction in progress";
            switch (prompt)
            {
                case 11:
                    if (action == "29") txn.Cashback = decimal.Parse(value, CultureInfo.InvariantCulture);
                    break;
                case 24:
                    if (action == "7") txn.AuthCode = value; else txn.Result = "5";
                    break;
                case 20:
                    if (action != "20") { txn.AuthCode = null; txn.Result = "5"; }
                    break;
                case 256:
                    txn.NoCustomerCopy = action != "73";
                    break;
                default:
                    if (action != "3") txn.Result = "5";
                    break;
            }
            Push("21,Confirming Transaction");
            return Steps(txn, prompt == 11 ? 1 : prompt == 18 ? 3 : 2);
        }

        private string Finish(Txn txn)
        {
            if (!txn.NoCustomerCopy)
            {
                Push("53,Printing Customer Receipt");
                Push("530,Customer Receipt," + Voucher(txn, "Customer"));
            }
            var now = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            var result = new string[40];
            result[0] = txn.Result; result[1] = "1";
            result[2] = (txn.Amount + txn.Cashback).ToString("0.00", CultureInfo.InvariantCulture); result[3] = txn.Cashback.ToString("0.00", CultureInfo.InvariantCulture); result[4] = "0.00";
            result[5] = "************0010"; result[6] = "1228"; result[9] = now; result[12] = "VISA";
            result[17] = txn.Result == "0" ? "AUTHORISED" : "DECLINED"; result[18] = "ICC PIN Only"; result[19] = "826";
            result[37] = txn.Reference;
            txn.Line = string.Join(",", result.Take((int)(txn.Amount * 100 % 100) == 19 ? 19 : result.Length).Select(r => r ?? ""));
            last = txn;
            if (txn.Result == "0") batch.Add(txn);
            Push("46,Ready");
            // One more Ready for the next status read (the plugin reads one before each job).
            Task.Run(() => { Thread.Sleep(600); Push("46,Ready"); });
            return txn.Line;
        }

        private string Report(string kind)
        {
            switch (kind)
            {
                case "101":
                case "102":
                    if (last == null) { Push("46,Ready"); return "-30,1,No receipt"; }
                    // The copy asked for comes first, then the other copy.
                    string type = kind == "101" ? "Merchant" : "Customer", other = kind == "101" ? "Customer" : "Merchant";
                    Push((kind == "101" ? "170," : "530,") + type + " Receipt," + Voucher(last, type, duplicate: true));
                    Push((kind == "101" ? "530," : "170,") + other + " Receipt," + Voucher(last, other, duplicate: true));
                    return "0,1,Receipt printed";
                case "1":
                case "2":
                    decimal sales = batch.Where(t => t.Type == "Sale").Sum(t => t.Amount);
                    decimal refunds = batch.Where(t => t.Type == "Refund").Sum(t => t.Amount);
                    string data = (kind == "1" ? "X REPORT" : "Z REPORT") + ";SALES " + batch.Count(t => t.Type == "Sale") + " " + sales.ToString("0.00", CultureInfo.InvariantCulture)
                        + ";REFUNDS " + batch.Count(t => t.Type == "Refund") + " " + refunds.ToString("0.00", CultureInfo.InvariantCulture)
                        + ";NET " + (sales - refunds).ToString("0.00", CultureInfo.InvariantCulture);
                    if (kind == "2") batch.Clear();
                    Push("34,Requesting Report");
                    Push("1101,Report,XML=<Report><ReportData>" + data + "</ReportData></Report>");
                    return "0,1,Report printed";
                default:
                    return "-99,1,Unknown report";
            }
        }

        private static string Voucher(Txn txn, string copy, bool duplicate = false)
        {
            string amount = txn.Amount.ToString("0.00", CultureInfo.InvariantCulture);
            return "XML=<VoucherDetails><ReceiptType>" + copy + "</ReceiptType><Header>STAND-IN STORE</Header>"
                + "<CardScheme>VISA</CardScheme><PAN>************0010</PAN><TxnType>" + txn.Type.ToUpperInvariant() + "</TxnType>"
                + "<CaptureMethod>ICC</CaptureMethod><CreditDebitMessage>" + (txn.Result == "0" ? "AUTHORISED" : "DECLINED") + "</CreditDebitMessage>"
                + "<CurrencyAbbreviation>GBP</CurrencyAbbreviation><Amount>" + amount + "</Amount><Cashback>" + txn.Cashback.ToString("0.00", CultureInfo.InvariantCulture) + "</Cashback>"
                + "<Total>" + (txn.Amount + txn.Cashback).ToString("0.00", CultureInfo.InvariantCulture) + "</Total><AuthCode>" + txn.AuthCode + "</AuthCode>"
                + "<CVM>PIN VERIFIED</CVM><Reference>" + txn.Reference + "</Reference><AppExp>1228</AppExp>"
                + "<Duplicate>" + (duplicate ? "true" : "false") + "</Duplicate></VoucherDetails>";
        }
    }
}
