/*
 * Tests the terminal plugin that pairs with a code and then runs transactions, which are started
 * and polled, against a server started for each test instance on a free loopback port. StartAsync
 * writes address, port and a terminal id built from the port, runs InitAsync, and pairs with 1234
 * unless asked not to. Pairing must happen before any transaction. The tests cover pairing, a
 * purchase with tip, receipts and progress messages, a decline, a refund, voiding only the last
 * transaction, the last transaction after a void, the error without pairing, and report totals.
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
using MelveDex.Plugin.Dalmero.Weblink.Pax.Standard;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 014: the Dalmero WebLink plugin as the factory makes it, against the HTTPS WebLink stand-in:
    /// pairing gives the bearer token, a transaction is started and polled through its 206 status answers.
    /// </summary>
    public class DalmeroWeblinkTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        public Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            _ = new DalmeroWeblinkStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        private async Task<EAManagement> StartAsync(bool pair = true)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            Assert.True(settings.UpdateValue(SettingType.IPAddress, "127.0.0.1"));
            Assert.True(settings.UpdateValue(SettingType.MainPort, _port));
            // The terminal id is built from the port: port 50123 gives "T50123".
            Assert.True(settings.UpdateValue(SettingType.TerminalID, "T" + _port));
            await eam.InitAsync();
            if (pair)
                Assert.True(await eam.PairDeviceAsync("1234"));
            return eam;
        }

        private static PurchaseRequest Purchase(decimal amount, decimal tip = 0) => new PurchaseRequest
        {
            TransactionId = "T-" + amount,
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, TipAmount = tip, CurrencyCode = CurrencyCode.ISK }
        };

        [Fact]
        public async Task PairingGivesTheTokenAndAWrongCodeFails()
        {
            var eam = await StartAsync(pair: false);
            Assert.False(await eam.IsPairedAsync());
            // A wrong code returns false without throwing and leaves the device unpaired, so the
            // right code still works straight after.
            Assert.False(await eam.PairDeviceAsync("12"));
            Assert.True(await eam.PairDeviceAsync("1234"));
            Assert.True(await eam.IsPairedAsync());
        }

        [Fact]
        public async Task PurchaseIsPolledToAnApprovalWithTipAndReceipts()
        {
            var eam = await StartAsync();
            var eft = (IPED)eam.GetEFT();
            var progress = new List<string>();
            // ProgressUpdate passes each status message as a string, and this handler collects
            // them for the "Present card" check.
            eft.ProgressUpdate += progress.Add;
            var response = await eft.PurchaseAsync(Purchase(12.50m, tip: 2.50m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(2.50m, response.AmountBreakdown.TipAmount);
            Assert.Equal(CurrencyCode.ISK, response.AmountBreakdown.CurrencyCode);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.Contains("CARDHOLDER COPY"));
            Assert.Contains("Present card", progress);

            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            // The raw data is text that contains the transaction id.
            Assert.Contains(response.Ids.EFTTransactionId, await eft.GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task DeclinedSaleIsDeclined()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(10.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task RefundIsApproved()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.RefundAsync(new RefundRequest { TransactionId = "R-1", AmountBreakdown = new AmountBreakdown { TotalAmount = 4m, CurrencyCode = CurrencyCode.ISK } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
        }

        [Fact]
        public async Task OnlyTheLastTransactionCanBeVoided()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(30m));

            // The void names an id other than the last purchase, and is refused as an argument
            // error before any approval.
            await Assert.ThrowsAsync<EFTArgumentException>(() => eft.VoidAsync(new VoidRequest { OriginalIds = new TransactionIdentification { EFTTransactionId = "OTHER" } }));

            var voided = await eft.VoidAsync(new VoidRequest { OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId } });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            // The void request carried no amount, yet the response reports the purchase's 30.
            Assert.Equal(30m, voided.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task AfterAVoidTheLastTransactionIsTheVoid()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(20m));
            var voided = await eft.VoidAsync(new VoidRequest { OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId } });

            // After a void, the last transaction is the void, not the purchase it reversed.
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(voided.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(TransactionType.Void, last.TransactionType);
        }

        [Fact]
        public async Task TransactionsWithoutPairingNeedPairing()
        {
            var eft = (IPED)(await StartAsync(pair: false)).GetEFT();
            // Without pairing, InitAsync still completes, but the purchase throws
            // DevicePairingNeeded.
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(Purchase(5m)));
            Assert.Equal(EAException.EAErrorCode.DevicePairingNeeded, error.ErrorCode);
        }

        [Fact]
        public async Task ReportsTotalTheTerminalsSales()
        {
            var eft = (await StartAsync()).GetEFT();
            await ((IPED)eft).PurchaseAsync(Purchase(7m));
            var x = await ((IReport)eft).XReportAsync();
            Assert.Equal(ReceiptType.XReport, x.Receipt.ReceiptType);
            // The line gives the sales count, then the total with a dot decimal: one sale of 7 is
            // "SALES 1 7.00".
            Assert.Contains(x.Receipt.Lines, l => l.Line == "SALES 1 7.00");
            var z = await ((IReport)eft).ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            // After the Z report, the next X report starts again at "SALES 0 0.00".
            Assert.Contains((await ((IReport)eft).XReportAsync()).Receipt.Lines, l => l.Line == "SALES 0 0.00");
        }
    }
}
