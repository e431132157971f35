/*
 * Registers four record types with a shared document database and stores each one through its own
 * method. The constructor configures every type before any instance method can run, so each write
 * goes to an already configured type. Each Update method passes its record straight to CreateAsync
 * and returns when that finishes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        private readonly DocumentDatabase _documentDatabase;
        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
            // Each type gets the default configuration from DocumentConfiguration.Create, once per
            // instance of this class.
            _documentDatabase.Configure<LastActiveTagController>(
                DocumentConfiguration.Create<LastActiveTagController>());
            _documentDatabase.Configure<LastTimerDurations>(
                DocumentConfiguration.Create<LastTimerDurations>());
            _documentDatabase.Configure<LastPomodoroTag>(
                DocumentConfiguration.Create<LastPomodoroTag>());
            _documentDatabase.Configure<LastStopwatchTag>(
                DocumentConfiguration.Create<LastStopwatchTag>());
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController,
            CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation resume without the caller's
            // synchronization context. The other three Update methods follow the same pattern.
            await _documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag,
            CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag,
            CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations,
            CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }
    }
}
