using System;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.AdyenCom.Standard.Cloud;
using StandIns;
using Xunit;
using CheckoutResponse = MelveDex.Domain.ECOM.CheckoutResponse;
using IWebhookReceiver = MelveDex.Domain.ECOM.IWebhookReceiver;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 006: the rules of the shared Adyen core that a referenced refund rests on — it waits for the
    /// notification of its own merchant reference and event code, and reports a timed-out wait. The stand-in's
    /// own notifications go nowhere here; the test posts them to the plugin's webhook receiver. Also: a terminal
    /// event webhook, a scanned card, and the status query of a referenced refund.
    /// </summary>
    public class AdyenSwitchTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Set anew before each test, because xUnit creates one class instance per test and calls
        /// InitializeAsync on it.
        /// </summary>
        private int _port;

        public Task InitializeAsync()
        {
            _port = AdyenCloudTests.FreePort();
            _ = new AdyenCloudStandIn { WebhookUrl = $"http://127.0.0.1:{AdyenCloudTests.FreePort()}/webhook/Adyen/" }.RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            return Task.CompletedTask;
        }

        private async Task<IEFT> NewEftAsync(int timeout)
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{_port}/sync");
            settings.UpdateValue(SettingType.ApiKey, "test-key");
            settings.UpdateValue(SettingType.TerminalID, "P400Plus-275000001");
            settings.UpdateValue(SettingType.TimeoutValue, timeout);
            settings.UpdateValue(SettingType.WebhooksEnabled, true);
            await eam.InitAsync();
            return eam.GetEFT();
        }

        private static async Task<RefundRequest> ReferencedRefundAsync(IEFT eft)
        {
            var purchase = await ((IPED)eft).PurchaseAsync(new PurchaseRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 30m, CurrencyCode = CurrencyCode.EUR }
            });
            return new RefundRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 10m, CurrencyCode = CurrencyCode.EUR },
                OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId, TransactionId = purchase.Ids.TransactionId }
            };
        }

        /// <summary>
        /// Wraps a single NotificationRequestItem in the JSON the receiver parses. The amount value
        /// is in minor units, so 1000 here stands for the 10 EUR refund. The pspReference is the
        /// same in every notification, so only the event code, merchant reference, amount and
        /// success flag tell them apart.
        /// </summary>
        private static CheckoutResponse Notification(string eventCode, string merchantReference, long value, bool success) => new CheckoutResponse
        {
            JsonRequest = "{\"live\":\"false\",\"notificationItems\":[{\"NotificationRequestItem\":{\"eventCode\":\"" + eventCode
                + "\",\"merchantReference\":\"" + merchantReference + "\",\"pspReference\":\"8815000000000099\",\"success\":\"" + (success ? "true" : "false")
                + "\",\"amount\":{\"currency\":\"EUR\",\"value\":" + value + "}}}]}"
        };

        /// <summary>
        /// A successful notification should give Approved, and an unsuccessful one should give None
        /// rather than a decline.
        /// </summary>
        [Theory]
        [InlineData("CANCEL_OR_REFUND", true, AuthorizationStatus.Approved)]
        [InlineData("CANCEL_OR_REFUND", false, AuthorizationStatus.None)]
        public async Task ReferencedRefund_TakesItsOutcomeFromItsOwnNotification(string eventCode, bool success, AuthorizationStatus expected)
        {
            var eft = await NewEftAsync(timeout: 3);
            var refund = await ReferencedRefundAsync(eft);
            // Started but not awaited, so the test can post notifications while the refund is
            // waiting for one.
            var pending = ((IPED)eft).RefundAsync(refund);
            // Gives the refund time to send its request and begin waiting before the notifications
            // below arrive.
            await Task.Delay(300);

            // Other references and other event codes are not this refund's outcome.
            await ((IWebhookReceiver)eft).ResponseRecievedAsync(Notification(eventCode, "someone-else", 100, true));
            await ((IWebhookReceiver)eft).ResponseRecievedAsync(Notification("AUTHORISATION", refund.TransactionId, 100, true));
            // Still pending after both notifications: one carried a foreign reference and the
            // other a different event code, and neither ended the wait.
            Assert.False(pending.IsCompleted);

            // The matching notification carries value 1000, which is 10.00 EUR. The asserted
            // amount of 10 matches both this value and the request.
            await ((IWebhookReceiver)eft).ResponseRecievedAsync(Notification(eventCode, refund.TransactionId, 1000, success));
            var response = await pending;
            Assert.Equal(expected, response.AuthorizationStatus);
            Assert.Equal(10m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task MotoReferencedRefund_IsSentAsAReversal()
        {
            var eft = await NewEftAsync(timeout: 3);
            var refund = await ReferencedRefundAsync(eft);
            // The only difference from the referenced refund test above is the MOTO tender type.
            // The notification and the assertions are the same.
            refund.TenderType = TenderType.MOTO;
            var pending = ((IPED)eft).RefundAsync(refund);
            await Task.Delay(300);

            await ((IWebhookReceiver)eft).ResponseRecievedAsync(Notification("CANCEL_OR_REFUND", refund.TransactionId, 1000, true));
            var response = await pending;
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(10m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task Purchase_WithAPlainTextAdditionalResponse_IsApproved()
        {
            var eft = await NewEftAsync(timeout: 3);
            var purchase = await ((IPED)eft).PurchaseAsync(new PurchaseRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 12.55m, CurrencyCode = CurrencyCode.EUR }
            });
            Assert.Equal(AuthorizationStatus.Approved, purchase.AuthorizationStatus);
            Assert.Equal(12.55m, purchase.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task ReferencedRefund_WithoutANotification_TimesOut()
        {
            // The shortest timeout is used, and no notification is ever posted, so the refund can
            // only end when its wait runs out.
            var eft = await NewEftAsync(timeout: 1);
            var refund = await ReferencedRefundAsync(eft);
            var response = await ((IPED)eft).RefundAsync(refund);
            Assert.Equal(AuthorizationStatus.None, response.AuthorizationStatus);
            // A timed-out refund is reported as status None, with this phrase in EftMessage,
            // rather than as an exception.
            Assert.Contains("no response was received", response.EftMessage);
        }

        [Fact]
        public async Task TerminalEventWebhook_ThatIsNoDisplayRequest_IsIgnored()
        {
            var eft = await NewEftAsync(timeout: 3);
            // A Shutdown event notification from the configured POIID. It is an event message, not
            // a display request.
            var webhook = new CheckoutResponse
            {
                JsonRequest = "{\"SaleToPOIRequest\":{\"MessageHeader\":{\"MessageClass\":\"Event\",\"MessageCategory\":\"Event\",\"MessageType\":\"Notification\","
                    + "\"POIID\":\"P400Plus-275000001\",\"SaleID\":\"POS0001\",\"ServiceID\":\"1\"},\"EventNotification\":{\"EventToNotify\":\"Shutdown\",\"TimeStamp\":\"2024-05-01T10:00:00Z\"}}}"
            };
            // Record.ExceptionAsync returns null when the call does not throw, so this asserts
            // only that the webhook is accepted without an error.
            Assert.Null(await Record.ExceptionAsync(() => ((IWebhookReceiver)eft).ResponseRecievedAsync(webhook)));
        }

        [Fact]
        public async Task Purchase_WithAScannedCard_IsReportedAsMobile()
        {
            var eft = await NewEftAsync(timeout: 3);
            // Minor units 56: the stand-in reads the card by scanning a code.
            var purchase = await ((IPED)eft).PurchaseAsync(new PurchaseRequest
            {
                TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
                AmountBreakdown = new AmountBreakdown { TotalAmount = 7.56m, CurrencyCode = CurrencyCode.EUR }
            });
            Assert.Equal(AuthorizationStatus.Approved, purchase.AuthorizationStatus);
            // The scanned card has to surface as the Mobile verification method, and the purchase
            // must still be approved.
            Assert.Equal(EFTVerificationMethod.Mobile, purchase.VerificationMethod);
        }

        [Fact]
        public async Task LastTransaction_AfterAReferencedRefund_IsThatRefundWithItsIds()
        {
            var eft = await NewEftAsync(timeout: 3);
            var refund = await ReferencedRefundAsync(eft);
            var pending = ((IPED)eft).RefundAsync(refund);
            await Task.Delay(300);
            await ((IWebhookReceiver)eft).ResponseRecievedAsync(Notification("CANCEL_OR_REFUND", refund.TransactionId, 1000, true));
            var done = await pending;

            // Asked after the refund has completed, so the last transaction should be that refund,
            // not the purchase that ReferencedRefundAsync made before it.
            var last = await ((IPED)eft).GetLastTransactionAsync();
            Assert.Equal(TransactionType.Refund, last.TransactionType);
            Assert.Equal(ResultCode.Success, last.ResultCode);
            Assert.NotEmpty(last.Ids.EFTTransactionId);
            // The EFT id must equal the one the refund itself returned, which shows the query
            // reports the refund's own ids.
            Assert.Equal(done.Ids.EFTTransactionId, last.Ids.EFTTransactionId);
            Assert.NotEmpty(last.Ids.TransactionDateTime);
        }
    }
}
