/*
 * Drives the COM-library payment plugin through EAManagement, with its library path set to a
 * replacement assembly. The tests cover purchase, decline, refund, void, last-transaction, X and Z
 * reports, and a library that cannot be found. Every test uses the same fixed EAManagement id, so
 * StartAsync rewrites FilePath before each InitAsync. StartAsync returns both the manager and the
 * concrete EFT class, and the tests call its methods directly without casting to the Domain
 * interfaces.
 */
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Argentea;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The Argentea plugin (046) through EAManagement → GetEFT, with its FilePath setting pointed at
    /// the replacement of the terminal's COM library (stubs/Interop.PAGAMENTOLib).
    /// </summary>
    public class ArgenteaTests
    {
        private static async Task<(EAManagement Eam, EFT Eft)> StartAsync(string path = null)
        {
            // A fixed id: every test reads and writes the same settings, which is why FilePath is
            // set again on every start.
            var eam = new EAManagement("argentea-test");
            // With no path given, the location of the assembly that holds argpayClass is used,
            // which is the library this test project already references.
            eam.GetSettingsService().UpdateValue(SettingType.FilePath, path ?? typeof(PAGAMENTOLib.argpayClass).Assembly.Location);
            await eam.InitAsync();
            // The cast expects the concrete EFT class of this plugin and throws
            // InvalidCastException for any other type.
            return (eam, (EFT)eam.GetEFT());
        }

        private static PurchaseRequest Purchase(string id, decimal amount) => new PurchaseRequest
        {
            TransactionId = id,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR },
        };

        [Fact]
        public async Task Purchase_Approved_WithCardAndReceipts()
        {
            var (_, eft) = await StartAsync();
            var response = await eft.PurchaseAsync(Purchase("A-100", 12.50m));

            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal("TRANSAZIONE ESEGUITA", response.EftMessage);
            Assert.Contains(response.TenderType, new[] { TenderType.Credit, TenderType.Debit });
            // The card number is twelve asterisks followed by the last four digits.
            Assert.Matches(@"^\*{12}\d{4}$", response.CardDetails.CardNumber);
            // The receipt prints the amount with a comma as decimal separator: 12.50m appears as
            // "12,50".
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line == "IMPORTO EUR 12,50");
            // Customer and merchant receipts are expected to have the same number of lines.
            Assert.Equal(response.CustomerReceipt.Lines.Count, response.MerchantReceipt.Lines.Count);
        }

        [Fact]
        public async Task Purchase_Declined_IsASuccessfulExchangeThatWasDeclined()
        {
            var (_, eft) = await StartAsync();
            var response = await eft.PurchaseAsync(Purchase("A-101", 7.13m));
            // A decline still has ResultCode.Success, and with no authorisation there is no known
            // tender type.
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal(TenderType.Unknown, response.TenderType);
        }

        [Fact]
        public async Task Refund_Approved_TheRecordHasNoAcquirerCode()
        {
            var (_, eft) = await StartAsync();
            var response = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "A-200",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 3m, CurrencyCode = CurrencyCode.EUR },
            });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(3m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(TenderType.Unknown, response.TenderType);
        }

        [Fact]
        public async Task Void_CancelsTheLastPaymentOnce()
        {
            var (_, eft) = await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase("A-300", 20m));
            var request = new VoidRequest
            {
                TransactionId = "A-301",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 20m, CurrencyCode = CurrencyCode.EUR },
                OriginalIds = sale.Ids,
            };
            var voided = await eft.VoidAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(sale.CardDetails.CardNumber, voided.CardDetails.CardNumber);
            // Repeating the same void is answered Declined, not by an exception, so the payment
            // can be cancelled only once.
            Assert.Equal(AuthorizationStatus.Declined, (await eft.VoidAsync(request)).AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransaction_And_Raw_ReportTheLastResult()
        {
            var (_, eft) = await StartAsync();
            await eft.PurchaseAsync(Purchase("A-400", 5m));
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
            // 5.13 is expected to be declined, and the last transaction then follows this newer,
            // declined result.
            await eft.PurchaseAsync(Purchase("A-401", 5.13m));
            Assert.Equal(AuthorizationStatus.Declined, (await eft.GetLastTransactionAsync()).AuthorizationStatus);
            Assert.False(string.IsNullOrEmpty(await eft.GetLastRawTransactionDataAsync()));
        }

        [Fact]
        public async Task Reports_XShowsTheDay_ZClosesIt()
        {
            var (_, eft) = await StartAsync();
            // The Z report before the sales clears the day. The X report can then expect exactly 2
            // purchases totalling 12,50 (10 + 2.50).
            await eft.ZReportAsync();
            await eft.PurchaseAsync(Purchase("A-500", 10m));
            await eft.PurchaseAsync(Purchase("A-501", 2.50m));

            var x = await eft.XReportAsync();
            Assert.Equal(ReceiptType.XReport, x.Receipt.ReceiptType);
            Assert.Contains(x.Receipt.Lines, l => l.Line.Contains("ACQUISTI N. 2 EUR 12,50"));
            var z = await eft.ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            Assert.Contains(z.Receipt.Lines, l => l.Line.Contains("TOTALE EUR 12,50"));
            // After the Z report, the next X report starts again at zero purchases.
            Assert.Contains((await eft.XReportAsync()).Receipt.Lines, l => l.Line.Contains("ACQUISTI N. 0"));
        }

        [Fact]
        public async Task Purchase_LibraryNotFound_FailsToConnect()
        {
            // A path to no file still lets InitAsync complete. The failure appears on the first
            // purchase as FailedToConnect.
            var (_, eft) = await StartAsync("/nonexistent/Interop.PAGAMENTOLib.dll");
            var ex = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(Purchase("A-600", 1m)));
            Assert.Equal(EAException.EAErrorCode.FailedToConnect, ex.ErrorCode);
        }
    }
}
