/*
 * Registers the plugin's settings on the service passed in and returns that same service. Two
 * read-only entries describe the plugin. Six required, editable string entries hold the
 * application, merchant, store and terminal identifiers, the private key and the API endpoint.
 * Three integer entries set the transaction expiry, the polling timeout and the polling interval.
 * Only the private key is flagged as sensitive data.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.PrisaRex
{

    internal static class Settings
    {
        /// <summary>
        /// Each AddSetting call registers one entry with its default value, data type, verifier and
        /// required, sensitive and read-only flags.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The verifier returns false for every value, and the entry is read-only, so the
            // description cannot pass verification with a new value.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "PrisaRex Plugin",
                Type = DataType.String,
                VerifyValue = (value) => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,

            });

            // A read-only date entry whose stored value starts at DateTime.MinValue and is checked
            // with ValidateDate.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "12/22/23",
                Value = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // FROM API DOC
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ApplicationID,
                Description = "Application ID",
                Value = "<applicationId>",
                Type = DataType.String,
                VerifyValue = (value) => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Like the application id above, this entry and the two identifier entries after it
            // accept any value, because each verifier returns true. Their Required flag is their
            // only constraint.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MerchantID,
                Description = "Merchant Number",
                Value = "<merchantNumber>",
                Type = DataType.String,
                VerifyValue = (value) => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.DepartmentId,
                Description = "Store Number",
                Value = "<storeNumber>",
                Type = DataType.String,
                VerifyValue = (value) => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TerminalID,
                Description = "Terminal SN",
                Value = "<terminalSn>",
                Type = DataType.String,
                VerifyValue = (value) => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The only entry marked SensitiveData. Like the identifiers, its verifier accepts any
            // value.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Secret,
                Description = "APP RSA Private Key",
                Value = "**********",
                Type = DataType.String,
                VerifyValue = (value) => true,
                Required = true,
                SensitiveData = true,
                IsReadOnly = false
            }); 

            // Unlike the other editable string entries, the endpoint is checked with ValidatePath
            // instead of an accept-all verifier.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Endpoint,
                Description = "API endpoint",
                Value = "https://open.paycloud.africa/api/entry",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidatePath,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // sample setup value
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Transaction expiry time in seconds",
                Value = 60,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Both this entry and the transaction expiry above are optional integers measured in
            // seconds, and they share ValidateTimeout.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.PollingTimeout,
                Description = "Polling timeout in seconds",
                Value = 120,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Unlike the two timeouts, this entry is required and measured in milliseconds, yet it
            // uses the same ValidateTimeout check. Its default of 1000 therefore means one second
            // between polls.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.DelayValue,
                Description = "Polling frequency in milliseconds",
                Value = 1000,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Returns the same instance it received, now with the eleven entries above added.
            return settingsService;
        }
    }
}
