/*
 * Registers this plugin's configurable settings with a settings service and validates the chosen
 * connection type. CreateSettings adds descriptive entries and connection entries, each paired
 * with a validator. The connection-type validator accepts only TCP or USB; it logs the problem and
 * throws for any other value.
 */
using System;
using MelveDex.Domain;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Plugin.SytaRen.Standard
{
	internal class Settings
	{
		private readonly PluginLogger _pluginLogger;

		/// <summary>
		/// The logger is kept so that the validator, which the settings service invokes later, can
		/// record rejected values.
		/// </summary>
		public Settings(PluginLogger pluginLogger)
		{
			_pluginLogger = pluginLogger;
		}

		/// <summary>
		/// The same service instance is returned after the settings are added, so calls can be
		/// chained.
		/// </summary>
		internal ISettingsService CreateSettings(ISettingsService settingsService)
		{
			settingsService.AddSetting(new Setting(SettingType.Description, "Plugin Description", "SytaRen stationary can connect through TCP connection or with USB. Both connections require the PC it is setup on to install drivers.", DataType.String, value => false, true, false, true));
			settingsService.AddSetting(new Setting(SettingType.Released, "Release date", new DateTime(2019, 1, 22), DataType.Date, SettingsService.ValidateDate, true, false, true));

			// The instance method is wrapped as a Func so it keeps access to the logger when the
			// service calls it.
			settingsService.AddSetting(new Setting(SettingType.Connection, "Connection type", ConnectionType.TCP, DataType.ConnectionType, new Func<object, bool>(ValidateConnectionType), true, false, false));
			settingsService.AddSetting(new Setting(SettingType.IPAddress, "IP Address", "127.0.0.1", DataType.String, SettingsService.ValidateIP, true, false, false));
			settingsService.AddSetting(new Setting(SettingType.MainPort, "Port", 40001, DataType.Int, SettingsService.ValidatePort, true, false, false));
			// The value is in seconds, as the label states.
			settingsService.AddSetting(new Setting(SettingType.TimeoutValue, "Socket timeout in seconds", 90, DataType.Int, SettingsService.ValidateTimeout, false, false, false));

			return settingsService;
		}

		private bool ValidateConnectionType(object type)
		{
			// The value is parsed from its ToString text, so both a ConnectionType value and its
			// name as a string are accepted. A null value throws before parsing.
			if (!Enum.TryParse(type.ToString(), out ConnectionType eft))
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "Could not parse type to ConnectionType, type: " + type.ToString());
				throw new EAException(EAException.EAErrorCode.ConfigurationError, "Could not parse ConnectionType");
			}

			// A value that parses but is not TCP or USB is rejected with a configuration error.
			if (eft != ConnectionType.TCP && eft != ConnectionType.USB)
			{
				_pluginLogger.Log(LoggingLevel.ERROR, "SytaRen standard only supports USB or TCP connection, type: " + type.ToString());
				throw new EAException(EAException.EAErrorCode.ConfigurationError, "SytaRen standard only supports USB or TCP connection. Received: " + type.ToString());
			}

			// The validator never returns false; invalid input always ends in an EAException.
			return true;
		}
	}
}
