using System;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Xunit;

namespace MelveDex.Tests
{
    /// <summary>
    /// 005 (Redeban SIP service) and 009 (Stripe) are plugin templates that nothing registers: they send
    /// nothing anywhere and answer each job with a response built from the request. Each runs the way
    /// the service would run it: EAManagement, Init, GetEFT() and the Domain call.
    /// </summary>
    public class TemplatePluginTests
    {
        private static PurchaseRequest Purchase() => new PurchaseRequest
        {
            TransactionId = "T-1",
            TenderType = TenderType.Credit,
            AmountBreakdown = new AmountBreakdown { TotalAmount = 10m, CurrencyCode = CurrencyCode.EUR }
        };

        [Fact]
        public async Task RedebanSipTemplateEchoesThePurchase()
        {
            var eam = new MelveDex.Plugin.RedebanSIPService.EAManagement("t-" + Guid.NewGuid().ToString("N"));
            await eam.InitAsync();
            var response = await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase());
            Assert.Equal("T-1", response.Ids.TransactionId);
            Assert.Equal(10m, response.AmountBreakdown.TotalAmount);
        }

        [Fact]
        public async Task StripeTemplateReportsConnectedAndEchoesThePurchase()
        {
            var eam = new MelveDex.Plugin.Stripe.EAManagement("t-" + Guid.NewGuid().ToString("N"));
            await eam.InitAsync();
            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            var response = await ((IPED)eam.GetEFT()).PurchaseAsync(Purchase());
            Assert.Equal("T-1", response.Ids.TransactionId);
            Assert.Equal(10m, response.AmountBreakdown.TotalAmount);
        }
    }
}
