using System;
using BusinessRules.Antivirus.VersionProcessor;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    public class VersionCalculatorTests
    {
        [Fact]
        public void Version_counts_hours_since_2013_and_is_1_without_a_later_date()
        {
            Assert.Equal(1u, VersionCalculator.CalculateVersion(null));
            Assert.Equal(1u, VersionCalculator.CalculateVersion(new DateTime(2012, 6, 1, 0, 0, 0, DateTimeKind.Utc)));
            Assert.Equal(24u, VersionCalculator.CalculateVersion(new DateTime(2013, 1, 2, 0, 0, 0, DateTimeKind.Utc)));
            // 65535 hours after the base date wraps round to 0.
            Assert.Equal(0u, VersionCalculator.CalculateVersion(new DateTime(2013, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(65535)));
        }

        [Fact]
        public void Version_rejects_a_date_that_is_not_utc()
        {
            Assert.ThrowsAny<Exception>(() => VersionCalculator.CalculateVersion(new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Local)));
        }
    }
}
