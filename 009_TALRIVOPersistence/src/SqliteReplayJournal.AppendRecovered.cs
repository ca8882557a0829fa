/*
 * Merges recovered market-data events for one instrument into an existing replay recording file,
 * rewriting its whole event table inside one SQLite transaction. Files that lack replay_info but
 * carry archive_schema_info go to the legacy archive path instead. Stored rows are read,
 * optionally stripped of the target instrument, and used to reject incoming duplicates. Retained
 * times may then shift earlier and a definition checkpoint may be added. Every row is re-sorted,
 * renumbered from 1 and written back, and the AUTOINCREMENT counter is reset to match. The call
 * holds _writer from before it opens the file until it returns or throws.
 */
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;
/// <summary>
/// Journal di replay append-only abbinato 1:1 a una registrazione. Implementa anche il
/// playback per intervalli di capture reali e l'archive append-only referenziato dal
/// catalog SQLite.
/// </summary>
public sealed partial class SqliteReplayJournal : IReplayArchive, ICommittedMarketSource, IPrimedCommittedMarketSource, IReplayRecordingAppender
{
    /// <summary>
    /// Returns how many incoming events were written, how many were skipped as duplicates, and
    /// whether a definition row was added. Only the target's quote, bar, trade-print and depth
    /// events are taken from events; anything else in the list is ignored rather than rejected.
    /// </summary>
    public async Task<ReplayRecordingAppendResult> AppendRecoveredAsync(
        string recordingPath,
        ReplayInstrument definition,
        IReadOnlyList<ReplayEvent> events,
        bool replaceExistingInstrumentData = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(recordingPath);
        ArgumentNullException.ThrowIfNull(definition);
        ArgumentNullException.ThrowIfNull(events);
        // The wait happens before any file access, and the matching Release is in the finally
        // block, so _writer is released even when the file checks or a query throw.
        await _writer.WaitAsync(cancellationToken);
        try
        {
            var requestedPath = Path.GetFullPath(recordingPath);
            if (!File.Exists(requestedPath)) throw new FileNotFoundException("The selected replay recording no longer exists.", requestedPath);
            // Pooling is off, so disposing this connection at the end of the call closes the
            // underlying connection rather than returning it to a pool.
            await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = requestedPath,
                Pooling = false
            }.ToString());
            await connection.OpenAsync(cancellationToken);
            using (var pragma = connection.CreateCommand())
            {
                // busy_timeout makes SQLite retry for up to 5000 ms when another connection holds
                // a lock, instead of failing at once.
                pragma.CommandText = "PRAGMA busy_timeout=5000; PRAGMA journal_mode=WAL;";
                await pragma.ExecuteNonQueryAsync(cancellationToken);
            }
            using (var metadataProbe = connection.CreateCommand())
            {
                // A zero count or a null scalar means the current-format metadata table is
                // missing, so the file is checked for the older archive schema before giving up.
                metadataProbe.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='replay_info'";
                if ((long)(await metadataProbe.ExecuteScalarAsync(cancellationToken) ?? 0L) <= 0L)
                {
                    metadataProbe.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='archive_schema_info'";
                    if ((long)(await metadataProbe.ExecuteScalarAsync(cancellationToken) ?? 0L) <= 0L)
                        throw new InvalidDataException("The selected file is not a v4 replay journal or earlier v4 market archive.");
                    // The legacy path receives the connection that is already open; no transaction
                    // has been started at this point.
                    return await AppendRecoveredToLegacyArchiveAsync(connection, definition, events, replaceExistingInstrumentData, cancellationToken).ConfigureAwait(false);
                }
            }
            // Disposing this transaction without reaching CommitAsync rolls it back, so any
            // exception below leaves the file's rows unchanged.
            await using var tx = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken);
            await EnsureIdentityAsync(connection, tx, cancellationToken);
            var existing = new List<(ReplayEvent Event, DateTimeOffset StoredAtUtc, long OldSequence)>();
            var targetHasNonEvent = false;
            using (var read = connection.CreateCommand())
            {
                read.Transaction = tx;
                // All rows are loaded into memory in stored order, because the table is deleted
                // and rewritten further down.
                read.CommandText = "SELECT sequence, available_utc, payload FROM replay_events ORDER BY sequence";
                await using var reader = await read.ExecuteReaderAsync(cancellationToken);
                while (await reader.ReadAsync(cancellationToken))
                {
                    var oldSequence = reader.GetInt64(0);
                    var storedAt = DateTimeOffset.Parse(
                        reader.GetString(1),
                        CultureInfo.InvariantCulture).ToUniversalTime();
                    var payload = reader.GetString(2);
                    // A payload over 4,000,000 UTF-8 bytes aborts the whole append before
                    // deserialization.
                    if (Encoding.UTF8.GetByteCount(payload) > 4_000_000)
                        throw new InvalidDataException("Recording event exceeds the supported size.");
                    var item = JsonSerializer.Deserialize<ReplayEvent>(payload) ?? throw new InvalidDataException("Invalid recording event.");
                    // Only rows carrying a definition for the target count here. With
                    // replaceExistingInstrumentData those rows are removed, so they do not count.
                    if (!replaceExistingInstrumentData && item.Definition?.Instrument.StableKey.Equals(definition.Instrument.StableKey, StringComparison.OrdinalIgnoreCase) == true)
                        targetHasNonEvent = true;
                    // The stored available_utc value, parsed culture-invariantly and converted to
                    // UTC, overrides the availability carried in the JSON payload. It is also kept
                    // separately as StoredAtUtc for the later shift.
                    existing.Add((item with { AvailableAtUtc = storedAt }, storedAt, oldSequence));
                }
            }
            var targetKey = definition.Instrument.StableKey;
            // With replacement, rows whose definition key or instrument key matches the target,
            // compared case-insensitively, are dropped; otherwise every stored row is kept.
            List<(ReplayEvent Event, DateTimeOffset StoredAtUtc, long OldSequence)> retained = replaceExistingInstrumentData
                ? existing.Where(entry =>
                    !string.Equals(entry.Event.Definition?.Instrument.StableKey, targetKey, StringComparison.OrdinalIgnoreCase) &&
                    !string.Equals(entry.Event.InstrumentKey, targetKey, StringComparison.OrdinalIgnoreCase)).ToList()
                : existing.ToList();
            // Instrument definition rows are left out of the key set, so only market events take
            // part in duplicate detection.
            var retainedIds = retained
                .Where(entry => entry.Event.Kind != ReplayEventKind.Instrument)
                .Select(entry => RecoveryEventKey(entry.Event))
                .ToHashSet(StringComparer.Ordinal);
            // Sorting by recovery availability, then kind, market timestamp and incoming sequence
            // fixes which copy of a duplicate wins and the order in which recovery sequences are
            // assigned.
            var incoming = events
                .Where(item => string.Equals(item.Definition?.Instrument.StableKey, targetKey, StringComparison.OrdinalIgnoreCase) || string.Equals(item.InstrumentKey, targetKey, StringComparison.OrdinalIgnoreCase))
                .Where(item => item.Kind is ReplayEventKind.Quote or ReplayEventKind.RealtimeBar or ReplayEventKind.HistoricalRealtimeBar or ReplayEventKind.HistoricalBar or ReplayEventKind.TradePrint or ReplayEventKind.MarketDepth)
                .Select(item => (Event: item, StoredAtUtc: RecoveryAvailability(item)))
                .OrderBy(item => item.StoredAtUtc)
                .ThenBy(item => item.Event.Kind)
                .ThenBy(item => MarketTimestamp(item.Event))
                .ThenBy(item => item.Event.Sequence)
                .ToArray();
            var inserted = 0; var duplicates = 0;
            var recovery = new List<(ReplayEvent Event, DateTimeOffset StoredAtUtc, long OldSequence)>();
            foreach (var item in incoming) {
                cancellationToken.ThrowIfCancellationRequested();
                // Add also inserts the key, so a repeat inside events itself counts as a duplicate
                // after its first occurrence. Example: with 3 incoming items and none skipped, the
                // sequences are long.MaxValue-3, -2 and -1; a skip leaves a gap but never reaches
                // long.MaxValue.
                if (!retainedIds.Add(RecoveryEventKey(item.Event))) { duplicates++; continue; }
                // Recovered items get ascending sequences just below long.MaxValue, so they sort
                // after every stored sequence on ties and keep their incoming order among themselves.
                recovery.Add((item.Event with { AvailableAtUtc = item.StoredAtUtc.ToUniversalTime() }, item.StoredAtUtc.ToUniversalTime(), long.MaxValue - incoming.Length + recovery.Count));
                inserted++;
            }
            if (recovery.Count > 0) {
                var incomingBase = recovery.Min(item => item.StoredAtUtc);
                // requiredStart is the earlier of incomingBase and the earliest retained row
                // carrying a target definition, so it never exceeds incomingBase.
                var requiredStart = retained.Where(entry => string.Equals(entry.Event.Definition?.Instrument.StableKey, targetKey, StringComparison.OrdinalIgnoreCase)).Select(entry => entry.StoredAtUtc).Append(incomingBase).Min();
                // Preserve true-time phase without collapsing an old target onto recovery's
                // start or dragging newer retained history into the recovered instrument.
                var offset = TimeSpan.FromTicks(requiredStart.UtcTicks - incomingBase.UtcTicks);
                retained = retained.Select(entry => (
                    entry.Event with { AvailableAtUtc = entry.StoredAtUtc.Add(offset) },
                    entry.StoredAtUtc.Add(offset), entry.OldSequence)).ToList();
            }
            // Persist one metadata checkpoint when the journal holds no definition for the
            // target, with a true time no later than the events it precedes.
            var metadataAdded = false;
            if (!targetHasNonEvent) {
                // Uses the earliest recovered time, else the earliest retained time (already
                // shifted), else the current clock when both lists are empty.
                var metadataAvailability = recovery.Count > 0 ? recovery.Min(item => item.StoredAtUtc) : retained.Count > 0 ? retained.Min(item => item.StoredAtUtc) : DateTimeOffset.UtcNow;
                retained.Add((new ReplayEvent {
                    AvailableAtUtc = metadataAvailability,
                    Kind = ReplayEventKind.Instrument,
                    InstrumentKey = targetKey,
                    Definition = definition
                }, metadataAvailability, long.MinValue));
                metadataAdded = true;
            }
            // Final order is ordering time, then kind rank, then market timestamp, then old
            // sequence. The long.MinValue sequence puts an added metadata checkpoint ahead of
            // ties, and recovered items, numbered up toward long.MaxValue, follow retained ones at
            // the same instant.
            var ordered = retained.Concat(recovery).OrderBy(ReplayOrderingTime).ThenBy(item => ReplayKindRank(item.Event.Kind)).ThenBy(item => MarketTimestamp(item.Event)).ThenBy(item => item.OldSequence).ToArray();
            // Clearing and then reinserting inside the same transaction lets every row get a
            // fresh, dense sequence.
            await using (var clear = connection.CreateCommand()) { clear.Transaction = tx; clear.CommandText = "DELETE FROM replay_events"; await clear.ExecuteNonQueryAsync(cancellationToken); }
            long sequence = 0;
            // Sequences restart at 1 and follow the sorted order; each event's Sequence and
            // AvailableAtUtc are overwritten with its new position and its ordering time before
            // insertion.
            foreach (var entry in ordered) { cancellationToken.ThrowIfCancellationRequested(); await InsertWithSequenceAsync(connection, tx, ++sequence, entry.Event with { Sequence = sequence, AvailableAtUtc = entry.StoredAtUtc }, cancellationToken); }
            // Align the AUTOINCREMENT counter with the rewritten sequence numbers.
            await using (var reset = connection.CreateCommand())
            {
                reset.Transaction = tx;
                // sequence holds the last number written, so the next AUTOINCREMENT insert
                // continues right after the rewritten rows.
                reset.CommandText = "DELETE FROM sqlite_sequence WHERE name='replay_events'; INSERT INTO sqlite_sequence(name,seq) VALUES('replay_events',$sequence);";
                reset.Parameters.AddWithValue("$sequence", sequence);
                await reset.ExecuteNonQueryAsync(cancellationToken);
            }
            // The rewritten table becomes visible only here, and the result is built only after
            // the commit succeeds.
            await tx.CommitAsync(cancellationToken);
            return new ReplayRecordingAppendResult(inserted, duplicates, metadataAdded);
        }
        finally { _writer.Release(); }
    }
}
