/*
 * Snapshots the daily SQLite market-history files on or after a start date and registers a live
 * subscription, both within one hold of the `_writer` semaphore. Each file whose name parses as a
 * date is opened read-only. Its schema version is checked, and its event sequences must run from 1
 * to the event count. Each non-empty file becomes a part of the boundary returned with the new
 * subscription.
 */
using System.Globalization;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public sealed partial class SqliteReplayJournal : IReplayArchive, ICommittedMarketSource, IPrimedCommittedMarketSource, IReplayRecordingAppender
{
    private async Task<IPrimedCommittedMarketSubscription> SubscribePrimedCoreAsync(
        DateOnly fromUtcDate,
        int capacity,
        CancellationToken token)
    {
        // Capacity must lie in 1 to 100,000 inclusive.
        if (capacity < 1 || capacity > 100_000) throw new ArgumentOutOfRangeException(nameof(capacity));
        // The semaphore is released in `finally`, including when validation, cancellation or the
        // stopped-producer check throws.
        await _writer.WaitAsync(token).ConfigureAwait(false);
        try
        {
            var parts = new List<CommittedMarketHistoryPart>();
            if (Directory.Exists(_directory))
                foreach (var file in Directory.GetFiles(_directory, "*.sqlite").Order(StringComparer.Ordinal))
                {
                    token.ThrowIfCancellationRequested();
                    // Files not named exactly `yyyy-MM-dd` are skipped, and so are dates before
                    // `fromUtcDate`; ordinal ordering of such names matches date order.
                    if (!DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) || date < fromUtcDate)
                        continue;
                    await using var connection = await OpenReadOnlyAsync(file, token).ConfigureAwait(false);
                    using var transaction = connection.BeginTransaction(deferred: true);
                    using var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    command.CommandText = "SELECT version FROM replay_info";
                    var version = Convert.ToInt32(await command.ExecuteScalarAsync(token).ConfigureAwait(false), CultureInfo.InvariantCulture);
                    if (version is < 1 or > 5) throw new InvalidDataException("Unsupported market history schema.");
                    command.CommandText = "SELECT COUNT(*),COALESCE(MAX(sequence),0),COALESCE(MIN(sequence),0) FROM replay_events";
                    await using var reader = await command.ExecuteReaderAsync(token).ConfigureAwait(false);
                    await reader.ReadAsync(token).ConfigureAwait(false);
                    var count = reader.GetInt64(0); var maximum = reader.GetInt64(1);
                    // A file with no events contributes no part.
                    if (count == 0) continue;
                    // Count 3 with max 3 and min 1 passes; count 3 with max 4 throws.
                    if (maximum != count || reader.GetInt64(2) != 1) throw new InvalidDataException("The selected market history has missing source sequences.");
                    parts.Add(new(Path.GetFullPath(file), count, maximum));
                }
            var boundary = new CommittedMarketHistoryBoundary(fromUtcDate, parts.ToArray());
            var subscription = new Subscription(this, capacity);
            lock (_subscriptionsGate)
            {
                // Registration is refused once streams are completed, so no subscription is added
                // after shutdown.
                if (_streamsCompleted) throw new InvalidOperationException("The committed market producer has stopped.");
                _subscriptions.Add(subscription);
            }
            return new PrimedSubscription(this, subscription, boundary);
        }
        finally { _writer.Release(); }
    }
}

/// <summary>
/// Record equality compares all six values.
/// </summary>
public sealed record StrategyObservationPrefix(string Path, string HeaderJson, long Count, string Hash, string TerminalJson, string TerminalHash);
