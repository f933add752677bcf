/*
 * Defines the plugin's seven configuration entries, each a Setting with a key, label, default,
 * data type, validator and flags. It registers them on the settings service passed in and returns
 * that same instance. EAManagement calls this from its constructor, wrapping a new SettingsService
 * named with the engine ID. The editable integer entries for store, POS number, COM port and COM
 * speed share ValidateIDShort, so each is limited to 0 through 32767.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using System;

namespace MelveDex.Plugin.Transbank.Standard
{
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            #region setting initialization
            // This entry is read-only, and its validator returns false for every value.
            Setting PluginDescription = new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                DefaultValue = "[DESCRIPTION OF PLUGIN]",
                Type = DataType.String,
                VerifyValue = (value) => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            };

            Setting PluginReleaseDate = new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                DefaultValue = DateTime.MinValue,
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            };

            // This setting is used for the SCTC device 'Tienda'
            Setting Store = new Setting
            {
                Key = SettingType.DepartmentId,
                Description = "Store",
                DefaultValue = 123,
                Type = DataType.Int,
                VerifyValue = ValidateIDShort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            };

            // This setting is used for the SCTC device 'Caja'
            Setting POSNumber = new Setting
            {
                Key = SettingType.POSId,
                Description = "POS Number",
                DefaultValue = 123,
                Type = DataType.Int,
                VerifyValue = ValidateIDShort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            };

            // The serial port (COM number) and speed that Abrir opens the PIN pad on.
            Setting ComPort = new Setting
            {
                Key = SettingType.MessagePort,
                Description = "COM port number of the PIN pad",
                DefaultValue = 1,
                Type = DataType.Int,
                VerifyValue = ValidateIDShort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            };
            // Because it shares the short-range validator, speeds up to 32767 pass, 9600 included,
            // while 115200 does not parse as a short and throws.
            Setting ComSpeed = new Setting
            {
                Key = SettingType.BaudRate,
                Description = "COM port speed (baud)",
                DefaultValue = 9600,
                Type = DataType.Int,
                VerifyValue = ValidateIDShort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            };
            // This is a bool entry defaulting to false, and it is checked by the service's
            // ValidateBool rather than the local helper.
            Setting UseTransactionIDAsReceiptNumber = new Setting
            {
                Key = SettingType.UseID,
                Description = "Use Transaction ID as receipt number (numero boleta)",
                DefaultValue = false,
                Type = DataType.Bool,
                VerifyValue = SettingsService.ValidateBool,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            };

            #endregion

            // The entries are added in this order to the caller's instance, which is then returned
            // already populated.
            settingsService.AddSetting(PluginDescription);
            settingsService.AddSetting(PluginReleaseDate);
            settingsService.AddSetting(Store);
            settingsService.AddSetting(POSNumber);
            settingsService.AddSetting(ComPort);
            settingsService.AddSetting(ComSpeed);
            settingsService.AddSetting(UseTransactionIDAsReceiptNumber);

            return settingsService;
        }

        /// <summary>
        /// Method for validating a value is a ShortInt and with a value from 0 to 32767
        /// </summary>
        /// <param name="value">The value of the object to verify</param>
        /// <returns>True or false depending on success</returns>
        internal static bool ValidateIDShort(object value)
        {
            // The check parses the text form of value, so an int 9600 or the string "9600" passes
            // and "40000" overflows short and fails. A null value throws NullReferenceException
            // from ToString before any check runs.
            if (!short.TryParse(value.ToString(), out short v))
            {
                throw new ArgumentException($"Value needs to be a number from 0 to {short.MaxValue}");
            }
            // TryParse accepts negatives such as "-5", so this separate test enforces the lower
            // bound with the same message.
            if (v < 0)
            {
                throw new ArgumentException($"Value needs to be a number from 0 to {short.MaxValue}");
            }
            // Success is always reported as true; every failure surfaces as an ArgumentException,
            // never as false.
            return true;
        }
    }
}
