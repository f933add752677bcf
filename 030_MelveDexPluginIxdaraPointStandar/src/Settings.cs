// Settings of the Ixdara Point plugin, which the folder lacks: the settings the DAL reads (address,
// main and secondary port, connection timeout in seconds) and those the EFT reads (encrypted mode,
// its MAC label and key), after the siblings' pattern (034).
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Ixdara.Point.Standard
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Ixdara Point drives the terminal with XML messages over TCP on a main and a secondary port", DataType.String, value => false, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", DateTime.MinValue, DataType.Date, SettingsService.ValidateDate, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP Address", "127.0.0.1", DataType.String, SettingsService.ValidateIP));
            settingsService.AddSetting(new Setting(SettingType.MainPort, "Main Port Number", 5015, DataType.Int, SettingsService.ValidatePort));
            settingsService.AddSetting(new Setting(SettingType.SecondaryPort, "Secondary Port Number", 5016, DataType.Int, SettingsService.ValidatePort));
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Connection timeout in seconds", 30, DataType.Int, SettingsService.ValidateInt));
            settingsService.AddSetting(new Setting(SettingType.UseEncryption, "Encrypt the messages", false, DataType.Bool, value => true));
            settingsService.AddSetting(new Setting(SettingType.KeyIdentifier, "MAC label", "", DataType.String, SettingsService.ValidateString));
            settingsService.AddSetting(new Setting(SettingType.Secret, "MAC key", "", DataType.String, SettingsService.ValidateString, false, true));

            return settingsService;
        }
    }
}
