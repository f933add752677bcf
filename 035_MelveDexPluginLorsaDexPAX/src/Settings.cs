// Settings of the LorsaDex PAX plugin, which the folder lacks: the settings RequestHandler and
// RequestUrl read (API and sign-in endpoints, terminal GUID, application id, user name, password,
// timeout in seconds), after the siblings' pattern (034).
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.LorsaDex.PAX
{
    /// <summary>
    /// Registers the plugin's settings on the service it is given and returns that same service.
    /// </summary>
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Description and release date carry fixed values; the release date defaults to
            // DateTime.MinValue.
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "LorsaDex PAX drives the terminal through the PAX cloud REST API", DataType.String, value => false, true, false, true));
            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", DateTime.MinValue, DataType.Date, SettingsService.ValidateDate, true, false, true));
            // The two endpoints, terminal GUID, application id, user name and password all default
            // to empty strings checked by ValidateString, so they have to be filled in before a
            // sign-in has credentials.
            settingsService.AddSetting(new Setting(SettingType.Endpoint, "API endpoint", "", DataType.String, SettingsService.ValidateString, true));
            settingsService.AddSetting(new Setting(SettingType.HttpEndpoint, "Authentication endpoint", "", DataType.String, SettingsService.ValidateString, true));
            settingsService.AddSetting(new Setting(SettingType.TerminalID, "Terminal GUID", "", DataType.String, SettingsService.ValidateString, true));
            settingsService.AddSetting(new Setting(SettingType.ApplicationID, "Application ID", "", DataType.String, SettingsService.ValidateString, true));
            settingsService.AddSetting(new Setting(SettingType.UserName, "User name", "", DataType.String, SettingsService.ValidateString, true));
            settingsService.AddSetting(new Setting(SettingType.Password, "Password", "", DataType.String, SettingsService.ValidateString, true, true));
            // Sixty seconds is the default timeout, checked only as an integer.
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Timeout in seconds", 60, DataType.Int, SettingsService.ValidateInt));

            return settingsService;
        }
    }
}
