/*
 * Runs xUnit tests for the Point plugin against an IxdaraPointTerminal server listening on a main
 * and a secondary port, plus one direct test of ResponseHandler.ProcessResponse. xUnit makes a new
 * class instance per test, so each test gets its own ports and server, and Dispose stops them.
 * Start writes the address, both ports and a timeout before InitAsync, then returns the
 * EAManagement with its EFT. Each purchase, refund, void or pre-auth completes in a single call.
 * The request amount alone picks special outcomes such as the 1.06 decline or the 2.02 busy
 * terminal.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Ixdara.Point.Standard;
using Xunit;

namespace MelveDex.Tests
{
    public class IxdaraPointTests : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;

        public IxdaraPointTests()
        {
            // StandInPorts.FreePair(1) supplies the main port, and Start derives the secondary one
            // with SecondaryPortOf. The server task runs until Dispose cancels the token.
            port = StandInPorts.FreePair(1);
            _ = new StandIns.IxdaraPointTerminal().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        /// <summary>
        /// Settings are written before InitAsync, which reads them.
        /// </summary>
        private async Task<(EAManagement eam, EFT eft)> Start()
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            settings.UpdateValue(SettingType.SecondaryPort, StandIns.IxdaraPointTerminal.SecondaryPortOf(port));
            settings.UpdateValue(SettingType.TimeoutValue, 2);
            await eam.InitAsync();
            return (eam, (EFT)eam.GetEFT());
        }

        private static AmountBreakdown Amount(decimal total) => new AmountBreakdown { TotalAmount = total, CurrencyCode = CurrencyCode.USD };

        [Fact]
        public async Task Purchase_IsCapturedWithReceiptsAndIds()
        {
            var (eam, eft) = await Start();
            // The request sets only an id and an amount. The response must echo INV1, carry a new
            // EFT id and report OnlinePIN, and each receipt must start with its copy heading. The
            // connection status reads Active after the exchange.
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "INV1", AmountBreakdown = Amount(25.10m) });
            Assert.Equal(ResultCode.Success, result.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, result.TransactionType);
            Assert.Equal(25.10m, result.AmountBreakdown.TotalAmount);
            Assert.Equal("INV1", result.Ids.TransactionId);
            Assert.False(string.IsNullOrEmpty(result.Ids.EFTTransactionId));
            Assert.Equal(EFTVerificationMethod.OnlinePIN, result.VerificationMethod);
            Assert.Equal("MERCHANT COPY", result.MerchantReceipt.Lines[0].Line);
            Assert.Equal("CUSTOMER COPY", result.CustomerReceipt.Lines[0].Line);
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
        }

        [Fact]
        public async Task Refund_IsSentAsCredit()
        {
            var (eam, eft) = await Start();
            var result = await eft.RefundAsync(new RefundRequest { TransactionId = "INV2", AmountBreakdown = Amount(5.00m) });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, result.TransactionType);
            // The refund shows on the receipt as CREDIT 5.00.
            Assert.Contains("CREDIT 5.00", result.CustomerReceipt.GetReceiptText());
        }

        [Fact]
        public async Task Void_ReversesTheOriginal_AndASecondVoidFindsNothing()
        {
            var (eam, eft) = await Start();
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "INV3", AmountBreakdown = Amount(9.99m) });
            var voidRequest = new VoidRequest { TransactionId = "INV3V", OriginalIds = sale.Ids, AmountBreakdown = Amount(9.99m) };
            var result = await eft.VoidAsync(voidRequest);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, result.TransactionType);

            // A second void of the same sale does not throw. It comes back with ResultCode.Error
            // and AuthorizationStatus.None.
            var again = await eft.VoidAsync(new VoidRequest { TransactionId = "INV3W", OriginalIds = sale.Ids, AmountBreakdown = Amount(9.99m) });
            Assert.Equal(ResultCode.Error, again.ResultCode);
            Assert.Equal(AuthorizationStatus.None, again.AuthorizationStatus);
        }

        [Fact]
        public async Task PreAuth_ThenCompletion_FinalizesTheAuthorizedAmount()
        {
            var (eam, eft) = await Start();
            var auth = await eft.PreAuthAsync(new PurchaseRequest { TransactionId = "INV4", AmountBreakdown = Amount(40.00m) });
            Assert.Equal(TransactionType.PreAuth, auth.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, auth.AuthorizationStatus);
            // Completing at 35.00 out of the 40.00 authorized keeps 35.00 as the final total.
            var completion = await eft.FinalizePreAuthAsync(new FinalizePreAuthRequest { TransactionId = "INV4C", OriginalIds = auth.Ids, AmountBreakdown = Amount(35.00m) });
            Assert.Equal(TransactionType.FinalizePreAuth, completion.TransactionType);
            Assert.Equal(35.00m, completion.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task CardRead_GivesTheCardAndItsFields()
        {
            var (eam, eft) = await Start();
            // Card fields come back in KeyValuePairs, e.g. CARDHOLDER, with no RESULT key. Expiry
            // reads 1228 and the entry method is Swipe.
            var card = await eft.GetCardDetails(new Notification { DisplayText = "Swipe card" });
            Assert.Equal(ResultCode.Success, card.ResultCode);
            Assert.Equal("1228", card.CardExpiryDate);
            Assert.Equal(EntryMethod.Swipe, card.EntryMethod);
            Assert.Equal("TEST/CARD", card.KeyValuePairs["CARDHOLDER"]);
            Assert.False(card.KeyValuePairs.ContainsKey("RESULT"));
        }

        [Fact]
        public async Task Cancel_WithNothingInProgress_ReportsIt()
        {
            var (eam, eft) = await Start();
            // With no transaction running, CancelAsync throws an EFTException with the message No
            // transaction to cancel.
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.CancelAsync());
            Assert.Equal("No transaction to cancel", error.Message);
        }

        [Fact]
        public async Task TransactionQuery_AndLastTransaction_GiveTheStoredTransaction()
        {
            var (eam, eft) = await Start();
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "INV5", AmountBreakdown = Amount(12.00m) });
            // Looks up the sale by its Ids. The last transaction and the raw last data must refer
            // to the same sale.
            var found = await eft.GetTransactionAsync(sale.Ids);
            Assert.Equal(sale.Ids.EFTTransactionId, found.Ids.EFTTransactionId);
            Assert.Equal(TransactionType.Purchase, found.TransactionType);
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Contains(sale.Ids.EFTTransactionId, await eft.GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task Reports_ListTheRecords_AndTheZReportClosesTheBatch()
        {
            var (eam, eft) = await Start();
            await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "INV6", AmountBreakdown = Amount(3.00m) });
            // The X report has a Search Fields line before its first Record line. After
            // ZReportAsync closes the batch, a new X report has no Record lines.
            var x = await eft.XReportAsync();
            Assert.Equal(ReceiptType.XReport, x.Receipt.ReceiptType);
            Assert.Contains(x.Receipt.Lines, l => l.Line == "Record");
            Assert.Equal("Search Fields", x.Receipt.Lines.First(l => l.Line == "Search Fields" || l.Line == "Record").Line);
            var z = await eft.ZReportAsync();
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            var after = await eft.XReportAsync();
            Assert.DoesNotContain(after.Receipt.Lines, l => l.Line == "Record");
        }

        [Fact]
        public async Task DeclinedCard_IsDeclined()
        {
            var (eam, eft) = await Start();
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "INV7", AmountBreakdown = Amount(1.06m) });
            Assert.Equal(AuthorizationStatus.Declined, result.AuthorizationStatus);
            // The decline text is expected in EftMessage as (6) DECLINED.
            Assert.Equal("(6) DECLINED", result.EftMessage);
        }

        [Theory]
        [InlineData("59002", typeof(EAException))]
        [InlineData("59004", typeof(EFTException))]
        [InlineData("59005", typeof(EFTException))]
        [InlineData("59026", typeof(EFTException))]
        public void SpecialResultCodes_StopTheParse(string code, Type inner)
        {
            // Calls the static parser with a fresh response, an empty string argument and a new
            // PluginLogger. Each listed RESULT_CODE makes it throw even though a TRANS_AMOUNT is
            // present: 59002 as EAException, the others as EFTException. IsType checks the exact
            // type, not a subclass.
            var response = new TransactionResponse();
            var xml = XDocument.Parse("<RESPONSE><RESULT_CODE>" + code + "</RESULT_CODE><TRANS_AMOUNT>1.00</TRANS_AMOUNT></RESPONSE>");
            var error = Assert.ThrowsAny<EngineException>(() => MelveDex.Plugin.Ixdara.Point.Standard.COM.ResponseHandler.ProcessResponse(ref response, xml, "", new PluginLogger()));
            Assert.IsType(inner, error);
        }

        [Fact]
        public async Task BusyTerminal_IsReportedAsABusyDevice()
        {
            var (eam, eft) = await Start();
            // An amount of 2.02 makes PurchaseAsync throw EAException with DeviceIsBusy rather
            // than return a declined result.
            var busy = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(new PurchaseRequest { TransactionId = "INV8", AmountBreakdown = Amount(2.02m) }));
            Assert.Equal(EAException.EAErrorCode.DeviceIsBusy, busy.ErrorCode);
        }

        [Fact]
        public async Task NoTerminal_IsAFailedConnection_AndTheStatusGoesInactive()
        {
            // Sets no IP address, only a main port from a new FreePair call with no server started
            // for it, and a timeout of 1. PurchaseAsync then throws EAException with
            // FailedToConnect, and the connection status turns Inactive.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            eam.GetSettingsService().UpdateValue(SettingType.MainPort, StandInPorts.FreePair(1));
            eam.GetSettingsService().UpdateValue(SettingType.TimeoutValue, 1);
            await eam.InitAsync();
            var eft = (EFT)eam.GetEFT();
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(new PurchaseRequest { TransactionId = "X", AmountBreakdown = Amount(1.00m) }));
            Assert.Equal(EAException.EAErrorCode.FailedToConnect, error.ErrorCode);
            Assert.Equal(ConnectionStatus.Inactive, await eam.GetConnectionStatusAsync());
        }
    }
}
