/*
 * Registers this plugin's settings, each with a default value, data type and validator, on the
 * given service. It returns that same service so the EAManagement constructor can register and
 * store it in one expression.
 */
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorneDex
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only, and its VerifyValue returns false for every value, so the description
            // cannot pass validation if it is changed.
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

            // The default is new DateTime(), the type's default value, checked by ValidateDate.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = new System.DateTime(),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });


            // The positional constructor takes key, description, default, data type, validator and
            // then flags. These defaults point the connection at the local machine on port 8890.
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP Address", "127.0.0.1",
                DataType.String,
                SettingsService.ValidateIP, true, false));

            settingsService.AddSetting(new Setting(SettingType.MainPort, "Port Number", 8890,
                DataType.Int, SettingsService.ValidatePort, true, false));

            settingsService.AddSetting(new Setting(SettingType.MerchantID, "Customer Number", 335,
                DataType.Int, SettingsService.ValidateInt, true, false));

            // Unlike the other positional settings, Store Number passes a third flag, false.
            settingsService.AddSetting(new Setting(SettingType.DepartmentId, "Store Number", 1,
                DataType.Int, SettingsService.ValidateInt, true, false, false));

            settingsService.AddSetting(new Setting(SettingType.POSId, "POS Number", 1,
                DataType.Int, SettingsService.ValidateInt, true, false));

            // The timeout is given in seconds, with a default of 120, and is checked by
            // ValidateTimeout.
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "MelveDex timeout in seconds", 120,
                DataType.Int, SettingsService.ValidateTimeout, true, false));
                
            // Only the codes 1, 2 and 3 are described; the default is 1 (Customer), checked by
            // ValidateReportType.
            settingsService.AddSetting(new Setting(SettingType.ReportDetails, "Z Report type (1 = Customer, 2 = Store, 3 = POS)", 1,
                DataType.Int, SettingsService.ValidateReportType, true, false));
            
            // A default width of 40 characters per receipt line, checked by
            // ValidateReceiptLineWidth.
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Receipt Width", 40,
                DataType.Int, SettingsService.ValidateReceiptLineWidth, true, false));


            return settingsService;
        }
    }
}
