// Replacement for the FenleZo payment SDK's entry points (PaymentSdk, TransactionManager, ReportManager). The real SDK
// drives an Ixdara Global terminal over a native link that cannot be had here, so this replacement plays a plain
// terminal itself: each call is answered through the listener's callbacks, on another thread as the SDK does, with a
// result computed from the request (amounts, type, references) and a journal of the payments it has taken.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace FenleZo
{
    public class PaymentSdk
    {
        private CommerceListener2 _listener;

        public PaymentSdk()
        {
            TransactionManager = new TransactionManager(this);
        }

        /// <summary>The device in use; null until an initialization has found one.</summary>
        public PsdkDeviceInformation? DeviceInformation { get; private set; }

        public TransactionManager TransactionManager { get; }

        internal CommerceListener2 Listener => _listener;

        internal static string LogFilePath { get; private set; }

        public static void ConfigureLogFile(string path, int maxSize)
        {
            LogFilePath = path;
        }

        /// <summary>
        /// Connects to the device named by DEVICE_ADDRESS_KEY; the status callback reports 0 when
        /// the address is a usable IP address, DeviceNotFound (-2) otherwise.
        /// </summary>
        public void InitializeFromValues(CommerceListener2 listener, Dictionary<string, string> values)
        {
            _listener = listener;
            values.TryGetValue("DEVICE_ADDRESS_KEY", out var address);
            if (!IPAddress.TryParse(address ?? string.Empty, out _))
            {
                Raise(l => l.HandleStatus(new Status(-2, "Device not found at '" + address + "'")));
                return;
            }
            DeviceInformation = new PsdkDeviceInformation { Address = address, SerialNumber = "SN" + Math.Abs(address.GetHashCode() % 100000000).ToString("D8") };
            TransactionManager.State = TransactionManagerState.Intializing;
            Raise(l => l.HandleStatus(new Status(0, "Initialized")));
        }

        /// <summary>Selects a device; the replacement keeps the one it found at initialization.</summary>
        public void UseDevice(PsdkDeviceInformation device, bool persist)
        {
        }

        public void TearDown()
        {
            TransactionManager.State = TransactionManagerState.Unitialized;
            Raise(l => l.HandleStatus(new Status(0, "Torn down")));
        }

        /// <summary>Raises a callback on another thread, after the call that caused it has returned.</summary>
        internal void Raise(Action<CommerceListener2> callback)
        {
            var listener = _listener;
            if (listener == null)
            {
                return;
            }
            Task.Run(() =>
            {
                try
                {
                    callback(listener);
                }
                catch (Exception)
                {
                    // An exception thrown by a client callback stays in the callback thread, as in the SDK.
                }
            });
        }
    }

    public class ReportManager
    {
        private readonly TransactionManager _manager;

        internal ReportManager(TransactionManager manager)
        {
            _manager = manager;
        }

        /// <summary>Answers with a TransactionQueryEvent holding the last payment (or every payment) of the journal.</summary>
        public void QueryTransactions(TransactionQuery query)
        {
            var journal = _manager.Journal;
            var payments = query.IsQueryingLastTransaction
                ? journal.Skip(Math.Max(0, journal.Count - 1)).ToList()
                : journal.ToList();
            _manager.Sdk.Raise(l => l.HandleTransactionQueryEvent(new TransactionQueryEvent
            {
                Type = CommerceEvent.TRANSACTION_QUERY_COMPLETED,
                Status = 0,
                Message = payments.Count + " transaction(s)",
                Payments = payments
            }));
        }

        /// <summary>Reading the active totals asks the terminal for an X report of the open period.</summary>
        public object ActiveTotals
        {
            get
            {
                _manager.Sdk.Raise(l => l.HandleReconciliationEvent(_manager.Totals("X REPORT")));
                return null;
            }
        }

        /// <summary>Closes the period: a Z report of its totals, after which a new period starts.</summary>
        public void ClosePeriod()
        {
            var report = _manager.Totals("Z REPORT");
            _manager.ClosePeriod();
            _manager.Sdk.Raise(l => l.HandleReconciliationEvent(report));
        }
    }

    public class TransactionManager
    {
        private const int Cancelled = -11;
        private const int Aborted = -12;
        private const int InvalidState = -20;
        private const int InvalidConfiguration = -21;

        private readonly List<Payment> _journal = new List<Payment>();
        private readonly object _lock = new object();
        private int _periodStart;
        private int _sequence;
        private Payment _pending;
        private UserInputEvent _pendingInput;

        internal TransactionManager(PaymentSdk sdk)
        {
            Sdk = sdk;
            ReportManager = new ReportManager(this);
        }

        internal PaymentSdk Sdk { get; }

        internal List<Payment> Journal
        {
            get { lock (_lock) { return _journal.ToList(); } }
        }

        public TransactionManagerState State { get; internal set; } = TransactionManagerState.Unitialized;

        public ReportManager ReportManager { get; }

        public void LoginWithCredentials(LoginCredentials credentials)
        {
            if (State == TransactionManagerState.Unitialized)
            {
                RaiseTransactionEvent(CommerceEvent.LOGIN_COMPLETED, InvalidState, "Not initialized");
                return;
            }
            if (string.IsNullOrEmpty(credentials?.UserId))
            {
                RaiseTransactionEvent(CommerceEvent.LOGIN_COMPLETED, InvalidConfiguration, "User id missing");
                return;
            }
            State = TransactionManagerState.Idle;
            RaiseTransactionEvent(CommerceEvent.LOGIN_COMPLETED, 0, "Logged in as " + credentials.UserId + ", shift " + credentials.ShiftNumber);
        }

        public void Logout()
        {
            State = TransactionManagerState.Intializing;
            RaiseTransactionEvent(CommerceEvent.LOGOUT_COMPLETED, 0, "Logged out");
        }

        public void StartSession(Transaction transaction)
        {
            if (State != TransactionManagerState.Idle)
            {
                RaiseTransactionEvent(CommerceEvent.SESSION_STARTED, InvalidState, "Cannot start a session in state " + State);
                return;
            }
            State = TransactionManagerState.SessionOpen;
            RaiseTransactionEvent(CommerceEvent.SESSION_STARTED, 0, "Session started");
        }

        public void EndSession()
        {
            if (State == TransactionManagerState.SessionOpen || State == TransactionManagerState.PaymentInProgress)
            {
                State = TransactionManagerState.Idle;
            }
            RaiseTransactionEvent(CommerceEvent.SESSION_ENDED, 0, "Session ended");
        }

        public void StartPayment(Payment payment) => Process(payment, payment.TransactionType ?? TransactionType.PAYMENT);

        public void ProcessRefund(Payment payment) => Process(payment, TransactionType.PAYMENT_REFUND);

        public void ProcessVoid(Payment payment) => Process(payment, TransactionType.VOID);

        /// <summary>Cancels a payment that waits for input on the terminal; the payment completes as aborted.</summary>
        public void Abort()
        {
            Payment pending;
            lock (_lock)
            {
                pending = _pending;
                _pending = null;
                _pendingInput = null;
            }
            if (pending != null)
            {
                State = TransactionManagerState.SessionOpen;
                pending.AuthResult = AuthorizationResult.DEVICE_CANCELLED;
                CompletePayment(pending, Aborted, "Transaction aborted");
            }
        }

        /// <summary>Answers a user input request: a confirmed signature authorizes the waiting payment, a refused one declines it.</summary>
        public void SendInputResponse(UserInputEventResponse response)
        {
            Payment pending;
            lock (_lock)
            {
                if (_pendingInput == null || response.Request != _pendingInput)
                {
                    return;
                }
                pending = _pending;
                _pending = null;
                _pendingInput = null;
            }
            State = TransactionManagerState.SessionOpen;
            if (response.ResponseValues.IsConfirmed)
            {
                Authorize(pending);
                CompletePayment(pending, 0, "Approved");
            }
            else
            {
                pending.AuthResult = AuthorizationResult.DECLINED;
                pending.Receipts = Receipts(pending);
                CompletePayment(pending, 0, "Signature declined");
            }
        }

        public void SendEventResponse(CommerceResponse response)
        {
        }

        public void ReprintReceipt(Payment payment, ReceiptType type, DeliveryMethod deliveryMethod, string destination)
        {
            var found = Journal.LastOrDefault(p => p.PaymentId == payment?.PaymentId);
            Sdk.Raise(l => l.HandleCommerceEvent(new CommerceEvent
            {
                Type = CommerceEvent.RECEIPT_REPRINTED,
                Status = found == null ? -22 : 0,
                Message = found == null ? "Transaction not found" : "Receipt reprinted"
            }));
        }

        public void Print(string content, ContentType contentType, ReceiptType type, DeliveryMethod deliveryMethod, string destination)
        {
            Sdk.Raise(l => l.HandlePrintEvent(new PrintEvent
            {
                Type = CommerceEvent.PRINT_REQUEST,
                Status = string.IsNullOrEmpty(content) ? -22 : 0,
                Message = "Printing " + (content?.Length ?? 0) + " characters",
                Content = content
            }));
        }

        /// <summary>Reads the card the customer presents: the first presentation method offered, with the test card of this terminal.</summary>
        public void RequestCardData2(CardAcquisitionRequest request)
        {
            var method = request.PresentationMethods?.FirstOrDefault() ?? PresentationMethod.ICC;
            var card = Card(method);
            Sdk.Raise(l => l.HandleCardInformationReceivedEvent(new CardInformationReceivedEvent
            {
                Type = CommerceEvent.CARD_INFORMATION_RECEIVED,
                Status = 0,
                Message = "Card read" + (request.Amount != null ? " for " + request.Amount : string.Empty),
                CardInformation = card,
                StatusInformation = new StatusInformation { Result_code = 0 },
                LoyaltyAccounts = new List<LoyaltyAccount>
                {
                    new LoyaltyAccount { LoyaltyId = "L" + card.AccountReference, LoyaltyBrand = card.PaymentBrand, AdditionalLoyaltyData = card.Bin }
                }
            }));
        }

        public void PresentCustomerContent2(string text, ContentType contentType, int displayTime, DisplayType displayType)
        {
            Sdk.Raise(l => l.HandleCommerceEvent(new CommerceEvent
            {
                Type = CommerceEvent.CUSTOMER_CONTENT_PRESENTED,
                Status = string.IsNullOrEmpty(text) ? -22 : 0,
                Message = text
            }));
        }

        public void Abort2(DisplayOutput displayOutput)
        {
            Sdk.Raise(l => l.HandleCommerceEvent(new CommerceEvent
            {
                Type = CommerceEvent.CUSTOMER_CONTENT_REMOVED,
                Status = 0,
                Message = displayOutput?.Text
            }));
        }

        #region the terminal

        private void Process(Payment request, TransactionType type)
        {
            if (State != TransactionManagerState.SessionOpen)
            {
                var refused = new Payment { LocalPaymentId = request.LocalPaymentId, TransactionType = type, Currency = request.Currency };
                CompletePayment(refused, InvalidState, "No session open");
                return;
            }

            var payment = new Payment
            {
                LocalPaymentId = request.LocalPaymentId,
                Currency = request.Currency,
                TransactionType = type,
                OrderType = request.OrderType,
                IsForceOffline = request.IsForceOffline,
                RequestedAmounts = request.RequestedAmounts,
                Amounts = request.RequestedAmounts ?? new AmountTotals(),
                Timestamp = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                MerchantId = "MID0001",
                TerminalId = "TID0001",
                AccountType = AccountType.CREDIT,
            };
            lock (_lock)
            {
                payment.PaymentId = "P" + (++_sequence).ToString("D6");
            }
            payment.AppSpecificData = payment.PaymentId;
            payment.RetrievalReferenceNumber = payment.PaymentId.Substring(1).PadLeft(12, '0');

            // A void, refund, update or completion that names an original payment needs it in the journal.
            var original = string.IsNullOrEmpty(request.AppSpecificData) ? null : Journal.LastOrDefault(p => p.AppSpecificData == request.AppSpecificData);
            var needsOriginal = type == TransactionType.VOID || type == TransactionType.PreAuthorizedUpdate || type == TransactionType.Auth
                || (type == TransactionType.PAYMENT_REFUND && !string.IsNullOrEmpty(request.AppSpecificData));
            if (needsOriginal && original == null)
            {
                payment.AuthResult = type == TransactionType.VOID ? AuthorizationResult.VOID_DECLINED
                    : type == TransactionType.PAYMENT_REFUND ? AuthorizationResult.REFUND_DECLINED
                    : AuthorizationResult.DECLINED;
                payment.Receipts = Receipts(payment);
                CompletePayment(payment, 0, "Original transaction not found");
                return;
            }
            if (original != null)
            {
                payment.CardInformation = original.CardInformation;
                if (type == TransactionType.VOID)
                {
                    payment.Amounts = original.Amounts;
                    payment.Currency = original.Currency;
                }
            }
            else
            {
                var method = request.RequestedCardPresentationMethods?.FirstOrDefault() ?? PresentationMethod.ICC;
                payment.CardInformation = Card(method);
            }

            // A keyed card is verified by the cardholder's signature, which the point of sale confirms.
            if (payment.CardInformation.PresentationMethod == PresentationMethod.MANUAL && original == null
                && type != TransactionType.PAYMENT_REFUND && !request.IsForceOffline)
            {
                payment.AuthorizationMethod = AuthorizationMethod.SIGNATURE;
                var input = new UserInputEvent
                {
                    Type = CommerceEvent.USER_INPUT_REQUEST,
                    Status = 0,
                    Message = "Signature required",
                    RequestParameters = new UserInputRequestParameters { InputType = InputType.Signature, Prompt = "Check signature" }
                };
                lock (_lock)
                {
                    _pending = payment;
                    _pendingInput = input;
                }
                State = TransactionManagerState.PaymentInProgress;
                Sdk.Raise(l => l.HandleUserInputEvent(input));
                return;
            }

            Authorize(payment);
            CompletePayment(payment, 0, request.IsForceOffline ? "Approved offline" : "Approved");
        }

        private void Authorize(Payment payment)
        {
            var type = payment.TransactionType ?? TransactionType.PAYMENT;
            payment.AuthResult = type == TransactionType.VOID ? AuthorizationResult.VOIDED
                : type == TransactionType.PAYMENT_REFUND ? AuthorizationResult.REFUNDED
                : AuthorizationResult.AUTHORIZED;
            payment.AuthorizationMethod ??= payment.CardInformation.PresentationMethod == PresentationMethod.ICC ? AuthorizationMethod.PIN : AuthorizationMethod.NONE;
            if (!payment.IsForceOffline)
            {
                payment.AuthCode = (Math.Abs((payment.LocalPaymentId + payment.PaymentId).GetHashCode()) % 1000000).ToString("D6");
            }
            payment.Receipts = Receipts(payment);
            lock (_lock)
            {
                _journal.Add(payment);
            }
        }

        private void CompletePayment(Payment payment, int status, string message)
        {
            Sdk.Raise(l => l.HandlePaymentCompletedEvent(new PaymentCompletedEvent
            {
                Type = CommerceEvent.TRANSACTION_PAYMENT_COMPLETED,
                Status = status,
                Message = message,
                Payment = payment
            }));
        }

        private static CardInformation Card(PresentationMethod method)
        {
            var card = new CardInformation
            {
                Bin = "476173",
                CardPan = "476173******0119",
                CardExpiry = "1230",
                PaymentBrand = "VISA",
                CardIssuerName = "VISA CREDIT",
                AccountReference = "V0010013018293751",
                PresentationMethod = method,
            };
            if (method == PresentationMethod.ICC || method == PresentationMethod.CONTACTLESS_EMV)
            {
                card.EmvTags["9A"] = DateTime.Now.ToString("yyMMdd", CultureInfo.InvariantCulture);
                card.EmvTags["9F21"] = DateTime.Now.ToString("HHmmss", CultureInfo.InvariantCulture);
                card.EmvTags["9F06"] = "A0000000031010";
            }
            return card;
        }

        private static Dictionary<ReceiptType, Receipt> Receipts(Payment payment)
        {
            var receipts = new Dictionary<ReceiptType, Receipt>();
            foreach (var type in new[] { ReceiptType.MERCHANT, ReceiptType.CUSTOMER })
            {
                var text = new StringBuilder();
                text.Append("  ").Append(type == ReceiptType.MERCHANT ? "MERCHANT COPY" : "CARDHOLDER COPY").Append('\n');
                text.Append("  ").Append(payment.TransactionType).Append('\n');
                text.Append("  ").Append(payment.CardInformation?.CardPan).Append('\n');
                text.Append("  TOTAL    ").Append(payment.Amounts?.Total?.ToString() ?? "0.00").Append(' ').Append(payment.Currency).Append('\n');
                // Minor units 56: the terminal prints a spacer line of a single space after the total.
                if ((payment.Amounts?.Total?.ToDecimal() ?? 0m) * 100 % 100 == 56)
                {
                    text.Append(' ').Append('\n');
                }
                text.Append("  ").Append(payment.AuthResult).Append('\n');
                if (payment.AuthCode != null)
                {
                    text.Append("  AUTH ").Append(payment.AuthCode).Append('\n');
                }
                text.Append("  REF ").Append(payment.PaymentId).Append('\n');
                receipts[type] = new Receipt(text.ToString());
            }
            return receipts;
        }

        /// <summary>The totals of the open period: count and sum of approved sales and of refunds.</summary>
        internal ReconciliationEvent Totals(string title)
        {
            List<Payment> period;
            lock (_lock)
            {
                period = _journal.Skip(_periodStart).ToList();
            }
            decimal Sum(IEnumerable<Payment> payments) => payments.Sum(p => p.Amounts?.Total?.ToDecimal() ?? 0m);
            var sales = period.Where(p => p.AuthResult == AuthorizationResult.AUTHORIZED).ToList();
            var refunds = period.Where(p => p.AuthResult == AuthorizationResult.REFUNDED).ToList();
            var voids = period.Where(p => p.AuthResult == AuthorizationResult.VOIDED).ToList();
            var report = new StringBuilder();
            report.Append(' ').Append(title).Append('\n');
            report.Append(" SALES    ").Append(sales.Count).Append("  ").Append(Sum(sales).ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
            report.Append(" REFUNDS  ").Append(refunds.Count).Append("  ").Append(Sum(refunds).ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
            report.Append(" VOIDS    ").Append(voids.Count).Append('\n');
            report.Append(" NET      ").Append((Sum(sales) - Sum(refunds)).ToString("0.00", CultureInfo.InvariantCulture)).Append('\n');
            return new ReconciliationEvent
            {
                Type = CommerceEvent.RECONCILIATION_COMPLETED,
                Status = 0,
                Message = title,
                Report = new Receipt(report.ToString())
            };
        }

        internal void ClosePeriod()
        {
            lock (_lock)
            {
                _periodStart = _journal.Count;
            }
        }

        private void RaiseTransactionEvent(string type, int status, string message)
        {
            Sdk.Raise(l => l.HandleTransactionEvent(new TransactionEvent { Type = type, Status = status, Message = message }));
        }

        #endregion
    }
}
