/*
 * Tests the Ixdara Nordic plugin through its Domain interfaces against the VIM SDK terminal. Most
 * outcomes follow from the amount sent: 20 needs no verification, 100 an online PIN, and 600, 700
 * and 800 a signature. Each plugin gets a new random id and its own TCP port from a shared
 * counter. It also gets a settings folder, ECR1 as both POS and merchant id, and the refund
 * password. Tests that reuse a port show that what the terminal stores, such as the last
 * transaction, survives a new plugin instance on that port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Nordic.Standard;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 061: the Ixdara Nordic plugin as the factory makes it, against the VIM SDK replacement
    /// (stubs/Ixdara.Vim.Api), whose terminal answers through the SDK's listener callbacks.
    /// </summary>
    public class IxdaraNordicTests
    {
        /// <summary>
        /// The counter is shared by all tests and advanced with Interlocked.Increment, so tests
        /// running in parallel each get their own port, starting at 19601.
        /// </summary>
        private static int _nextPort = 19600;

        private static async Task<EAManagement> NewPluginAsync(int port = 0, string password = "4321", bool autoSignature = false)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.FilePath, Path.Combine(TestSettingsFolder.Path, "vim"));
            // A port of 0 means take the next counter value. Passing a port explicitly lets a
            // second plugin reach the same terminal.
            settings.UpdateValue(SettingType.MainPort, port == 0 ? Interlocked.Increment(ref _nextPort) : port);
            settings.UpdateValue(SettingType.TimeoutValue, 2);
            settings.UpdateValue(SettingType.POSId, "ECR1");
            settings.UpdateValue(SettingType.MerchantID, "ECR1");
            // The refund flow answers the terminal's password prompt with this value, and an empty
            // password fails that check.
            settings.UpdateValue(SettingType.Password, password);
            // When this is true, the plugin approves the signature itself and returns the final
            // result instead of stopping at Pending.
            settings.UpdateValue(SettingType.AutoApproveSignature, autoSignature);
            await eam.InitAsync();
            return eam;
        }

        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.NOK }
        };

        /// <summary>
        /// Value holds a bool: true accepts the signature and false rejects it.
        /// </summary>
        private static Verification Signature(bool accepted) => new Verification { VerificationType = VerificationType.Signature, Value = accepted };

        [Fact]
        public async Task InitAndTerminate_LogInAndOut()
        {
            var eam = await NewPluginAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());

            await eam.TerminateAsync();

            Assert.Equal(ConnectionStatus.UnInitialised, await eam.GetConnectionStatusAsync());
        }

        [Theory]
        [InlineData(20, AuthorizationStatus.Approved, EFTVerificationMethod.None)]
        [InlineData(100, AuthorizationStatus.Approved, EFTVerificationMethod.OnlinePIN)]
        [InlineData(12.51, AuthorizationStatus.Declined, EFTVerificationMethod.OnlinePIN)]
        public async Task Purchase_MapsTheTerminalResult(double amount, AuthorizationStatus status, EFTVerificationMethod method)
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var request = Purchase((decimal)amount);

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(method, response.VerificationMethod);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal((decimal)amount, response.AmountBreakdown.TotalAmount);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            Assert.Equal(ReceiptType.Merchant, response.MerchantReceipt.ReceiptType);
            // The invariant-culture format keeps the dot separator, so the expected line matches
            // whatever the machine's culture is. For example, 12.51 gives AMOUNT 12.51.
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.StartsWith("AMOUNT " + ((decimal)amount).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Theory]
        [InlineData(true, AuthorizationStatus.Approved)]
        [InlineData(false, AuthorizationStatus.Declined)]
        public async Task Purchase_WithSignature_WaitsForTheTill(bool accepted, AuthorizationStatus status)
        {
            var eft = (await NewPluginAsync()).GetEFT();

            // At 600 the terminal asks for a signature, and the purchase returns Pending with the
            // prompt text. VerifyAsync, called with the purchase's Ids, delivers the till's answer
            // and finishes the purchase.
            var pending = await ((IPED)eft).PurchaseAsync(Purchase(600m));
            var final = await ((IVerification)eft).VerifyAsync(new List<Verification> { Signature(accepted) }, pending.Ids);

            Assert.Equal(AuthorizationStatus.Pending, pending.AuthorizationStatus);
            Assert.Contains(pending.VerificationInfo, v => v.VerificationType == VerificationType.Signature && v.DisplayText == "SIGNATURE OK?");
            Assert.Equal(status, final.AuthorizationStatus);
            Assert.Equal(EFTVerificationMethod.Signature, final.VerificationMethod);
            Assert.Equal(600m, final.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Purchase_WithAutoApprovedSignature_ReturnsTheFinalResult()
        {
            var eft = (IPED)(await NewPluginAsync(autoSignature: true)).GetEFT();

            var response = await eft.PurchaseAsync(Purchase(700m));

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            // With auto approval, the signature line appears on the merchant receipt of the single
            // response.
            Assert.Contains(response.MerchantReceipt.Lines, l => l.Line.StartsWith("SIGNATURE"));
        }

        [Theory]
        [InlineData("4321", ResultCode.Success, AuthorizationStatus.Approved)]
        [InlineData("", ResultCode.Error, AuthorizationStatus.None)]
        public async Task Refund_AnswersThePasswordPrompt(string password, ResultCode result, AuthorizationStatus status)
        {
            var eft = (IPED)(await NewPluginAsync(password: password)).GetEFT();

            var response = await eft.RefundAsync(new RefundRequest
            {
                TransactionId = "R1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.NOK }
            });

            Assert.Equal(result, response.ResultCode);
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(15m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Refund_WithThePasswordSetThroughTheHub_PassesThePasswordCheck()
        {
            var eam = await NewPluginAsync(password: "");
            // The hub hands the value on as it arrives: a JsonElement.
            var accepted = eam.GetSettingsService().UpdateValue(SettingType.Password, JsonDocument.Parse("\"4321\"").RootElement);

            var response = await ((IPED)eam.GetEFT()).RefundAsync(new RefundRequest
            {
                TransactionId = "R2",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 15m, CurrencyCode = CurrencyCode.NOK }
            });

            // The refund passes the password check. That shows UpdateValue stored the string held
            // inside the JsonElement, after the plugin was first set up with an empty password.
            Assert.True(accepted);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
        }

        [Fact]
        public async Task Void_ReversesTheOriginalOnce()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(42m));
            var voidRequest = new VoidRequest
            {
                TransactionId = "V1",
                OriginalIds = purchase.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 42m, CurrencyCode = CurrencyCode.NOK }
            };

            // The same request is sent twice. The terminal reverses the purchase once and declines
            // the repeat, and the repeat still echoes the request's TransactionId.
            var reversed = await eft.VoidAsync(voidRequest);
            var again = await eft.VoidAsync(voidRequest);

            Assert.Equal(AuthorizationStatus.Approved, reversed.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, reversed.TransactionType);
            Assert.Equal(42m, reversed.AmountBreakdown.TotalAmount);
            // AdditionalId is a JSON object here. Its Id differs between the purchase and the
            // reversal, so the void is a separate terminal transaction.
            Assert.NotEqual((string)JObject.Parse(purchase.Ids.AdditionalId)["Id"], (string)JObject.Parse(reversed.Ids.AdditionalId)["Id"]);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
            Assert.Equal("V1", again.Ids.TransactionId);
        }

        [Fact]
        public async Task LastTransaction_AsksTheTerminalForTheStoredService()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(55m));

            var last = await eft.GetLastTransactionAsync();
            // The raw data is the terminal's stored record as text, and it contains the EFT
            // transaction id.
            var raw = await eft.GetLastRawTransactionDataAsync();

            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(55m, last.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.NOK, last.AmountBreakdown.CurrencyCode);
            Assert.Contains(purchase.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task LastTransaction_ReportsTheApprovalCode()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var purchase = await eft.PurchaseAsync(Purchase(56m));

            var last = await eft.GetLastTransactionAsync();

            Assert.False(string.IsNullOrEmpty(purchase.Ids.AuthCode));
            Assert.Equal(purchase.Ids.AuthCode, last.Ids.AuthCode);
        }

        [Fact]
        public async Task LastTransaction_WithNoStoredService_PrintsTheLastReceipts()
        {
            // The first and restarted plugins share a port. The empty plugin gets a fresh port
            // whose terminal has nothing stored, so GetLastTransactionAsync throws EFTException
            // there.
            var port = Interlocked.Increment(ref _nextPort);
            var first = (IPED)(await NewPluginAsync(port)).GetEFT();
            await first.PurchaseAsync(Purchase(61m));
            var empty = (IPED)(await NewPluginAsync()).GetEFT();
            var restarted = (IPED)(await NewPluginAsync(port)).GetEFT();

            await Assert.ThrowsAsync<EFTException>(() => empty.GetLastTransactionAsync());
            // The restarted plugin finds no stored service record, so it falls back to the
            // terminal's last receipts, which still hold the 61.00 purchase.
            var last = await restarted.GetLastTransactionAsync();

            Assert.Equal(ReceiptType.Merchant, last.MerchantReceipt.ReceiptType);
            Assert.Contains(last.MerchantReceipt.Lines, l => l.Line == "MERCHANT COPY");
            Assert.Contains(last.CustomerReceipt.Lines, l => l.Line == "AMOUNT 61.00 NOK");
        }

        [Fact]
        public async Task Reports_XShowsTheShiftAndZReconciles()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            await ((IPED)eft).PurchaseAsync(Purchase(10m));
            await ((IPED)eft).PurchaseAsync(Purchase(20m));

            var x = await ((IReport)eft).XReportAsync();
            var z = await ((IReport)eft).ZReportAsync();
            var after = await ((IReport)eft).XReportAsync();

            Assert.Equal(ReceiptType.XReport, x.Receipt.ReceiptType);
            // Each line gives type, count and total, so purchases of 10 and 20 give PURCHASE 2
            // 30.00. The Z report shows the same totals and then resets them, so the next X report
            // shows PURCHASE 0 0.00.
            Assert.Contains(x.Receipt.Lines, l => l.Line == "PURCHASE 2 30.00");
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            Assert.Contains(z.Receipt.Lines, l => l.Line == "PURCHASE 2 30.00");
            Assert.Contains(after.Receipt.Lines, l => l.Line == "PURCHASE 0 0.00");
        }

        [Fact]
        public async Task Cancel_AbortsTheWaitingTransaction()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            // At 800 the purchase stops at Pending for a signature, and CancelAsync aborts it. The
            // later VerifyAsync cannot complete it: the status stays Pending and the message
            // starts with Cancelled.
            var pending = await ((IPED)eft).PurchaseAsync(Purchase(800m));

            await ((ICancel)eft).CancelAsync();
            var final = await ((IVerification)eft).VerifyAsync(new List<Verification> { Signature(true) }, pending.Ids);

            Assert.Equal(AuthorizationStatus.Pending, final.AuthorizationStatus);
            Assert.StartsWith("Cancelled", final.EftMessage);
        }
    }
}
