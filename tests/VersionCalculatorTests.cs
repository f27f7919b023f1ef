/*
 * Tests that VersionCalculator.CalculateVersion turns an optional UTC date into hours since
 * 2013-01-01, returning 1 with no date or one not later than that, and rejects a date not marked
 * UTC.
 */
using System;
using System.Globalization;
using BusinessRules.Antivirus.VersionProcessor;
using Xunit;

namespace BusinessRules.Antivirus.Tests
{
    public class VersionCalculatorTests
    {
        [Theory]
        [InlineData(null, 1u)]
        [InlineData("2012-06-01T00:00:00Z", 1u)]
        [InlineData("2013-01-01T00:00:00Z", 1u)]
        [InlineData("2013-01-02T00:00:00Z", 24u)]
        // 65535 hours after the base date wraps round to 0.
        [InlineData("2020-06-23T15:00:00Z", 0u)]
        // The version a functional licence gives the bases of 2026-12-10 (the licence stand-in never is one).
        [InlineData("2026-12-10T00:00:00Z", 56649u)]
        public void Version_counts_hours_since_2013_and_is_1_without_a_later_date(string issueDate, uint version)
        {
            // AdjustToUniversal gives the parsed date Kind Utc, which CalculateVersion needs, as
            // the last test shows.
            var date = issueDate == null ? (DateTime?)null
                : DateTime.Parse(issueDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

            Assert.Equal(version, VersionCalculator.CalculateVersion(date));
        }

        [Fact]
        public void Version_rejects_a_date_that_is_not_utc()
        {
            // ThrowsAny passes on any exception type, so only the rejection is fixed, not its
            // kind.
            Assert.ThrowsAny<Exception>(() => VersionCalculator.CalculateVersion(new DateTime(2014, 1, 1, 0, 0, 0, DateTimeKind.Local)));
        }
    }
}
