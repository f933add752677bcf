/*
 * Holds two helpers for the plugin: a logging wrapper and the registration of its settings.
 * PluginLogger owns one Logger, and both its Log method and the handle from GetLogHandle reach
 * that same instance. Settings.CreateSettings adds each setting to the given settings service,
 * with a default value, a data type, a validator and three flags. Then it returns that same
 * service. The private validators never return false: each returns true or logs an error and
 * throws EAException with ConfigurationError. A bad value therefore surfaces as an exception.
 */
namespace MelveDex.Plugin.Linkly.Cloud
{
    using System;
    using MelveDex.Core;
    using MelveDex.Domain;
    using MelveDex.Domain.EFT;
    using MelveDex.Domain.ExternalAccessoryManagement;

    /// <summary>
    /// Logging wrapper used by this plugin.
    /// </summary>
    public class PluginLogger
    {
        /// <summary>
        /// One Logger per PluginLogger, created once and never replaced, so every call below acts
        /// on the same object.
        /// </summary>
        private readonly Logger logger;

        /// <summary>
        /// Constructor for this class.
        /// </summary>
        public PluginLogger()
        {
            // Starts with no log service; SetLogService attaches one later, so messages logged
            // before that call go to a Logger with none set.
            logger = new Logger();
        }

        /// <summary>
        /// Sets the log service to send messages to POS.
        /// </summary>
        /// <param name="logService"> logService delegate from the core then sits inside logger. </param>
        public void SetLogService(ILogService logService)
        {
            // Forwarded unchanged to the wrapped Logger, so the service set here is also seen by
            // anyone holding the handle from GetLogHandle.
            logger.SetLogService(logService);
        }

        /// <summary>
        /// Log construct for this plugin.
        /// </summary>
        /// <param name="loggingLevel"> Message loggign level. </param>
        /// <param name="message"> Message to log. </param>
        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Getter for the logger handler inside the log construct.
        /// </summary>
        /// <returns> Returns the logger handle. </returns>
        public Logger GetLogHandle()
        {
            // Returns the wrapped instance itself, not a new Logger; EFT passes it to the response
            // validator so validation logs go to the same service.
            return logger;
        }
    }

    /// <summary>
    /// The class that contains and handles all the settings.
    /// </summary>
    internal class Settings
    {
        /// <summary>
        /// Used by every validator below to record the error before throwing, so each configuration
        /// failure appears in the log as well as in the exception.
        /// </summary>
        private readonly PluginLogger _pluginLogger;

        /// <summary>
        /// The class constructor.
        /// Sets class variable that is incoming in constructor.
        /// </summary>
        /// <param name="pluginLogger"> The logging class. </param>
        public Settings(PluginLogger pluginLogger)
        {
            _pluginLogger = pluginLogger;
        }

        /// <summary>
        /// Sets up the settings to be used if they don't already exist on the POS.
        /// </summary>
        internal ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Each Setting takes a type, a display name, a default, a data type, a validator, then
            // three flags; the Description validator returns false for any value.
            settingsService.AddSetting(new Setting(
                SettingType.Description, "Plugin Description",
                "Linkly is a cloud solution that connects to a terminal using pairing code.",
                DataType.String, (value => false), true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.Released, "Release date",
                new DateTime(2021, 1, 25),
                DataType.Date, SettingsService.ValidateDate, true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.SoftwareManufacturer, "POS Vendor ID",
                "00000000-0000-0000-0000-000000000000",
                DataType.String, value => false, true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.SoftwareName, "POS Name",
                "MelriVik",
                DataType.String, value => false, true, false, true));

            settingsService.AddSetting(new Setting(
                SettingType.SoftwareVersion, "POS Version",
                "17.2",
                DataType.String, value => false, true, false, true));

            // ValidatePOSID requires a non-empty string that Guid.TryParse accepts; for example
            // "abc" throws ConfigurationError.
            settingsService.AddSetting(new Setting(
                SettingType.POSId, "POS ID",
                "00000000-0000-0000-0000-000000000000",
                DataType.String, ValidatePOSID, true, false, false));

            settingsService.AddSetting(new Setting(
                SettingType.UserName, "Username",
                "Insert username here",
                DataType.String, ValidateUsername, true, false, false));

            // Password is the only setting here whose second flag is true; every other setting
            // passes false in that position.
            settingsService.AddSetting(new Setting(
                SettingType.Password, "Password",
                "password",
                DataType.String, ValidatePassword, true, true, false));

            settingsService.AddSetting(new Setting(
                SettingType.HttpEndpoint, "Authentication endpoint",
                "https://auth.sandbox.cloud.pceftpos.com/v1/",
                DataType.String, SettingsService.ValidatePath, true, false, false));

            settingsService.AddSetting(new Setting(
                SettingType.Endpoint, "Transaction endpoint",
                "https://rest.pos.sandbox.cloud.pceftpos.com/v1/",
                DataType.String, SettingsService.ValidatePath, true, false, false));

            settingsService.AddSetting(new Setting(
                SettingType.MerchantID, "Merchant",
                "00",
                DataType.String, ValidateMerchant, true, false, false));

            // The default "00" is one of the only two strings ValidateApplication accepts, "00"
            // and "02".
            settingsService.AddSetting(new Setting(
                SettingType.ApplicationID, "Application",
                "00",
                DataType.String, ValidateApplication, true, false, false));

            // TipOption and CutReceipt are the only Bool settings, the only ones whose validator
            // accepts any value, and the only ones whose first flag is false.
            settingsService.AddSetting(new Setting(
                SettingType.TipOption, "Enable Tip",
                false,
                DataType.Bool, (value => true), false, false, false));

            // ReceiptAutoPrint and ReprintType are stored as strings, so their validators compare
            // text exactly: "9" passes but "09" fails.
            settingsService.AddSetting(new Setting(
                SettingType.ReceiptAutoPrint, "Receipt Auto Print",
                "9",
                DataType.String, ValidateReceiptAutoPrint, true, false, false));

            settingsService.AddSetting(new Setting(
                SettingType.ReprintType, "Reprint Type",
                "2",
                DataType.String, ValidateReprintType, true, false, false));

            settingsService.AddSetting(new Setting(
                SettingType.CutReceipt, "Cut Receipt",
                false,
                DataType.Bool, (value => true), false, false, false));

            // Returns the same service object it was given, now with the settings added.
            return settingsService;
        }

        private bool ValidateUsername(object value)
        {
            return ValidateNotEmpty(value, "Username");
        }

        private bool ValidatePassword(object value)
        {
            return ValidateNotEmpty(value, "Password");
        }

        /// <summary>
        /// Checks emptiness first, then GUID form; a null value makes ToString throw
        /// NullReferenceException before either check runs.
        /// </summary>
        private bool ValidatePOSID(object value)
        {
            // Check if POSID is empty
            if (value.ToString().Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "POS ID must be set");

                throw new EAException(EAException.EAErrorCode.ConfigurationError, "POS ID must be set.");
            }

            // Guid.TryParse accepts the usual GUID text forms, with or without hyphens or braces;
            // the parsed guid is discarded, since only the check matters.
            if (!Guid.TryParse(value.ToString(), out Guid guid))
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "POS ID must be a GUID");

                throw new EAException(EAException.EAErrorCode.ConfigurationError, "POS ID must be a GUID.");
            }

            return true;
        }

        private bool ValidateMerchant(object value)
        {
            return ValidateNotEmpty(value, "Merchant");
        }

        private bool ValidateApplication(object value)
        {
            // Only the exact strings "00" and "02" pass; "0", "2" or "01" are logged and thrown as
            // ConfigurationError.
            if (value.ToString() != "00" && value.ToString() != "02")
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Application must be 1 or 2. Please refer to http://linkly.com.au/apidoc/REST/#application for details.");

                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Application must be 1 or 2. Please refer to http://linkly.com.au/apidoc/REST/#application for details.");
            }

            return true;
        }

        private bool ValidateReceiptAutoPrint(object value)
        {
            // Accepts exactly "0", "1" or "9"; for example "2" is logged and thrown as
            // ConfigurationError.
            if (value.ToString() != "0" && value.ToString() != "1" && value.ToString() != "9")
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Receipt Auto Print must be 0, 1 or 9. Please refer to http://linkly.com.au/apidoc/REST/?csharp#receiptautoprint for details.");

                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Receipt Auto Print must be 0, 1 or 9. Please refer to http://linkly.com.au/apidoc/REST/?csharp#receiptautoprint for details.");
            }

            return true;
        }

        private bool ValidateReprintType(object value)
        {
            // Accepts exactly "1" or "2", so the registered default "2" passes.
            if (value.ToString() != "1" && value.ToString() != "2")
            {
                _pluginLogger.Log(LoggingLevel.ERROR, "Reprint Type must be 1 or 2.");

                throw new EAException(EAException.EAErrorCode.ConfigurationError, "Reprint Type must be 1 or 2.");
            }

            return true;
        }

        /// <summary>
        /// Shared by Username, Password and Merchant; message is the setting label used in both the
        /// log line and the exception, giving for example "Merchant must be set."
        /// </summary>
        private bool ValidateNotEmpty(object value, string message)
        {
            // Only a zero-length string fails; a single space has length 1 and passes.
            if (value.ToString().Length == 0)
            {
                _pluginLogger.Log(LoggingLevel.ERROR, message + " must be set");

                throw new EAException(EAException.EAErrorCode.ConfigurationError, message + " must be set.");
            }

            return true;
        }
    }
}
