using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.NetworkInternational
{
    internal static class Settings
    {
        /// <summary>
        /// Registers the plugin's settings on the passed service and returns that same instance so
        /// calls can be chained.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The description validator always returns false, so a value entered here never passes
            // validation.
            settingsService.AddSetting(new Setting(SettingType.Desc, "Plugin Description",
                "Network International connects with USB, Serial and IP connection. See the EPOSXXXXdocumentation provided by Network International to setup the NGPAS service",
                DataType.Text, (value) => { return false; }, true, false, true));

            settingsService.AddSetting(new Setting(SettingType.ProductVersion, "Release date",
                new DateTime(2021, 9, 21), DataType.DateTime, SettingsService.ValidateDate, true, false, true));

            // Loopback by default, which fits a terminal service running on the same machine as
            // the checkout.
            settingsService.AddSetting(new Setting(SettingType.DeviceIPAddress, "IP address of device",
                "127.0.0.1", DataType.Text, SettingsService.ValidateIP, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.DevicePort, "Main port for communication",
                8085, DataType.Number, SettingsService.ValidatePort, true, false, false));

            // Receipt lines are built to this many characters; 44 is the default unless changed
            // and accepted by ValidateReceiptLineWidth.
            settingsService.AddSetting(new Setting(SettingType.ReceiptCharacterWidth, "Number of characters in the receipt line",
                44, DataType.Number, SettingsService.ValidateReceiptLineWidth, true, false, false));

            // Plugin1 holds the QR scan direction: true means the customer scans the PED, false
            // means the merchant scans the customer's phone.
            settingsService.AddSetting(new Setting(SettingType.Plugin1, "Customer scans PED for QR transactions. If set to false, merchant will scan customer's phone.",
                false, DataType.Boolean, (value) => {return true; }, true, false, false));

            return settingsService;
        }
    }
}
