/*
 * Registers four settings on the given service and returns that same service; the EAManagement
 * constructor calls it once, so each instance's prefixed settings store receives them.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Velnemex.Switch;
using System;

namespace MelveDex.Plugin.VelneMex.iPP.Standard {
    /// <summary>
    /// Represents the accessory manager
    /// </summary>
    internal static class Settings {
        internal static ISettingsService CreateSettings(ISettingsService settingsService) {
            settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "VelneMex terminal connects through IP address and port, all settings nedded for communication to host are set on the terminal. IP Address is displayed on terminal in startup. The default port code is 5188",
                DataType.String, value => false, required: true));

            settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2018, 11, 5),
            DataType.Date, Core.SettingsService.ValidateDate, required: true));

            // Defaults to the loopback address; the terminal's real IP, shown on it at startup,
            // must be entered instead.
            settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP Address", "127.0.0.1",
              DataType.String, Core.SettingsService.ValidateIP, required: true));

            // The port is stored as an int, matching DataType.Int and ValidatePort.
            settingsService.AddSetting(new Setting(SettingType.MainPort, "Port", 5188,
              DataType.Int, Core.SettingsService.ValidatePort, required: true));

            // Returned for chaining; the constructor ignores it.
            return settingsService;
        }
    }
}
