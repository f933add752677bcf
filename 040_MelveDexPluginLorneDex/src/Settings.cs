using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorneDex
{
    /// <summary>
    /// Declares every setting the plug-in exposes, with its default value and validator.
    /// </summary>
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only text shown to the user; its validator rejects every value, so it can never
            // be edited.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "LorneDex connects to the LorneDex service that needs to be setup on a server. Uses TCP/IP and USB connected terminals",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReleaseDate,
                Description = "Release date",
                Value = new System.DateTime(),
                Type = DataType.DateTime,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });


            settingsService.AddSetting(new Setting(SettingType.IP, "IP Address", "127.0.0.1",
                DataType.String,
                SettingsService.ValidateIP, true, false));

            // Default endpoint is the local machine on port 8890, for a service running on the
            // same host.
            settingsService.AddSetting(new Setting(SettingType.Port, "Port Number", 8890,
                DataType.Integer, SettingsService.ValidatePort, true, false));

            settingsService.AddSetting(new Setting(SettingType.CustomerNumber, "Customer Number", 335,
                DataType.Integer, SettingsService.ValidateInt, true, false));

            // Unlike its neighbours this setting passes an extra false to the constructor.
            settingsService.AddSetting(new Setting(SettingType.MerchantNumber, "Store Number", 1,
                DataType.Integer, SettingsService.ValidateInt, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.TerminalNumber, "POS Number", 1,
                DataType.Integer, SettingsService.ValidateInt, true, false));

            // Timeout defaults to 120 seconds and must pass ValidateTimeout.
            settingsService.AddSetting(new Setting(SettingType.TimeoutInSeconds, "MelveDex timeout in seconds", 120,
                DataType.Integer, SettingsService.ValidateTimeout, true, false));
                
            // Only the values 1, 2 and 3 listed in the description are meaningful for the report
            // scope.
            settingsService.AddSetting(new Setting(SettingType.ZreportType, "Z Report type (1 = Customer, 2 = Store, 3 = POS)", 1,
                DataType.Integer, SettingsService.ValidateReportType, true, false));
            
            // Default 40 columns; the DAL exposes this value as ReceiptLineWidth used to format
            // every receipt.
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Receipt Width", 40,
                DataType.Integer, SettingsService.ValidateReceiptLineWidth, true, false));


            return settingsService;
        }
    }
}
