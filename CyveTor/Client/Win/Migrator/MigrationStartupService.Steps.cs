/*
 * Copies data from a source database reader into target stores, in steps of one migration startup
 * service. MigrateTimelinesAsync runs five timeline steps in a fixed sequence. The statistics and
 * timesheet steps each read a whole array from sourceDatabaseReader synchronously, then await one
 * target write per item. CompleteMigrationAsync reads four single objects and saves each one that
 * is not null. Every await uses ConfigureAwait(false), so continuations may resume on a
 * thread-pool thread rather than the caller's context.
 */
using Oblatix.ManicTime.Shared.StartupServices;
using CyveTor.Client.Win.Migrator.Commands.Migrate;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Target.Statistics;
using Shared.Storage.Timesheets;
using System.Threading;
using System.Threading.Tasks;

internal partial class MigrationStartupService
	: IStartupService
{
	/// <summary>
	/// Runs the timeline migration steps one after another.
	/// </summary>
	/// <param name="migrationInfo">Source and target pair.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	private async Task MigrateTimelinesAsync
	(
		MigrationInfo migrationInfo,
		CancellationToken cancellationToken
	)
	{
		// Each step is awaited before the next starts, so the order is activities, tags, groups,
		// entries, then settings; an exception in any step stops the steps after it.
		await MigrateActivitiesAsync
		(
			migrationInfo,
			cancellationToken
		)
		.ConfigureAwait(continueOnCapturedContext: false);
		await MigrateTagsAsync
		(
			cancellationToken
		)
		.ConfigureAwait(continueOnCapturedContext: false);
		await MigrateGroupsAsync
		(
			cancellationToken
		)
		.ConfigureAwait(continueOnCapturedContext: false);
		// Only this step and the activities step receive migrationInfo; the others take just the
		// token.
		await MigrateTimelineEntriesAsync
		(
			migrationInfo,
			cancellationToken
		)
		.ConfigureAwait(continueOnCapturedContext: false);
		await MigrateTimelineSettingsAsync
		(
			cancellationToken
		)
		.ConfigureAwait(continueOnCapturedContext: false);
	}
	/// <summary>
	/// Copies the statistics groups to the target.
	/// </summary>
	/// <param name="cancellationToken">Cancellation token.</param>
	private async Task MigrateStatisticsAsync
	(
		CancellationToken cancellationToken
	)
	{
		// The using block disposes the object from DisposableFactory.Create when the step ends,
		// including when a read or write throws.
		using (DisposableFactory.Create(StringResources.Get(14408), null))
		{
			Logger.Info(LogMessage.Create(StringResources.Get(14521)));
			// The whole source set is loaded before any write; an empty array leaves the loop with
			// nothing to add.
			StatisticsGroupDto[] statisticsGroups =
				sourceDatabaseReader.ReadStatisticsGroups
				(
					cancellationToken
				);
			for (int groupIndex = 0; groupIndex < statisticsGroups.Length; groupIndex++)
			{
				StatisticsGroupDto statisticsGroup = statisticsGroups[groupIndex];
				// Groups are added one at a time in source order; a failing add skips the
				// remaining groups.
				await statisticsDatabase.AddStatisticsGroupAsync
				(
					statisticsGroup,
					cancellationToken
				)
				.ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}
	/// <summary>
	/// Copies the timesheets to the target.
	/// </summary>
	/// <param name="migrationInfo">Source and target pair.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	private async Task MigrateTimesheetsAsync
	(
		MigrationInfo migrationInfo,
		CancellationToken cancellationToken
	)
	{
		// Same pattern as the statistics step, but the read is scoped by migrationInfo.
		using (DisposableFactory.Create(StringResources.Get(14497), null))
		{
			Logger.Info(LogMessage.Create(StringResources.Get(14483)));
			Timesheet[] timesheets =
				sourceDatabaseReader.ReadTimesheets
				(
					migrationInfo,
					cancellationToken
				);
			for (int timesheetIndex = 0; timesheetIndex < timesheets.Length; timesheetIndex++)
			{
				Timesheet timesheet = timesheets[timesheetIndex];
				// Each timesheet is awaited before the next, so at most one add is pending at a
				// time.
				await timesheetDatabase.AddTimesheetAsync
				(
					timesheet,
					cancellationToken
				)
				.ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}
	/// <summary>
	/// Copies the last active tag controller and the last clock states.
	/// </summary>
	/// <param name="cancellationToken">Cancellation token.</param>
	private async Task CompleteMigrationAsync
	(
		CancellationToken cancellationToken
	)
	{
		using (DisposableFactory.Create(StringResources.Get(14587), null))
		{
			Logger.Info(LogMessage.Create(StringResources.Get(14572)));
			LastActiveTagController lastActiveTagController =
				sourceDatabaseReader.ReadLastActiveTagController
				(
					cancellationToken
				);
			// A null result means the source has no such state; the save is skipped and the
			// remaining three items are still handled.
			if (lastActiveTagController != null)
			{
				await lastActiveTagDatabase.SaveLastActiveTagControllerAsync
				(
					lastActiveTagController,
					cancellationToken
				)
				.ConfigureAwait(continueOnCapturedContext: false);
			}
			// The four read-and-save pairs are independent; each runs whether or not the earlier
			// ones found data.
			LastStopwatchTag lastStopwatchTag =
				sourceDatabaseReader.ReadLastStopwatchTag
				(
					cancellationToken
				);
			if (lastStopwatchTag != null)
			{
				await lastActiveTagDatabase.SaveLastStopwatchTagAsync
				(
					lastStopwatchTag,
					cancellationToken
				)
				.ConfigureAwait(continueOnCapturedContext: false);
			}
			LastTimerDurations lastTimerDurations =
				sourceDatabaseReader.ReadLastTimerDurations
				(
					cancellationToken
				);
			if (lastTimerDurations != null)
			{
				await lastActiveTagDatabase.SaveLastTimerDurationsAsync
				(
					lastTimerDurations,
					cancellationToken
				)
				.ConfigureAwait(continueOnCapturedContext: false);
			}
			LastPomodoroTag lastPomodoroTag =
				sourceDatabaseReader.ReadLastPomodoroTag
				(
					cancellationToken
				);
			// For example, if only the pomodoro tag is present, this is the only save that runs.
			if (lastPomodoroTag != null)
			{
				await lastActiveTagDatabase.SaveLastPomodoroTagAsync
				(
					lastPomodoroTag,
					cancellationToken
				)
				.ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}
}
