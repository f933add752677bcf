using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.ECOM;
using MelveDex.Domain.EFT;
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
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private readonly HttpListener _webhooks = new HttpListener();
        private int _port;
        private IEFT _eft;

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Passes each posted webhook body to the plugin, as AdyenController does.</summary>
        internal static async Task ForwardWebhooksAsync(HttpListener listener, Func<IEFT> eft)
        {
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
                context.Response.StatusCode = 200;
                context.Response.Close();
                if (eft() is IWebhookReceiver receiver)
                {
                    await receiver.ResponseRecievedAsync(new CheckoutResponse { JsonRequest = body });
                }
            }
        }

        public Task InitializeAsync()
        {
            _port = FreePort();
            var webhookPort = FreePort();
            _webhooks.Prefixes.Add($"http://127.0.0.1:{webhookPort}/webhook/Adyen/");
            _webhooks.Start();
            _ = ForwardWebhooksAsync(_webhooks, () => _eft);
            _ = new AdyenCloudStandIn { WebhookUrl = $"http://127.0.0.1:{webhookPort}/webhook/Adyen/" }.RunAsync(_port, _cts.Token);
            return Task.CompletedTask;
        }

        public Task DisposeAsync()
        {
            _cts.Cancel();
            _webhooks.Close();
            return Task.CompletedTask;
        }

        private async Task<EAManagement> NewPluginAsync(bool webhooks = true, string apiKey = "test-key")
        {
            var eam = new EAManagement(Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.Endpoint, $"http://127.0.0.1:{_port}/sync");
            settings.UpdateValue(SettingType.HttpEndpoint, $"http://127.0.0.1:{_port}");
            settings.UpdateValue(SettingType.ApiKey, apiKey);
            settings.UpdateValue(SettingType.TerminalID, "P400Plus-275000001");
            settings.UpdateValue(SettingType.TimeoutValue, 3);
            settings.UpdateValue(SettingType.WebhooksEnabled, webhooks);
            await eam.InitAsync();
            _eft = eam.GetEFT();
            return eam;
        }

        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N").Substring(0, 12),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task Purchase_IsApproved()
        {
            await NewPluginAsync();
            var response = await ((IPED)_eft).PurchaseAsync(Purchase(12.30m));
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.30m, response.AmountBreakdown.TotalAmount);
            Assert.Contains(".", response.Ids.EFTTransactionId);
        }
    }
}
