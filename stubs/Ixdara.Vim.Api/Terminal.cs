// A plain card terminal standing in for the device behind the VIM SDK: it answers each service from the request
// (amount, type, ids), keeps a journal of its transactions for status queries and reversals, prints its receipts and
// shift reports through the ECR's listener, and keeps shift totals until a reconciliation closes them.
// Card rules: an amount whose minor units are 51 is declined by the issuer; up to 50.00 is read contactless with no
// cardholder verification; over 500.00 needs a signature, confirmed by the ECR; otherwise chip and online PIN.
// Refunds and reversals ask the ECR for the merchant password, which must not be empty.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixdara.Vim.Api.Common;
using Ixdara.Vim.Api.Common.PaymentInstrumentData;
using Ixdara.Vim.Api.Common.Receipt;
using Ixdara.Vim.Api.Common.ReceiptData;
using Ixdara.Vim.Api.DeviceRequests.Display;
using Ixdara.Vim.Api.DeviceRequests.Input;
using Ixdara.Vim.Api.DeviceRequests.Print;
using Ixdara.Vim.Api.Listeners;
using Ixdara.Vim.Api.Parameters;
using Ixdara.Vim.Api.Results;

namespace Ixdara.Vim.Api
{
    internal sealed class Terminal : IVimApi
    {
        private const decimal ContactlessLimit = 50m;
        private const decimal SignatureLimit = 500m;

        private readonly object gate = new object();
        private readonly Dictionary<string, TransactionStatusResult> journal = new Dictionary<string, TransactionStatusResult>();
        private List<Receipt> lastReceipts = new List<Receipt>();
        private readonly Dictionary<VimTransactionType, (int Count, decimal Amount)> shift = new Dictionary<VimTransactionType, (int, decimal)>();
        private Running running;
        private int sequence;

        internal Terminal(string terminalId)
        {
            TerminalId = terminalId;
        }

        internal string TerminalId { get; }

        /// <summary>Raises a callback a moment later on another thread, the way the SDK does.</summary>
        internal static void Post(Action action) => Task.Delay(20).ContinueWith(_ => action());

        public void Login(LoginParameters parameters, ILoginResultListener listener)
        {
            if (string.IsNullOrEmpty(parameters.EcrId))
            {
                Post(() => listener.OnFailure(new LoginFailureResult { Error = FailureErrorType.InvalidEcrRequest, AdditionalReason = "ECR id missing" }));
                return;
            }
            var status = running == null ? TerminalGlobalStatus.READY : TerminalGlobalStatus.BUSY;
            Post(() => listener.OnSuccess(new LoginResult { TerminalGlobalStatus = status }));
        }

        public void Logout(LogoutParameters parameters, ILogoutResultListener listener)
        {
            Post(() => listener.OnSuccess(new LogoutResult()));
        }

        public void StartTransaction(TransactionParameters parameters, ITransactionResultListener listener)
        {
            Running run;
            lock (gate)
            {
                if (running != null)
                {
                    Post(() => listener.OnFailure(Failure(parameters, FailureErrorType.DeviceBusy, "Terminal busy with another transaction", null)));
                    return;
                }
                run = new Running(this, parameters, listener, NextServiceId());
                running = run;
            }
            Post(() => Display(listener, parameters.Type + " " + Money(parameters.Amount, parameters.Currency)));
            Post(run.Begin);
        }

        public void TransactionStatus(TransactionStatusParameters parameters, ITransactionStatusResultListener listener)
        {
            TransactionStatusResult found;
            lock (gate)
            {
                journal.TryGetValue(parameters.ReferenceServiceId ?? string.Empty, out found);
            }
            if (found == null)
            {
                Post(() => listener.OnFailure(new TransactionStatusFailureResult { Error = FailureErrorType.InvalidStatusRequest, AdditionalReason = "Unknown service id " + parameters.ReferenceServiceId }));
                return;
            }
            Post(() => listener.OnSuccess(found));
        }

        public void StartAdmin(AdminParameters parameters, IAdminResultListener listener)
        {
            var printed = new List<(DocumentType, string)>();
            lock (gate)
            {
                switch (parameters.ServiceIdentification)
                {
                    case ServiceIdentificationType.PRINT_LAST_RECEIPT:
                        printed.AddRange(lastReceipts.Select(r => (r.DocumentType, r.Content.Text.PlainText)));
                        break;
                    case ServiceIdentificationType.OPERATOR_SHIFT_REPORT:
                        printed.Add((DocumentType.Report, ShiftReport("OPERATOR SHIFT REPORT")));
                        break;
                    case ServiceIdentificationType.TERMINAL_SHIFT_REPORT:
                        printed.Add((DocumentType.Report, ShiftReport("TERMINAL SHIFT REPORT")));
                        break;
                }
            }
            if (printed.Count == 0)
            {
                Post(() => listener.OnFailure(new AdminFailureResult { Error = FailureErrorType.UnexpectedError, AdditionalReason = "No receipt to print" }));
                return;
            }
            Post(() =>
            {
                foreach (var (type, text) in printed)
                {
                    listener.OnPrintRequest(new PrintRequestData { DocumentType = type, Content = Content(text) }, new PrintReceiver());
                }
                listener.OnSuccess(new AdminResult());
            });
        }

        public void StartReconciliation(ReconciliationParameters parameters, IReconciliationResultListener listener)
        {
            string report;
            lock (gate)
            {
                if (running != null)
                {
                    Post(() => listener.OnFailure(new ReconciliationFailureResult { Error = FailureErrorType.DeviceBusy, AdditionalReason = "Transaction in progress" }));
                    return;
                }
                report = ShiftReport("RECONCILIATION " + parameters.ReconciliationType);
                shift.Clear();
            }
            Post(() =>
            {
                listener.OnPrintRequest(new PrintRequestData { DocumentType = DocumentType.Report, Content = Content(report) }, new PrintReceiver());
                listener.OnSuccess(new ReconciliationResult());
            });
        }

        public void Abort(AbortParameters parameters)
        {
            Running run;
            lock (gate)
            {
                run = running;
            }
            run?.Abort();
        }

        private string NextServiceId()
        {
            sequence++;
            return TerminalId + "-" + sequence.ToString("D6", CultureInfo.InvariantCulture);
        }

        private string ShiftReport(string title)
        {
            var text = new StringBuilder();
            text.Append(title).Append("\r\n");
            text.Append("TERMINAL ").Append(TerminalId).Append("\r\n");
            foreach (VimTransactionType type in Enum.GetValues(typeof(VimTransactionType)))
            {
                shift.TryGetValue(type, out var total);
                text.Append(type).Append(' ').Append(total.Count).Append(' ').Append(total.Amount.ToString("0.00", CultureInfo.InvariantCulture)).Append("\r\n");
            }
            return text.ToString();
        }

        private static TransactionFailureResult Failure(TransactionParameters parameters, FailureErrorType error, string reason, string serviceId) =>
            new TransactionFailureResult
            {
                Error = error,
                AdditionalReason = reason,
                TransactionType = parameters.Type,
                EcrTransactionId = parameters.EcrTransactionId,
                ServiceId = serviceId
            };

        private static void Display(IDeviceRequestListener listener, string text) =>
            listener.OnDisplayRequest(new DisplayRequestData
            {
                DisplayOutput = new[] { new DisplayOutput { Content = new DisplayContent { Format = DisplayFormatType.PLAINTEXT, Text = new ContentText { PlainText = text } } } }
            });

        private static DisplayOutput Prompt(string text) =>
            new DisplayOutput { Content = new DisplayContent { Format = DisplayFormatType.PLAINTEXT, Text = new ContentText { PlainText = text } } };

        private static ReceiptContent Content(string text) =>
            new ReceiptContent { Format = ReceiptFormatType.PlainText, Text = new ContentText { PlainText = text } };

        private static string Money(decimal amount, CurrencyType currency) =>
            amount.ToString("0.00", CultureInfo.InvariantCulture) + " " + currency;

        private sealed class PrintReceiver : IPrintReceiver
        {
            public void PrintSuccess()
            {
            }
        }

        /// <summary>One transaction running on the terminal, from card read to result.</summary>
        private sealed class Running : IInputReceiver
        {
            private readonly Terminal terminal;
            private readonly TransactionParameters parameters;
            private readonly ITransactionResultListener listener;
            private readonly string serviceId;
            private InputCommandType? awaiting;
            private TransactionStatusResult original;
            private bool done;

            internal Running(Terminal terminal, TransactionParameters parameters, ITransactionResultListener listener, string serviceId)
            {
                this.terminal = terminal;
                this.parameters = parameters;
                this.listener = listener;
                this.serviceId = serviceId;
            }

            internal void Begin()
            {
                if (parameters.Amount <= 0)
                {
                    Fail(FailureErrorType.InvalidEcrRequest, "Invalid amount", null);
                    return;
                }
                if (parameters.Type == VimTransactionType.PURCHASE)
                {
                    Display(listener, "PRESENT CARD");
                    if (decimal.Remainder(decimal.Truncate(parameters.Amount * 100m), 100m) == 51m)
                    {
                        Fail(FailureErrorType.PurchaseRejected, "DECLINED BY ISSUER", Card(EntryModeType.ICC));
                        return;
                    }
                    if (parameters.Amount > SignatureLimit)
                    {
                        Ask(InputCommandType.CONFIRMATION, "SIGNATURE OK?");
                        return;
                    }
                    Approve(parameters.Amount <= ContactlessLimit ? AuthenticationMethodType.NO_CVM : AuthenticationMethodType.ONLINEPIN,
                        Card(parameters.Amount <= ContactlessLimit ? EntryModeType.CONTACTLESS : EntryModeType.ICC), parameters.Amount);
                    return;
                }
                if (parameters.Type == VimTransactionType.REVERSAL)
                {
                    lock (terminal.gate)
                    {
                        original = terminal.journal.Values.FirstOrDefault(r => r.IsTransactionSuccess
                            && r.TransactionResult.TerminalTransactionId.Id == parameters.TerminalTransactionId?.Id
                            && r.TransactionResult.TerminalId == parameters.TerminalId);
                    }
                    if (original == null)
                    {
                        Fail(FailureErrorType.InvalidEcrRequest, "Original transaction not found", null);
                        return;
                    }
                    if (original.TransactionResult.TransactionType == VimTransactionType.REVERSAL || original.TransactionResult.AuthorizedAmount != parameters.Amount)
                    {
                        Fail(FailureErrorType.PurchaseRejected, "Reversal does not match the original", null);
                        return;
                    }
                }
                Ask(InputCommandType.PASSWORD, "MERCHANT PASSWORD");
            }

            internal void Abort()
            {
                lock (terminal.gate)
                {
                    if (done)
                    {
                        return;
                    }
                }
                if (awaiting != null)
                {
                    Post(() => listener.OnInputRequestAborted(new InputRequestAbortedData()));
                }
                Fail(FailureErrorType.Cancelled, "Cancelled by ECR", null);
            }

            public void InputConfirmation(ConfirmType confirmType)
            {
                if (awaiting != InputCommandType.CONFIRMATION)
                {
                    return;
                }
                awaiting = null;
                if (confirmType == ConfirmType.INPUT_CONFIRMED)
                {
                    Post(() => Approve(AuthenticationMethodType.PAPERSIGNATURE, Card(EntryModeType.ICC), parameters.Amount));
                }
                else
                {
                    Post(() => Fail(FailureErrorType.PurchaseRejected, "SIGNATURE DECLINED", Card(EntryModeType.ICC)));
                }
            }

            public void InputText(string text)
            {
                if (awaiting != InputCommandType.PASSWORD)
                {
                    return;
                }
                awaiting = null;
                if (string.IsNullOrEmpty(text))
                {
                    Post(() => Fail(FailureErrorType.InvalidEcrRequest, "WRONG PASSWORD", null));
                    return;
                }
                if (parameters.Type == VimTransactionType.REVERSAL)
                {
                    var from = original.TransactionResult;
                    Post(() => Approve(from.AuthenticationMethod, from.PaymentInstrumentData, from.AuthorizedAmount));
                    return;
                }
                Post(() => Approve(AuthenticationMethodType.NO_CVM, Card(EntryModeType.ICC), parameters.Amount));
            }

            private void Ask(InputCommandType command, string text)
            {
                awaiting = command;
                listener.OnInputRequest(new InputRequestData { InputCommand = command, DisplayOutput = Prompt(text) }, this);
            }

            private PaymentInstrument Card(EntryModeType entryMode) =>
                new PaymentInstrument { CardData = new CardData { EntryMode = entryMode, PaymentBrand = "VISA", MaskedPan = "476173******0119" } };

            private void Approve(AuthenticationMethodType method, PaymentInstrument card, decimal amount)
            {
                TransactionResult result;
                lock (terminal.gate)
                {
                    if (done)
                    {
                        return;
                    }
                    done = true;
                    var approval = (Math.Abs(serviceId.GetHashCode()) % 1000000).ToString("D6", CultureInfo.InvariantCulture);
                    result = new TransactionResult
                    {
                        TransactionType = parameters.Type,
                        AuthenticationMethod = method,
                        PaymentInstrumentData = card,
                        TerminalTransactionId = new TransactionId(serviceId, DateTime.Now),
                        EcrTransactionId = parameters.EcrTransactionId ?? parameters.TerminalTransactionId,
                        TerminalId = terminal.TerminalId,
                        ServiceId = serviceId,
                        ApprovalCode = approval,
                        AuthorizedAmount = amount,
                        CashbackAmount = parameters.CashbackAmount
                    };
                    var signature = method == AuthenticationMethodType.PAPERSIGNATURE;
                    result.Receipts = Receipts("APPROVED", "AUTH CODE " + approval, card, amount, signature);
                    terminal.journal[serviceId] = new TransactionStatusResult { IsTransactionSuccess = true, TransactionResult = result, ServiceId = serviceId };
                    terminal.lastReceipts = result.Receipts;
                    terminal.shift.TryGetValue(parameters.Type, out var total);
                    terminal.shift[parameters.Type] = (total.Count + 1, total.Amount + amount);
                    if (parameters.Type == VimTransactionType.REVERSAL)
                    {
                        original.TransactionResult.TransactionType = VimTransactionType.REVERSAL;
                    }
                    terminal.running = null;
                }
                listener.OnSuccess(result);
            }

            private void Fail(FailureErrorType error, string reason, PaymentInstrument card)
            {
                TransactionFailureResult result;
                lock (terminal.gate)
                {
                    if (done)
                    {
                        return;
                    }
                    done = true;
                    result = Failure(parameters, error, reason, serviceId);
                    result.PaymentInstrumentData = card;
                    if (card != null)
                    {
                        result.TerminalTransactionId = new TransactionId(serviceId, DateTime.Now);
                        result.TerminalId = terminal.TerminalId;
                        result.Receipts = Receipts("DECLINED", reason, card, parameters.Amount, false);
                        terminal.lastReceipts = result.Receipts;
                    }
                    terminal.journal[serviceId] = new TransactionStatusResult { IsTransactionSuccess = false, TransactionFailureResult = result, ServiceId = serviceId };
                    terminal.running = null;
                }
                Post(() => listener.OnFailure(result));
            }

            private List<Receipt> Receipts(string outcome, string detail, PaymentInstrument card, decimal amount, bool signature)
            {
                var body = new StringBuilder();
                body.Append("TERMINAL ").Append(terminal.TerminalId).Append("\r\n");
                body.Append(parameters.Type).Append("\r\n");
                body.Append(card?.CardData.PaymentBrand).Append(' ').Append(card?.CardData.MaskedPan).Append("\r\n");
                body.Append("AMOUNT ").Append(Money(amount, parameters.Currency)).Append("\r\n");
                body.Append(outcome).Append("\r\n").Append(detail);
                var merchant = "MERCHANT COPY\r\n" + body + (signature ? "\r\nSIGNATURE ____________" : string.Empty);
                return new List<Receipt>
                {
                    new Receipt { DocumentType = DocumentType.MerchantReceipt, SignatureRequired = signature, Content = Content(merchant) },
                    new Receipt { DocumentType = DocumentType.CustomerReceipt, SignatureRequired = false, Content = Content("CUSTOMER COPY\r\n" + body) }
                };
            }
        }
    }
}
