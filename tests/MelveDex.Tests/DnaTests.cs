/*
 * Runs the DNA plugin, built by EAManagement from settings, against a WebLink server on a free
 * local port. The tests cover purchases, MOTO, declines, refunds, voids, the API token, cancel and
 * a missing serial number. xUnit makes a new instance for each test, so InitializeAsync gives each
 * test its own port and server, and DisposeAsync cancels the token that server was given. Each
 * test calls StartAsync first, which writes the settings before InitAsync and only then asks for
 * the IEFT. The test then casts that IEFT to IPED or ICancel for the calls it makes.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.DNA;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 015: the DNA plugin as the factory makes it, against the HTTPS WebLink 1.1.0 stand-in (start a
    /// transaction, poll through the 206 display answers, receipts built by the plugin).
    /// </summary>
    public class DnaTests : IAsyncLifetime
    {
        /// <summary>
        /// Handed to the server when it starts and cancelled in DisposeAsync, so the server's run
        /// is tied to this one test instance.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        public Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            // The server task is discarded rather than awaited, so it keeps running in the
            // background while the test talks to it over the port.
            _ = new DnaWeblinkStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds a fresh EAManagement with a unique 32-hex-digit name from the Guid "N" format,
        /// writes the settings, then initializes. Passing null for serial or authorization skips
        /// that setting, which is how the serial and token tests get a plugin without them. Each
        /// UpdateValue result is asserted, so a refused setting fails here and not later.
        /// </summary>
        private async Task<IEFT> StartAsync(string serial = "S1", string authorization = null)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            Assert.True(settings.UpdateValue(SettingType.IPAddress, "127.0.0.1"));
            Assert.True(settings.UpdateValue(SettingType.MainPort, _port));
            if (serial != null)
                Assert.True(settings.UpdateValue(SettingType.SerialNumber, serial));
            Assert.True(settings.UpdateValue(SettingType.TimeoutValue, 5));
            if (authorization != null)
                Assert.True(settings.UpdateValue(SettingType.ApiToken, authorization));
            await eam.InitAsync();
            return eam.GetEFT();
        }

        /// <summary>
        /// The TransactionId is built from the amount: Purchase(12.50m) gives "T-12.50" because
        /// decimal keeps its scale, and Purchase(9m) gives "T-9". Two calls with the same amount in
        /// one test would share an id.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, TenderType tender = TenderType.Credit) => new PurchaseRequest
        {
            TransactionId = "T-" + amount,
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.GBP }
        };

        [Fact]
        public async Task PurchaseIsPolledToAnApprovalWithLocalReceipts()
        {
            var eft = (IPED)await StartAsync();
            var progress = new List<string>();
            eft.ProgressUpdate += progress.Add;
            var response = await eft.PurchaseAsync(Purchase(12.50m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.GBP, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            // A receipt line's Line can be null, hence the guard before Contains.
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line != null && l.Line.Contains("CHIP"));

            // GetLastTransactionAsync must return the transaction the purchase just made, matched
            // by EFTTransactionId.
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
        }

        [Fact]
        public async Task MotoPurchaseIsSentAsCardNotPresent()
        {
            var eft = (IPED)await StartAsync();
            // A MOTO tender comes back with no verification method, unlike the OnlinePIN of the
            // card purchase above.
            var response = await eft.PurchaseAsync(Purchase(9m, TenderType.MOTO));
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(EFTVerificationMethod.None, response.VerificationMethod);
        }

        [Fact]
        public async Task DeclinedSaleIsDeclined()
        {
            var eft = (IPED)await StartAsync();
            // The test expects the server to decline 10.51, and the decline arrives as a status,
            // not as an exception.
            Assert.Equal(AuthorizationStatus.Declined, (await eft.PurchaseAsync(Purchase(10.51m))).AuthorizationStatus);
        }

        [Fact]
        public async Task RefundIsApproved()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.RefundAsync(new RefundRequest { TransactionId = "R-1", AmountBreakdown = new AmountBreakdown { TotalAmount = 4m, CurrencyCode = CurrencyCode.GBP } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
        }

        [Fact]
        public async Task VoidReversesAnEarlierSaleByItsReference()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(12.34m));
            // The second sale in between means the last transaction is no longer the one to void,
            // so the void must find the first sale through OriginalIds.
            await eft.PurchaseAsync(Purchase(7m));
            var response = await eft.VoidAsync(new VoidRequest { TransactionId = "V-1", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 12.34m, CurrencyCode = CurrencyCode.GBP } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, response.TransactionType);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task AuthorizationHeaderComesFromTheApiTokenSetting()
        {
            var eft = (IPED)await StartAsync(authorization: "Basic S1");
            // The plugin reports the server's refusal of this token as an EAException whose
            // message is exactly "Not Authorised".
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(Purchase(5m)));
            Assert.Equal("Not Authorised", error.Message);
        }

        [Fact]
        public async Task CancelDuringTheCardStepCancelsThePurchase()
        {
            var eft = await StartAsync();
            // The purchase is started but not awaited, so the cancel can be sent while it is still
            // polling.
            var running = ((IPED)eft).PurchaseAsync(Purchase(20m));
            // The 300 ms pause gives the purchase time to reach the card step before CancelAsync.
            // The test depends on the purchase still running at that point.
            await Task.Delay(300);
            await ((ICancel)eft).CancelAsync();
            // A cancelled purchase completes normally with the Cancelled status instead of
            // throwing.
            Assert.Equal(AuthorizationStatus.Cancelled, (await running).AuthorizationStatus);
        }

        [Fact]
        public async Task MissingSerialNumberStopsBeforeAnythingIsSent()
        {
            var eft = (IPED)await StartAsync(serial: null);
            // InitAsync in StartAsync succeeded without a serial, so the missing serial is only
            // caught when the purchase is made, as MissingInformation.
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(Purchase(5m)));
            Assert.Equal(EAException.EAErrorCode.MissingInformation, error.ErrorCode);
        }
    }
}
