/*
 * Runs the Moneris plugin against a local MonerisStandIn server on a free loopback port. The
 * server is started in the constructor and stopped in Dispose, so each test gets its own.
 * StartAsync sets the cloud and gift host addresses, merchant, terminal, token, delay, timeout and
 * gift ECR id. It can attach a log sink, then initialises the manager and returns it. Tests use
 * the manager directly or cast GetEFT() to IPED, IPreAuth, IReport, ICardData, IGiftCard or
 * IVerification. NextOrder hands out increasing order numbers from one static counter, so ids do
 * not repeat within the test run. The server keeps batch totals, gift card balances and voided
 * sales between calls within a test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Moneris.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 027 (Moneris): each job through EAManagement → GetEFT() → the Domain interfaces,
    /// against the moneris stand-in (cloud API with receipt polling, and the gift card host that the
    /// gift card SDK replacement in stubs/Moneris posts to) on a free loopback port.
    /// </summary>
    public class MonerisTests : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;
        /// <summary>
        /// Static, so every test instance shares one counter. The first NextOrder returns "5001",
        /// the next "5002", and so on.
        /// </summary>
        private static int order = 5000;

        public MonerisTests()
        {
            port = StandInPorts.Free();
            // The server task is discarded, not awaited; it keeps running on this port until cts
            // is cancelled in Dispose.
            _ = new StandIns.MonerisStandIn().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        /// <summary>
        /// Turns each log call into "Level: message" in the shared queue. Tests can then check with
        /// EndsWith what the plugin logged, whatever the level.
        /// </summary>
        private class TestLog : ILogService
        {
            private readonly ConcurrentQueue<string> lines;
            public TestLog(ConcurrentQueue<string> lines) => this.lines = lines;
            public void Log(DateTime timeStamp, LoggingLevel logLevel, string message) => lines.Enqueue($"{logLevel}: {message}");
        }

        private async Task<EAManagement> StartAsync(string giftEcrId = "", ConcurrentQueue<string> log = null)
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            // The log service is attached before InitAsync, so messages written during Init reach
            // the queue. With no queue passed, none is attached.
            if (log != null) eam.SetLogService(new TestLog(log));
            var settings = eam.GetSettingsService();
            // HostAddress carries the /Terminal/ path with a trailing slash; the secondary host is
            // the bare root on the same port.
            settings.UpdateValue(SettingType.HostAddress, $"http://127.0.0.1:{port}/Terminal/");
            settings.UpdateValue(SettingType.SecondaryHostAddress, $"http://127.0.0.1:{port}");
            settings.UpdateValue(SettingType.MerchantID, "store1");
            settings.UpdateValue(SettingType.TerminalID, "T0001");
            settings.UpdateValue(SettingType.ApiToken, "token1");
            settings.UpdateValue(SettingType.DelayValue, 0);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            // Gift card tests pass "ECR1" here; the other tests keep the default.
            settings.UpdateValue(SettingType.GiftAndLoyaltyCardEcrId, giftEcrId);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// Interlocked.Increment keeps ids distinct even when tests from different classes run in
        /// parallel. The value is taken after the increment.
        /// </summary>
        private static string NextOrder() => Interlocked.Increment(ref order).ToString();

        /// <summary>
        /// No currency is set, and tender defaults to Credit unless a test passes another.
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, TenderType tender = TenderType.Credit) => new PurchaseRequest
        {
            TransactionId = NextOrder(),
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = total }
        };

        [Fact]
        public async Task Init_pair_unpair_and_update_reach_the_terminal()
        {
            var eam = await StartAsync();

            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            Assert.True(await eam.UnpairDeviceAsync());
            // After unpairing, the status is UnInitialised rather than Inactive. Pairing with a
            // code then reports paired again.
            Assert.Equal(ConnectionStatus.UnInitialised, await eam.GetConnectionStatusAsync());
            Assert.True(await eam.PairDeviceAsync("ABC123"));
            Assert.True(await eam.IsPairedAsync());
            // This passes as long as UpdateAsync with an Update configuration completes without
            // throwing.
            await eam.UpdateAsync(new Configuration { terminalAction = TerminalAction.Update });
        }

        [Fact]
        public async Task Init_enables_tips_on_the_terminal()
        {
            var log = new ConcurrentQueue<string>();
            await StartAsync(log: log);
            // Tips are enabled as part of InitAsync itself, which the test sees only through this
            // log line.
            Assert.Contains(log, l => l.EndsWith("Tip Enablement succeed"));
        }

        [Fact]
        public async Task Update_without_a_configuration_is_the_plain_terminal_update()
        {
            var log = new ConcurrentQueue<string>();
            var eam = await StartAsync(log: log);
            // Casting the manager to IExternalConfiguration reaches the parameterless UpdateAsync,
            // which logs the plain device update.
            await ((IExternalConfiguration)eam).UpdateAsync();
            Assert.Contains(log, l => l.EndsWith("Device update succeed"));
        }

        [Fact]
        public async Task Purchase_is_polled_to_completion_and_gets_both_receipts()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var progress = new List<string>();
            eft.ProgressUpdate += progress.Add;
            var request = Purchase(23.45m);

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Equal(23.45m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            // The caller's order number comes back as TransactionId, and the server-issued
            // EFTTransactionId starts with "66".
            Assert.StartsWith("66", response.Ids.EFTTransactionId);
            Assert.Equal("MERCHANT COPY", response.MerchantReceipt.Lines[0].Line);
            Assert.Equal("CUSTOMER COPY", response.CustomerReceipt.Lines[0].Line);
        }

        [Fact]
        public async Task Purchase_with_cashback_is_sent_as_debit_and_keeps_the_amounts()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var request = Purchase(60m);
            // Adding 20 cashback to a Credit request makes the response come back as Debit with
            // OnlinePIN, while cashback and tip keep their values.
            request.AmountBreakdown.CashbackAmount = 20m;
            request.AmountBreakdown.TipAmount = 3m;

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(TenderType.Debit, response.TenderType);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            Assert.Equal(20m, response.AmountBreakdown.CashbackAmount);
            Assert.Equal(3m, response.AmountBreakdown.TipAmount);
        }

        [Fact]
        public async Task Refund_and_void_name_the_original_transaction()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var first = await eft.PurchaseAsync(Purchase(10m));
            // Two separate purchases give the refund and the void their own original transaction.
            var second = await eft.PurchaseAsync(Purchase(11m));

            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = NextOrder(), OriginalIds = first.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 10m } });
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = NextOrder(), OriginalIds = second.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 11m } });
            // Voiding the already-voided second sale again comes back Declined rather than
            // throwing.
            var again = await eft.VoidAsync(new VoidRequest { TransactionId = NextOrder(), OriginalIds = second.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 11m } });

            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
        }

        [Fact]
        public async Task Pre_auth_and_completion()
        {
            var preAuth = (IPreAuth)(await StartAsync()).GetEFT();
            var auth = await preAuth.PreAuthAsync(Purchase(80m));
            // Completion is for 75 against an 80 pre-auth, and the response reports the completed
            // 75.
            var completed = await preAuth.FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = NextOrder(), OriginalIds = auth.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 75m } });

            Assert.Equal(TransactionType.PreAuth, auth.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, auth.AuthorizationStatus);
            Assert.Equal(TransactionType.FinalizePreAuth, completed.TransactionType);
            Assert.Equal(75m, completed.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Card_read_returns_the_encrypted_track()
        {
            var data = await ((ICardData)(await StartAsync()).GetEFT()).GetCardData();
            // The card data comes back keyed by name, and EncryptedTrack2 holds text containing
            // this card number.
            Assert.Contains("6035710000001234", data["EncryptedTrack2"]);
        }

        [Fact]
        public async Task X_report_totals_the_batch_and_Z_report_closes_it()
        {
            var eft = (await StartAsync()).GetEFT();
            await ((IPED)eft).PurchaseAsync(Purchase(10m));
            await ((IPED)eft).PurchaseAsync(Purchase(5.5m));

            var x = await ((IReport)eft).XReportAsync();
            var z = await ((IReport)eft).ZReportAsync();
            var after = await ((IReport)eft).XReportAsync();

            // Returns the first receipt line that starts with the label. First throws if no line
            // matches, which also fails the test.
            string Line(ReportResponse r, string label) => r.Receipt.Lines.Select(l => l.Line).First(l => l.StartsWith(label));
            // X counts 2 purchases totalling 10 + 5.50 = 15.50. Z closes batch 001, and the next X
            // shows count 0 in batch 002.
            Assert.EndsWith("2", Line(x, "Host Purchase Count"));
            Assert.EndsWith("15.50", Line(x, "Host Purchase Total"));
            Assert.EndsWith("001", Line(z, "Batch Number"));
            Assert.EndsWith("0", Line(after, "Host Purchase Count"));
            Assert.EndsWith("002", Line(after, "Batch Number"));
        }

        [Fact]
        public async Task Last_transaction_comes_from_the_recovery_vault_with_fresh_receipts()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(7.77m));

            var last = await eft.GetLastTransactionAsync();
            var raw = await eft.GetLastRawTransactionDataAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            // The last transaction is rebuilt with a merchant receipt again, and the raw data
            // contains the same EFTTransactionId.
            Assert.Equal("MERCHANT COPY", last.MerchantReceipt.Lines[0].Line);
            Assert.Contains(purchase.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task Gift_card_purchase_asks_for_the_cvc_then_charges_the_card()
        {
            var eam = await StartAsync(giftEcrId: "ECR1");
            var eft = eam.GetEFT();
            var service = ((IGiftCard)eft).GetGiftCardService();
            // Activating with 50 gives the gift purchase below a balance to draw on.
            await service.ActivateAsync(new GiftCardRequest { TransactionId = NextOrder(), AmountBreakdown = new AmountBreakdown { TotalAmount = 50m } });

            var asked = await ((IPED)eft).PurchaseAsync(Purchase(12m, TenderType.GiftCard));
            // The gift purchase stops at WaitingForInput and asks for CardData. VerifyAsync
            // completes it by sending "123" with the asked verification type and the purchase's
            // Ids.
            var done = await ((IVerification)eft).VerifyAsync(new List<Verification> { new Verification { VerificationType = asked.VerificationInfo[0].VerificationType, DataType = DataType.String, Value = "123" } }, asked.Ids);
            var balance = await service.BalanceInquiryAsync(new GiftCardRequest { TransactionId = NextOrder() });

            Assert.Equal(AuthorizationStatus.WaitingForInput, asked.AuthorizationStatus);
            Assert.Equal(VerificationType.CardData, asked.VerificationInfo[0].VerificationType);
            Assert.Equal(AuthorizationStatus.Approved, done.AuthorizationStatus);
            Assert.Equal(12m, done.AmountBreakdown.TotalAmount);
            Assert.Equal("************1234", done.CardDetails.CardNumber);
            // The balance is 50 activated minus the 12 charged, which gives 38.
            Assert.Equal(38m, balance.AvailableAmount);
        }

        [Fact]
        public async Task Gift_card_init_activate_add_value_balance_and_deactivate()
        {
            var service = ((IGiftCard)(await StartAsync(giftEcrId: "ECR1")).GetEFT()).GetGiftCardService();
            GiftCardRequest Request(decimal amount) => new GiftCardRequest { TransactionId = NextOrder(), AmountBreakdown = new AmountBreakdown { TotalAmount = amount } };

            // Each step works on the same card: activate 20, add 5 to reach 25. Balance and
            // deactivate both report 25, and after deactivation the balance inquiry is no longer
            // approved.
            var init = await service.InitializeAsync(Request(0m));
            var activated = await service.ActivateAsync(Request(20m));
            var added = await service.AddValueAsync(Request(5m));
            var balance = await service.BalanceInquiryAsync(Request(0m));
            var deactivated = await service.DeactivateAsync(Request(0m));
            var after = await service.BalanceInquiryAsync(Request(0m));

            Assert.Equal(GiftCardResultCode.Approved, init.ProcessResult);
            Assert.Equal(GiftCardResultCode.Approved, activated.ProcessResult);
            Assert.Equal(20m, activated.AvailableAmount);
            Assert.Equal(25m, added.AvailableAmount);
            Assert.Equal(25m, balance.AvailableAmount);
            Assert.Equal(25m, deactivated.AvailableAmount);
            Assert.NotEqual(GiftCardResultCode.Approved, after.ProcessResult);
        }

        [Fact]
        public async Task A_declined_purchase_is_reported_declined()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(4.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            // 4.51 is declined, and the host's response code comes back in EftMessage.
            Assert.Equal("Response Code: 51", response.EftMessage);
        }

        [Fact]
        public async Task A_cancel_at_the_pin_pad_is_reported_cancelled()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(4.41m));
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
        }

        [Fact]
        public async Task A_timeout_at_the_terminal_without_an_error_code_is_reported_not_thrown()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // 4.61 ends with AuthorizationStatus.None in a normal response; no exception is
            // thrown.
            var response = await eft.PurchaseAsync(Purchase(4.61m));
            Assert.Equal(AuthorizationStatus.None, response.AuthorizationStatus);
        }

        [Fact]
        public async Task A_request_the_cloud_refuses_fails_validation()
        {
            var eam = await StartAsync();
            // Changing TerminalID after InitAsync still affects the next purchase. ThrowsAnyAsync
            // accepts EngineException or any type derived from it.
            eam.GetSettingsService().UpdateValue(SettingType.TerminalID, " ");
            await Assert.ThrowsAnyAsync<MelveDex.Domain.EngineException>(() => ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(1m)));
        }

        [Fact]
        public async Task Cancel_pre_auth_is_not_supported()
        {
            var preAuth = (IPreAuth)(await StartAsync()).GetEFT();
            // An empty VoidRequest is enough: cancelling a pre-auth throws NotSupported before any
            // request field matters.
            var ex = await Assert.ThrowsAsync<EFTException>(() => preAuth.CancelPreAuthAsync(new VoidRequest()));
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, ex.ErrorCode);
        }
    }
}
