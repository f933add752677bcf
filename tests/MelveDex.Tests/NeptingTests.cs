/*
 * Runs the Nepting plugin through xUnit facts and theories, each starting with StartAsync.
 * StartAsync can start the cashier UI client on a free port, builds an EAManagement and writes its
 * settings. It then clears the stored login token, runs Init, waits for a fresh token and returns
 * the EFT with its progress messages collected. Tests then call purchase, refund, void and
 * last-transaction methods and check the mapped responses, receipts and progress lines. The static
 * constructor sets the install-folder variable once, and the missing-library test changes it and
 * restores it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Nepting;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// The Nepting plugin (001) the way the service drives it: EAManagement as the factory makes it, its
    /// settings through its own settings service, Init (which logs in), then GetEFT() and the Domain calls,
    /// against the native library's replacement (stubs/NepPosDLL, built into NepPosDLL/NepPosDLL32.dll beside
    /// the plugin, the install folder MELVEDEX_NEPPOSDLL_DIR names) and the cashier UI stand-in (neptingui).
    /// The library keeps one terminal per process and the plugin one login store, so these tests run one
    /// after another in this class.
    /// </summary>
    public class NeptingTests : IDisposable
    {
        /// <summary>
        /// Folder under the test output directory that MELVEDEX_NEPPOSDLL_DIR points at. It is also
        /// the value the missing-library test puts back.
        /// </summary>
        private static readonly string InstallFolder = Path.Combine(AppContext.BaseDirectory, "NepPosDLL");
        /// <summary>
        /// Store opened under the plugin's name, so tests can clear and read the login token
        /// directly; it is static and shared by every test in the class.
        /// </summary>
        private static readonly KeyValueStoreService Store = new KeyValueStoreService("MelveDex.Plugin.Nepting");
        /// <summary>
        /// Cancelled in Dispose, which ends the UI client loop started by StartAsync.
        /// </summary>
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        /// <summary>
        /// xUnit makes a new instance per test, so each test's UI client gets its own free port.
        /// </summary>
        private readonly int _uiPort = StandInPorts.Free();
        /// <summary>
        /// Progress messages raised by the EFT; the handler adds under a lock because
        /// ProgressUpdate can fire off the test's thread.
        /// </summary>
        private readonly List<string> _progress = new List<string>();
        /// <summary>
        /// Kept so a test can reach the settings service after StartAsync has returned the EFT.
        /// </summary>
        private EAManagement _eam;

        /// <summary>
        /// A static constructor runs before the first instance exists, so the variable is set
        /// before any EAManagement looks for the library.
        /// </summary>
        static NeptingTests()
        {
            Environment.SetEnvironmentVariable("MELVEDEX_NEPPOSDLL_DIR", InstallFolder);
        }

        public void Dispose() => _stop.Cancel();

        /// <summary>
        /// Defaults start the UI client and enable both receipt questions; tests that need an
        /// unanswered prompt pass false for all three.
        /// </summary>
        private async Task<EFT> StartAsync(bool ui = true, bool askCustomer = true, bool askMerchant = true)
        {
            if (ui)
            {
                // Started without awaiting; it keeps answering the terminal's prompts until _stop
                // is cancelled.
                _ = new NeptingUiStandIn().RunAsync(_uiPort, _stop.Token);
            }
            // A fresh name per call, so the settings written below belong to this test's instance
            // only.
            var eam = _eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            Assert.True(settings.UpdateValue(SettingType.MessagePort, "127.0.0.1:8888"));
            Assert.True(settings.UpdateValue(SettingType.SecondaryPort, _uiPort));
            // Log folder under the test settings folder, outside the build output.
            Assert.True(settings.UpdateValue(SettingType.FilePath, Path.Combine(TestSettingsFolder.Path, "nepting-logs")));
            Assert.True(settings.UpdateValue(SettingType.TimeoutValue, 5));
            Assert.True(settings.UpdateValue(SettingType.AskPrintCustomerReceipt, askCustomer));
            Assert.True(settings.UpdateValue(SettingType.AskPrintMerchantReceipt, askMerchant));
            // Cleared so the wait below sees the token from this Init, not one left by an earlier
            // test.
            Store.AddOrUpdateString("login_token", "");
            await eam.InitAsync();
            // Init logs in in the background; its token lands in the plugin's store.
            for (var i = 0; i < 250 && string.IsNullOrEmpty(Store.GetString("login_token")); i++)
            {
                // At most 250 polls 20 ms apart, about five seconds. If no token arrives, the loop
                // just ends and StartAsync goes on, and the login test then fails on its pattern.
                await Task.Delay(20);
            }
            // Cast to the concrete EFT, because ProgressUpdate is only reachable there.
            var eft = (EFT)eam.GetEFT();
            // Subscribed after Init, so only messages from the test's own transaction calls are
            // collected.
            eft.ProgressUpdate += message => { lock (_progress) _progress.Add(message); };
            return eft;
        }

        /// <summary>
        /// Builds a purchase that defaults to a credit tender, an empty QR code and EUR; only the
        /// QR tests pass a tender and code.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount, string id, TenderType tender = TenderType.Credit, string qr = "", CurrencyCode currency = CurrencyCode.EUR) => new PurchaseRequest
        {
            TransactionId = id,
            TenderType = tender,
            QRCode = qr,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = currency }
        };

        /// <summary>
        /// Lines are trimmed and joined with newlines, so padding on a receipt line does not stop
        /// Contains from matching its text.
        /// </summary>
        private static string Text(Receipt receipt) => string.Join("\n", receipt.Lines.Select(l => l.Line.Trim()));

        [Fact]
        public async Task InitLogsInAndStoresTheTerminalsToken()
        {
            await StartAsync();
            // The token must be TK, then today's date from the local clock as yyyyMMdd, then
            // digits, then the merchant code.
            Assert.Matches("^TK" + DateTime.Now.ToString("yyyyMMdd") + "[0-9]+YOUR_MERCHANT_CODE$", Store.GetString("login_token"));
        }

        [Fact]
        public async Task CardPurchaseIsApprovedWithItsReceiptsAndTheTerminalsDisplayIsPublished()
        {
            var eft = await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(12.50m, "NEP-1"));
            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.50m, response.AmountBreakdown.TotalAmount);
            Assert.Equal("NEP-1", response.Ids.TransactionId);
            Assert.Equal("VISA", response.CardDetails.CardIssuer);
            Assert.Equal("497010XXXXXX0014", response.CardDetails.CardNumber);
            Assert.Equal(EFTVerificationMethod.None, response.VerificationMethod);
            Assert.Contains("MONTANT 12.50 EUR", Text(response.CustomerReceipt));
            Assert.Contains("TICKET COMMERCANT", Text(response.MerchantReceipt));
            // A progress message can carry two display lines joined by a newline, here the amount
            // and the card prompt.
            Assert.Contains("12.50 EUR\nPRESENTEZ CARTE", _progress);
        }

        [Fact]
        public async Task AboveTheCeilingTheCardsApplicationIsPickedFromTheTerminalsMenu()
        {
            var eft = await StartAsync();
            // Unlike the 12.50 sale, 150 brings up the application menu that the UI client
            // answers.
            var response = await eft.PurchaseAsync(Purchase(150m, "NEP-2"));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            // The UI client picked the menu's first entry.
            Assert.Equal("CB", response.CardDetails.CardIssuer);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, response.VerificationMethod);
        }

        [Fact]
        public async Task QrPurchaseWithItsCodeIsApprovedAfterTheDisplayIsAcknowledged()
        {
            var eft = await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(8m, "NEP-3", TenderType.QR, "WALLET-98765"));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("QR", response.CardDetails.CardIssuer);
            // The card number is XXXX plus the last four characters of the QR code given,
            // WALLET-98765 giving XXXX8765.
            Assert.Equal("XXXX8765", response.CardDetails.CardNumber);
            Assert.Contains("8.00 EUR\nLECTURE QR CODE", _progress);
        }

        [Fact]
        public async Task QrPurchaseWithoutItsCodeTakesTheCodeEnteredAtTheUi()
        {
            var eft = await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(9m, "NEP-4", TenderType.QR));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            // The entry asks for 6 to 20 characters; the UI client typed 123456.
            Assert.Equal("XXXX3456", response.CardDetails.CardNumber);
        }

        [Fact]
        public async Task RefundIsConfirmedAtTheUiAndApproved()
        {
            var eft = await StartAsync();
            // The refund goes through only because the UI client confirms the terminal's question.
            var response = await eft.RefundAsync(new RefundRequest { TransactionId = "NEP-5", AmountBreakdown = new AmountBreakdown { TotalAmount = 4.20m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, response.TransactionType);
            Assert.Equal(4.20m, response.AmountBreakdown.TotalAmount);
            Assert.Contains("Refund", Text(response.CustomerReceipt));
        }

        [Fact]
        public async Task VoidReversesTheNamedPurchaseOnce()
        {
            var eft = await StartAsync();
            var sale = await eft.PurchaseAsync(Purchase(22m, "NEP-6"));
            // The void carries its own id, NEP-7, and names the sale through OriginalIds taken
            // from the purchase response.
            var voidRequest = new VoidRequest { TransactionId = "NEP-7", OriginalIds = new TransactionIdentification { TransactionId = sale.Ids.TransactionId }, AmountBreakdown = new AmountBreakdown { TotalAmount = 22m, CurrencyCode = CurrencyCode.EUR } };
            var voided = await eft.VoidAsync(voidRequest);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(22m, voided.AmountBreakdown.TotalAmount);

            // Sending the same request again reaches the terminal, which declines it because the
            // sale is already reversed.
            var again = await eft.VoidAsync(voidRequest);
            Assert.Equal(AuthorizationStatus.Declined, again.AuthorizationStatus);
            Assert.Equal(ResultCode.Error, again.ResultCode);
        }

        [Fact]
        public async Task LastTransactionAndItsRawDataRepeatTheLastSale()
        {
            var eft = await StartAsync();
            await eft.PurchaseAsync(Purchase(3.75m, "NEP-8"));
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal("NEP-8", last.Ids.TransactionId);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            Assert.Equal(3.75m, last.AmountBreakdown.TotalAmount);
            // The raw data is the terminal's text for the last sale, and it contains the cashier's
            // transaction id.
            Assert.Contains("NEP-8", await eft.GetLastRawTransactionDataAsync());
        }

        [Theory]
        [InlineData(true, true, true, true)]
        [InlineData(true, false, true, false)]
        [InlineData(false, false, false, false)]
        public async Task EachReceiptIsPrintedOnlyWhenItsQuestionIsAskedAndAnsweredYes(bool askCustomer, bool askMerchant, bool customerPrinted, bool merchantPrinted)
        {
            // Row two asks only the customer question: the customer receipt is printed, the
            // merchant one is not, and Check Printing still shows.
            var eft = await StartAsync(askCustomer: askCustomer, askMerchant: askMerchant);
            var response = await eft.PurchaseAsync(Purchase(5m, "NEP-9"));
            Assert.Equal(customerPrinted, response.CustomerReceipt.Mandatory);
            Assert.Equal(merchantPrinted, response.MerchantReceipt.Mandatory);
            // Check Printing is shown exactly when at least one receipt question is enabled.
            Assert.Equal(askCustomer || askMerchant, _progress.Contains("Check Printing"));
        }

        [Theory]
        // Amounts go to the terminal in minor units (rounded half to even) and come back from it.
        [InlineData(10.005, CurrencyCode.EUR, 10.00, "MONTANT 10.00 EUR")]
        [InlineData(10.015, CurrencyCode.USD, 10.02, "MONTANT 10.02 USD")]
        [InlineData(0.07, CurrencyCode.GBP, 0.07, "MONTANT 0.07 GBP")]
        public async Task TheAmountAndCurrencyReachTheTerminalAsItsFieldsAndComeBackMapped(decimal amount, CurrencyCode currency, decimal total, string receiptLine)
        {
            var eft = await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(amount, "NEP-10", currency: currency));
            // 10.005 EUR is 1000.5 minor units, which rounds to even 1000 and comes back as 10.00.
            // 10.015 USD is 1001.5, which rounds to 1002, or 10.02.
            Assert.Equal(total, response.AmountBreakdown.TotalAmount);
            Assert.Contains(receiptLine, Text(response.CustomerReceipt));
        }

        [Fact]
        public async Task ARefusedSaleIsDeclinedWithItsReceipt()
        {
            var eft = await StartAsync();
            var response = await eft.PurchaseAsync(Purchase(20.51m, "NEP-11"));
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            // A refused sale still returns a customer receipt, which carries REFUSE.
            Assert.Contains("REFUSE", Text(response.CustomerReceipt));
        }

        [Theory]
        // With no UI client the terminal's menu or question goes unanswered: the plugin answers it as
        // aborted and the terminal ends the transaction without a ticket.
        [InlineData("menu")]
        [InlineData("question")]
        public async Task APromptTheUiDoesNotAnswerAbortsTheTransaction(string prompt)
        {
            // Both receipt questions are off, so the only prompt is the menu or the refund
            // question that no client answers.
            var eft = await StartAsync(ui: false, askCustomer: false, askMerchant: false);
            // The 150 purchase brings up the menu and the refund brings up the confirmation
            // question.
            var response = prompt == "menu"
                ? await eft.PurchaseAsync(Purchase(150m, "NEP-12"))
                : await eft.RefundAsync(new RefundRequest { TransactionId = "NEP-13", AmountBreakdown = new AmountBreakdown { TotalAmount = 1m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Equal(AuthorizationStatus.Declined, response.AuthorizationStatus);
            Assert.Empty(response.CustomerReceipt.Lines);
        }

        [Fact]
        public async Task AVoidWithoutTheOriginalTransactionIsRefusedBeforeTheTerminalIsAsked()
        {
            var eft = await StartAsync();
            await eft.PurchaseAsync(Purchase(6m, "NEP-14"));
            // There are no OriginalIds, so the plugin throws EAException instead of sending a
            // void.
            await Assert.ThrowsAsync<EAException>(() => eft.VoidAsync(new VoidRequest { TransactionId = "NEP-15", AmountBreakdown = new AmountBreakdown { TotalAmount = 6m, CurrencyCode = CurrencyCode.EUR } }));
            // The last transaction is still the purchase, which shows the refused void never
            // reached the terminal.
            Assert.Equal("NEP-14", (await eft.GetLastTransactionAsync()).Ids.TransactionId);
        }

        [Fact]
        public async Task ALoginTheTerminalRefusesStopsTheSale()
        {
            var eft = await StartAsync();
            // No token stored: the sale logs in first, with a merchant code the terminal doesn't know.
            Assert.True(_eam.GetSettingsService().UpdateValue(SettingType.MerchantID, "NO SUCH MERCHANT"));
            // An empty token makes the sale log in first, using the merchant ID just set.
            Store.AddOrUpdateString("login_token", "");
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(Purchase(2m, "NEP-16")));
            // Checked through ToString, which also prints inner exceptions, so the text can come
            // from a wrapped error.
            Assert.Contains("Could not create Token", error.ToString());
        }

        [Fact]
        public void WithoutTheLibraryInItsInstallFolderThePluginIsNotMade()
        {
            // Points the plugin at a folder where the library is absent.
            Environment.SetEnvironmentVariable("MELVEDEX_NEPPOSDLL_DIR", Path.Combine(TestSettingsFolder.Path, "no-NepPosDLL"));
            try
            {
                // Building EAManagement fails at once with ArgumentException, before Init.
                Assert.Throws<ArgumentException>(() => new EAManagement("test-" + Guid.NewGuid().ToString("N")));
            }
            finally
            {
                // Restored in finally so later tests still find the library even if the assertion
                // fails.
                Environment.SetEnvironmentVariable("MELVEDEX_NEPPOSDLL_DIR", InstallFolder);
            }
        }
    }
}
