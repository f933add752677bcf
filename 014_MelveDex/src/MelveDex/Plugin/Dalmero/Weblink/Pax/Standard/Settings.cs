using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.Dalmero.Weblink.Pax.Standard
{
    /// <summary>
    /// This class creates user settings for the plugin in the POS, Not all settings follow with every POS, depending on UI capabilities
    /// in some cases configuration files in the POS need to be manually edited. This depends on the POS version.
    /// 
    /// Settings that are added here define UI, as well as the manner in which these values are interpreted by the POS
    /// for example we can decide what kind of data validation the POS applies to a setting. 
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Instantiate and add settings.
        /// </summary>
        /// <returns>PluginSettings and IPluginSettingService</returns>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            //------- Basic settings fields -------

            settingsService.AddSetting(
                new Setting(
                    SettingType.Description,
                    "Plugin Description",
                    "The Dalmero Weblink plugin uses the POSitiveWebLink rest API to communicate with the PAX terminal.",
                    DataType.String,
                    (value) => false,
                    true,
                    false,
                    true
                ));

            settingsService.AddSetting(
                new Setting(SettingType.Released,
                "Release date",
                new System.DateTime(2021, 4, 21),
                DataType.Date,
                d => SettingsService.ValidateDate(d),
                true,
                false,
                true));

            // DAL builds its base URL only from IPAddress and MainPort; this path is not part of
            // it.
            settingsService.AddSetting(
                new Setting(
                    SettingType.Endpoint,
                    "Endpoint",
                    "POSitiveWebLink/1.0.0/rest/",
                    DataType.String,
                    value => SettingsService.ValidateString(value),
                    true,
                    false,
                    false
                )
            );

            settingsService.AddSetting(
                new Setting(
                    SettingType.IPAddress,
                    "IP address of device",
                    "127.0.0.1",
                    DataType.String,
                    d => SettingsService.ValidateIP(d),
                    true,
                    false,
                    false
                )
            );

            // Read with GetValueInt and appended after the colon in the base URL.
            settingsService.AddSetting(
                new Setting(
                    SettingType.MainPort,
                    "Main port for communication",
                    8080,
                    DataType.Int,
                    d => SettingsService.ValidatePort(d),
                    true,
                    false,
                    false
                )
            );

            settingsService.AddSetting(
                new Setting(
                    SettingType.TerminalID,
                    "Terminal Id",
                    "0821301436",
                    DataType.String,
                    d => SettingsService.ValidateTerminalId(d),
                    true,
                    false,
                    false
                    )
            );

            // The validator accepts any value.
            settingsService.AddSetting(
                new Setting(
                    SettingType.DisablePrinting,
                    "Disable printing",
                    true,
                    DataType.Bool,
                    d => true,
                    true,
                    false,
                    false
                )
            );

            settingsService.AddSetting(
                new Setting(
                SettingType.Language,
                "Language",
                "is",
                DataType.String,
                d => SettingsService.ValidateLanguage(d),
                false,
                false,
                false
                )
            );

            // The same instance is returned, so the EAManagement constructor can assign the result
            // directly.
            return settingsService;
        }
    }
}
