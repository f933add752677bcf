/*
 * Drives the UnionPay plugin end to end, the way the service does: each test builds its own
 * EAManagement, initialises it, takes its EFT object and casts it to the Domain interface it needs
 * (IPED, IReport, IGetTransaction or IReprintLast). Most tests go through StartAsync, then build
 * requests with the Purchase and Amount helpers. The assertions pin down how the terminal's reply
 * is mapped into the response: ids and their formats, the result and authorisation status, the
 * message text, and the receipt lines. Terminal state carries over between calls, so several tests
 * make a sale first and then refund, void, look up or reprint it.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.UnionPay;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The UnionPay plugin the way the service drives it: EAManagement as the factory makes it, Init,
    /// then GetEFT() and the Domain calls, against the native terminal library's replacement
    /// (stubs/PosInf, built into libposinf.so beside the plugin). The plugin's install folder and
    /// receipt file are fixed Windows paths, which on Linux are names in the current folder. The
    /// library keeps one terminal per process, so these tests run one after another in this class.
    /// </summary>
    public class UnionPayTests
    {
        /// <summary>
        /// Receipt text is read from Folder + "\\receipt.txt", so this constant must match the
        /// plugin's fixed install path character for character.
        /// </summary>
        private const string Folder = "C:\\MelveDex\\gmc";

        /// <summary>
        /// Creates the folder before InitAsync and checks the connection is Active before
        /// returning, so a test that fails on a dead terminal fails here and not inside its own
        /// assertions.
        /// </summary>
        private static async Task<IEFT> StartAsync()
        {
            Directory.CreateDirectory(Folder);
            // A fresh Guid in "N" format (32 hex digits, no hyphens) gives every test its own
            // EAManagement name.
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            await eam.InitAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            return eam.GetEFT();
        }

        /// <summary>
        /// Every amount in this class is in CNY; the receipt checks below expect these amounts
        /// printed as "RMB" lines.
        /// </summary>
        private static AmountBreakdown Amount(decimal amount) => new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.CNY };

        /// <summary>
        /// A null qr gives a Debit card sale. Any non-null qr, the empty string included, gives a
        /// QR tender carrying that code, which is how AQrPurchaseWithoutItsCodeIsRejected gets an
        /// empty QR code through.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, string id, string qr = null) => new PurchaseRequest
        {
            TransactionId = id,
            TenderType = qr == null ? TenderType.Debit : TenderType.QR,
            QRCode = qr,
            AmountBreakdown = Amount(amount)
        };

        [Fact]
        public async Task CardPurchaseIsApprovedWithTheTerminalsIdsAndReceipts()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(12.34m, "UP-1001"));
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.CNY, response.AmountBreakdown.CurrencyCode);
            Assert.Equal("UP-1001", response.Ids.TransactionId);
            // EFTTransactionId must be exactly 12 digits and AdditionalId exactly 6 digits; the
            // anchors reject any extra characters, such as a QR marker on a card sale.
            Assert.Matches("^[0-9]{12}$", response.Ids.EFTTransactionId);
            Assert.Matches("^[0-9]{6}$", response.Ids.AdditionalId);
            // The reply code "00" leads the message, then the terminal's text;
            // LastTransactionAndItsRawReplyAreTheLastSale expects the same "00" at the start of
            // the raw reply.
            Assert.Equal("00: 交易成功 - 成功", response.EftMessage);
            // The merchant receipt must come back with exactly 32 lines, so a change that drops or
            // merges lines shows up here.
            Assert.Equal(32, response.MerchantReceipt.Lines.Count);
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line.Contains("MERCHANT COPY"));
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("RMB 12.34"));
        }

        [Fact]
        public async Task AnApprovedSaleIsAuthorised()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(12.35m, "UP-1101"));
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
        }

        [Fact]
        public async Task ACardSaleReadsItsCardTypeAndOrderNumberPastTheBanksChineseName()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(6.6m, "UP-1201"));
            // The expected tender is worked out from the sixth digit of the 6-digit AdditionalId.
            // "000123" ends in 3, and 3 % 2 == 1, so Credit; "000124" ends in 4, so Debit.
            Assert.Equal((sale.Ids.AdditionalId[5] - '0') % 2 == 1 ? TenderType.Credit : TenderType.Debit, sale.TenderType);
            Assert.Equal("UP-1201", sale.Ids.TransactionId);
        }

        [Fact]
        public async Task QrPurchaseCarriesTheQrMarkerOnce()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(8m, "UP-2001", "134567890123456789"));
            Assert.Equal(8m, response.AmountBreakdown.TotalAmount);
            // For a QR sale AdditionalId is six digits followed by "QR". The anchored pattern also
            // fails a doubled marker such as "123456QRQR".
            Assert.Matches("^[0-9]{6}QR$", response.Ids.AdditionalId);
        }

        [Fact]
        public async Task CardRefundGoesAgainstTheOriginalReference()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(30m, "UP-3001"));
            // The refund names only sale.Ids as its original reference and asks for 10 of the 30
            // sold, so partial refunds must be accepted.
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "UP-3002", TenderType = TenderType.Debit, OriginalIds = sale.Ids, AmountBreakdown = Amount(10m) });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(10m, refund.AmountBreakdown.TotalAmount);
            Assert.Equal("UP-3002", refund.Ids.TransactionId);
            Assert.Contains(refund.CustomerReceipt.Lines, l => l.Line.Contains("REFUND"));
        }

        [Fact]
        public async Task QrRefundGoesAgainstTheQrSale()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(20m, "UP-3101", "QRCODE-1"));
            // The original ids hold the sale's "…QR" AdditionalId, and the refund must come back
            // still tagged as QR.
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "UP-3102", TenderType = TenderType.QR, OriginalIds = sale.Ids, AmountBreakdown = Amount(20m) });
            Assert.Equal(20m, refund.AmountBreakdown.TotalAmount);
            Assert.EndsWith("QR", refund.Ids.AdditionalId);
        }

        [Fact]
        public async Task CardVoidGoesAgainstTheTraceNumber()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(15.5m, "UP-4001"));
            // The void reuses the whole sale.Ids, whose AdditionalId is the 6-digit trace number
            // that the test name refers to.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "UP-4002", TenderType = TenderType.Debit, OriginalIds = sale.Ids, AmountBreakdown = Amount(15.5m) });
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(15.5m, voided.AmountBreakdown.TotalAmount);
            Assert.Contains(voided.CustomerReceipt.Lines, l => l.Line.Contains("VOID"));
        }

        [Fact]
        public async Task QrVoidOfAQrSaleTrimsItsMarker()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(9.9m, "UP-4101", "QRCODE-2"));
            // The void is given the QR-tagged id; the response must still carry the marker on its
            // own AdditionalId.
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "UP-4102", TenderType = TenderType.QR, OriginalIds = sale.Ids, AmountBreakdown = Amount(9.9m) });
            Assert.Equal(9.9m, voided.AmountBreakdown.TotalAmount);
            Assert.EndsWith("QR", voided.Ids.AdditionalId);
        }

        [Fact]
        public async Task LastTransactionAndItsRawReplyAreTheLastSale()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(5.67m, "UP-5001"));
            var last = await eft.GetLastTransactionAsync();
            // The last transaction must match the sale both by the terminal's 12-digit id and by
            // the caller's TransactionId, so both ids have to be kept with the terminal's record.
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal("UP-5001", last.Ids.TransactionId);
            Assert.Equal(5.67m, last.AmountBreakdown.TotalAmount);
            var raw = await eft.GetLastRawTransactionDataAsync();
            Assert.StartsWith("00", raw);
            Assert.Contains(sale.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task GetTransactionFindsTheSaleByItsIdInItsApplication()
        {
            var eft = (IPED)await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(7m, "UP-6001", "QRCODE-3"));
            // The lookup gives only the caller's TransactionId and the QR-tagged AdditionalId. The
            // expected TenderType.QR shows that the marker decides which application is searched.
            var found = await ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { TransactionId = "UP-6001", AdditionalId = sale.Ids.AdditionalId });
            Assert.Equal(7m, found.AmountBreakdown.TotalAmount);
            Assert.Equal(TenderType.QR, found.TenderType);
            Assert.Equal(sale.Ids.AdditionalId, found.Ids.AdditionalId);
            // A later card sale makes UP-6001 no longer the last transaction, so the raw lookup
            // that follows must find it by id and not just return the latest reply.
            await eft.PurchaseAsync(Purchase(8m, "UP-6002"));
            var raw = await ((IGetTransaction)eft).GetRawTransactionAsync(new TransactionIdentification { TransactionId = "UP-6001", AdditionalId = sale.Ids.AdditionalId });
            Assert.Contains(sale.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task ZReportJoinsTheCardAndQrSettlements()
        {
            // The EFT object is used both as IReport and as IPED.
            var eft = (IReport)await StartAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(11m, "UP-7001"));
            var report = await eft.ZReportAsync();
            Assert.Contains(report.Receipt.Lines, l => l.Line.Contains("SETTLEMENT BANK CARD"));
            Assert.Contains(report.Receipt.Lines, l => l.Line.Contains("SETTLEMENT QR"));
            // An X report is expected to fail with EFTException on this plugin, while the Z report
            // above succeeds.
            await Assert.ThrowsAsync<EFTException>(() => eft.XReportAsync());
        }

        [Fact]
        public async Task ReprintAsksTheTerminalForTheLastReceipt()
        {
            // This test builds EAManagement itself because it needs eam for GetPrinterService. It
            // does not check the connection status first.
            Directory.CreateDirectory(Folder);
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            await eam.InitAsync();
            var eft = (IPED)eam.GetEFT();
            await eft.PurchaseAsync(Purchase(3.21m, "UP-8001"));
            // Deletes the receipt left by the purchase, so the assertion below can only pass on a
            // file written by the reprint.
            File.Delete(Folder + "\\receipt.txt");
            await ((IReprintLast)eam.GetPrinterService()).PrintAsync();
            Assert.Contains(File.ReadAllLines(Folder + "\\receipt.txt"), l => l.Contains("RMB 3.21"));
        }

        [Fact]
        public async Task ADeclinedSaleIsNotAuthorisedAndKeepsTheRequestedAmount()
        {
            var eft = (IPED)await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(20.51m, "UP-9001"));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            // A declined sale is also ResultCode.Error here, unlike the unknown-reference refund
            // below, which is Success and Declined.
            Assert.Equal(ResultCode.Error, response.ResultCode);
            // The amount is the requested one, so the response keeps the request's figure even
            // when the terminal refuses.
            Assert.Equal(20.51m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task ARefundOfAnUnknownReferenceIsASuccessfulCallNotAuthorised()
        {
            var eft = (IPED)await StartAsync();
            var refund = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "UP-9101", TenderType = TenderType.Debit, AmountBreakdown = Amount(1m),
                OriginalIds = new TransactionIdentification { EFTTransactionId = "999999999999", TransactionDateTime = DateTime.UtcNow.ToString() }
            });
            Assert.Equal(AuthorizationStatus.Declined, refund.AuthorizationStatus);
            // Success means the exchange with the terminal completed. AuthorizationStatus is what
            // carries the refusal.
            Assert.Equal(ResultCode.Success, refund.ResultCode);
            Assert.StartsWith("Y4: 原交易不存在", refund.EftMessage);
        }

        [Theory]
        [InlineData("1234567")]       // longer than the 6-digit trace number
        [InlineData("12345678QR")]    // still too long once the QR marker is trimmed
        public async Task AVoidIdLongerThanTheTraceNumberIsRejectedBeforeTheTerminal(string additionalId)
        {
            var eft = (IPED)await StartAsync();
            var e = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.VoidAsync(new VoidRequest
            {
                TransactionId = "UP-9201", TenderType = additionalId.EndsWith("QR") ? TenderType.QR : TenderType.Debit,
                AmountBreakdown = Amount(1m), OriginalIds = new TransactionIdentification { AdditionalId = additionalId }
            }));
            // The exception names OriginalAdditionalId, which tells the caller which request field
            // to correct.
            Assert.Equal(ParamName.OriginalAdditionalId, e.ParamName);
        }

        [Fact]
        public async Task AQrPurchaseWithoutItsCodeIsRejected()
        {
            var eft = (IPED)await StartAsync();
            // An empty string, not null, is needed here: through the Purchase helper, null would
            // make a card sale.
            var e = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(Purchase(1m, "UP-9301", "")));
            Assert.Equal(ParamName.QRCode, e.ParamName);
        }

        [Fact]
        public async Task AMessageErrorAtTheTerminalIsAFailedCallWithItsText()
        {
            // A zero amount is a message error at the terminal ("Y6"), which the plugin reports as
            // a failed call with the terminal's text.
            var eft = (IPED)await StartAsync();
            // 0.001 CNY is below one fen, the smallest unit.
            var response = await eft.PurchaseAsync(Purchase(0.001m, "UP-9401"));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.StartsWith("Y6: 报文错误", response.EftMessage);
        }
    }
}
