/*
 * Adds the plugin's settings to the supplied service in a fixed order and returns that same
 * service object. Each Setting gets a type, a label, a default, a data type and a validation
 * delegate; the device address, port and receipt width use the shared validators on
 * SettingsService.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.NetworkInternational
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The validator here returns false for any value, while the ScanPED one below returns
            // true for any value.
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description",
                "Network International connects with USB, Serial and IP connection. See the EPOSXXXXdocumentation provided by Network International to setup the NGPAS service",
                DataType.String, (value) => { return false; }, true, false, true));

            settingsService.AddSetting(new Setting(SettingType.Released, "Release date",
                new DateTime(2021, 9, 21), DataType.Date, SettingsService.ValidateDate, true, false, true));

            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP address of device",
                "127.0.0.1", DataType.String, SettingsService.ValidateIP, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.MainPort, "Main port for communication",
                8085, DataType.Int, SettingsService.ValidatePort, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Number of characters in the receipt line",
                44, DataType.Int, SettingsService.ValidateReceiptLineWidth, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.ScanPED, "Customer scans PED for QR transactions. If set to false, merchant will scan customer's phone.",
                false, DataType.Bool, (value) => {return true; }, true, false, false));

            return settingsService;
        }
    }
}
