/*
 * Registers the plugin's settings with the host settings service, each with a key, description,
 * default value, data type, validator and flags for required, sensitive and read-only;
 * CreateSettings returns the same service it was given. Validators come from SettingsService, from
 * always-true lambdas that accept any value, or from ValidateTimeoutRequired, which rejects bad
 * input by throwing rather than returning false. InteractionService reads the two print-question
 * flags when deciding whether to ask about receipts.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.Nepting
{
    /// <summary>
    /// Class for constructing plugin settings.
    /// </summary>
    internal static class Settings
    {
        /// <summary>
        /// Creates the plugin settings.
        /// </summary>
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Marked read-only; its validator accepts any value.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "Nepting Plugin using NepPosDLL32.dll implementation",
                Type = DataType.String,
                VerifyValue = value => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            });

            // Read-only date checked by SettingsService.ValidateDate.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = new DateTime(2025, 4, 29),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true,
            });

            // The first service address is required and must pass SettingsService.ValidateUrl; it
            // stays editable.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Endpoint,
                Description = "Nepting Web Service URL 1",
                Value = "https://qualif.nepting.com/nepweb/ws?wsdl",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateUrl,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // The second address is optional, defaults to empty and accepts any value, including
            // an empty or malformed one.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.HttpEndpoint,
                Description = "Nepting Web Service URL 2",
                Value = "",
                Type = DataType.String,
                VerifyValue = value => true,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Editable and optional, yet still passed through ValidateString.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MerchantID,
                Description = "Merchant Code",
                Value = "YOUR_MERCHANT_CODE",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false,
            });

            // Software version, publisher and name are required, editable strings, each checked by
            // ValidateString.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareVersion,
                Description = "Software version",
                Value = "24.1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareManufacturer,
                Description = "Software Publisher",
                Value = "Northwind Systems",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SoftwareName,
                Description = "Software Name",
                Value = "Northwind POS",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // One string serves both connection kinds, a COM port name for wired devices or host
            // and port for wireless ones; only ValidateString is applied.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MessagePort,
                Description = "Message Port for exmaple COM or COMx (COM1, COM2,...) for wired devices and for wireless device use device IP along with the Nepting port. Example: 10.27.15.17:8888",
                Value = "10.27.9.170:8888",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });

            // The loopback port of the UI client that the terminal's questions and the print
            // questions are relayed to.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SecondaryPort,
                Description = "Port of the UI client on this machine",
                Value = Message.PORT,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });

            // Uses the local ValidateTimeoutRequired instead of a shared validator; the default of
            // 120 passes it.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout in seconds",
                Value = 120,
                Type = DataType.Int,
                VerifyValue = ValidateTimeoutRequired,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Required integer checked by SettingsService.ValidateReceiptLineWidth.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Receipt line width",
                Value = 40,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateReceiptLineWidth,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Optional, and its validator accepts any value, so the 0 to 5 range in the
            // description is not enforced at this point.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReportDetails,
                Description = "Log Level can be set between 0 and 5 (5 being the most verbose)",
                Value = 5,
                Type = DataType.Int,
                VerifyValue = value => true,
                Required = false,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Required folder path for the log, checked only as a string.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.FilePath,
                Description = "Nepting Log Path",
                Value = @"C:\MelveDex\NeptingLog",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateString,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Read by HandlePrintAcknowledgment: when on and the reply has customer ticket text,
            // the UI client is asked before printing; when off, no question is asked for that
            // receipt.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.AskPrintCustomerReceipt,
                Description = "Ask question before printing customer receipt. Enable the skip customer receipt in POS terminal card, if this is enabled",
                Value = true,
                Type = DataType.Bool,
                VerifyValue = value => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Same rule for the merchant receipt, applied after the customer question.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.AskPrintMerchantReceipt,
                Description = "Ask question before printing customer receipt. Enable skip merchant receipt in POS terminal card, if this is enabled",
                Value = true,
                Type = DataType.Bool,
                VerifyValue = value => true,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false,
            });
            // Returning the instance passed in lets the call be chained.
            return settingsService;
        }

        /// <summary>
        /// Never returns false: every rejected value throws ArgumentException, so the reason
        /// travels in the exception message.
        /// </summary>
        public static bool ValidateTimeoutRequired(object value)
        {
            // The value is parsed from its ToString text, so an int 120 and the string "120" both
            // pass, while "12.5" or "abc" fail here.
            if (!int.TryParse(value.ToString(), out int result))
            {
                throw new ArgumentException("Timeout has to be an integer value.");
            }

            // Zero and negatives each throw with their own message; -5 parses, passes the zero
            // check and fails the negative one.
            if (result == 0)
            {
                throw new ArgumentException("Timeout cannot be 0.");
            }
            if (result < 0)
            {
                throw new ArgumentException("Timeout can't be a negative number.");
            }
            return true;
        }
    }
}
