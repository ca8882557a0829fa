/*
 * Closes every tracked capture segment by appending a Completed capture event to its SQLite
 * recording file, then hands each committed event to live subscribers. The closing method holds
 * the writer semaphore for the whole pass and gives each file its own connection and transaction.
 * It checks that the file's identity still matches before writing through InsertAsync, which
 * stores the serialized event and may return a sequenced copy for publishing.
 */
using System.Collections.Generic;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;
using System.Text;
using System.Text.Json;

namespace TALRIVO.Persistence;

public sealed partial class SqliteReplayJournal :
    IReplayArchive,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource,
    IReplayRecordingAppender
{
    public async Task CloseCaptureSegmentsAsync(CancellationToken token)
    {
        // When lifecycle tracking is off, nothing is sealed or written.
        if (!_trackCaptureLifecycle) return;
        await _writer.WaitAsync(token);
        try
        {
            // Set before the loop, so capture stays sealed even if a later segment throws.
            _captureSealed = true;
            var closedAt = DateTimeOffset.UtcNow;
            // A snapshot is iterated because entries are removed from the dictionary inside the
            // loop.
            foreach (var (path, capture) in _captureSegments.ToArray())
            {
                token.ThrowIfCancellationRequested();
                await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString());
                await connection.OpenAsync(token);
                await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(token);
                var identity = await ReadIdentityAsync(connection, transaction, token);
                // Throwing here leaves the transaction uncommitted, and the remaining segments
                // stay open.
                if (identity != capture.RecordingIdentity) throw new InvalidDataException("The recording file was replaced before capture closure.");
                using var command = connection.CreateCommand();
                command.Transaction = transaction;
                command.CommandText = "SELECT available_utc FROM replay_events ORDER BY sequence DESC LIMIT 1";
                var lastValue = (string?)await command.ExecuteScalarAsync(token) ?? throw new InvalidDataException("The active recording was emptied.");
                var lastTime = DateTimeOffset.Parse(lastValue, System.Globalization.CultureInfo.InvariantCulture);
                // The time is the later of now and the file's last event, then forced past the
                // journal-wide last time. For example, with a close at 10:00:05, a last event at
                // 10:00:07 and _lastAvailableUtc at 10:00:07, the result is 10:00:07 plus one
                // tick.
                var available = closedAt > lastTime ? closedAt : lastTime;
                if (available <= _lastAvailableUtc) available = _lastAvailableUtc.AddTicks(1);
                bool hasSubscriber;
                // With no subscribers, InsertAsync skips building a published copy unless the
                // event has a definition.
                lock (_subscriptionsGate) hasSubscriber = _subscriptions.Count > 0;
                var published = await InsertAsync(connection, transaction, new ReplayEvent
                {
                    AvailableAtUtc = available,
                    Kind = ReplayEventKind.Capture,
                    Capture = new RecordingCaptureEvent(capture.Id, RecordingCapturePhase.Completed, closedAt)
                }, hasSubscriber, token);
                await transaction.CommitAsync(token);
                // The segment is removed and the time advanced only after the commit succeeds.
                _captureSegments.Remove(path);
                _lastAvailableUtc = available;
                if (published is not null)
                {
                    lock (_subscriptionsGate)
                        foreach (var subscription in _subscriptions.ToArray())
                            if (!subscription.Publish(new CommittedMarketEvent(Path.GetFullPath(path), published)))
                                _subscriptions.Remove(subscription);
                }
            }
        }
        finally { _writer.Release(); }
    }

    private static async Task<ReplayEvent?> InsertAsync(SqliteConnection connection, SqliteTransaction transaction,
        ReplayEvent item, bool publish, CancellationToken cancellationToken)
    {
        const int maximumPayload = 4_000_000;
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "INSERT INTO replay_events(available_utc,payload) VALUES($time,$payload) RETURNING sequence";
        command.Parameters.AddWithValue("$time", item.AvailableAtUtc.ToUniversalTime().ToString("O", System.Globalization.CultureInfo.InvariantCulture));
        var payload = JsonSerializer.Serialize(item);
        // The limit counts UTF-8 bytes, not string characters.
        if (Encoding.UTF8.GetByteCount(payload) > maximumPayload)
            throw new InvalidDataException("Recording event exceeds the supported size.");
        command.Parameters.AddWithValue("$payload", payload);
        var value = (long)(await command.ExecuteScalarAsync(cancellationToken))!;
        // The copy is deserialized from the stored payload and stamped with the sequence from
        // RETURNING.
        return !publish && item.Definition is null ? null :
            JsonSerializer.Deserialize<ReplayEvent>(payload)! with { Sequence = value };
    }
}
