/*
 * Drives the Velletix plugin through EAManagement, settings, InitAsync and the EFT calls against a
 * VelletixStandIn server on a free loopback port, one server per test instance. Tests set the
 * server's state, such as LoggedOn, StoredTransactions or the pending update, before calling Make
 * or Ready, so InitAsync sees it. Make writes the connection settings and routes the plugin's log
 * into a queue; Dispose stops the server and writes that log to the test output. Each purchase
 * amount is chosen to send the card down one path on the server, and several tests answer a
 * pending verification with VerifyAsync using the ids from the first response.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velletix.Standard;
using Xunit;
using Xunit.Abstractions;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 042 (Velletix): EAManagement → settings → InitAsync (status check and log on over SOAP 1.2
    /// with WS-Addressing) → GetEFT() and the Domain calls, against the velletix stand-in on a free
    /// loopback port. The stand-in picks the card's path from the amount's minor units (.01 declined,
    /// .23 signature, .25 AVS/CSC, .30 voice referral, .49 lingers after PIN, .99 no card); the
    /// plugin polls its transaction manager every 50 ms.
    /// </summary>
    public class VelletixTests : IDisposable
    {
        /// <summary>
        /// Cancelled in Dispose, or early by the unreachable-service test so nothing answers on the
        /// port.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port = StandInPorts.Free();
        /// <summary>
        /// Starts logged on so InitAsync needs no logon; tests that exercise logon set it to false
        /// first.
        /// </summary>
        private readonly StandIns.VelletixStandIn standIn = new StandIns.VelletixStandIn { LoggedOn = true };
        /// <summary>
        /// A ConcurrentQueue, so log lines can be enqueued from any thread while a purchase is
        /// polling.
        /// </summary>
        private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
        private readonly ITestOutputHelper output;

        public VelletixTests(ITestOutputHelper output)
        {
            this.output = output;
            // Not awaited; the server keeps running until the token is cancelled.
            _ = standIn.RunAsync(port, cts.Token);
        }

        public void Dispose()
        {
            // The server is stopped first, then the collected plugin log is written to this test's
            // output.
            cts.Cancel();
            foreach (var line in log)
                output.WriteLine(line);
        }

        private class TestLog : ILogService
        {
            private readonly ConcurrentQueue<string> lines;
            public TestLog(ConcurrentQueue<string> lines) => this.lines = lines;
            /// <summary>
            /// Lines are stored as "Level: message"; the timestamp is dropped.
            /// </summary>
            public void Log(DateTime timeStamp, LoggingLevel logLevel, string message) => lines.Enqueue($"{logLevel}: {message}");
        }

        /// <summary>
        /// "1234" is the password the server accepts; passing "" makes the logon at init fail.
        /// </summary>
        private EAManagement Make(string password = "1234")
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            settings.UpdateValue(SettingType.Password, password);
            // Set before InitAsync so the lines written during init are captured too.
            eam.SetLogService(new TestLog(log));
            return eam;
        }

        /// <summary>
        /// Voice authentication and receipt width are written before InitAsync, so the plugin
        /// starts with them.
        /// </summary>
        private async Task<(EAManagement eam, EFT eft)> Ready(bool voiceAuth = false, int width = 30)
        {
            var eam = Make();
            eam.GetSettingsService().UpdateValue(SettingType.EnableVoiceAuthentication, voiceAuth);
            eam.GetSettingsService().UpdateValue(SettingType.ReceiptLineWidth, width);
            await eam.InitAsync();
            return (eam, (EFT)eam.GetEFT());
        }

        /// <summary>
        /// Every purchase is in GBP; the id defaults to "T1", which tests reuse because each
        /// instance has its own server.
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, string id = "T1", decimal tip = 0m, decimal cashback = 0m, decimal surcharge = 0m) => new PurchaseRequest
        {
            TransactionId = id,
            AmountBreakdown = new AmountBreakdown { TotalAmount = total, TipAmount = tip, CashbackAmount = cashback, SurchargeAmount = surcharge, CurrencyCode = CurrencyCode.GBP }
        };

        /// <summary>
        /// Joins receipt lines with "\n" so Contains and Matches can search the whole receipt.
        /// </summary>
        private static string Text(Receipt receipt) => string.Join("\n", receipt.Lines.Select(l => l.Line));

        /// <summary>
        /// Always a one-item list, since VerifyAsync refuses any other count.
        /// </summary>
        private static List<Verification> Answer(VerificationType type, object value) =>
            new List<Verification> { new Verification { VerificationType = type, Value = value } };

        // ---- one test per job ----

        [Theory]
        [InlineData("1234", true)]
        [InlineData("", false)]
        public async Task Init_logs_on_when_the_service_reports_logged_off(string password, bool active)
        {
            // The server starts logged off, so the outcome depends only on the password given to
            // Make.
            standIn.LoggedOn = false;
            var eam = Make(password);
            bool raisedActive = false;
            eam.ConnectionStatusChanged += status => { if (status == ConnectionStatus.Active) raisedActive = true; };
            await eam.InitAsync();
            // With "1234" init logs on and raises Active; with an empty password no Active event
            // is raised, the server stays logged off, and GetEFT still returns an object.
            Assert.Equal(active, raisedActive);
            Assert.Equal(active, standIn.LoggedOn);
            Assert.NotNull(eam.GetEFT());
        }

        [Fact]
        public async Task Purchase_is_approved_through_the_polled_payment()
        {
            var (_, eft) = await Ready();
            var progress = new List<string>();
            // Collects progress messages in the order the plugin raises them while polling.
            eft.ProgressUpdate += message => progress.Add(message);

            var response = await eft.PurchaseAsync(Purchase(10.00m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal("T1", response.Ids.TransactionId);
            // The additional id is the server's payment reference and starts with "P".
            Assert.StartsWith("P", response.Ids.AdditionalId);
            Assert.Equal(10.00m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.GBP, response.AmountBreakdown.CurrencyCode);
            Assert.Equal("************0119", response.CardDetails.CardNumber);
            Assert.Equal("12/28", response.CardDetails.CardExpiryDate);
            Assert.Equal("Payment authorized", response.EftMessage);
            // The full sequence of progress messages, from start to authorisation, must arrive in
            // this exact order.
            Assert.Equal(new[] { "Transaction successfully started", "Please present card", "Card presented", "Card identified",
                "Waiting for cardholder to enter their PIN", "Pin entry complete", "Requesting payment authorization", "Payment authorized" }, progress);
        }

        [Fact]
        public async Task Purchase_carries_tip_cashback_and_surcharge_to_the_payment()
        {
            var (_, eft) = await Ready();

            // Tip, cashback and surcharge are sent with the total and each comes back unchanged in
            // the response.
            var response = await eft.PurchaseAsync(Purchase(57.00m, tip: 5.00m, cashback: 10.00m, surcharge: 2.00m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(57.00m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(5.00m, response.AmountBreakdown.TipAmount);
            Assert.Equal(10.00m, response.AmountBreakdown.CashbackAmount);
            Assert.Equal(2.00m, response.AmountBreakdown.SurchargeAmount);
            var receipt = Text(response.CustomerReceipt);
            // Because cashback is non-zero, the receipt is titled as a sale with cashback.
            Assert.Contains("Sale With Cashback", receipt);
            // \s+ allows for the padding between label and amount that fills the line width.
            Assert.Matches(@"CASHBACK:\s+10\.00", receipt);
            Assert.Matches(@"GRATUITY:\s+5\.00", receipt);
            Assert.Matches(@"TOTAL:\s+57\.00", receipt);
        }

        [Fact]
        public async Task Refund_is_sent_as_authorisation_type_1_and_comes_back_as_a_refund()
        {
            var (_, eft) = await Ready();

            var response = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "R1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 15.00m, CurrencyCode = CurrencyCode.GBP }
            });

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal(15.00m, response.AmountBreakdown.TotalAmount);
            Assert.Contains("REFUND", Text(response.MerchantReceipt));
            Assert.Contains("Please credit my account with total shown", Text(response.CustomerReceipt));
        }

        [Fact]
        public async Task Void_is_performed_as_a_refund()
        {
            var (_, eft) = await Ready();

            // The void is carried out as a refund: the response type is Refund and keeps the
            // void's own id "V1".
            var response = await eft.VoidAsync(new VoidRequest
            {
                TransactionId = "V1",
                OriginalIds = new TransactionIdentification { TransactionId = "T1" },
                AmountBreakdown = new AmountBreakdown { TotalAmount = 8.50m, CurrencyCode = CurrencyCode.GBP }
            });

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal("V1", response.Ids.TransactionId);
            Assert.Equal(8.50m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Cancel_while_the_terminal_waits_for_a_card_ends_the_purchase_cancelled()
        {
            var (_, eft) = await Ready();
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the plugin's ProgressUpdate call.
            var waiting = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            eft.ProgressUpdate += message => { if (message == "Please present card") waiting.TrySetResult(true); };

            // Not awaited, so the test can cancel while the terminal still waits for a card; the
            // .99 amount keeps it waiting.
            var purchase = eft.PurchaseAsync(Purchase(20.99m));
            // Gives up after 5 seconds if the card prompt never comes.
            await waiting.Task.WaitAsync(TimeSpan.FromSeconds(5));
            await eft.CancelAsync();
            var response = await purchase;

            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal("Payment cancelled", response.EftMessage);
        }

        [Fact]
        public async Task Last_transaction_is_read_back_parsed()
        {
            var (_, eft) = await Ready();
            // The purchase must be approved for GetLastTransactionAsync to find it.
            var purchase = await eft.PurchaseAsync(Purchase(12.34m, "T7"));

            var last = await eft.GetLastTransactionAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal("T7", last.Ids.TransactionId);
            Assert.Equal(12.34m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
        }

        [Fact]
        public async Task Last_transaction_is_read_back_raw()
        {
            var (_, eft) = await Ready();
            var purchase = await eft.PurchaseAsync(Purchase(12.34m, "T8"));

            // The raw data is the service's JSON for the payment, read here by its field names.
            var raw = Newtonsoft.Json.Linq.JObject.Parse(await eft.GetLastRawTransactionDataAsync());

            Assert.Equal(purchase.Ids.EFTTransactionId, (string)raw["Id"]);
            Assert.Equal("T8", (string)raw["CardAcceptorTransactionReference"]);
            Assert.Equal(12.34m, (decimal)raw["Amount"]["TotalAmount"]);
        }

        [Fact]
        public async Task Receipts_are_printed_from_the_print_data_at_the_line_width_set()
        {
            // With width 40, every line of both receipts must fit in 40 characters.
            var (_, eft) = await Ready(width: 40);

            var response = await eft.PurchaseAsync(Purchase(10.00m, "T9"));

            var customer = Text(response.CustomerReceipt);
            var merchant = Text(response.MerchantReceipt);
            Assert.Contains("*** CARDHOLDER COPY ***", customer);
            Assert.Contains("*** MERCHANT COPY ***", merchant);
            Assert.All(response.CustomerReceipt.Lines.Concat(response.MerchantReceipt.Lines), l => Assert.True(l.Line.Length <= 40, l.Line));
            Assert.Contains("REF: T9", customer);
            Assert.Contains("VISA CREDIT", customer);
            Assert.Contains("APPROVED", customer);
            Assert.Contains("PIN VERIFIED", customer);
            Assert.Contains("Please debit my account with total shown", customer);
            // The TVR line is printed on the merchant copy only.
            Assert.Contains("TVR: 0000008000", merchant);
            Assert.DoesNotContain("TVR:", customer);
            // A PIN-verified payment leaves the merchant copy optional; the signature test below
            // expects it to be mandatory.
            Assert.False(response.MerchantReceipt.Mandatory);
        }

        [Fact]
        public async Task Signature_verification_is_asked_for_and_approved_when_accepted()
        {
            var (_, eft) = await Ready();

            // The .23 amount makes the server ask for a signature check, so the purchase returns
            // FurtherInformationNeeded and one Signature verification.
            var asked = await eft.PurchaseAsync(Purchase(10.23m));
            Assert.Equal(ResultCode.FurtherInformationNeeded, asked.ResultCode);
            Assert.Equal(AuthorizationStatus.WaitingForInput, asked.AuthorizationStatus);
            Assert.Equal(VerificationType.Signature, Assert.Single(asked.VerificationInfo).VerificationType);

            // Accepting the signature with asked.Ids completes the same payment.
            var response = await eft.VerifyAsync(Answer(VerificationType.Signature, true), asked.Ids);

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Contains("SIGNATURE VERIFIED", Text(response.MerchantReceipt));
            Assert.Contains(new string('_', 30), Text(response.CustomerReceipt));
            Assert.True(response.MerchantReceipt.Mandatory);
        }

        [Fact]
        public async Task Voice_referral_is_asked_for_and_approved_with_the_authorisation_code_given()
        {
            // Voice authentication must be on, or a voice referral is declined without asking.
            var (_, eft) = await Ready(voiceAuth: true);

            var asked = await eft.PurchaseAsync(Purchase(10.30m));
            Assert.Equal(ResultCode.FurtherInformationNeeded, asked.ResultCode);
            Assert.Equal(VerificationType.VoiceAuthentication, Assert.Single(asked.VerificationInfo).VerificationType);

            // The authorisation code entered here is printed on the customer receipt.
            var response = await eft.VerifyAsync(Answer(VerificationType.VoiceAuthentication, "654321"), asked.Ids);

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Contains("AUTH CODE: 654321", Text(response.CustomerReceipt));
        }

        [Fact]
        public async Task Address_verification_result_is_shown_and_approved_when_accepted()
        {
            var (_, eft) = await Ready();

            var asked = await eft.PurchaseAsync(Purchase(10.25m));
            var verification = Assert.Single(asked.VerificationInfo);
            Assert.Equal(VerificationType.CardData, verification.VerificationType);
            // The AVS/CSC result is shown as one text with a line per check, ending in the
            // question to the operator.
            Assert.Equal("House number: Full match.\nPostcode: No match.\nCSC: Full match.\nAccept?", verification.DisplayText);

            var response = await eft.VerifyAsync(Answer(VerificationType.CardData, true), asked.Ids);

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Stored_transactions_are_submitted_at_init()
        {
            // Three transactions wait on the server before init.
            standIn.StoredTransactions = 3;

            await Ready();
            // Submission is still in progress when Ready returns, so the test polls for up to 100
            // × 20 ms = 2 seconds.
            for (int i = 0; i < 100 && standIn.SubmittedStoredTransactions == 0; i++)
                await Task.Delay(20);

            Assert.Equal(3, standIn.SubmittedStoredTransactions);
            Assert.Equal(0, standIn.StoredTransactions);
        }

        [Fact]
        public async Task Properties_report_the_pending_update_and_the_log_upload_status()
        {
            var (eam, _) = await Ready();

            var properties = await eam.GetPropertiesAsync();

            // Each property value is text built from the server's answers, including its labels.
            Assert.Equal("PENDING UPDATE", properties[EAMProperties.Status]);
            Assert.Equal("Version: 2.4.1", properties[EAMProperties.Version]);
            Assert.Equal("Device ID: VX820-0001", properties[EAMProperties.TerminalId]);
            Assert.Equal("Log upload status: status code 0 (Idle), 0% uploaded", properties[EAMProperties.TerminalLogUploadStatus]);
        }

        [Fact]
        public async Task Update_installs_the_pending_terminal_update_after_logging_off()
        {
            var (eam, _) = await Ready();

            // UpdateAsync logs off and installs the pending version, after which no update is left
            // pending.
            await eam.UpdateAsync(null);

            Assert.Equal("2.4.1", standIn.InstalledVersion);
            Assert.Null(standIn.PendingUpdateVersion);
        }

        [Fact]
        public async Task Terminal_logs_are_uploaded_for_the_hours_set()
        {
            var (eam, _) = await Ready();

            // "24" asks for 24 hours of terminal logs to be uploaded.
            await eam.SetPropertyAsync(EAMProperties.TerminalLogUploadTimeSpan, "24");
            // Each read of the properties gets the server's next upload state, so the first and
            // second reads differ.
            var first = await eam.GetPropertiesAsync();
            var second = await eam.GetPropertiesAsync();

            Assert.Equal("Log upload status: status code 1 (Retrieving device log data), 0% uploaded", first[EAMProperties.TerminalLogUploadStatus]);
            Assert.Equal("Log upload status: status code 4 (Merging device log data), 25% uploaded", second[EAMProperties.TerminalLogUploadStatus]);
        }

        // ---- rules the jobs rest on ----

        [Fact]
        public async Task Declined_payment_is_cancelled_on_the_service_and_reported_declined()
        {
            var (_, eft) = await Ready();

            // The .01 amount is declined; the payment is cancelled on the service, so it is not
            // kept as the last transaction.
            var response = await eft.PurchaseAsync(Purchase(10.01m));

            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal("Payment not authorized", response.EftMessage);
            Assert.Contains("DECLINED", Text(response.CustomerReceipt));
            // Right after the decline, the last-transaction look-up finds nothing.
            var notFound = await Assert.ThrowsAsync<EFTException>(() => eft.GetLastTransactionAsync());
            Assert.Equal(EFTException.EFTErrorCode.TransactionNotFound, notFound.ErrorCode);
        }

        [Theory]
        [InlineData("10.23", VerificationType.Signature, false)]
        [InlineData("10.25", VerificationType.CardData, false)]
        [InlineData("10.30", VerificationType.VoiceAuthentication, "")]
        public async Task Refused_verification_cancels_the_payment(string amount, VerificationType type, object value)
        {
            // Voice authentication is on so that the .30 case asks for a referral instead of
            // declining by itself.
            var (_, eft) = await Ready(voiceAuth: true);
            var asked = await eft.PurchaseAsync(Purchase(decimal.Parse(amount, System.Globalization.CultureInfo.InvariantCulture)));
            Assert.Equal(ResultCode.FurtherInformationNeeded, asked.ResultCode);

            // A false answer, or an empty authorisation code, refuses the check and the payment
            // ends declined.
            var response = await eft.VerifyAsync(Answer(type, value), asked.Ids);

            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Contains("DECLINED", Text(response.MerchantReceipt));
        }

        [Fact]
        public async Task Voice_referral_is_declined_by_itself_when_voice_authentication_is_off()
        {
            // With voice authentication off, the referral is declined without asking, so
            // VerificationInfo is empty.
            var (_, eft) = await Ready(voiceAuth: false);

            var response = await eft.PurchaseAsync(Purchase(10.30m));

            Assert.Empty(response.VerificationInfo);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Theory]
        [InlineData("150.00", "Cashback amount exceeded maximum value. Maximum value is: 100.00")]
        [InlineData("0.50", "Cashback amount is under minimum value. Minimum value is: 1.00")]
        public async Task Cashback_outside_the_terminal_range_is_refused_and_the_transaction_cancelled(string cashback, string message)
        {
            var (_, eft) = await Ready();
            // 150.00 is over the terminal's 100.00 cashback maximum and 0.50 is under its 1.00
            // minimum.
            var request = Purchase(200.00m, cashback: decimal.Parse(cashback, System.Globalization.CultureInfo.InvariantCulture));

            var ex = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(request));

            Assert.Contains(message, ex.Message);
            // A later purchase is approved, showing the refused one was cancelled and left nothing
            // in progress.
            var next = await eft.PurchaseAsync(Purchase(10.00m, "T2"));
            Assert.Equal(AuthorizationStatus.Approved, next.AuthorizationStatus);
        }

        [Fact]
        public async Task Cancel_is_not_sent_once_the_PIN_is_entered()
        {
            var (_, eft) = await Ready();
            var pinEntered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            eft.ProgressUpdate += message => { if (message == "Pin entry complete") pinEntered.TrySetResult(true); };

            // The .49 amount makes the payment linger after PIN entry, giving time to cancel after
            // "Pin entry complete".
            var purchase = eft.PurchaseAsync(Purchase(10.49m));
            await pinEntered.Task.WaitAsync(TimeSpan.FromSeconds(5));
            // Once the PIN is entered the plugin sends no cancel, so the payment still ends
            // approved.
            await eft.CancelAsync();
            var response = await purchase;

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Cancel_after_the_purchase_completed_is_refused_by_the_service()
        {
            var (_, eft) = await Ready();
            await eft.PurchaseAsync(Purchase(10.00m));

            // With no payment in progress, the service refuses the cancel and its message becomes
            // the exception text.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.CancelAsync());

            Assert.Equal("The transaction is already complete", ex.Message);
        }

        [Fact]
        public async Task Purchase_the_service_refuses_to_start_ends_in_an_EFT_exception()
        {
            var (_, eft) = await Ready();

            // The server will not start a payment of 0.00; the plugin raises an EFTException with
            // a general message.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(Purchase(0.00m)));

            Assert.Equal("Could not complete the purchase", ex.Message);
        }

        [Fact]
        public async Task Unreachable_service_marks_the_plugin_inactive_and_fails_the_purchase_with_no_connection()
        {
            // The server is stopped and the port moved to another free one, so nothing answers the
            // plugin.
            cts.Cancel();
            var eam = Make();
            eam.GetSettingsService().UpdateValue(SettingType.MainPort, StandInPorts.Free());
            var statuses = new List<ConnectionStatus>();
            eam.ConnectionStatusChanged += status => statuses.Add(status);

            await eam.InitAsync();
            var ex = await Assert.ThrowsAsync<EAException>(() => ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(10.00m)));

            // Init raises Inactive once and no other status; the purchase then fails with
            // FailedToConnect.
            Assert.Equal(new[] { ConnectionStatus.Inactive }, statuses);
            Assert.Equal(EAException.EAErrorCode.FailedToConnect, ex.ErrorCode);
        }

        [Fact]
        public async Task Purchase_logs_on_again_when_the_service_has_logged_off()
        {
            var (_, eft) = await Ready();
            // The server is logged off after init, so the purchase must log on again before
            // paying.
            standIn.LoggedOn = false;

            var response = await eft.PurchaseAsync(Purchase(10.00m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.True(standIn.LoggedOn);
        }

        [Fact]
        public async Task Manual_entry_is_sent_keyed_and_printed_as_keyed()
        {
            var (_, eft) = await Ready();
            var request = Purchase(10.00m);
            // A manual entry is sent as keyed and printed as KEYED with the card's expiry date.
            request.ManualEntry = true;

            var response = await eft.PurchaseAsync(request);

            var receipt = Text(response.CustomerReceipt);
            Assert.Contains("KEYED", receipt);
            Assert.Contains("EXP 12/28", receipt);
        }

        [Fact]
        public async Task Last_transaction_before_any_is_not_found()
        {
            var (_, eft) = await Ready();

            // With no purchase yet, the look-up fails with TransactionNotFound.
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.GetLastTransactionAsync());

            Assert.Equal(EFTException.EFTErrorCode.TransactionNotFound, ex.ErrorCode);
        }

        [Fact]
        public async Task Verify_takes_exactly_one_verification()
        {
            var (_, eft) = await Ready();
            // Two verifications are refused with RequestArgumentError, even with an empty
            // TransactionIdentification.
            var two = Answer(VerificationType.Signature, true).Concat(Answer(VerificationType.Signature, true)).ToList();

            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.VerifyAsync(two, new TransactionIdentification()));

            Assert.Equal(EFTException.EFTErrorCode.RequestArgumentError, ex.ErrorCode);
        }

        [Fact]
        public async Task Update_not_yet_due_is_refused_and_stays_pending()
        {
            // The update's earliest date is two days away, so UpdateAsync is refused with
            // SessionInProgress and the version stays pending.
            standIn.UpdateEarliestDate = DateTime.Now.AddDays(2);
            var (eam, _) = await Ready();

            var ex = await Assert.ThrowsAsync<EAException>(() => eam.UpdateAsync(null));

            Assert.Equal(EAException.EAErrorCode.SessionInProgress, ex.ErrorCode);
            Assert.Equal("2.4.1", standIn.PendingUpdateVersion);
        }

        [Fact]
        public async Task Update_with_nothing_pending_is_refused()
        {
            // With nothing pending, UpdateAsync fails with "No pending updates" and the status
            // property shows the same.
            standIn.PendingUpdateVersion = null;
            var (eam, _) = await Ready();

            var ex = await Assert.ThrowsAsync<EAException>(() => eam.UpdateAsync(null));

            Assert.Equal("No pending updates", ex.Message);
            Assert.Equal("NO PENDING UPDATES", (await eam.GetPropertiesAsync())[EAMProperties.Status]);
        }

        /// <summary>
        /// The upload status cannot be set at all (NotSupported), and a time span that is not a
        /// whole number of hours gives MissingInformation.
        /// </summary>
        [Theory]
        [InlineData(EAMProperties.TerminalLogUploadStatus, "24", EAException.EAErrorCode.NotSupported)]
        [InlineData(EAMProperties.TerminalLogUploadTimeSpan, "a day", EAException.EAErrorCode.MissingInformation)]
        public async Task Only_a_whole_number_of_hours_of_logs_can_be_set(EAMProperties property, string value, EAException.EAErrorCode code)
        {
            var (eam, _) = await Ready();

            var ex = await Assert.ThrowsAsync<EAException>(() => eam.SetPropertyAsync(property, value));

            Assert.Equal(code, ex.ErrorCode);
        }
    }
}
