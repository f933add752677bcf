/*
 * Exercises the MELVITO plugin over HTTP against a MelvitoStandIn server. xUnit starts the server
 * before each test through IAsyncLifetime and stops it afterwards. NewEftAsync points a new
 * EAManagement at the server's /v1 address, initialises it and returns the EFT. Tests cast that
 * EFT to IPED, IGetTransaction or IReport as each call needs. The server keeps transactions and
 * report totals between calls within a test, so last-transaction lookups, reports and duplicate
 * ids depend on earlier calls in the same test.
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
using MelveDex.Plugin.MELVITO;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 060: the MELVITO plugin as the factory makes it, against the terminal agent stand-in over HTTP.
    /// </summary>
    public class MelvitoTests : IAsyncLifetime
    {
        /// <summary>
        /// Cancelled in DisposeAsync to stop the server after each test.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Not readonly, because it is assigned in InitializeAsync rather than in the constructor.
        /// </summary>
        private int _port;

        public Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            // The server task is discarded, not awaited, so setup finishes at once while the
            // server keeps listening until _cts is cancelled.
            _ = new MelvitoStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        private async Task<IEFT> NewEftAsync()
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            // Asserting each UpdateValue result makes a rejected setting fail here, instead of
            // showing up later as a transaction error.
            Assert.True(settings.UpdateValue(SettingType.HostAddress, $"http://127.0.0.1:{_port}/v1"));
            Assert.True(settings.UpdateValue(SettingType.TimeoutValue, 5));
            await eam.InitAsync();
            return eam.GetEFT();
        }

        /// <summary>
        /// TransactionId is the first 12 hex characters of a new GUID, so every call gets a fresh
        /// id. Tender defaults to Unknown, which the first purchase test expects to come back as
        /// Credit.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, TenderType tender = TenderType.Unknown) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            TenderType = tender,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.AUD }
        };

        [Fact]
        public async Task Purchase_IsApprovedWithAmountCardAndReceipts()
        {
            var eft = (IPED)await NewEftAsync();
            var request = Purchase(12.34m);
            request.AmountBreakdown.TipAmount = 1.50m;
            request.AmountBreakdown.SurchargeAmount = 0.50m;

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(1.50m, response.AmountBreakdown.TipAmount);
            Assert.Equal(0.50m, response.AmountBreakdown.SurchargeAmount);
            // EFTTransactionId echoes the caller's TransactionId, and AdditionalId names the
            // service the plugin used, here "purchase".
            Assert.Equal(request.TransactionId, response.Ids.EFTTransactionId);
            Assert.Equal("purchase", response.Ids.AdditionalId);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Equal(EFTVerificationMethod.CTL, response.VerificationMethod);
            // The expected 12.84 is the 12.34 total plus the 0.50 surcharge, without the 1.50 tip.
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line.Contains("AMOUNT AUD 12.84"));
        }

        [Fact]
        public async Task MotoPurchase_GoesToTheMotoService()
        {
            var eft = (IPED)await NewEftAsync();

            // MOTO tender sends the purchase to the moto service, which shows in AdditionalId
            // "moto" and in card-not-present verification.
            var response = await eft.PurchaseAsync(Purchase(80m, TenderType.MOTO));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("moto", response.Ids.AdditionalId);
            Assert.Equal(EFTVerificationMethod.CNP, response.VerificationMethod);
        }

        [Fact]
        public async Task Refund_TakesTheRefundAmount()
        {
            var eft = (IPED)await NewEftAsync();

            var response = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "R" + Guid.NewGuid().ToString("N").Substring(0, 10),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 7.5m, CurrencyCode = CurrencyCode.AUD }
            });

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal(7.5m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task LastTransaction_ReadsBackTheLastService()
        {
            var eft = await NewEftAsync();
            var purchase = await ((IPED)eft).PurchaseAsync(Purchase(20m, TenderType.MOTO));

            // The last transaction read back still says "moto", so it records which service
            // handled the purchase, not only the amount.
            var last = await ((IPED)eft).GetLastTransactionAsync();
            var raw = await ((IPED)eft).GetLastRawTransactionDataAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(20m, last.AmountBreakdown.TotalAmount);
            Assert.Equal("moto", last.Ids.AdditionalId);
            Assert.Contains(purchase.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task GetTransaction_FindsItByIdAndService()
        {
            var eft = await NewEftAsync();
            var purchase = await ((IPED)eft).PurchaseAsync(Purchase(33m));
            // This refund becomes the newest transaction, so the lookup below has to find the
            // purchase by its Ids rather than by recency.
            await ((IPED)eft).RefundAsync(new RefundRequest
            {
                TransactionId = "R" + Guid.NewGuid().ToString("N").Substring(0, 10),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 1m, CurrencyCode = CurrencyCode.AUD }
            });

            var found = await ((IGetTransaction)eft).GetTransactionAsync(purchase.Ids);
            var raw = await ((IGetTransaction)eft).GetRawTransactionAsync(purchase.Ids);

            Assert.Equal(33m, found.AmountBreakdown.TotalAmount);
            Assert.Equal(TransactionType.Purchase, found.TransactionType);
            Assert.Contains(purchase.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task Reports_XShowsTheTotalsAndZClosesThePeriod()
        {
            var eft = await NewEftAsync();
            await ((IPED)eft).PurchaseAsync(Purchase(10m));
            await ((IPED)eft).PurchaseAsync(Purchase(5m));

            var x = await ((IReport)eft).XReportAsync();
            var z = await ((IReport)eft).ZReportAsync();
            var after = await ((IReport)eft).XReportAsync();

            // X and Z both show 2 purchases totalling 15.00 (10 + 5). The X report after Z shows
            // zero, so Z clears the totals and X leaves them.
            Assert.Contains(x.Receipt.Lines, l => l.Line.Contains("PURCHASES 2 15.00"));
            Assert.Contains(z.Receipt.Lines, l => l.Line.Contains("PURCHASES 2 15.00"));
            Assert.Contains(after.Receipt.Lines, l => l.Line.Contains("PURCHASES 0 0.00"));
        }

        [Theory]
        [InlineData(12.51, AuthorizationStatus.Declined, "")]
        [InlineData(12.11, AuthorizationStatus.Cancelled, "Cancel - Success")]
        public async Task HostCode_SetsTheAuthorizationStatus(double amount, AuthorizationStatus expected, string message)
        {
            var eft = (IPED)await NewEftAsync();

            var response = await eft.PurchaseAsync(Purchase((decimal)amount));

            // Both outcomes come back as a response with ResultCode.Error, not an exception; only
            // the status and message tell them apart.
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal(expected, response.AuthorizationStatus);
            Assert.Equal(message, response.EftMessage);
        }

        [Fact]
        public async Task RefusedRequest_ThrowsWithTheHostText()
        {
            var eft = (IPED)await NewEftAsync();
            var request = Purchase(4m);
            await eft.PurchaseAsync(request);

            // Sending the same request again repeats its TransactionId. The server refuses it, and
            // the plugin throws with the host's text in the exception message.
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(request));

            Assert.Contains("posRefId already used", error.Message);
        }

        [Fact]
        public async Task LastTransaction_WithNothingStored_IsDataMissing()
        {
            var eft = (IPED)await NewEftAsync();

            // A fresh server has nothing stored, and the plugin reports this as DataMissing rather
            // than returning an empty response.
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.GetLastTransactionAsync());

            Assert.Equal(EFTException.EFTErrorCode.DataMissing, error.ErrorCode);
        }

        [Fact]
        public async Task Void_IsNotSupported()
        {
            var eft = (IPED)await NewEftAsync();

            // An empty VoidRequest is enough: NotSupported is expected, not a validation error
            // about missing fields.
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest()));

            Assert.Equal(EFTException.EFTErrorCode.NotSupported, error.ErrorCode);
        }
    }
}
