/*
 * Exercises the Ixdara Global plugin end to end through its Domain interfaces. Each test creates a
 * plugin under a new random id, points it at loopback with a short timeout and initialises it. It
 * then casts the object from GetEFT() or GetPrinterService() to the capability it needs. The
 * helpers build requests with fresh 12-character transaction ids and USD amounts. Refunds, voids
 * and pre-auth follow-ups find their original through OriginalIds, mainly through the AdditionalId
 * taken from an earlier response. Outcomes tied to particular amounts or ids, such as declines or
 * prompts, come from how the in-process terminal answers those inputs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Global.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Parts 002/066: the Ixdara Global plugin as the factory makes it, driving the FenleZo SDK replacement,
    /// which plays the terminal in-process (stubs/FenleZo).
    /// </summary>
    public class IxdaraGlobalTests
    {
        /// <summary>
        /// Settings are written before InitAsync so the connection uses them. configure runs last,
        /// so it can override the address or timeout as well as add settings. The random id keeps
        /// each test's stored settings apart.
        /// </summary>
        private static async Task<EAManagement> NewPluginAsync(Action<ISettingsService> configure = null)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.TimeoutValue, 2);
            configure?.Invoke(settings);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// The id is the first 12 hex characters of a new GUID, so every request is distinct.
        /// Setting manual marks a keyed entry, which the terminal answers with a signature prompt.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, bool manual = false) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            ManualEntry = manual,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD }
        };

        /// <summary>
        /// A null additionalId gives a standalone refund. Any other value names an original payment
        /// for the terminal to look up.
        /// </summary>
        private static RefundRequest Refund(decimal amount, string additionalId = null) => new RefundRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD },
            OriginalIds = new TransactionIdentification { AdditionalId = additionalId }
        };

        /// <summary>
        /// Copies all three ids and the total from the original response so the void matches it.
        /// The pre-auth test also uses this helper to cancel a pre-auth.
        /// </summary>
        private static VoidRequest Void(TransactionResponse original) => new VoidRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = original.AmountBreakdown.TotalAmount, CurrencyCode = CurrencyCode.USD },
            OriginalIds = new TransactionIdentification { AdditionalId = original.Ids.AdditionalId, EFTTransactionId = original.Ids.EFTTransactionId, TransactionId = original.Ids.TransactionId }
        };

        [Fact]
        public async Task Init_LogsInAndReportsActive()
        {
            var eam = await NewPluginAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
        }

        [Fact]
        public async Task Purchase_IsAuthorizedWithCardAndReceipts()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var response = await eft.PurchaseAsync(Purchase(12.34m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            // This masked number is the card the terminal reports. The loyalty test matches on its
            // first six digits.
            Assert.Equal("476173******0119", response.CardDetails.CardNumber);
            Assert.False(string.IsNullOrEmpty(response.Ids.AdditionalId));
            Assert.NotEmpty(response.CustomerReceipt.Lines);
        }

        [Fact]
        public async Task Purchase_WhoseReceiptHasASpacerLine_IsAuthorizedWithReceipts()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            // At this amount the terminal prints a receipt that has a spacer line. The lines
            // around it, such as CARDHOLDER COPY, must still reach the response.
            var response = await eft.PurchaseAsync(Purchase(12.56m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line == "CARDHOLDER COPY");
        }

        [Theory]
        [InlineData("true", AuthorizationStatus.Approved)]
        [InlineData("false", AuthorizationStatus.Declined)]
        public async Task KeyedPurchase_AsksForTheSignature_ThenFollowsTheAnswer(string answer, AuthorizationStatus expected)
        {
            var eft = (await NewPluginAsync()).GetEFT();
            // A keyed purchase stops at WaitingForInput with a signature request. The same
            // Verification object is then sent back with its Value set to the answer string and
            // with the purchase's Ids, and that resumes the purchase.
            var asked = await ((IPED)eft).PurchaseAsync(Purchase(40m, manual: true));
            Assert.Equal(AuthorizationStatus.WaitingForInput, asked.AuthorizationStatus);
            Assert.Equal(VerificationType.Signature, asked.VerificationInfo[0].VerificationType);

            var verification = asked.VerificationInfo[0];
            verification.Value = answer;
            var response = await ((IVerification)eft).VerifyAsync(new List<Verification> { verification }, asked.Ids);
            Assert.Equal(expected, response.AuthorizationStatus);
        }

        [Theory]
        [InlineData(false, AuthorizationStatus.Approved)]
        [InlineData(true, AuthorizationStatus.Declined)]
        public async Task Refund_StandaloneIsRefunded_AndOfAnUnknownPaymentIsDeclined(bool unknownOriginal, AuthorizationStatus expected)
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            // P999999 names a payment the terminal does not know, so that refund is declined.
            // Without an original, the refund is standalone and approved.
            var response = await eft.RefundAsync(Refund(5m, unknownOriginal ? "P999999" : null));
            Assert.Equal(expected, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Void_ReversesTheOriginalPayment()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(7m));
            var response = await eft.VoidAsync(Void(purchase));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, response.TransactionType);
        }

        [Fact]
        public async Task LastTransaction_IsTheLastPayment()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(3.30m));
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
        }

        [Fact]
        public async Task PreAuth_UpdateFinalizeAndCancel()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            var preAuth = await ((IPreAuth)eft).PreAuthAsync(Purchase(50m));
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);

            var update = Purchase(60m);
            // The update carries only the pre-auth's AdditionalId, and the plugin finds the
            // authorisation from it. A later test shows that an update with no original is refused
            // with EFTArgumentException.
            update.OriginalIds = new TransactionIdentification { AdditionalId = preAuth.Ids.AdditionalId };
            Assert.Equal(AuthorizationStatus.Approved, (await ((IUpdatePreAuth)eft).UpdatePreAuthAsync(update)).AuthorizationStatus);

            var finalize = new FinalizePreAuthRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 55m, CurrencyCode = CurrencyCode.USD },
                OriginalIds = new TransactionIdentification { AdditionalId = preAuth.Ids.AdditionalId }
            };
            // The pre-auth was updated to 60, but finalizing for 55 must report 55, the finalized
            // amount, not the authorised one.
            var finalized = await ((IPreAuth)eft).FinalizePreAuthAsync(finalize);
            Assert.Equal(55m, finalized.AmountBreakdown.TotalAmount);

            // Cancelling reuses the Void helper, so it sends the pre-auth's ids and its original
            // total of 50.
            var cancelled = await ((ICancelPreAuth)eft).CancelPreAuthAsync(Void(preAuth));
            Assert.Equal(AuthorizationStatus.Approved, cancelled.AuthorizationStatus);
        }

        [Fact]
        public async Task PreAuth_WithAPreAuthTenderType_ReadsTheCardAndIsApproved()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            var request = Purchase(30m);
            // EMVOfflineAuth is a pre-auth tender type, and with it the request must still read
            // the card and be approved.
            request.TenderType = TenderType.EMVOfflineAuth;
            var preAuth = await ((IPreAuth)eft).PreAuthAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);
        }

        [Fact]
        public async Task PreAuthUpdate_WithoutTheOriginal_IsRefused()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            await Assert.ThrowsAsync<EFTArgumentException>(() => ((IUpdatePreAuth)eft).UpdatePreAuthAsync(Purchase(60m)));
        }

        [Fact]
        public async Task Reports_CountThePeriod_AndZClosesIt()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            await ((IPED)eft).PurchaseAsync(Purchase(10m));
            await ((IPED)eft).PurchaseAsync(Purchase(2.5m));
            // The X report totals the period so far: 10 + 2.5 = 12.50 under SALES. The Z report
            // closes the period, so the X report that follows shows 0.00.
            var x = await ((IReport)eft).XReportAsync();
            var z = await ((IReport)eft).ZReportAsync();
            var after = await ((IReport)eft).XReportAsync();
            Assert.Contains(x.Receipt.Lines, l => l.Line.Contains("SALES") && l.Line.Contains("12.50"));
            Assert.Contains(z.Receipt.Lines, l => l.Line.Contains("Z REPORT"));
            Assert.Contains(after.Receipt.Lines, l => l.Line.Contains("SALES") && l.Line.Contains("0.00"));
        }

        [Fact]
        public async Task ReprintLast_AndPrint_ReachTheTerminal()
        {
            var eam = await NewPluginAsync();
            await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(1m));
            var printer = eam.GetPrinterService();
            // The purchase gives the terminal a last receipt to reprint. The same printer service
            // is cast to two different interfaces for the two calls.
            await ((IReprintLast)printer).PrintAsync();
            Assert.True(await ((IReceiptPrinting)printer).PrintAsync(new List<ReceiptLine> { new ReceiptLine { Line = "Thank you" } }));
        }

        [Fact]
        public async Task CardData_ReadsTheCard()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            var data = await ((ICardData)eft).GetCardData();
            Assert.Equal("476173******0119", data["CardNumber"]);
            // Card data is a key/value map, and LoyaltyId_1 must be present in it alongside the
            // masked number.
            Assert.True(data.ContainsKey("LoyaltyId_1"));
        }

        [Fact]
        public async Task LoyaltyBin_PaysWithoutACardPayment()
        {
            var eft = (await NewPluginAsync(s =>
            {
                // Loyalty is enabled and Specifications is set to 476173, the first six digits of
                // the terminal's card number. With that match, the purchase is paid as Loyalty
                // tender instead of by card.
                s.UpdateValue(SettingType.EnableLoyalty, true);
                s.UpdateValue(SettingType.Specifications, "476173");
            })).GetEFT();
            var response = await ((IPED)eft).PurchaseAsync(Purchase(9m));
            Assert.Equal(TenderType.Loyalty, response.TenderType);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
        }

        [Fact]
        public async Task DisplayOnTerminal_ShowsTheText()
        {
            var eam = await NewPluginAsync();
            // Passes if the call completes without throwing. Nothing is read back from the
            // terminal.
            await eam.DisplayOnTerminalScreen("Welcome", 0);
        }
    }
}
