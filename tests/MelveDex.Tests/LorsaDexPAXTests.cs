/*
 * Runs the LorsaDex PAX plugin end to end against a local HTTP server from
 * StandIns.LorsaDexPaxCloud on a free loopback port. xUnit builds a new class instance for each
 * test, so each test gets its own server and port. Start sets up an EAManagement through its
 * settings service, initialises it, and returns both the manager and its EFT. Each test then
 * drives purchases, refunds, voids and lookups through that EFT. The request decides what the
 * server does: particular amounts, credentials and repeated calls lead to declines, timeouts or
 * mapped errors, and the assertions pin these down.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.LorsaDex.PAX;
using Xunit;

namespace MelveDex.Tests
{
    public class LorsaDexPAXTests : IDisposable
    {
        /// <summary>
        /// Cancelled in Dispose, which ends the server task started in the constructor.
        /// </summary>
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port;

        public LorsaDexPAXTests()
        {
            // Each test instance asks for its own free port, so servers from different tests never
            // share one.
            port = StandInPorts.Free();
            // The server task is discarded rather than awaited, so the constructor returns at
            // once. The server keeps listening on this port until cts is cancelled.
            _ = new StandIns.LorsaDexPaxCloud().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        /// <summary>
        /// Every argument defaults to the values the server expects, so only the error-mapping
        /// theory passes others. Bad values do not make Start throw: ServiceErrors_AreMapped shows
        /// the error appears only on the first transaction.
        /// </summary>
        private async Task<(EAManagement eam, EFT eft)> Start(string terminal = StandIns.LorsaDexPaxCloud.TerminalGuid,
            string password = StandIns.LorsaDexPaxCloud.Password, int timeoutSeconds = 5)
        {
            // Each call builds a new manager under a new random name. This lets
            // ExpiredToken_IsRefreshedOnce hold two separate plugins signed in as the same user.
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            // Both endpoints use the same port and differ only in path, /cloud versus /auth.
            settings.UpdateValue(SettingType.Endpoint, "http://127.0.0.1:" + port + "/cloud");
            settings.UpdateValue(SettingType.HttpEndpoint, "http://127.0.0.1:" + port + "/auth");
            settings.UpdateValue(SettingType.TerminalID, terminal);
            settings.UpdateValue(SettingType.ApplicationID, "melvedex");
            settings.UpdateValue(SettingType.UserName, StandIns.LorsaDexPaxCloud.LoginId);
            settings.UpdateValue(SettingType.Password, password);
            settings.UpdateValue(SettingType.TimeoutValue, timeoutSeconds);
            await eam.InitAsync();
            // The EFT is cast once here, so tests call PurchaseAsync, RefundAsync and the rest on
            // it without per-call interface casts.
            return (eam, (EFT)eam.GetEFT());
        }

        /// <summary>
        /// Only the total and EUR are set. Tip, cashback and surcharge stay at their defaults.
        /// </summary>
        private static AmountBreakdown Amount(decimal total) => new AmountBreakdown { TotalAmount = total, CurrencyCode = CurrencyCode.EUR };

        [Fact]
        public async Task Purchase_SignsIn_PollsAndIsApproved()
        {
            var (eam, eft) = await Start();
            // Active before any transaction shows that InitAsync alone leaves the connection up.
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-1", AmountBreakdown = Amount(25m) });
            Assert.Equal(ResultCode.Success, result.ResultCode);
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, result.TransactionType);
            Assert.Equal(25m, result.AmountBreakdown.TotalAmount);
            // The response echoes the caller's POS id in Ids.TransactionId, beside the
            // EFTTransactionId the server issued.
            Assert.Equal("POS-1", result.Ids.TransactionId);
            Assert.Equal(EFTVerificationMethod.OnlinePIN, result.VerificationMethod);
            Assert.Equal("MERCHANT COPY", result.MerchantReceipt.Lines[0].Line);
            Assert.Equal("CUSTOMER COPY", result.CustomerReceipt.Lines[0].Line);
        }

        [Fact]
        public async Task Refund_LinkedToTheSale_OrUnlinked()
        {
            var (eam, eft) = await Start();
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-2", AmountBreakdown = Amount(40m) });
            // The linked refund names the sale through its Ids. The next refund names no original
            // and is still approved.
            var linked = await eft.RefundAsync(new RefundRequest { TransactionId = "POS-3", OriginalIds = sale.Ids, AmountBreakdown = Amount(10m) });
            Assert.Equal(TransactionType.Refund, linked.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, linked.AuthorizationStatus);
            var unlinked = await eft.RefundAsync(new RefundRequest { TransactionId = "POS-4", AmountBreakdown = Amount(5m) });
            Assert.Equal(AuthorizationStatus.Approved, unlinked.AuthorizationStatus);
            // An EFTTransactionId that no sale in this test returned makes the refund throw
            // UnableToProcessRequest instead of coming back declined.
            var missing = await Assert.ThrowsAsync<EFTException>(() => eft.RefundAsync(new RefundRequest
            {
                TransactionId = "POS-5", OriginalIds = new TransactionIdentification { EFTTransactionId = "99999" }, AmountBreakdown = Amount(5m)
            }));
            Assert.Equal(EFTException.EFTErrorCode.UnableToProcessRequest, missing.ErrorCode);
        }

        [Fact]
        public async Task Void_ReversesTheSale_OnlyOnce()
        {
            var (eam, eft) = await Start();
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-6", AmountBreakdown = Amount(12m) });
            var voided = await eft.VoidAsync(new VoidRequest { TransactionId = "POS-7", OriginalIds = sale.Ids, AmountBreakdown = Amount(12m) });
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            // The void carries its own POS id, POS-7, not the sale's POS-6.
            Assert.Equal("POS-7", voided.Ids.TransactionId);
            Assert.Contains("REVERSED", voided.CustomerReceipt.GetReceiptText());
            // A second void of the same sale throws, so the server remembers which sales are
            // already reversed.
            await Assert.ThrowsAsync<EFTException>(() => eft.VoidAsync(new VoidRequest { TransactionId = "POS-8", OriginalIds = sale.Ids, AmountBreakdown = Amount(12m) }));
        }

        [Fact]
        public async Task DeclinedState_IsDeclined()
        {
            var (eam, eft) = await Start();
            // The test expects the server to decline a purchase of 113; a decline comes back as a
            // response, not an exception.
            var result = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-9", AmountBreakdown = Amount(113m) });
            Assert.Equal(AuthorizationStatus.Declined, result.AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransaction_AndRawData()
        {
            var (eam, eft) = await Start();
            // On a fresh server nothing has been sold yet, so asking for the last transaction
            // throws.
            await Assert.ThrowsAsync<EFTException>(() => eft.GetLastTransactionAsync());
            var sale = await eft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-10", AmountBreakdown = Amount(7m) });
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(sale.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(TransactionType.Purchase, last.TransactionType);
            // The raw data is text that still contains the caller's POS id.
            Assert.Contains("POS-10", await eft.GetLastRawTransactionDataAsync());
        }

        [Fact]
        public async Task ExpiredToken_IsRefreshedOnce()
        {
            var (first, firstEft) = await Start();
            // Signing in again as the same user ends the first plugin's token: its next call gets 401.
            await Start();
            // Approval shows the first plugin gets past the rejected token without the caller
            // seeing any error.
            var result = await firstEft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-11", AmountBreakdown = Amount(9m) });
            Assert.Equal(AuthorizationStatus.Approved, result.AuthorizationStatus);
        }

        [Fact]
        public async Task PendingForever_TimesOut()
        {
            // A one-second timeout keeps the test short; the purchase of 199 is expected to end in
            // an EAException with ConnectionTimeout.
            var (eam, eft) = await Start(timeoutSeconds: 1);
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-12", AmountBreakdown = Amount(199m) }));
            Assert.Equal(EAException.EAErrorCode.ConnectionTimeout, error.ErrorCode);
        }

        [Theory]
        [InlineData("00000000-0000-0000-0000-000000000000", StandIns.LorsaDexPaxCloud.Password, EAException.EAErrorCode.MissingInformation)]
        [InlineData(StandIns.LorsaDexPaxCloud.TerminalGuid, "wrong", EAException.EAErrorCode.FailedToConnect)]
        public async Task ServiceErrors_AreMapped(string terminal, string password, EAException.EAErrorCode expected)
        {
            // Start succeeds even with these values; the purchase throws the expected code:
            // MissingInformation for the other terminal id, FailedToConnect for the wrong
            // password.
            var (eam, eft) = await Start(terminal, password);
            var error = await Assert.ThrowsAsync<EAException>(() => eft.PurchaseAsync(new PurchaseRequest { TransactionId = "POS-13", AmountBreakdown = Amount(3m) }));
            Assert.Equal(expected, error.ErrorCode);
        }
    }
}
