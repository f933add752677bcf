/*
 * Exercises the GlobalPayments PAX plugin, built by EAManagement from settings, against a local
 * JSON-line TCP server. The tests cover purchases, declines, linked and standalone refunds, voids,
 * last-transaction and inquiry lookups, and the settings checks on merchant credentials. Each test
 * gets its own port and server from InitializeAsync, cancelled again in DisposeAsync. Most tests
 * call StartSessionAsync, which sets the IP, port, timeout, merchant id and secret, runs
 * InitAsync, casts the IEFT to the plugin's EFT class and opens session "S-1". The last two tests
 * skip that path, to see empty credentials refused and a purchase fail without a session.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.GlobalPayments.PAX.Standard;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 016: the GlobalPayments PAX plugin as the factory makes it, against the JSON-line TCP stand-in
    /// of the payment app. EFT jobs run inside a session, which opens the connection.
    /// </summary>
    public class GlobalPaymentsPaxTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        public Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            _ = new GlobalPaymentsPaxStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The cast to the concrete EFT class gives access to StartSessionAsync and
        /// FinishSessionAsync alongside the purchase calls. A session answer other than Success
        /// fails the test here, before any job is sent.
        /// </summary>
        private async Task<(EAManagement eam, EFT eft)> StartSessionAsync()
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            Assert.True(settings.UpdateValue(SettingType.IPAddress, "127.0.0.1"));
            Assert.True(settings.UpdateValue(SettingType.MainPort, _port));
            Assert.True(settings.UpdateValue(SettingType.TimeoutValue, 5));
            Assert.True(settings.UpdateValue(SettingType.MerchantID, "M-1001"));
            Assert.True(settings.UpdateValue(SettingType.Secret, "secret-key"));
            await eam.InitAsync();
            var eft = (EFT)eam.GetEFT();
            Assert.Equal(SessionResponse.Success, await eft.StartSessionAsync("S-1"));
            return (eam, eft);
        }

        /// <summary>
        /// The amount becomes part of the id, so Purchase(12.34m) has the TransactionId "T-12.34".
        /// Every request is Credit in EUR.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = "T-" + amount,
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task PurchaseIsApprovedWithTheTerminalsIds()
        {
            var (eam, eft) = await StartSessionAsync();
            var response = await eft.PurchaseAsync(Purchase(12.34m));
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            // The EFTTransactionId comes from the terminal's reply and is expected to start with
            // GP.
            Assert.StartsWith("GP", response.Ids.EFTTransactionId);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            // After FinishSessionAsync returns Success, the manager still reports the connection
            // as Active.
            Assert.Equal(SessionResponse.Success, await eft.FinishSessionAsync());
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
        }

        [Fact]
        public async Task DeclinedChargeIsReportedDeclined()
        {
            var (_, eft) = await StartSessionAsync();
            var response = await eft.PurchaseAsync(Purchase(10.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task LinkedRefundAndVoidGoAgainstTheCharge()
        {
            var (_, eft) = await StartSessionAsync();
            var purchase = await eft.PurchaseAsync(Purchase(20m));
            // The refund names the charge only by EFTTransactionId in OriginalIds and sets no
            // TransactionId of its own.
            var refund = await eft.RefundAsync(new RefundRequest
            {
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.EUR },
                OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId }
            });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);

            // The refund of 5 plus this void of 15 make up the 20 charged, which the failing void
            // of 1 below depends on.
            var voided = await eft.VoidAsync(new VoidRequest
            {
                AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.EUR },
                OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId }
            });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);

            // Nothing is left of the charge now.
            await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest
            {
                AmountBreakdown = new AmountBreakdown { TotalAmount = 1m, CurrencyCode = CurrencyCode.EUR },
                OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId }
            }));
        }

        [Fact]
        public async Task StandaloneRefundIsApproved()
        {
            var (_, eft) = await StartSessionAsync();
            // With no OriginalIds set, the refund is not tied to any earlier charge.
            var refund = await eft.RefundAsync(new RefundRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 3m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransactionAndInquiryAnswerAfterAPurchase()
        {
            var (eam, eft) = await StartSessionAsync();
            var purchase = await eft.PurchaseAsync(Purchase(8m));
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(8m, last.AmountBreakdown.TotalAmount);
            var found = await eft.GetTransactionAsync(new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId });
            Assert.Equal(purchase.Ids.EFTTransactionId, found.Ids.EFTTransactionId);
            Assert.Equal(AuthorizationStatus.Approved, found.AuthorizationStatus);
            // The raw transaction text is expected to contain the transaction's own id.
            Assert.Contains(purchase.Ids.EFTTransactionId, await eft.GetRawTransactionAsync(new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId }));
            // An inquiry for an id the terminal never made is refused (404).
            await Assert.ThrowsAsync<EFTException>(() => eft.GetTransactionAsync(new TransactionIdentification { EFTTransactionId = "GP99999999" }));
            // The reprint of the last receipt has no assertion: it passes by completing without an
            // exception.
            await ((IReprintLast)eam.GetPrinterService()).PrintAsync();
        }

        [Theory]
        [InlineData(SettingType.MerchantID)]
        [InlineData(SettingType.Secret)]
        public void EmptyMerchantCredentialsAreRefusedBySettings(SettingType key)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            // UpdateValue with an empty string throws ConfigurationError for both MerchantID and
            // Secret, with no InitAsync run, so the settings service itself refuses the value.
            var error = Assert.Throws<EAException>(() => eam.GetSettingsService().UpdateValue(key, ""));
            Assert.Equal(EAException.EAErrorCode.ConfigurationError, error.ErrorCode);
        }

        [Fact]
        public async Task PurchaseWithoutASessionFails()
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            // There are no settings, no InitAsync and no session here. ThrowsAnyAsync accepts any
            // exception type, derived ones included, because the test only requires that the
            // purchase fails.
            await Assert.ThrowsAnyAsync<Exception>(() => ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(5m)));
        }
    }
}
