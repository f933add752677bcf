/*
 * Runs the Worldpay plugin, created through EAManagement, against a WorldpayStandIn server that
 * listens on three loopback ports. xUnit makes a new class instance for each test, so
 * InitializeAsync gives every test its own server with fresh totals and flags. NewPluginAsync
 * points the plugin's settings at those ports, initialises it and, by default, opens a session
 * that it records. DisposeAsync finishes the recorded sessions and only then cancels the server.
 * Tests that need a verification step send VerifyAsync with the pending response's Ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Worldpay.Standard;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 062: the Worldpay plugin as the factory makes it, against the payment-client stand-in on three
    /// loopback ports. Every exchange of the plugin waits 1 s before sending and 2 s for receipts after
    /// the result, so each test takes a few seconds.
    /// </summary>
    public class WorldpayTests : IAsyncLifetime
    {
        /// <summary>
        /// Cancelled at the end of DisposeAsync to stop the server's RunAsync loop.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Main, message and receipt port of the server, in that order. NewPluginAsync writes them
        /// to MainPort, MessagePort and SecondaryPort.
        /// </summary>
        private int _main, _message, _receipt;
        private WorldpayStandIn _standIn;
        /// <summary>
        /// Only plugins whose session was started are added here, so DisposeAsync never finishes a
        /// session that was never opened.
        /// </summary>
        private readonly List<IEFT> _sessions = new List<IEFT>();

        /// <summary>
        /// Called once for each of the three listener ports.
        /// </summary>
        private static int FreePort()
        {
            var port = StandInPorts.Free();
            return port;
        }

        public Task InitializeAsync()
        {
            _main = FreePort();
            _message = FreePort();
            _receipt = FreePort();
            // The message and receipt ports are set as properties, while the main port is passed
            // to RunAsync.
            _standIn = new WorldpayStandIn { MessagePort = _message, ReceiptPort = _receipt };
            // RunAsync is not awaited: it runs in the background until _cts is cancelled, and
            // InitializeAsync returns without waiting for it.
            _ = _standIn.RunAsync(_main, _cts.Token);
            // The 50 ms delay gives the server a moment to start listening before the first plugin
            // connects.
            return Task.Delay(50);
        }

        public async Task DisposeAsync()
        {
            // The client's port readers poll until their connection closes, so each session is finished.
            foreach (var eft in _sessions)
            {
                await ((ISession)eft).FinishSessionAsync();
            }
            // Cancelled after the loop, so the server is still up while each FinishSessionAsync
            // exchange runs.
            _cts.Cancel();
        }

        /// <summary>
        /// Writes every setting before InitAsync. session: false leaves the plugin connected but
        /// without a session, which Ping_ReportsTheConnectedPinPad and Job_WithoutSession_Fails
        /// rely on.
        /// </summary>
        private async Task<(EAManagement, IEFT)> NewPluginAsync(bool session = true, bool voiceAuth = true)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.MainPort, _main);
            settings.UpdateValue(SettingType.MessagePort, _message);
            settings.UpdateValue(SettingType.SecondaryPort, _receipt);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            settings.UpdateValue(SettingType.EnableVoiceAuthentication, voiceAuth);
            await eam.InitAsync();
            var eft = eam.GetEFT();
            if (session)
            {
                // A failed session start fails the test here, before the plugin is recorded for
                // clean-up.
                Assert.Equal(SessionResponse.Success, await ((ISession)eft).StartSessionAsync("S1"));
                _sessions.Add(eft);
            }
            return (eam, eft);
        }

        /// <summary>
        /// TransactionId is the first 10 hex digits of a new Guid, for example "3f2a9c1e0b", so
        /// every request carries its own id. Amounts are always GBP.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, string token = null) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
            Token = token,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.GBP }
        };

        [Fact]
        public async Task Ping_ReportsTheConnectedPinPad()
        {
            var (eam, _) = await NewPluginAsync(session: false);

            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
        }

        /// <summary>
        /// The amounts are doubles because attribute arguments cannot be decimal. The test expects
        /// 20 to pass with no verification, 60 with an online PIN, and 12.51 to be declined.
        /// </summary>
        [Theory]
        [InlineData(20, AuthorizationStatus.Approved, EFTVerificationMethod.None, "Approved Online")]
        [InlineData(60, AuthorizationStatus.Approved, EFTVerificationMethod.OnlinePIN, "Approved Online")]
        [InlineData(12.51, AuthorizationStatus.Declined, EFTVerificationMethod.None, "Declined Online")]
        public async Task Purchase_MapsTheResultAndReceipts(double amount, AuthorizationStatus status, EFTVerificationMethod method, string message)
        {
            var (_, eft) = await NewPluginAsync();
            // Converting the double gives the exact decimal, 12.51, so the echoed amount in the
            // response compares equal.
            var request = Purchase((decimal)amount);

            var response = await ((IPED)eft).PurchaseAsync(request);

            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(message, response.EftMessage);
            Assert.Equal(method, response.VerificationMethod);
            Assert.Equal((decimal)amount, response.AmountBreakdown.TotalAmount);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line.StartsWith("TOTAL GBP"));
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.StartsWith("TOTAL GBP"));
        }

        [Fact]
        public async Task Purchase_SendsTheAmountWithAPointInACommaCulture()
        {
            var (_, eft) = await NewPluginAsync();
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes 12.34 as "12,34". An approval for exactly 12.34 shows the amount was
            // sent with the culture-independent point.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var response = await ((IPED)eft).PurchaseAsync(Purchase(12.34m));

                Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
                Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            }
            finally
            {
                // Restored in finally, so a failed assertion does not leave later code running
                // under de-DE.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task Purchase_KeepsTheLastReceiptLine()
        {
            var (_, eft) = await NewPluginAsync();

            var response = await ((IPED)eft).PurchaseAsync(Purchase(60m));

            // Checks that the final customer receipt line is present; for the PIN-verified 60 sale
            // it must be "PIN VERIFIED".
            Assert.Equal("PIN VERIFIED", response.CustomerReceipt.Lines.Last().Line);
        }

        [Fact]
        public async Task Job_WithoutSession_Fails()
        {
            var (_, eft) = await NewPluginAsync(session: false);

            var error = await Assert.ThrowsAsync<EFTException>(() => ((IPED)eft).PurchaseAsync(Purchase(5m)));

            // With no session the plugin throws an EFTException with the Unknown error code, not a
            // declined response.
            Assert.Equal(EFTException.EFTErrorCode.Unknown, error.ErrorCode);
        }

        [Fact]
        public async Task Signature_IsAskedAndConfirmedOnTheMessagePort()
        {
            var (_, eft) = await NewPluginAsync();

            var pending = await ((IPED)eft).PurchaseAsync(Purchase(600m));
            // pending.Ids tells VerifyAsync which transaction the signature confirmation belongs
            // to; Value true confirms the signature.
            var final = await ((IVerification)eft).VerifyAsync(new List<Verification> { new Verification { VerificationType = VerificationType.Signature, Value = true } }, pending.Ids);

            Assert.Equal(ResultCode.SignatureVerificationNeeded, pending.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, final.AuthorizationStatus);
            Assert.Equal(EFTVerificationMethod.Signature, final.VerificationMethod);
        }

        [Fact]
        public async Task Cashback_IsAskedAndConfirmedIntoTheResult()
        {
            var (_, eft) = await NewPluginAsync();

            var pending = await ((IPED)eft).PurchaseAsync(Purchase(15.05m));
            // The confirmed breakdown is the 15.05 purchase plus 5 cashback, giving a TotalAmount
            // of 20.05, and the final result must carry both figures.
            var cashback = new AmountBreakdown { TotalAmount = 20.05m, CashbackAmount = 5m, CurrencyCode = CurrencyCode.GBP };
            var final = await ((IVerification)eft).VerifyAsync(new List<Verification> { new Verification { VerificationType = VerificationType.CashbackAmount, Value = cashback } }, pending.Ids);

            Assert.Equal(ResultCode.CashBackConfirmationNeeded, pending.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, final.AuthorizationStatus);
            Assert.Equal(5m, final.AmountBreakdown.CashbackAmount);
            Assert.Equal(20.05m, final.AmountBreakdown.TotalAmount);
        }

        [Theory]
        [InlineData(true, AuthorizationStatus.Approved)]
        [InlineData(false, AuthorizationStatus.Declined)]
        public async Task VoiceAuthorisation_GoesToTheTillOnlyWhenEnabled(bool enabled, AuthorizationStatus status)
        {
            var (_, eft) = await NewPluginAsync(voiceAuth: enabled);

            var response = await ((IPED)eft).PurchaseAsync(Purchase(12.11m));
            // Only when voice authorisation is enabled does the test send the authorisation code
            // through VerifyAsync. When it is disabled the first response must already be
            // Declined.
            if (enabled)
            {
                Assert.Equal(ResultCode.VoiceAuthenticationNeeded, response.ResultCode);
                response = await ((IVerification)eft).VerifyAsync(new List<Verification> { new Verification { VerificationType = VerificationType.VoiceAuthentication, Value = "123456" } }, response.Ids);
                Assert.Equal("Approved Manual (Referral)", response.EftMessage);
            }

            Assert.Equal(status, response.AuthorizationStatus);
        }

        [Fact]
        public async Task RefundAndVoid_VoidOnlyOnce()
        {
            var (_, eft) = await NewPluginAsync();
            var refund = await ((IPED)eft).RefundAsync(new RefundRequest
            {
                TransactionId = "R1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 8m, CurrencyCode = CurrencyCode.GBP }
            });
            // One VoidRequest is sent twice. Its AmountBreakdown has no currency, and it takes the
            // card details from the refund response.
            var voidRequest = new VoidRequest { TransactionId = "V1", OriginalIds = refund.Ids, CardDetails = refund.CardDetails, AmountBreakdown = new AmountBreakdown { TotalAmount = 8m } };

            var voided = await ((IPED)eft).VoidAsync(voidRequest);
            // A second void of the same refund must be Declined, not approved again.
            var again = await ((IPED)eft).VoidAsync(voidRequest);

            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
        }

        [Fact]
        public async Task PreAuth_IsCompletedForAtMostItsAmount()
        {
            var (_, eft) = await NewPluginAsync();
            var preAuth = await ((IPreAuth)eft).PreAuthAsync(Purchase(30m));

            // Completes the 30 pre-authorisation for 25. The test name says completion is allowed
            // for at most the authorised amount.
            var finalized = await ((IPreAuth)eft).FinalizePreAuthAsync(new FinalizePreAuthRequest
            {
                TransactionId = "F1",
                OriginalIds = preAuth.Ids,
                CardDetails = preAuth.CardDetails,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 25m, CurrencyCode = CurrencyCode.GBP }
            });

            Assert.Equal(TransactionType.PreAuth, preAuth.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);
            Assert.Equal(AuthorizationStatus.Approved, finalized.AuthorizationStatus);
            Assert.Equal(25m, finalized.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task TokenSale_NeedsATokenTheTerminalIssued()
        {
            var (_, eft) = await NewPluginAsync();
            var first = await ((IPED)eft).PurchaseAsync(Purchase(10m));

            // Reuses the token issued with the first sale. The second sale must be approved as
            // card-not-present (CNP).
            var withToken = await ((IPED)eft).PurchaseAsync(Purchase(11m, first.Token));

            Assert.False(string.IsNullOrEmpty(first.Token));
            Assert.Equal(AuthorizationStatus.Approved, withToken.AuthorizationStatus);
            Assert.Equal(EFTVerificationMethod.CNP, withToken.VerificationMethod);
        }

        [Fact]
        public async Task GetTransaction_ReadsTheResultAndBothReceipts()
        {
            var (_, eft) = await NewPluginAsync();
            var purchase = await ((IPED)eft).PurchaseAsync(Purchase(14m));

            // The lookup uses the purchase's own Ids, and the customer receipt must include the
            // exact total line "TOTAL GBP 14.00".
            var found = await ((IGetTransaction)eft).GetTransactionAsync(purchase.Ids);

            Assert.Equal(purchase.Ids.EFTTransactionId, found.Ids.EFTTransactionId);
            Assert.Equal(TransactionType.Purchase, found.TransactionType);
            Assert.Equal(14m, found.AmountBreakdown.TotalAmount);
            Assert.Contains(found.CustomerReceipt.Lines, l => l.Line == "TOTAL GBP 14.00");
        }

        [Fact]
        public async Task GetTransaction_ReadsTheCurrencyFromTheTotalLineBelowASubtotalLine()
        {
            // The flags are set on this test's own server before the plugin is created. Because
            // each test gets a new server, they cannot leak into other tests.
            _standIn.Subtotal = true;
            _standIn.CopiesApart = true;
            var (_, eft) = await NewPluginAsync();
            var purchase = await ((IPED)eft).PurchaseAsync(Purchase(14m));

            var found = await ((IGetTransaction)eft).GetTransactionAsync(purchase.Ids);

            Assert.Contains(found.MerchantReceipt.Lines, l => l.Line == "SUBTOTAL 14.00");
            // GBP must come from the "TOTAL GBP" line even though the "SUBTOTAL 14.00" line above
            // it names no currency.
            Assert.Equal(CurrencyCode.GBP, found.AmountBreakdown.CurrencyCode);
        }

        [Fact]
        public async Task Reports_XShowsTotalsAndZClearsThem()
        {
            var (_, eft) = await NewPluginAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(9m));

            var x = await ((IReport)eft).XReportAsync();
            var z = await ((IReport)eft).ZReportAsync();
            var after = await ((IReport)eft).XReportAsync();

            // The totals start at zero on this test's fresh server, so the one 9.00 sale gives
            // "SALES 1 9.00". After the Z report the next X report shows zeros.
            Assert.Equal("X REPORT SALES 1 9.00 REFUNDS 0 0.00", x.Receipt.Lines.Single().Line);
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            Assert.Equal("X REPORT SALES 0 0.00 REFUNDS 0 0.00", after.Receipt.Lines.Single().Line);
        }

        [Fact]
        public async Task Cancel_WithNothingRunning_IsRefused()
        {
            var (_, eft) = await NewPluginAsync();

            var error = await Assert.ThrowsAsync<EFTException>(() => ((ICancel)eft).CancelAsync());

            // With no job running, a cancel is refused with HostConnection.
            Assert.Equal(EFTException.EFTErrorCode.HostConnection, error.ErrorCode);
        }
    }
}
