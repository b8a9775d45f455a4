/*
 * Tests the registry-backed settings helper. Values written with Set come back from Get and can be
 * cast to the type of the default passed in, and the test expects them under
 * HKCU\Software\DorreTor. Names never written give the default back. xUnit disposes the class
 * after each test, and Dispose deletes the test value names so one run's values do not reach the
 * next.
 */
using System;
using DorreTor.Module;
using Microsoft.Win32;
using Xunit;

namespace DorreTor.Tests
{
    public class RegistryHelperTests : IDisposable
    {
        /// <summary>
        /// Dispose deletes only these names, so every name a test writes has to be listed here.
        /// </summary>
        private static readonly string[] Names = { "tests.bool", "tests.int", "tests.double", "tests.long", "tests.string", "tests.missing" };

        [Fact]
        public void ValuesComeBackAsTheDefaultsType()
        {
            RegistryHelper.Set("tests.bool", false);
            RegistryHelper.Set("tests.int", 30);
            RegistryHelper.Set("tests.double", 0.8);
            // This value is larger than an int can hold, so it only passes if it is stored and
            // read back as a 64-bit value.
            RegistryHelper.Set("tests.long", 636000000000000000L);
            RegistryHelper.Set("tests.string", "Change");

            Assert.False((bool)RegistryHelper.Get("tests.bool", true));
            Assert.Equal(30, (int)RegistryHelper.Get("tests.int", 5));
            Assert.Equal(0.8, (double)RegistryHelper.Get("tests.double", 0.5));
            Assert.Equal(636000000000000000L, (long)RegistryHelper.Get("tests.long", 0L));
            Assert.Equal("Change", (string)RegistryHelper.Get("tests.string", "True"));
            // With a null default, the stored string is still returned.
            Assert.Equal("Change", RegistryHelper.Get("tests.string", null));

            // Reading the raw key shows the value was written to the registry itself.
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\DorreTor"))
            {
                Assert.NotNull(key.GetValue("tests.int"));
            }
        }

        [Fact]
        public void MissingValuesGiveTheDefault()
        {
            Assert.True((bool)RegistryHelper.Get("tests.missing", true));
            Assert.Equal(0.5, (double)RegistryHelper.Get("tests.missing", 0.5));
            // A missing name with a null default gives null.
            Assert.Null(RegistryHelper.Get("tests.missing", null));
        }

        public void Dispose()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\DorreTor", true))
            {
                // The key is absent if no test wrote anything, so there is nothing to clean up.
                if (key == null) return;
                // Passing false lets DeleteValue skip names that were never written without
                // throwing.
                foreach (var name in Names) key.DeleteValue(name, false);
            }
        }
    }
}
