/*
 * Adds the plugin's description and release-date settings to the given settings service, which
 * EAManagement names with the plugin id, and returns that same instance. Both settings are marked
 * required, read-only and not sensitive. The release date starts at DateTime.MinValue and is
 * checked by SettingsService.ValidateDate.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.SytaRen.GALVIVO
{
    internal static class Settings
    {
        // define and add plugin settings here
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // describes the plugin
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "[DESCRIPTION OF PLUGIN]",
                Type = DataType.String,
                VerifyValue = (value) =>
                {
                    return false;
                },
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // plugin release date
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

            // Returning the argument lets EAManagement create a SettingsService and keep the
            // filled result in one expression.
            return settingsService;
        }
    }
}
