/*
 * Checks that SetupData's slider positions map to minute steps written through
 * RegistryHelper.Minute, with a matching label. A position past the last step leaves the stored
 * value unchanged.
 */
using DorreTor.Data;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class SetupDataTests
    {
        [Fact]
        public void SliderPositionsMapToMinutes()
        {
            // The user's interval is saved and restored in finally, because setting the slider
            // writes it to the registry.
            var old = RegistryHelper.Minute;
            try
            {
                var data = new SetupData();
                // The slider runs from 0 to 11, which is twelve steps.
                Assert.Equal(11, data.SilderMax);

                data.SilderValue = 4;
                // Position 4 is stored as 15 minutes, and the slider value reads back as the same
                // position.
                Assert.Equal(15, RegistryHelper.Minute);
                Assert.Equal(4, data.SilderValue);
                Assert.Equal("15分钟", data.SilderLabel);

                data.SilderValue = 11;
                // The last position is two days, 2 × 24 × 60 = 2880 minutes.
                Assert.Equal(2 * 24 * 60, data.Minute);
                Assert.Equal("2天", data.SilderLabel);

                // A position past the last step changes nothing.
                data.SilderValue = 12;
                Assert.Equal(2 * 24 * 60, data.Minute);
            }
            finally
            {
                RegistryHelper.Minute = old;
            }
        }
    }
}
