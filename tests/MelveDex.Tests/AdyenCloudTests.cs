/*
 * Each test builds the cloud plugin through EAManagement, points it at an AdyenCloudStandIn on a
 * free loopback port, and runs a local HttpListener that passes every posted body to the plugin's
 * IWebhookReceiver. InitializeAsync starts the listener, the forwarding loop and the
 * AdyenCloudStandIn before each test. NewPluginAsync then sets _eft. The forwarding loop reads
 * _eft through a delegate on every request, so a post that arrives before a plugin exists gets a
 * 200 and is then dropped. DisposeAsync cancels the AdyenCloudStandIn and closes the listener,
 * which ends the forwarding loop. xUnit creates a new instance for each test, so every test gets
 * its own ports.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using CheckoutResponse = MelveDex.Domain.ECOM.CheckoutResponse;
using IWebhookReceiver = MelveDex.Domain.ECOM.IWebhookReceiver;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.Token;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Standard.Cloud;
using StandIns;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Parts 006/029: the Adyen cloud plugin as the factory makes it, against the Adyen stand-in; the
    /// stand-in's notifications reach the plugin's webhook receiver as the service's /webhook/Adyen passes them on.
    /// </summary>
    public class AdyenCloudTests : IAsyncLifetime
    {
        /// <summary>
        /// Cancelled in DisposeAsync to end the AdyenCloudStandIn's RunAsync and the connections it
        /// accepted.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Receives the notifications the AdyenCloudStandIn posts to its WebhookUrl.
        /// </summary>
        private readonly HttpListener _webhooks = new HttpListener();
        /// <summary>
        /// The AdyenCloudStandIn's port, used for both the /sync Endpoint and the base
        /// HttpEndpoint.
        /// </summary>
        private int _port;
        /// <summary>
        /// Null until NewPluginAsync runs; the forwarding loop reads it anew for every post.
        /// </summary>
        private IEFT _eft;

        internal static int FreePort()
        {
            // Also used to build an endpoint that nothing listens on, in the connection status
            // test.
            var port = StandInPorts.Free();
            return port;
        }

        /// <summary>Passes each posted webhook body to the plugin, as AdyenController does.</summary>
        internal static async Task ForwardWebhooksAsync(HttpListener listener, Func<IEFT> eft)
        {
            // Close in DisposeAsync makes the pending GetContextAsync throw, and the catch below
            // returns, so the loop stops there.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = await reader.ReadToEndAsync();
                }
                // The 200 is sent and the response closed before the plugin handles the body, so
                // the AdyenCloudStandIn's post does not wait for the plugin.
                context.Response.StatusCode = 200;
                context.Response.Close();
                // If no plugin exists yet, or it is not a webhook receiver, the body is
                // acknowledged but not used.
                if (eft() is IWebhookReceiver receiver)
                {
                    await receiver.ResponseRecievedAsync(new CheckoutResponse { JsonRequest = body });
                }
            }
        }

        public Task InitializeAsync()
        {
            // Two separate ports: one for the AdyenCloudStandIn's API and one for the webhook
            // listener.
            _port = FreePort();
            var webhookPort = FreePort();
            // HttpListener prefixes must end in a slash; the same URL is given to the
            // AdyenCloudStandIn as its WebhookUrl.
            _webhooks.Prefixes.Add($"http://127.0.0.1:{webhookPort}/webhook/Adyen/");
            _webhooks.Start();
            // Not awaited; the loop keeps running until the listener is closed.
            _ = ForwardWebhooksAsync(_webhooks, () => _eft);
            // Not awaited, so InitializeAsync returns at once; the AdyenCloudStandIn runs until
            // _cts is cancelled.
            _ = new AdyenCloudStandIn { WebhookUrl = $"http://127.0.0.1:{webhookPort}/webhook/Adyen/" }.RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            // Cancels first, so the AdyenCloudStandIn stops posting before the listener it posts
            // to goes away.
            _cts.Cancel();
            _webhooks.Close();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Creates a plugin with a new Guid as the EAManagement argument and the
        /// AdyenCloudStandIn's URLs. The webhooks flag decides whether referenced refunds are
        /// allowed (see the test that turns it off). _eft is only set after InitAsync completes.
        /// </summary>
        private async Task<EAManagement> NewPluginAsync(bool webhooks = true)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{_port}/sync");
            settings.UpdateValue(SettingType.HttpEndpoint, $"http://127.0.0.1:{_port}");
            settings.UpdateValue(SettingType.ApiKey, "test-key");
            settings.UpdateValue(SettingType.TerminalID, "P400Plus-275000001");
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            settings.UpdateValue(SettingType.WebhooksEnabled, webhooks);
            await eam.InitAsync();
            _eft = eam.GetEFT();
            return eam;
        }

        /// <summary>
        /// TransactionId is the first 12 hex digits of a new Guid, so each request gets its own id.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        /// <summary>
        /// With no original, both ids in OriginalIds are null, which the standalone refund test
        /// relies on.
        /// </summary>
        private static RefundRequest Refund(decimal amount, TransactionResponse original = null) => new RefundRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR },
            OriginalIds = new TransactionIdentification { EFTTransactionId = original?.Ids.EFTTransactionId, TransactionId = original?.Ids.TransactionId }
        };

        /// <summary>
        /// Copies the original's total and both ids, so cancelling a pre-auth can reuse it.
        /// </summary>
        private static VoidRequest Void(TransactionResponse original) => new VoidRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = original.AmountBreakdown.TotalAmount, CurrencyCode = CurrencyCode.EUR },
            OriginalIds = new TransactionIdentification { EFTTransactionId = original.Ids.EFTTransactionId, TransactionId = original.Ids.TransactionId }
        };

        [Fact]
        public async Task Purchase_IsApprovedWithAmountCardAndReceipts()
        {
            await NewPluginAsync();
            // The plugin is cast to each capability interface it is tested for: IPED here, and
            // IPreAuth, IReport and others below.
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(12.30m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.30m, response.AmountBreakdown.TotalAmount);
            Assert.Equal("541333 **** 9999", response.CardDetails.CardNumber);
            // The EFT id has a dot in it; the unknown-payment test makes up an id in the same
            // dotted form.
            Assert.Contains(".", response.Ids.EFTTransactionId);
            Assert.NotEmpty(response.MerchantReceipt.Lines);
            Assert.NotEmpty(response.CustomerReceipt.Lines);
        }

        /// <summary>
        /// The AdyenCloudStandIn picks the outcome from the amount: 10.51 is expected to come back
        /// declined and 10.52 cancelled.
        /// </summary>
        [Theory]
        [InlineData(10.51, AuthorizationStatus.Declined)]
        [InlineData(10.52, AuthorizationStatus.Cancelled)]
        public async Task Purchase_RefusedOrCancelledOnTheTerminal_IsNotApproved(decimal amount, AuthorizationStatus expected)
        {
            await NewPluginAsync();
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(amount));
            Assert.Equal(expected, response.AuthorizationStatus);
        }

        [Fact]
        public async Task StandaloneRefund_IsApproved()
        {
            await NewPluginAsync();
            var response = await ((IPED)_eft).RefundAsync(Refund(5m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(5m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task ReferencedRefund_IsApprovedByTheWebhook()
        {
            await NewPluginAsync();
            var purchase = await ((IPED)_eft).PurchaseAsync(Purchase(20m));
            // Refunds 7.50 of a 20.00 purchase, referenced through the purchase's ids.
            var refund = Refund(7.5m, purchase);
            var response = await ((IPED)_eft).RefundAsync(refund);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            // The response carries the refund's own TransactionId, not the purchase's.
            Assert.Equal(refund.TransactionId, response.Ids.TransactionId);
            Assert.Equal(7.5m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task ReferencedRefund_WithoutWebhooks_IsRefused()
        {
            await NewPluginAsync(webhooks: false);
            var purchase = await ((IPED)_eft).PurchaseAsync(Purchase(20m));
            // With webhooks off, a referenced refund throws NotSupported instead of returning a
            // response.
            var error = await Assert.ThrowsAsync<EFTException>(() => ((IPED)_eft).RefundAsync(Refund(5m, purchase)));
            Assert.Equal(EFTException.EFTErrorCode.NotSupported, error.ErrorCode);
        }

        [Fact]
        public async Task ReferencedRefund_OfAnUnknownPayment_EndsWithoutWaiting()
        {
            await NewPluginAsync();
            // Ids that no payment in the AdyenCloudStandIn has. The test only checks that the
            // refund is neither approved nor successful, and that it returns instead of hanging.
            var response = await ((IPED)_eft).RefundAsync(Refund(5m, new TransactionResponse { Ids = new TransactionIdentification { EFTTransactionId = "T999999.8815000000000001", TransactionId = "unknown" } }));
            Assert.NotEqual(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.NotEqual(ResultCode.Success, response.ResultCode);
        }

        [Fact]
        public async Task Void_IsApprovedByTheWebhook_AndASecondVoidIsNot()
        {
            await NewPluginAsync();
            var purchase = await ((IPED)_eft).PurchaseAsync(Purchase(9m));
            var first = await ((IPED)_eft).VoidAsync(Void(purchase));
            // Same purchase voided twice; only the first may be approved.
            var second = await ((IPED)_eft).VoidAsync(Void(purchase));
            Assert.Equal(AuthorizationStatus.Approved, first.AuthorizationStatus);
            Assert.NotEqual(AuthorizationStatus.Approved, second.AuthorizationStatus);
        }

        [Fact]
        public async Task LastTransaction_RepeatsTheLastPayment()
        {
            await NewPluginAsync();
            var purchase = await ((IPED)_eft).PurchaseAsync(Purchase(4.20m));
            var last = await ((IPED)_eft).GetLastTransactionAsync();
            var raw = await ((IPED)_eft).GetLastRawTransactionDataAsync();
            Assert.Equal(purchase.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.Equal(4.20m, last.AmountBreakdown.TotalAmount);
            // The raw data is text that contains the purchase's EFT id.
            Assert.Contains(purchase.Ids.EFTTransactionId, raw);
        }

        [Fact]
        public async Task Cancel_IsSentWithoutError()
        {
            await NewPluginAsync();
            await ((IPED)_eft).PurchaseAsync(Purchase(1m));
            // Sent after the purchase has finished; the test passes if no exception is thrown.
            await ((ICancel)_eft).CancelAsync();
        }

        [Fact]
        public async Task PreAuth_FinalizeUpdateAndCancel_AreConfirmedByWebhooks()
        {
            await NewPluginAsync();
            var preAuth = await ((IPreAuth)_eft).PreAuthAsync(Purchase(50m));
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);

            // Raises the pre-auth from 50 to 60, referenced only by its EFT id.
            var update = Purchase(60m);
            update.OriginalIds = new TransactionIdentification { EFTTransactionId = preAuth.Ids.EFTTransactionId };
            var updated = await ((IUpdatePreAuth)_eft).UpdatePreAuthAsync(update);
            Assert.Equal(AuthorizationStatus.Approved, updated.AuthorizationStatus);

            var finalize = new FinalizePreAuthRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 55m, CurrencyCode = CurrencyCode.EUR },
                OriginalIds = new TransactionIdentification { EFTTransactionId = preAuth.Ids.EFTTransactionId }
            };
            // Finalizes at 55, a different amount from either the original or the updated one, and
            // the response reports 55.
            var finalized = await ((IPreAuth)_eft).FinalizePreAuthAsync(finalize);
            Assert.Equal(AuthorizationStatus.Approved, finalized.AuthorizationStatus);
            Assert.Equal(55m, finalized.AmountBreakdown.TotalAmount);

            // Void(preAuth) sends the original 50 and the pre-auth's ids.
            var cancelled = await ((ICancelPreAuth)_eft).CancelPreAuthAsync(Void(preAuth));
            Assert.Equal(AuthorizationStatus.Approved, cancelled.AuthorizationStatus);
        }

        [Fact]
        public async Task TokenPurchase_GoesThroughCheckout()
        {
            await NewPluginAsync();
            var request = Purchase(15m);
            // A purchase with token data; the response must return the same token value.
            request.TokenData = new TokenData { Id = "shopper-1", Value = "SPM123" };
            var response = await ((IPED)_eft).PurchaseAsync(request);
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal("SPM123", response.TokenData.Value);
            Assert.Equal(15m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task TokenForSubscription_ReadsTheCard()
        {
            await NewPluginAsync();
            var response = await ((ITokenSubscription)_eft).GetTokenForSubscriptionAsync(new BaseRequest
            {
                TransactionId = "sub-1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 1m, CurrencyCode = CurrencyCode.EUR }
            });
            // The token comes back as a CreateToken response whose token starts with "SPM".
            Assert.Equal(TransactionType.CreateToken, response.TransactionType);
            Assert.StartsWith("SPM", response.Token);
        }

        [Fact]
        public async Task GiftCard_ActivateThenBalance()
        {
            await NewPluginAsync();
            var giftCards = ((IGiftCard)_eft).GetGiftCardService();
            var request = new GiftCardRequest
            {
                TransactionId = "gc-1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 25m, CurrencyCode = CurrencyCode.EUR },
                CardDetails = new CardDetails { CardNumber = "6036280000000001" }
            };
            // The same request is used for activation and for the balance inquiry, and the balance
            // must equal the 25 that was activated.
            var activated = await giftCards.ActivateAsync(request);
            var balance = await giftCards.BalanceInquiryAsync(request);
            Assert.Equal(ResultCode.Success, activated.ResultCode);
            Assert.Equal(25m, balance.AvailableAmount);
        }

        [Fact]
        public async Task Reports_LogInWhenTheTerminalAsks()
        {
            var progress = new System.Collections.Generic.List<string>();
            await NewPluginAsync();
            ((IPED)_eft).ProgressUpdate += progress.Add;
            await ((IPED)_eft).PurchaseAsync(Purchase(3m));
            var x = await ((IReport)_eft).XReportAsync();
            var z = await ((IReport)_eft).ZReportAsync();
            Assert.Contains(x.Receipt.Lines, l => l.Line.Contains("Transaction count:"));
            Assert.Equal(ReceiptType.ZReport, z.Receipt.ReceiptType);
            // The plugin has to report this exact message while the reports run.
            Assert.Contains("Log-in required. Logging in.", progress);
        }

        [Fact]
        public async Task PrintReceipt_IsPrintedOnTheTerminal()
        {
            var eam = await NewPluginAsync();
            var printer = (IReceiptPrinting)eam.GetPrinterService();
            // PrintAsync must return true for a one-line receipt.
            Assert.True(await printer.PrintAsync(new System.Collections.Generic.List<ReceiptLine> { new ReceiptLine { Line = "Hello" } }));
        }

        [Fact]
        public async Task ConnectionStatus_IsActive_AndAnUnreachableEndpointFailsTheCall()
        {
            var eam = await NewPluginAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());

            // Changing the endpoint after InitAsync to a port nothing listens on makes the next
            // purchase throw CommunicationFailure, so the setting is read when the call is made.
            eam.GetSettingsService().UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{FreePort()}/sync");
            var error = await Assert.ThrowsAsync<EAException>(() => ((IPED)_eft).PurchaseAsync(Purchase(1m)));
            Assert.Equal(EAException.EAErrorCode.CommunicationFailure, error.ErrorCode);
        }

        [Fact]
        public async Task DisplayWebhook_ForThisTerminal_IsRelayedAsProgress()
        {
            await NewPluginAsync();
            var progress = new System.Collections.Generic.List<string>();
            ((IPED)_eft).ProgressUpdate += progress.Add;
            // Builds a Display device request in JSON with the given POIID; only the POIID differs
            // between the two calls below.
            string Display(string poiid) => "{\"SaleToPOIRequest\":{\"MessageHeader\":{\"MessageClass\":\"Device\",\"MessageCategory\":\"Display\",\"MessageType\":\"Request\",\"POIID\":\"" + poiid + "\",\"SaleID\":\"POS0001\",\"ServiceID\":\"1\"},"
                + "\"DisplayRequest\":{\"DisplayOutput\":[{\"OutputContent\":{\"OutputFormat\":\"Text\",\"PredefinedContent\":{\"ReferenceID\":\"event=CARD_INSERTED&TransactionID=1\"},\"OutputText\":[{\"Text\":\"Card inserted\"}]}}]}}}";
            // Called on the receiver directly, not through the HTTP listener. A POIID other than
            // the configured TerminalID gives no progress.
            await ((IWebhookReceiver)_eft).ResponseRecievedAsync(new CheckoutResponse { JsonRequest = Display("other-terminal") });
            Assert.Empty(progress);
            await ((IWebhookReceiver)_eft).ResponseRecievedAsync(new CheckoutResponse { JsonRequest = Display("P400Plus-275000001") });
            // A matching POIID passes on the OutputText as exactly one progress message.
            Assert.Equal(new[] { "Card inserted" }, progress);
        }
    }
}
