/*
 * Tests the MultiPay plugin through EAManagement. Its driver path points at the PAGAMENTOLib
 * assembly referenced through the extern alias, and the plugin loads it. StartAsync stores the
 * settings, initialises the plugin and returns its EFT interface, giving each call a new main port
 * from a shared counter. The tests check purchase, decline, void, refund limits, reports and how
 * status text is put back together when it arrives over TCP in pieces. All tests share one xUnit
 * collection, so xUnit runs them one at a time.
 */
extern alias SytaRenPagamento;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.MultiPay.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The MultiPay plugin the way the service drives it: EAManagement as the factory makes it, its
    /// settings through its own settings service (the driver's path points at the PAGAMENTOLib
    /// replacement, which the plugin loads by reflection as it loads the real one), Init, then GetEFT()
    /// and the Domain calls. Each test talks to its own terminal (its own port).
    /// </summary>
    [CollectionDefinition("PAGAMENTOLib terminal")]
    public class PagamentoTerminalCollection { }

    [Collection("PAGAMENTOLib terminal")]
    public class MultiPayTests
    {
        /// <summary>
        /// Interlocked.Increment on this static seed gives each StartAsync call a distinct main
        /// port, starting at 43001.
        /// </summary>
        private static int seed = 43000;

        private static int FreePort()
        {
            var port = StandInPorts.Free();
            return port;
        }

        private static async Task<IEFT> StartAsync(int messagePort = 0, string statusIp = null)
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            // The FilePath is the location of the aliased assembly, so the plugin loads that
            // driver file.
            Assert.True(settings.UpdateValue(SettingType.FilePath, typeof(SytaRenPagamento::PAGAMENTOLib.argpayClass).Assembly.Location));
            Assert.True(settings.UpdateValue(SettingType.IPAddress, "127.0.0.1"));
            Assert.True(settings.UpdateValue(SettingType.MainPort, Interlocked.Increment(ref seed)));
            // A message port of 0 means a free one is picked. The status test passes in the port
            // it is already listening on.
            Assert.True(settings.UpdateValue(SettingType.MessagePort, messagePort == 0 ? FreePort() : messagePort));
            // An AdditionalIpAddress is stored only when the caller passes one, as the status test
            // does.
            if (statusIp != null) Assert.True(settings.UpdateValue(SettingType.AdditionalIpAddress, statusIp));
            Assert.True(settings.UpdateValue(SettingType.DelayValue, 0));
            await eam.InitAsync();
            return eam.GetEFT();
        }

        private static PurchaseRequest Purchase(decimal amount, string id) => new PurchaseRequest
        {
            TransactionId = id,
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task PurchaseIsApprovedAndIsTheLastTransactionWithItsReceipt()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(42.10m, "1001"));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(42.10m, response.AmountBreakdown.TotalAmount);
            // A new terminal numbers its first transaction 000001, and the recalled last
            // transaction carries the same number.
            Assert.Equal("000001", response.Ids.EFTTransactionId);

            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal("000001", last.Ids.EFTTransactionId);
            Assert.Equal(42.10m, last.AmountBreakdown.TotalAmount);
            Assert.Contains(last.CustomerReceipt.Lines, l => l.Line.Contains("42.10"));
        }

        [Fact]
        public async Task ADeclinedPurchaseIsAnsweredButNotApproved()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(3.51m, "1002"));
            // Here a decline still gives ResultCode Success, because the terminal did answer.
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task VoidReversesTheSaleItNamesOnceAndRefundStaysWithinTheSale()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(10m, "2001"));
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "2001", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 10m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            // A second void of the same sale is declined.
            var again = await eft.VoidAsync(new VoidRequest { TransactionId = "2001", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 10m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);

            // The driver's transaction id of a refund names the original sale by its STAN; no more than
            // the sale can be refunded.
            var other = await eft.PurchaseAsync(Purchase(6m, "2002"));
            // Against the 6 sale, a refund of 7 is declined and a refund of 4 is approved.
            var tooMuch = await eft.RefundAsync(new RefundRequest { TransactionId = other.Ids.EFTTransactionId, AmountBreakdown = new AmountBreakdown { TotalAmount = 7m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Declined, tooMuch.AuthorizationStatus);
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = other.Ids.EFTTransactionId, AmountBreakdown = new AmountBreakdown { TotalAmount = 4m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
        }

        [Fact]
        public async Task XReportKeepsTheTotalsAndZReportClosesThem()
        {
            var eft = await StartAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(5m, "3001"));
            var x = await ((IReport)eft).XReportAsync();
            // The X report shows the single 5.00 purchase, and so does the Z report. The X report
            // after the Z shows 0 purchases and 0.00.
            Assert.Contains(x.Receipt.Lines, l => l.Line.Contains("PURCHASE 1 5.00"));
            var z = await ((IReport)eft).ZReportAsync();
            Assert.Contains(z.Receipt.Lines, l => l.Line.Contains("PURCHASE 1 5.00"));
            var after = await ((IReport)eft).XReportAsync();
            Assert.Contains(after.Receipt.Lines, l => l.Line.Contains("PURCHASE 0 0.00"));
        }

        [Fact]
        public async Task AStatusMessageThatComesInSeveralReadsReachesThePosWhole()
        {
            // The test is the terminal's status sender here; the driver's own display lines go to another
            // loopback address, so the plugin's status listener takes the test's connection.
            var port = FreePort();
            var driverStatus = new TcpListener(IPAddress.Parse("127.0.0.2"), port);
            driverStatus.Start();
            var eft = (IPED)await StartAsync(port, "127.0.0.2");
            var messages = new List<string>();
            // The handler may run on another thread, so the list is locked both here and at the
            // check.
            eft.ProgressUpdate += message => { lock (messages) messages.Add(message); };
            var purchase = eft.PurchaseAsync(Purchase(1m, "4001"));
            var longLine = "APPROVED " + new string('-', 300);
            using (var status = new TcpClient())
            {
                status.Connect(IPAddress.Loopback, port);
                var stream = status.GetStream();
                // The first line is over 300 characters, and the second line is split over two
                // writes 100 ms apart. Each must reach ProgressUpdate whole.
                foreach (var piece in new[] { longLine + "\r\n", "PLEASE ", "WAIT\r\n" })
                {
                    stream.Write(Encoding.ASCII.GetBytes(piece));
                    await Task.Delay(100);
                }
            }
            await purchase;
            driverStatus.Stop();
            // Messages can arrive after the purchase completes, so the test waits up to 50 times
            // 50 ms for two of them.
            for (var i = 0; i < 50 && messages.Count < 2; i++) await Task.Delay(50);
            lock (messages) Assert.Equal(new[] { longLine, "PLEASE WAIT" }, messages);
        }
    }
}
