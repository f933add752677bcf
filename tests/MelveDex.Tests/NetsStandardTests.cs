/*
 * Runs xUnit tests against the Nets plugin that EAManagement hands out. Each test starts a fresh
 * EAManagement with a timeout, a delay and a payment mode, and waits for the connection to turn
 * Active. It then drives purchases, refunds, voids, a Z report, card reads, cancels and
 * verification prompts through the IEFT, cast to whichever interface the step needs. In Dual mode
 * a purchase first comes back with a surcharge question, and sending the same request again
 * completes it. The class sits in a collection that is never run in parallel with other
 * collections.
 */
using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nets.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 003: the Nets plugin as the factory makes it, driving the ComBridge replacement, which answers
    /// with the terminal's events in order (card, amount, commit, receipts, journal, result).
    /// </summary>
    [CollectionDefinition("NetsStandard", DisableParallelization = true)]
    public class NetsStandardCollection { }

    /// <summary>
    /// Joining the NetsStandard collection means DisableParallelization keeps these tests from
    /// running alongside any other collection.
    /// </summary>
    [Collection("NetsStandard")]
    public class NetsStandardTests
    {
        /// <summary>
        /// The new EAManagement gets a Guid in "N" format (32 hex digits, no hyphens) as its id, so
        /// each call builds a separate instance. Every UpdateValue result is asserted true, so a
        /// refused setting fails the test at this point rather than surfacing later as an odd
        /// terminal answer.
        /// </summary>
        private static async Task<(EAManagement eam, IEFT eft)> StartAsync(string paymentMode = "Single")
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            Assert.True(settings.UpdateValue(SettingType.TimeoutValue, 200));
            Assert.True(settings.UpdateValue(SettingType.DelayValue, 2000));
            Assert.True(settings.UpdateValue(SettingType.PaymentMode, paymentMode));
            await eam.InitAsync();
            // Init leaves the terminal locked and opens it in the background, as the host sees through
            // the connection status; jobs start once it is open.
            for (var i = 0; i < 100 && await eam.GetConnectionStatusAsync() != ConnectionStatus.Active; i++)
                await Task.Delay(20);
            // The poll gives up after 100 tries of 20 ms, about 2 s, without failing; a terminal
            // that never opens then shows up in the test's own asserts. A further 50 ms pause
            // follows before the EFT is taken from the same EAManagement, and both are returned so
            // tests can check status and run jobs.
            await Task.Delay(50);
            return (eam, eam.GetEFT());
        }

        /// <summary>
        /// With no id given, the transaction id is "T-" plus the first 8 hex digits of a new Guid,
        /// for example "T-3f2a9c1b", so sales in one test differ. Tender is always credit and
        /// currency DKK.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, string id = null) => new PurchaseRequest
        {
            TransactionId = id ?? "T-" + Guid.NewGuid().ToString("N").Substring(0, 8),
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.DKK }
        };

        [Fact]
        public async Task InitOpensTheTerminalAndAPurchaseIsApprovedWithReceipts()
        {
            // The response must carry the masked card number, contactless verification and both
            // receipts. The 12.34 amount appears on the merchant copy as "AMOUNT DKK 12.34".
            var (eam, eft) = await StartAsync();
            var response = await ((IPED)eft).PurchaseAsync(Purchase(12.34m));
            // Status is read after the job finishes, so it must still be Active once a purchase is
            // done.
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal("492500******0004", response.CardDetails.CardNumber);
            Assert.Equal(EFTVerificationMethod.CTL, response.VerificationMethod);
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line == "CUSTOMER COPY");
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line == "AMOUNT DKK 12.34");
        }

        [Fact]
        public async Task DualModeAsksForTheSurchargeRoundTripFirst()
        {
            // In Dual mode the first call yields FurtherInformationNeeded instead of an
            // authorisation. The same request object is then passed again, and only that second
            // answer is expected to be approved.
            var (_, eft) = await StartAsync(paymentMode: "Dual");
            var request = Purchase(20m);
            var first = await ((IPED)eft).PurchaseAsync(request);
            Assert.Equal(ResultCode.FurtherInformationNeeded, first.ResultCode);
            Assert.Equal("SurchargeNeeded", first.EftMessage);
            var second = await ((IPED)eft).PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, second.AuthorizationStatus);
        }

        [Fact]
        public async Task DeclinedPurchaseIsDeclined()
        {
            var (_, eft) = await StartAsync();
            // The 10.51 sale is expected to come back declined; only the status is checked.
            var response = await ((IPED)eft).PurchaseAsync(Purchase(10.51m));
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
        }

        [Fact]
        public async Task RefundIsApproved()
        {
            var (_, eft) = await StartAsync();
            // The refund carries no original ids and must still be approved and typed Refund.
            var response = await ((IPED)eft).RefundAsync(new RefundRequest { TransactionId = "R-1", AmountBreakdown = new AmountBreakdown { TotalAmount = 4m, CurrencyCode = CurrencyCode.DKK } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
        }

        [Fact]
        public async Task VoidReversesTheLastPurchaseWhenItsDetailsMatch()
        {
            var (_, eft) = await StartAsync();
            var purchase = await ((IPED)eft).PurchaseAsync(Purchase(30m, "P-void"));
            var wrong = new VoidRequest { TransactionId = "V-0", AmountBreakdown = new AmountBreakdown { TotalAmount = 29m, CurrencyCode = CurrencyCode.DKK }, OriginalIds = new TransactionIdentification { TransactionId = "P-void" } };
            // The void names P-void as its original but asks for 29 against the purchase's 30.
            // ThrowsAnyAsync accepts EngineException or any derived type.
            await Assert.ThrowsAnyAsync<EngineException>(() => ((IPED)eft).VoidAsync(wrong));

            // The matching void runs on a second, freshly started plugin with its own 30 sale. The
            // approved answer must carry the void's own id V-1, not the purchase's.
            var (_, eft2) = await StartAsync();
            await ((IPED)eft2).PurchaseAsync(Purchase(30m, "P-void2"));
            var right = new VoidRequest { TransactionId = "V-1", AmountBreakdown = new AmountBreakdown { TotalAmount = 30m, CurrencyCode = CurrencyCode.DKK }, OriginalIds = new TransactionIdentification { TransactionId = "P-void2" } };
            var voided = await ((IPED)eft2).VoidAsync(right);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal("V-1", voided.Ids.TransactionId);
        }

        [Fact]
        public async Task ZReportFlushesTheTerminal()
        {
            var (_, eft) = await StartAsync();
            // The Z report is reached through IReport, and its receipt must be typed ZReport.
            var report = await ((IReport)eft).ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, report.Receipt.ReceiptType);
        }

        [Fact]
        public async Task CardDataIsReadFromThePresentedCard()
        {
            var (_, eft) = await StartAsync();
            // No purchase precedes this read. The result is looked up by the keys "CardName" and
            // "pan", and the pan is masked like the purchase's card number.
            var data = await ((ICardData)eft).GetCardData();
            Assert.Equal("VISA", data["CardName"]);
            Assert.Equal("492500******0004", data["pan"]);
        }

        [Fact]
        public async Task CardDataRightAfterAVoidIsRead()
        {
            var (_, eft) = await StartAsync();
            // A purchase and its matching void run first, and the card read that follows must
            // still return the card name.
            await ((IPED)eft).PurchaseAsync(Purchase(30m, "P-card"));
            await ((IPED)eft).VoidAsync(new VoidRequest { TransactionId = "V-card", AmountBreakdown = new AmountBreakdown { TotalAmount = 30m, CurrencyCode = CurrencyCode.DKK }, OriginalIds = new TransactionIdentification { TransactionId = "P-card" } });
            var data = await ((ICardData)eft).GetCardData();
            Assert.Equal("VISA", data["CardName"]);
        }

        [Fact]
        public async Task CancelOfAWaitingTwoStepSaleLetsTheNextSaleStart()
        {
            var (_, eft) = await StartAsync(paymentMode: "Dual");
            var waiting = await ((IPED)eft).PurchaseAsync(Purchase(15m));
            Assert.Equal("SurchargeNeeded", waiting.EftMessage);
            // The cancel targets the 15 sale left at the surcharge step, and a 100 ms pause
            // follows before the next sale. That sale must answer within 10 s, since WaitAsync
            // throws TimeoutException otherwise. It must reach its own surcharge step with 2.22,
            // showing it did not pick up the cancelled 15.
            await ((ICancel)eft).CancelAsync();
            await Task.Delay(100);
            var next = await ((IPED)eft).PurchaseAsync(Purchase(2.22m)).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("SurchargeNeeded", next.EftMessage);
            Assert.Equal(2.22m, next.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task ANewSaleWhileATwoStepSaleWaitsIsNotFinishedOnTheWaitingCard()
        {
            var (_, eft) = await StartAsync(paymentMode: "Dual");
            // No cancel is sent here, so the 15 sale stays at the surcharge step. The second
            // purchase must fail with EAException within the 10 s bound instead of being
            // completed.
            var waiting = await ((IPED)eft).PurchaseAsync(Purchase(15m));
            Assert.Equal("SurchargeNeeded", waiting.EftMessage);
            // The terminal still holds the waiting sale's card, so the other sale cannot start.
            await Assert.ThrowsAsync<EAException>(() => ((IPED)eft).PurchaseAsync(Purchase(2.22m)).WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public async Task VoiceAuthorisationAndSignatureCheckAnswerTheTerminal()
        {
            var (_, eft) = await StartAsync();
            // 10.52 is expected to stop at VoiceAuthenticationNeeded. Confirming with the code
            // "1234" through IVoiceAuthentication finishes it approved, with voice as the
            // verification method.
            var voice = await ((IPED)eft).PurchaseAsync(Purchase(10.52m));
            Assert.Equal(ResultCode.VoiceAuthenticationNeeded, voice.ResultCode);
            var approved = await ((IVoiceAuthentication)eft).ConfirmVoiceAuthenticationAsync("1234");
            Assert.Equal(AuthorizationStatus.Approved, approved.AuthorizationStatus);
            Assert.Equal(EFTVerificationMethod.VoiceAuthentication, approved.VerificationMethod);

            // 10.53 is expected to ask for a signature check. Rejecting it with
            // VerifySignatureAsync(false) must yield Declined within 10 s.
            var signature = await ((IPED)eft).PurchaseAsync(Purchase(10.53m));
            Assert.Equal(ResultCode.SignatureVerificationNeeded, signature.ResultCode);
            var declined = await ((ISignatureVerification)eft).VerifySignatureAsync(false).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(AuthorizationStatus.Declined, declined.AuthorizationStatus);
        }
    }
}
