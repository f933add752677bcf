/*
 * Tests the Viva Cyprus plugin through the EAManagement factory against a VivaCYStandIn server,
 * which speaks length-prefixed ECR messages over TCP. xUnit calls InitializeAsync before each
 * test: it starts the server on a free port, points the settings at it, and keeps the IEFT from
 * GetEFT. DisposeAsync runs after each test and stops the server. Each test casts that IEFT to
 * IPED, IReport or ISession and checks mapped statuses, card details, ids, batch reports and
 * progress texts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.VivaCY;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 057: the Viva (Cyprus) plugin as the factory makes it, against the Viva stand-in
    /// (length-prefixed ECR messages over TCP, acknowledgement then result).
    /// </summary>
    public class VivaCYTests : IAsyncLifetime
    {
        /// <summary>
        /// Its token is passed to the server, and the token source is cancelled in DisposeAsync.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private EAManagement _eam;
        private IEFT _eft;

        /// <summary>
        /// Runs before every test, so each test gets a fresh server and EAManagement.
        /// </summary>
        public async Task InitializeAsync()
        {
            var port = StandInPorts.Free();
            _ = new VivaCYStandIn().RunAsync(port, _cts.Token);

            _eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = _eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            await _eam.InitAsync();
            // GetEFT is called only after InitAsync has finished.
            _eft = _eam.GetEFT();
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// EUR is the default currency. The refusal theory shows that a USD purchase is refused
        /// with a message.
        /// </summary>
        private static AmountBreakdown Amount(decimal total, CurrencyCode currency = CurrencyCode.EUR) => new AmountBreakdown { TotalAmount = total, CurrencyCode = currency };

        /// <summary>
        /// The random "T" id lets the tests tie a reply to its own request: the EFT transaction id
        /// is built from it, as in "VW000001-T123".
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, CurrencyCode currency = CurrencyCode.EUR) =>
            new PurchaseRequest { TransactionId = "T" + new Random().Next(1000000), MerchantOrderId = "order-1", AmountBreakdown = Amount(total, currency) };

        [Fact]
        public async Task PurchaseIsApproved()
        {
            var request = Purchase(12.34m);
            var response = await ((IPED)_eft).PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal("476173******0119", response.CardDetails.CardNumber);
            Assert.Equal("VW000001-" + request.TransactionId, response.Ids.EFTTransactionId);
            Assert.Equal("001", response.Ids.BatchNumber);
        }

        [Fact]
        public async Task ForeignCardPurchaseShowsTheCurrencyConversion()
        {
            var progress = new List<string>();
            ((IPED)_eft).ProgressUpdate += progress.Add;
            // The server answers this amount with a foreign-card reply. The conversion text
            // reaches the caller only as a progress update, which must be subscribed before the
            // purchase.
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(600));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("MASTERCARD", response.CardDetails.CardIssuer);
            Assert.Contains(progress, m => m.Contains("DCC Dynamic Currency Conversion") && m.Contains("600 EUR = 651 840"));
        }

        [Fact]
        public async Task RefundAndVoidGoAsRefunds()
        {
            var refund = await ((IPED)_eft).RefundAsync(new RefundRequest { TransactionId = "R1", MerchantOrderId = "o", AmountBreakdown = Amount(5) });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);

            // A void needs an amount and OriginalIds here, and it is reported as a Refund of that
            // amount (7), not as a Void.
            var voided = await ((IPED)_eft).VoidAsync(new VoidRequest { TransactionId = "V1", MerchantOrderId = "o", AmountBreakdown = Amount(7), OriginalIds = new TransactionIdentification { EFTTransactionId = "x" } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, voided.TransactionType);
            Assert.Equal(7, voided.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task LastTransactionIsRecalledByItsStoredType()
        {
            var request = Purchase(9.90m);
            var sale = await ((IPED)_eft).PurchaseAsync(request);
            var last = await ((IPED)_eft).GetLastTransactionAsync();
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(request.TransactionId, last.Ids.TransactionId);
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            // The raw data returned is the stored terminal reply, so it contains the sale's EFT
            // transaction id.
            Assert.Contains(sale.Ids.EFTTransactionId, await ((IPED)_eft).GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task ReportsOfTheBatch()
        {
            // An empty batch has no report.
            var empty = await Assert.ThrowsAsync<EFTException>(() => ((IReport)_eft).XReportAsync());
            Assert.Equal(EFTException.EFTErrorCode.UnableToProcessRequest, empty.ErrorCode);

            await ((IPED)_eft).PurchaseAsync(Purchase(3));
            // Worked line: one sale of 3.00 EUR is 300 minor units, with zero refunds, in batch
            // 001.
            var x = (await ((IReport)_eft).XReportAsync()).Receipt;
            Assert.Equal(ReceiptType.XReport, x.ReceiptType);
            // The batch totals (sales count and sum, refunds count and sum, batch) reach the receipt.
            Assert.Equal("1:300:0:0:001", Assert.Single(x.Lines).Line);
            var z = (await ((IReport)_eft).ZReportAsync()).Receipt;
            Assert.Equal(ReceiptType.ZReport, z.ReceiptType);
            // The Z report gives the same totals as the X report, because no further sale happened
            // in between.
            Assert.Equal("1:300:0:0:001", Assert.Single(z.Lines).Line);
            // The Z report closed the batch.
            await Assert.ThrowsAsync<EFTException>(() => ((IReport)_eft).ZReportAsync());
        }

        [Fact]
        public async Task SessionsAreReachedThroughISession()
        {
            // ISession is reached by casting the IEFT object, not through a separate service.
            var session = Assert.IsAssignableFrom<ISession>(_eft);
            Assert.Equal(SessionResponse.Success, await session.StartSessionAsync("T1"));
            Assert.Equal(SessionResponse.Success, await session.FinishSessionAsync());
        }

        [Theory]
        [InlineData(20.51, CurrencyCode.EUR, AuthorizationStatus.Declined, ResultCode.Success, "")]
        [InlineData(20.00, CurrencyCode.USD, AuthorizationStatus.Declined, ResultCode.Error, "Currency USD is not valid.")]
        public async Task RefusalsAreMapped(decimal amount, CurrencyCode currency, AuthorizationStatus status, ResultCode resultCode, string message)
        {
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(amount, currency));
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(resultCode, response.ResultCode);
            Assert.Equal(message, response.EftMessage);
            // The requested amount is echoed back even when the purchase is refused, in both the
            // decline case and the currency error case.
            Assert.Equal(amount, response.AmountBreakdown.TotalAmount);
        }
    }
}
