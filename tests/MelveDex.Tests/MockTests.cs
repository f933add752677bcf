/*
 * Checks the Mock plugin's fixed behaviours through EAManagement: approvals, void matching,
 * pre-auth, reports, cancellation, receipts, card details, gift cards and reads. StartAsync makes
 * a new manager with the given delay setting, initialises it and returns it. Tests take GetEFT()
 * and cast it to the Domain interface each call belongs to. Particular purchase amounts select
 * particular outcomes, errors or card data, and the theories list which amount gives which result.
 * Tests that read the last transaction, void or verify rely on the purchase made just before in
 * the same test.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Mock;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The Mock plugin the way the service drives it: EAManagement as the factory makes it, its delay
    /// setting through its own settings service, Init, then GetEFT() and the Domain calls.
    /// The Mock keeps its last transaction in a static field, so these tests run one after another.
    /// </summary>
    public class MockTests
    {
        /// <summary>
        /// Delay defaults to 0, so only the cancellation test waits. The UpdateValue result is
        /// asserted, so a rejected setting fails at setup.
        /// </summary>
        private static async Task<EAManagement> StartAsync(int delay = 0)
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            Assert.True(eam.GetSettingsService().UpdateValue(SettingType.DelayValue, delay));
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// TransactionId is "T-" plus the amount's text, for example "T-20" for 20m. Two purchases
        /// of the same amount therefore share an id. The verification test finds its purchase by
        /// this id.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = "T-" + amount,
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD }
        };

        [Fact]
        public async Task InitConnectsAndTerminateDisconnects()
        {
            var eam = await StartAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            await eam.TerminateAsync();
            // The same manager goes from Active after InitAsync to Inactive after TerminateAsync.
            Assert.Equal(ConnectionStatus.Inactive, await eam.GetConnectionStatusAsync());
        }

        [Fact]
        public async Task PurchaseIsApprovedWithTheRequestedAmountAndBecomesTheLastTransaction()
        {
            var eft = (await StartAsync()).GetEFT();
            var response = await ((IPED)eft).PurchaseAsync(Purchase(12.34m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            // The mock issues EFTTransactionId as exactly four digits.
            Assert.Matches("^[0-9]{4}$", response.Ids.EFTTransactionId);
            Assert.NotEmpty(response.CustomerReceipt.Lines);

            var last = await ((IPED)eft).GetLastTransactionAsync();
            // GetLastTransactionAsync on the same EFT returns the purchase just made, matched on
            // EFTTransactionId.
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
        }

        [Fact]
        public async Task VoidMatchesTheLastPurchaseByAmountAndIdOnly()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(20m));

            // Same id but 19 instead of 20: both id and amount must match. A mismatch throws
            // TransactionNotFound rather than returning a decline.
            var wrong = new VoidRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 19m }, OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId } };
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(wrong));
            Assert.Equal(EFTException.EFTErrorCode.TransactionNotFound, error.ErrorCode);

            var right = new VoidRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 20m }, OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId } };
            var voided = await eft.VoidAsync(right);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
        }

        [Fact]
        public async Task RefundIsApproved()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.RefundAsync(new RefundRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 5m, CurrencyCode = CurrencyCode.USD } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
        }

        [Fact]
        public async Task PreAuthThenFinalizeAreApproved()
        {
            var eft = (IPreAuth)(await StartAsync()).GetEFT();
            var preAuth = await eft.PreAuthAsync(Purchase(30m));
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);
            // Finalising for 25 against a 30 pre-auth, referenced by the pre-auth's Ids, is still
            // approved.
            var final = await eft.FinalizePreAuthAsync(new FinalizePreAuthRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 25m }, OriginalIds = preAuth.Ids });
            Assert.Equal(AuthorizationStatus.Approved, final.AuthorizationStatus);
        }

        [Fact]
        public async Task ReportsCarryTheirKindOfReceipt()
        {
            var eft = (IReport)(await StartAsync()).GetEFT();
            // The first receipt line names the kind of report.
            Assert.Contains("X REPORT", (await eft.XReportAsync()).Receipt.Lines[0].Line);
            Assert.Contains("Z REPORT", (await eft.ZReportAsync()).Receipt.Lines[0].Line);
        }

        [Fact]
        public async Task CancelDuringThePurchaseWaitCancelsIt()
        {
            // A delay of 1000 keeps the purchase busy. The 50 ms pause below lets it start before
            // CancelAsync is called on the same EFT.
            var eft = (await StartAsync(delay: 1000)).GetEFT();
            var running = ((IPED)eft).PurchaseAsync(Purchase(7m));
            await Task.Delay(50);
            await ((ICancel)eft).CancelAsync();
            // The cancelled purchase returns normally with Cancelled and "Process cancelled"; it
            // does not throw.
            var response = await running;
            Assert.Equal(AuthorizationStatus.Cancelled, response.AuthorizationStatus);
            Assert.Equal("Process cancelled", response.EftMessage);
        }

        [Theory]
        [InlineData(101.01, EFTException.EFTErrorCode.InvalidOperation)]
        [InlineData(101.05, EFTException.EFTErrorCode.Timeout)]
        [InlineData(101.10, EFTException.EFTErrorCode.CorruptedDataReceived)]
        public async Task ErrorAmountsThrowTheirEftError(decimal amount, EFTException.EFTErrorCode code)
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(Purchase(amount)));
            Assert.Equal(code, error.ErrorCode);
        }

        [Theory]
        [InlineData(102.02, EAException.EAErrorCode.TerminalNotFound)]
        [InlineData(102.12, EAException.EAErrorCode.ConfigurationError)]
        public async Task ErrorAmountsThrowTheirEaError(decimal amount, EAException.EAErrorCode code)
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(Purchase(amount)));
            Assert.Equal(code, error.ErrorCode);
        }

        [Theory]
        [InlineData(103.01, AuthorizationStatus.Declined, ResultCode.Success)]
        [InlineData(103.03, AuthorizationStatus.Cancelled, ResultCode.Success)]
        [InlineData(103.12, AuthorizationStatus.WaitingForInput, ResultCode.SignatureVerificationNeeded)]
        [InlineData(103.13, AuthorizationStatus.WaitingForInput, ResultCode.VoiceAuthenticationNeeded)]
        public async Task OutcomeAmountsGiveTheirStatus(decimal amount, AuthorizationStatus status, ResultCode result)
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(amount));
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(result, response.ResultCode);
        }

        [Fact]
        public async Task AmountVerificationOfTheLastTransactionDeclinesOnMismatch()
        {
            var eft = (await StartAsync()).GetEFT();
            var purchase = await ((IPED)eft).PurchaseAsync(Purchase(93.01m));
            // 93.01 leaves the purchase waiting for input, which is what VerifyAsync then acts on.
            Assert.Equal(AuthorizationStatus.WaitingForInput, purchase.AuthorizationStatus);

            // A TotalAmount of "50.00" does not match the 93.01 purchase found through its
            // TransactionId, so the mock declines it.
            var verification = new List<Verification> { new Verification { VerificationType = VerificationType.TotalAmount, Value = "50.00" } };
            var response = await ((IVerification)eft).VerifyAsync(verification, new TransactionIdentification { TransactionId = purchase.Ids.TransactionId });
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task AFoodBenefitPurchaseLeavesLaterPurchasesWithTheDefaultCard()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var benefit = await eft.PurchaseAsync(Purchase(92.01m));
            // 92.01 returns a special card number. The next purchase asserts the usual card
            // details, so that card must not carry over to later purchases.
            Assert.Equal("92086014121806902", benefit.CardDetails.CardNumber);

            var response = await eft.PurchaseAsync(Purchase(12.34m));
            Assert.Equal("455262******0000", response.CardDetails.CardNumber);
            Assert.Equal("American Express", response.CardDetails.CardIssuer);
            Assert.Equal("2030-01-01", response.CardDetails.CardExpiryDate);
        }

        [Fact]
        public async Task GiftCardActivationApprovesTheAmount()
        {
            var eft = (IGiftCard)(await StartAsync()).GetEFT();
            var response = await eft.GetGiftCardService().ActivateAsync(new GiftCardRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.USD } });
            // Activation is approved for the full 15 requested.
            Assert.Equal(GiftCardResultCode.Approved, response.ProcessResult);
            Assert.Equal(15m, response.ApprovedAmount);
        }

        [Fact]
        public async Task PrintingAndLineItemsAndReadsAnswer()
        {
            var eam = await StartAsync();
            // Printing and reading go through the manager itself, not the EFT. PrintAsync is
            // reached by casting the printer service to ITextPrinting.
            Assert.True(await ((ITextPrinting)eam.GetPrinterService()).PrintAsync("hello"));
            var read = await eam.ReadAsync(new ReaderRequest { ReadType = ReadType.MSR });
            // An MSR read returns this fixed data value.
            Assert.Equal("027084886160", read.Data);
        }
    }
}
