/*
 * Turns background-scanning schedule settings into scheduler entries for the ScheduleProvider
 * base. The provider starts with no schedules. Assigning ScheduleSettings builds zero or one
 * TaskSchedule from the settings and passes them to SetSchedules. Each entry is tagged with
 * SchedulerTaskId, which is read while that sequence is enumerated, so set the id before assigning
 * settings.
 */
using System;
using System.Collections.Generic;
using Configuration.SecurityForExchange.Antivirus;
using Configuration.SecurityForExchange.Scheduling.Subsets;
using Enterprise.Common;
using Enterprise.Common.Scheduling;
using Enterprise.Scheduling.Configuration;
using JetBrains.Annotations;

namespace BusinessRules.Antivirus.BackgroundScanning
{
	public sealed class BackgroundScanningScheduleProvider : ScheduleProvider
	{
		public IVsapiBackgroundScanningScheduleSettings ScheduleSettings
		{
			get
			{
				// The settings object is not stored, only the schedules derived from it, so there
				// is nothing to return.
				throw new NotSupportedException();
			}
			set
			{
				SetSchedules(GetSchedules(value));
			}
		}

		[NotNull]
		public string SchedulerTaskId { private get; set; }

		public BackgroundScanningScheduleProvider(ICurrentTimeProvider currentTimeProvider)
			: base(currentTimeProvider, new TaskSchedule[0])
		{
		}

		private IEnumerable<TaskSchedule> GetSchedules([CanBeNull] IVsapiBackgroundScanningScheduleSettings schedule)
		{
			// A None type yields nothing, so SetSchedules receives an empty sequence and the task
			// is left unscheduled.
			if (schedule.Type != BackgroundScanningScheduleType.None)
			{
				yield return new TaskSchedule(CreateTaskSchedule(schedule), SchedulerTaskId);
			}
		}

		private Enterprise.Common.Scheduling.NextTimeCalculators.INextTimeCalculator CreateTaskSchedule(IVsapiBackgroundScanningScheduleSettings schedule)
		{
			// Each type passes only its own sub-settings to the base calculator factory. None
			// never gets here because GetSchedules filters it out, so the default arm is reached
			// only by an unlisted value.
			return schedule.Type switch
			{
				BackgroundScanningScheduleType.EveryDay => CreateNextTimeCalculator(schedule.EveryDaySchedule),
				BackgroundScanningScheduleType.SelectedDays => CreateNextTimeCalculator(schedule.SelectedDaysSchedule),
				BackgroundScanningScheduleType.Monthly => CreateNextTimeCalculator(schedule.MonthlySchedule),
				_ => throw new InvalidEnumValueException(schedule.Type),
			};
		}
	}
}
