namespace MelveDex.Plugin.Ixdara.Global.Standard
{
    using System;
    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.ExternalAccessoryManagement;

    internal static class Settings
    {
        /// <summary>
        /// Registers the plugin's settings on the given service in this order and returns the same
        /// instance for chaining.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Readme,
                Description = "Plugin Description",
                Value = "Ixdara Global PSDK has dependency on \"Visual C++ Redistributable (x86)\"",
                Type = DataType.String,
                VerifyValue = (_) => { return false; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReleaseDate,
                Description = "Release date",
                Value = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = MelveDex.Core.SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SdkVersion,
                Description = "PSDK Version",
                Value = "3.67.2",
                Type = DataType.String,
                VerifyValue = MelveDex.Core.SettingsService.ValidateString,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting(
                SettingType.IpAddress,
                "IP address of device",
                "127.0.0.1",
                DataType.String,
                Core.SettingsService.ValidateIP,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.Timeout,
                "Timeout in sec",
                180,
                DataType.Number,
                Core.SettingsService.ValidateTimeout,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.UseFormattedReceipt,
                "Receipt formatting",
                false,
                DataType.Boolean,
                Core.SettingsService.ValidateBool,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.UserID,
                "User ID",
                "username",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.Password,
                "Password",
                "password",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                true,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.Shift,
                "Shift number",
                "shift",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.EnablePsdkLogging,
                "Enable PSDK logs. Restarting the service is required to disable the logs.",
                false,
                DataType.Boolean,
                Core.SettingsService.ValidateBool,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.PsdkLogPath,
                "PSDK log path",
                "C:\\DEV\\PSDKLogs",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.EnableLoyaltyPayment,
                "Enable Loyalty payments",
                false,
                DataType.Boolean,
                Core.SettingsService.ValidateBool,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.LoyaltyCardBins,
                $"Loyalty card BINs (for multiple BINs seperate by comma.)",
                "example: 11111,22222",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            return settingsService;
        }
    }
}
