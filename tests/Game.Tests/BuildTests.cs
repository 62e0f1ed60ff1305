/*
 * Checks that a UTC time written by TsToString and wrapped in backslash-escaped quotes is parsed
 * by parseIso back to the same UTC value.
 */
using System;
using SyleRex.TG.Tools;
using Xunit;

namespace Game.Tests
{
    using Assert = Xunit.Assert;

    public class TimeUtilsTests
    {
        [Fact]
        public void IsoTimestampReadsBackAsUtc()
        {
            var t = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            Assert.Equal(t, TimeUtils.parseIso("\\\"" + TimeUtils.TsToString(t) + "\\\""));
        }
    }
}
