/*
 * Drives the Ixdara UK plugin through EAManagement against a local terminal server that each test
 * starts on its own port and stops when the test is disposed. Plugin() writes the settings and
 * initialises the plugin, and Session() adds a started session. Each test then runs purchases,
 * refunds, prompts, reports or reprints and checks the mapped results. The purchase amount in each
 * test picks how the terminal server answers, and the asserts pin down the result the plugin must
 * map from that answer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.UK.Standard;
using Xunit;

namespace MelveDex.Tests
{
    public class IxdaraUKTests : IDisposable
    {
        /// <summary>
        /// Cancelled in Dispose; the same token goes to the terminal server's RunAsync.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own terminal server
        /// and port.
        /// </summary>
        public IxdaraUKTests()
        {
            port = StandInPorts.FreePair(1);
            // The task is discarded rather than awaited, so the server keeps running in the
            // background while the test talks to it.
            _ = new StandIns.IxdaraUKTerminal().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        /// <summary>The plugin sizes its sockets' timeout when it is made, so the timeout is stored first under the same id.</summary>
        private async Task<EAManagement> Plugin()
        {
            // A fresh id per call keeps one test's stored settings from reaching another test's
            // plugin.
            var id = Guid.NewGuid().ToString("N");
            new EAManagement(id).GetSettingsService().UpdateValue(SettingType.TimeoutValue, 5000);
            var eam = new EAManagement(id);
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            // The status connection uses whatever port StatusPortOf gives for the main port, so it
            // matches the terminal server started in the constructor.
            settings.UpdateValue(SettingType.SecondaryPort, StandIns.IxdaraUKTerminal.StatusPortOf(port));
            settings.UpdateValue(SettingType.DelayValue, 0);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// Every transaction test starts here. The assert makes a failed session start stop the
        /// test before any payment call is made.
        /// </summary>
        private async Task<(EAManagement eam, EFT eft)> Session()
        {
            var eam = await Plugin();
            // The result is cast to the plugin's EFT class, and the tests call that class
            // directly.
            var eft = (EFT)eam.GetEFT();
            Assert.Equal(SessionResponse.Success, await eft.StartSessionAsync("s"));
            return (eam, eft);
        }

        /// <summary>
        /// Only the total and GBP are set; cashback and tip stay at their defaults.
        /// </summary>
        private static AmountBreakdown Amount(decimal total) => new AmountBreakdown { TotalAmount = total, CurrencyCode = CurrencyCode.GBP };

        [Fact]
        public async Task Pairing_LogsInAndOut()
        {
            // No session is opened; pairing works on the management object alone. Pair and unpair
            // each flip the state that IsPairedAsync reports.
            var eam = await Plugin();
            Assert.False(await eam.IsPairedAsync());
            Assert.True(await eam.PairDeviceAsync());
            Assert.True(await eam.IsPairedAsync());
            Assert.True(await eam.UnpairDeviceAsync());
            Assert.False(await eam.IsPairedAsync());
        }

        [Fact]
        public async Task Purchase_LogsInWhenAsked_AndIsAuthorisedWithReceipts()
        {
            var (eam, eft) = await Session();
            // The transaction id sent in the request comes back as the EFT transaction id, and
            // both receipt copies come with the result.
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "REF1", AmountBreakdown = Amount(12.50m) });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, result.TransactionType);
            Assert.Equal(12.50m, result.AmountBreakdown.TotalAmount);
            Assert.Equal("REF1", result.Ids.EFTTransactionId);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, result.VerificationMethod);
            Assert.Contains("*** MERCHANT COPY ***", result.MerchantReceipt.GetReceiptText());
            Assert.Contains("*** CUSTOMER COPY ***", result.CustomerReceipt.GetReceiptText());
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task Refund_IsARefund()
        {
            var (eam, eft) = await Session();
            var result = await eft.RefundAsync(new RefundRequest { TransactionId = "REF2", AmountBreakdown = Amount(3.00m) });
            Assert.Equal(TransactionType.Refund, result.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            // This plugin refuses a void with EFTException, even for an empty request.
            await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest()));
            await eft.FinishSessionAsync();
        }

        [Theory]
        [InlineData(true, AuthorizationStatus.Approved)]
        [InlineData(false, AuthorizationStatus.Declined)]
        public async Task SignatureCheck_DecidesTheOutcome(bool accepted, AuthorizationStatus expected)
        {
            var (eam, eft) = await Session();
            // At 20.18 the purchase stops at SignatureVerificationNeeded, and the merchant copy
            // for signing is already there. VerifySignatureAsync then settles it: true gives
            // Approved and false gives Declined.
            var ask = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "SIG", AmountBreakdown = Amount(20.18m) });
            Assert.Equal(ResultCode.SignatureVerificationNeeded, ask.ResultCode);
            Assert.Contains("MERCHANT COPY", ask.MerchantReceipt.GetReceiptText());
            var result = await eft.VerifySignatureAsync(accepted);
            Assert.Equal(expected, result.AuthorizationStatus);
            await eft.FinishSessionAsync();
        }

        /// <summary>Each prompt the stand-in raises on its pence, answered yes or no; a null text means no customer copy.</summary>
        [Theory]
        [InlineData(40.24, VerificationType.VoiceAuthentication, "AB1234", AuthorizationStatus.Approved, 0, "AB1234")]
        [InlineData(40.24, VerificationType.VoiceAuthentication, "", AuthorizationStatus.Declined, 0, "DECLINED")]
        [InlineData(50.20, VerificationType.AuthCode, true, AuthorizationStatus.Approved, 0, "005020")]
        [InlineData(50.20, VerificationType.AuthCode, false, AuthorizationStatus.Declined, 0, "DECLINED")]
        [InlineData(60.11, VerificationType.CashbackAmount, 5.00, AuthorizationStatus.Approved, 5, "GBP65.11")]
        [InlineData(60.11, VerificationType.CashbackAmount, 0, AuthorizationStatus.Approved, 0, "GBP60.11")]
        [InlineData(70.56, VerificationType.PrintReceipt, true, AuthorizationStatus.Approved, 0, "CUSTOMER COPY")]
        [InlineData(70.56, VerificationType.PrintReceipt, false, AuthorizationStatus.Approved, 0, null)]
        public async Task Prompts_AreAnswered_AndTheAnswerIsCarriedOut(double amount, VerificationType type, object answer, AuthorizationStatus expected, double cashback, string customerCopy)
        {
            // Amounts arrive as double because attribute arguments cannot be decimal; they are
            // cast back before use. For example, 60.11 with a 5.00 cashback answer gives a
            // cashback of 5 and a receipt showing GBP65.11, which is the total plus the cashback.
            var (eam, eft) = await Session();
            var ask = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "ASK", AmountBreakdown = Amount((decimal)amount) });
            Assert.Equal(type, ask.VerificationInfo.Single().VerificationType);
            // The answer is boxed as object, so its type depends on the prompt: a string code, a
            // bool, or a double cashback. ask.Ids ties the answer to the purchase that raised the
            // prompt.
            var result = await eft.VerifyAsync(new System.Collections.Generic.List<Verification> { new Verification { VerificationType = type, Value = answer } }, ask.Ids);
            Assert.Equal(expected, result.AuthorizationStatus);
            Assert.Equal((decimal)cashback, result.AmountBreakdown.CashbackAmount);
            // A PrintReceipt answer of false leaves the customer receipt with no lines at all,
            // rather than a receipt without the copy heading.
            if (customerCopy == null)
                Assert.Empty(result.CustomerReceipt.Lines);
            else
                Assert.Contains(customerCopy, result.CustomerReceipt.GetReceiptText());
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task CashbackWithPence_UnderACommaDecimalCulture_IsTheCashbackTaken()
        {
            // de-DE writes decimals with a comma, so 1.50 comes out as 1,50 under it. The test
            // checks that the cashback still comes back as exactly 1.50.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var (eam, eft) = await Session();
                var ask = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "CB", AmountBreakdown = Amount(60.11m) });
                var result = await eft.VerifyAsync(new System.Collections.Generic.List<Verification> { new Verification { VerificationType = VerificationType.CashbackAmount, Value = 1.50m } }, ask.Ids);
                Assert.Equal(1.50m, result.AmountBreakdown.CashbackAmount);
                await eft.FinishSessionAsync();
            }
            finally
            {
                // The caller's culture is restored even when an assert throws, so the next code
                // does not run under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task RefusedAmount_LeavesTheStatusLineForTheNextPurchase()
        {
            var (eam, eft) = await Session();
            // An ordinary purchase comes first, so the refused one arrives on a line that has
            // already been used.
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "FIRST", AmountBreakdown = Amount(1.00m) });
            // A negative total is rejected with this exact message. Per the test's name, the
            // status line must stay usable, and the approved 12.34 purchase that follows is the
            // check of that.
            var refused = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(new PurchaseRequest { TransactionId = "NEG", AmountBreakdown = Amount(-4m) }));
            Assert.Equal("Amount is missing", refused.Message);
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "NEXT", AmountBreakdown = Amount(12.34m) });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task AResultLineOf19Fields_IsApproved()
        {
            var (eam, eft) = await Session();
            // At 8.19 the terminal server answers with a result line of 19 fields, per the test's
            // name. The total must still be read from it.
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "SHORT", AmountBreakdown = Amount(8.19m) });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(8.19m, result.AmountBreakdown.TotalAmount);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task DeclinedCard_IsDeclined()
        {
            var (eam, eft) = await Session();
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "DEC", AmountBreakdown = Amount(7.05m) });
            Assert.Equal(AuthorizationStatus.Declined, result.AuthorizationStatus);
            Assert.Equal("DECLINED", result.EftMessage);
            await eft.FinishSessionAsync();
        }

        [Fact]
        public async Task LastTransaction_AndRawData_WithDuplicateReceipts()
        {
            var (eam, eft) = await Session();
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "LAST", AmountBreakdown = Amount(8.80m) });
            // The raw data is the comma-separated result line, so the reference appears between
            // commas.
            var raw = await eft.GetLastRawTransactionDataAsync();
            Assert.Contains(",LAST,", raw);
            // A new session is opened before the query, as it is before each report below. On a
            // recalled transaction the reference is in AdditionalId, and the receipt is marked as
            // a duplicate.
            await eft.StartSessionAsync("s2");
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(8.80m, last.AmountBreakdown.TotalAmount);
            Assert.Equal("LAST", last.Ids.AdditionalId);
            Assert.Contains("DUPLICATE", last.CustomerReceipt.GetReceiptText());
        }

        [Fact]
        public async Task Reports_TotalTheBatch_AndZClearsIt()
        {
            var (eam, eft) = await Session();
            // A purchase of 10.00 and a refund of 4.00 net to 6.00. The X report shows 6.00, the Z
            // report also shows 6.00, and the X report after the Z shows 0.00, because the Z
            // cleared the batch.
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "R1", AmountBreakdown = Amount(10.00m) });
            await eft.RefundAsync(new RefundRequest { TransactionId = "R2", AmountBreakdown = Amount(4.00m) });
            await eft.StartSessionAsync("s2");
            var x = await eft.XReportAsync();
            Assert.Contains(x.Receipt.Lines, l => l.Line.Trim() == "NET 6.00");
            await eft.StartSessionAsync("s3");
            var z = await eft.ZReportAsync();
            Assert.Contains(z.Receipt.Lines, l => l.Line.Trim() == "NET 6.00");
            await eft.StartSessionAsync("s4");
            var after = await eft.XReportAsync();
            Assert.Contains(after.Receipt.Lines, l => l.Line.Trim() == "NET 0.00");
        }

        [Theory]
        [InlineData(ReceiptType.Merchant)]
        [InlineData(ReceiptType.Customer)]
        public async Task ReprintByType_GivesADuplicateOfThatType(ReceiptType type)
        {
            var (eam, eft) = await Session();
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "DUP", AmountBreakdown = Amount(6.60m) });
            // The printer service is cast to IReprintReceiptType so one call can ask for a receipt
            // of a given type. For a merchant or customer type, it returns a duplicate of the last
            // sale's receipt.
            var printer = (IReprintReceiptType)eam.GetPrinterService();
            var receipt = (Receipt)await printer.PrintAsync(type);
            Assert.Equal(type, receipt.ReceiptType);
            Assert.Contains("DUPLICATE", receipt.GetReceiptText());
        }

        [Theory]
        [InlineData(ReceiptType.XReport)]
        [InlineData(ReceiptType.ZReport)]
        public async Task PrintByReportType_GivesThatReport(ReceiptType type)
        {
            var (eam, eft) = await Session();
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "REP", AmountBreakdown = Amount(5.50m) });
            var printer = (IReprintReceiptType)eam.GetPrinterService();
            // For a report type, the same print call returns that report, and it includes the
            // single 5.50 sale.
            var receipt = (Receipt)await printer.PrintAsync(type);
            Assert.Equal(type, receipt.ReceiptType);
            Assert.Contains(receipt.Lines, l => l.Line.Trim() == "NET 5.50");
        }
    }
}
