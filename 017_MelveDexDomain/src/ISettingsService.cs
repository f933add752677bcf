using System.Collections.Generic;
using MelveDex.Domain.ExternalAccessoryManagement;

namespace MelveDex.Domain
{
    /// <summary>
    /// An interface that works as a proxy to a Key/Value store to save the setting values
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Adds setting to the settings list
        /// </summary>
        /// <param name="setting">Setting to be added</param>
        void AddSetting(Setting setting);

        /// <summary>
        /// Returns a list of all settings
        /// </summary>
        /// <returns>A list of all EAM settings</returns>
        List<Setting> GetAllSettings();

        /// <summary>
        /// Updates the specified EAM Setting
        /// </summary>
        /// <param name="key">Setting key to be updated</param>
        /// <param name="value">New value of the setting</param>
        bool UpdateValue(SettingType key, object value);

        /// <summary>
        /// Gets the String value of a setting
        /// </summary>
        /// <param name="key">The key to access the setting</param>
        /// <returns>The String value of the setting</returns>
        string GetValueString(SettingType key);

        /// <summary>
        /// Gets the Boolean value of a setting
        /// </summary>
        /// <param name="key">The key to access the setting</param>
        /// <returns>The Boolean value of the setting</returns>
        bool GetValueBool(SettingType key);

        /// <summary>
        /// Gets the Integer value of a setting
        /// </summary>
        /// <param name="key">The key to access the setting</param>
        /// <returns>The Integer value of the setting</returns>
        int GetValueInt(SettingType key);

        /// <summary>
        /// Get the connection type from key value storage.
        /// </summary>
        /// <param name="key">The key to get the value for.</param>
        /// <returns>The connection type.</returns>
        ConnectionType GetValueConnectionType(SettingType key);

        /// <summary>
        /// Clears all the settings
        /// </summary>
        void ClearSettings();
    }
}
