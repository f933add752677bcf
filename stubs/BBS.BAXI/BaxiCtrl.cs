// Replacement for the terminal vendor's BAXI control (BBS.BAXI.BaxiCtrl). The real control talks to a
// card terminal over USB/serial or Ethernet, which we can't have here; this one answers as a plain
// terminal would: each call returns at once (1 = accepted, 0 = rejected with MethodRejectCode/Info) and
// the terminal's events follow on a background thread in the order a terminal raises them
// (display text, receipt, result, terminal ready), computed from the request. The terminal's state
// (journal since the last Z report, pre-auths, gift card balance, last result) lives in Terminal.cs.
// A terminal standing idle for a second with no card in it (as while the POS waits for a loyalty card
// read, sending nothing) has the customer present the default card, reported as an inserted card.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BBS.BAXI
{
    public class BaxiCtrl : IDisposable
    {
        private static readonly List<BaxiCtrl> openControls = new List<BaxiCtrl>();

        private readonly object queueLock = new object();
        private Task queue = Task.CompletedTask;
        private bool open;
        private int requestsSinceOpen;
        private volatile bool cancelRequested;
        private volatile bool transferInProgress;
        private volatile bool faulted;

        // Configuration, set by the host before Open.
        public string DeviceString { get; set; }
        public string SerialDriver { get; set; }
        public string LogFilePrefix { get; set; }
        public int AlwaysUseTotalAmountInExtendedLM { get; set; }
        public int SocketListener { get; set; }
        public string LogFilePath { get; set; }
        public int ComPort { get; set; }
        public string HostIpAddress { get; set; }
        public int HostPort { get; set; }
        public int SocketListenerPort { get; set; }
        public int BaudRate { get; set; }
        public string VendorInfoExtended { get; set; }

        // Why the last call was rejected.
        public int MethodRejectCode { get; private set; }
        public string MethodRejectInfo { get; private set; }

        // Terminal properties.
        public string Version => "BAXI replacement 1.0";
        public string TerminalSwVersion => "1.0";
        public string TermType => DeviceString;
        public string TerminalID => Terminal.For(this).TerminalId;
        public byte[] TerminalDeviceData_TLD => Tld.Build(("1001", TermType ?? string.Empty), ("1002", TerminalSwVersion), ("1003", TerminalID));

        public event DisplayTextEventHandler OnDisplayText;
        public event PrintTextEventHandler OnPrintText;
        public event LocalModeEventHandler OnLocalMode;
        public event BaxiErrorEventHandler OnError;
        public event JsonReceivedHandler OnJsonReceived;
        public event StdRspReceivedHandler OnStdRsp;
        public event TerminalReadyEventHandler OnTerminalReady;
        public event LastFinancialResultEventHandler OnLastFinancialResult;
        public event TLDReceivedHandler OnTLDReceived;

        /// <summary>Where the terminal this control drives is reached: the serial port or the host address.</summary>
        internal string TerminalKey => SocketListener == 1 ? $"ETH:{HostIpAddress}:{HostPort}" : $"USB:COM{ComPort}";

        public int Open()
        {
            if (SocketListener == 1 && string.IsNullOrEmpty(HostIpAddress))
            {
                return Reject(7401, "HostIpAddress is empty");
            }
            open = true;
            requestsSinceOpen = 0;
            lock (openControls) openControls.Add(this);
            // The terminal reports itself once it is logged on, unless a request got there first
            // (then the answer to that request is its first word).
            Enqueue(() =>
            {
                Thread.Sleep(200);
                if (Volatile.Read(ref requestsSinceOpen) == 0)
                {
                    OnLocalMode?.Invoke(this, new LocalModeEventArgs { Result = 1, RejectionSource = 0, RejectionReason = "0:0", TerminalID = TerminalID });
                    OnTerminalReady?.Invoke(this, new TerminalReadyEventArgs());
                }
            });
            Task.Run(async () =>
            {
                while (open)
                {
                    int requests = Volatile.Read(ref requestsSinceOpen);
                    await Task.Delay(1000);
                    var terminal = Terminal.For(this);
                    if (open && !transferInProgress && requests == Volatile.Read(ref requestsSinceOpen) && terminal.InsertedCard == null) PresentCard(terminal.CardOrDefault());
                }
            });
            return 1;
        }

        public void Close()
        {
            open = false;
            lock (openControls) openControls.Remove(this);
        }

        public bool IsOpen() => open;

        public void Dispose() => Close();

        public int TransferAmount(TransferAmountArgs args)
        {
            if (!open) return Reject(7102, "Not connected to the terminal");
            if (transferInProgress) return Reject(7100, "Processing previous command");
            Interlocked.Increment(ref requestsSinceOpen);
            transferInProgress = true;
            cancelRequested = false;
            faulted = false;
            Enqueue(() =>
            {
                try
                {
                    RunTransfer(args);
                }
                finally
                {
                    transferInProgress = false;
                }
            });
            return 1;
        }

        public int Administration(AdministrationArgs args)
        {
            if (!open) return Reject(7102, "Not connected to the terminal");
            Interlocked.Increment(ref requestsSinceOpen);
            var terminal = Terminal.For(this);
            switch (args.AdmCode)
            {
                case 12594: // cancel the transaction in progress
                    cancelRequested = transferInProgress;
                    return 1;
                case 12603: // silent cancel: the terminal just goes back to idle
                    return 1;
                case 12604: // last receipt
                    Enqueue(() =>
                    {
                        OnPrintText?.Invoke(this, new PrintTextEventArgs { PrintText = terminal.LastReceipt ?? "NO RECEIPT\n\f" });
                        OnTerminalReady?.Invoke(this, new TerminalReadyEventArgs());
                    });
                    return 1;
                case 12605: // last financial result
                    Enqueue(() =>
                    {
                        OnLastFinancialResult?.Invoke(this, terminal.LastFinancialResult());
                        OnTerminalReady?.Invoke(this, new TerminalReadyEventArgs());
                    });
                    return 1;
                case 12592: // reconciliation
                case 12598: // X report
                case 12599: // Z report
                    if (transferInProgress) return Reject(7100, "Processing previous command");
                    Enqueue(() =>
                    {
                        OnDisplayText?.Invoke(this, new DisplayTextEventArgs { DisplayText = "PRINTING REPORT" });
                        OnPrintText?.Invoke(this, new PrintTextEventArgs { PrintText = terminal.Report(args.AdmCode) });
                        OnLocalMode?.Invoke(this, new LocalModeEventArgs { Result = 1, RejectionSource = 0, RejectionReason = "0:0", TerminalID = terminal.TerminalId, Timestamp = Terminal.Now() });
                        OnTerminalReady?.Invoke(this, new TerminalReadyEventArgs());
                    });
                    return 1;
                default:
                    return Reject(7101, "Unable to process command " + args.AdmCode);
            }
        }

        public int SendTLD(SendTldArgs args)
        {
            if (!open) return Reject(7102, "Not connected to the terminal");
            Interlocked.Increment(ref requestsSinceOpen);
            GetTLDTag(Encoding.ASCII.GetBytes("3001"), args.TldField, out byte[] wanted);
            if (args.TldType != "REQ" || wanted == null)
            {
                return Reject(7101, "Unable to process TLD request");
            }
            var card = Terminal.For(this).CardOrDefault();
            Enqueue(() => OnTLDReceived?.Invoke(this, new TLDReceivedArgs
            {
                TldType = "RSP",
                TldData = Tld.Build(("1013", "1"), ("3001", card.Pan), ("3002", card.IssuerId.ToString()))
            }));
            return 1;
        }

        public int SendJson(SendJsonArgs args)
        {
            if (!open) return Reject(7102, "Not connected to the terminal");
            Interlocked.Increment(ref requestsSinceOpen);
            var json = args.JsonData ?? string.Empty;
            Enqueue(() => OnJsonReceived?.Invoke(this, new JsonReceivedArgs { JsonString = json }));
            return 1;
        }

        /// <summary>Finds a tag in TLD data (records of tag, 0x1F, 4-digit length, 0x1F, data, 0x1E).</summary>
        public int GetTLDTag(byte[] tag, byte[] tld, out byte[] value)
        {
            value = Tld.Find(Encoding.ASCII.GetString(tag ?? Array.Empty<byte>()), tld);
            return value == null ? 0 : 1;
        }

        /// <summary>
        /// Stands for a customer putting a card into the terminal (the terminal then reports the
        /// card's status and issuer without being asked); used by tests of the loyalty path.
        /// </summary>
        public static void InsertCard(string pan, int issuerId)
        {
            BaxiCtrl[] controls;
            lock (openControls) controls = openControls.ToArray();
            foreach (var ctrl in controls)
            {
                ctrl.PresentCard(new Card(pan, issuerId, issuerId == 0 || issuerId == 81 ? "LOYALTY" : "CARD"));
            }
        }

        private void PresentCard(Card card)
        {
            Terminal.For(this).InsertedCard = card;
            Enqueue(() => OnTLDReceived?.Invoke(this, new TLDReceivedArgs
            {
                TldType = "EVT",
                TldData = Tld.Build(("1013", "1"), ("3002", card.IssuerId.ToString()))
            }));
        }

        /// <summary>Stands for the terminal reporting a fault code (OnError); used by tests of the error mapping.</summary>
        public static void RaiseError(int errorCode, string errorString)
        {
            BaxiCtrl[] controls;
            lock (openControls) controls = openControls.ToArray();
            foreach (var ctrl in controls)
            {
                // A fault is reported at once and ends the transaction in progress without a result.
                ctrl.faulted = ctrl.transferInProgress;
                ctrl.OnError?.Invoke(ctrl, new BaxiErrorEventArgs { ErrorCode = errorCode, ErrorString = errorString });
            }
        }

        private void RunTransfer(TransferAmountArgs args)
        {
            var terminal = Terminal.For(this);
            OnDisplayText?.Invoke(this, new DisplayTextEventArgs { DisplayText = $"AMOUNT {args.Amount1 / 100m:0.00}  " });
            OnDisplayText?.Invoke(this, new DisplayTextEventArgs { DisplayText = "INSERT CARD" });
            // The customer takes a moment to present the card; a cancel in that time ends the transaction.
            for (int i = 0; i < 20 && !cancelRequested && !faulted; i++) Thread.Sleep(20);
            if (faulted)
            {
                faulted = false;
                transferInProgress = false;
                OnTerminalReady?.Invoke(this, new TerminalReadyEventArgs());
                return;
            }
            LocalModeEventArgs result;
            if (cancelRequested)
            {
                result = terminal.Cancelled(args);
            }
            else
            {
                OnDisplayText?.Invoke(this, new DisplayTextEventArgs { DisplayText = "PLEASE WAIT" });
                result = terminal.Process(args);
            }
            OnDisplayText?.Invoke(this, new DisplayTextEventArgs { DisplayText = result.Result == 2 ? "REJECTED" : "APPROVED" });
            var receipt = terminal.Receipt(args, result, "CUSTOMER COPY");
            OnPrintText?.Invoke(this, new PrintTextEventArgs { PrintText = receipt });
            OnPrintText?.Invoke(this, new PrintTextEventArgs { PrintText = terminal.Receipt(args, result, "MERCHANT COPY") });
            terminal.LastReceipt = receipt;
            // With the result sent the terminal takes the next command.
            transferInProgress = false;
            OnLocalMode?.Invoke(this, result);
            OnTerminalReady?.Invoke(this, new TerminalReadyEventArgs());
        }

        private int Reject(int code, string info)
        {
            MethodRejectCode = code;
            MethodRejectInfo = info;
            return 0;
        }

        private void Enqueue(Action action)
        {
            lock (queueLock)
            {
                queue = queue.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                        // A handler that throws must not stop the terminal's later events.
                    }
                }, TaskScheduler.Default);
            }
        }
    }
}
