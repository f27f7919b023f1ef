/*
 * Maps an antivirus bases issue date to a version number: whole hours since BeginningOfTime,
 * modulo 65535. A missing date, or one not after that start, gives 1.
 */
using System;
using Enterprise.Common;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.VersionProcessor
{
	public static class VersionCalculator
	{
		private static readonly DateTime BeginningOfTime = new DateTime(2013, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);

		public static uint CalculateVersion(DateTime? baseIssueDate)
		{
			if (baseIssueDate == null)
			{
				return 1u;
			}
			// DateTime subtraction ignores Kind, so a local or unspecified date would shift the
			// result by its offset; Guard rejects it.
			Guard.CheckTrue(baseIssueDate.Value.Kind == DateTimeKind.Utc, "baseIssueDate is expected to have UTC kind.");
			if (baseIssueDate.Value <= BeginningOfTime)
			{
				return 1u;
			}
			// Example: a date 10 days 6 hours after BeginningOfTime gives 246 hours, so version
			// 246. Fractional hours are rounded by Convert.ToInt32, and a multiple of 65535 hours
			// gives 0.
			return (uint)(Convert.ToInt32((baseIssueDate.Value - BeginningOfTime).TotalHours) % 65535);
		}
	}
}
