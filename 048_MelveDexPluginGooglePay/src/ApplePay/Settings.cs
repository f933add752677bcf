// The ApplePay plugin's settings: the Apple Pay wallet parameters a POS or web front-end reads.
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.ApplePay
{
    /// <summary>
    /// Class containing all the Settings associated with the plugin
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Adds six settings in a fixed order to the service passed in and returns that same
        /// service, so the constructor can create and fill it in one expression.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only text whose value equals its default; its verifier returns false for every
            // value.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                DefaultValue = "Here you can access all the settings needed for ApplePay. The only purpose for this plugin is to handle settings, there is no EFT functionality",
                Value = "Here you can access all the settings needed for ApplePay. The only purpose for this plugin is to handle settings, there is no EFT functionality",
                Type = DataType.String,
                VerifyValue = value => { return false; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Read-only date setting, defaulting to DateTime.MinValue and checked by ValidateDate.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                DefaultValue = DateTime.MinValue,
                Value = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            });

            // From here on the Setting constructor form is used; the merchant identifier is
            // required, editable and checked by ValidateString.
            settingsService.AddSetting(new Setting(
            key: SettingType.MerchantID,
            description: "Apple Pay merchant identifier",
            defaultValue: "merchant.com.example",
            type: DataType.String,
            verifyValue: SettingsService.ValidateString,
            required: true,
            sensitiveData: false,
            isReadOnly: false
            ));

            // Required and editable merchant name, checked by ValidateString.
            settingsService.AddSetting(new Setting(
            key: SettingType.Company,
            description: "Enter merchant Name",
            defaultValue: "Rapyd",
            type: DataType.String,
            verifyValue: SettingsService.ValidateString,
            required: true,
            sensitiveData: false,
            isReadOnly: false
            ));

            // Required and editable; the description asks for a two-letter ISO 3166-1 alpha-2
            // code.
            settingsService.AddSetting(new Setting(
            key: SettingType.Country,
            description: "Country code using ISO 3166-1 alpha-2",
            defaultValue: "IS",
            type: DataType.String,
            verifyValue: SettingsService.ValidateString,
            required: true,
            sensitiveData: false,
            isReadOnly: false
            ));

            // A Bool setting defaulting to true; per its description, true means the test
            // environment.
            settingsService.AddSetting(new Setting(
            key: SettingType.Environment,
            description: "Test environment",
            defaultValue: true,
            type: DataType.Bool,
            verifyValue: SettingsService.ValidateString,
            required: true,
            sensitiveData: false,
            isReadOnly: false
            ));

            // The same instance that was passed in, now holding the settings added above.
            return settingsService;
        }
    }
}
