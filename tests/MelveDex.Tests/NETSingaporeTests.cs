using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.NETSingapore;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The plugin tells the terminal's ACK from its reply by timing alone (each read ends when no
    /// more bytes are waiting), so these tests run alone, not beside other busy tests.
    /// </summary>
    [CollectionDefinition("NETSingapore", DisableParallelization = true)]
    public class NETSingaporeCollection
    {
    }

    /// <summary>
    /// The NETS Singapore plugin (052) over TCP through EAManagement → GetEFT against its stand-in
    /// (NETS bank). The connection type is read when the plugin is made, so the settings are set
    /// first and the plugin made again, as a host restarting it would.
    /// </summary>
    [Collection("NETSingapore")]
    public class NETSingaporeTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private Task _standIn;
        private EAManagement _eam;
        private EFT _eft;
        private static long _ecn = 100000000000;

        public async Task InitializeAsync()
        {
            var port = StandInPorts.Free();
            _standIn = new NETSingaporeStandIn().RunAsync(port, _stop.Token);
            var id = "nets-test-" + Guid.NewGuid().ToString("N");
            var settings = new EAManagement(id).GetSettingsService();
            settings.UpdateValue(SettingType.Connection, "ETH");
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            _eam = new EAManagement(id);
            await _eam.InitAsync();
            Assert.Equal(ConnectionStatus.Active, await _eam.GetConnectionStatusAsync());
            _eft = (EFT)_eam.GetEFT();
        }

        public async Task DisposeAsync()
        {
            await _eam.TerminateAsync();
            _stop.Cancel();
            try { await _standIn; } catch { }
        }

        private static string Ecn() => Interlocked.Increment(ref _ecn).ToString();

        private static PurchaseRequest Purchase(decimal amount, TenderType tender = TenderType.Unknown) => new PurchaseRequest
        {
            TransactionId = Ecn(),
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.SGD },
        };

        [Theory]
        [InlineData(TenderType.Unknown, TenderType.Unknown)]
        [InlineData(TenderType.MOTO, TenderType.MOTO)]
        [InlineData(TenderType.Credit, TenderType.Credit)]
        public async Task Purchase_CardMotoOrCup_IsApprovedAndParsed(TenderType tender, TenderType expected)
        {
            var request = Purchase(12.50m, tender);
            var response = await _eft.PurchaseAsync(request);

            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            Assert.Equal(6, response.Ids.EFTTransactionId.Length);
            Assert.Equal("APPROVED", response.EftMessage);
            Assert.Equal(expected, response.TenderType);
            Assert.Matches(@"^4761\*{8}\d{4}$", response.CardDetails.CardNumber);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.StartsWith("Approval Code:"));
        }

        [Fact]
        public async Task Purchase_HostDeclined_IsASuccessfulExchangeThatWasDeclined()
        {
            var response = await _eft.PurchaseAsync(Purchase(3.13m));
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Purchase_TransactionIdNotTwelveLong_IsRefused()
        {
            var request = Purchase(1m);
            request.TransactionId = "123";
            var ex = await Assert.ThrowsAsync<EFTException>(() => _eft.PurchaseAsync(request));
            Assert.Equal("Could not parse the request", ex.Message);
        }

        [Fact]
        public async Task Refund_Moto_OfAMotoSale_AndOnlyMoto()
        {
            var sale = await _eft.PurchaseAsync(Purchase(20m, TenderType.MOTO));
            var refund = await _eft.RefundAsync(new RefundRequest
            {
                TransactionId = Ecn(),
                TenderType = TenderType.MOTO,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.SGD },
                OriginalIds = sale.Ids,
            });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(5m, refund.AmountBreakdown.TotalAmount);

            await Assert.ThrowsAsync<EFTException>(() => _eft.RefundAsync(new RefundRequest
            {
                TransactionId = Ecn(),
                TenderType = TenderType.Credit,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.SGD },
                OriginalIds = sale.Ids,
            }));
        }

        [Fact]
        public async Task Void_ByStan_Once()
        {
            var sale = await _eft.PurchaseAsync(Purchase(30m));
            var request = new VoidRequest
            {
                TransactionId = Ecn(),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 30m, CurrencyCode = CurrencyCode.SGD },
                OriginalIds = sale.Ids,
            };
            var voided = await _eft.VoidAsync(request);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            request.TransactionId = Ecn();
            Assert.Equal(AuthorizationStatus.Declined, (await _eft.VoidAsync(request)).AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransaction_RepeatsTheLastReply()
        {
            var sale = await _eft.PurchaseAsync(Purchase(7m));
            var last = await _eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(7m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
        }

        [Fact]
        public async Task XReport_PreSettlementTotals()
        {
            await _eft.PurchaseAsync(Purchase(10m));
            await _eft.PurchaseAsync(Purchase(2.50m));
            var report = await _eft.XReportAsync();
            var lines = report.Receipt.Lines.Select(l => l.Line ?? "").ToList();
            Assert.Contains(lines, l => l.StartsWith("NETS PreSettlement Result"));
            Assert.Contains(lines, l => l.StartsWith("NETS Purchase Count:") && l.EndsWith("2"));
            Assert.Contains(lines, l => l.StartsWith("NETS Purchase Amount:") && l.EndsWith("12.50"));
        }
    }
}
