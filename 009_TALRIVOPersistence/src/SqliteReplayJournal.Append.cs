/*
 * Appends market-data records to date-partitioned SQLite files and then publishes the committed
 * events to live subscribers. The batch is first converted into replay events whose timestamps
 * never go backwards, then grouped by UTC day, with one file and one transaction per day.
 * Subscribers see a day's events only after that day's transaction commits. Known instrument
 * definitions are refreshed from what was written. Any failure ends every subscription before the
 * exception is rethrown.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>Persists already-resolved instrument observations.</summary>
public sealed partial class SqliteReplayJournal : IReplayArchive,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource,
    IReplayRecordingAppender
{
    public async Task AppendAsync(
        IReadOnlyList<MarketDataArchiveRecord> records,
        CancellationToken cancellationToken)
    {
        // An empty batch returns before taking the writer lock, so it does not fail even after the
        // writer has been closed.
        if (records.Count == 0) return;
        // The semaphore serialises appends, so the shared watermark, definitions and capture
        // segments are changed by one writer at a time.
        await _writer.WaitAsync(cancellationToken);
        try
        {
            if (_captureSealed)
                throw new InvalidOperationException("The recording writer has been closed.");
            bool hasSubscribers;
            // Taken once under the subscription lock, so the whole batch is written either with or
            // without subscriber-facing results.
            lock (_subscriptionsGate) hasSubscribers = _subscriptions.Count > 0;
            Directory.CreateDirectory(_directory);
            // ToArray forces the clamp to run once, in input order, before grouping. For example,
            // records at 10:00 then 09:59 both become 10:00. Because the times never decrease, the
            // groups come out in date order.
            var events = records.Select(record =>
            {
                var item = record.ToReplayEvent();
                _lastAvailableUtc = item.AvailableAtUtc > _lastAvailableUtc
                    ? item.AvailableAtUtc.ToUniversalTime()
                    : _lastAvailableUtc;
                return item with { AvailableAtUtc = _lastAvailableUtc };
            }).ToArray();
            var partitions = events.GroupBy(item => DateOnly.FromDateTime(item.AvailableAtUtc.UtcDateTime));
            foreach (var partition in partitions)
            {
                // Persist and publish only this date bucket. A later partition is visible
                // only after this transaction has committed (no output before archive).
                var inserted = new List<ReplayEvent>();
                string path = Path.Combine(_directory, $"{partition.Key:yyyy-MM-dd}.sqlite");
                // Pooling is off, so disposing the connection at the end of each partition closes
                // the file.
                var builder = new SqliteConnectionStringBuilder { DataSource = path, Pooling = false };
                await using var connection = new SqliteConnection(builder.ToString());
                await connection.OpenAsync(cancellationToken);
                using (var migrate = connection.CreateCommand())
                {
                    // Creates the schema only when it is missing. The version row is written as 2
                    // only if the table is empty, so an existing file keeps its stored version.
                    migrate.CommandText = """
                        PRAGMA busy_timeout=5000;
                        PRAGMA journal_mode=WAL;
                        CREATE TABLE IF NOT EXISTS replay_info (version INTEGER NOT NULL);
                        INSERT INTO replay_info SELECT 2 WHERE NOT EXISTS (SELECT 1 FROM replay_info);
                        CREATE TABLE IF NOT EXISTS replay_events (
                            sequence INTEGER PRIMARY KEY AUTOINCREMENT,
                            available_utc TEXT NOT NULL,
                            payload TEXT NOT NULL);
                        """;
                    await migrate.ExecuteNonQueryAsync(cancellationToken);
                }

                using (var versionCommand = connection.CreateCommand())
                {
                    versionCommand.CommandText = "SELECT version FROM replay_info";
                    int version = Convert.ToInt32(await versionCommand.ExecuteScalarAsync(cancellationToken), CultureInfo.InvariantCulture);
                    // Files marked with versions 1 through 5 can be appended to. Any other version
                    // aborts before a transaction starts.
                    if (version is not (1 or 2 or 3 or 4 or 5))
                        throw new InvalidDataException("Unsupported replay recording version.");
                }
                await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken);
                // One identity per file (never a stream-wide preread).
                await EnsureIdentityAsync(connection, transaction, cancellationToken);
                using var insert = connection.CreateCommand();
                insert.Transaction = transaction;
                // The last insert is the current path's open boundary and the next
                // transaction's watermark source. A missing stored tail uses the
                // partition's first timestamp, never the current live clock.
                insert.CommandText = "SELECT available_utc FROM replay_events ORDER BY sequence DESC LIMIT 1";
                object? stored = await insert.ExecuteScalarAsync(cancellationToken);
                // This is null when the file has no events yet, which marks a new day file.
                string? tailText = (string?)stored;
                DateTimeOffset tail = tailText is null
                    ? partition.First().AvailableAtUtc
                    : DateTimeOffset.Parse(tailText, CultureInfo.InvariantCulture);
                CaptureSegment segment = await BeginCaptureSegmentAsync(
                    path, connection, transaction, tail, hasSubscribers, inserted, cancellationToken);
                // Carry the most recent identity for an instrument that observes
                // without redefining it inside this partition.
                if (tailText is null)
                    foreach (TALRIVO.Domain.ReplayInstrument definition in _definitions.Values.OrderBy(
                        static item => item.Instrument.StableKey, StringComparer.Ordinal))
                    {
                        // Only a new day file gets this seeding. Every known definition is
                        // written, in ordinal key order and at the partition's first time, so the
                        // file can be read on its own.
                        ReplayEvent? event_ = await InsertAsync(connection, transaction, new ReplayEvent
                        {
                            AvailableAtUtc = tail, Kind = ReplayEventKind.Instrument,
                            InstrumentKey = definition.Instrument.StableKey, Definition = definition,
                        }, hasSubscribers, cancellationToken);
                        if (event_ is not null) inserted.Add(event_);
                    }
                foreach (ReplayEvent item in partition)
                {
                    // The tail keeps times non-decreasing within the file, even when this file's
                    // stored last time is later than the batch.
                    tail = item.AvailableAtUtc > tail ? item.AvailableAtUtc : tail;
                    ReplayEvent? event_ = await InsertAsync(connection, transaction,
                        item with { AvailableAtUtc = tail }, hasSubscribers, cancellationToken);
                    if (event_ is not null) inserted.Add(event_);
                }
                // Nothing is published or cached until the commit succeeds. A failure here goes to
                // the catch block and leaves subscribers unaware of this day's events.
                await transaction.CommitAsync(cancellationToken);
                // Keep the live segment for the next batch in this protected path.
                if (segment is not null) _captureSegments.Add(path, segment);
                // The loop runs over a snapshot, so a subscriber can be removed during it. Once
                // Publish returns false, that subscriber gets none of the remaining events.
                lock (_subscriptionsGate)
                    foreach (Subscription subscriber in _subscriptions.ToArray())
                        foreach (ReplayEvent? item in inserted)
                            if (!subscriber.Publish(new CommittedMarketEvent(
                                Path.GetFullPath(path), item!)))
                            {
                                _subscriptions.Remove(subscriber);
                                break;
                            }
                // Definitions are updated only from events that were actually inserted, so later
                // new day files are seeded with the latest committed identity.
                foreach (var item in inserted.Where(static item => item.Definition is not null))
                    _definitions[item.InstrumentKey] = item.Definition!;
                _lastAvailableUtc = tail > _lastAvailableUtc ? tail : _lastAvailableUtc;
            }
        }
        catch (Exception exception)
        {
            // Every subscriber is failed and removed, because its stream would now be missing
            // events. Newly added subscribers must start again.
            lock (_subscriptionsGate)
            {
                foreach (Subscription subscriber in _subscriptions)
                    subscriber.Fail(new InvalidDataException(
                        "Market recording failed; the observation stream is incomplete and must be restarted.", exception));
                _subscriptions.Clear();
            }
            throw;
        }
        finally
        {
            // Runs on success and on failure, so a failed append does not block later calls.
            _writer.Release();
        }
    }
}
