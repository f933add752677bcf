/*
 * Registers the plugin's configuration entries on a given settings service and returns that same
 * service. Read-only entries carry the description and release date. Editable ones hold the
 * terminal and store GUIDs, the API and authentication base addresses, a timeout, and the OAuth
 * client ID and secret. Each entry pairs a value or default with a validator and flags for
 * required, sensitive and read-only.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;


namespace MelveDex.Plugin.Rennerix
{
    internal static class Settings
    {
        /// <summary>
        /// Adds entries to the passed service in a fixed order and returns the same instance, so
        /// callers can use the argument or the result.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The validator returns false for any value, and the entry is read-only, so the
            // description stays as written here.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "Connect to service running on Rennerix terminal",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });
            // Uses the constructor form, where the release date is a default value checked by
            // ValidateDate and marked read-only.
            settingsService.AddSetting(new Setting(
                key: SettingType.Released,
                description: "Release date",
                defaultValue: new DateTime(2024, 2, 8),
                type: DataType.Date,
                verifyValue: SettingsService.ValidateDate,
                required: true,
                sensitiveData: false,
                isReadOnly: true));
            // Starts empty but is marked required, so the terminal GUID is left for the operator
            // to supply.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TerminalID,
                Description = "Terminal GUID",
                Value = "",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MerchantID,
                Description = "Store GUID",
                Value = "",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // The API and authentication base addresses are kept as separate settings, each
            // checked by ValidatePath and editable.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Endpoint,
                Description = "API Endpoint",
                Value = "https://api.rennerix.com",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidatePath,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.HttpEndpoint,
                Description = "Authentication endpoint",
                Value = "https://id.rennerix.com",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidatePath,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // Optional, defaulting to 90 seconds, and checked by ValidateTimeout.
            settingsService.AddSetting(new Setting(
                key: SettingType.TimeoutValue,
                description: "Timeout in seconds",
                defaultValue: 90,
                type: DataType.Int,
                verifyValue: SettingsService.ValidateTimeout,
                required: false,
                sensitiveData: false,
                isReadOnly: false));
            // OAuth client credentials used for pairing and token refresh.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ApplicationID,
                Description = "Client ID",
                Value = "YOUR_CLIENT_ID",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            // The only entry flagged as sensitive data, consistent with the masking of the secret
            // in the request's ToString.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ApiSecret,
                Description = "Client secret",
                Value = "YOUR_CLIENT_SECRET",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = true,
                IsReadOnly = false
            });
            return settingsService;
        }
    }
}
