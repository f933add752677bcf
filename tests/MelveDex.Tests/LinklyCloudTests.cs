/*
 * Tests the Linkly Cloud plugin over HTTP against a local server that serves the auth and
 * transaction URLs on one port. xUnit runs InitializeAsync before each test on a fresh instance:
 * it starts the server, points both endpoints at it, stores the credentials and takes the EFT
 * interface. Most tests pair with a six-digit code first. They then check how purchases, refunds,
 * reports and reprints are mapped, including tip, cashback, declines and auth codes. Two tests
 * restart the server partway through so the token held by the plugin is no longer known. They
 * check the failure that follows and the recovery on the next call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Linkly.Cloud;
using Newtonsoft.Json.Linq;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The Linkly Cloud plugin (051) through EAManagement → GetEFT against its stand-in, which
    /// serves both the auth and the transaction base URLs.
    /// </summary>
    public class LinklyCloudTests : IAsyncLifetime
    {
        /// <summary>
        /// These fields are not readonly because the restart tests replace the server and its token
        /// source.
        /// </summary>
        private CancellationTokenSource _stop = new CancellationTokenSource();
        private Task _standIn;
        private int _port;
        private EAManagement _eam;
        private IPED _eft;

        public async Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            _standIn = new LinklyCloudStandIn().RunAsync(_port, _stop.Token);
            _eam = new EAManagement("linkly-test-" + Guid.NewGuid().ToString("N"));
            var settings = _eam.GetSettingsService();
            // HttpEndpoint takes the auth base URL and Endpoint takes the transaction base URL.
            // Both point at the same local port.
            settings.UpdateValue(SettingType.HttpEndpoint, $"http://127.0.0.1:{_port}/auth/v1/");
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{_port}/rest/v1/");
            settings.UpdateValue(SettingType.UserName, "merchant-user");
            settings.UpdateValue(SettingType.Password, "secret-pass");
            await _eam.InitAsync();
            _eft = (IPED)_eam.GetEFT();
        }

        public async Task DisposeAsync()
        {
            _stop.Cancel();
            // Awaiting a cancelled server can throw, so any error is swallowed to keep teardown
            // from failing the test.
            try { await _standIn; } catch { }
        }

        /// <summary>
        /// Every test that needs a paired plugin uses this same code.
        /// </summary>
        private Task<bool> PairAsync() => _eam.PairDeviceAsync("123456");

        private static PurchaseRequest Purchase(string id, decimal amount, decimal cashback = 0) => new PurchaseRequest
        {
            TransactionId = id,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CashbackAmount = cashback, CurrencyCode = CurrencyCode.AUD },
        };

        [Fact]
        public async Task Pairing_WithACode_GivesASecret()
        {
            Assert.False(await _eam.IsPairedAsync());
            Assert.True(await PairAsync());
            Assert.True(await _eam.IsPairedAsync());
            // A code with letters is refused with EAException, even after an earlier pairing
            // succeeded.
            await Assert.ThrowsAsync<EAException>(() => _eam.PairDeviceAsync("12ab"));
        }

        [Fact]
        public async Task Purchase_Unpaired_NeedsPairing()
        {
            // Without pairing, the purchase throws before any transaction result comes back.
            var ex = await Assert.ThrowsAsync<EAException>(() => _eft.PurchaseAsync(Purchase("L0", 1m)));
            Assert.Equal(EAException.EAErrorCode.DevicePairingNeeded, ex.ErrorCode);
        }

        [Fact]
        public async Task Purchase_WithCashback_IsApprovedAndMapped()
        {
            await PairAsync();
            // The 30 total includes the 10 cashback, and both values come back unchanged.
            // AdditionalId holds a JSON object whose Catid is read here, and each receipt ends
            // with its copy line.
            var response = await _eft.PurchaseAsync(Purchase("L1", 30m, 10m));

            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("00 APPROVED", response.EftMessage);
            Assert.Equal(30m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(10m, response.AmountBreakdown.CashbackAmount);
            Assert.Equal(CurrencyCode.AUD, response.AmountBreakdown.CurrencyCode);
            Assert.Equal("L1", response.Ids.TransactionId);
            Assert.Equal(12, response.Ids.EFTTransactionId.Length);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal("12345678", (string)JObject.Parse(response.Ids.AdditionalId)["Catid"]);
            Assert.Equal("CUSTOMER COPY", response.CustomerReceipt.Lines.Last().Line);
            Assert.Equal("MERCHANT COPY", response.MerchantReceipt.Lines.Last().Line);
        }

        [Fact]
        public async Task Purchase_AuthCodeWithLeadingZerosAndLetters_IsRead()
        {
            await PairAsync();
            var response = await _eft.PurchaseAsync(Purchase("L1A", 3m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            // The auth code is checked in the raw JSON, so the leading zeros and letters must be
            // kept as a string.
            Assert.Contains("\"AuthCode\":\"001EEF\"", await _eft.GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task Purchase_TipOnTerminal_IsAddedToTheTotal()
        {
            await PairAsync();
            // TipOption is changed after init and still takes effect on the next purchase. The
            // terminal adds a tip of 2 to the 20 purchase, so the total becomes 22.
            _eam.GetSettingsService().UpdateValue(SettingType.TipOption, true);
            var response = await _eft.PurchaseAsync(Purchase("L2", 20m));
            Assert.Equal(2m, response.AmountBreakdown.TipAmount);
            Assert.Equal(22m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Purchase_Declined_IsAnError()
        {
            await PairAsync();
            // For this plugin, a decline gives ResultCode Error, not Success.
            var response = await _eft.PurchaseAsync(Purchase("L3", 5.13m));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Purchase_AcceptedFirst_IsRecoveredFromTheSession()
        {
            await PairAsync();
            // Per the test's name, at 8.77 the answer is recovered from the session rather than
            // read from the first reply. The check is that it is still approved with the full
            // total.
            var response = await _eft.PurchaseAsync(Purchase("L4", 8.77m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(8.77m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Refund_OfThePurchase()
        {
            await PairAsync();
            var sale = await _eft.PurchaseAsync(Purchase("L5", 15m));
            // The refund names the sale through OriginalIds. The void that follows is refused with
            // EFTException.
            var refund = await _eft.RefundAsync(new RefundRequest
            {
                TransactionId = "L5R",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.AUD },
                OriginalIds = sale.Ids,
            });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            await Assert.ThrowsAsync<EFTException>(() => _eft.VoidAsync(new VoidRequest { OriginalIds = sale.Ids }));
        }

        [Fact]
        public async Task LastTransaction_And_Raw_FromTheLastSession()
        {
            await PairAsync();
            await _eft.PurchaseAsync(Purchase("L6", 9m));
            var ped = _eft;
            var last = await ped.GetLastTransactionAsync();
            Assert.Equal("L6", last.Ids.TransactionId);
            Assert.Equal(9m, last.AmountBreakdown.TotalAmount);
            // The raw data is the reply's JSON, which carries the request's reference as TxnRef.
            Assert.Contains("\"TxnRef\":\"L6\"", await ped.GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task Reports_PreSettlementTotals_SettlementCloses()
        {
            await PairAsync();
            var report = (IReport)_eft;
            // A settlement first clears any earlier totals, so the X report counts only the two
            // purchases below: 2 purchases worth 12.50.
            await report.ZReportAsync();
            await _eft.PurchaseAsync(Purchase("L7", 10m));
            await _eft.PurchaseAsync(Purchase("L8", 2.5m));

            var x = await report.XReportAsync();
            // Replace turns each pair of spaces into one, so padding of two spaces becomes one.
            // Longer runs of spaces would still not match.
            Assert.Contains("PURCHASES 2 12.50", string.Concat(x.Receipt.Lines.Select(l => l.Line)).Replace("  ", " "));
            var z = await report.ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            // After the settlement, the purchase count starts again at 0.
            Assert.Contains("PURCHASES 0", string.Concat((await report.XReportAsync()).Receipt.Lines.Select(l => l.Line)));
        }

        [Fact]
        public async Task Reprint_Last_And_ByReference_UnknownReferenceFails()
        {
            await PairAsync();
            var sale = await _eft.PurchaseAsync(Purchase("L9", 4m));
            var printer = _eam.GetPrinterService();
            await ((IReprintLast)printer).PrintAsync();
            await ((IReprintReceipt)printer).PrintAsync(sale.Ids);
            // Reprinting a reference the terminal does not know fails with PrintingError.
            var ex = await Assert.ThrowsAsync<EAException>(() => ((IReprintReceipt)printer).PrintAsync(new TransactionIdentification { TransactionId = "nope" }));
            Assert.Equal(EAException.EAErrorCode.PrintingError, ex.ErrorCode);
        }

        [Fact]
        public async Task StaleToken_401_FailsOnce_ThenANewTokenIsTaken()
        {
            await PairAsync();
            await _eft.PurchaseAsync(Purchase("L10", 1m));
            // A restarted service no longer knows the token it issued.
            _stop.Cancel();
            try { await _standIn; } catch { }
            // A cancelled token source cannot be reused, so the restarted server gets a new one.
            _stop = new CancellationTokenSource();
            _standIn = new LinklyCloudStandIn().RunAsync(_port, _stop.Token);

            // The first call after the restart fails as TerminalOffline with the 401 message. The
            // next call succeeds, which shows a new token was fetched after the failure.
            var failed = await _eft.PurchaseAsync(Purchase("L11", 1m));
            Assert.Equal(ResultCode.Error, failed.ResultCode);
            Assert.Equal(AuthorizationStatus.TerminalOffline, failed.AuthorizationStatus);
            Assert.Equal("Unauthorized. Please try again.", failed.EftMessage);

            var retried = await _eft.PurchaseAsync(Purchase("L12", 1m));
            Assert.Equal(AuthorizationStatus.Approved, retried.AuthorizationStatus);
        }

        /// <summary>
        /// Records each log line as its level and message, so a test can search the lines for a
        /// warning.
        /// </summary>
        private class TestLog : ILogService
        {
            /// <summary>
            /// The queue lets log calls from any thread add lines while the test reads them.
            /// </summary>
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Lines = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public void Log(DateTime timeStamp, LoggingLevel logLevel, string message) => Lines.Enqueue($"{logLevel}: {message}");
        }

        [Fact]
        public async Task Refund_ReplyWithoutATransactionType_IsValidatedAsARefund()
        {
            await PairAsync();
            await _eft.PurchaseAsync(Purchase("L13", 1m));
            // A restarted service answers 401 to the old token; that reply carries no transaction type.
            _stop.Cancel();
            try { await _standIn; } catch { }
            _stop = new CancellationTokenSource();
            _standIn = new LinklyCloudStandIn().RunAsync(_port, _stop.Token);
            var log = new TestLog();
            _eam.SetLogService(log);

            // The refund has no OriginalIds, and after the restart its reply is the 401 without a
            // transaction type. The result must still be typed Refund, and no mismatch warning may
            // be logged.
            var refund = await _eft.RefundAsync(new RefundRequest
            {
                TransactionId = "L13R",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 1m, CurrencyCode = CurrencyCode.AUD },
            });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.DoesNotContain(log.Lines, l => l.Contains("TransactionType is not Refund"));
        }
    }
}
