/*
 * Registers the plugin's settings on the given settings service and returns that same instance.
 * Each entry pairs a key with a default value, a data type, a validator delegate and required,
 * sensitive and read-only flags. The read-only entries describe the plugin. The editable ones hold
 * the endpoint, the ids, the security key, and the printer, timeout, currency and SSL options.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.Apex
{
    internal static class Settings
    {
        /// <summary>
        /// Mutates the passed service in place, adding entries in a fixed order; checking a value
        /// is left to each entry's VerifyValue delegate.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Required Settings
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "Connect to Apex services",
                Type = DataType.String,
                VerifyValue = (value) => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Read-only and accepted by an always-true validator, like the description above, so
            // it only labels the plugin.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareManufacturer,
                Description = "Integrator Name",
                Value = "MelriVik",
                Type = DataType.String,
                VerifyValue = (value) => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // The value is a DateTime rather than a string, matching DataType.Date and the
            // ValidateDate check.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = new DateTime(2025, 9, 3),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Editable and paired with ValidateUrl; the value here is only the default until it is
            // changed.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Endpoint,
                Description = "Apex EndPoint",
                Value = "https://203.0.113.10:6610/EcrWebInterface/EcrComInterface.svc",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateUrl,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The merchant and terminal ids are stored as strings, so digits such as leading zeros
            // are kept exactly as entered.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MerchantID,
                Description = "Merchant ID",
                Value = "111111111111111",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Uses the same string validator as the merchant id.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TerminalID,
                Description = "Terminal ID",
                Value = "99000069",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // This is the only entry with SensitiveData set; every other setting here has it
            // false.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Secret,
                Description = "Security Key",
                Value = "0123456789ABCDEF0123456789ABCDEF",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = true,
                IsReadOnly = false
            });

            // Optional Settings 
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Printer Width",
                Type = DataType.Int,
                Value = 40,
                VerifyValue = SettingsService.ValidateInt,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Uses the generic ValidateInt rather than a dedicated validator; the meaning of each
            // number comes from the description text.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.PrinterOnTerminal,
                Description = "Enable print on Terminal. The Possible values are 0 as None, 1 as Merchant copy, 2 as Customer copy and 3 as Both copies. Default is 0.",
                Type = DataType.Int,
                Value = 0,
                VerifyValue = SettingsService.ValidateInt,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // A value of 180 seconds gives three minutes; unlike the other integers, it has its
            // own ValidateTimeout check.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout in seconds",
                Type = DataType.Int,
                Value = 180,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Stored as a string currency code and checked with ValidateCurrencyCode.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.CurrencyCode,
                Description = "Z Report Currency Code",
                Type = DataType.String,
                Value = "JOD",
                VerifyValue = SettingsService.ValidateCurrencyCode,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SkipAuthorization,
                Description = "Enable to skip SSL verification.",
                Type = DataType.Bool,
                Value = false,
                VerifyValue = SettingsService.ValidateBool,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The argument itself is returned, so the caller can register the settings and use the
            // service in one expression.
            return settingsService;
        }
    }
}
