/*
 * Registers the default configuration entries of a terminal plugin on a caller-supplied settings
 * service and hands the same service back. Six settings are added in a fixed order: two read-only
 * informational entries (description and release date), then four editable, required ones for the
 * file folder, terminal id, receipt width and timeout. Validation is delegated to the static
 * validators on SettingsService, except for the description, which carries its own inline
 * validator.
 */
using System;

using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.Ixdara.Israel.Standard
{
    /// <summary>
    /// Holds no state; its only job is populating a settings service once per plugin setup.
    /// </summary>
    static class Settings
    {
        /// <summary>
        /// Mutates the passed service by adding entries and returns that same instance, so a caller
        /// can chain or assign the result.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Informational text shown to the user; marked read-only, so its inline validator
            // returning false is not used to accept edits.
            settingsService.AddSetting(new Setting(SettingType.Description,
                                                   "Plugin Description",
                                                   "Ixdara Israel uses a local library to connect with the terminal and uses an ip address and port number to do so.",
                                                   DataType.String,
                                                   value => { return false; },
                                                   true /*Set*/,
                                                   false /*IsHidden*/,
                                                   true /*IsReadOnly*/));

            // Fixed release date stored as a date value and checked by ValidateDate; read-only.
            settingsService.AddSetting(new Setting(SettingType.Released,
                                                   "Release date",
                                                   new DateTime(2021, 1, 25),
                                                   DataType.Date,
                                                   SettingsService.ValidateDate,
                                                   required: true,
                                                   sensitiveData: false,
                                                   isReadOnly: true));

            // A single folder path is expected to hold the log file, the database file and the
            // config file together.
            settingsService.AddSetting(new Setting(SettingType.FilePath,
                                                   "MX log file, sec.DB and config file full path",
                                                   @"C:\Contoso\MelveDex\IxdaraIsrael",
                                                   DataType.String,
                                                   SettingsService.ValidateString,
                                                   required: true,
                                                   sensitiveData: false,
                                                   isReadOnly: false));

            // The default is placeholder text that an installer is meant to overwrite with the
            // real terminal id.
            settingsService.AddSetting(new Setting(SettingType.TerminalID,
                                                   "SHVA terminal id",
                                                   "INSERT SHVA TERMINAL ID",
                                                   DataType.String,
                                                   SettingsService.ValidateString,
                                                   required: true,
                                                   sensitiveData: false,
                                                   isReadOnly: false));

            // Default of 40 characters per printed receipt line, range-checked by
            // ValidateReceiptLineWidth.
            settingsService.AddSetting(new Setting(SettingType.ReceiptLineWidth,
                                                   "Receipt Width",
                                                   40,
                                                   DataType.Int,
                                                   SettingsService.ValidateReceiptLineWidth,
                                                   required: true,
                                                   sensitiveData: false,
                                                   isReadOnly: false));

            // Default of 90 seconds (one and a half minutes) for the terminal wait, checked by
            // ValidateTimeout.
            settingsService.AddSetting(new Setting(SettingType.TimeoutValue,
                                                   "Timeout in seconds",
                                                   90,
                                                   DataType.Int,
                                                   SettingsService.ValidateTimeout,
                                                   required: true,
                                                   sensitiveData: false,
                                                   isReadOnly: false));

            return settingsService;
        }
    }
}
