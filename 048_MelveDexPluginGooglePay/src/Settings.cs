/*
 * Registers a fixed set of six settings on the given service and returns that same service, which
 * the EAManagement constructor keeps. The first two, the description and the release date, are
 * read-only and built with object initializers. The other four are editable and built with the
 * constructor using named arguments. Each setting pairs a key, a data type, a default value, a
 * required flag and a validation delegate.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.GooglePay
{
    /// <summary>
    /// Class containing all the Settings associated with the plugin
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Create all your settings here.
        /// </summary>
        /// <returns>The SettingsService with all the added settings</returns>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The description text is both the default and the current value, and IsReadOnly marks
            // it as not editable.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                DefaultValue = "Here you can access all the settings needed for GooglePay. The only purpose for this plugin is to handle settings, there is no EFT functionality",
                Value = "Here you can access all the settings needed for GooglePay. The only purpose for this plugin is to handle settings, there is no EFT functionality",
                Type = DataType.String,
                VerifyValue = value => { return false; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true

            });

            // DateTime.MinValue is used as both the default and the current value, and
            // ValidateDate is supplied as the check.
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

            // The merchant name is an editable, required string checked by ValidateString.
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
            
            // The description asks for a two-letter ISO 3166-1 alpha-2 country code, but
            // validation uses the general string check.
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
            // The default is the boolean true, which, going by the description, selects the test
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
            // The default is a JSON object with a type field and a parameters object, kept as a
            // plain string and checked by ValidateString.
            settingsService.AddSetting(new Setting(
             key: SettingType.Specifications,
             description: "Tokenization Specifications ",
             defaultValue: "{\"type\": \"PAYMENT_GATEWAY\", \"parameters\": {\"gateway\": \"rapyd\", \"gatewayMerchantId\": \"YOUR_MERCHANT_ID\"}}",
             type: DataType.String,
             verifyValue: SettingsService.ValidateString,
             required: true,
             sensitiveData: false,
             isReadOnly: false
             ));

            // The service passed in is returned as is, so the argument and the return value are
            // the same object.
            return settingsService;
        }

    }
}
