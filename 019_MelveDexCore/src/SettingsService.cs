/*
 * Keeps a list of typed settings backed by a key-value store. The store is reached through the
 * injected service, or through one built from a key prefix. Reads go through GetValue or
 * GetAllSettings, which first refresh each setting's Value from the store, using the current Value
 * as the fallback. Writes go through UpdateValue, which checks the read-only flag, runs the
 * setting's VerifyValue delegate, converts the input to the setting's DataType and then persists
 * it with Save. The static Validate* methods fit the VerifyValue signature. Most of them report
 * bad input by throwing ArgumentException rather than returning false.
 */
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.Settings;
using System;
using System.Collections.Generic;
using System.Linq;


namespace MelveDex.Core
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Every read and write of a setting's value goes through this store, keyed by the
        /// SettingType name from ToString().
        /// </summary>
        private readonly IKeyValueStoreService keyValueStoreService;
        /// <summary>
        /// Lookups use First on this list, so if two settings share a key, the one added earlier
        /// always wins.
        /// </summary>
        private readonly List<Setting> settingList;

        public SettingsService(string keyPrefix) : this(new KeyValueStoreService(keyPrefix))
        {
        }

        public SettingsService(IKeyValueStoreService keyValueStoreService)
        {
            
            // The two built-in settings added below are only put in the list. Unlike AddSetting,
            // the constructor neither reads nor writes the store for them.
            this.keyValueStoreService = keyValueStoreService;
            settingList = new List<Setting>();
            var version = typeof(SettingsService).Assembly.GetName().Version?.ToString() ?? "Unknown";

            settingList.Add(new Setting
            {
                Key = SettingType.Version,
                Description = "Engine Version",
                DefaultValue = version,
                Type = DataType.String,
                VerifyValue = value => { return true; },
                IsReadOnly = true
            });

            settingList.Add(new Setting
            {
                Key = SettingType.ApplicationManufacturer,
                Description = "Application Manufacturer",
                DefaultValue = "MelriVik",
                Type = DataType.String,
                VerifyValue = value => { return true; },
                IsReadOnly = true
            });
        }

        /// <summary>
        /// The order matters. Loading first lets a value already in the store override what the
        /// caller passed in. Saving next writes that value back, so the store holds an entry for
        /// the key. The setting is added to the list last, so it is not registered if the load or
        /// save throws.
        /// </summary>
        public void AddSetting(Setting setting)
        {
            UpdateSettingWithValueFromStore(setting);
            Save(setting);
            settingList.Add(setting);
        }

        /// <summary>
        /// Refreshes every setting from the store before returning it. The caller gets the live
        /// internal list, not a copy.
        /// </summary>
        public List<Setting> GetAllSettings()
        {
            foreach (var setting in settingList)
            {
                UpdateSettingWithValueFromStore(setting);
            }

            return settingList;
        }

        /// <summary>
        /// Throws InvalidOperationException from First for a key that was never added. The type
        /// check runs before the store is read.
        /// </summary>
        private object GetValue(SettingType key, DataType type)
        {
            var setting = settingList.First(s => s.Key == key);
            // Asking for a type other than the declared one is rejected here, before the unboxing
            // cast in the typed wrappers below could fail.
            if (type != setting.Type)
            {
                throw new SettingException(SettingErrorCode.DataTypeMismatch,
                    $"Datatype mismatch for setting {setting.Key}. Expected {type} but got {setting.Type}");
            }

            UpdateSettingWithValueFromStore(setting);

            return setting.Value;
        }

        /// <summary>
        /// Each wrapper unboxes the result, so the stored object must be exactly the requested
        /// type. For example, an int boxed in a Decimal setting would fail the cast.
        /// </summary>
        public string GetValueString(SettingType key) => (string) GetValue(key, DataType.String);

        public ConnectionType GetValueConnectionType(SettingType key) =>
            (ConnectionType) GetValue(key, DataType.ConnectionType);

        public bool GetValueBool(SettingType key) => (bool) GetValue(key, DataType.Bool);

        public int GetValueInt(SettingType key) => (int) GetValue(key, DataType.Int);

        public decimal GetValueDecimal(SettingType key) => (decimal) GetValue(key, DataType.Decimal);

        /// <summary>
        /// Returns true only when the value passed verification, was converted and was saved. An
        /// ArgumentException thrown by a VerifyValue delegate is not caught here and reaches the
        /// caller.
        /// </summary>
        public bool UpdateValue(SettingType key, object newValue)
        {
            Setting setting = null;
            try
            {
                setting = settingList.First(s => s.Key == key);
                // A read-only setting may still be "updated" to the value it already holds. Any
                // different value is refused.
                if (setting.IsReadOnly && !setting.Value.Equals(newValue))
                {
                    throw new SettingException(SettingErrorCode.ReadOnly, "Value is read only");
                }
            }
            catch (InvalidOperationException e)
            {
                // First throws InvalidOperationException when no setting has the key, and that is
                // reported as InvalidKey.
                throw new SettingException(SettingErrorCode.InvalidKey, "Invalid key was sent in", e);
            }

            // A setting with no verifier accepts any value.
            if (setting.VerifyValue == null || setting.VerifyValue(newValue))
            {
                // Input is normalised through ToString() and then parsed, so 42 and "42" both
                // become int 42 for an Int setting. Text that does not parse makes int.Parse,
                // decimal.Parse or bool.Parse throw.
                switch (setting.Type)
                {
                    case DataType.String:
                        setting.Value = newValue.ToString();
                        break;
                    case DataType.Int:
                        setting.Value = int.Parse(newValue.ToString());
                        break;
                    case DataType.Decimal:
                        setting.Value = decimal.Parse(newValue.ToString());
                        break;
                    case DataType.Bool:
                        setting.Value = bool.Parse(newValue.ToString());
                        break;
                    case DataType.ConnectionType:
                        Enum.TryParse(newValue.ToString(), out ConnectionType conn);
                        setting.Value = conn;
                        break;
                    default:
                        return false;
                }

                // The setting's in-memory Value has already changed at this point, even if Save
                // reports false.
                return Save(setting);
            }

            return false;
        }

        /// <summary>
        /// Only keys of registered settings are cleared. GetAllSettings also reloads every value
        /// from the store as a side effect.
        /// </summary>
        public void ClearSettings()
        {
            var keyList = GetAllSettings().Select(s => s.Key.ToString()).ToList();
            keyValueStoreService.ClearValues(keyList);
        }

        public static bool ValidateIP(object value)
        {
            var val = value.ToString();
            if (string.IsNullOrWhiteSpace(val))
            {
                throw new ArgumentException("IP address can't be empty.");
            }

            var nums = val.Split('.');
            if (nums.Length != 4)
            {
                throw new ArgumentException("IP address needs to be four integer values (0..254), separated by dots.");
            }

            return nums.All(r => byte.TryParse(r, out _))
                ? true
                : throw new ArgumentException(
                    "IP address needs to be four integer values (0..254), separated by dots.");
        }

        public static bool ValidateDate(object value)
        {
            try
            {
                // TryParse does not throw; its result decides whether a non-null value is a date.
                return DateTime.TryParse(value.ToString(), out _);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// The accepted range is 1 to 65535. For example, "0" throws, "65535" passes and "65536"
        /// throws.
        /// </summary>
        public static bool ValidatePort(object value)
        {
            if (!int.TryParse(value.ToString(), out var val))
            {
                throw new ArgumentException("Port has to be an integer value.");
            }

            if (val <= 0)
            {
                throw new ArgumentException("Port can't be a negative number.");
            }

            if (val > ushort.MaxValue)
            {
                throw new ArgumentException($"Port can't be bigger than {ushort.MaxValue}.");
            }

            return true;
        }

        public static bool ValidateInt(object value)
        {
            if (!int.TryParse(value.ToString(), out _))
            {
                throw new ArgumentException("Value is not an integer");
            }

            return true;
        }

        public static bool ValidateString(object value)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                throw new ArgumentException("Value must be set.");
            }

            return true;
        }

        public static bool ValidateUrl(object value)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                throw new ArgumentException("Value must be set.");
            }

            if (!Uri.TryCreate(value?.ToString(), UriKind.Absolute, out var uriResult) ||
                (uriResult.Scheme != Uri.UriSchemeHttp && uriResult.Scheme != Uri.UriSchemeHttps))
            {
                throw new ArgumentException("Value is not a valid URL");
            }

            return true;
        }

        /// <summary>
        /// The value passes when it has exactly two characters, such as "SE". Count() here is the
        /// LINQ count of the string's characters. No lookup against a list of countries is done.
        /// </summary>
        public static bool ValidateCountryCode(object value)
        {
            if (string.IsNullOrEmpty(value?.ToString()))
            {
                throw new ArgumentException("Value must be set.");
            }

            if (value.ToString().Count() != 2)
            {
                throw new ArgumentException("Value must follow ISO 3166-1 alpha-2 codes");
            }

            return true;
        }

        /// <summary>
        /// Rejects empty input, and rejects any code for which the currency service's result casts
        /// to 999.
        /// </summary>
        public static bool ValidateCurrencyCode(object value) =>
            string.IsNullOrEmpty(value?.ToString())
            ? throw new ArgumentException("Value must be set.")
            : (int) CurrencyCodeService.Instance.GetCurrencyCode(value.ToString()) == 999
                ? throw new ArgumentException("Currency code is not valid")
                : true;

        /// <summary>
        /// Zero is accepted. Only negative or non-integer input throws.
        /// </summary>
        public static bool ValidateTimeout(object value)
        {
            if (!int.TryParse(value.ToString(), out var val))
            {
                throw new ArgumentException("Timeout has to be an integer value.");
            }

            if (val < 0)
            {
                throw new ArgumentException("Timeout can't be a negative number.");
            }

            return true;
        }

        /// <summary>
        /// Whitespace-only input is rejected before the URI check. Both relative and absolute
        /// well-formed URI strings pass.
        /// </summary>
        public static bool ValidatePath(object value)
        {
            if (value.ToString().Trim().Length <= 0)
            {
                throw new ArgumentException("Address path is missing");
            }

            if (!Uri.IsWellFormedUriString(value.ToString(), UriKind.RelativeOrAbsolute))
            {
                throw new ArgumentException("Path is not a valid address");
            }

            return true;
        }

        /// <summary>
        /// The smallest width accepted is 11. For example, "10" throws and "11" passes.
        /// </summary>
        public static bool ValidateReceiptLineWidth(object value)
        {
            if (!int.TryParse(value.ToString(), out var width))
            {
                throw new ArgumentException("Line width must be an integer value.");
            }

            if (width <= 10)
            {
                throw new ArgumentException("Line width must be larger than 10");
            }

            if (width > int.MaxValue)
            {
                throw new ArgumentException($"Line width can't be bigger than {int.MaxValue}.");
            }

            return true;
        }

        /// <summary>
        /// Example: "COM3" and "COM12" pass. "COM123" is longer than five characters and throws.
        /// "COM" leaves an empty suffix that fails int.TryParse, so it throws too.
        /// </summary>
        public static bool ValidateCOMPort(object value)
        {
            if (!value.ToString().StartsWith("COM"))
            {
                throw new ArgumentException("Invalid COM port. Format: 'COM#' where # is a number");
            }

            if (value.ToString().Length > 5)
            {
                throw new ArgumentException("Invalid COM port. Format: 'COM#' where # is a number");
            }

            if (!int.TryParse(value.ToString().Substring(3, value.ToString().Length - 3), out _))
            {
                throw new ArgumentException("Invalid COM port. Format: 'COM#' where # is a number");
            }

            return true;
        }

        public static bool ValidateTerminalId(object value) =>
            value.ToString().Length == 0
            ? throw new ArgumentException("Terminal ID must be set.")
            : true;

        /// <summary>
        /// Unlike most validators here, this one returns false instead of throwing. UpdateValue
        /// then returns false without saving.
        /// </summary>
        public static bool ValidateBool(object value)
        {
            if (value is bool)
            {
                return true;
            }

            return bool.TryParse(value.ToString(), out _) ? true : false;
        }

        /// <summary>
        /// The input matches a language by either its Name or its Code.
        /// </summary>
        public static bool ValidateLanguage(object value)
        {
            string input = value?.ToString();
            if (string.IsNullOrEmpty(input))
            {
                throw new ArgumentException("Value must be set.");
            }

            if (LanguageService.GetLangList().Where(lang => lang.Name == input || lang.Code == input).Any())
            {
                return true;
            }
            else
            {
                throw new ArgumentException("Value must be a supported language.");
            }
        }

        /// <summary>
        /// Only the integers 1, 2 and 3 pass. For example, "4" and "0" throw "Value not allowed".
        /// </summary>
        public static bool ValidateReportType(object value)
        {
            string reportType = value?.ToString();
            if (string.IsNullOrEmpty(reportType))
            {
                throw new ArgumentException("Value must be set.");
            }

            if (!int.TryParse(value.ToString(), out var val))
            {
                throw new ArgumentException("Value is not an integer");
            }

            if (int.Parse(reportType) > 0 && int.Parse(reportType) < 4)
            {
                return true;
            }
            else
            {
                throw new ArgumentException("Value not allowed");
            }
        }


        /// <summary>
        /// The casts assume Value already has the CLR type that matches Type, which UpdateValue's
        /// conversion ensures. An unhandled DataType writes nothing and returns false.
        /// </summary>
        private bool Save(Setting setting)
        {
            switch (setting.Type)
            {
                case DataType.String:
                    keyValueStoreService.AddOrUpdateString(setting.Key.ToString(), (string) setting.Value);
                    break;
                case DataType.Int:
                    keyValueStoreService.AddOrUpdateInt(setting.Key.ToString(), (int) setting.Value);
                    break;
                case DataType.Decimal:
                    keyValueStoreService.AddOrUpdateDecimal(setting.Key.ToString(), (decimal) setting.Value);
                    break;
                case DataType.Bool:
                    keyValueStoreService.AddOrUpdateBool(setting.Key.ToString(), (bool) setting.Value);
                    break;
                case DataType.ConnectionType:
                    keyValueStoreService.AddOrUpdateConnectionType(setting.Key.ToString(),
                        (ConnectionType) setting.Value);
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The current Value is passed as the default, so the store's value wins when present and
        /// the in-memory one is kept otherwise. If the read or the unboxing cast throws, the value
        /// is reset to a type-specific empty value. For example, a null Value on an Int setting
        /// makes the (int) unboxing throw, so Value becomes 0.
        /// </summary>
        private void UpdateSettingWithValueFromStore(Setting setting)
        {
            switch (setting.Type)
            {
                case DataType.String:
                    try
                    {
                        setting.Value =
                            keyValueStoreService.GetString(setting.Key.ToString(), (string) setting.Value);
                    }
                    catch
                    {
                        setting.Value = string.Empty;
                    }

                    break;
                case DataType.Int:
                    try
                    {
                        setting.Value = keyValueStoreService.GetInt(setting.Key.ToString(), (int) setting.Value);
                    }
                    catch
                    {
                        setting.Value = 0;
                    }

                    break;
                case DataType.Decimal:
                    try
                    {
                        setting.Value =
                            keyValueStoreService.GetDecimal(setting.Key.ToString(), (decimal) setting.Value);
                    }
                    catch
                    {
                        setting.Value = 0m;
                    }

                    break;
                case DataType.Bool:
                    try
                    {
                        setting.Value = keyValueStoreService.GetBool(setting.Key.ToString(), (bool) setting.Value);
                    }
                    catch
                    {
                        setting.Value = false;
                    }

                    break;
                case DataType.ConnectionType:
                    try
                    {
                        setting.Value = keyValueStoreService.GetConnectionType(setting.Key.ToString(),
                            (ConnectionType) setting.Value);
                    }
                    catch
                    {
                        setting.Value = ConnectionType.Unknown;
                    }

                    break;
            }
        }
    }
}
