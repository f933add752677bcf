/*
 * Tests the Planet Payment plugin against a PlanetPaymentStandIn server. Unlike the other classes
 * here, InitializeAsync also builds the plugin for each test and keeps the EAManagement and IEFT
 * in fields. NewPluginAsync writes address, port and a timeout of 3 into a fresh EAManagement and
 * initialises it. The tests cover the status check, a purchase, a refund and its reversal,
 * pre-authorisation top-up, completion and cancel, cancelling a running sale, last-transaction
 * data, Z and X reports, token payments and how issuer answers are mapped.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.EFT.Token.Enums;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PlanetPayment.Standard;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 055: the Planet Payment plugin as the factory makes it, against the Planet Payment
    /// stand-in (one XML request and one XML response per TCP connection).
    /// </summary>
    public class PlanetPaymentTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;
        private EAManagement _eam;
        /// <summary>
        /// Both fields are set in InitializeAsync. Each test gets its own instance, so they never
        /// carry state from another test.
        /// </summary>
        private IEFT _eft;

        public async Task InitializeAsync()
        {
            _port = FreePort();
            // The server task is not awaited. The plugin is built right away, and its status check
            // at init is what the first test reads.
            _ = new PlanetPaymentStandIn().RunAsync(_port, _cts.Token);
            _eam = await NewPluginAsync(_port);
            _eft = _eam.GetEFT();
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        private static int FreePort()
        {
            var port = StandInPorts.Free();
            return port;
        }

        private static async Task<EAManagement> NewPluginAsync(int port)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            // A timeout of 3 is written here. UpdateValue results are not checked in this helper.
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// Every amount is in USD. Callers pass ints such as 12, which convert implicitly to
        /// decimal.
        /// </summary>
        private static AmountBreakdown Amount(decimal amount) => new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD };

        /// <summary>
        /// The transaction id is the first 10 hex digits of a new Guid.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest { TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10), AmountBreakdown = Amount(amount) };

        [Fact]
        public async Task InitChecksTheTerminalStatus()
        {
            Assert.Equal(ConnectionStatus.Active, await _eam.GetConnectionStatusAsync());
            // With nothing listening on a fresh free port, status must be Undefined, not Inactive.
            var unreachable = await NewPluginAsync(FreePort());
            Assert.Equal(ConnectionStatus.Undefined, await unreachable.GetConnectionStatusAsync());
        }

        [Fact]
        public async Task PurchaseIsApprovedWithReceipts()
        {
            // The sale must come back with AdditionalId "Sale-Terminal", an EFT id starting "PP",
            // the masked card, online PIN and the amount line "AMOUNT 75.20".
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(75.20m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal("Sale-Terminal", response.Ids.AdditionalId);
            Assert.StartsWith("PP", response.Ids.EFTTransactionId);
            Assert.Equal(75.20m, response.AmountBreakdown.TotalAmount);
            Assert.Equal("476173******0119", response.CardDetails.CardNumber);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line == "CUSTOMER COPY");
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line == "AMOUNT 75.20");
        }

        [Fact]
        public async Task RefundThenVoidOfTheRefund()
        {
            var refund = await ((IPED)_eft).RefundAsync(new RefundRequest { TransactionId = "rf1", AmountBreakdown = Amount(12) });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal("Refund-Terminal", refund.Ids.AdditionalId);

            // The original's type in AdditionalId picks the reversal type; a sale reversal of a refund finds nothing.
            var wrongType = await ((IPED)_eft).VoidAsync(new VoidRequest { TransactionId = "v0", AmountBreakdown = Amount(12), OriginalIds = new TransactionIdentification { EFTTransactionId = refund.Ids.EFTTransactionId, AdditionalId = "Sale-Terminal" } });
            Assert.Equal(AuthorizationStatus.Declined, wrongType.AuthorizationStatus);
            // Passing refund.Ids unchanged keeps AdditionalId "Refund-Terminal", so the reversal
            // is approved and tagged "Refund-Reversal".
            var voided = await ((IPED)_eft).VoidAsync(new VoidRequest { TransactionId = "v1", AmountBreakdown = Amount(12), OriginalIds = refund.Ids });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal("Refund-Reversal", voided.Ids.AdditionalId);
        }

        [Fact]
        public async Task PreAuthTopUpCompletion()
        {
            // The pre-auth for 50 is topped up by 20 through UpdatePreAuthAsync, using a new
            // purchase whose OriginalIds are the pre-auth's Ids, for 70 in total.
            var preAuth = await ((IPreAuth)_eft).PreAuthAsync(Purchase(50));
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);

            var topUp = Purchase(20);
            topUp.OriginalIds = preAuth.Ids;
            Assert.Equal(AuthorizationStatus.Approved, (await ((IUpdatePreAuth)_eft).UpdatePreAuthAsync(topUp)).AuthorizationStatus);

            // 70 is authorised now: more than that, or without the authorisation code, is refused.
            var tooMuch = await ((IPreAuth)_eft).FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = "f0", AmountBreakdown = Amount(70.01m), OriginalIds = preAuth.Ids });
            Assert.Equal(AuthorizationStatus.Declined, tooMuch.AuthorizationStatus);
            // A completion for exactly 70 (50 + 20) with the pre-auth's Ids is approved and tagged
            // "Completion-Terminal". The refused 70.01 just before it does not use up the
            // authorisation.
            var completion = await ((IPreAuth)_eft).FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = "f1", AmountBreakdown = Amount(70), OriginalIds = preAuth.Ids });
            Assert.Equal(AuthorizationStatus.Approved, completion.AuthorizationStatus);
            Assert.Equal("Completion-Terminal", completion.Ids.AdditionalId);
        }

        [Fact]
        public async Task CancelPreAuthClosesIt()
        {
            var preAuth = await ((IPreAuth)_eft).PreAuthAsync(Purchase(30));
            // The first cancel of the pre-auth is approved; a second cancel on the same Ids must
            // be declined.
            var cancel = await ((ICancelPreAuth)_eft).CancelPreAuthAsync(new VoidRequest { TransactionId = "c1", AmountBreakdown = Amount(30), OriginalIds = preAuth.Ids });
            Assert.Equal(AuthorizationStatus.Approved, cancel.AuthorizationStatus);
            var again = await ((ICancelPreAuth)_eft).CancelPreAuthAsync(new VoidRequest { TransactionId = "c2", AmountBreakdown = Amount(30), OriginalIds = preAuth.Ids });
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
        }

        [Fact]
        public async Task CancelEndsThePurchaseInProgress()
        {
            // Cents 52: the customer stays at the terminal until the cancel; the plugin waits its default 30 s.
            _eam.GetSettingsService().UpdateValue(SettingType.TimeoutValue, 30);
            // The purchase is started without await so that the cancel loop can run while it is in
            // progress.
            var purchase = ((IPED)_eft).PurchaseAsync(Purchase(40.52m));
            // Cancel once the purchase has reached the terminal (it refuses a cancel before that).
            for (var attempt = 0; ; attempt++)
            {
                await Task.Delay(50);
                // Each try waits 50 ms first. An EFTException is swallowed only while the purchase
                // is still running and attempt is below 80. So at most 80 refusals (about 4 s) are
                // tolerated, and the 81st, or any refusal after the purchase ends, fails the test.
                try { await ((ICancel)_eft).CancelAsync(); break; }
                catch (EFTException) when (attempt < 80 && !purchase.IsCompleted) { }
            }
            // The awaited purchase must then report Cancelled.
            var response = await purchase;
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            // With nothing in progress the terminal refuses the cancel.
            await Assert.ThrowsAsync<EFTException>(() => ((ICancel)_eft).CancelAsync());
        }

        [Fact]
        public async Task LastTransactionIsTheOneRecorded()
        {
            // The last transaction must keep the till's own TransactionId from the request and the
            // sale's EFT id. Its raw XML must hold that EFT id inside a TransRefNum element.
            var request = Purchase(18.40m);
            var sale = await ((IPED)_eft).PurchaseAsync(request);
            var last = await ((IPED)_eft).GetLastTransactionAsync();
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(request.TransactionId, last.Ids.TransactionId);
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            var raw = await ((IPED)_eft).GetLastRawTransactionDataAsync();
            Assert.Contains("<TransRefNum>" + sale.Ids.EFTTransactionId + "</TransRefNum>", raw);
        }

        [Fact]
        public async Task ZReportClosesTheShift()
        {
            await ((IPED)_eft).PurchaseAsync(Purchase(10));
            // One 10 sale shows up on the first Z as "Sale-Terminal 1 10.00". The second Z shows
            // "TRANSACTIONS 0", and an X report afterwards must throw EFTException.
            var first = await ((IReport)_eft).ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, first.Receipt.ReceiptType);
            Assert.Contains(first.Receipt.Lines, l => l.Line == "Sale-Terminal 1 10.00");
            var second = await ((IReport)_eft).ZReportAsync();
            Assert.Contains(second.Receipt.Lines, l => l.Line == "TRANSACTIONS 0");
            await Assert.ThrowsAsync<EFTException>(() => ((IReport)_eft).XReportAsync());
        }

        [Fact]
        public async Task TokenCreatedThenUsedForAMerchantInitiatedPayment()
        {
            // The token is created through a cardholder-initiated request for 1, and its value
            // must start with "TK".
            var tokenResponse = await ((IStoredCredential)_eft).CreateTokenAsync(new TokenRequest { TransactionId = "tk1", AmountBreakdown = Amount(1), TokenData = new TokenData { Initiator = Initiator.Cardholder } });
            Assert.Equal(AuthorizationStatus.Approved, tokenResponse.AuthorizationStatus);
            Assert.StartsWith("TK", tokenResponse.TokenData.Value);

            var mit = Purchase(22);
            // The merchant-initiated, unscheduled purchase carries only the token value. It must
            // be approved for the same card number the token was created with.
            mit.TokenData = new TokenData { Value = tokenResponse.TokenData.Value, Initiator = Initiator.Merchant, InitiatorReason = InitiatorReason.Unscheduled };
            var response = await ((IPED)_eft).PurchaseAsync(mit);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(tokenResponse.CardDetails.CardNumber, response.CardDetails.CardNumber);
        }

        /// <summary>
        /// The double literals are passed into a decimal parameter. 20.51 is declined with an
        /// insufficient-funds message and 20.50 is approved. ResultCode is Success in both cases,
        /// with the issuer's text in EftMessage.
        /// </summary>
        [Theory]
        [InlineData(20.51, AuthorizationStatus.Declined, "DECLINED INSUFFICIENT FUNDS")]
        [InlineData(20.50, AuthorizationStatus.Approved, "APPROVED")]
        public async Task IssuerAnswerIsMapped(decimal amount, AuthorizationStatus status, string message)
        {
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(amount));
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(message, response.EftMessage);
        }
    }
}
