/*
 * Exercises the Sybeno Turkey IDP plugin as EAManagement builds it, with only the IP address set
 * to loopback. Each test makes its own plugin, casts GetEFT() to IPED, IReport or IGetTransaction,
 * and runs purchases in TRY. Amounts are chosen so the terminal side yields approvals, declines,
 * loyalty points or installments, as the asserts expect. Further tests check refund and void
 * against a purchase's Ids, the last-transaction and by-id lookups, and the Z report.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Sybeno.Turkey.IDP;
using MelveDex.Plugin.Sybeno.Turkey.IDP.COM;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 021: the Sybeno Turkey IDP plugin as the factory makes it, driving the replacement of the vendor's
    /// native terminal library (021/native, built with gcc as libImpProDLL.so).
    /// </summary>
    public class SybenoTurkeyIdpTests
    {
        private static async Task<EAManagement> NewPluginAsync()
        {
            // A new id per plugin keeps its settings apart; apart from the IP address, the plugin
            // runs on its defaults.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            eam.GetSettingsService().UpdateValue(SettingType.IPAddress, "127.0.0.1");
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// TransactionId is 12 hex characters of a new Guid; every amount is in TRY.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.TRY }
        };

        [Fact]
        public async Task Purchase_IsApprovedWithReceipts()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var progress = new System.Collections.Generic.List<string>();
            // List.Add serves as the handler, so every progress text the plugin raises is
            // collected in order.
            eft.ProgressUpdate += progress.Add;
            var response = await eft.PurchaseAsync(Purchase(25.50m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(25.50m, response.AmountBreakdown.TotalAmount);
            // The response is expected to carry the masked card number reported for the sale.
            Assert.Equal("454360******4108", response.CardDetails.CardNumber);
            Assert.Contains("TRANS GO ONLINE", progress);
        }

        [Fact]
        public async Task Purchase_DeclinedByTheBank_IsNotApproved()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(10.51m));
            // Only "not approved" is asserted, not which status the decline maps to.
            Assert.NotEqual(AuthorizationStatus.Approved, response.AuthorizationStatus);
        }

        [Fact]
        public async Task RefundAndVoid_OfAPurchase_AreApproved()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(40m));
            var refund = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 10m, CurrencyCode = CurrencyCode.TRY },
                OriginalIds = purchase.Ids
            });
            var voided = await eft.VoidAsync(new VoidRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 40m, CurrencyCode = CurrencyCode.TRY },
                OriginalIds = purchase.Ids
            });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
        }

        [Fact]
        public async Task ZReport_RunsForEachBank_AndLastTransactionIsLookedUp()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            var purchase = await ((IPED)eft).PurchaseAsync(Purchase(12m));
            // The last transaction is read right after the purchase, so it must match that
            // purchase's EFT id.
            var last = await ((IPED)eft).GetLastTransactionAsync();
            var report = await ((IReport)eft).ZReportAsync();
            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.NotNull(report.Receipt);
        }

        [Fact]
        public async Task GetTransaction_AnswersTheTransactionAskedFor()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            var first = await ((IPED)eft).PurchaseAsync(Purchase(25.50m));
            // A second purchase follows, so the lookup below must find the earlier transaction
            // rather than the latest.
            await ((IPED)eft).PurchaseAsync(Purchase(12m));
            var found = await ((IGetTransaction)eft).GetTransactionAsync(first.Ids);
            // An id that was never used returns a response that is not approved, rather than
            // throwing.
            var unknown = await ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { TransactionId = "NEVERRUN" });
            Assert.Equal(first.Ids.TransactionId, found.Ids.TransactionId);
            Assert.Equal(25.50m, found.AmountBreakdown.TotalAmount);
            Assert.NotEqual(AuthorizationStatus.Approved, unknown.AuthorizationStatus);
        }

        [Fact]
        public async Task Purchase_LoyaltyPointsAndInstallmentsOnThePed()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var points = await eft.PurchaseAsync(Purchase(30.52m));
            var installments = await eft.PurchaseAsync(Purchase(30.53m));
            Assert.Equal(1, points.AmountBreakdown.PointAmount);
            // The installment count is carried inside AdditionalId and read back by parsing it
            // with SybenoIDPAdditionalId.
            Assert.Equal(3, new SybenoIDPAdditionalId(installments.Ids.AdditionalId).InstallmentCount);
        }
    }
}
