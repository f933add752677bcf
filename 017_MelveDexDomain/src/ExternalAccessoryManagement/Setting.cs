using System;
using MelveDex.Domain.EFT;

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    public class Setting
    {
        /// <summary>
        /// Null means no value has been set; the getter then falls back to DefaultValue.
        /// </summary>
        object currentValue;

        // Basic constructor
        public Setting()
        {
        }

        // Constructur with initialization
        public Setting(SettingType key, string description, Object defaultValue,
                       DataType type, System.Func<object, bool> verifyValue,
                       bool required = false, bool sensitiveData = false,
                       bool isReadOnly = false)
        {
            Key = key;
            Description = description;
            DefaultValue = defaultValue;
            Type = type;
            Required = required;
            VerifyValue = verifyValue;
            SensitiveData = sensitiveData;
            IsReadOnly = isReadOnly;
        }

        // The value of hte setting
        public object Value
        {
            // A stored null can never be returned: setting Value to null restores the default.
            get
            {
                // If no value is set, default value is returned instead
                if (currentValue != null)
                    return currentValue;
                else
                    return DefaultValue;
            }

            // Value is set in Setting Service
            set
            {
                // No check happens here; VerifyValue is a separate delegate the caller must invoke
                // before assigning.
                currentValue = value;
            }
        }

        /// <summary>
        /// Setting Key, used in identifying the setting
        /// </summary>
        public SettingType Key { get; set; }

        /// <summary>
        /// Setting description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Data type of the value, example DataType.String, DataType.Int
        /// </summary>
        public DataType Type { get; set; }

        /// <summary>
        /// Default value of the setting
        /// </summary>
        public Object DefaultValue { get; set; }

        /// <summary>
        /// Set to true if this option is required by the EAM
        /// </summary>
        public bool Required { get; set; }

        /// <summary>
        /// Set to true if this option is a sensitive data and need to be transmitted in secure means
        /// </summary>
        public bool SensitiveData { get; set; }

        /// <summary>
        /// Set to true if this setting is read only and should not be modifiable by users
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Method to verify the setting before updating it
        /// </summary>
        public System.Func<object, bool> VerifyValue;
    }
}
