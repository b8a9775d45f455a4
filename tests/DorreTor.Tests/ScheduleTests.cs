/*
 * Tests the schedule arithmetic in Common. The next change time falls on a grid of fixed steps
 * counted from midnight. CalculateNextTimeTotalSeconds gives the seconds left until that time, and
 * for long steps it reads the last change time kept in RegistryHelper.
 */
using System;
using DorreTor.Module;
using Xunit;

namespace DorreTor.Tests
{
    public class ScheduleTests
    {
        [Fact]
        public void NextTimeStepsFromMidnight()
        {
            var now = new DateTime(2026, 12, 14, 10, 7, 0);
            // 10:07 with 1800 s steps: the slots fall at 10:00 and 10:30, so the next one is
            // 10:30.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), Common.CalculateNextTime(now, 1800));
            // A time that falls exactly on a slot returns that same slot.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), Common.CalculateNextTime(new DateTime(2026, 12, 14, 10, 30, 0), 1800));
            // 7 h steps from midnight fall at 00:00, 07:00 and 14:00, so 10:07 gives 14:00 and not
            // 17:07.
            Assert.Equal(new DateTime(2026, 12, 14, 14, 0, 0), Common.CalculateNextTime(now, 7 * 3600));
        }

        [Fact]
        public void SecondsUntilNextChange()
        {
            // The stored last-change time is overwritten below and put back in finally.
            var old = RegistryHelper.LastAutoChangedTime;
            try
            {
                var seconds = Common.CalculateNextTimeTotalSeconds(300);
                Assert.InRange(seconds, 0.001, 300);

                // From 96 minutes up the grid is anchored on the last change: a slot long gone gives 5.
                RegistryHelper.LastAutoChangedTime = DateTime.Now.AddDays(-3).Ticks;
                Assert.Equal(5, Common.CalculateNextTimeTotalSeconds(2 * 3600));

                RegistryHelper.LastAutoChangedTime = DateTime.Now.Ticks;
                // A change made now with a two-day step should fire at midnight two days on. The
                // range allows for the time that passes between the two clock reads.
                var expected = (DateTime.Now.Date.AddDays(2) - DateTime.Now).TotalSeconds;
                Assert.InRange(Common.CalculateNextTimeTotalSeconds(2 * 24 * 3600), expected - 60, expected + 1);
            }
            finally
            {
                RegistryHelper.LastAutoChangedTime = old;
            }
        }
    }
}
