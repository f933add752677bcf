/*
 * Runs the GooglePay and ApplePay wallet plugins through the same IEAManagement lifecycle and
 * settings checks. The Plugins member hands each theory one factory per plugin, and every shared
 * test builds fresh instances from a plugin id. The settings tests rely on values being stored per
 * id: a second instance created with the same id reads what the first one wrote.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using Xunit;
using GooglePay = MelveDex.Plugin.GooglePay;
using ApplePay = MelveDex.Plugin.ApplePay;

namespace MelveDex.Tests
{
    /// <summary>
    /// The wallet settings plugins: GooglePay (048) and its ApplePay sibling, as PluginFactory makes them.
    /// </summary>
    public class GooglePayTests
    {
        /// <summary>
        /// A new TheoryData is built on every read. Each entry is a factory rather than an
        /// instance, so a theory can create several plugins with ids it chooses.
        /// </summary>
        public static TheoryData<Func<string, IEAManagement>> Plugins => new TheoryData<Func<string, IEAManagement>>
        {
            id => new GooglePay.EAManagement(id),
            id => new ApplePay.EAManagement(id),
        };

        [Theory]
        [MemberData(nameof(Plugins))]
        public async Task Init_ReportsActive_AndGetEFT_OffersNoPaymentFeature(Func<string, IEAManagement> create)
        {
            var eam = create("wallet-init");
            ConnectionStatus? raised = null;
            // The handler keeps only the last status raised. The assertion after TerminateAsync
            // therefore checks the final transition, whatever was raised before it.
            eam.ConnectionStatusChanged += status => raised = status;

            await eam.InitAsync();

            Assert.Equal(ConnectionStatus.Active, await eam.GetConnectionStatusAsync());
            // The EFT object must expose feature flags but must not be a PED, because the wallet
            // offers no card operations. Every one of the flags must be false.
            var flags = Assert.IsAssignableFrom<IPayFeatureFlag>(eam.GetEFT());
            Assert.False(flags.IsCashbackFromPOS || flags.IsTipFromPOS || flags.IsReferencedRefund || flags.IsStandaloneRefund || flags.IsVoidAny);
            Assert.IsNotAssignableFrom<IPED>(eam.GetEFT());
            await eam.TerminateAsync();
            Assert.Equal(ConnectionStatus.UnInitialised, raised);
            Assert.Equal(ConnectionStatus.UnInitialised, await eam.GetConnectionStatusAsync());
        }

        [Fact]
        public void GooglePay_RegistersTheWalletSettings()
        {
            var settings = new GooglePay.EAManagement("gp-settings").GetSettingsService();
            Assert.Equal("Rapyd", settings.GetValueString(SettingType.Company));
            Assert.Equal("IS", settings.GetValueString(SettingType.Country));
            Assert.True(settings.GetValueBool(SettingType.Environment));
            Assert.Contains("\"gateway\": \"rapyd\"", settings.GetValueString(SettingType.Specifications));
        }

        [Fact]
        public void ApplePay_RegistersTheWalletSettings()
        {
            var settings = new ApplePay.EAManagement("ap-settings").GetSettingsService();
            Assert.Equal("merchant.com.example", settings.GetValueString(SettingType.MerchantID));
            Assert.Equal("IS", settings.GetValueString(SettingType.Country));
            Assert.True(settings.GetValueBool(SettingType.Environment));
        }

        [Theory]
        [MemberData(nameof(Plugins))]
        public void Settings_AreUpdated_PerPluginId_AndTheDescriptionIsReadOnly(Func<string, IEAManagement> create)
        {
            var first = create("wallet-a").GetSettingsService();
            first.UpdateValue(SettingType.Country, "DE");
            first.UpdateValue(SettingType.Environment, false);

            // A second instance with the same id must see the first one's updates, so values
            // persist per plugin id and not per object. The plugin with id wallet-b keeps the
            // registered country.
            var reread = create("wallet-a").GetSettingsService();
            Assert.Equal("DE", reread.GetValueString(SettingType.Country));
            Assert.False(reread.GetValueBool(SettingType.Environment));
            Assert.Equal("IS", create("wallet-b").GetSettingsService().GetValueString(SettingType.Country));
            // Description is registered read-only, so updating it must fail. Any exception type is
            // accepted.
            Assert.ThrowsAny<Exception>(() => first.UpdateValue(SettingType.Description, "changed"));
        }
    }
}
