/*
 * Registers the plugin's own connection settings on a settings service, each with a label, default
 * value, data type and validator. EAManagement calls CreateSettings in its constructor before the
 * shared Switch settings are added. The DAL and SettingValidationService later read these values
 * by SettingType.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.EFT;

namespace MelveDex.Plugin.AdyenCom.Standard.Local
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // The description's validator rejects every value by returning false.
            settingsService.AddSetting(new Setting(SettingType.Description,
                "Plugin Description",
                "Adyen Local connects with an IP address and port, you can find those information on the terminal.",
                DataType.String,
                value => false,
                true,
                false,
                true));

            settingsService.AddSetting(new Setting(SettingType.Released,
                "Release date",
                new DateTime(2018, 11, 19),
                DataType.Date,
                SettingsService.ValidateDate,
                true,
                false,
                true));

            // Only the host is stored; the scheme, the port (MainPort) and path are appended when the client
            // is configured.
            settingsService.AddSetting(new Setting(SettingType.IPAddress,
                "IP for local connection",
                "127.0.0.1",
                DataType.String,
                SettingsService.ValidateIP,false, false, false));

            // The default values here are placeholders that pass ValidateKey and ValidatePassword,
            // which only reject empty text.
            // The terminal's port for the local Terminal API (8443 on the terminal).
            settingsService.AddSetting(new Setting(SettingType.MainPort,
                "Port for local connection",
                8443,
                DataType.Int,
                SettingsService.ValidatePort, false, false, false));

            // The DAL reads the key identifier and passphrase for every encrypted terminal
            // request, so edits take effect without reconnecting.
            settingsService.AddSetting(new Setting(SettingType.KeyIdentifier,
                "Key for local connection",
                "KeyIdentifier",
                DataType.String,
                ValidateKey, false, true, false));

            settingsService.AddSetting(new Setting(SettingType.Password,
                "Key Passphrase for local connection",
                "KeyPassphrase",
                DataType.String,
                ValidatePassword, false, true, false));

            settingsService.AddSetting(new Setting(SettingType.UseEncryption,
                "Use certificate validation [Obsolete] (User needs to setup certificate to use local connection) ",
                false,
                DataType.Bool,
                SettingsService.ValidateBool, false, false, false));

            // Returns the same service it was given, so calls can be chained.
            return settingsService;
        }

        /// <summary>
        /// The key, password and user-name validators share one rule: empty text throws
        /// MissingInformation instead of returning false, and any non-empty text passes, e.g. a
        /// single space is accepted.
        /// </summary>
        private static bool ValidateKey(object value)
        {
            if (value.ToString().Length == 0)
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Key must be set.");

            return true;
        }

        private static bool ValidatePassword(object value)
        {
            if (value.ToString().Length == 0)
                throw new EAException(EAException.EAErrorCode.MissingInformation, "Password must be set.");

            return true;
        }

        private static bool ValidateUsername(object value)
        {
            if (value.ToString().Length == 0)
                throw new EAException(EAException.EAErrorCode.MissingInformation, "User name must be set.");

            return true;
        }
    }
}
