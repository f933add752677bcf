/*
 * Drives the EFTPOS NZ plugin, built by EAManagement, against a terminal server on a local TCP
 * port. The tests cover purchases with cashback, cash only, declines, refunds and voids, signature
 * checks, the last transaction, cancel, reused references and the Z report. Each test gets a fresh
 * instance, port and server through InitializeAsync, and DisposeAsync cancels the server's token.
 * NewPluginAsync writes the settings and initializes. A test then takes the IEFT and casts it to
 * IPED, IVerification, ICancel or IReport as each call needs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.EFTPosNZ;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 020: the EFTPOS NZ plugin as the factory makes it, against the EFTPOS NZ terminal stand-in over TCP
    /// (STX/ETX/LRC frames, ACK/NAK, POL before every job).
    /// </summary>
    public class EftposNzTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        public Task InitializeAsync()
        {
            // The port from AdyenCloudTests.FreePort is used both for the server here and, through
            // _port, for the MainPort setting.
            _port = AdyenCloudTests.FreePort();
            _ = new EftposNzStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// UpdateValue results are not asserted in this helper. No serial number is set, and the
        /// timeout is 3.
        /// </summary>
        private async Task<EAManagement> NewPluginAsync()
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, _port);
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// Cashback defaults to 0, so only the cashback tests pass it. All amounts are in NZD.
        /// </summary>
        private static PurchaseRequest Purchase(string id, decimal amount, decimal cashback = 0) => new PurchaseRequest
        {
            TransactionId = id,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CashbackAmount = cashback, CurrencyCode = CurrencyCode.NZD }
        };

        [Fact]
        public async Task Purchase_WithCashback_IsApproved()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var progress = new List<string>();
            // The list gathers every progress message, so the test can check afterwards that the
            // terminal's PRESENT CARD prompt was among them.
            eft.ProgressUpdate += progress.Add;
            var response = await eft.PurchaseAsync(Purchase("100001", 50m, 20m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(20m, response.AmountBreakdown.CashbackAmount);
            // The card number comes back masked, with only its first four and last four digits
            // shown.
            Assert.Equal("4987********1234", response.CardDetails.CardNumber);
            Assert.Contains("PRESENT CARD", progress);
        }

        [Fact]
        public async Task CashOnly_IsApprovedAsCashback()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            // Total and cashback are both 20, so the whole amount is cash. The reply is still
            // Approved and keeps the 20 as cashback, with the issuer reported as VISA.
            var response = await eft.PurchaseAsync(Purchase("100003", 20m, 20m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(20m, response.AmountBreakdown.CashbackAmount);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
        }

        [Fact]
        public async Task Purchase_DeclinedByTheTerminal_IsDeclined()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            // The test expects the terminal to decline 10.51, and the decline is a status, not an
            // exception.
            var response = await eft.PurchaseAsync(Purchase("100002", 10.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Refund_AndVoidAsRefund_AreApproved()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var refund = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "200001",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 8m, CurrencyCode = CurrencyCode.NZD }
            });
            // This void carries no OriginalIds and comes back typed as a Refund, which the
            // assertion on voided.TransactionType checks.
            var voided = await eft.VoidAsync(new VoidRequest
            {
                TransactionId = "200002",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 3m, CurrencyCode = CurrencyCode.NZD }
            });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
        }

        [Theory]
        [InlineData(true, AuthorizationStatus.Approved)]
        [InlineData(false, AuthorizationStatus.Declined)]
        public async Task SignatureCheck_CompletesThePurchase(bool accepted, AuthorizationStatus expected)
        {
            var eft = (await NewPluginAsync()).GetEFT();
            // The id differs per case, "300001" when accepted and "300002" otherwise. At 20.53 the
            // purchase stops at WaitingForInput instead of finishing.
            var asked = await ((IPED)eft).PurchaseAsync(Purchase(accepted ? "300001" : "300002", 20.53m));
            Assert.Equal(AuthorizationStatus.WaitingForInput, asked.AuthorizationStatus);
            // The first VerificationInfo entry is reused as the answer. Its Value, set to true or
            // false, is sent back with the purchase's Ids, so VerifyAsync completes that same
            // transaction.
            var verification = asked.VerificationInfo[0];
            verification.Value = accepted;
            var response = await ((IVerification)eft).VerifyAsync(new List<Verification> { verification }, asked.Ids);
            // Accepting the signature gives Approved, and refusing it gives Declined.
            Assert.Equal(expected, response.AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransaction_RepeatsTheStoredReply()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase("400001", 12m));
            // The stored reply must carry the purchase's EFTTransactionId and its total of 12.
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(12m, last.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Cancel_DuringTheCardWait_CancelsThePurchase()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            // Cancel once the terminal asks for the card (the purchase is sent and its id stored); at cents 52 the
            // customer stays at the card step until the cancel.
            var atTheCard = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            ((IPED)eft).ProgressUpdate += message => { if (message == "PRESENT CARD") atTheCard.TrySetResult(true); };
            var purchase = ((IPED)eft).PurchaseAsync(Purchase("500001", 30.52m));
            // Waiting on either task means a purchase that ends before any PRESENT CARD prompt
            // cannot hang the test.
            await Task.WhenAny(atTheCard.Task, purchase);
            await ((ICancel)eft).CancelAsync();
            var response = await purchase;
            // With this plugin a cancel ends as Declined with the EftMessage CANCELLED, not as a
            // Cancelled status.
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Equal("CANCELLED", response.EftMessage);
        }

        [Fact]
        public async Task ReusedReference_ForAnotherType_IsAnError()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            await eft.PurchaseAsync(Purchase("600001", 5m));
            // Reusing "600001", the id of the earlier purchase, for a refund throws EFTException
            // instead of returning a status.
            await Assert.ThrowsAsync<EFTException>(() => eft.RefundAsync(new RefundRequest
            {
                TransactionId = "600001",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.NZD }
            }));
        }

        [Fact]
        public async Task ZReport_SettlesTheSession_AndReprintRepeatsTheLastReceipt()
        {
            var eam = await NewPluginAsync();
            var eft = eam.GetEFT();
            await ((IPED)eft).PurchaseAsync(Purchase("700001", 40m));
            // The reprint goes through the printer service, not the IEFT, and has no assertion: it
            // passes by not throwing.
            await ((IReprintLast)eam.GetPrinterService()).PrintAsync();
            var report = await ((IReport)eft).ZReportAsync();
            // After the 40 purchase, the Z report receipt is expected to hold a line starting with
            // PURCHASES.
            Assert.Contains(report.Receipt.Lines, l => l.Line.StartsWith("PURCHASES"));
        }
    }
}
