// Stand-in for the Velletix local integration service (part 042, ZalnoNex client): SOAP 1.2 with
// WS-Addressing 1.0 over plain http on 127.0.0.1, root path, bodies in DataContractSerializer XML.
// It acts as one terminal with one transaction manager, answers computed from the requests:
// - status 10 (logged off) until a log on with a department id and credentials that are not empty,
//   12 (available) after it; a log off sets it back to 10;
// - StartTransaction records amount, currency, authorisation type (0 sale, 1 refund), reference and
//   engagement method (3 keyed) and puts the manager in "payment required" (status 6, reason 8,
//   with the payment processor and its cashback range 1.00..100.00); StartPayment checks the
//   transaction id, processor, amount and cashback, then each poll of RetrieveTransactionManager
//   moves the payment one step on (present card, card presented, identified, PIN, PIN entered,
//   authorisation; keyed: started, authorisation). The minor units of the transaction amount pick
//   the card's path: .01 declined by the issuer, .23 signature to verify, .25 AVS/CSC result to
//   verify (postcode does not match), .30 voice referral, .49 the cardholder lingers after PIN
//   entry (20 polls), .99 no card is ever presented (until cancelled); any other amount is approved.
//   The decisions (ProcessingDecisionMade...) and CancelTransaction move it on; the end state
//   (status 3, reason 37 done / 9 cancelled) stays as the last transaction, with cardholder and
//   merchant receipts built from the payment (amounts, card, outcome, reference, auth code);
// - stored (offline) transactions: StoredTransactions outstanding until a submission while status
//   is 10 or 12; one pending terminal update (PendingUpdateVersion, due UpdateEarliestDate) that
//   installs only while logged off; one log upload manager that runs its stages one per read once
//   an upload of a valid date range starts.
// Operations it does not act out, or calls that do not fit the state, get a SOAP fault naming why.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace StandIns
{
    public class VelletixStandIn : IStandIn
    {
        public string Name => "velletix";
        public int DefaultPort => 8001;

        private static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace Wsa = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        private static readonly XNamespace Svc = "http://velletix.com/axept/terminal/integration";
        private static readonly XNamespace Dc = "http://velletix.com/valdavex/terminal/integration";
        private static readonly XNamespace StatusNs = "http://velletix.com/axept/terminal/integration/transactionmanagerstatusdata";
        private static readonly XNamespace ProcessingNs = "http://velletix.com/valdavex/terminal/integration/transactionmanagerstatusdata";
        private static readonly XNamespace PrintNs = "http://velletix.com/axept/terminal/integration/printing/eft";
        private static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
        private const string ActionPrefix = "http://velletix.com/axept/terminal/integration/IStandardIntegrationService/";

        private const decimal CashbackMinimum = 1.00m;
        private const decimal CashbackMaximum = 100.00m;
        // Cardholder verification method codes as the receipt prints them: PIN verified, signature.
        private const int PinCvm = 6;
        private const int SignatureCvm = 8;

        /// <summary>Whether the service is logged on before the first call (a service left logged on).</summary>
        public bool LoggedOn { get; set; }

        /// <summary>Offline transactions stored on the terminal and not yet submitted.</summary>
        public int StoredTransactions { get; set; }

        /// <summary>Stored transactions sent on by a submission so far.</summary>
        public int SubmittedStoredTransactions { get; private set; }

        /// <summary>The update waiting to be installed (null: none).</summary>
        public string PendingUpdateVersion { get; set; } = "2.4.1";

        public DateTime UpdateEarliestDate { get; set; } = DateTime.Now.Date.AddDays(-1);

        public string InstalledVersion { get; private set; } = "2.3.0";

        private readonly object gate = new object();
        private readonly Guid managerId = Guid.NewGuid();
        private readonly Guid paymentManagerId = Guid.NewGuid();
        private readonly Guid processorId = Guid.NewGuid();
        private readonly Guid updateManagerId = Guid.NewGuid();
        private readonly Guid logUploadManagerId = Guid.NewGuid();
        private readonly Guid storageManagerId = Guid.NewGuid();
        private int submissionStatus;
        private int logUploadStage = -1;
        private int receiptNumber;
        private Tx tx;

        private static readonly int[] LogUploadStatuses = { 1, 4, 7, 10, 11 };

        private enum Phase { PaymentRequired, Processing, Decision, Confirm, Declined, Complete }

        private class Tx
        {
            public Guid Id;
            public DateTime Date;
            public int CurrencyId;
            public decimal Amount;
            public int AuthorizationType;
            public string Reference;
            public int Engagement;
            public Phase Phase;
            public string PaymentId;
            public DateTime PaymentDate;
            public decimal PaymentAmount, Tip, Cashback, Surcharge;
            public List<int> Steps = new List<int>();
            public int Step;
            public bool Fresh;
            public int HoldAt;
            public int HoldPolls;
            public int Decision;
            public bool SignatureAccepted;
            public bool CardRead;
            public int Outcome;
            public int Reason;
            public int Cvm;
            public string AuthorizationCode;
            public int ReceiptNumber;

            public int Pence => (int)(decimal.Round(Amount * 100m) % 100m);
        }

        public Task RunAsync(int port, CancellationToken cancellationToken) => HttpListenerServer.RunAsync(port, context => Serve(context), cancellationToken);

        private void Serve(HttpListenerContext context)
        {
            string text;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                text = reader.ReadToEnd();
            var request = XDocument.Parse(text).Root;
            var header = request.Element(Soap + "Header");
            string action = header?.Element(Wsa + "Action")?.Value ?? string.Empty;
            string messageId = header?.Element(Wsa + "MessageID")?.Value;
            string op = action.StartsWith(ActionPrefix) ? action.Substring(ActionPrefix.Length) : action;
            var body = request.Element(Soap + "Body")?.Elements().FirstOrDefault();

            int status = 200;
            string replyAction = ActionPrefix + op + "Response";
            XElement reply;
            try
            {
                reply = new XElement(Svc + (op + "Response"), Answer(op, body));
            }
            catch (InvalidOperationException ex)
            {
                status = 500;
                replyAction = "http://www.w3.org/2005/08/addressing/soap/fault";
                reply = new XElement(Soap + "Fault",
                    new XElement(Soap + "Code", new XElement(Soap + "Value", "s:Sender")),
                    new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en-GB"), ex.Message)));
            }

            var replyHeader = new XElement(Soap + "Header",
                new XElement(Wsa + "Action", new XAttribute(Soap + "mustUnderstand", "1"), replyAction));
            if (messageId != null)
                replyHeader.Add(new XElement(Wsa + "RelatesTo", messageId));
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Wsa),
                new XAttribute(XNamespace.Xmlns + "i", Xsi), new XAttribute(XNamespace.Xmlns + "v", Dc),
                new XAttribute(XNamespace.Xmlns + "b", StatusNs), new XAttribute(XNamespace.Xmlns + "c", ProcessingNs),
                new XAttribute(XNamespace.Xmlns + "d", PrintNs), new XAttribute(XNamespace.Xmlns + "f", Arrays),
                replyHeader, new XElement(Soap + "Body", reply));
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/soap+xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        private object Answer(string op, XElement body)
        {
            lock (gate)
            {
                switch (op)
                {
                    case "RetrieveStatus":
                        return new XElement(Svc + "RetrieveStatusResult", LoggedOn ? 12 : 10);
                    case "PerformLogOn":
                        var details = Arg(body, "logOnDetails");
                        string id = Member(details, "LogOnId");
                        string password = Member(details, "LogOnPassword");
                        string department = Member(details, "MerchantDepartmentId");
                        if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(password) || !int.TryParse(department, out int dep) || dep <= 0)
                            throw new InvalidOperationException("Log on refused: department id and credentials are required");
                        LoggedOn = true;
                        return null;
                    case "PerformLogOff":
                        if (tx != null && tx.Phase != Phase.Complete)
                            throw new InvalidOperationException("Cannot log off while a transaction is in progress");
                        LoggedOn = false;
                        return null;
                    case "StartTransaction":
                        return new XElement(Svc + "StartTransactionResult", StartTransaction(Arg(body, "transactionDetails")));
                    case "RetrieveTransactionManagers":
                        return new XElement(Svc + "RetrieveTransactionManagersResult", Manager(Dc + "TransactionManager"));
                    case "RetrieveTransactionManager":
                        if (Arg(body, "id")?.Value != managerId.ToString())
                            throw new InvalidOperationException($"No transaction manager with id {Arg(body, "id")?.Value}");
                        Poll();
                        return Manager(Svc + "RetrieveTransactionManagerResult");
                    case "StartPayment":
                        return new XElement(Svc + "StartPaymentResult", StartPayment(Arg(body, "id")?.Value, Arg(body, "paymentDetails")));
                    case "CancelTransaction":
                        Cancel(Arg(body, "id")?.Value);
                        return null;
                    case "ProcessingDecisionMadeCardholderSignatureVerification":
                        Decide(23, Bool(Arg(body, "signatureValid")));
                        return null;
                    case "ProcessingDecisionMadePaymentResultConfirmation":
                        Decide(66, Bool(Arg(body, "resultAccepted")));
                        return null;
                    case "ProcessingDecisionMadeAddressVerificationResultVerification":
                        Decide(25, Bool(Arg(body, "resultAccepted")));
                        return null;
                    case "ProcessingDecisionMadeVoiceReferral":
                        var referral = Arg(body, "voiceReferralDetails");
                        string code = Member(referral, "AuthorizationCode");
                        Decide(30, Member(referral, "Decision") == "true" && !string.IsNullOrEmpty(code), code);
                        return null;
                    case "RetrieveTransactionStorageManagers":
                        return new XElement(Svc + "RetrieveTransactionStorageManagersResult", StorageManager(Dc + "TransactionStorageManager"));
                    case "StartStoredTransactionSubmission":
                        if (tx != null && tx.Phase != Phase.Complete)
                            throw new InvalidOperationException("Cannot submit stored transactions while a transaction is in progress");
                        SubmittedStoredTransactions += StoredTransactions;
                        StoredTransactions = 0;
                        submissionStatus = Member(Arg(body, "storedTransactionSubmissionDetails"), "PerformFullSettlement") == "true" ? 3 : 2;
                        return null;
                    case "RetrieveUpdateManagers":
                        return new XElement(Svc + "RetrieveUpdateManagersResult", UpdateManager(Dc + "UpdateManager"));
                    case "StartInstallUpdate":
                        InstallUpdate(Arg(body, "id")?.Value, Arg(body, "installUpdateDetails"));
                        return null;
                    case "RetrieveLogUploadManagers":
                        return new XElement(Svc + "RetrieveLogUploadManagersResult", LogUploadManager(Dc + "LogUploadManager"));
                    case "RetrieveLogUploadManager":
                        if (Arg(body, "id")?.Value != logUploadManagerId.ToString())
                            throw new InvalidOperationException($"No log upload manager with id {Arg(body, "id")?.Value}");
                        return LogUploadManager(Svc + "RetrieveLogUploadManagerResult");
                    case "StartUploadLogData":
                        StartUpload(Arg(body, "logUploadDetails"));
                        return null;
                    default:
                        throw new InvalidOperationException($"Operation {op} is not served by this stand-in");
                }
            }
        }

        // ---- transactions ----

        private Guid StartTransaction(XElement details)
        {
            if (!LoggedOn)
                throw new InvalidOperationException("Not logged on");
            if (tx != null && tx.Phase != Phase.Complete)
                throw new InvalidOperationException("A transaction is already in progress");
            decimal amount = Dec(Member(details, "Amount"));
            int currency = int.Parse(Member(details, "CurrencyId") ?? "0", CultureInfo.InvariantCulture);
            int authorizationType = int.Parse(Member(details, "AuthorizationType") ?? "-1", CultureInfo.InvariantCulture);
            if (amount <= 0m)
                throw new InvalidOperationException("Transaction amount must be more than zero");
            if (currency <= 0 || currency >= 999)
                throw new InvalidOperationException($"Unknown currency id {currency}");
            if (authorizationType != 0 && authorizationType != 1)
                throw new InvalidOperationException($"Authorization type {authorizationType} is not supported");
            tx = new Tx
            {
                Id = Guid.NewGuid(),
                Date = DateTime.Now,
                CurrencyId = currency,
                Amount = amount,
                AuthorizationType = authorizationType,
                Reference = Member(details, "CardAcceptorTransactionReference"),
                Engagement = int.Parse(Member(details, "CardholderEngagementMethod") ?? "1", CultureInfo.InvariantCulture),
                Phase = Phase.PaymentRequired,
            };
            return tx.Id;
        }

        private string StartPayment(string id, XElement details)
        {
            if (tx == null || tx.Id.ToString() != id)
                throw new InvalidOperationException($"No transaction with id {id}");
            if (tx.Phase != Phase.PaymentRequired)
                throw new InvalidOperationException("The transaction is not waiting for a payment");
            if (Member(details, "PaymentProcessorId") != processorId.ToString())
                throw new InvalidOperationException("Unknown payment processor");
            decimal paymentAmount = Dec(Member(details, "PaymentAmount"));
            if (paymentAmount != tx.Amount)
                throw new InvalidOperationException($"Payment amount {paymentAmount} differs from the transaction amount {tx.Amount}");
            var additional = details?.Elements().FirstOrDefault(e => e.Name.LocalName == "AdditionalAmounts")?.Elements()
                .ToDictionary(e => int.Parse(Member(e, "Key"), CultureInfo.InvariantCulture), e => Dec(Member(e, "Value"))) ?? new Dictionary<int, decimal>();
            additional.TryGetValue(2, out tx.Tip);
            additional.TryGetValue(3, out tx.Cashback);
            additional.TryGetValue(5, out tx.Surcharge);
            if (tx.Cashback > 0m && (tx.AuthorizationType != 0 || tx.Cashback < CashbackMinimum || tx.Cashback > CashbackMaximum))
                throw new InvalidOperationException($"Cashback {tx.Cashback} is not allowed");
            tx.PaymentAmount = paymentAmount;
            tx.PaymentDate = DateTime.Now;
            tx.PaymentId = "P" + tx.Id.ToString("N").Substring(0, 12).ToUpperInvariant();
            tx.ReceiptNumber = ++receiptNumber;
            tx.Phase = Phase.Processing;
            tx.Fresh = true;
            tx.Steps = tx.Engagement == 3 ? new List<int> { 45, 21 } : new List<int> { 2, 4, 47, 48, 49, 21 };
            tx.Cvm = tx.Engagement == 3 ? SignatureCvm : PinCvm;
            if (tx.Pence == 99) { tx.HoldAt = 2; tx.HoldPolls = 1200; }
            if (tx.Pence == 49) { tx.HoldAt = 49; tx.HoldPolls = 20; }
            return tx.PaymentId;
        }

        /// <summary>One poll of the manager: a payment being processed moves one step on (the first poll sees the first step).</summary>
        private void Poll()
        {
            if (tx == null || tx.Phase != Phase.Processing)
                return;
            if (tx.Fresh)
            {
                tx.Fresh = false;
                return;
            }
            int current = tx.Steps[tx.Step];
            if (current == tx.HoldAt && tx.HoldPolls-- > 0)
                return;
            if (current == 2 && tx.HoldAt == 2)
            {
                // Nobody presented a card: the terminal gives up.
                Finish(4, 9);
                return;
            }
            if (current == 47 || current == 45)
                tx.CardRead = true;
            if (tx.Step + 1 < tx.Steps.Count)
            {
                tx.Step++;
                return;
            }
            if (tx.Decision == 0 && tx.Outcome == 0)
            {
                switch (tx.Pence)
                {
                    case 1:
                        tx.Outcome = 2;
                        tx.Phase = Phase.Declined;
                        return;
                    case 23:
                        tx.Cvm = SignatureCvm;
                        tx.Phase = Phase.Decision;
                        tx.Decision = 23;
                        return;
                    case 25:
                    case 30:
                        tx.Phase = Phase.Decision;
                        tx.Decision = tx.Pence;
                        return;
                }
                tx.Outcome = 1;
            }
            Finish(tx.Outcome == 0 ? 1 : tx.Outcome, 37);
        }

        private void Decide(int decision, bool accepted, string authorizationCode = null)
        {
            bool awaited = tx != null && (tx.Phase == Phase.Decision && tx.Decision == decision
                || decision == 66 && tx.Phase == Phase.Confirm);
            if (!awaited)
                throw new InvalidOperationException($"No decision {decision} is awaited");
            if (decision == 23)
            {
                tx.SignatureAccepted = accepted;
                tx.Phase = Phase.Confirm;
                return;
            }
            if (decision == 30 && accepted)
                tx.AuthorizationCode = authorizationCode;
            if (decision == 66)
                accepted = accepted && tx.SignatureAccepted;
            tx.Outcome = accepted ? 1 : 2;
            tx.Phase = Phase.Processing;
            tx.Steps = new List<int> { decision == 30 ? 31 : decision == 25 ? 26 : 24, 39 };
            tx.Step = 0;
            tx.Fresh = true;
        }

        private void Cancel(string id)
        {
            if (tx == null || tx.Id.ToString() != id)
                throw new InvalidOperationException($"No transaction with id {id}");
            if (tx.Phase == Phase.Complete)
                throw new InvalidOperationException("The transaction is already complete");
            Finish(tx.Outcome == 2 ? 2 : 4, 9);
        }

        private void Finish(int outcome, int reason)
        {
            tx.Outcome = outcome;
            tx.Phase = Phase.Complete;
            tx.Reason = reason;
        }

        // ---- answers ----

        private XElement Manager(XName name)
        {
            int status = 0, reason = 41;
            XElement statusData = null;
            if (tx != null)
            {
                switch (tx.Phase)
                {
                    case Phase.PaymentRequired:
                        status = 6;
                        reason = 8;
                        statusData = Typed(Obj(StatusNs, "SupportedPaymentProcessors Transaction AuthorizationTypePasswordRequired",
                            "SupportedPaymentProcessors", new[]
                            {
                                Obj(StatusNs + "TransactionStartedPaymentRequiredEntry", StatusNs, "PaymentProcessorId PaymentProcessorType PaymentAmountPropertyList",
                                    "PaymentProcessorId", processorId, "PaymentProcessorType", 1,
                                    "PaymentAmountPropertyList", new[]
                                    {
                                        Obj(StatusNs + "AmountPropertyListEntry", StatusNs, "AmountPropertyId MinimumValue MaximumValue",
                                            "AmountPropertyId", 3, "MinimumValue", CashbackMinimum, "MaximumValue", CashbackMaximum),
                                    }),
                            },
                            "Transaction", Transaction(), "AuthorizationTypePasswordRequired", false), "b:TransactionStartedPaymentRequired");
                        break;
                    case Phase.Complete:
                        status = 3;
                        reason = tx.Reason;
                        break;
                    default:
                        status = tx.Phase == Phase.Decision || tx.Phase == Phase.Confirm ? 6 : 1;
                        int processing = tx.Phase == Phase.Processing ? tx.Steps[tx.Step]
                            : tx.Phase == Phase.Declined ? 32 : tx.Phase == Phase.Confirm ? 66 : tx.Decision;
                        reason = processing;
                        XElement inner = null;
                        if (processing == 25)
                            inner = Typed(Obj(StatusNs, "AddressVerificationSystemHouseNumberResult AddressVerificationSystemPostcodeResult CardSecurityCodeResult",
                                "AddressVerificationSystemHouseNumberResult", 2, "AddressVerificationSystemPostcodeResult", 4, "CardSecurityCodeResult", 2), "b:VerifyAddressVerificationResult");
                        statusData = Typed(Obj(ProcessingNs, "PaymentManagerId ReasonCode StatusData",
                            "PaymentManagerId", paymentManagerId, "ReasonCode", processing, "StatusData", inner), "c:PaymentManagerProcessing");
                        break;
                }
            }
            return Obj(name, Dc, "Id Status" + (tx == null ? "" : " Transaction"),
                "Id", managerId,
                "Status", Obj(Dc, "TransactionManagerStatus ReasonCode StatusData", "TransactionManagerStatus", status, "ReasonCode", reason, "StatusData", statusData),
                "Transaction", tx == null ? null : Transaction());
        }

        private XElement Transaction()
        {
            bool paid = tx.PaymentId != null;
            return Obj(Dc, "Id TransactionDate Amount Status CardAcceptorTransactionReference CardholderEngagementMethod AuthorizationType ErrorCode Payments",
                "Id", tx.Id, "TransactionDate", tx.Date, "Amount", Amounts(),
                "Status", tx.Phase == Phase.Complete ? 2 : 1,
                "CardAcceptorTransactionReference", tx.Reference, "CardholderEngagementMethod", tx.Engagement,
                "AuthorizationType", tx.AuthorizationType, "ErrorCode", 0,
                "Payments", paid ? new[] { Payment() } : new XElement[0]);
        }

        private XElement Amounts()
        {
            bool paid = tx.PaymentId != null;
            return Obj(Dc, "CurrencyId Amount Cashback Gratuity CharitableDonation TotalAmount Surcharge",
                "CurrencyId", tx.CurrencyId, "Amount", paid ? tx.PaymentAmount : tx.Amount,
                "Cashback", tx.Cashback, "Gratuity", tx.Tip, "CharitableDonation", 0m,
                "TotalAmount", (paid ? tx.PaymentAmount : tx.Amount) + tx.Cashback, "Surcharge", tx.Surcharge);
        }

        private XElement Payment()
        {
            bool receipts = tx.CardRead && (tx.Phase == Phase.Complete || tx.Phase == Phase.Declined);
            return Obj(Dc + "Payment", Dc, "Id PaymentType PaymentDate Amount Status TransactionId CardholderEngagementMethod AuthorizationType ErrorCode CardDetails PrintReceipts AuthorizationCode",
                "Id", tx.PaymentId, "PaymentType", 1, "PaymentDate", tx.PaymentDate, "Amount", Amounts(),
                "Status", tx.Phase == Phase.Complete ? 2 : 1, "TransactionId", tx.Id,
                "CardholderEngagementMethod", tx.Engagement, "AuthorizationType", tx.AuthorizationType, "ErrorCode", 0,
                "CardDetails", Obj(StatusNs, "StarredPrimaryAccountNumber CardSchemeId CardSchemeName MerchantTokenId ExpiryDateMM ExpiryDateYY AlternateStarredPrimaryAccountNumber CardholderName CaptureMethod",
                    "StarredPrimaryAccountNumber", tx.CardRead ? "************0119" : "", "CardSchemeId", tx.CardRead ? 1 : 0,
                    "CardSchemeName", tx.CardRead ? "VISA" : "", "ExpiryDateMM", tx.CardRead ? "12" : "", "ExpiryDateYY", tx.CardRead ? "28" : "",
                    "CaptureMethod", tx.Engagement == 3 ? 4 : 1),
                "PrintReceipts", Obj(StatusNs, "ReceiptPrintData ReceiptPrintTemplates",
                    "ReceiptPrintData", receipts ? new[] { Receipt(1), Receipt(2) } : new XElement[0],
                    "ReceiptPrintTemplates", new XElement[0]),
                "AuthorizationCode", AuthorizationCode());
        }

        private string AuthorizationCode() => tx.Outcome != 1 ? "" : tx.AuthorizationCode ?? (tx.Id.GetHashCode() & 0xFFFFF).ToString("D6");

        /// <summary>A cardholder (1) or merchant (2) receipt of the payment.</summary>
        private XElement Receipt(int type)
        {
            bool keyed = tx.Engagement == 3;
            bool signature = tx.Cvm == SignatureCvm && tx.Outcome == 1;
            string F(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);
            decimal goods = tx.PaymentAmount - tx.Tip - tx.Surcharge;
            var card = keyed
                ? Typed(Obj(PrintNs, "PrimaryAccountNumber PrimaryAccountNumberPrintRequirement TokenPrintRequirement CardholderCulture CardIssueNumber CardIssueNumberPrintRequirement CardSchemeName CardSchemeNamePrintRequirement ExpiryDate ExpiryDatePrintRequirement StartDate StartDatePrintRequirement",
                    "PrimaryAccountNumber", "************0119", "PrimaryAccountNumberPrintRequirement", 1, "CardholderCulture", "en-GB",
                    "CardSchemeName", "VISA", "CardSchemeNamePrintRequirement", 1, "ExpiryDate", "EXP 12/28", "ExpiryDatePrintRequirement", 1), "d:KeyedCardDetails")
                : Typed(Obj(PrintNs, "PrimaryAccountNumber PrimaryAccountNumberPrintRequirement TokenPrintRequirement CardholderCulture ApplicationEffectiveDate ApplicationEffectiveDatePrintRequirement ApplicationExpirationDate ApplicationExpirationDatePrintRequirement ApplicationIdentifier ApplicationIdentifierPrintRequirement ApplicationLabel ApplicationLabelPrintRequirement ApplicationPrimaryAccountNumberSequenceNumber ApplicationPrimaryAccountNumberSequenceNumberPrintRequirement ApplicationPreferredName ApplicationPreferredNamePrintRequirement CardholderVerificationMethodResult CardholderVerificationMethodResultPrintRequirement CryptogramInformationData CryptogramInformationDataPrintRequirement TerminalVerificationResult TerminalVerificationResultPrintRequirement TransactionStatusInformation IssuerCodeTableIndexPrintRequirement TransactionStatusInformationPrintRequirement IssuerCodeTableIndex",
                    "PrimaryAccountNumber", "************0119", "PrimaryAccountNumberPrintRequirement", 1, "CardholderCulture", "en-GB",
                    "ApplicationEffectiveDate", "01/24", "ApplicationEffectiveDatePrintRequirement", 1, "ApplicationExpirationDate", "12/28", "ApplicationExpirationDatePrintRequirement", 1,
                    "ApplicationIdentifier", "A0000000031010", "ApplicationIdentifierPrintRequirement", 1, "ApplicationLabel", "VISA CREDIT", "ApplicationLabelPrintRequirement", 1,
                    "ApplicationPrimaryAccountNumberSequenceNumber", "01", "ApplicationPrimaryAccountNumberSequenceNumberPrintRequirement", 1,
                    "CardholderVerificationMethodResult", tx.Cvm == SignatureCvm ? "1E0300" : "420300", "CardholderVerificationMethodResultPrintRequirement", type == 2 ? 1 : 0,
                    "CryptogramInformationData", tx.Outcome == 1 ? "40" : "00", "CryptogramInformationDataPrintRequirement", type == 2 ? 1 : 0,
                    "TerminalVerificationResult", "0000008000", "TerminalVerificationResultPrintRequirement", type == 2 ? 1 : 0,
                    "TransactionStatusInformation", "E800", "TransactionStatusInformationPrintRequirement", type == 2 ? 1 : 0, "IssuerCodeTableIndex", "01"), "d:IntegratedCircuitCardDetails");
            var data = Obj(PrintNs, "CardAcceptor Acquirer CardDetails Payment Timestamp Outcome Declaration CardholderVerificationMethod CardholderVerificationMethodPrintRequirement SignatureBlock SignatureBlockPrintRequirement",
                "CardAcceptor", Obj(PrintNs, "Logo LogoPrintRequirement Name NamePrintRequirement StoreName StoreNamePrintRequirement Address1 Address1PrintRequirement Address2 Address2PrintRequirement Address3 Address3PrintRequirement TownCity TownCityPrintRequirement CountyState CountyStatePrintRequirement PostZipCode PostZipCodePrintRequirement CountryName CountryNamePrintRequirement ReceiptNumber ReceiptNumberPrintRequirement Reference ReferencePrintRequirement",
                    "Name", "MELVEDEX TEST STORE", "NamePrintRequirement", 1, "StoreName", "Store 1", "Address1", "1 High Street", "Address1PrintRequirement", 1,
                    "TownCity", "Leeds", "TownCityPrintRequirement", 1, "CountyState", "West Yorkshire", "PostZipCode", "LS1 1AA", "PostZipCodePrintRequirement", 1,
                    "CountryName", "United Kingdom", "ReceiptNumber", tx.ReceiptNumber.ToString("D4"), "ReceiptNumberPrintRequirement", 1,
                    "Reference", tx.Reference, "ReferencePrintRequirement", string.IsNullOrEmpty(tx.Reference) ? 0 : 1),
                "Acquirer", Obj(PrintNs, "CardAcceptorNumber CardAcceptorNumberPrintRequirement MessageNumber MessageNumberPrintRequirement TerminalId TerminalIdPrintRequirement",
                    "CardAcceptorNumber", "***45678", "CardAcceptorNumberPrintRequirement", 1, "MessageNumber", tx.ReceiptNumber.ToString("D4"), "MessageNumberPrintRequirement", 1,
                    "TerminalId", "****4321", "TerminalIdPrintRequirement", 1),
                "CardDetails", card,
                "Payment", Obj(PrintNs, "AvailableToSpendAmount AvailableToSpendAmountPrintRequirement CardAcceptorCashbackAmount CardAcceptorCashbackAmountPrintRequirement CardAcceptorGratuityAmount CardAcceptorGratuityAmountPrintRequirement CardAcceptorPaymentAmount CardAcceptorPaymentAmountPrintRequirement SchemeData SchemeDataPrintRequirement SchemeDataLogo SchemeDataLogoPrintRequirement CardAcceptorTotalAmount CardAcceptorTotalAmountPrintRequirement TransactionSource TransactionSourcePrintRequirement CardholderEngagementMethod CardholderEngagementMethodPrintRequirement TransactionType TransactionTypePrintRequirement CardholderCashbackAmount CardholderCashbackAmountPrintRequirement CardholderGratuityAmount CardholderGratuityAmountPrintRequirement CardholderPaymentAmount CardholderPaymentAmountPrintRequirement CardholderTotalAmount CardholderTotalAmountPrintRequirement CardAcceptorSurchargeAmount CardAcceptorSurchargeAmountPrintRequirement CardholderSurchargeAmount CardholderSurchargeAmountPrintRequirement",
                    "CardAcceptorCashbackAmount", F(tx.Cashback), "CardAcceptorCashbackAmountPrintRequirement", tx.Cashback > 0 ? 1 : 0,
                    "CardAcceptorGratuityAmount", F(tx.Tip), "CardAcceptorGratuityAmountPrintRequirement", tx.Tip > 0 ? 1 : 0,
                    "CardAcceptorPaymentAmount", F(goods + tx.Surcharge), "CardAcceptorPaymentAmountPrintRequirement", 1,
                    "CardAcceptorTotalAmount", F(tx.PaymentAmount + tx.Cashback), "CardAcceptorTotalAmountPrintRequirement", 1,
                    "TransactionSource", keyed ? 4 : 1, "TransactionSourcePrintRequirement", 1,
                    "CardholderEngagementMethod", tx.Engagement, "TransactionType", tx.AuthorizationType == 0 && tx.Cashback > 0 ? 2 : tx.AuthorizationType, "TransactionTypePrintRequirement", 1,
                    "CardAcceptorSurchargeAmount", F(tx.Surcharge), "CardholderSurchargeAmount", F(tx.Surcharge)),
                "Timestamp", Obj(PrintNs, "DateOfPayment DateOfPaymentPrintRequirement TimeOfPayment TimeOfPaymentPrintRequirement",
                    "DateOfPayment", tx.PaymentDate.ToString("dd/MM/yy", CultureInfo.InvariantCulture), "DateOfPaymentPrintRequirement", 1,
                    "TimeOfPayment", tx.PaymentDate.ToString("HH:mm", CultureInfo.InvariantCulture), "TimeOfPaymentPrintRequirement", 1),
                "Outcome", Obj(PrintNs, "TransactionOutcome TransactionOutcomePrintRequirement TextMessage TextMessagePrintRequirement ApprovedAmount ApprovedAmountPrintRequirement",
                    "TransactionOutcome", tx.Outcome, "TransactionOutcomePrintRequirement", 1,
                    "TextMessage", tx.Outcome == 1 ? "AUTH CODE: " + AuthorizationCode() : "", "TextMessagePrintRequirement", tx.Outcome == 1 ? 1 : 0,
                    "ApprovedAmount", tx.Outcome == 1 ? F(tx.PaymentAmount + tx.Cashback) : ""),
                "Declaration", Obj(PrintNs, "CourtesyMessagePrintRequirement DeclarationMessagePrintRequirement"),
                "CardholderVerificationMethod", tx.Cvm, "CardholderVerificationMethodPrintRequirement", 1,
                "SignatureBlock", signature, "SignatureBlockPrintRequirement", signature ? 1 : 0);
            return Obj(ProcessingNs + "PrintDataContainer", ProcessingNs, "ReceiptType ReceiptTypePrintRequirement ReceiptData ReceiptDataPrintRequirement GenerationOrder PaymentType",
                "ReceiptType", type, "ReceiptTypePrintRequirement", type == 2 && signature ? 2 : 1,
                "ReceiptData", Typed(data, "d:Data"), "ReceiptDataPrintRequirement", 1, "GenerationOrder", type, "PaymentType", 1);
        }

        private XElement StorageManager(XName name) => Obj(name, Dc, "Id OutstandingTransactionSummarySubmissions SubmissionStatus",
            "Id", storageManagerId, "OutstandingTransactionSummarySubmissions", StoredTransactions, "SubmissionStatus", submissionStatus);

        private XElement UpdateManager(XName name) => Obj(name, Dc, "Id PendingUpdateInformation",
            "Id", updateManagerId,
            "PendingUpdateInformation", PendingUpdateVersion == null ? new XElement[0] : new[]
            {
                Obj(Dc + "PendingUpdateDetails", Dc, "DeviceId DeviceTypeId DownloadType EarliestApplicationDate LatestApplicationDate Version",
                    "DeviceId", "VX820-0001", "DeviceTypeId", 1, "DownloadType", 2, "EarliestApplicationDate", UpdateEarliestDate,
                    "LatestApplicationDate", UpdateEarliestDate.AddDays(30), "Version", PendingUpdateVersion),
            });

        private void InstallUpdate(string id, XElement details)
        {
            if (id != updateManagerId.ToString())
                throw new InvalidOperationException($"No update manager with id {id}");
            if (LoggedOn)
                throw new InvalidOperationException("Updates install only while logged off (status 10)");
            string version = Member(details, "Version");
            if (PendingUpdateVersion == null || version != PendingUpdateVersion)
                throw new InvalidOperationException($"No pending update {version}");
            if (DateTime.Parse(Member(details, "EarliestApplicationDate"), CultureInfo.InvariantCulture) > DateTime.Now)
                throw new InvalidOperationException("The update is not due yet");
            InstalledVersion = version;
            PendingUpdateVersion = null;
        }

        private XElement LogUploadManager(XName name)
        {
            int status = logUploadStage < 0 ? 0 : LogUploadStatuses[logUploadStage];
            int progress = logUploadStage < 0 ? 0 : logUploadStage * 100 / (LogUploadStatuses.Length - 1);
            var manager = Obj(name, Dc, "Id Status ProgressPercentage", "Id", logUploadManagerId, "Status", status, "ProgressPercentage", progress);
            if (logUploadStage >= 0 && logUploadStage < LogUploadStatuses.Length - 1)
                logUploadStage++;
            return manager;
        }

        private void StartUpload(XElement details)
        {
            var from = DateTime.Parse(Member(details, "InclusiveFromDateTime"), CultureInfo.InvariantCulture);
            var to = DateTime.Parse(Member(details, "InclusiveToDateTime"), CultureInfo.InvariantCulture);
            if (from >= to)
                throw new InvalidOperationException("The log range must start before it ends");
            if (logUploadStage >= 0 && logUploadStage < LogUploadStatuses.Length - 1)
                throw new InvalidOperationException("A log upload is already in progress");
            logUploadStage = 0;
        }

        // ---- XML helpers ----

        private static XElement Arg(XElement body, string name) => body?.Elements().FirstOrDefault(e => e.Name.LocalName == name);

        private static string Member(XElement element, string name) => Arg(element, name)?.Value;

        private static bool Bool(XElement element) => element?.Value == "true";

        private static decimal Dec(string text) => decimal.Parse(text ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture);

        /// <summary>An object of a type named by the element's own i:type (for members typed object).</summary>
        private static XElement Typed(XElement element, string qualifiedType)
        {
            element.Add(new XAttribute(Xsi + "type", qualifiedType));
            return element;
        }

        private static XElement Obj(XNamespace ns, string members, params object[] pairs) => Obj(ns + "_", ns, members, pairs);

        /// <summary>
        /// A data contract object: its members in contract order, named in the contract's namespace.
        /// A member not given is sent as 0 (a print requirement) or an empty string.
        /// </summary>
        private static XElement Obj(XName name, XNamespace ns, string members, params object[] pairs)
        {
            var values = new Dictionary<string, object>();
            for (int i = 0; i < pairs.Length; i += 2)
                values[(string)pairs[i]] = pairs[i + 1];
            var element = new XElement(name);
            foreach (var member in members.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!values.TryGetValue(member, out var value))
                    value = member.EndsWith("PrintRequirement") ? (object)0 : string.Empty;
                element.Add(Value(ns + member, value));
            }
            return element;
        }

        private static XElement Value(XName name, object value)
        {
            switch (value)
            {
                case null:
                    return new XElement(name, new XAttribute(Xsi + "nil", "true"));
                case XElement obj:
                    return new XElement(name, obj.Attributes(), obj.Elements());
                case XElement[] items:
                    return new XElement(name, items);
                case bool flag:
                    return new XElement(name, flag ? "true" : "false");
                case DateTime time:
                    return new XElement(name, XmlConvert.ToString(time, XmlDateTimeSerializationMode.RoundtripKind));
                default:
                    return new XElement(name, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
