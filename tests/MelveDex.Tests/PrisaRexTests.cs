using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PrisaRex;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>The PrisaRex gateway stand-in on a free loopback port, shared by the tests of the class.</summary>
    public sealed class PrisaRexGateway : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        public string Url { get; }

        public PrisaRexGateway()
        {
            var port = StandInPorts.Free();
            // The task is discarded, so the loop runs in the background until the token is
            // cancelled; the URL built next ends in a slash and serves as the base for the
            // plugin's requests.
            _ = new PrisaRexStandIn().RunAsync(port, cts.Token);
            Url = $"http://127.0.0.1:{port}/";
            Thread.Sleep(100);
        }

        public void Dispose() => cts.Cancel();
    }

    /// <summary>
    /// The PrisaRex plugin the way the service drives it: EAManagement as the factory makes it, its
    /// endpoint, key and polling settings through its own settings service (the REST client is made with
    /// the plugin, so it is made again after they change), Init, then GetEFT() and the Domain calls.
    /// </summary>
    public class PrisaRexTests : IClassFixture<PrisaRexGateway>
    {
        private readonly PrisaRexGateway gateway;

        public PrisaRexTests(PrisaRexGateway gateway)
        {
            this.gateway = gateway;
        }

        /// <summary>
        /// Each call uses a fresh id, so tests never share stored settings or plugin state. The
        /// values are written through one EAManagement and read by a second one made with the same
        /// id, which is the instance initialised and returned. Every UpdateValue result is
        /// asserted, so a rejected setting fails the test at once instead of surfacing later as a
        /// gateway error.
        /// </summary>
        private async Task<IEFT> StartAsync()
        {
            var id = "test-" + Guid.NewGuid().ToString("N");
            var settings = new EAManagement(id).GetSettingsService();
            // A new 2048-bit RSA key is made for each test and stored as the Secret in
            // base64-encoded PKCS#8 form; the using block disposes the key object once its bytes
            // are exported.
            using (var rsa = RSA.Create(2048))
            {
                Assert.True(settings.UpdateValue(SettingType.Secret, Convert.ToBase64String(rsa.ExportPkcs8PrivateKey())));
            }
            Assert.True(settings.UpdateValue(SettingType.Endpoint, gateway.Url));
            Assert.True(settings.UpdateValue(SettingType.ApplicationID, "app-37"));
            Assert.True(settings.UpdateValue(SettingType.MerchantID, "M037"));
            Assert.True(settings.UpdateValue(SettingType.DelayValue, 40));
            Assert.True(settings.UpdateValue(SettingType.PollingTimeout, 2));
            var eam = new EAManagement(id);
            await eam.InitAsync();
            return eam.GetEFT();
        }

        /// <summary>
        /// The transaction id is P plus the first 10 of the 32 hex digits of a new GUID, eleven
        /// characters in all, for example P3f2a9c01bd.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = "P" + Guid.NewGuid().ToString("N").Substring(0, 10),
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.ZAR }
        };

        [Fact]
        public async Task PurchaseIsPolledToApprovalAndIsTheLastTransaction()
        {
            var eft = await StartAsync();
            var request = Purchase(120.40m);
            var response = await ((IPED)eft).PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(120.40m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.StartsWith("476173", response.CardDetails.CardNumber);

            // The EFT id from the purchase response and the request's own TransactionId must both
            // come back on the last transaction, and a lookup by those two ids must find the same
            // approved sale.
            var last = await ((IPED)eft).GetLastTransactionAsync();
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(request.TransactionId, last.Ids.TransactionId);

            var byId = await ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { EFTTransactionId = response.Ids.EFTTransactionId, TransactionId = request.TransactionId });
            Assert.Equal(AuthorizationStatus.Approved, byId.AuthorizationStatus);
        }

        [Fact]
        public async Task UnderACommaDecimalCultureTheAmountKeepsItsCents()
        {
            var culture = CultureInfo.CurrentCulture;
            // In de-DE the decimal separator is a comma, so 12.34 formatted with the current
            // culture reads 12,34; getting an approved 12.34 back shows the cents survive the trip
            // to the gateway.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var eft = (IPED)await StartAsync();
                var response = await eft.PurchaseAsync(Purchase(12.34m));
                Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
                Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            }
            finally
            {
                // Restored in finally so the German culture does not carry over into later code on
                // this thread when an assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task ASaleEndingIn51IsDeclined()
        {
            var eft = (IPED)await StartAsync();
            // The amount 9.51 ends in 51, the case the test name says the gateway declines.
            var response = await eft.PurchaseAsync(Purchase(9.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task RefundAndVoidNameTheirSaleByMerchantOrder()
        {
            var eft = (IPED)await StartAsync();
            // The refund of 20 leaves the 50 sale partly refunded, which sets up the refused void
            // that follows.
            var sale = await eft.PurchaseAsync(Purchase(50m));
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "R" + Guid.NewGuid().ToString("N").Substring(0, 10), OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 20m, CurrencyCode = CurrencyCode.ZAR } });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);

            // The gateway refuses the void of a partly refunded sale; the plugin reports its message.
            var refused = await eft.VoidAsync(new VoidRequest { TransactionId = "V" + Guid.NewGuid().ToString("N").Substring(0, 10), OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 50m, CurrencyCode = CurrencyCode.ZAR } });
            Assert.Equal(ResultCode.Error, refused.ResultCode);
            Assert.Equal("Original order cannot be voided", refused.EftMessage);

            // A second sale with no refunds against it, voided for its whole amount of 8 to show
            // that a plain void still succeeds.
            var other = await eft.PurchaseAsync(Purchase(8m));
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "V" + Guid.NewGuid().ToString("N").Substring(0, 10), OriginalIds = other.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 8m, CurrencyCode = CurrencyCode.ZAR } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
        }

        [Fact]
        public async Task ZReportSumsTheSuccessfulOrdersByType()
        {
            var eft = await StartAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(3m));
            var report = await ((IReport)eft).ZReportAsync();
            var lines = report.Receipt.Lines.Select(l => l.Line).ToList();
            Assert.Contains(lines, l => l.StartsWith("Report type:") && l.EndsWith("Z_Report"));
            // Tests share the gateway, so purchases made by other tests may be counted too. The
            // pattern demands a count of at least one with no leading zero, and Single fails if
            // the report has no such line or more than one.
            Assert.Matches("^Purchase Transactions: +[1-9][0-9]*$", lines.Single(l => l.StartsWith("Purchase Transactions:")));
        }
    }
}
