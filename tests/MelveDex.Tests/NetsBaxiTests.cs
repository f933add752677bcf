/*
 * Runs the Nets BAXI plugin through its Domain interfaces. InitializeAsync builds a fresh
 * EAManagement per test with the next COM port number from a shared counter and a short timeout,
 * runs Init and takes the EFT; DisposeAsync terminates it. Each test casts the EFT to the
 * interface it exercises and checks the mapped response, receipts or reports. Some tests drive the
 * terminal through BaxiCtrl's static methods, inserting a card or raising an error. Others wait
 * for the INSERT CARD progress message before cancelling or failing a purchase that is still
 * running.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BBS.BAXI;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nets.Baxi;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 056: the Nets BAXI plugin as the factory makes it, against the BBS.BAXI replacement
    /// (a plain terminal raising the control's events). Each test drives its own terminal (its own
    /// COM port), so no journal is shared.
    /// </summary>
    public class NetsBaxiTests : IAsyncLifetime
    {
        /// <summary>
        /// Static counter shared by all instances; it starts at 100, so the first test gets port
        /// 101 and each later one the next number.
        /// </summary>
        private static int _comPort = 100;
        private EAManagement _eam;
        private IEFT _eft;

        public async Task InitializeAsync()
        {
            // A fresh EAManagement per test, so no terminal state carries from one test to the
            // next.
            _eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = _eam.GetSettingsService();
            // Interlocked.Increment returns the new value, so no two instances get the same port
            // even if they start at once.
            settings.UpdateValue(SettingType.MessagePort, Interlocked.Increment(ref _comPort));
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            await _eam.InitAsync();
            _eft = _eam.GetEFT();
        }

        /// <summary>
        /// Terminating after each test releases the terminal that InitializeAsync opened.
        /// </summary>
        public Task DisposeAsync() => _eam.TerminateAsync();

        /// <summary>
        /// Amounts are in NOK, and cashback defaults to zero when a test does not give one.
        /// </summary>
        private static AmountBreakdown Amount(decimal total, decimal cashback = 0) => new AmountBreakdown { TotalAmount = total, CashbackAmount = cashback, CurrencyCode = CurrencyCode.NOK };

        /// <summary>
        /// The transaction id is the first 10 hex characters of a new GUID, so repeated purchases
        /// in one test get distinct ids.
        /// </summary>
        private static PurchaseRequest Purchase(decimal total, decimal cashback = 0) => new PurchaseRequest { TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10), AmountBreakdown = Amount(total, cashback) };

        [Fact]
        public async Task PurchaseWithCashbackIsApprovedWithReceipts()
        {
            // 300 total with 100 cashback: the response keeps the two apart, the total staying 300
            // and the cashback reported as 100.
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(300, cashback: 100));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal("Transaction Approved.", response.EftMessage);
            Assert.Equal(300, response.AmountBreakdown.TotalAmount);
            Assert.Equal(100, response.AmountBreakdown.CashbackAmount);
            Assert.Equal(EFTVerificationMethod.CTL, response.VerificationMethod);
            Assert.Equal("************0119", response.CardDetails.CardNumber);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line == "PURCHASE WITH CASHBACK");
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line == "MERCHANT COPY");
        }

        [Fact]
        public async Task OfflinePurchaseIsApprovedOffline()
        {
            var response = await ((IOfflineEFT)_eft).PurchaseOfflineAsync(Purchase(900));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("Offline approved.", response.EftMessage);
        }

        [Fact]
        public async Task RefundThenVoidOfThePurchase()
        {
            var refund = await ((IPED)_eft).RefundAsync(new RefundRequest { TransactionId = "rf1", AmountBreakdown = Amount(40) });
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);

            var sale = await ((IPED)_eft).PurchaseAsync(Purchase(25));
            // Passing the sale's Ids gives the terminal the reference that the void reverses.
            var voided = await ((IPED)_eft).VoidAsync(new VoidRequest { TransactionId = "v1", AmountBreakdown = Amount(25), OriginalIds = sale.Ids });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(25, voided.AmountBreakdown.TotalAmount);

            // The reference is used up: a second void is refused by the terminal.
            var again = await ((IPED)_eft).VoidAsync(new VoidRequest { TransactionId = "v2", AmountBreakdown = Amount(25), OriginalIds = sale.Ids });
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
            Assert.Equal(ResultCode.Error, again.ResultCode);
            Assert.Equal("Reference number did not match", again.EftMessage);
        }

        [Fact]
        public async Task PreAuthUpdateFinalize()
        {
            var preAuth = await ((IPreAuth)_eft).PreAuthAsync(Purchase(500));
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);
            // The pre-auth reference is returned in AdditionalId and starts with PA.
            Assert.StartsWith("PA", preAuth.Ids.AdditionalId);

            var update = Purchase(100);
            // The update names the pre-auth through OriginalIds and keeps its reference, as the
            // next check shows.
            update.OriginalIds = preAuth.Ids;
            var updated = await ((IUpdatePreAuth)_eft).UpdatePreAuthAsync(update);
            Assert.Equal(AuthorizationStatus.Approved, updated.AuthorizationStatus);
            Assert.Equal(preAuth.Ids.AdditionalId, updated.Ids.AdditionalId);

            // 600 is the 500 pre-auth plus the 100 update.
            var finalized = await ((IPreAuth)_eft).FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = "f1", AmountBreakdown = Amount(600), OriginalIds = preAuth.Ids });
            Assert.Equal(AuthorizationStatus.Approved, finalized.AuthorizationStatus);
            Assert.Equal(TransactionType.FinalizePreAuth, finalized.TransactionType);
        }

        [Fact]
        public async Task CancelPreAuthAndItsReferenceRule()
        {
            var preAuth = await ((IPreAuth)_eft).PreAuthAsync(Purchase(200));
            var cancel = new VoidRequest { TransactionId = "c1", AmountBreakdown = Amount(200), OriginalIds = preAuth.Ids };
            Assert.Equal(AuthorizationStatus.Approved, (await ((ICancelPreAuth)_eft).CancelPreAuthAsync(cancel)).AuthorizationStatus);
            // The same cancel twice: the first uses up the reference, and the second is declined.
            Assert.Equal(AuthorizationStatus.Declined, (await ((ICancelPreAuth)_eft).CancelPreAuthAsync(cancel)).AuthorizationStatus);
            // Without the pre-auth reference the plugin refuses before the terminal is asked.
            var e = await Assert.ThrowsAsync<EFTArgumentException>(() => ((ICancelPreAuth)_eft).CancelPreAuthAsync(new VoidRequest { TransactionId = "c2", AmountBreakdown = Amount(200) }));
            // ParamName says which field was missing: AdditionalId, where the pre-auth reference
            // is carried.
            Assert.Equal(ParamName.AdditionalId, e.ParamName);
        }

        [Fact]
        public async Task XReportAndZReportWithSettlement()
        {
            await ((IPED)_eft).PurchaseAsync(Purchase(120));
            var x = await ((IReport)_eft).XReportAsync();
            Assert.Equal(ReceiptType.XReport, x.Receipt.ReceiptType);
            // This test's terminal has only the one 120 purchase, so the X report shows a count of
            // 1 and 120.00.
            Assert.Contains(x.Receipt.Lines, l => l.Line == "PURCHASE 1 120.00");

            var z = await ((IReport)_eft).ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            Assert.Contains(z.Receipt.Lines, l => l.Line == "Z COUNTER 1");
            // After the Z report settles, a new X report shows the totals reset to zero.
            var after = await ((IReport)_eft).XReportAsync();
            Assert.Contains(after.Receipt.Lines, l => l.Line == "TOTAL 0 0.00");
        }

        [Fact]
        public async Task CancelEndsThePurchaseAtTheTerminal()
        {
            var eft = (EFT)_eft;
            var insertCard = new TaskCompletionSource<bool>();
            // Subscribed before the purchase starts, so the INSERT CARD message cannot be missed.
            eft.ProgressUpdate += message => { if (message == "INSERT CARD") insertCard.TrySetResult(true); };
            // Not awaited yet, so the cancel can be sent while the purchase waits for a card.
            var purchase = eft.PurchaseAsync(Purchase(50));
            await insertCard.Task;
            await eft.CancelAsync();
            var response = await purchase;
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal("Cancelled", response.EftMessage);
        }

        [Fact]
        public async Task LastTransactionMatchesTheSavedPurchase()
        {
            var request = Purchase(77);
            var sale = await ((IPED)_eft).PurchaseAsync(request);
            var last = await ((IPED)_eft).GetLastTransactionAsync();
            // The last transaction matches the sale by the terminal's id and by the cashier's own
            // id.
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(request.TransactionId, last.Ids.TransactionId);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(77, last.AmountBreakdown.TotalAmount);
            var raw = await ((IPED)_eft).GetLastRawTransactionDataAsync();
            Assert.Contains(sale.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task GiftCardAddValueThenBalance()
        {
            var service = ((IGiftCard)_eft).GetGiftCardService();
            var deposit = await service.AddValueAsync(new GiftCardRequest { TransactionId = "g1", AmountBreakdown = Amount(150) });
            Assert.Equal(GiftCardResultCode.Approved, deposit.ProcessResult);
            Assert.Equal(150, deposit.AvailableAmount);
            var balance = await service.BalanceInquiryAsync();
            Assert.Equal(GiftCardTransactionType.Inquiry, balance.TransactionType);
            Assert.Equal(150, balance.AvailableAmount);
        }

        [Theory]
        [InlineData(81, TenderType.Loyalty)]
        [InlineData(3, TenderType.Credit)]
        public async Task InsertedCardDecidesBetweenLoyaltyReadAndPurchase(int issuerId, TenderType expected)
        {
            _eam.GetSettingsService().UpdateValue(SettingType.EnableLoyalty, true);
            // The inserted card's issuer id decides the tender: issuer 81 gives a loyalty read
            // with the number in full, and issuer 3 gives a credit purchase with it masked.
            BaxiCtrl.InsertCard("7080001234567890", issuerId);
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(60));
            Assert.Equal(expected, response.TenderType);
            Assert.Equal(expected == TenderType.Loyalty ? "7080001234567890" : "************7890", response.CardDetails.CardNumber);
        }

        [Fact]
        public async Task LoyaltyReadWaitsForTheCustomersCardThenPays()
        {
            _eam.GetSettingsService().UpdateValue(SettingType.EnableLoyalty, true);
            // With loyalty on and no card inserted ahead, the purchase still ends as a credit
            // payment on the terminal's own card ending 0119.
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(60));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TenderType.Credit, response.TenderType);
            Assert.Equal("************0119", response.CardDetails.CardNumber);
        }

        [Fact]
        public async Task PropertiesComeFromTheTerminal()
        {
            // Properties are read from the EAManagement, not the EFT.
            var properties = await ((IProperties)_eam).GetPropertiesAsync();
            Assert.Equal("Sybeno Telium", properties[EAMProperties.Type]);
            Assert.StartsWith("7", properties[EAMProperties.SerialNumber]);
            Assert.Contains("BAXI = [", properties[EAMProperties.Version]);
        }

        [Theory]
        [InlineData("51", 151, AuthorizationStatus.Declined, ResultCode.Success)]
        [InlineData("00", 150, AuthorizationStatus.Approved, ResultCode.Success)]
        public async Task HostAnswerIsMapped(string code, int amount, AuthorizationStatus status, ResultCode resultCode)
        {
            // The amount is given in minor units: 151 becomes 1.51 and is declined, and 150
            // becomes 1.50 and is approved. Both answers carry ResultCode.Success.
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(amount / 100m));
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(resultCode, response.ResultCode);
            Assert.Equal(code == "51" ? "Insufficient funds." : "Transaction Approved.", response.EftMessage);
        }

        [Theory]
        [InlineData(2102, EAException.EAErrorCode.ConnectionTimeout)]
        [InlineData(7012, EAException.EAErrorCode.DeviceIsBusy)]
        [InlineData(7008, EAException.EAErrorCode.CouldNotConnectWithHostThroughTerminal)]
        [InlineData(1234, EAException.EAErrorCode.Unknown)]
        public async Task TerminalErrorEndsTheJobWithItsCode(int errorCode, EAException.EAErrorCode expected)
        {
            var eft = (EFT)_eft;
            var insertCard = new TaskCompletionSource<bool>();
            eft.ProgressUpdate += message => { if (message == "INSERT CARD") insertCard.TrySetResult(true); };
            var purchase = eft.PurchaseAsync(Purchase(10));
            await insertCard.Task;
            // The error is raised after INSERT CARD, while the purchase is still running.
            BaxiCtrl.RaiseError(errorCode, "fault " + errorCode);
            var e = await Assert.ThrowsAsync<EAException>(() => purchase);
            // 2102, 7012 and 7008 each map to their own error code, and 1234 falls through to
            // Unknown.
            Assert.Equal(expected, e.ErrorCode);
        }
    }
}
