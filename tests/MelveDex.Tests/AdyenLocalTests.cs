/*
 * Runs the local-network terminal plugin end to end against an in-process terminal server. xUnit
 * makes a new instance of the class for each test and calls InitializeAsync on it. So each test
 * gets its own server on its own port, which DisposeAsync stops through the shared token. Each
 * test builds a fresh, configured and initialised EAManagement through NewPluginAsync. The tests
 * check the connection status after init, an approved purchase, a token purchase and the refusal
 * of pre-auth finalisation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Standard.Local;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 047: the Adyen local plugin as the factory makes it, against the Adyen terminal stand-in over HTTPS.
    /// </summary>
    public class AdyenLocalTests : IAsyncLifetime
    {
        /// <summary>
        /// Shared by the server task and DisposeAsync: cancelling it is the only thing that stops
        /// the server started for this test.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        public Task InitializeAsync()
        {
            _port = AdyenCloudTests.FreePort();
            // The server task is discarded, not awaited, so InitializeAsync returns at once while
            // the server keeps running until _cts is cancelled. Its webhook URL gets a second free
            // port of its own.
            _ = new AdyenLocalStandIn { WebhookUrl = $"http://127.0.0.1:{AdyenCloudTests.FreePort()}/webhook/Adyen/" }.RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        private async Task<EAManagement> NewPluginAsync()
        {
            // A random id per call gives each plugin its own settings, so values written here
            // cannot carry over between tests.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, _port);
            settings.UpdateValue(SettingType.TerminalID, "V400m-324688179");
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            // All settings are written before InitAsync, because Init_PingsTheTerminal expects the
            // connection to be Active straight after init.
            await eam.InitAsync();
            return eam;
        }

        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task Init_PingsTheTerminal()
        {
            var eam = await NewPluginAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
        }

        [Fact]
        public async Task Purchase_IsApprovedByTheTerminal()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(8.80m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(8.80m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task TokenPurchase_GoesToTheTerminalsCheckout()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var request = Purchase(6m);
            request.TokenData = new MelveDex.Domain.EFT.Token.TokenData { Id = "shopper-2", Value = "SPM777" };
            var response = await eft.PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
        }

        [Fact]
        public async Task PreAuthModifications_AreNotSupportedLocally()
        {
            var eam = await NewPluginAsync();
            // WebhooksEnabled is turned on after init, and finalising a pre-auth is still expected
            // to throw NotSupported.
            eam.GetSettingsService().UpdateValue(SettingType.WebhooksEnabled, true);
            var eft = eam.GetEFT();
            var finalize = new FinalizePreAuthRequest
            {
                TransactionId = "f-1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.EUR },
                OriginalIds = new TransactionIdentification { EFTTransactionId = "T000001.8815000000000001" }
            };
            // The cast needs GetEFT's result to implement IPreAuth. The expected EFTException
            // comes from the call, not from the cast.
            var error = await Assert.ThrowsAsync<EFTException>(() => ((IPreAuth)eft).FinalizePreAuthAsync(finalize));
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, error.ErrorCode);
        }
    }
}
