/*
 * Tests the payment plugin that creates a payment on an HTTP endpoint and then waits for the
 * payer's outcome. It runs against a server started for each test instance on a free loopback
 * port. NewEftAsync writes endpoint, API key, POS id and timeout, then runs InitAsync; the timeout
 * and key can be overridden per test. The tests cover approval, cancelling a pending payment, a
 * rejection that ends before the timeout, and an empty key.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Blikk;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 018: the Blikk plugin as the factory makes it, against the Blikk stand-in (payment created, then
    /// polled every 2 s until the payer's outcome; cancelled on request or on timeout).
    /// </summary>
    public class BlikkTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        public Task InitializeAsync()
        {
            _port = AdyenCloudTests.FreePort();
            // The server task is discarded and runs until DisposeAsync cancels _cts.
            _ = new BlikkStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        private async Task<IEFT> NewEftAsync(int timeout = 5, string apiKey = "blikk-key")
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{_port}/pos");
            settings.UpdateValue(SettingType.ApiKey, apiKey);
            settings.UpdateValue(SettingType.POSId, "pos-1");
            settings.UpdateValue(SettingType.TimeoutValue, timeout);
            await eam.InitAsync();
            return eam.GetEFT();
        }

        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.ISK }
        };

        [Fact]
        public async Task Purchase_IsPaidByThePayer()
        {
            var eft = (IPED)await NewEftAsync();
            var response = await eft.PurchaseAsync(Purchase(1500m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(1500m, response.AmountBreakdown.TotalAmount);
            // The payment reference the plugin reports starts with "melvedex-".
            Assert.StartsWith("melvedex-", response.Ids.AdditionalId);
        }

        [Fact]
        public async Task Cancel_CancelsThePendingPayment()
        {
            var eft = await NewEftAsync();
            // Not awaited, so the purchase is still pending when CancelAsync runs. The 300 ms
            // delay gives it a head start before the cancel.
            var purchase = ((IPED)eft).PurchaseAsync(Purchase(1552m));
            await Task.Delay(300);
            await ((ICancel)eft).CancelAsync();
            // Awaiting the purchase after the cancel returns a Cancelled response, not an
            // exception.
            var response = await purchase;
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal("Cancel requested", response.EftMessage);
        }

        [Fact]
        public async Task RejectedPayment_EndsDeclinedBeforeThePluginTimesOut()
        {
            // The timeout is raised to 30, so a Declined result within 20 seconds shows the
            // rejection ended the wait, not the timeout.
            var eft = (IPED)await NewEftAsync(timeout: 30);
            var started = DateTime.UtcNow;
            var response = await eft.PurchaseAsync(Purchase(1551m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(20));
        }

        [Fact]
        public async Task MissingApiKey_FailsTheRequest()
        {
            // An empty key passes the settings write and InitAsync. The purchase then throws
            // CommunicationFailure.
            var eft = (IPED)await NewEftAsync(apiKey: "");
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(Purchase(100m)));
            Assert.Equal(EAException.EAErrorCode.CommunicationFailure, error.ErrorCode);
        }
    }
}
