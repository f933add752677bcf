/*
 * Registers the plugin's description and release-date settings on the given settings service and
 * returns that same service, so the caller can keep using it after the settings have been added.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.UnionPay {
    static class Settings {
        internal static ISettingsService CreateSettings(ISettingsService settingsService) {
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "Union Pay", DataType.String, value => false, true, false,
                                                   true));
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2021, 4, 13), DataType.Date,
                                                   SettingsService.ValidateDate, true, false, true));
            return settingsService;
        }
    }
}
