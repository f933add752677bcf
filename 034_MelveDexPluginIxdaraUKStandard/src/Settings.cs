/*
 * Registers the plugin's configurable settings on the given settings service, each with a key,
 * label, default value, data type and validator. It returns that same service so the call can be
 * chained. Most validators come from SettingsService, and the two local ones check the
 * account-on-file choice and the string settings.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;


namespace MelveDex.Plugin.Ixdara.UK.Standard
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // This validator returns false for every value, while the printer setting's validator
            // on the next line returns true for every value.
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Ixdara UK communicates through a local library and uses Ethernet for connection to the terminal", DataType.String, value => false, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", DateTime.MinValue, DataType.Date, SettingsService.ValidateDate, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.PrinterOnTerminal, "Terminal has printer", false, DataType.Bool, value => true, true, false, false));
            settingsService.AddSetting(new Setting(SettingType.UserName, "UserId", "9797", DataType.String, ValidateString));
            settingsService.AddSetting(new Setting(SettingType.Password, "Password", "9797", DataType.String, ValidateString));
            settingsService.AddSetting(new Setting { Key = SettingType.AdminKey, Description = "Administrator key", DefaultValue = "12345", Type = DataType.String, VerifyValue = ValidateString, IsReadOnly = false, SensitiveData = true, Required = true });
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP Address", "127.0. 0.1", DataType.String, SettingsService.ValidateIP));
            settingsService.AddSetting(new Setting(SettingType.MainPort, "Main Port Number", 25000, DataType.Int, SettingsService.ValidatePort));
            settingsService.AddSetting(new Setting(SettingType.SecondaryPort, "Secondary Port Number", 25001, DataType.Int, SettingsService.ValidatePort));
            // Timeout and delay share ValidateTimeout, so both pass the same check.
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Timeout in milliseconds", 60000, DataType.Int, SettingsService.ValidateTimeout));
            settingsService.AddSetting(new Setting(SettingType.DelayValue, "Delay in milliseconds", 300, DataType.Int, SettingsService.ValidateTimeout));
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Number of characters in the receipt line", 44, DataType.Int, SettingsService.ValidateReceiptLineWidth));
            // TokenType holds the account-on-file choice, which ValidateAccountOnFile limits to 0,
            // 1 or 2.
            settingsService.AddSetting(new Setting(SettingType.TokenType, "Register Account on File setting (0, 1 or 2)", 1, DataType.Int, ValidateAccountOnFile));

            return settingsService;
        }

        private static bool ValidateAccountOnFile(object value)
        {
            // The value is turned into text and parsed: "1" gives true, "3" parses but exceeds 2
            // and gives false, and "abc" fails to parse and gives false.
            return int.TryParse(value.ToString(), out int accountOnfileSetting) ? (accountOnfileSetting >= 0 && accountOnfileSetting <= 2) : false;
        }

        private static bool ValidateString(object value)
        {
            // Returns true for any input, so the user name, password and administrator key
            // settings accept every value.
            return true;
        }
    }
}
