/*
 * Drives the TCP payment plugin through EAManagement and covers purchases, declines, refunds and
 * voids against an earlier sale, the end-of-day report and a missing terminal address. StartAsync
 * is the single setup path: it writes connection type, address, port and a log folder, asserting
 * that each write is accepted, then runs InitAsync and returns the EFT object. Several tests
 * depend on state the terminal keeps between calls. That state includes the last transaction, how
 * much of a sale is left to refund, and whether a batch is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Alreza;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The Alreza plugin the way the service drives it: EAManagement as the factory makes it, its TCP
    /// settings through its own settings service, Init, then GetEFT() and the Domain calls, against the
    /// native Mada API replacement (stubs/MadaApi, built into libmadaapi.so beside the plugin). The
    /// library keeps one terminal per process, so these tests run one after another in this class.
    /// </summary>
    public class AlrezaTests
    {
        private static async Task<IEFT> StartAsync(string ip = "127.0.0.1")
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            // UpdateValue returns a bool, so asserting it makes a rejected setting fail here
            // rather than as an obscure error later.
            Assert.True(settings.UpdateValue(SettingType.Connection, "TCP"));
            Assert.True(settings.UpdateValue(SettingType.IPAddress, ip));
            Assert.True(settings.UpdateValue(SettingType.MainPort, "6100"));
            // Logs go into a folder under the test settings folder, so each run writes them to a
            // known place.
            var logs = Path.Combine(TestSettingsFolder.Path, "mada-logs");
            Assert.True(settings.UpdateValue(SettingType.FilePath, logs));
            await eam.InitAsync();
            return eam.GetEFT();
        }

        private static PurchaseRequest Purchase(decimal amount, string id) => new PurchaseRequest
        {
            TransactionId = id,
            TenderType = TenderType.Debit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.SAR }
        };

        [Fact]
        public async Task PurchaseIsApprovedWithItsReceiptAndIsTheLastTransaction()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(12.5m, "TX-4711"));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            // The expected EFTTransactionId is the number in the request id, zero-padded to 16
            // digits: "TX-4711" gives 0000000000004711.
            Assert.Equal("0000000000004711", response.Ids.EFTTransactionId);
            // AdditionalId is a 12-digit reference. The refund and void test passes it back
            // together with EFTTransactionId to pick out the sale.
            Assert.Matches("^[0-9]{12}$", response.Ids.AdditionalId);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("12.50"));
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("APPROVED"));

            var last = await eft.GetLastTransactionAsync();
            // The last transaction reports the caller's own id, "TX-4711", not the padded terminal
            // id.
            Assert.Equal("TX-4711", last.Ids.TransactionId);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(response.Ids.AdditionalId, last.Ids.AdditionalId);
            Assert.Equal(12.50m, last.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task APurchaseUnderTenHalalasKeepsItsAmount()
        {
            var eft = (IPED)await StartAsync();
            // A riyal is 100 halalas, so 0.05 is five halalas. The test expects it back as exactly
            // 0.05.
            var response = await eft.PurchaseAsync(Purchase(0.05m, "TX-5"));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(0.05m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task ADeclinedPurchaseIsReportedDeclined()
        {
            var eft = (IPED)await StartAsync();
            // 20.51 is an amount the test expects the terminal to decline.
            var response = await eft.PurchaseAsync(Purchase(20.51m, "TX-9"));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task RefundAndVoidGoAgainstTheSaleOfTheirRrnUpToWhatIsLeft()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(30m, "TX-100"));
            // These ids, the padded transaction number and the 12-digit reference, are what the
            // refund and voids below send to find the sale.
            var original = sale.Ids;

            // A partial refund of 10 against the 30 sale leaves 20 open.
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "TX-101", OriginalIds = original, AmountBreakdown = new AmountBreakdown { TotalAmount = 10m, CurrencyCode = CurrencyCode.SAR } });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(10m, refund.AmountBreakdown.TotalAmount);

            // A void goes to the terminal as a refund of the rest; more than is left is refused.
            var tooMuch = await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest { TransactionId = "TX-102", OriginalIds = original, AmountBreakdown = new AmountBreakdown { TotalAmount = 30m, CurrencyCode = CurrencyCode.SAR } }));
            Assert.Contains("Transaction not allowed", tooMuch.ToString());
            // 20 is exactly what is left after the 10 refund, so this void is approved, while the
            // 30 void just above was refused.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "TX-103", OriginalIds = original, AmountBreakdown = new AmountBreakdown { TotalAmount = 20m, CurrencyCode = CurrencyCode.SAR } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);

            // 0000000000000100 is the padded number of sale TX-100, but no sale has the reference
            // 999999999999. Both ids must match, so the lookup reports the transaction as not
            // found.
            var unknown = await Assert.ThrowsAsync<EFTException>(() => eft.RefundAsync(new RefundRequest { TransactionId = "TX-104", OriginalIds = new TransactionIdentification { EFTTransactionId = "0000000000000100", AdditionalId = "999999999999" }, AmountBreakdown = new AmountBreakdown { TotalAmount = 1m, CurrencyCode = CurrencyCode.SAR } }));
            Assert.Contains("Transaction not found", unknown.ToString());
        }

        [Fact]
        public async Task ZReportTotalsTheBatchAndClosesIt()
        {
            var eft = await StartAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(7.25m, "TX-200"));
            var report = await ((IReport)eft).ZReportAsync();
            var text = string.Join("\n", report.Receipt.Lines.Select(l => l.Line));
            Assert.True(text.Contains("RECONCILIATION"), text);
            // The purchase count is only required to be at least 1, followed by an amount with two
            // decimals, so purchases from other tests in the same process can still be in the
            // batch.
            Assert.Matches("PURCHASE +[1-9][0-9]* / [0-9]+\\.[0-9]{2}", text);

            // The first Z report closed the batch, so a second one straight after has nothing to
            // reconcile and throws.
            var empty = await Assert.ThrowsAsync<EFTException>(() => ((IReport)eft).ZReportAsync());
            Assert.Contains("Nothing to reconcile", empty.ToString());
        }

        [Fact]
        public async Task WithoutATerminalAddressTheLibraryCannotOpenThePort()
        {
            // An empty address is accepted by the settings service (StartAsync asserts the write)
            // and InitAsync still completes. The failure only shows on the first transaction.
            var eft = (IPED)await StartAsync(ip: "");
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(Purchase(5m, "TX-300")));
            Assert.Contains("Unable to open port", error.ToString());
        }
    }
}
