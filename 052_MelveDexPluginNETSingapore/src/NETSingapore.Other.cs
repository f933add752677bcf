/*
 * Holds two helpers for the plugin. PluginLogger wraps one Logger so the host's log service can be
 * attached after construction and the same Logger handed to validation code. Settings registers
 * the plugin's configuration fields on a settings service. CreateSettings adds nine settings: two
 * read-only descriptive values and seven editable ones with defaults for timeout, connection type,
 * COM port, baud rate, IP address, port and receipt width. It returns the same service so the
 * caller can store it directly, and ValidateConnectionType accepts ETH or RS232 in any letter
 * case.
 */
using MelveDex.Core;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.NETSingapore
{
    /// <summary>
    /// Plugin logger
    /// </summary>
    public class PluginLogger
    {
        /// <summary>
        /// Created once per PluginLogger, so SetLogService changes the target for every object
        /// holding this PluginLogger, including EFT and the DAL.
        /// </summary>
        private Logger logger;

        /// <summary>
        /// Plugin logger constructor
        /// </summary>
        public PluginLogger()
        {
            logger = new Logger();
        }

        /// <summary>
        /// Set the log service
        /// </summary>
        /// <param name="logService">The log service to write to</param>
        public void SetLogService(ILogService logService)
        {
            logger.SetLogService(logService);
        }

        /// <summary>
        /// Log at certain logging level
        /// </summary>
        /// <param name="loggingLevel">The logging level</param>
        /// <param name="message">The message to log</param>
        public void Log(LoggingLevel loggingLevel, string message)
        {
            logger.Log(loggingLevel, message);
        }

        /// <summary>
        /// Get log handle
        /// </summary>
        /// <returns>The underlying logger</returns>
        public Logger GetLogHandle()
        {
            // Hands out the inner Logger for callers such as TransactionResponseValidationService,
            // which take a Logger rather than a PluginLogger.
            return logger;
        }
    }

    /// <summary>
    /// The plugin's setting fields (Display name, value, description, required, type)
    /// </summary>
    internal static class Settings
    {
        internal static ISettingsService CreateSettings(ISettingsService settingsService)
        {
            // Read-only and set through Value rather than DefaultValue, like the release entry
            // below.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Description,
                Description = "Plugin Description",
                Value = "The NETSingapore plugin supports both ethernet and serial port (RS232) communication. " +
                        "Start by selecting the connection type and then input the settings required for each connection type.",
                Type = DataType.String,
                VerifyValue = value => false,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Released,
                Description = "Release date",
                Value = new System.DateTime(2024, 1, 4),
                Type = DataType.Date,
                VerifyValue = SettingsService.ValidateDate,
                Required = true,
                SensitiveData = false,
                IsReadOnly = true
            });

            // Timeout counted in seconds, 120 by default.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.TimeoutValue,
                Description = "Timeout in seconds",
                DefaultValue = 120,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Chooses between the serial fields (COM port, baud rate) and the ethernet fields (IP
            // address, port) below; the default is RS232. EAManagement asks
            // SettingsHelper.IsSerialCommunication to pick SerialDAL or TCPDAL from the settings.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.Connection,
                Description = "Connection type (\"ETH\" or \"RS232\")",
                DefaultValue = "RS232",
                Type = DataType.String,
                VerifyValue = ValidateConnectionType,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Every connection field is marked Required, whichever connection type is selected.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.SerialNumber,
                Description = "COM port name (RS232 connection only)",
                DefaultValue = "COM5",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateCOMPort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.BaudRate,
                Description = "Baud rate (RS232 connection only)",
                DefaultValue = 9600,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });
            
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.IPAddress,
                Description = "Terminal IP Address (ETH connection only)",
                DefaultValue = "127.0.0.1",
                Type = DataType.String,
                VerifyValue = SettingsService.ValidateIP,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            settingsService.AddSetting(new Setting
            {
                Key = SettingType.MainPort,
                Description = "Terminal port number (ETH connection only)",
                DefaultValue = 3000,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidatePort,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // ResponseHandler reads this each time it converts a response, and EFT makes a new
            // ResponseHandler per operation, so a change applies to the next response.
            settingsService.AddSetting(new Setting
            {
                Key = SettingType.ReceiptLineWidth,
                Description = "Receipt line width",
                DefaultValue = 40,
                Type = DataType.Int,
                VerifyValue = SettingsService.ValidateInt,
                Required = true,
                SensitiveData = false,
                IsReadOnly = false
            });

            // Returning the service it was given lets the EAManagement constructor create and
            // register in one expression.
            return settingsService;
        }

        /// <summary>
        /// Compares upper-cased text, so "eth", "Eth" and "ETH" all pass, while "TCP" or "RS-232"
        /// fail. The value is read through ToString, so a non-string value is judged by its text
        /// form.
        /// </summary>
        private static bool ValidateConnectionType(object connectionType)
        {
            string connectionTypeS = connectionType.ToString();
            return connectionTypeS.ToUpper() == "ETH" ||
                connectionTypeS.ToUpper() == "RS232";
        }
    }
}
