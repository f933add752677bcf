// Replacement for the ComBridge COM class (COMBRIDGELib.FlexiCtrlClass). The real control drives a card terminal
// on USB/serial and reports through COM events; this one answers as a plain terminal would: calls return 0
// when accepted, and the terminal's events follow shortly after, in order, on a background thread. One card is
// "presented" (VISA 492500******0004). A purchase whose amount ends in 51 (minor units) is declined (code 263);
// a cancellation reverses the terminal's last transaction; ClearAll cancels the running one (code 487).
// A purchase ending in 52 asks for a voice authorisation code (CheckStopListRequest), one ending in 53 for a
// signature check (VerifySignatureRequest); the sale then waits for CheckStopList / VerifySignature and is
// approved, or declined when the code is blank or not an approval, or the signature is refused.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace COMBRIDGELib
{
    public class FlexiCtrlClass : FlexiCtrl
    {
        public event HashValueEventHandler hashValue;
        public event ClockSyncDoneEventHandler ClockSyncDone;
        public event VoidEventHandler VerifySignatureRequest;
        public event IntEventHandler SystemOpenDone;
        public event IntEventHandler SystemCloseDone;
        public event TransactionAmountInfoEventHandler TransactionAmountInfo;
        public event StateChangeEventHandler StateChange;
        public event IntEventHandler ReconciliationReportDone;
        public event IntEventHandler LocalVerificationDone;
        public event IntEventHandler LocalPinDone;
        public event CheckReversalEventHandler CheckReversal;
        public event CardDataEventHandler CardData;
        public event AuthorizationDoneEventHandler AuthorizationDone;
        public event MakeChoiceEventHandler MakeChoice;
        public event PreviousTransactionStatusDoneEventHandler PreviousTransactionStatusDone;
        public event ErrorOccuredEventHandler ErrorOccured;
        public event VoidEventHandler ReadyForCommit;
        public event JournalDataEventHandler JournalData;
        public event PrintDataEventHandler PrintData;
        public event CheckStopListRequestEventHandler CheckStopListRequest;
        public event VoidEventHandler CheckCardInsertedCorrectly;
        public event IntEventHandler TransactionDone;
        public event TransactionDataEventHandler TransactionData;
        public event TerminalDisplayContentEventHandler TerminalDisplayContent;
        public event IntEventHandler OpenTerminalDone;
        public event IntEventHandler FlushDone;
        public event IntEventHandler CloseTerminalDone;

        private const string CardPan = "492500******0004";
        private const string CardName = "VISA";

        private enum Mode { Idle, Purchase, Refund, Cancellation }

        private sealed class Done
        {
            public string TransactionId, Currency, CustomerReceipt, MerchantReceipt;
            public int Amount, Stan, Type;
        }

        private readonly object gate = new object();
        private Task chain = Task.CompletedTask;
        private bool initialized, open;
        private Mode mode = Mode.Idle;
        private bool committed;
        private bool voiceAsked, signatureAsked;
        private int amount, stan, batch = 1;
        private string currency = "DKK", transactionId = "";
        private Done last;

        /// <summary>Raises the steps one after another, after the call that caused them has returned.</summary>
        private void Then(params Action[] steps)
        {
            lock (gate)
            {
                chain = chain.ContinueWith(async _ =>
                {
                    foreach (var step in steps)
                    {
                        await Task.Delay(5);
                        step();
                    }
                }).Unwrap();
            }
        }

        private void Ready() => StateChange?.Invoke("Ready", 0);

        public int Init()
        {
            initialized = true;
            Then(() => SystemOpenDone?.Invoke(1), () => StateChange?.Invoke("Terminal locked", 512));
            return 0;
        }

        public int OpenTerminal()
        {
            if (!initialized) return 1;
            if (open)
            {
                // Already open: the terminal confirms, and says nothing more.
                Then(() => OpenTerminalDone?.Invoke(1));
                return 0;
            }
            open = true;
            Then(() => OpenTerminalDone?.Invoke(1), Ready);
            return 0;
        }

        public int CloseTerminal()
        {
            open = false;
            Then(() => CloseTerminalDone?.Invoke(1), () => StateChange?.Invoke("Terminal locked", 512));
            return 0;
        }

        public int Flush()
        {
            if (!open) return 1;
            var report = "Z REPORT\nBATCH " + batch + "\nLAST STAN " + stan;
            batch++;
            Then(() => StateChange?.Invoke("Z report", 6), () => PrintData?.Invoke(report, 2, 0), () => FlushDone?.Invoke(1), Ready);
            return 0;
        }

        public int GetVersion(ref string version)
        {
            version = initialized ? "ComBridge terminal 1.0" : string.Empty;
            return 0;
        }

        public int GetDiagnostics(ref string diagnostics)
        {
            diagnostics = initialized ? "PSAM OK" : string.Empty;
            return 0;
        }

        private int Start(Mode next)
        {
            if (!open || mode != Mode.Idle) return 1;
            mode = next;
            committed = false;
            amount = 0;
            Then(() => CardData?.Invoke(1, CardName, CardPan, ""), () => CheckCardInsertedCorrectly?.Invoke(), () => StateChange?.Invoke("Insert amount", 264));
            return 0;
        }

        public int Purchase(int purchaseType, int cashback) => Start(Mode.Purchase);

        public int Refund(int refundType) => Start(Mode.Refund);

        public int SetAmount(int amount, string currency, string transactionId)
        {
            if (mode != Mode.Purchase && mode != Mode.Refund) return 1;
            this.amount = amount;
            this.currency = currency;
            this.transactionId = transactionId;
            Then(() => StateChange?.Invoke("PIN and pay", 5), () => ReadyForCommit?.Invoke());
            return 0;
        }

        public int SetPartOfAmount(int amount, string currency, string transactionId, int amountType)
        {
            if (mode == Mode.Idle) return 1;
            if (amountType == (int)FlexiAmountType.AMT_ADD_ALLOW_CONTACTLESS)
                this.amount = amount;
            return 0;
        }

        public int CardInsertedCorrectly(int value) => 0;

        public int GetCardName(ref string cardName)
        {
            cardName = CardName;
            return 0;
        }

        public int GetCardPan(ref string pan)
        {
            pan = CardPan;
            return 0;
        }

        public int GetICCCardData(ref string aid, ref string applicationLabel)
        {
            aid = "A0000000031010";
            applicationLabel = "VISA DEBIT";
            return 0;
        }

        public int Cancellation(int amount, string currency, int refStan, string refTransactionId)
        {
            if (!open || mode != Mode.Idle) return 1;
            var reversed = last;
            if (reversed == null || reversed.Type == 5)
            {
                Then(() => ErrorOccured?.Invoke(1001, "No transaction to reverse"), Ready);
                return 0;
            }
            mode = Mode.Cancellation;
            committed = false;
            this.amount = reversed.Amount;
            this.currency = reversed.Currency;
            this.transactionId = refTransactionId;
            Then(() => CheckReversal?.Invoke(reversed.Amount, reversed.Currency, CardName, CardPan, reversed.Stan, reversed.TransactionId), () => ReadyForCommit?.Invoke());
            return 0;
        }

        public int Commit()
        {
            if (mode == Mode.Idle || committed) return 1;
            committed = true;
            if (mode == Mode.Purchase && amount % 100 == 52)
            {
                voiceAsked = true;
                Then(() => CheckStopListRequest?.Invoke(CardPan, 1));
                return 0;
            }
            if (mode == Mode.Purchase && amount % 100 == 53)
            {
                signatureAsked = true;
                Then(() => VerifySignatureRequest?.Invoke());
                return 0;
            }
            return Complete(mode == Mode.Purchase && amount % 100 == 51);
        }

        /// <summary>Ends the running transaction with its data, receipts, journal and result.</summary>
        private int Complete(bool declined)
        {
            var kind = mode;
            var type = kind == Mode.Purchase ? 0 : kind == Mode.Refund ? 1 : 5;
            var done = new Done { TransactionId = transactionId, Currency = currency, Amount = amount, Stan = ++stan, Type = type };
            var date = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            var title = kind == Mode.Purchase ? "PURCHASE" : kind == Mode.Refund ? "REFUND" : "REVERSAL";
            var body = "\n" + CardName + " " + CardPan + "\nAMOUNT " + currency + " " + (amount / 100m).ToString("0.00", CultureInfo.InvariantCulture) +
                       "\nSTAN " + done.Stan + "\n" + (declined ? "DECLINED" : "APPROVED");
            done.CustomerReceipt = title + "\nCUSTOMER COPY" + body;
            done.MerchantReceipt = title + "\nMERCHANT COPY" + body;
            var responseCode = declined ? "05" : "00";
            Then(
                () => TransactionData?.Invoke(transactionId, done.Stan, "PSAM01", CardPan, CardName, date, batch.ToString()),
                () => PrintData?.Invoke(done.CustomerReceipt, 2, 0),
                () => PrintData?.Invoke(done.MerchantReceipt, 4, 0),
                () => JournalData?.Invoke(batch.ToString(), date.Substring(0, 8), 0, done.Amount, done.Currency, 1, CardName, declined ? 0 : 1, done.Stan, "PSAM01", CardPan, responseCode, done.TransactionId, type),
                () =>
                {
                    if (kind == Mode.Cancellation) StateChange?.Invoke("Voided", 487);
                    else if (declined) StateChange?.Invoke("Declined", 263);
                    else StateChange?.Invoke("Transfer accepted", 259);
                },
                // The terminal is Ready before it reports TransactionDone, whose signal ends the plugin's wait.
                () => { mode = Mode.Idle; },
                Ready,
                () => TransactionDone?.Invoke(declined ? 0 : 1));
            if (!declined) last = done;
            return 0;
        }

        public int ClearAll()
        {
            if (mode == Mode.Idle || committed) return 1;
            Then(() => StateChange?.Invoke("Purchase canceled", 487), () => { mode = Mode.Idle; }, Ready);
            return 0;
        }

        public int GetLastResult(ref string cardData, ref int amount)
        {
            cardData = last == null ? string.Empty : CardPan;
            amount = last?.Amount ?? 0;
            return 0;
        }

        public int PrintReceiptCopy()
        {
            var copy = last;
            if (copy == null) return 1;
            Then(() => PrintData?.Invoke(copy.CustomerReceipt, 5, 0), () => PrintData?.Invoke(copy.MerchantReceipt, 3, 0));
            return 0;
        }

        public int WriteText(string text)
        {
            if (!open) return 1;
            Then(() => TerminalDisplayContent?.Invoke(0, 0, text), () => CardData?.Invoke(1, CardName, CardPan, ""));
            return 0;
        }

        public int CheckStopList(int checkType, string authorizationNumber)
        {
            if (!voiceAsked) return 1;
            voiceAsked = false;
            return Complete(checkType != (int)FlexiCheckStop.FLEXI_CHECK_APPROVAL || string.IsNullOrWhiteSpace(authorizationNumber));
        }

        /// <summary>Returns 1 when the answer is taken, as ClockSync does.</summary>
        public int VerifySignature(int verified)
        {
            if (!signatureAsked) return 0;
            signatureAsked = false;
            Complete(verified == 0);
            return 1;
        }

        public int ClockSync()
        {
            var now = DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            Then(() => ClockSyncDone?.Invoke(1, now));
            return 1;
        }
    }
}
