using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Rennerix;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 054: the Rennerix plugin as the factory makes it, against the Rennerix stand-in
    /// (device-code pairing, bearer-token API with polling).
    /// </summary>
    public class RennerixTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;
        /// <summary>
        /// Id of the most recent plugin built by NewPluginAsync; RevokedAccessTokenIsRefreshed
        /// rebuilds the plugin's key-value store name from it.
        /// </summary>
        private string _id;

        public Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            _ = new RennerixStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        private async Task<EAManagement> NewPluginAsync(bool pair = true, string terminal = RennerixStandIn.TerminalId)
        {
            // A new id per plugin keeps settings and stored tokens apart from any other plugin
            // made in the run.
            _id = Guid.NewGuid().ToString("N");
            var eam = new EAManagement(_id);
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{_port}");
            settings.UpdateValue(SettingType.HttpEndpoint, $"http://127.0.0.1:{_port}");
            settings.UpdateValue(SettingType.MerchantID, RennerixStandIn.StoreId);
            settings.UpdateValue(SettingType.TerminalID, terminal);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            await eam.InitAsync();
            // Tests about the unpaired state pass pair: false and either pair later themselves or
            // expect a refusal.
            if (pair)
            {
                await PairAsync(eam);
            }
            return eam;
        }

        /// <summary>Pairs as a user would: the link raised by the plugin is opened, which approves the device.</summary>
        private static async Task PairAsync(EAManagement eam)
        {
            using var http = new HttpClient();
            // Starts as a completed task so the final await succeeds even if PairingCodeCreated is
            // never raised.
            Task opened = Task.CompletedTask;
            // The GET is started but not awaited inside the handler, so PairDeviceAsync can keep
            // going while the approval request is in flight.
            eam.PairingCodeCreated += url => opened = http.GetAsync(url);
            Assert.True(await eam.PairDeviceAsync());
            // Awaited before the using block disposes the HttpClient, so the approving request is
            // not cut off.
            await opened;
        }

        /// <summary>
        /// TransactionId is the first 12 hex characters of a new Guid, unique per request; amounts
        /// are in EUR.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, decimal tip = 0) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, TipAmount = tip, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task PairIsPairedUnpair()
        {
            var eam = await NewPluginAsync(pair: false);
            Assert.False(await eam.IsPairedAsync());
            await PairAsync(eam);
            Assert.True(await eam.IsPairedAsync());
            Assert.True(await eam.UnpairDeviceAsync());
            Assert.False(await eam.IsPairedAsync());
        }

        [Fact]
        public async Task PurchaseWithTipIsApproved()
        {
            var eam = await NewPluginAsync();
            // Total 42 with tip 3; the response is expected to echo both, carry a "gp-" EFT id and
            // a masked card number.
            var response = await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(42, tip: 3));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(42, response.AmountBreakdown.TotalAmount);
            Assert.Equal(3, response.AmountBreakdown.TipAmount);
            Assert.StartsWith("gp-", response.Ids.EFTTransactionId);
            Assert.StartsWith("492500******", response.CardDetails.CardNumber);
            Assert.Equal(EFTVerificationMethod.None, response.VerificationMethod);
        }

        [Fact]
        public async Task RefundAndVoidReferToThePayment()
        {
            var eam = await NewPluginAsync();
            var eft = (IPED)eam.GetEFT();
            var sale = await eft.PurchaseAsync(Purchase(80));
            // Only the EFT transaction id of the sale is carried, so refund and void refer to the
            // payment by that id alone.
            var ids = new TransactionIdentification { EFTTransactionId = sale.Ids.EFTTransactionId };

            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "r1", OriginalIds = ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 30, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(30, refund.AmountBreakdown.TotalAmount);

            // Sale 80 minus refund 30 leaves 50, which this void takes, so the refund below has
            // nothing left to draw on.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "v1", OriginalIds = ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 50, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);

            // Nothing is left to refund now: the service refuses and the plugin reports it declined.
            var over = await eft.RefundAsync(new RefundRequest { TransactionId = "r2", OriginalIds = ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 1, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Declined, over.AuthorizationStatus);
        }

        [Fact]
        public async Task CancelEndsThePaymentInFlight()
        {
            var eam = await NewPluginAsync();
            var eft = (EFT)eam.GetEFT();
            // Not awaited, so the purchase is still in flight when cancel is sent.
            var purchase = eft.PurchaseAsync(Purchase(25));
            var waited = 0;
            while (eft.RequestId == null && waited++ < 200) await Task.Delay(5);
            await eft.CancelAsync();
            var response = await purchase;
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransactionAndTransactionById()
        {
            var eam = await NewPluginAsync();
            var eft = eam.GetEFT();
            var request = Purchase(64);
            var sale = await ((IPED)eft).PurchaseAsync(request);

            var last = await ((IPED)eft).GetLastTransactionAsync();
            // GetLastTransactionAsync is expected to return the POS TransactionId of the request
            // as well as the EFT id the sale got.
            Assert.Equal(request.TransactionId, last.Ids.TransactionId);
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Contains(sale.Ids.EFTTransactionId, await ((IPED)eft).GetLastRawTransactionDataAsync());

            // The lookup uses only the POS TransactionId, not the EFT id.
            var byId = await ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { TransactionId = request.TransactionId });
            Assert.Equal(AuthorizationStatus.Approved, byId.AuthorizationStatus);
            Assert.Equal(64, byId.AmountBreakdown.TotalAmount);
            Assert.Contains(request.TransactionId, await ((IGetTransaction)eft).GetRawTransactionAsync(new TransactionIdentification { TransactionId = request.TransactionId }));
        }

        [Fact]
        public async Task AmountTheIssuerRefusesIsDeclined()
        {
            var eam = await NewPluginAsync();
            var response = await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(151));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal("Insufficient funds", response.EftMessage);
        }

        [Fact]
        public async Task UnpairedPurchaseIsRefusedWithoutCallingTheService()
        {
            var eam = await NewPluginAsync(pair: false);
            // Unpaired: the purchase comes back as a ResultCode.Error response with "Device Not
            // Paired" rather than as an exception.
            var response = await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(10));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal("Device Not Paired", response.EftMessage);
        }

        [Fact]
        public async Task TerminalOutsideTheStoreFailsToConnect()
        {
            var eam = await NewPluginAsync(terminal: "not-in-store");
            var e = await Assert.ThrowsAsync<EAException>(() => ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(10)));
            Assert.Equal(EAException.EAErrorCode.FailedToConnect, e.ErrorCode);
        }

        [Fact]
        public async Task RevokedAccessTokenIsRefreshed()
        {
            var eam = await NewPluginAsync();
            // Opens the same store the plugin uses, named by the plugin prefix plus this plugin's
            // id.
            var store = new KeyValueStoreService("MelveDex.Plugin.Rennerix-" + _id);
            // Replaces the stored access token with one the service rejects; an approved purchase
            // and a changed stored value show the plugin obtained and saved a new token.
            store.AddOrUpdateString("rennerixAccessToken", "revoked");
            var response = await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(12));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.NotEqual("revoked", store.GetString("rennerixAccessToken", ""));
        }
    }
}
