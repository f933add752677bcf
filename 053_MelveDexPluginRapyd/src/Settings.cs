/*
 * Registers each setting the plugin uses on the given settings service and returns the same
 * service. Each entry gives a key, a description, a default and sometimes a current value, a data
 * type, a validator and flags for required, sensitive or read-only. Two entries use the positional
 * Setting constructor instead of an initializer. EFT reads TimeoutValue from a settings service to
 * bound its webhook waits.
 */
using MelveDex.Core;
using MelveDex.Domain;
using System;
using ExternalAccessoryManagement = MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Rapyd
{
    static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // This read-only description sets both DefaultValue and Value. Its validator is a
            // lambda that returns false for any input.
            settingsService.AddSetting(new ExternalAccessoryManagement.Setting()
            {
                Key = ExternalAccessoryManagement.SettingType.Description,
                Description = "Plugin Description",
                DefaultValue = "Rapyd uses redirect URL to get payment and customer information to make payments.",
                Value = "Rapyd uses redirect URL to get payment and customer information to make payments.",
                Type = ExternalAccessoryManagement.DataType.String,
                VerifyValue = (value) => { return false; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });
            
            // This read-only date entry is checked with SettingsService.ValidateDate. Like the
            // description, it sets Value as well as DefaultValue.
            settingsService.AddSetting(new ExternalAccessoryManagement.Setting()
            {
                Key = ExternalAccessoryManagement.SettingType.Released,
                Description = "Release date",
                DefaultValue = new DateTime(2022, 06, 02),
                Value = new DateTime(2022, 06, 02),
                Type = ExternalAccessoryManagement.DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Positional form: key, description, default, data type and validator, followed by
            // three bool flags.
            settingsService.AddSetting(new ExternalAccessoryManagement.Setting(
                ExternalAccessoryManagement.SettingType.HttpEndpoint,
                "Http endpoint for the Rapyd service",
                 "https://sandboxapi.rapyd.net",
                ExternalAccessoryManagement.DataType.String,
                SettingsService.ValidateString,
                    true,
                    false,
                    false));

             // The secret key is stored under the generic Password key and marked sensitive. No
             // Value is set, only the default.
             settingsService.AddSetting(new ExternalAccessoryManagement.Setting()
            {
                Key = ExternalAccessoryManagement.SettingType.Password,
                Description = "Secret Key",
                DefaultValue = "YOUR_SECRET_KEY",
                Type = ExternalAccessoryManagement.DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = true,
                IsReadOnly = false
            });
             // The access key likewise uses the generic UserName key, is marked sensitive and sets
             // only a default.
             settingsService.AddSetting(new ExternalAccessoryManagement.Setting()
            {
                Key = ExternalAccessoryManagement.SettingType.UserName,
                Description ="Access Key",
                DefaultValue = "YOUR_ACCESS_KEY",
                Type = ExternalAccessoryManagement.DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = true,
                IsReadOnly = false
            });

            // The value is in seconds with a default of 120. EFT.ExecuteAsync multiplies it by
            // 1000 for Task.Delay, so 120 waits 120000 ms for a webhook before throwing
            // ConnectionTimeout.
            settingsService.AddSetting(new ExternalAccessoryManagement.Setting(
                            ExternalAccessoryManagement.SettingType.TimeoutValue,
                            "Timeout in sec",
                            120,
                            ExternalAccessoryManagement.DataType.Int,
                            SettingsService.ValidateInt,
                                true, false, false));
            
             // Checked with ValidateUrl rather than ValidateString. SensitiveData is not set on
             // this entry.
             settingsService.AddSetting(new ExternalAccessoryManagement.Setting()
            {
                Key = ExternalAccessoryManagement.SettingType.RedirectUrl,
                Description = "Redirect URL",
                DefaultValue = "https://www.merchant.example/",
                Type = ExternalAccessoryManagement.DataType.String,
                VerifyValue = SettingsService.ValidateUrl,
                Required = true,
                IsReadOnly = false
            });
            
            // The description asks for a two-letter ISO 3166-1 alpha-2 code, but the entry is
            // checked only with ValidateString.
            settingsService.AddSetting(new ExternalAccessoryManagement.Setting()
            {
                Key = ExternalAccessoryManagement.SettingType.Country,
                Description = "Country code using ISO 3166-1 alpha-2",
                DefaultValue = "IS",
                Type = ExternalAccessoryManagement.DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            
            // A bool that defaults to false and is checked by ValidateBool. EFT never reads it
            // directly and enters its 3D wait only when the host answers with next_action
            // "3d_verification".
            settingsService.AddSetting(new ExternalAccessoryManagement.Setting()
            {
                Key = ExternalAccessoryManagement.SettingType.SkipAuthorization,
                Description = "Skip authorization. If set to true the user will not be prompted with 3DS authentication in checkout. Be advised, this will put all the liability on the merchant if there is any issues with payment.",
                DefaultValue = false,
                Type = MelveDex.Domain.ExternalAccessoryManagement.DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            
            // The same instance that was passed in is returned, now holding every setting added
            // above.
            return settingsService;
        }
    }
}
