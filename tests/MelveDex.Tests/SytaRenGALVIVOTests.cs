using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.SytaRen.GALVIVO;
using Xunit;

namespace MelveDex.Tests
{
    public class SytaRenGALVIVOTests : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;

        public SytaRenGALVIVOTests()
        {
            port = StandInPorts.Free();
            _ = new StandIns.GalvivoTerminal().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        /// <summary>The plugin reads its timeout when it is made, so the timeout is stored first under the same id.</summary>
        private async Task<(EAManagement eam, EFT eft)> Start(int timeoutSeconds = 10)
        {
            var id = Guid.NewGuid().ToString("N");
            var first = new EAManagement(id).GetSettingsService();
            first.UpdateValue(SettingType.TimeoutValue, timeoutSeconds);
            // A second EAManagement under the same id reads the stored timeout while it is being
            // built; settings changed after this point do not affect the timeout.
            var eam = new EAManagement(id);
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            settings.UpdateValue(SettingType.Password, "secure-1");
            await eam.InitAsync();
            return (eam, (EFT)eam.GetEFT());
        }

        private static AmountBreakdown Amount(decimal total) => new AmountBreakdown { TotalAmount = total, CurrencyCode = CurrencyCode.EUR };

        [Fact]
        public async Task Purchase_IsApprovedWithBothReceipts()
        {
            var (eam, eft) = await Start();
            // MerchantOrderId is expected to come back unchanged in the response Ids.
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "P1", MerchantOrderId = "INV-1", AmountBreakdown = Amount(12.50m) });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, result.TransactionType);
            Assert.Equal(12.50m, result.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.EUR, result.AmountBreakdown.CurrencyCode);
            Assert.Equal("INV-1", result.Ids.MerchantOrderId);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, result.VerificationMethod);
            Assert.Contains("Merchant copy", result.MerchantReceipt.GetReceiptText());
            Assert.Contains("Customer copy", result.CustomerReceipt.GetReceiptText());
        }

        [Fact]
        public async Task Refund_AndVoid_OfTheSale()
        {
            var (eam, eft) = await Start();
            // A refund without OriginalIds is accepted here as a standalone refund.
            var refund = await eft.RefundAsync(new RefundRequest { TransactionId = "R1", AmountBreakdown = Amount(3.00m) });
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(3.00m, refund.AmountBreakdown.TotalAmount);

            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "P2", AmountBreakdown = Amount(8.00m) });
            // The void refers to the sale by its full Ids and for the full 8.00.
            var reversal = await eft.VoidAsync(new VoidRequest { TransactionId = "V2", OriginalIds = sale.Ids, AmountBreakdown = Amount(8.00m) });
            Assert.Equal(AuthorizationStatus.Approved, reversal.AuthorizationStatus);
            Assert.Equal(8.00m, reversal.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task PreAuth_Increment_Complete_AndCancel()
        {
            var (eam, eft) = await Start();
            var auth = await eft.PreAuthAsync(new PurchaseRequest { TransactionId = "A1", AmountBreakdown = Amount(50.00m) });
            Assert.Equal(TransactionType.PreAuth, auth.TransactionType);

            // The increment request sends 10.00 under the same TransactionId; the response reports
            // the new total, 50 + 10 = 60.
            var increment = await eft.UpdatePreAuthAsync(new PurchaseRequest { TransactionId = "A1", OriginalIds = auth.Ids, AmountBreakdown = Amount(10.00m) });
            Assert.Equal(TransactionType.UpdatePreAuth, increment.TransactionType);
            Assert.Equal(60.00m, increment.AmountBreakdown.TotalAmount);

            // Completion is for 55.00, below the 60.00 held, and the response reports 55.00.
            var completion = await eft.FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = "A1", OriginalIds = auth.Ids, AmountBreakdown = Amount(55.00m) });
            Assert.Equal(TransactionType.FinalizePreAuth, completion.TransactionType);
            Assert.Equal(55.00m, completion.AmountBreakdown.TotalAmount);

            var other = await eft.PreAuthAsync(new PurchaseRequest { TransactionId = "A2", AmountBreakdown = Amount(20.00m) });
            // A second pre-authorisation, A2, is cancelled through a VoidRequest that refers to
            // its Ids.
            var cancel = await eft.CancelPreAuthAsync(new VoidRequest { TransactionId = "A2", OriginalIds = other.Ids, AmountBreakdown = Amount(20.00m) });
            Assert.Equal(AuthorizationStatus.Approved, cancel.AuthorizationStatus);
        }

        [Fact]
        public async Task ZReport_TotalsTheBatch_XReportIsNotOffered()
        {
            var (eam, eft) = await Start();
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "Z1", AmountBreakdown = Amount(4.00m) });
            // The Z report follows a purchase, so the batch is not empty; its receipt is expected
            // to contain "Closing" and "Batch Totals" lines.
            var report = await eft.ZReportAsync();
            Assert.Contains(report.Receipt.Lines, l => l.Line.Contains("Closing"));
            Assert.Contains(report.Receipt.Lines, l => l.Line.Contains("Batch Totals"));
            // XReportAsync throws NotSupported instead of returning a report.
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.XReportAsync());
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, error.ErrorCode);
        }

        [Fact]
        public async Task LastTransaction_IsFetchedAgainFromTheTerminal()
        {
            var (eam, eft) = await Start();
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "L1", AmountBreakdown = Amount(6.25m) });
            // Read after the sale and expected to match its EFT id, amount and type.
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(6.25m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
        }

        [Fact]
        public async Task DeclinedResult_IsRaised()
        {
            var (eam, eft) = await Start();
            // Here a decline is raised as EAException carrying the issuer's text, not returned as
            // a Declined response.
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(new PurchaseRequest { TransactionId = "D1", AmountBreakdown = Amount(1.51m) }));
            Assert.Equal("Declined by issuer", error.Message);
        }

        [Fact]
        public async Task StatusThatNeverFinishes_TimesOut()
        {
            // With a one-second timeout and a status that never finishes, the purchase ends in
            // EAException CommunicationFailure.
            var (eam, eft) = await Start(timeoutSeconds: 1);
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(new PurchaseRequest { TransactionId = "T1", AmountBreakdown = Amount(2.99m) }));
            Assert.Equal(EAException.EAErrorCode.CommunicationFailure, error.ErrorCode);
        }
    }
}
