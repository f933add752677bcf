using System;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Core;

namespace MelveDex.Plugin.Nets.Standard
{
    /// <summary>
	/// Defines all the settings for this plugin
	/// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Creates the settings available for this plugin and sets the default values received from ExL
        /// </summary>
        /// <param name="settingsService"> settings </param>
        /// <returns></returns>
        internal static MelveDex.Domain.ISettingsService CreateSettings(MelveDex.Domain.ISettingsService settingsService)
        {
            // The description is read-only and its verifier always returns false, so any attempted
            // edit of this setting fails verification.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                DefaultValue = "Nets uses local setup and communicates through a library in a folder named 'deploy'." +
                               " Update to latest Sybeno USB drivers. No settings are needed for communication.",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.Released,
                Description = "Release date",
                DefaultValue = new DateTime(2019, 12, 12).ToShortDateString(),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Shares the timeout validator, so the only rule enforced is that the value is not
            // negative.
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.DelayValue,
                Description = "Initial load limit",
                DefaultValue = 10000,
                Type = DataType.Int,
                VerifyValue = value => ValidateTimeoutValue(value),
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });


            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout in milliseconds for wait status",
                DefaultValue = 3000,
                Type = DataType.Int,
                VerifyValue = value => ValidateTimeoutValue(value),
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });


            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.PaymentMode,
                Description = "Purchase setup (Dual or Single)",
                DefaultValue = "Dual",
                Type = DataType.String,
                VerifyValue = value => ValidateIntegrationMethod(value),
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // The terminal's device port, read when the plugin starts (it was read but never registered).
            settingsService.AddSetting(new Setting()
            {
                Key = SettingType.MainPort,
                Description = "Device port of the terminal",
                DefaultValue = 1,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false
            });

            return settingsService;
        }
        /// <summary>
        /// Verify if a specific value is valid
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool ValidateTimeoutValue(object value)
        {
            int convertedValue;
            // A value that does not parse or parses to a negative number is rejected.
            if (!int.TryParse(value.ToString(), out convertedValue) || convertedValue < 0)
            {
                // Invalid input throws rather than returning false, so callers of VerifyValue must
                // expect an exception here.
                throw new ArgumentException("Timeout value must be a positive integer");
            }
            return true;
        }
        /// <summary>
        /// Verify if the Integration method is valid (single or dual)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool ValidateIntegrationMethod(object value)
        {
            // Comparison is case-insensitive: "dual", "Dual" and "DUAL" all pass; anything else,
            // including surrounding spaces, fails.
            var convertedValue = value.ToString().ToUpper();

            if (convertedValue.Equals("DUAL") || convertedValue.Equals("SINGLE"))
            {
                return true;
            }
            return false;
        }


	}
}
