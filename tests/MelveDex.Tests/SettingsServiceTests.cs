/*
 * Tests SettingsService: typed registration with defaults, engine-supplied settings that appear
 * without registration, persistence of updates under a storage prefix, typed reads, and the
 * built-in validators. NewService registers a port, a currency and a decimal setting under a
 * unique prefix. The persistence test instead reuses one prefix across two instances to show that
 * values written by one are read back by the other.
 */
using System;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Domain.Settings;
using Xunit;

namespace MelveDex.Tests
{
    public class SettingsServiceTests
    {
        private static SettingsService NewService(string prefix)
        {
            // A Guid after the prefix gives each service its own storage, so values stored by
            // other tests are never read back.
            var service = new SettingsService(prefix + Guid.NewGuid().ToString("N"));
            service.AddSetting(new Setting(SettingType.MainPort, "Port", 8080, DataType.Int, SettingsService.ValidatePort));
            service.AddSetting(new Setting(SettingType.CurrencyCode, "Currency", "EUR", DataType.String, SettingsService.ValidateCurrencyCode));
            // Registered as Decimal with a null validator, so any value that parses as a decimal
            // is accepted.
            service.AddSetting(new Setting(SettingType.TimeoutValue, "Amount limit", 1.5m, DataType.Decimal, null));
            return service;
        }

        [Fact]
        public void RegisteredSettingsReadTheirDefaultsBesideTheEngineOnes()
        {
            var service = NewService("settings-read-");
            Assert.Equal(8080, service.GetValueInt(SettingType.MainPort));
            Assert.Equal("MelriVik", service.GetValueString(SettingType.ApplicationManufacturer));
            Assert.False(string.IsNullOrEmpty(service.GetValueString(SettingType.Version)));
            // The three settings registered here plus the two engine settings read above make the
            // expected five.
            Assert.Equal(5, service.GetAllSettings().Count);
        }

        [Fact]
        public void UpdatedValuesAreStoredAndReadByTypeIncludingDecimals()
        {
            var prefix = "settings-update-" + Guid.NewGuid().ToString("N");
            // A fixed prefix, reused below, so the second instance reads the same stored values.
            var service = new SettingsService(prefix);
            service.AddSetting(new Setting(SettingType.MainPort, "Port", 8080, DataType.Int, SettingsService.ValidatePort));
            service.AddSetting(new Setting(SettingType.TimeoutValue, "Limit", 1.5m, DataType.Decimal, null));
            // Values are given as strings and parsed by the setting's declared type; "2.25" is
            // stored as a decimal.
            Assert.True(service.UpdateValue(SettingType.MainPort, "9000"));
            Assert.True(service.UpdateValue(SettingType.TimeoutValue, "2.25"));

            // The settings must be registered again on the new instance before reading; the stored
            // 9000 and 2.25 then win over the defaults 8080 and 1.5.
            var again = new SettingsService(prefix);
            again.AddSetting(new Setting(SettingType.MainPort, "Port", 8080, DataType.Int, SettingsService.ValidatePort));
            again.AddSetting(new Setting(SettingType.TimeoutValue, "Limit", 1.5m, DataType.Decimal, null));
            Assert.Equal(9000, again.GetValueInt(SettingType.MainPort));
            Assert.Equal(2.25m, again.GetValueDecimal(SettingType.TimeoutValue));
        }

        [Fact]
        public void TypeMismatchUnknownKeyAndReadOnlyAreRefused()
        {
            var service = NewService("settings-errors-");
            // MainPort is an Int setting, so reading it as a string throws DataTypeMismatch.
            Assert.Equal(SettingErrorCode.DataTypeMismatch,
                Assert.Throws<SettingException>(() => service.GetValueString(SettingType.MainPort)).ErrorCode);
            // IPAddress is not registered: updating it throws SettingException InvalidKey, while
            // reading it throws InvalidOperationException instead.
            Assert.Equal(SettingErrorCode.InvalidKey,
                Assert.Throws<SettingException>(() => service.UpdateValue(SettingType.IPAddress, "1")).ErrorCode);
            // ApplicationManufacturer is an engine setting that refuses updates with ReadOnly.
            Assert.Equal(SettingErrorCode.ReadOnly,
                Assert.Throws<SettingException>(() => service.UpdateValue(SettingType.ApplicationManufacturer, "Other")).ErrorCode);
            Assert.Throws<InvalidOperationException>(() => service.GetValueInt(SettingType.IPAddress));
        }

        [Fact]
        public void ValidatorsRejectBadValues()
        {
            var service = NewService("settings-validate-");
            // "ABC" fails the currency validator while lowercase "usd" passes, so case is not what
            // decides.
            Assert.Throws<ArgumentException>(() => service.UpdateValue(SettingType.CurrencyCode, "ABC"));
            // 70000 is above the highest port number, 65535.
            Assert.Throws<ArgumentException>(() => service.UpdateValue(SettingType.MainPort, "70000"));
            Assert.True(service.UpdateValue(SettingType.CurrencyCode, "usd"));
            Assert.True(SettingsService.ValidateIP("127.0.0.1"));
            // An octet of 300 exceeds 255, so ValidateIP throws rather than returning false.
            Assert.Throws<ArgumentException>(() => SettingsService.ValidateIP("300.1.1.1"));
            Assert.Throws<ArgumentException>(() => SettingsService.ValidateTimeout("-1"));
        }
    }
}
