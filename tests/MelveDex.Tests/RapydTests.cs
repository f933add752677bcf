using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Rapyd;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.AspNetCore.SignalR.Client;
using StandIns;
using Xunit;
using TenderType = MelveDex.Domain.EFT.TenderType;

namespace MelveDex.Tests
{
    /// <summary>
    /// The Rapyd e-commerce plugin (053) through EAManagement → GetEFT against its stand-in. The
    /// stand-in posts its webhooks to a receiver started here, which hands them to the plugin's
    /// IWebhookReceiver the way the service's webhook controller does.
    /// </summary>
    public class RapydTests : IAsyncLifetime
    {
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private Task _standIn;
        private HttpListener _webhooks;
        private EAManagement _eam;
        private EFT _eft;
        /// <summary>
        /// One client shared by all tests, playing the customer's browser when it opens hosted
        /// pages.
        /// </summary>
        private static readonly HttpClient Browser = new HttpClient();

        public async Task InitializeAsync()
        {
            var port = StandInPorts.Free();
            var hookPort = StandInPorts.Free();
            // The webhook URL points at the listener's port; the listener's prefix is the root, so
            // the /webhook/Rapyd/rapyd-test path is accepted as posted.
            _standIn = new RapydStandIn { WebhookUrl = $"http://127.0.0.1:{hookPort}/webhook/Rapyd/rapyd-test" }.RunAsync(port, _stop.Token);
            _webhooks = new HttpListener();
            _webhooks.Prefixes.Add($"http://127.0.0.1:{hookPort}/");
            // Started before ReceiveWebhooks begins, because its loop runs only while IsListening
            // is true.
            _webhooks.Start();
            // The task is discarded, so the loop keeps running for the rest of the test.
            _ = ReceiveWebhooks();

            // A new id per test keeps each test's settings apart; here the settings are written on
            // this same instance before InitAsync.
            _eam = new EAManagement("rapyd-test-" + Guid.NewGuid().ToString("N"));
            var settings = _eam.GetSettingsService();
            settings.UpdateValue(SettingType.HttpEndpoint, $"http://127.0.0.1:{port}/");
            settings.UpdateValue(SettingType.UserName, RapydStandIn.AccessKey);
            settings.UpdateValue(SettingType.Password, RapydStandIn.SecretKey);
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            await _eam.InitAsync();
            // Cast to the concrete EFT, whose UrlGenerated event is hooked next. The handler runs
            // the page fetch on the thread pool, so raising the event does not hold up the
            // plugin's call.
            _eft = (EFT)_eam.GetEFT();
            // The customer opens the page the plugin hands out, after the plugin has started waiting.
            _eft.UrlGenerated += url => _ = Task.Run(async () => { await Task.Delay(150); await Browser.GetAsync(url); });
        }

        public async Task DisposeAsync()
        {
            _stop.Cancel();
            // Closing the listener makes the pending GetContextAsync throw, and ReceiveWebhooks
            // returns from its catch.
            _webhooks.Close();
            try { await _standIn; } catch { }
        }

        /// <summary>What the service's webhook controller does with the two webhooks these jobs wait for.</summary>
        private async Task ReceiveWebhooks()
        {
            // Handles one webhook at a time: the next GetContextAsync starts only after the plugin
            // has been handed the previous response.
            while (_webhooks.IsListening)
            {
                HttpListenerContext context;
                try { context = await _webhooks.GetContextAsync(); }
                catch { return; }
                var body = JObject.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync());
                context.Response.Close();
                var data = body["data"];
                // Every webhook is passed on with Status.Success, and its type becomes the
                // Message.
                var response = new CheckoutResponse { Status = Status.Success, Message = (string)body["type"] };
                // For CUSTOMER_UPDATED, data holds the customer: its id, its name and its default
                // payment method, the last of which becomes the card token.
                if ((string)body["type"] == "CUSTOMER_UPDATED")
                {
                    response.Customer.PSPCustomerID = (string)data["id"];
                    response.Customer.Name = (string)data["name"];
                    response.Card.CardToken = (string)data["default_payment_method"];
                }
                else
                {
                    // Any other type is read as a payment: the customer_token and id in data give
                    // the customer id and the transaction id.
                    response.Customer.PSPCustomerID = (string)data["customer_token"];
                    response.Payment.TransactionID = (string)data["id"];
                }
                await ((IWebhookReceiver)_eft).ResponseRecievedAsync(response);
            }
        }

        /// <summary>
        /// Defaults to the saved token card_0001 paid by credit; the wallet tests pass a JSON token
        /// and a wallet tender type instead.
        /// </summary>
        private static CheckoutRequest Checkout(decimal amount, string token = "card_0001", TenderType tender = TenderType.Credit) => new CheckoutRequest
        {
            Customer = new Customer { Id = "C-1" },
            Amount = amount,
            CurrencyCode = CurrencyCode.ISK,
            CardToken = token,
            TenderType = tender,
        };

        [Fact]
        public async Task Ping_SignedWithTheKeys_ActiveOtherwiseNot()
        {
            // With the right keys the status is Active; after the password changes, the next check
            // reports UnInitialised. The change touches only this test's plugin, because each test
            // builds its own.
            Assert.Equal(ConnectionStatus.Active, await _eam.GetConnectionStatusAsync());
            _eam.GetSettingsService().UpdateValue(SettingType.Password, "wrong-secret");
            Assert.Equal(ConnectionStatus.UnInitialised, await _eam.GetConnectionStatusAsync());
        }

        [Fact]
        public async Task AddPaymentMethod_CreatesTheCustomer_AndWaitsForTheHostedPage()
        {
            // conn-1 is passed as the caller's connection id. The call waits on the hosted page,
            // which the UrlGenerated handler opens after its delay.
            var response = await _eft.AddPaymentMethodAsync(new PaymentMethodRequest { Customer = new Customer { Id = "C-7", Name = "Jon Jonsson" } }, "conn-1");
            Assert.Equal(Status.Success, response.Status);
            Assert.Equal("C-7", response.Customer.Id);
            Assert.Equal("Jon Jonsson", response.Customer.Name);
            Assert.StartsWith("card_", response.Card.CardToken);
        }

        [Fact]
        public async Task Checkout_SavedCard_IsClosedAtOnce()
        {
            // The saved-card checkout completes without a hosted page, returning the masked
            // number, the expiry and the same card token.
            var response = await _eft.CheckoutAsync(Checkout(120m), "conn-1");
            Assert.Equal(Status.Success, response.Status);
            Assert.Equal(120m, response.Payment.Amount);
            Assert.Equal(CurrencyCode.ISK, response.Payment.CurrencyCode);
            Assert.StartsWith("payment_", response.Payment.TransactionID);
            Assert.Matches(@"^\*{12}\d{4}$", response.Card.MaskedCardNumber);
            Assert.Equal("12/28", response.Card.CardExpiryDate);
            Assert.Equal("card_0001", response.Card.CardToken);
        }

        [Fact]
        public async Task Checkout_ThreeDSecure_WaitsForTheWebhook()
        {
            // 900 is expected to go through 3-D Secure, so success depends on the handler opening
            // the page and on ReceiveWebhooks passing on the payment webhook.
            var response = await _eft.CheckoutAsync(Checkout(900m), "conn-1");
            Assert.Equal(Status.Success, response.Status);
            Assert.Equal(900m, response.Payment.Amount);
        }

        [Fact]
        public async Task Checkout_ThreeDSecure_NoWebhookInTime_TimesOut()
        {
            // This plugin has its own id, is never initialised and has no UrlGenerated handler, so
            // nothing opens its page. With a timeout of 1 the call throws EAException with
            // ConnectionTimeout.
            var eam = new EAManagement("rapyd-nohook-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            // Reuses the endpoint stored for this test's main plugin, read back from its settings.
            settings.UpdateValue(SettingType.HttpEndpoint, _eam.GetSettingsService().GetValueString(SettingType.HttpEndpoint));
            settings.UpdateValue(SettingType.UserName, RapydStandIn.AccessKey);
            settings.UpdateValue(SettingType.Password, RapydStandIn.SecretKey);
            settings.UpdateValue(SettingType.TimeoutValue, 1);
            var ex = await Assert.ThrowsAsync<EAException>(() => ((EFT)eam.GetEFT()).CheckoutAsync(Checkout(700m), "conn-2"));
            Assert.Equal(EAException.EAErrorCode.ConnectionTimeout, ex.ErrorCode);
        }

        [Fact]
        public async Task Checkout_Declined_OrBadlySigned_IsAnErrorStatus()
        {
            var declined = await _eft.CheckoutAsync(Checkout(10.13m), "conn-1");
            Assert.Equal(Status.Error, declined.Status);
            Assert.Equal("Do not honor", declined.Message);
            Assert.Equal(10.13m, declined.Payment.Amount);

            _eam.GetSettingsService().UpdateValue(SettingType.Password, "wrong-secret");
            var unsigned = await _eft.CheckoutAsync(Checkout(10m), "conn-1");
            Assert.Equal(Status.Error, unsigned.Status);
            Assert.Equal("The request signature is not valid", unsigned.Message);
        }

        [Fact]
        public async Task Checkout_GooglePayToken()
        {
            // The wallet token is a JSON string, serialised from an anonymous object and passed in
            // place of a card token.
            var token = JsonConvert.SerializeObject(new
            {
                Country = "DE",
                PaymentMethod = new { Type = "google_pay", DigitalWallet = new { Type = "google_pay", Details = new { Token = new { ApiVersion = 2, ApiVersionMinor = 0, PaymentMethodData = new { Description = "Visa 1111", Type = "CARD", Info = new { CardNetwork = "VISA", CardDetails = "1111" }, TokenizationData = new { Type = "PAYMENT_GATEWAY", Token = "gp-token" } } } } } },
            });
            var response = await _eft.CheckoutAsync(Checkout(50m, token, TenderType.GooglePay), "conn-1");
            Assert.Equal(Status.Success, response.Status);
            Assert.Equal("de_visa_card", response.Card.CardIssuer);
        }

        [Fact]
        public async Task Checkout_ApplePayToken_AndABadToken()
        {
            var token = JsonConvert.SerializeObject(new
            {
                Description = "Apple Pay",
                PaymentMethod = new { Type = "apple_pay", DigitalWallet = new { Type = "apple_pay", Details = new { Token = new { TransactionIdentifier = "tx1", PaymentMethod = new { DisplayName = "MasterCard 1234", Network = "MasterCard", Type = "credit" }, PaymentData = new { Data = "enc", Signature = "sig", Version = "EC_v1", Header = new { PublicKeyHash = "h", EphemeralPublicKey = "k", TransactionId = "t" } } } } } },
            });
            var response = await _eft.CheckoutAsync(Checkout(60m, token, TenderType.ApplePay), "conn-1");
            Assert.Equal(Status.Success, response.Status);
            Assert.Equal("is_mastercard_card", response.Card.CardIssuer);

            // A token that is not JSON is thrown as an EFTException with RequestArgumentError
            // rather than returned as an error status.
            var ex = await Assert.ThrowsAsync<MelveDex.Domain.EFT.EFTException>(() => _eft.CheckoutAsync(Checkout(60m, "{not json", TenderType.ApplePay), "conn-1"));
            Assert.Equal(MelveDex.Domain.EFT.EFTException.EFTErrorCode.RequestArgumentError, ex.ErrorCode);
        }

        [Fact]
        public async Task Refund_OfAClosedPayment_Once()
        {
            var sale = await _eft.CheckoutAsync(Checkout(80m), "conn-1");
            // The refund names the sale by the Payment it returned; sending the same request a
            // second time must fail, because the payment is already refunded.
            var request = new RefundRequest { Payment = sale.Payment };
            var refund = await _eft.RefundAsync(request, "conn-1");
            Assert.Equal(Status.Success, refund.Status);
            Assert.Equal(80m, refund.Payment.Amount);
            Assert.Equal(CurrencyCode.ISK, refund.Payment.CurrencyCode);
            var again = await _eft.RefundAsync(request, "conn-1");
            Assert.Equal(Status.Error, again.Status);
        }

        [Fact]
        public async Task GetTransaction_ByPaymentId()
        {
            var sale = await _eft.CheckoutAsync(Checkout(33m), "conn-1");
            var found = await _eft.GetTransactionAsync(sale.Payment);
            Assert.Equal(Status.Success, found.Status);
            Assert.Equal(33m, found.Payment.Amount);
            Assert.Equal(sale.Payment.TransactionID, found.Payment.TransactionID);
            // An unknown payment id returns Status.Error instead of throwing.
            var missing = await _eft.GetTransactionAsync(new Payment { TransactionID = "payment_none", Amount = 1m });
            Assert.Equal(Status.Error, missing.Status);
        }
    }
    /// <summary>
    /// The same plugin run by the service (026) as a process, the way a point of sale drives it: a
    /// Rapyd connection added through the hub, its settings pointed at the stand-in, the ECOM calls
    /// made through the hub, and the stand-in's web hooks posted to the service's
    /// /webhook/Rapyd/{pluginId} route, which completes the plugin's waits. In the service's
    /// collection, since the service keeps its database beside its dll.
    /// </summary>
    [Collection(ServiceProcess.Collection)]
    public class RapydTestsThroughTheService : IClassFixture<ServiceProcess>
    {
        private readonly ServiceProcess service;
        private static readonly HttpClient Browser = new HttpClient();

        public RapydTestsThroughTheService(ServiceProcess service) => this.service = service;

        [Fact]
        public async Task AddCard_ThreeDSecureCheckout_Refund_GetTransaction_AndPing_ThroughTheHubAndTheWebhookRoute()
        {
            const string id = "RapydE2E";
            using var stop = new CancellationTokenSource();
            var port = StandInPorts.Free();
            var standIn = new RapydStandIn { WebhookUrl = $"{service.Url}/webhook/Rapyd/{id}" }.RunAsync(port, stop.Token);
            // Disposed when the method ends, after the finally block has used it to remove the
            // plugin.
            await using var hub = await service.ConnectAsync();
            // The customer opens the page the hub hands this caller, after the plugin has started waiting.
            hub.On<string>("OnUrlGenerated", url => _ = Task.Run(async () => { await Task.Delay(150); await Browser.GetAsync(url); }));
            // Adds the plugin under the fixed id; the finally block removes it even when an
            // assertion fails, so the plugin does not outlive the test.
            await hub.InvokeAsync("AddPaymentPlugin", MelveDex.Factory.Standard2.ExternalAccessoryType.Rapyd, id);
            try
            {
                // Each setting takes the plugin id as its last argument, and each must be accepted
                // before Init.
                Assert.True(await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.HttpEndpoint, $"http://127.0.0.1:{port}/", id));
                Assert.True(await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.UserName, RapydStandIn.AccessKey, id));
                Assert.True(await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.Password, RapydStandIn.SecretKey, id));
                Assert.True(await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.TimeoutValue, 3, id));
                await hub.InvokeAsync("Init", id);
                Assert.Equal(ConnectionStatus.Active, await hub.InvokeAsync<ConnectionStatus>("GetConnectionStatus", id));

                var card = await hub.InvokeAsync<PaymentMethodResponse>("AddPaymentMethodAsync", new PaymentMethodRequest { Customer = new Customer { Id = "C-9", Name = "Anna Jonsdottir" } }, id);
                Assert.Equal(Status.Success, card.Status);
                Assert.Equal("Anna Jonsdottir", card.Customer.Name);
                Assert.StartsWith("card_", card.Card.CardToken);

                // The checkout uses the card token returned by the add-card step, so it builds on
                // that step having completed through the service.
                var sale = await hub.InvokeAsync<CheckoutResponse>("CheckoutAsync", new CheckoutRequest
                {
                    Customer = new Customer { Id = "C-9" },
                    Amount = 750m,
                    CurrencyCode = CurrencyCode.ISK,
                    CardToken = card.Card.CardToken,
                    TenderType = TenderType.Credit,
                }, id);
                Assert.Equal(Status.Success, sale.Status);
                Assert.Equal(750m, sale.Payment.Amount);
                Assert.StartsWith("payment_", sale.Payment.TransactionID);

                var found = await hub.InvokeAsync<CheckoutResponse>("GetTransactionAsync", sale.Payment, id);
                Assert.Equal(Status.Success, found.Status);
                Assert.Equal(sale.Payment.TransactionID, found.Payment.TransactionID);

                // Refunding the whole sale returns its full 750.
                var refund = await hub.InvokeAsync<RefundResponse>("RefundAsync", new RefundRequest { Payment = sale.Payment }, id);
                Assert.Equal(Status.Success, refund.Status);
                Assert.Equal(750m, refund.Payment.Amount);
            }
            finally
            {
                await hub.InvokeAsync("RemovePaymentPlugin", id);
                stop.Cancel();
                try { await standIn; } catch { }
            }
        }
    }
}
