/*
 * Registers the plugin's configurable settings on a given settings service and returns that same
 * service, so construction and registration happen in one call. Each Setting carries a type, a
 * label, a default value, a data type, a validator delegate and three boolean flags.
 */
namespace MelveDex.Plugin.Sybeno.Turkey.IDP
{
    using MelveDex.Core;
    using MelveDex.Domain.ExternalAccessoryManagement;
    using System;

    internal static class Settings
    {
        internal static MelveDex.Domain.ISettingsService CreateSettings(MelveDex.Domain.ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Sybeno for Turkey without fiscalization",
                DataType.String, value => false, true, false, true));

            // The release date defaults to DateTime.MinValue and is checked with the shared date
            // validator.
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", DateTime.MinValue, DataType.Date, SettingsService.ValidateDate, true, false, true));

            settingsService.AddSetting(new Setting(SettingType.Connection, "Use USB connection. If set to true, the IP and MainPort settings are ignored",
                false, DataType.Bool, SettingsService.ValidateBool, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.MessagePort, "COM port of terminal (ex. 'COM5'), used when USB Connection is set to true",
                "COM5", DataType.String, SettingsService.ValidateCOMPort, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP address of device",
                "192.168.3.21", DataType.String, SettingsService.ValidateIP, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.MainPort, "Network Port number on the terminal", 7500,
                DataType.Int, SettingsService.ValidatePort, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.TerminalID, "Terminal ID", "00B14110",
                DataType.String, SettingsService.ValidateTerminalId, true, false, false));

            // KeyIdentifier is validated with the same validator as TerminalID.
            settingsService.AddSetting(new Setting(SettingType.KeyIdentifier, "Company Hash",
                "<COMPANY_HASH>", DataType.String, SettingsService.ValidateTerminalId, true, false, false));

            // EFT.ZReportAsync reads this value to draw its separator line and size failed-bank
            // receipts. The default is 44.
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Number of characters in the receipt line", 44,
                DataType.Int, SettingsService.ValidateReceiptLineWidth, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.POSId, "ECR Sicil No",
                "MELVEDEX", DataType.String, SettingsService.ValidateString, true, false, false));

            // The settings from SerialNumber to Company accept any value. Their first flag is
            // false, unlike every entry above them.
            settingsService.AddSetting(new Setting(SettingType.SerialNumber, "ECR Serial Number", "12345", DataType.String, value => true, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.HardwareModel, "Model", "MELVEDEX", DataType.String, value => true, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.HardwareBrand, "Brand", "MELVEDEX", DataType.String, value => true, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.Version, "Version", "1.0", DataType.String, value => true, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.Company, "Company Name", "Example Company", DataType.String, value => true, false, false, false));
            // Per-font line widths are stored under the PredefinedAmount types and reuse the
            // receipt-width validator. The defaults are 22 for huge, 32 for medium and 44 for
            // small font.
            settingsService.AddSetting(new Setting(SettingType.PredefinedAmount3, "Characters per line in huge font", 22, DataType.Int, SettingsService.ValidateReceiptLineWidth, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.PredefinedAmount2, "Characters per line in medium font", 32, DataType.Int, SettingsService.ValidateReceiptLineWidth, false, false, false));
            settingsService.AddSetting(new Setting(SettingType.PredefinedAmount1, "Characters per line in small font", 44, DataType.Int, SettingsService.ValidateReceiptLineWidth, false, false, false));

            // The instance passed in is returned, now holding all the settings added above.
            return settingsService;
        }
    }
}
