using System;
using System.Threading;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velletix.Standard;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// Part 042 (Velletix): EAManagement → InitAsync (status check and log on over SOAP 1.2 with
    /// WS-Addressing) → GetEFT(), against the velletix stand-in on a free loopback port.
    /// </summary>
    public class VelletixTests : IDisposable
    {
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private readonly int port = StandInPorts.Free();

        public VelletixTests()
        {
            _ = new StandIns.VelletixStandIn().RunAsync(port, cts.Token);
        }

        public void Dispose() => cts.Cancel();

        private EAManagement Make(string password)
        {
            var eam = new EAManagement("test-" + Guid.NewGuid().ToString("N"));
            var settings = eam.GetSettingsService();
            settings.UpdateValue(SettingType.IPAddress, "127.0.0.1");
            settings.UpdateValue(SettingType.MainPort, port);
            settings.UpdateValue(SettingType.Password, password);
            return eam;
        }

        [Theory]
        [InlineData("1234", true)]
        [InlineData("", false)]
        public async Task Init_logs_on_when_the_service_reports_logged_off(string password, bool active)
        {
            var eam = Make(password);
            bool raisedActive = false;
            eam.ConnectionStatusChanged += status => { if (status == ConnectionStatus.Active) raisedActive = true; };
            await eam.InitAsync();
            Assert.Equal(active, raisedActive);
            Assert.NotNull(eam.GetEFT());
        }

        [Fact]
        public async Task Purchase_the_service_cannot_complete_ends_in_an_EFT_exception()
        {
            var eam = Make("1234");
            await eam.InitAsync();
            var eft = (IPED)eam.GetEFT();
            var ex = await Assert.ThrowsAsync<EFTException>(() => eft.PurchaseAsync(new PurchaseRequest
            {
                TransactionId = "1",
                AmountBreakdown = new AmountBreakdown { TotalAmount = 10.00m, CurrencyCode = CurrencyCode.GBP }
            }));
            Assert.Equal("Could not complete the purchase", ex.Message);
        }
    }
}
