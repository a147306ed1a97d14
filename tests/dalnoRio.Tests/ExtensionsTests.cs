/*
 * Checks ToDiffTimeString: a sign is always written, minutes appear from one minute and hours from
 * one hour, and zero gets a minus sign.
 */
using System;
using dalnoRio.Common;
using Xunit;

namespace dalnoRio.Tests
{
    public class ExtensionsTests
    {
        [Theory]
        [InlineData(90.0, "+01:30.000")]
        [InlineData(-5.25, "-05.250")]
        [InlineData(-5400.5, "-01:30:00.500")]
        [InlineData(0.0, "-00.000")]
        public void ToDiffTimeStringKeepsSignAndPicksFormatBySize(double seconds, string expected)
        {
            Assert.Equal(expected, TimeSpan.FromSeconds(seconds).ToDiffTimeString());
        }
    }
}
