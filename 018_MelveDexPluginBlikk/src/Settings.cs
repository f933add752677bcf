/*
 * Registers the plugin's six settings on the given settings service and returns that same service,
 * so the call can be chained. Every setting is required. The description and release entries are
 * read-only, while the API key, POS id, endpoint and timeout can be edited. SettingsService
 * helpers validate the date, endpoint path and timeout, and the API key and POS id accept any
 * value.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.Blikk
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "Blikk is a payment app that does account transfers instead of the usual acquirers.",
                Type = DataType.String,
                VerifyValue = (value) => { return false; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = new DateTime(2025, 05, 19),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            });

            // Marked SensitiveData, and it is the only setting here with that flag.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ApiKey,
                Description = "API key",
                Value = "your-api-key",
                Type = DataType.String,
                VerifyValue = (value) => { return true; },
                Required = true,
                SensitiveData = true,
                IsReadOnly = false
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.POSId,
                Description = "POS Id",
                Value = "<POSId>",
                Type = DataType.String,
                VerifyValue = (value) => { return true; },
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The endpoint is checked by ValidatePath, rather than accepted as any string the way
            // the API key is.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Endpoint,
                Description = "API endpoint",
                Value = "https://dev.blikk.tech/pos",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidatePath,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });

            // Stored as an int with a default of 180. ValidateTimeout decides which values are
            // accepted.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout value",
                Value = 180,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateTimeout,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });

            // Returning the argument lets callers use CreateSettings(service) inline wherever a
            // settings service is expected.
            return settingsService;
        }
    }
}
