using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RapydCloudLink;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>The CloudLink stand-in and one plugin paired with it, shared by the tests of the class.</summary>
    public sealed class RapydCloudLinkFixture : IAsyncLifetime
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        /// <summary>
        /// Kept so DisposeAsync can wait for the loop to finish after cancelling it.
        /// </summary>
        private Task _standIn;
        /// <summary>
        /// A new GUID per fixture keeps this plugin's stored settings apart from those of any other
        /// run.
        /// </summary>
        public string Id { get; } = "cloudlink-test-" + Guid.NewGuid().ToString("N");
        public EAManagement Eam { get; private set; }
        public EFT Eft { get; private set; }
        public string Url { get; private set; }

        public async Task InitializeAsync()
        {
            var port = StandInPorts.Free();
            _standIn = new RapydCloudLinkStandIn().RunAsync(port, _stop.Token);
            Url = $"http://127.0.0.1:{port}/CloudLinkApi/";
            // SN-1001 is the serial this shared plugin pairs with; the other tests that build
            // plugins use SN-2002 and SN-3003.
            Eam = RapydCloudLinkTests.Create(Id, Url, "SN-1001");
            await Eam.InitAsync();
            // Pairing must succeed here, because every test that uses Eft relies on a paired
            // device.
            Assert.True(await Eam.PairDeviceAsync());
            // Cast to the concrete EFT so tests can call the terminal methods directly without a
            // cast per interface.
            Eft = (EFT)Eam.GetEFT();
        }

        public async Task DisposeAsync()
        {
            _stop.Cancel();
            // Cancelling may end the task with an exception, which is ignored because the fixture
            // is being torn down.
            try { await _standIn; } catch { }
        }
    }

    /// <summary>
    /// The Rapyd CloudLink plugin (050) through EAManagement → GetEFT against its stand-in: the
    /// base URL is read when the plugin is made, so the settings are set first and the plugin made
    /// again, as a host restarting it would.
    /// </summary>
    [CollectionDefinition("RapydCloudLink", DisableParallelization = true)]
    public class RapydCloudLinkCollection { }

    /// <summary>
    /// Placed in a collection with parallelization disabled, so these tests run apart from tests in
    /// other collections.
    /// </summary>
    [Collection("RapydCloudLink")]
    public class RapydCloudLinkTests : IClassFixture<RapydCloudLinkFixture>
    {
        private readonly RapydCloudLinkFixture _fixture;

        public RapydCloudLinkTests(RapydCloudLinkFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Writes the settings through one EAManagement and returns a second one made with the same
        /// id, which reads them when its plugin is made. UpdateValue results are not checked here.
        /// The caller still has to call InitAsync, and PairDeviceAsync if it needs a paired device.
        /// </summary>
        internal static EAManagement Create(string id, string url, string serial, string apiKey = "test-key")
        {
            var settings = new EAManagement(id).GetSettingsService();
            settings.UpdateValue(SettingType.Endpoint, url);
            settings.UpdateValue(SettingType.ApiKey, apiKey);
            settings.UpdateValue(SettingType.SerialNumber, serial);
            settings.UpdateValue(SettingType.DelayValue, 20);
            settings.UpdateValue(SettingType.TimeoutValue, 2);
            return new EAManagement(id);
        }

        /// <summary>
        /// The id is CL plus the amount formatted in the current culture. Because a decimal keeps
        /// its scale, Purchase(12.50m) gives CL12.50 under a culture whose decimal point is a dot.
        /// Two purchases of one amount share an id.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = "CL" + amount,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.GBP },
        };

        [Fact]
        public async Task Pairing_GivesADeviceToken_UnpairClearsIt()
        {
            var eam = Create("cloudlink-pair-" + Guid.NewGuid().ToString("N"), _fixture.Url, "SN-2002");
            Assert.False(await eam.IsPairedAsync());
            Assert.True(await eam.PairDeviceAsync());
            Assert.True(await eam.IsPairedAsync());
            await eam.UnpairDeviceAsync();
            Assert.False(await eam.IsPairedAsync());
        }

        [Fact]
        public async Task Purchase_PollsUntilCompleted_AndMapsTheTerminalResponse()
        {
            var response = await _fixture.Eft.PurchaseAsync(Purchase(12.50m));

            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("Approved", response.EftMessage);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.GBP, response.AmountBreakdown.CurrencyCode);
            // Twelve asterisks followed by four digits: the card number comes back masked.
            Assert.Matches(@"^\*{12}\d{4}$", response.CardDetails.CardNumber);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal(32, response.Ids.EFTTransactionId.Length);
            // Six receipt lines are expected, the first bold and the sixth naming the copy; the
            // merchant receipt is checked only on its sixth line.
            Assert.Equal(6, response.CustomerReceipt.Lines.Count);
            Assert.Equal(TextWeight.BOLD, response.CustomerReceipt.Lines[0].TextWeight);
            Assert.Contains("CARDHOLDER COPY", response.CustomerReceipt.Lines[5].Line);
            Assert.Contains("MERCHANT COPY", response.MerchantReceipt.Lines[5].Line);
        }

        [Fact]
        public async Task Purchase_Declined()
        {
            // A decline is a completed exchange with the terminal, so ResultCode stays Success and
            // only the authorization status reads Declined.
            var response = await _fixture.Eft.PurchaseAsync(Purchase(3.13m));
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Refund_IsCompleted()
        {
            var response = await _fixture.Eft.RefundAsync(new RefundRequest
            {
                TransactionId = "CLR1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 7m, CurrencyCode = CurrencyCode.GBP },
            });
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(7m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Void_ByUti_Once_ThenATerminalError()
        {
            // The sale supplies the OriginalIds the void refers to. The same request is then sent
            // twice, so the second one meets a sale that is already voided.
            var sale = await _fixture.Eft.PurchaseAsync(Purchase(20m));
            var request = new VoidRequest
            {
                TransactionId = "CLV1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 20m, CurrencyCode = CurrencyCode.GBP },
                OriginalIds = sale.Ids,
            };
            var voided = await _fixture.Eft.VoidAsync(request);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal("Sale Voided", voided.EftMessage);
            Assert.Equal(20m, voided.AmountBreakdown.TotalAmount);

            var again = await _fixture.Eft.VoidAsync(request);
            // The repeated void comes back as a response with Error and Declined plus the
            // terminal's message, not as an exception.
            Assert.Equal(ResultCode.Error, again.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
            Assert.Equal("Transaction already voided", again.EftMessage);
        }

        [Fact]
        public async Task LastTransaction_And_Raw_PollTheLastPollId()
        {
            // Makes a purchase of its own first, so the last transaction is this sale whatever
            // order xUnit runs the tests in.
            var sale = await _fixture.Eft.PurchaseAsync(Purchase(4m));
            var last = await _fixture.Eft.GetLastTransactionAsync();
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(4m, last.AmountBreakdown.TotalAmount);
            // The raw data is only checked to contain the EFT transaction id.
            Assert.Contains(sale.Ids.EFTTransactionId, await _fixture.Eft.GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task Cancel_WhileTheTerminalWaitsForACard()
        {
            // Not awaited: the purchase runs while the test waits 300 ms for it to reach the wait
            // for a card, then cancels it from outside.
            var purchase = _fixture.Eft.PurchaseAsync(Purchase(9.99m));
            await Task.Delay(300);
            await _fixture.Eft.CancelAsync();
            var response = await purchase;
            // A cancel is reported as Cancelled with ResultCode Success, unlike the timeout and
            // unknown-device cases, which are errors.
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
        }

        [Fact]
        public async Task Purchase_NoCardWithinTheTimeout_EndsInATerminalError()
        {
            var response = await _fixture.Eft.PurchaseAsync(Purchase(5.99m));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal("Timed out waiting for card", response.EftMessage);
        }

        [Fact]
        public async Task Purchase_UnknownDevice_IsRejectedAndTheTokenDropped()
        {
            // A fresh id with serial SN-3003 gives a plugin that is initialised but never paired.
            var id = "cloudlink-unpaired-" + Guid.NewGuid().ToString("N");
            var eam = Create(id, _fixture.Url, "SN-3003");
            await eam.InitAsync();
            // The rejection of the unregistered device comes back in the response rather than as
            // an exception.
            var response = await ((EFT)eam.GetEFT()).PurchaseAsync(Purchase(1m));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal("DeviceID not registered", response.EftMessage);
        }

        [Fact]
        public async Task PreAuth_ReachesTheTerminal_FinalizeIsAnsweredWithoutIt()
        {
            // PreAuthAsync takes a PurchaseRequest, so the same helper builds it.
            var preAuth = await _fixture.Eft.PreAuthAsync(Purchase(15.40m));
            Assert.Equal(TransactionType.PreAuth, preAuth.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);
            Assert.Equal(15.40m, preAuth.AmountBreakdown.TotalAmount);
            Assert.Equal(32, preAuth.Ids.EFTTransactionId.Length);
            Assert.Equal(TransactionType.PreAuth, (await _fixture.Eft.GetLastTransactionAsync()).TransactionType);
            // The finalize request carries only an amount, with no ids or currency, and is still
            // answered with Success, while updating a pre-auth throws EFTException instead of
            // returning a response.
            var finalized = await _fixture.Eft.FinalizePreAuthAsync(new FinalizePreAuthRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 15m } });
            Assert.Equal(ResultCode.Success, finalized.ResultCode);
            await Assert.ThrowsAsync<EFTException>(() => _fixture.Eft.UpdatePreAuthAsync(Purchase(15m)));
        }
    }
}
