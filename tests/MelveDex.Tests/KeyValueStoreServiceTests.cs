/*
 * Checks that KeyValueStoreService persists typed values under its prefix in settings.json in
 * CrossSettings.Folder, so a new instance with the same prefix reads them back. Each value is
 * stored as a string keyed by prefix plus name; for example, kv-test-Port holds "4100". An
 * instance with a different prefix sees none of them and returns the supplied default. Clearing a
 * name through one instance empties it for the other and leaves the other keys as they were.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using MelveDex.Core;
using MelveDex.Domain.ExternalAccessoryManagement;
using Plugin.Settings;
using Xunit;

namespace MelveDex.Tests
{
    public class KeyValueStoreServiceTests
    {
        [Fact]
        public void ValuesSurviveANewInstanceThroughTheSettingsFile()
        {
            var first = new KeyValueStoreService("kv-test-");
            first.AddOrUpdateString("Name", "terminal 1");
            first.AddOrUpdateInt("Port", 4100);
            first.AddOrUpdateDecimal("Limit", 12.5m);
            first.AddOrUpdateBool("Enabled", true);
            first.AddOrUpdateConnectionType("Connection", ConnectionType.TCP);

            var file = JsonSerializer.Deserialize<Dictionary<string, string>>(
                File.ReadAllText(Path.Combine(CrossSettings.Folder, "settings.json")));
            Assert.Equal("terminal 1", file["kv-test-Name"]);
            Assert.Equal("4100", file["kv-test-Port"]);

            var second = new KeyValueStoreService("kv-test-");
            Assert.Equal("terminal 1", second.GetString("Name"));
            Assert.Equal(4100, second.GetInt("Port"));
            Assert.Equal(12.5m, second.GetDecimal("Limit"));
            Assert.True(second.GetBool("Enabled"));
            Assert.Equal(ConnectionType.TCP, second.GetConnectionType("Connection"));
            Assert.Equal("fallback", new KeyValueStoreService("kv-other-").GetString("Name", "fallback"));

            second.ClearValues(new List<string> { "Name" });
            Assert.Equal("", first.GetString("Name"));
            Assert.Equal(4100, first.GetInt("Port"));
        }
    }
}
