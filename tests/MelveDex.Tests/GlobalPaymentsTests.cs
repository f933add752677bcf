/*
 * Checks the GlobalPayments plugin against a terminal server on a free local port. The tests cover
 * purchases with tip and cashback, a line the terminal closes, refunds, voids, pre-auth,
 * last-transaction recall, the Z report, reprint, receipt language and declines. xUnit builds the
 * class once per test, so the constructor starts a server for that test and Dispose cancels its
 * token. Start writes the IP, port, UseUniquePOSID and an optional Language, then runs InitAsync.
 * It returns the manager along with the IEFT cast to the plugin's EFT class, through which the
 * pre-auth and Z report calls are made.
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
using MelveDex.Plugin.GlobalPayments.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Uses a constructor and IDisposable instead of IAsyncLifetime, since starting the discarded
    /// server task needs no awaiting.
    /// </summary>
    public class GlobalPaymentsTests : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;

        public GlobalPaymentsTests()
        {
            port = StandInPorts.Free();
            _ = new StandIns.GlobalPaymentsTerminal().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        /// <summary>
        /// No TimeoutValue is set in this helper, and Language is written only when a test passes
        /// one.
        /// </summary>
        private async Task<(EAManagement eam, EFT eft)> Start(string language = null)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            settings.UpdateValue(SettingType.UseUniquePOSID, true);
            if (language != null) settings.UpdateValue(SettingType.Language, language);
            await eam.InitAsync();
            return (eam, (EFT)eam.GetEFT());
        }

        /// <summary>
        /// All amounts are in CAD, and tip and cashback default to 0.
        /// </summary>
        private static AmountBreakdown Amount(decimal total, decimal tip = 0, decimal cashback = 0) =>
            new AmountBreakdown { TotalAmount = total, TipAmount = tip, CashbackAmount = cashback, CurrencyCode = CurrencyCode.CAD };

        [Fact]
        public async Task Purchase_WithTipAndCashback_IsApprovedWithReceipts()
        {
            var (eam, eft) = await Start();
            // A request total of 20.00 with a tip of 2.00 and cashback of 5.00 comes back as a
            // total of 27.00 (20 + 2 + 5). So the reply's total includes the extras while the
            // request's total did not.
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "77", AmountBreakdown = Amount(20.00m, 2.00m, 5.00m) });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, result.TransactionType);
            Assert.Equal(27.00m, result.AmountBreakdown.TotalAmount);
            Assert.Equal(2.00m, result.AmountBreakdown.TipAmount);
            Assert.Equal(5.00m, result.AmountBreakdown.CashbackAmount);
            Assert.Equal("Visa", result.CardDetails.CardIssuer);
            Assert.Equal(TenderType.Credit, result.TenderType);
            Assert.NotEmpty(result.MerchantReceipt.Lines);
            Assert.NotEmpty(result.CustomerReceipt.Lines);
        }

        [Fact]
        public async Task Purchase_OnALineTheTerminalCloses_FailsInsteadOfWaitingForever()
        {
            var (eam, eft) = await Start();
            var purchase = eft.PurchaseAsync(new PurchaseRequest { TransactionId = "79", AmountBreakdown = Amount(3.99m) });
            // The purchase races a 10 second delay. Assert.Same passes only if the purchase
            // finished first, and awaiting it afterwards must throw EFTException.
            Assert.Same(purchase, await Task.WhenAny(purchase, Task.Delay(10000)));
            await Assert.ThrowsAsync<EFTException>(() => purchase);
        }

        [Fact]
        public async Task Refund_IsARefund()
        {
            var (eam, eft) = await Start();
            var result = await eft.RefundAsync(new RefundRequest { TransactionId = "78", AmountBreakdown = Amount(4.00m) });
            Assert.Equal(TransactionType.Refund, result.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
        }

        [Fact]
        public async Task Void_FindsTheSaleByAuthId_AndOnlyOnce()
        {
            var (eam, eft) = await Start();
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "79", AmountBreakdown = Amount(9.00m) });
            // The void points at the sale by passing the sale's Ids as OriginalIds.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "80", OriginalIds = sale.Ids, AmountBreakdown = Amount(9.00m) });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            // A second void of the same sale comes back Declined as a status, not as an exception.
            var again = await eft.VoidAsync(new VoidRequest { TransactionId = "81", OriginalIds = sale.Ids, AmountBreakdown = Amount(9.00m) });
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
        }

        [Fact]
        public async Task PreAuth_ThenFinalize()
        {
            var (eam, eft) = await Start();
            var auth = await eft.PreAuthAsync(new PurchaseRequest { TransactionId = "82", AmountBreakdown = Amount(30.00m) });
            Assert.Equal(TransactionType.PreAuth, auth.TransactionType);
            // Finalizing for 25.00 against a 30.00 pre-auth returns the finalized 25.00, not the
            // amount first authorized.
            var done = await eft.FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = "83", OriginalIds = auth.Ids, AmountBreakdown = Amount(25.00m) });
            Assert.Equal(TransactionType.FinalizePreAuth, done.TransactionType);
            Assert.Equal(25.00m, done.AmountBreakdown.TotalAmount);
            // UpdatePreAuthAsync with an empty request throws EFTException.
            await Assert.ThrowsAsync<EFTException>(() => eft.UpdatePreAuthAsync(new PurchaseRequest()));
        }

        [Fact]
        public async Task LastTransaction_AndRawData_RecallTheLastReply()
        {
            var (eam, eft) = await Start();
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "84", AmountBreakdown = Amount(12.34m) });
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(12.34m, last.AmountBreakdown.TotalAmount);
            var raw = await eft.GetLastRawTransactionDataAsync();
            // The raw reply is expected to hold the sale's EFTTransactionId directly after the
            // characters 400.
            Assert.Contains("400" + sale.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task ZReport_TotalsTheBatch()
        {
            var (eam, eft) = await Start();
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "85", AmountBreakdown = Amount(10.00m) });
            await eft.RefundAsync(new RefundRequest { TransactionId = "86", AmountBreakdown = Amount(3.00m) });
            // One sale of 10.00 and one refund of 3.00 give the three figures checked below:
            // $10.00, -$3.00 and the net $7.00.
            var report = await eft.ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, report.Receipt.ReceiptType);
            var text = report.Receipt.GetReceiptText();
            Assert.Contains("$10.00", text);
            Assert.Contains("-$3.00", text);
            Assert.Contains("$7.00", text);
        }

        [Fact]
        public async Task ReprintLast_AsksTheTerminalAgain()
        {
            var (eam, eft) = await Start();
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "87", AmountBreakdown = Amount(1.00m) });
            var printer = (IReprintLast)eam.GetPrinterService();
            // There is no assertion here: the test passes if PrintAsync on the printer service
            // completes without throwing.
            await printer.PrintAsync();
        }

        [Theory]
        [InlineData("EN", "MERCHANT COPY")]
        [InlineData("FR", "COPIE MARCHAND")]
        public async Task MerchantReceipt_FollowsTheReceiptLanguage_CustomerCopyTheCardholders(string language, string copyLine)
        {
            var (eam, eft) = await Start(language);
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "88", AmountBreakdown = Amount(2.00m) });
            // Trim removes padding around the receipt line. The merchant copy line follows the
            // Language setting, while the customer copy line reads CUSTOMER COPY for both EN and
            // FR.
            Assert.Contains(result.MerchantReceipt.Lines, l => l.Line.Trim() == copyLine);
            Assert.Contains(result.CustomerReceipt.Lines, l => l.Line.Trim() == "CUSTOMER COPY");
        }

        [Fact]
        public async Task DeclinedSale_IsDeclined()
        {
            var (eam, eft) = await Start();
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "89", AmountBreakdown = Amount(5.10m) });
            Assert.Equal(AuthorizationStatus.Declined, result.AuthorizationStatus);
            // The decline of 5.10 carries the EftMessage DECLINED along with the Declined status.
            Assert.Equal("DECLINED", result.EftMessage);
        }
    }
}
