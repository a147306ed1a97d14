/*
 * Checks that SystemTime took its reference from the time server the module initializer starts,
 * staying within a second of DateTime.Now.
 */
using System;
using dalnoRio.Common;
using Xunit;

namespace dalnoRio.Tests
{
    public class SystemTimeTests
    {
        [Fact]
        public void TakesItsTimeFromTheTimeServer()
        {
            Assert.Equal(SystemTime.TimeRefType.AtomTime, SystemTime.TimeRef);
            Assert.InRange((SystemTime.CurrentTime - DateTime.Now).TotalSeconds, -1, 1);
        }
    }
}
