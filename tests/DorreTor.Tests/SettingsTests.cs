/*
 * Checks the settings store round trip for a list of ApiItem under one key. A cleared key gives
 * the supplied default, or null for a typed read. A second Set replaces the stored list, and Clear
 * removes it.
 */
using System.Collections.Generic;
using DorreTor.Api;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void RoundTripDefaultAndClear()
        {
            const string key = "tests.settings";
            // Clearing first stops a value left from an earlier run from making the default checks
            // pass.
            Settings.Clear(key);
            Assert.Equal("def", Settings.Get(key, "def"));
            Assert.Null(Settings.Get<List<ApiItem>>(key));

            Settings.Set(key, new List<ApiItem> { new ApiItem { key = "a" }, new ApiItem { key = "b" } });
            Assert.Equal("b", Settings.Get<List<ApiItem>>(key)[1].key);

            Settings.Set(key, new List<ApiItem> { new ApiItem { key = "c" } });
            // A single item left proves that Set replaced the list instead of appending to it.
            Assert.Single(Settings.Get<List<ApiItem>>(key));

            Settings.Clear(key);
            Assert.Null(Settings.Get<List<ApiItem>>(key));
        }
    }
}
