/*
 * Registers the plugin's configurable settings, with their defaults, validators and flags, on the
 * supplied settings service and returns that same instance. The request builders read MerchantID
 * and TerminalID on each message, with MerchantID sent as RequesterLocationId. TokenPreAuthAmount
 * sets the amount of the token pre-authorisation. Entries marked read-only keep the plugin's
 * values, and the others accept new values that pass their validator.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;
using System;

namespace MelveDex.Plugin.PlanetPayment.Standard
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {

            // The description is read-only, and its verifier returns false for any value.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "PlanetPayment is connected with a TCP/IP connection that uses IP and port of the device",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Read-only and required; the value is a DateTime checked by the shared date
            // validator.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // The timeout is an integer count of seconds, defaulting to 30, and is checked by the
            // shared timeout validator.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout in seconds",
				Value = 30,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The IP address defaults to the loopback address and the port to 1234; both are
            // required and are checked by the shared IP and port validators.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.IPAddress,
                Description = "IP Address",
                Value = "127.0.0.1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.MainPort,
                Description = "Main Port",
				Value = 1234,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Sent as RequesterLocationId in every request. It is kept as a string so the leading
            // zeros in the default are preserved.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.MerchantID,
                Description = "Location ID",
                Value = "001849",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Sent as EmvTerminalId in most requests; it is also a string, so its leading zeros
            // are preserved.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.TerminalID,
                Description = "Terminal ID",
                Value = "00002733",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Receipt line width",
				Value = 40,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateReceiptLineWidth,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Integer amount that CreateTokenRequest converts with ToString, defaulting to 1.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.TokenPreAuthAmount,
                Description = "Amount for PreAuth to create token",
                Value = 1,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateReceiptLineWidth,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            return settingsService;
        }
    }
}
