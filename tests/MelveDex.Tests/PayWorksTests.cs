/*
 * Tests the PayWorks plugin against a PayworksStandIn server started for each test on one free
 * port. The same port serves both the plugin's connection and the HTTP endpoint built from it.
 * StartAsync writes address, port, merchant and credentials into a fresh EAManagement, asserting
 * each write, and then initialises it. The tests cover a purchase with progress messages and
 * history lookups, an unknown currency, a decline, standalone and linked refunds, voids, a cancel
 * at the card step, a refused login and an unknown lookup.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.PayWorks.Standard;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 012: the PayWorks plugin as the factory makes it, with the PayClient SDK replacement talking
    /// to the PayServer stand-in (WebSocket) and the plugin reading history from the stand-in's web API.
    /// </summary>
    public class PayWorksTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private int _port;

        public Task InitializeAsync()
        {
            _port = StandInPorts.Free();
            // The server task is dropped without Task.Run, so RunAsync runs on this thread until
            // its first await. InitializeAsync then returns a completed task with no delay before
            // the test starts.
            _ = new PayworksStandIn().RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The default merchant is "merchant-1"; the login test passes another value to get a
        /// refused login.
        /// </summary>
        private async Task<EAManagement> StartAsync(string merchant = "merchant-1")
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            Assert.True(settings.UpdateValue(SettingType.IPAddress, "127.0.0.1"));
            Assert.True(settings.UpdateValue(SettingType.MainPort, _port));
            Assert.True(settings.UpdateValue(SettingType.MerchantID, merchant));
            Assert.True(settings.UpdateValue(SettingType.Secret, "access-token-1"));
            Assert.True(settings.UpdateValue(SettingType.ApiKey, "api-1"));
            Assert.True(settings.UpdateValue(SettingType.ApiSecret, "api-secret-1"));
            Assert.True(settings.UpdateValue(SettingType.HttpEndpoint, $"http://127.0.0.1:{_port}/"));
            await eam.InitAsync();
            return eam;
        }

        /// <summary>
        /// The id is built from the amount, so 12.34 gives "T-12.34", which the first test asserts.
        /// Two sales of the same amount get the same id.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = "T-" + amount,
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task PurchaseIsApprovedWithReceiptsAndIsTheLastTransaction()
        {
            var eam = await StartAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            var eft = (IPED)eam.GetEFT();
            var progress = new List<string>();
            // Every progress message is collected, and at least one must contain "Present card".
            eft.ProgressUpdate += progress.Add;
            var response = await eft.PurchaseAsync(Purchase(12.34m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(TransactionType.Purchase, response.TransactionType);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            Assert.Equal(CurrencyCode.EUR, response.AmountBreakdown.CurrencyCode);
            Assert.Equal("T-12.34", response.Ids.TransactionId);
            Assert.NotEmpty(response.MerchantReceipt.Lines);
            Assert.Contains(progress, p => p.Contains("Present card"));

            // Both the last transaction and a lookup by the sale's EFTTransactionId must return
            // this sale. The lookup uses only the EFT id, with no till id.
            var last = await eft.GetLastTransactionAsync();
            Assert.Equal(response.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(AuthorizationStatus.Approved, last.AuthorizationStatus);
            var byId = await ((IGetTransaction)eft).GetTransactionAsync(new TransactionIdentification { EFTTransactionId = response.Ids.EFTTransactionId });
            Assert.Equal(12.34m, byId.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task ACurrencyPayworksDoesNotKnowIsRefusedNotCharged()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            var request = Purchase(12.34m);
            // Changing the currency to INR on an otherwise valid request must throw
            // EFTArgumentException naming CurrencyCode, instead of returning a response.
            request.AmountBreakdown.CurrencyCode = CurrencyCode.INR;
            var error = await Assert.ThrowsAsync<EFTArgumentException>(() => eft.PurchaseAsync(request));
            Assert.Equal(ParamName.CurrencyCode, error.ParamName);
        }

        [Fact]
        public async Task DeclinedChargeIsDeclined()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // The 10.51 sale is expected to be declined.
            Assert.Equal(AuthorizationStatus.Declined, (await eft.PurchaseAsync(Purchase(10.51m))).AuthorizationStatus);
        }

        [Fact]
        public async Task RefundsAreStandaloneByAmountOrLinkedById()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // The standalone refund has a till id and an amount but no original ids. The linked
            // one has no till id and refers to the 9 purchase only by its EFTTransactionId. Both
            // must report their own amount.
            var standalone = await eft.RefundAsync(new RefundRequest { TransactionId = "R-1", AmountBreakdown = new AmountBreakdown { TotalAmount = 4m, CurrencyCode = CurrencyCode.EUR } });
            Assert.Equal(AuthorizationStatus.Approved, standalone.AuthorizationStatus);
            Assert.Equal(4m, standalone.AmountBreakdown.TotalAmount);

            var purchase = await eft.PurchaseAsync(Purchase(9m));
            var linked = await eft.RefundAsync(new RefundRequest { AmountBreakdown = new AmountBreakdown { TotalAmount = 9m, CurrencyCode = CurrencyCode.EUR }, OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId } });
            Assert.Equal(AuthorizationStatus.Approved, linked.AuthorizationStatus);
            Assert.Equal(9m, linked.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task VoidWithoutIdRefundsTheLastTransactionOnce()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            await eft.PurchaseAsync(Purchase(15m));
            // The VoidRequest is empty, with no ids and no amount. The void applies to the
            // preceding 15 purchase and reports that amount.
            var voided = await eft.VoidAsync(new VoidRequest());
            Assert.Equal(TransactionType.Void, voided.TransactionType);
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            Assert.Equal(15m, voided.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task VoidOfAnUnknownTransactionAnswersAnError()
        {
            var eft = (IPED)(await StartAsync()).GetEFT();
            // An unknown original id comes back as a response with ResultCode Error and a "not
            // found" message, not as an exception. By contrast, GetTransactionAsync throws for an
            // unknown id.
            var response = await eft.VoidAsync(new VoidRequest { OriginalIds = new TransactionIdentification { EFTTransactionId = "pw-unknown" } });
            Assert.Equal(ResultCode.Error, response.ResultCode);
            Assert.Contains("not found", response.EftMessage);
        }

        [Fact]
        public async Task CancelDuringTheCardStepAbortsThePurchase()
        {
            var eft = (await StartAsync()).GetEFT();
            // RunContinuationsAsynchronously stops TrySetResult, called from inside the progress
            // handler, from running the test's continuation inline on the plugin's callback.
            var atCardStep = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            ((IPED)eft).ProgressUpdate += m => { if (m.Contains("Present card")) atCardStep.TrySetResult(true); };
            // 20.99: the stand-in holds the card step until the abort arrives.
            var running = ((IPED)eft).PurchaseAsync(Purchase(20.99m));
            // Waiting on either task keeps the test from hanging if the purchase ends before the
            // card prompt arrives. The cancel then must turn the running purchase into Cancelled.
            await Task.WhenAny(atCardStep.Task, running);
            await ((ICancel)eft).CancelAsync();
            Assert.Equal(AuthorizationStatus.Cancelled, (await running).AuthorizationStatus);
        }

        [Fact]
        public async Task RejectedLoginLeavesNoTerminalAndPurchaseFails()
        {
            // With this merchant value the login is expected to fail, leaving status Inactive. A
            // purchase then throws EAException with FailedToConnect.
            var eam = await StartAsync(merchant: "<MERCHANT_ID>");
            Assert.Equal(ConnectionStatus.Inactive, await eam.GetConnectionStatusAsync());
            var error = await Assert.ThrowsAsync<EAException>(() => ((IPED)eam.GetEFT()).PurchaseAsync(Purchase(5m)));
            Assert.Equal(EAException.EAErrorCode.FailedToConnect, error.ErrorCode);
        }

        [Fact]
        public async Task ATransactionUnknownToTheWebApiIsNotFound()
        {
            var eft = (IGetTransaction)(await StartAsync()).GetEFT();
            // A lookup by an EFT id the web API does not know must throw EFTException.
            await Assert.ThrowsAsync<EFTException>(() => eft.GetTransactionAsync(new TransactionIdentification { EFTTransactionId = "pw-nothing" }));
        }
    }
}
