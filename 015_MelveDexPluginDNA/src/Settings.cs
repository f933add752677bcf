/*
 * Registers the plugin's settings with defaults, validators and flags, and returns the same
 * service for chaining. Read-only entries describe the plugin. The editable serial number, IP
 * address, port, Authorization header and printing flag feed Transaction and Validation, and
 * ResponseHandler reads the receipt width.
 */
namespace MelveDex.Plugin.DNA
{
	using Core;
	using Domain;
	using Domain.ExternalAccessoryManagement;

	internal static class Settings
	{
		internal static ISettingsService CreateSettings(ISettingsService settingsService)
		{
			settingsService.AddSetting(new Setting
			{
				Key = SettingType.Description,
				Description = "Plugin Description",
				Value = "The DNA/Velletix plugin supports HTTPS over TCP/IP communication. To start, put serial number and ip address of the terminal in fields below",
				Type = DataType.String,
				VerifyValue = value => { return false; },
				Required = true,
				SensitiveData = false,
				IsReadOnly = true
			});

			settingsService.AddSetting(new Setting
			{
				Key = SettingType.Released,
				Description = "Release date",
				Value = new System.DateTime(2024, 3, 6).Date,
				Type = DataType.Date,
				VerifyValue = SettingsService.ValidateDate,
				Required = true,
				SensitiveData = false,
				IsReadOnly = true
			});

			// Empty by default, so CheckSettings rejects every request until it is filled in; the
			// value is sent as tid.
			settingsService.AddSetting(new Setting()
			{
				Key = SettingType.SerialNumber,
				Description = "Serial number of the terminal",
				Value = "",
				Type = DataType.String,
				VerifyValue = SettingsService.ValidateString,
				Required = true,
				SensitiveData = false,
				IsReadOnly = false
			});

			// Also empty by default and checked by CheckSettings; it forms the host of the base
			// URL.
			settingsService.AddSetting(new Setting()
			{
				Key = SettingType.IPAddress,
				Description = "IP address of terminal",
				Value = "",
				Type = DataType.String,
				VerifyValue = SettingsService.ValidateIP,
				Required = true,
				SensitiveData = false,
				IsReadOnly = false
			});

			// The terminal's WebLink port (was fixed at 8080).
			settingsService.AddSetting(new Setting
			{
				Key = SettingType.MainPort,
				Description = "WebLink port of terminal",
				Value = 8080,
				Type = DataType.Int,
				VerifyValue = SettingsService.ValidatePort,
				Required = true,
				SensitiveData = false,
				IsReadOnly = false
			});

			// The Authorization header sent to the terminal (was fixed at "Bearer YOUR_API_TOKEN").
			settingsService.AddSetting(new Setting
			{
				Key = SettingType.ApiToken,
				Description = "Authorization header (Bearer token) of terminal",
				Value = "Bearer YOUR_API_TOKEN",
				Type = DataType.String,
				VerifyValue = SettingsService.ValidateString,
				Required = true,
				SensitiveData = true,
				IsReadOnly = false
			});

			// Sent as True or False in the query that starts a transaction.
			settingsService.AddSetting(new Setting
			{
				Key = SettingType.DisablePrinting,
				Description = "Disable printing",
				Value = false,
				Type = DataType.Bool,
				VerifyValue = SettingsService.ValidateBool,
				Required = true,
				SensitiveData = false,
				IsReadOnly = false
			});

			// 7200000 / 60000 evaluates to 120. Unlike the other entries, this one sets no
			// Required, SensitiveData or IsReadOnly.
			settingsService.AddSetting(new Setting
			{
				Key = SettingType.TimeoutValue,
				Description = "Timeout in seconds",
				Value = 7200000 / 60000,
				Type = DataType.Int,
				VerifyValue = SettingsService.ValidateTimeout
			});

			// The default of 40 is passed to ReceiptHandler for both receipts.
			settingsService.AddSetting(new Setting
			{
				Key = SettingType.ReceiptLineWidth,
				Description = "Receipt Width",
				Value = 40,
				Type = DataType.Int,
				VerifyValue = SettingsService.ValidateReceiptLineWidth,
				Required = true
			});

			return settingsService;
		}

	}
}
