using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.NetworkInternational;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 064: the Network International plugin as the factory makes it, against the NGPAS stand-in
    /// (line commands over TCP, status polling, prompts for the till).
    /// </summary>
    public class NetworkInternationalTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own token
        /// and server port. The token is cancelled in DisposeAsync.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        /// <summary>
        /// This wraps StandInPorts.Free. It is used both for the server's port and, in the status
        /// test, for a port where nothing listens.
        /// </summary>
        private static int FreePort()
        {
            var port = StandInPorts.Free();
            return port;
        }

        public Task InitializeAsync()
        {
            _port = FreePort();
            // The server loop runs on the thread pool and its task is dropped, not awaited. The
            // returned 50 ms delay is what xUnit waits on before the test runs, giving the server
            // time to start listening.
            _ = Task.Run(() => new NetworkInternationalStandIn().RunAsync(_port, _cts.Token));
            return Task.Delay(50);
        }

        public Task DisposeAsync()
        {
            // Cancel only signals the server loop; DisposeAsync returns at once without waiting
            // for the loop to end.
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// A port of 0 means the server's own port, and any other value is used as given. The
        /// UpdateValue results are not checked here.
        /// </summary>
        private async Task<EAManagement> NewPluginAsync(int port = 0)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port == 0 ? _port : port);
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// The transaction id is the first 10 hex digits of a new Guid. Tender is left at its
        /// default and currency is AED.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.AED }
        };

        /// <summary>
        /// VerifyAsync takes a list, so this wraps one Verification of the given type and value.
        /// </summary>
        private static List<Verification> Verify(VerificationType type, object value) =>
            new List<Verification> { new Verification { VerificationType = type, Value = value } };

        [Fact]
        public async Task ConnectionStatus_FollowsTheService()
        {
            var up = await NewPluginAsync();
            // `down` is given a fresh free port with no server on it, so after InitAsync its
            // status must be Inactive while `up` reports Active.
            var down = await NewPluginAsync(FreePort());

            Assert.Equal(ConnectionStatus.Active, await up.GetConnectionStatusAsync());
            Assert.Equal(ConnectionStatus.Inactive, await down.GetConnectionStatusAsync());
        }

        /// <summary>
        /// The amounts arrive as double and are cast to decimal; 12.51 as a double becomes 12.51m.
        /// The expected rows are: 40 approved with no verification, 150 approved with online PIN,
        /// 12.51 declined. ResultCode is Success in every row, including the decline.
        /// </summary>
        [Theory]
        [InlineData(40, AuthorizationStatus.Approved, EFTVerificationMethod.None)]
        [InlineData(150, AuthorizationStatus.Approved, EFTVerificationMethod.OnlinePIN)]
        [InlineData(12.51, AuthorizationStatus.Declined, EFTVerificationMethod.None)]
        public async Task Purchase_PollsToTheResult(double amount, AuthorizationStatus status, EFTVerificationMethod method)
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var request = Purchase((decimal)amount);

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(ResultCode.Success, response.ResultCode);
            Assert.Equal(status, response.AuthorizationStatus);
            Assert.Equal(method, response.VerificationMethod);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal((decimal)amount, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.AED, response.AmountBreakdown.CurrencyCode);
            Assert.Equal(request.TransactionId, response.Ids.TransactionId);
            // The receipt must hold a line starting "AMOUNT" and ending with the amount in
            // invariant two-decimal form, for example 40 gives "40.00".
            Assert.Contains(response.CustomerReceipt.Lines, l => l.Line.StartsWith("AMOUNT") && l.Line.EndsWith(((decimal)amount).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)));
        }

        [Theory]
        [InlineData(true, AuthorizationStatus.Approved)]
        [InlineData(false, AuthorizationStatus.None)]
        public async Task Signature_IsLeftToTheTill(bool accepted, AuthorizationStatus status)
        {
            var eft = (await NewPluginAsync()).GetEFT();

            // At 600 the purchase returns SignatureVerificationNeeded with status WaitingForInput.
            // The till's answer is sent with the pending Ids: accepting gives Approved, while
            // rejecting gives None rather than Declined.
            var pending = await ((IPED)eft).PurchaseAsync(Purchase(600m));
            var final = await ((IVerification)eft).VerifyAsync(Verify(VerificationType.Signature, accepted), pending.Ids);

            Assert.Equal(ResultCode.SignatureVerificationNeeded, pending.ResultCode);
            Assert.Equal(AuthorizationStatus.WaitingForInput, pending.AuthorizationStatus);
            Assert.Equal(status, final.AuthorizationStatus);
        }

        [Fact]
        public async Task CardData_IsCheckedAgainstTheCard()
        {
            var eft = (await NewPluginAsync()).GetEFT();

            // At 12.77 the till is asked to check card data. The wrong digits "1234" give an Error
            // result with a message, but the pending sale stays open, so the second answer,
            // "4242", is approved.
            var pending = await ((IPED)eft).PurchaseAsync(Purchase(12.77m));
            var wrong = await ((IVerification)eft).VerifyAsync(Verify(VerificationType.CardData, "1234"), pending.Ids);
            var right = await ((IVerification)eft).VerifyAsync(Verify(VerificationType.CardData, "4242"), pending.Ids);

            Assert.Equal(ResultCode.VerifyCardData, pending.ResultCode);
            Assert.Equal(ResultCode.Error, wrong.ResultCode);
            Assert.Equal("The entered PAN does not match card value", wrong.EftMessage);
            Assert.Equal(AuthorizationStatus.Approved, right.AuthorizationStatus);
        }

        [Fact]
        public async Task Refund_NeedsTheOriginalApprovalAndAmount()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var sale = await eft.PurchaseAsync(Purchase(80m));
            // Each refund gets a new 10-digit id and points at the 80 sale through its Ids. 30 is
            // approved and typed Refund, while 90, above the original 80, is declined.
            RefundRequest Refund(decimal amount) => new RefundRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
                OriginalIds = sale.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.AED }
            };

            var refund = await eft.RefundAsync(Refund(30m));
            var tooMuch = await eft.RefundAsync(Refund(90m));

            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            Assert.Equal(TransactionType.Refund, refund.TransactionType);
            Assert.Equal(AuthorizationStatus.Declined, tooMuch.AuthorizationStatus);
        }

        [Fact]
        public async Task Void_OnlyOnce()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var sale = await eft.PurchaseAsync(Purchase(25m));
            // Every Void() call builds a new TransactionId but reuses the sale's Ids and the full
            // 25. The first void is approved; the second throws EFTException with the "already
            // been voided" message.
            VoidRequest Void() => new VoidRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 10),
                OriginalIds = sale.Ids,
                AmountBreakdown = new AmountBreakdown { TotalAmount = 25m, CurrencyCode = CurrencyCode.AED }
            };

            var voided = await eft.VoidAsync(Void());
            var error = await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(Void()));

            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal("Transaction has already been voided", error.Message);
        }

        [Fact]
        public async Task LastAndGetTransaction_ReadTheResult()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            var first = await ((IPED)eft).PurchaseAsync(Purchase(11m));
            var second = await ((IPED)eft).PurchaseAsync(Purchase(22m));

            // After two sales, the last transaction and its raw data must belong to the second
            // (22). Looking up the first sale's Ids must return 11, and its raw form must contain
            // its EFTTransactionId.
            var last = await ((IPED)eft).GetLastTransactionAsync();
            var lastRaw = await ((IPED)eft).GetLastRawTransactionDataAsync();
            var found = await ((IGetTransaction)eft).GetTransactionAsync(first.Ids);
            var foundRaw = await ((IGetTransaction)eft).GetRawTransactionAsync(first.Ids);

            Assert.Equal(second.Ids.TransactionId, last.Ids.TransactionId);
            Assert.Contains(second.Ids.TransactionId, lastRaw);
            Assert.Equal(11m, found.AmountBreakdown.TotalAmount);
            Assert.Contains(first.Ids.EFTTransactionId, foundRaw);
        }

        [Fact]
        public async Task Reports_XShowsTotalsAndZClearsThem()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            await ((IPED)eft).PurchaseAsync(Purchase(10m));

            // The order X, Z, X matters: after one 10 sale the first X lists "SALE 1 ... AED
            // 10.00", the Z then clears the totals, and the final X must show "SALE 0".
            var x = await ((IReport)eft).XReportAsync();
            var z = await ((IReport)eft).ZReportAsync();
            var after = await ((IReport)eft).XReportAsync();

            Assert.Equal(ReceiptType.XReport, x.Receipt.ReceiptType);
            Assert.Contains(x.Receipt.Lines, l => l.Line.StartsWith("SALE 1") && l.Line.EndsWith("AED 10.00"));
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            Assert.Contains(after.Receipt.Lines, l => l.Line.StartsWith("SALE 0"));
        }

        [Fact]
        public async Task Cancel_StopsTheWaitingTransaction()
        {
            var eft = (await NewPluginAsync()).GetEFT();
            // At 700 the purchase is expected to return while still waiting. Cancelling afterwards
            // must leave the last transaction marked Cancelled.
            await ((IPED)eft).PurchaseAsync(Purchase(700m));

            await ((ICancel)eft).CancelAsync();
            var last = await ((IPED)eft).GetLastTransactionAsync();

            Assert.Equal(AuthorizationStatus.Cancelled, last.AuthorizationStatus);
        }

        [Fact]
        public async Task AlipayPurchase_SendsTheScannedCode()
        {
            var eft = (IPED)(await NewPluginAsync()).GetEFT();
            var request = Purchase(45m);
            // A QR purchase carries the scanned code from the request. The response must keep the
            // QR tender, report mobile verification and have an AdditionalId starting "ALI".
            request.TenderType = TenderType.QR;
            request.QRCode = "281234567890123456";

            var response = await eft.PurchaseAsync(request);

            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TenderType.QR, response.TenderType);
            Assert.Equal(EFTVerificationMethod.Mobile, response.VerificationMethod);
            Assert.StartsWith("ALI", response.Ids.AdditionalId);
        }
    }
}
