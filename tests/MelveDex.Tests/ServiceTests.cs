/*
 * Starts the built service as a separate dotnet process and drives it over its SignalR hub,
 * calling hub methods by name to add, configure, initialise, use and remove payment plugins. One
 * ServiceProcess fixture is shared by every test in ServiceTests, so the tests share one database
 * and one log level and use their own plugin ids. Tests that need an outside party start a local
 * server on a free port; those servers post webhooks back to the service's current Url.
 * PluginFactoryTests call the plugin factory in-process to check name parsing and which handler
 * type each accessory kind gets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.EFT.FeatureFlag;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Factory.Standard2;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>The service (026) run as its own process from the test's output folder, on a free loopback port.</summary>
    public sealed class ServiceProcess : IDisposable
    {
        /// <summary>The test classes that start the service run one after another: it keeps its database beside its dll.</summary>
        public const string Collection = "Service process";
        /// <summary>
        /// The service dll, its database and its log folders live in the test output folder, which
        /// is also where the process starts.
        /// </summary>
        private readonly string folder = AppContext.BaseDirectory;
        /// <summary>
        /// A temporary folder unique to this fixture, handed to the service through an environment
        /// variable so its settings files stay apart from those of other runs.
        /// </summary>
        private readonly string settingsFolder = Path.Combine(Path.GetTempPath(), "melvedex-service-" + Guid.NewGuid().ToString("N"));
        private Process process;
        public string Url { get; private set; }

        /// <summary>
        /// Deleting the database first means the fixture starts with no saved plugins. It is not
        /// deleted on Stop, so a restart within the fixture keeps its data.
        /// </summary>
        public ServiceProcess()
        {
            File.Delete(Path.Combine(folder, "serviceDB.db"));
            Start();
        }

        /// <summary>
        /// Every call picks a new free port and updates Url. Hub connections and webhook addresses
        /// must therefore be built after Start returns. A restart in a test also moves the service
        /// to a new port.
        /// </summary>
        public void Start()
        {
            var port = StandInPorts.Free();
            Url = $"http://127.0.0.1:{port}";
            var info = new ProcessStartInfo("dotnet", $"exec MelraRen.dll --urls {Url}")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.Environment["MELVEDEX_SETTINGS_DIR"] = settingsFolder;
            process = Process.Start(info);
            // The redirected output and error streams are read and thrown away, so the child never
            // blocks on a full pipe.
            process.OutputDataReceived += (_, _) => { };
            process.ErrorDataReceived += (_, _) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            using var http = new HttpClient();
            // Polls the hub's negotiate endpoint up to 100 times, 200 ms apart, which is about 20
            // seconds. A refused connection surfaces from .Result as an AggregateException and is
            // retried.
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    if (http.PostAsync(Url + "/negotiate?negotiateVersion=1", null).Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException) { }
                Task.Delay(200).Wait();
            }
            throw new InvalidOperationException("the service did not start");
        }

        public void Stop()
        {
            // Kill(true) ends the whole process tree. WaitForExit lets the old process release its
            // port and database before Start runs again.
            process.Kill(true);
            process.WaitForExit();
        }

        /// <summary>
        /// The caller owns the returned connection and disposes it. A null naming policy keeps
        /// property names exactly as declared in payloads instead of converting them to camelCase.
        /// </summary>
        public async Task<HubConnection> ConnectAsync()
        {
            var connection = new HubConnectionBuilder()
                .WithUrl(Url + "/")
                .AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null)
                .Build();
            await connection.StartAsync();
            return connection;
        }

        public void Dispose() => Stop();
    }

    [Collection(ServiceProcess.Collection)]
    public class ServiceTests : IClassFixture<ServiceProcess>
    {
        private readonly ServiceProcess service;

        public ServiceTests(ServiceProcess service) => this.service = service;

        /// <summary>
        /// Adds a Mock plugin under the given id and sets its DelayValue setting to 0. The settings
        /// test later reads that 0 back.
        /// </summary>
        private static async Task AddMockAsync(HubConnection hub, string id)
        {
            await hub.InvokeAsync("AddPaymentPlugin", ExternalAccessoryType.Mock, id);
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.DelayValue, 0, id);
        }

        /// <summary>
        /// A GUID string serves as the transaction id here. Unlike the terminal tests, nothing in
        /// these calls requires a fixed length.
        /// </summary>
        private static PurchaseRequest Purchase(decimal amount) => new PurchaseRequest
        {
            TransactionId = Guid.NewGuid().ToString("N"),
            AmountBreakdown = new AmountBreakdown { TotalAmount = amount, CurrencyCode = CurrencyCode.USD },
        };

        [Fact]
        public async Task AMockConnectionIsAddedInitialisedPaysAndIsRemoved()
        {
            await using var hub = await service.ConnectAsync();
            await AddMockAsync(hub, "M1");
            await hub.InvokeAsync("Init", "M1");
            var response = await hub.InvokeAsync<TransactionResponse>("Purchase", Purchase(12.34m), "M1");
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            Assert.Equal(12.34m, response.AmountBreakdown.TotalAmount);
            var list = await hub.InvokeAsync<List<TerminalConnection>>("GetAllPaymentPlugins");
            // The listed connection must show the new id as initialised and report the Mock name.
            Assert.Contains(list, c => c.ID == "M1" && c.Initialized && c.PSPName == "Mock");
            await hub.InvokeAsync("RemovePaymentPlugin", "M1");
            list = await hub.InvokeAsync<List<TerminalConnection>>("GetAllPaymentPlugins");
            Assert.DoesNotContain(list, c => c.ID == "M1");
        }

        [Fact]
        public async Task ARestartKeepsTheConnectionsAndTheirInit()
        {
            // The first hub is disposed before Stop, so no open connection spans the restart.
            await using (var hub = await service.ConnectAsync())
            {
                await AddMockAsync(hub, "R1");
                await hub.InvokeAsync("Init", "R1");
                await hub.InvokeAsync("SetLogLevel", LoggingLevel.WARNING);
            }
            service.Stop();
            // Start chooses a new port, so the second ConnectAsync reaches the restarted process.
            service.Start();
            await using (var hub = await service.ConnectAsync())
            {
                var list = await hub.InvokeAsync<List<TerminalConnection>>("GetAllPaymentPlugins");
                // The plugin must still be listed as initialised after the restart, and the log
                // level set before it must survive. A purchase then proves the plugin really works
                // again.
                Assert.Contains(list, c => c.ID == "R1" && c.Initialized);
                Assert.Equal(LoggingLevel.WARNING, await hub.InvokeAsync<LoggingLevel>("GetLogLevel"));
                var response = await hub.InvokeAsync<TransactionResponse>("Purchase", Purchase(5m), "R1");
                Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
                // The log level is put back to TRACE because later tests in the class share this
                // service.
                await hub.InvokeAsync("SetLogLevel", LoggingLevel.TRACE);
            }
        }

        [Fact]
        public async Task TheEftAccessoryAndSettingsJobsAnswerThroughTheHub()
        {
            await using var hub = await service.ConnectAsync();
            await AddMockAsync(hub, "J1");
            var settings = await hub.InvokeAsync<List<Setting>>("GetAllSettings", "J1");
            Assert.Contains(settings, s => s.Key == SettingType.DelayValue && s.Value.ToString() == "0");
            await hub.InvokeAsync("Init", "J1");
            var features = await hub.InvokeAsync<List<InterfaceTypes>>("GetPluginFeatures", "J1");
            Assert.Contains(InterfaceTypes.PreAuth, features);
            var purchase = await hub.InvokeAsync<TransactionResponse>("Purchase", Purchase(20m), "J1");
            // The void points at the purchase by its terminal transaction id only.
            var voided = await hub.InvokeAsync<TransactionResponse>("Void", new VoidRequest
            {
                TransactionId = "V1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 20m },
                OriginalIds = new TransactionIdentification { EFTTransactionId = purchase.Ids.EFTTransactionId },
            }, "J1");
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            var refund = await hub.InvokeAsync<TransactionResponse>("Refund", new RefundRequest { TransactionId = "F1", AmountBreakdown = new AmountBreakdown { TotalAmount = 3m } }, "J1");
            Assert.Equal(AuthorizationStatus.Approved, refund.AuthorizationStatus);
            var preAuth = await hub.InvokeAsync<TransactionResponse>("PreAuth", Purchase(7m), "J1");
            Assert.Equal(AuthorizationStatus.Approved, preAuth.AuthorizationStatus);
            Assert.NotEmpty((await hub.InvokeAsync<ReportResponse>("XReport", "J1")).Receipt.Lines);
            var gift = await hub.InvokeAsync<GiftCardResponse>("GiftCardActivate", new GiftCardRequest { TransactionId = "G1", AmountBreakdown = new AmountBreakdown { TotalAmount = 10m } }, "J1");
            Assert.Equal(GiftCardResultCode.Approved, gift.ProcessResult);
            Assert.True(await hub.InvokeAsync<bool>("PrintText", "hello", "J1"));
            Assert.True((await hub.InvokeAsync<PayFeatureFlagDTO>("GetPayFeatureFlags", "J1")) != null);
            Assert.NotEmpty(await hub.InvokeAsync<byte[]>("GetLog", ExternalAccessoryType.Mock, "J1"));
            await hub.InvokeAsync("Terminate", "J1");
            // After Terminate, the plugin stays added but its calls fail with a HubException whose
            // message contains "not initialized".
            Assert.Contains("not initialized", (await Assert.ThrowsAsync<HubException>(() => hub.InvokeAsync<ReportResponse>("ZReport", "J1"))).Message);
        }

        [Fact]
        public async Task TheControllerRefusesUnsupportedUnknownUninitialisedAndMissingFeatures()
        {
            await using var hub = await service.ConnectAsync();
            // Errors thrown in the service reach the client as HubException, so each refusal is
            // checked by a fragment of its message.
            var unsupported = await Assert.ThrowsAsync<HubException>(() => hub.InvokeAsync("AddPaymentPlugin", ExternalAccessoryType.ReadThruPlugin, "X1"));
            Assert.Contains("not supported", unsupported.Message);
            var unknown = await Assert.ThrowsAsync<HubException>(() => hub.InvokeAsync("Init", "no-such-id"));
            Assert.Contains("Plugin not found", unknown.Message);
            await AddMockAsync(hub, "U1");
            var notInit = await Assert.ThrowsAsync<HubException>(() => hub.InvokeAsync<TransactionResponse>("Purchase", Purchase(1m), "U1"));
            Assert.Contains("not initialized", notInit.Message);
            await hub.InvokeAsync("Init", "U1");
            // The plugin is added and initialised but has no line-item screen feature, so the call
            // is refused with "not supported".
            var feature = await Assert.ThrowsAsync<HubException>(() => hub.InvokeAsync<LineItemResult>("ShowLineItemScreen", "U1"));
            Assert.Contains("not supported", feature.Message);
            var supported = await hub.InvokeAsync<List<SupportedPlugin>>("GetSupportedPlugins");
            Assert.DoesNotContain(supported, p => p.Name == "ReadThruPlugin" || p.Name == "None");
            Assert.Contains(supported, p => p.Name == "Mock" && p.PSPType == 0);
        }
        [Fact]
        public async Task AVoiceReferralAnsweredWithTextThroughTheHubIsApproved()
        {
            using var stop = new CancellationTokenSource();
            var port = StandInPorts.Free();
            // The server is not awaited. It keeps running until the using-scoped token is
            // cancelled when the test ends.
            _ = new StandIns.VelletixStandIn { LoggedOn = true }.RunAsync(port, stop.Token);
            await using var hub = await service.ConnectAsync();
            await hub.InvokeAsync("AddPaymentPlugin", ExternalAccessoryType.Velletix, "V1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.IPAddress, "127.0.0.1", "V1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.MainPort, port, "V1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.Password, "1234", "V1");
            // Voice authentication must be switched on before Init for the referral to be offered.
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.EnableVoiceAuthentication, true, "V1");
            await hub.InvokeAsync("Init", "V1");
            // the velletix stand-in asks for a voice referral on .30
            var asked = await hub.InvokeAsync<TransactionResponse>("Purchase", Purchase(10.30m), "V1");
            // The first reply asks for more information instead of approving or declining.
            Assert.Equal(ResultCode.FurtherInformationNeeded, asked.ResultCode);
            var answer = new List<Verification> { new Verification { VerificationType = VerificationType.VoiceAuthentication, Value = "654321", DataType = DataType.String } };
            // The answer is sent with the ids from the pending reply, which ties it to the
            // referred purchase.
            var response = await hub.InvokeAsync<TransactionResponse>("Verify", answer, asked.Ids, "V1");
            Assert.Equal(AuthorizationStatus.Approved, response.AuthorizationStatus);
            await hub.InvokeAsync("RemovePaymentPlugin", "V1");
        }

        [Fact]
        public async Task AStraumurCloudVoidIsCompletedByTheWebhookPostedToTheService()
        {
            using var stop = new CancellationTokenSource();
            var port = StandInPorts.Free();
            // The webhook address is built from the service's current Url, so the server posts its
            // notification back to this running process.
            _ = new StandIns.AdyenCloudStandIn { WebhookUrl = service.Url + "/webhook/Adyen" }.RunAsync(port, stop.Token);
            await using var hub = await service.ConnectAsync();
            await hub.InvokeAsync("AddPaymentPlugin", ExternalAccessoryType.StraumurCloud, "S1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.Endpoint, $"http://127.0.0.1:{port}/sync", "S1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.HttpEndpoint, $"http://127.0.0.1:{port}", "S1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.ApiKey, "test-key", "S1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.TerminalID, "P400Plus-275000001", "S1");
            // The timeout is set to 3 and webhooks are turned on before Init, so the void can
            // finish through the posted webhook.
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.TimeoutValue, 3, "S1");
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.WebhooksEnabled, true, "S1");
            await hub.InvokeAsync("Init", "S1");
            var purchase = await hub.InvokeAsync<TransactionResponse>("Purchase", Purchase(11.11m), "S1");
            Assert.Equal(AuthorizationStatus.Approved, purchase.AuthorizationStatus);
            var voided = await hub.InvokeAsync<TransactionResponse>("Void", new VoidRequest
            {
                TransactionId = "SV1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 11.11m, CurrencyCode = CurrencyCode.USD },
                OriginalIds = purchase.Ids,
            }, "S1");
            Assert.Equal(AuthorizationStatus.Approved, voided.AuthorizationStatus);
            await hub.InvokeAsync("RemovePaymentPlugin", "S1");
        }

        /// <summary>
        /// Adds, points, authenticates and initialises a plugin of that type. The keys come from
        /// the server class's own constants, so both sides use the same credentials.
        /// </summary>
        private static async Task AddRapydAsync(HubConnection hub, string id, int port)
        {
            await hub.InvokeAsync("AddPaymentPlugin", ExternalAccessoryType.Rapyd, id);
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.HttpEndpoint, $"http://127.0.0.1:{port}/", id);
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.UserName, StandIns.RapydStandIn.AccessKey, id);
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.Password, StandIns.RapydStandIn.SecretKey, id);
            await hub.InvokeAsync<bool>("UpdateSettingValue", SettingType.TimeoutValue, 3, id);
            await hub.InvokeAsync("Init", id);
        }

        [Fact]
        public async Task ARapydPaymentFailedWebhookWithoutCardDataReachesTheCheckout()
        {
            using var stop = new CancellationTokenSource();
            using var browser = new HttpClient();
            var port = StandInPorts.Free();
            // The webhook path ends in the plugin id RF1, which matches the id given to
            // AddRapydAsync below.
            _ = new StandIns.RapydStandIn { WebhookUrl = service.Url + "/webhook/Rapyd/RF1" }.RunAsync(port, stop.Token);
            await using var hub = await service.ConnectAsync();
            // the customer opens the 3-D Secure page; the rapyd stand-in fails it on .31 with a PAYMENT_FAILED web hook
            hub.On<string>("OnUrlGenerated", url => _ = Task.Run(async () => { await Task.Delay(150); await browser.GetAsync(url); }));
            await AddRapydAsync(hub, "RF1", port);
            var sale = await hub.InvokeAsync<MelveDex.Domain.ECOM.CheckoutResponse>("CheckoutAsync", new MelveDex.Domain.ECOM.CheckoutRequest
            {
                Customer = new MelveDex.Domain.ECOM.Customer { Id = "C-9" },
                Amount = 531.31m,
                CurrencyCode = CurrencyCode.ISK,
                CardToken = "card_0001",
                TenderType = TenderType.Credit,
            }, "RF1");
            // The failure reaches the checkout as an Error status carrying the 3-D Secure message.
            Assert.Equal(MelveDex.Domain.ECOM.Status.Error, sale.Status);
            Assert.Equal("3-D Secure authentication failed", sale.Message);
            await hub.InvokeAsync("RemovePaymentPlugin", "RF1");
        }

        [Fact]
        public async Task ARapydCardUpdateWhoseDefaultCardIsNotListedReturnsTheFirstListedCard()
        {
            using var stop = new CancellationTokenSource();
            using var browser = new HttpClient();
            var port = StandInPorts.Free();
            // the customer's one listed card is not the default named in the web hook, and carries no bin details
            var cards = new System.Text.Json.Nodes.JsonArray(new System.Text.Json.Nodes.JsonObject { ["id"] = "card_5151", ["type"] = "is_mastercard", ["last4"] = "5151", ["expiration_year"] = "30", ["expiration_month"] = "06" });
            _ = new StandIns.RapydStandIn { WebhookUrl = service.Url + "/webhook/Rapyd/RC1", ListedCards = cards }.RunAsync(port, stop.Token);
            await using var hub = await service.ConnectAsync();
            hub.On<string>("OnUrlGenerated", url => _ = Task.Run(async () => { await Task.Delay(150); await browser.GetAsync(url); }));
            await AddRapydAsync(hub, "RC1", port);
            // The customer name is sent with the request, while the checks below look only at the
            // card.
            var card = await hub.InvokeAsync<MelveDex.Domain.ECOM.PaymentMethodResponse>("AddPaymentMethodAsync", new MelveDex.Domain.ECOM.PaymentMethodRequest { Customer = new MelveDex.Domain.ECOM.Customer { Id = "C-9", Name = "Anna Jonsdottir" } }, "RC1");
            Assert.Equal(MelveDex.Domain.ECOM.Status.Success, card.Status);
            // No listed card matches the default named in the webhook, so the first listed card is
            // returned.
            Assert.Equal("card_5151", card.Card.CardToken);
            // The masked number is six asterisks followed by the last four digits 5151. Without
            // bin details, no leading digits are shown.
            Assert.Equal("******5151", card.Card.MaskedCardNumber);
            // The expiry is written month first: month 06 and year 30 give 06/30.
            Assert.Equal("06/30", card.Card.CardExpiryDate);
            await hub.InvokeAsync("RemovePaymentPlugin", "RC1");
        }

        [Fact]
        public void ARapydPaymentSucceededEventWithCentsIsRead()
        {
            // no route of the webhook controller hands this event on yet, so its handler is called as the controller calls the others
            var body = new MelraRen.Controllers.Rapyd.RapydBodyBase { Type = "PAYMENT_SUCCEEDED", Data = "{\"id\":\"payment_77\",\"amount\":12.34,\"currency_code\":\"EUR\",\"customer_token\":\"cus_77\",\"payment_method\":\"card_77\",\"payment_method_data\":{\"name\":\"Anna Jonsdottir\"}}" };
            // The handler fills a fresh CheckoutResponse from the event body.
            var response = MelraRen.Controllers.Rapyd.ResponseHandler.ProcessPaymentSucceeded(body, new MelveDex.Domain.ECOM.CheckoutResponse());
            Assert.Equal(MelveDex.Domain.ECOM.Status.Success, response.Status);
            // The card token comes from payment_method, and the PSP customer id comes from
            // customer_token.
            Assert.Equal("card_77", response.Card.CardToken);
            Assert.Equal("cus_77", response.Customer.PSPCustomerID);
        }

        [Fact]
        public async Task ARapydWebhookLogsTheCardHolderAndCustomerTokenMasked()
        {
            // A new event id and a new customer token make this post's log entry easy to find, and
            // ensure no earlier entry could match.
            var eventId = "wh_" + Guid.NewGuid().ToString("N");
            var customerToken = "cus_" + Guid.NewGuid().ToString("N");
            // The body carries a holder name, a customer token and a bin number, the values the
            // log must leave out.
            var body = "{\"id\":\"" + eventId + "\",\"type\":\"PAYMENT_FAILED\",\"data\":{\"customer_token\":\"" + customerToken +
                "\",\"failure_message\":\"Do not honor\",\"payment_method_data\":{\"id\":\"card_7788\",\"name\":\"Janet Q Holderman\",\"type\":\"is_visa_card\",\"last4\":\"4242\",\"bin_details\":{\"bin_number\":\"424242\"},\"expiration_year\":\"29\",\"expiration_month\":\"12\"}}}";
            using var http = new HttpClient();
            // The id NO-SUCH names no plugin, and the response is not checked; the test looks only
            // at what was logged.
            await http.PostAsync(service.Url + "/webhook/Rapyd/NO-SUCH", new StringContent(body, Encoding.UTF8, "application/json"));
            // Every text file under Logs/Webhook in the output folder, the service's own folder,
            // is read and joined into one string.
            var log = string.Concat(Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Logs", "Webhook"), "*.txt").Select(File.ReadAllText));
            Assert.Contains("ID: " + eventId, log);
            // The search is cut to start at this event's entry, so text logged by other tests
            // before it cannot affect the checks.
            log = log.Substring(log.IndexOf("ID: " + eventId));
            Assert.DoesNotContain("Janet Q Holderman", log);
            Assert.DoesNotContain(customerToken, log);
            Assert.DoesNotContain("424242", log);
        }
    }

    /// <summary>
    /// Calls the plugin factory directly, without the service process.
    /// </summary>
    public class PluginFactoryTests
    {
        /// <summary>
        /// Names are matched in exact case, and numeric strings are read as type numbers. Any other
        /// string, including the lower-case "freedompay", falls back to Mock.
        /// </summary>
        [Theory]
        [InlineData("FreedomPay", ExternalAccessoryType.FreedomPay)]
        [InlineData("35", ExternalAccessoryType.FreedomPay)]
        [InlineData("bogus", ExternalAccessoryType.Mock)]
        [InlineData("freedompay", ExternalAccessoryType.Mock)]
        public void NamesAndNumbersParseAndAnythingElseIsMock(string name, ExternalAccessoryType expected)
        {
            Assert.Equal(expected, PluginFactory.GetPluginFactory().StringToExternalAccessoryType(name));
        }

        [Theory]
        [InlineData(ExternalAccessoryType.Paystone, ExternalAccessoryType.GlobalPayments)]
        [InlineData(ExternalAccessoryType.TDServices, ExternalAccessoryType.GlobalPayments)]
        [InlineData(ExternalAccessoryType.Elavon, ExternalAccessoryType.FreedomPay)]
        [InlineData(ExternalAccessoryType.StraumurCloud, ExternalAccessoryType.AdyenCloud)]
        [InlineData(ExternalAccessoryType.StraumurLocal, ExternalAccessoryType.AdyenLocal)]
        public void KindsThatShareAPluginGetTheSameHandler(ExternalAccessoryType kind, ExternalAccessoryType owner)
        {
            // For each pair, both kinds must get a handler of the same runtime type. The owner
            // kind is the reference.
            var factory = PluginFactory.GetPluginFactory();
            Assert.Equal(factory.GetEAM(owner, "f-" + owner).GetType(), factory.GetEAM(kind, "f-" + kind).GetType());
        }

        [Fact]
        public void AnUnassignedNumberHasNoHandler()
        {
            // "41" is numeric but names no type, so the factory raises EAException with
            // UnknownEAManagementType instead of falling back to Mock.
            var ex = Assert.Throws<EAException>(() => PluginFactory.GetPluginFactory().GetEAM("41", "f-41"));
            Assert.Equal(EAException.EAErrorCode.UnknownEAManagementType, ex.ErrorCode);
        }
    }
}
