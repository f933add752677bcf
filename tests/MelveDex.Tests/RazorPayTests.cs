/*
 * Drives the RazorPay plugin end to end over loopback HTTP. Each test instance starts a
 * RazorPayStandIn service on a free port, writes both endpoint URLs and the other settings into a
 * fresh EAManagement, runs InitAsync and then takes the IEFT it builds. Tests cast that IEFT to
 * IPED, IReport or ICancel to reach purchase, refund, void, last-transaction, report and cancel
 * calls, and check the mapped statuses, ids and receipt lines. xUnit makes a new instance per
 * test, so each test gets its own service, port and cancellation source, and DisposeAsync cancels
 * the token that ends the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.RazorPay;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 059: the RazorPay plugin as the factory makes it, against the RazorPay stand-in
    /// (push-to-pay JSON over HTTP, status polling, receipts and shift summary).
    /// </summary>
    public class RazorPayTests : IAsyncLifetime
    {
        /// <summary>
        /// Shared with the background service started in InitializeAsync; cancelling it in
        /// DisposeAsync is what stops that service.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private EAManagement _eam;
        private IEFT _eft;

        public async Task InitializeAsync()
        {
            // Both endpoint URLs below are built from this one port, so the plugin's two base
            // addresses reach the same service.
            var port = StandInPorts.Free();
            // The returned task is discarded, so the service keeps running in the background until
            // _cts is cancelled, and InitializeAsync does not wait for it to start listening.
            _ = new RazorPayStandIn().RunAsync(port, _cts.Token);

            // A fresh GUID in "N" format (32 hex digits, no dashes) names the EAManagement, so no
            // two test instances share a name.
            _eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = _eam.GetSettingsService();
            // All settings are written before InitAsync; later tests change PaymentMode and
            // TerminalID on the same settings service after init and expect the next call to see
            // the new value.
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{port}/api/3.0/p2padapter/");
            settings.UpdateValue(SettingType.HttpEndpoint, $"http://127.0.0.1:{port}/api/2.0/");
            settings.UpdateValue(SettingType.ApiKey, "test-app-key");
            settings.UpdateValue(SettingType.UserName, "9999000011");
            settings.UpdateValue(SettingType.TerminalID, "EZE0001");
            settings.UpdateValue(SettingType.DelayValue, 0);
            settings.UpdateValue(SettingType.TimeoutValue, 5);
            await _eam.InitAsync();
            _eft = _eam.GetEFT();
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Takes the first 12 hex digits of a new GUID as the transaction id, so each purchase has
        /// its own id that the test can match against response.Ids.TransactionId; the currency is
        /// always INR.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.INR }
        };

        [Fact]
        public async Task CardPurchaseIsApprovedWithReceipts()
        {
            var request = Purchase(250);
            // The amount of 250 must come back unchanged, and the card number must be masked so
            // that only its first six digits show.
            var response = await ((IPED)_eft).PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(TenderType.Debit, response.TenderType);
            Assert.Equal(250, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.INR, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            Assert.StartsWith("4111-11XX-XXXX-", response.CardDetails.CardNumber);
            // Both receipt copies are recognised by one marker line each, not by their full
            // layout.
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("CUSTOMER COPY"));
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line.Contains("MERCHANT COPY"));
        }

        [Fact]
        public async Task UpiPurchaseIsAQrTender()
        {
            // Set after InitAsync, so the purchase must pick up UPI from settings at call time; it
            // then changes the tender from Debit to QR and the receipt wording.
            _eam.GetSettingsService().UpdateValue(SettingType.PaymentMode, "UPI");
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(99));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TenderType.QR, response.TenderType);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("PAID BY UPI"));
        }

        [Fact]
        public async Task ReferencedRefundAndVoid()
        {
            var eft = (IPED)_eft;
            var sale = await eft.PurchaseAsync(Purchase(300));
            // The refund of 100 refers to the 300 sale through sale.Ids, which leaves 200 that can
            // still be refunded.
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "r1", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 100, CurrencyCode = CurrencyCode.INR } });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal("REFUNDED", refund.EftMessage);
            Assert.Equal(100, refund.AmountBreakdown.TotalAmount);

            // More than is left, or a void after a refund, is refused by the service.
            var over = await Assert.ThrowsAsync<EFTException>(() => eft.RefundAsync(new RefundRequest { TransactionId = "r2", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 201, CurrencyCode = CurrencyCode.INR } }));
            Assert.Equal(EFTException.EFTErrorCode.UnexpectedResultReceived, over.ErrorCode);
            await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest { TransactionId = "v0", OriginalIds = sale.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 300, CurrencyCode = CurrencyCode.INR } }));

            // A separate sale with no refund against it is needed to show a void that succeeds.
            var other = await eft.PurchaseAsync(Purchase(40));
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "v1", OriginalIds = other.Ids, AmountBreakdown = new AmountBreakdown { TotalAmount = 40, CurrencyCode = CurrencyCode.INR } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal("VOIDED", voided.EftMessage);
        }

        [Fact]
        public async Task LastTransactionComesFromTheSavedReference()
        {
            var request = Purchase(75);
            var sale = await ((IPED)_eft).PurchaseAsync(request);
            // Takes no argument, so the answer must come from what the plugin kept after the
            // purchase just made; the raw data must also contain the service's transaction id.
            var last = await ((IPED)_eft).GetLastTransactionAsync();
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(request.TransactionId, last.Ids.TransactionId);
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Contains(sale.Ids.EFTTransactionId, await ((IPED)_eft).GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task ZReportSumsTheShiftAndXReportIsNotOffered()
        {
            // Sales of 120 and 30 make a shift total of 150 over a count of 2, which the SALE and
            // GrandTotal lines are matched against; PaymentMode is CARD because this instance
            // never set UPI.
            await ((IPED)_eft).PurchaseAsync(Purchase(120));
            await ((IPED)_eft).PurchaseAsync(Purchase(30));
            var report = await ((IReport)_eft).ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, report.Receipt.ReceiptType);
            Assert.Contains(report.Receipt.Lines, l => l.Line.StartsWith("PaymentMode:CARD"));
            Assert.Contains(report.Receipt.Lines, l => l.Line.StartsWith("SALE") && l.Line.Contains(" 2 ") && l.Line.Contains("150"));
            Assert.Contains(report.Receipt.Lines, l => l.Line.StartsWith("GrandTotal: 150"));
            // The X report is refused with NotSupported instead of returning an empty report.
            var x = await Assert.ThrowsAsync<EFTException>(() => ((IReport)_eft).XReportAsync());
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, x.ErrorCode);
        }

        [Fact]
        public async Task CancelReachesTheDeviceTheCustomerIsAt()
        {
            // The handler may be raised off the test thread, so the list is locked both when
            // adding and when asserting.
            var progress = new List<string>();
            // Completed by the first progress message, which is taken to mean the payment has been
            // pushed; TrySetResult ignores every later message.
            var pushed = new TaskCompletionSource<bool>();
            ((IPED)_eft).ProgressUpdate += m => { lock (progress) progress.Add(m); pushed.TrySetResult(true); };
            // Not awaited yet, so the purchase is still in flight when CancelAsync is sent.
            var purchase = ((IPED)_eft).PurchaseAsync(Purchase(60));
            await pushed.Task;
            await ((ICancel)_eft).CancelAsync();
            var response = await purchase;
            // A cancelled payment is a completed call with status Cancelled and
            // ResultCode.Success, not an exception; the progress messages must include the offline
            // notice.
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            lock (progress) Assert.Contains("Payment terminal is offline", progress);
        }

        [Theory]
        [InlineData(10.51, AuthorizationStatus.Declined)]
        [InlineData(10.50, AuthorizationStatus.Approved)]
        public async Task IssuerAnswerIsMapped(decimal amount, AuthorizationStatus expected)
        {
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(amount));
            Assert.Equal(expected, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
        }

        [Fact]
        public async Task PushToAnUnknownDeviceIsRefused()
        {
            // A terminal id of a single space makes the push fail, and this comes back as an
            // EAException with CouldNotConnectWithHostThroughTerminal, not as an EFTException.
            _eam.GetSettingsService().UpdateValue(SettingType.TerminalID, " ");
            var e = await Assert.ThrowsAsync<EAException>(() => ((IPED)_eft).PurchaseAsync(Purchase(10)));
            Assert.Equal(EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal, e.ErrorCode);
        }
    }
}
