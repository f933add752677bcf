/*
 * Drives the LorneDex plugin against a LorneDexStandIn terminal, which each test class instance
 * starts on its own free loopback port and stops on Dispose. StartAsync writes the address, port
 * and timeout through one EAManagement, then initialises a second one with the same id. The plugin
 * must therefore pick up its settings from storage. AdditionalId carries the terminal's operation
 * number with a type suffix: ,1 after a sale and ,2 after a refund. Refunds and voids send it back
 * through OriginalIds.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.LorneDex;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The LorneDex plugin the way the service drives it: EAManagement as the factory makes it, its
    /// address through its own settings service, Init, then GetEFT() and the Domain calls, each test
    /// against its own stand-in on a free loopback port.
    /// </summary>
    public class LorneDexTests : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;

        public LorneDexTests()
        {
            // xUnit builds a new instance for each test, so every test gets its own port and
            // terminal. The terminal task is not awaited and runs until cts is cancelled.
            port = StandInPorts.Free();
            _ = new LorneDexStandIn().RunAsync(port, cts.Token);
            // The short pause gives the terminal time to start listening before the first
            // connection.
            Thread.Sleep(50);
        }

        public void Dispose() => cts.Cancel();

        private async Task<IEFT> StartAsync()
        {
            var id = "test-" + Guid.NewGuid().ToString("N");
            var settings = new EAManagement(id).GetSettingsService();
            Assert.True(settings.UpdateValue(SettingType.IPAddress, "127.0.0.1"));
            Assert.True(settings.UpdateValue(SettingType.MainPort, port));
            Assert.True(settings.UpdateValue(SettingType.TimeoutValue, 3));
            // A new instance with the same id is initialised, not the one that wrote the settings,
            // so the settings must reach it through the shared store.
            var eam = new EAManagement(id);
            await eam.InitAsync();
            return eam.GetEFT();
        }

        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = "L" + Guid.NewGuid().ToString("N").Substring(0, 8),
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task PurchaseIsApprovedAndIsTheLastTransaction()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(25.40m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(25.40m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.EUR, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(EFTVerificationMethod.OfflinePIN, response.VerificationMethod);
            // The id is a run of digits followed by ,1, the suffix a sale gets. The refund test
            // below expects ,2.
            Assert.Matches("^[0-9]+,1$", response.Ids.AdditionalId);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("25.40"));

            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
        }

        [Fact]
        public async Task ARefusedSaleIsAnErrorWithTheTerminalsText()
        {
            var eft = (IPED)await StartAsync();
            // The terminal refuses 7.51. The result is Error, and the terminal's own text is
            // passed through unchanged as EftMessage.
            var response = await eft.PurchaseAsync(Purchase(7.51m));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal("DENEGADA", response.EftMessage);
        }

        [Theory]
        [InlineData(10, 4, true)]
        [InlineData(10, 11, false)]
        public async Task RefundIsOfTheSaleItNamesUpToItsAmount(int sale, int refund, bool approved)
        {
            var eft = (IPED)await StartAsync();
            var original = await eft.PurchaseAsync(Purchase(sale));
            var response = await eft.RefundAsync(new RefundRequest { TransactionId = "R1", OriginalIds = original.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = refund, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(approved ? ResultCode.Success : ResultCode.Error, response.ResultCode);
            if (approved)
            {
                Assert.Equal(TransactionType.Refund, response.TransactionType);
                Assert.Equal(refund, response.AmountBreakdown.TotalAmount);
            }
        }

        [Fact]
        public async Task VoidUsesTheSalesOperationNumberAndOnlyOnce()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(12m));
            var request = new VoidRequest { TransactionId = "V1", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 12m, CurrencyCode = CurrencyCode.EUR } };
            var voided = await eft.VoidAsync(request);
            Assert.Equal(ResultCode.Success, voided.ResultCode);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            // Sending the same void request again is refused, because the sale is already voided.
            var again = await eft.VoidAsync(request);
            Assert.Equal(ResultCode.Error, again.ResultCode);
        }

        [Fact]
        public async Task AVoidOfARefundIsSentAsARefundVoid()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(20m));
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "R2", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.EUR } });
            Assert.EndsWith(",2", refund.Ids.AdditionalId);
            // Voiding the refund uses the refund's Ids. Their ,2 suffix marks a refund, so the
            // plugin sends a refund void.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "V2", OriginalIds = refund.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(ResultCode.Success, voided.ResultCode);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
        }

        [Fact]
        public async Task ZReportTotalsTheBatchAndClosesIt()
        {
            var eft = await StartAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(45m));
            var z = await ((IReport)eft).ZReportAsync();
            // The Z report totals the 45 sale and closes the batch, so the next X report shows 0
            // sales.
            Assert.Contains(z.Receipt.Lines, l => l.Line.StartsWith("Sales Amount:") && l.Line.EndsWith("45"));
            var x = await ((IReport)eft).XReportAsync();
            Assert.Contains(x.Receipt.Lines, l => l.Line.StartsWith("Sales:") && l.Line.EndsWith(" 0"));
        }
    }
}
