/*
 * Adds two required, read-only settings, a string description and a release date, to the service
 * it is given. It returns that same instance, which is how EAManagement builds its settings in one
 * expression.
 */
using System;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.Stripe
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Its VerifyValue returns false for any input.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "[DESCRIPTION OF PLUGIN]",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });
            // The date starts at DateTime.MinValue and is checked by SettingsService.ValidateDate.
            settingsService.AddSetting(new Setting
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

            return settingsService;
        }
    }
}
