/*
 * Registers the plugin's settings on a settings service it is given and hands that same instance
 * back. Three informational entries are read-only. The rest cover the device address, timeout,
 * receipt formatting, credentials, shift, PSDK logging and loyalty card BINs, and each has a
 * default value, a data type and a validator from Core.SettingsService.
 */
namespace MelveDex.Plugin.Ixdara.Global.Standard
{
    using System;
    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.ExternalAccessoryManagement;

    internal static class Settings
    {
        /// <summary>
        /// Settings are added in the order written. A null settingsService fails at the first
        /// AddSetting call with a NullReferenceException.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // This entry only carries descriptive text: it is read-only and its verifier rejects
            // every value.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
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
                Key = SettingType.Released,
                Description = "Release date",
                Value = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = MelveDex.Core.SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Required and SensitiveData are left out of this initializer, so they keep whatever
            // defaults Setting gives them.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareVersion,
                Description = "PSDK Version",
                Value = "3.67.2",
                Type = DataType.String,
                VerifyValue = MelveDex.Core.SettingsService.ValidateString,
                IsReadOnly = true
            });

            // From here on the constructor form is used, taking key, description, default value,
            // data type, validator and three booleans.
            settingsService.AddSetting(new Setting(
                SettingType.IPAddress,
                "IP address of device",
                "127.0.0.1",
                DataType.String,
                Core.SettingsService.ValidateIP,
                true,
                false,
                false));

            // The default of 180 is read as seconds, going by the description, and ValidateTimeout
            // decides which values are accepted.
            settingsService.AddSetting(new Setting(
                SettingType.TimeoutValue,
                "Timeout in sec",
                180,
                DataType.Int,
                Core.SettingsService.ValidateTimeout,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.AddHTMLSpaceInReceipt,
                "Receipt formatting",
                false,
                DataType.Bool,
                Core.SettingsService.ValidateBool,
                true,
                false,
                false));

            settingsService.AddSetting(new Setting(
                SettingType.UserName,
                "User ID",
                "username",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            // Password differs from its neighbouring entries only in the second boolean, which is
            // true here.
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
                SettingType.OperatorID,
                "Shift number",
                "shift",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            // Its description warns that a service restart is needed before disabling the logs
            // takes effect.
            settingsService.AddSetting(new Setting(
                SettingType.EnablePspLogs,
                "Enable PSDK logs. Restarting the service is required to disable the logs.",
                false,
                DataType.Bool,
                Core.SettingsService.ValidateBool,
                true,
                false,
                false));

            // The log folder is checked with the same string validator as the other text entries,
            // not as a path.
            settingsService.AddSetting(new Setting(
                SettingType.FilePath,
                "PSDK log path",
                "C:\\DEV\\PSDKLogs",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            // Loyalty payments are off by default, and the BIN list registered next is described
            // in terms of loyalty cards.
            settingsService.AddSetting(new Setting(
                SettingType.EnableLoyalty,
                "Enable Loyalty payments",
                false,
                DataType.Bool,
                Core.SettingsService.ValidateBool,
                true,
                false,
                false));

            // The default is sample text that shows the expected comma-separated form rather than
            // a real BIN list, and it is validated with ValidateString like the other text
            // entries.
            settingsService.AddSetting(new Setting(
                SettingType.Specifications,
                $"Loyalty card BINs (for multiple BINs seperate by comma.)",
                "example: 11111,22222",
                DataType.String,
                Core.SettingsService.ValidateString,
                true,
                false,
                false));

            // Returning the argument lets callers chain further calls on the same service.
            return settingsService;
        }
    }
}
