/*
 * Registers the plugin's configurable settings with their defaults, validators and flags on the
 * supplied settings service, then returns that same service so the call can be chained.
 */
using MelveDex.Core;
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.FreedomPay
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The description is marked read-only and its verifier returns false for any value.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "[DESCRIPTION OF PLUGIN]",
                Type = DataType.String,
                VerifyValue = (value) => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // DateTime.MinValue is the default release date and is checked by ValidateDate.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = value => SettingsService.ValidateDate(value),
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Only the IP address and main port pass required: true; the later settings leave that
            // argument to the constructor's default.
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP address of the terminal", "127.0.0.1", DataType.String, value => SettingsService.ValidateIP(value), required: true));
            settingsService.AddSetting(new Setting(SettingType.MainPort, "Main port for communication", 1011, DataType.Int, value => SettingsService.ValidatePort(value), required: true));
            // Timeout is given in seconds, defaulting to 120, that is two minutes.
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Timeout in seconds", 120, DataType.Int, value => SettingsService.ValidateTimeout(value)));
            settingsService.AddSetting(new Setting(SettingType.TerminalID, "Terminal Id", "YOUR_TERMINAL_ID", DataType.String, value => SettingsService.ValidateString(value)));
            settingsService.AddSetting(new Setting(SettingType.MerchantID, "Store Id", "YOUR_STORE_ID", DataType.String, value => SettingsService.ValidateString(value)));
            // LaneId, receipt width and token type are plain integers validated only by
            // ValidateInt, with no range check here.
            settingsService.AddSetting(new Setting(SettingType.LaneId, "LaneId", 0, DataType.Int, value => SettingsService.ValidateInt(value)));
            settingsService.AddSetting(new Setting(SettingType.POSId, "WorkstationId", "TERMINAL1", DataType.String, value => SettingsService.ValidateString(value)));
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth, "Width of receipt",40,DataType.Int,value => SettingsService.ValidateInt(value)));
            settingsService.AddSetting(new Setting(SettingType.TokenType, "Token Type", 6, DataType.Int, value => SettingsService.ValidateInt(value)));
            // Partial approval starts disabled and DCC enabled; both are validated as booleans.
            settingsService.AddSetting(new Setting(SettingType.AllowPartial, "Enable Partial Approval", false, DataType.Bool, value => SettingsService.ValidateBool(value)));
            settingsService.AddSetting(new Setting(SettingType.EnableDCC, "Enable DCC", true, DataType.Bool, value => SettingsService.ValidateBool(value)));
            settingsService.AddSetting(new Setting(SettingType.SoftwareVersion, "LS Central Version", "24.1", DataType.String, value => SettingsService.ValidateString(value)));

            // Returning the argument lets callers register and use the service in one expression.
            return settingsService;
        }
    }
}
