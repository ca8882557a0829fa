/*
 * Validates and fingerprints a SQLite replay recording up to a chosen sequence, and copies
 * recovered events into the older per-table archive layout. ScanPrefixAsync reads the events in
 * sequence order. It feeds every sequence, timestamp and payload into one SHA-256 hash and
 * collects the time range, event count, capture summary and trading-session dates. The identity
 * helpers check the single-row replay_identity table, or create it when upgrading version 1–3
 * files to version 4. AppendRecoveredToLegacyArchiveAsync loads the keys already stored for one
 * instrument, then inserts only unseen bars, quotes, trades and depth snapshots inside one
 * transaction.
 */
using System.Buffers.Binary;
using System.Data;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed partial class SqliteReplayJournal : IReplayArchive, ICommittedMarketSource, IPrimedCommittedMarketSource, IReplayRecordingAppender
{
    /// <summary>
    /// Reads the recording inside the caller's transaction, so the version check, the identity
    /// read, the main pass and the optional second date pass all see the same data. Returns the
    /// earliest and latest available_utc, the row count, an uppercase hex fingerprint, the
    /// identity, the capture summary and the sorted distinct market dates.
    /// </summary>
    private static async Task<(DateTimeOffset Start, DateTimeOffset End, long Count, string Fingerprint,
            string Identity, RecordingCaptureSummary Capture, IReadOnlyList<DateOnly> MarketDates)>
        ScanPrefixAsync(SqliteConnection connection, SqliteTransaction transaction, long last, CancellationToken token)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT version FROM replay_info";
        // Only versions 1 to 5 are accepted; any other value, including a missing row read as 0,
        // is rejected before any events are read.
        int version = Convert.ToInt32(await command.ExecuteScalarAsync(token), CultureInfo.InvariantCulture);
        if (version is not (1 or 2 or 3 or 4 or 5))
            throw new InvalidDataException("Unsupported replay recording version.");

        // Files older than version 4 have no replay_identity table, so identity stays null for
        // them.
        string? identity = version >= 4 ? await ReadIdentityAsync(connection, transaction, token) : null;
        // length(CAST(payload AS BLOB)) gives the payload size in bytes, so oversized rows can be
        // rejected before the text is hashed or parsed.
        command.CommandText = """
            SELECT sequence, available_utc, length(CAST(payload AS BLOB)), payload FROM replay_events
            WHERE sequence <= $end ORDER BY sequence
            """;
        command.Parameters.AddWithValue("$end", last);
        // The hash starts with a fixed label, then takes each row's sequence number, timestamp
        // text and payload text in sequence order, so any change to one of them changes the
        // fingerprint.
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        hash.AppendData(Encoding.UTF8.GetBytes("DorneRa-market-prefix-v1"));
        // An 8-byte scratch buffer, reused for every sequence number and length prefix written to
        // the hash.
        byte[] number = new byte[8];
        DateTimeOffset? start = null, end = null;
        long count = 0;
        var capture = new RecordingCaptureTracker();

        var marketDates = new HashSet<DateOnly>();
        // Holds the latest contract definition per instrument key, case-insensitively; a later
        // definition for the same key replaces the earlier one.
        var definitions = new Dictionary<string, ResolvedInstrument>(StringComparer.OrdinalIgnoreCase);
        // Records which instrument keys have produced a market bar so far; a definition that
        // arrives after one of them sets reindexDates.
        var seenBarKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        bool reindexDates = false;
        await using (var reader = await command.ExecuteReaderAsync(token))
            while (await reader.ReadAsync(token))
            {
                token.ThrowIfCancellationRequested();
                // Payloads above 4,000,000 bytes abort the whole scan rather than being skipped.
                if (reader.GetInt64(2) > 4_000_000)
                    throw new InvalidDataException("Recording event exceeds the supported size.");
                string availableValue = reader.GetString(1);
                DateTimeOffset availableUtc = DateTimeOffset.Parse(availableValue, CultureInfo.InvariantCulture);
                // Rows are ordered by sequence, not time, so start and end are the minimum and
                // maximum timestamps rather than the first and last rows.
                if (start is null || availableUtc < start.Value) start = availableUtc;
                if (end is null || availableUtc > end.Value) end = availableUtc;
                // Each row goes into the hash as the 8-byte little-endian sequence, then the
                // length-prefixed raw timestamp text, then the length-prefixed payload. The text
                // is hashed exactly as stored, so two spellings of the same instant give different
                // fingerprints.
                BinaryPrimitives.WriteInt64LittleEndian(number, reader.GetInt64(0));
                hash.AppendData(number);
                string payload = reader.GetString(3);
                AppendPart(availableValue, hash, number);
                AppendPart(payload, hash, number);
                count++;
                // From version 5, sequences must run 1, 2, 3… with no gaps. With stored sequences
                // 1, 2, 4, the third row has count 3 but sequence 4, so the scan throws.
                if (version >= 5 && reader.GetInt64(0) != count)
                    throw new InvalidDataException("The recording prefix has missing source sequences.");

                var item = JsonSerializer.Deserialize<ReplayEvent>(payload)
                    ?? throw new InvalidDataException("Invalid recording event.");
                if (version >= 5)
                {
                    // Version 5 files are fully tracked: an undefined Kind value is rejected, and
                    // each event updates the capture statistics.
                    if (!Enum.IsDefined(item.Kind))
                        throw new InvalidDataException("Unknown recording event type.");
                    capture.Observe(item);
                }
                else
                {
                    // Older versions are only counted as untracked events, so their summary cannot
                    // describe capture quality per event kind.
                    capture.ObserveUntrackedEvent();
                }
                if (item.Definition is not null)
                {
                    string definitionKey = item.Definition.Instrument.StableKey;
                    // Bars already seen for this key had their dates taken from the UTC calendar
                    // fallback, so a second pass is needed once all definitions are known.
                    if (seenBarKeys.Contains(definitionKey)) reindexDates = true;
                    definitions[definitionKey] = item.Definition.Instrument;
                }
                if (MarketBarTimestamp(item) is not null)
                    seenBarKeys.Add(MarketBarKey(item));
                // Dates are added as rows are read, using only the definitions seen so far; the
                // reindex pass corrects this when needed.
                AddMarketDate(item, definitions, marketDates);
            }
        if (count == 0)
            throw new InvalidDataException("This recording contains no events within the selected prefix.");

        // Definitions are contextual events and may appear after the first
        // bar. Reindex exact visit dates once all contract definitions have
        // been seen.
        if (reindexDates)
        {
            // The second pass discards the first pass's dates and re-reads the same prefix. This
            // time the final definitions apply to every bar, including bars recorded before their
            // definition.
            marketDates.Clear();
            using var dateCommand = connection.CreateCommand();
            dateCommand.Transaction = transaction;
            dateCommand.CommandText = """
                SELECT payload FROM replay_events WHERE sequence <= $end ORDER BY sequence
                """;
            dateCommand.Parameters.AddWithValue("$end", last);
            await using var dateReader = await dateCommand.ExecuteReaderAsync(token);
            while (await dateReader.ReadAsync(token))
            {
                token.ThrowIfCancellationRequested();
                var item = JsonSerializer.Deserialize<ReplayEvent>(dateReader.GetString(0))
                    ?? throw new InvalidDataException("Invalid recording event.");
                AddMarketDate(item, definitions, marketDates);
            }
        }
        // The fingerprint is the SHA-256 digest as uppercase hex, and the dates come back sorted
        // ascending with duplicates removed by the set.
        return (start!.Value, end!.Value, count, Convert.ToHexString(hash.GetHashAndReset()), identity!,
            capture.Summary, marketDates.Order().ToArray());
    }
    /// <summary>
    /// Each part is hashed with its UTF-8 length first, so neighbouring parts cannot run together.
    /// </summary>
    private static void AppendPart(string value, IncrementalHash hash, byte[] number)
    {
        var bytes = Encoding.UTF8.GetBytes(value);
        // Example: "abc" is hashed as the 8 bytes 03 00 00 00 00 00 00 00, followed by the three
        // UTF-8 bytes of the text.
        BinaryPrimitives.WriteInt64LittleEndian(number, bytes.Length);
        hash.AppendData(number);
        hash.AppendData(bytes);
    }

    /// <summary>
    /// Adds a date only for events that count as market bars. A bar whose instrument has a known
    /// definition gets its trading-session date from MarketSessionResolver. Otherwise it falls back
    /// to the UTC calendar date, so a bar at 23:30 UTC counts for that UTC day.
    /// </summary>
    private static void AddMarketDate(
        ReplayEvent item, IReadOnlyDictionary<string, ResolvedInstrument> definitions,
        ISet<DateOnly> marketDates)
    {
        DateTimeOffset? eventTime = MarketBarTimestamp(item);
        if (eventTime is null) return;
        if (definitions.TryGetValue(MarketBarKey(item), out var definition))
            marketDates.Add(MarketSessionResolver.ResolveTradingSessionDate(
                definition, eventTime.Value));
        else
            marketDates.Add(DateOnly.FromDateTime(eventTime.Value.UtcDateTime));
    }

    /// <summary>
    /// Context events never count. Realtime and historical-realtime bars use their Bar timestamp.
    /// Historical bars count only when their bar size parses as five seconds. Every other kind, or
    /// a missing payload, gives null.
    /// </summary>
    private static DateTimeOffset? MarketBarTimestamp(ReplayEvent item)
    {
        return item.IsContext ? null : item.Kind switch
        {
            ReplayEventKind.RealtimeBar or ReplayEventKind.HistoricalRealtimeBar => item.Bar?.TimestampUtc,
            ReplayEventKind.HistoricalBar when item.HistoricalBar is not null &&
                    IsFiveSecondBar(item.HistoricalBar.BarSize) =>
                item.HistoricalBar.TimestampUtc,
            _ => null
        };
    }

    /// <summary>
    /// Prefers the event's own InstrumentKey, then the bar's key, then the historical bar's key. If
    /// none exists it returns an empty string, which then misses the definitions lookup and falls
    /// back to the UTC date.
    /// </summary>
    private static string MarketBarKey(ReplayEvent item)
        => !string.IsNullOrWhiteSpace(item.InstrumentKey) ? item.InstrumentKey :
            item.Bar?.InstrumentKey ?? item.HistoricalBar?.InstrumentKey ?? string.Empty;

    /// <summary>
    /// Needs exactly two space-separated parts: "5" or "5.0", then a unit starting with "sec" in
    /// any case. So "5 secs" and "5.0 Seconds" pass, while "10 secs", "5 mins" and "5" do not.
    /// </summary>
    private static bool IsFiveSecondBar(string barSize)
    {
        var parts = barSize.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 2 && parts[0] is "5" or "5.0" &&
            parts[1].StartsWith("sec", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Leaves version 4 and 5 files unchanged except for validating their identity. Version 1–3
    /// files get a new table holding one random GUID in 32-digit "N" form and are marked version 4.
    /// These writes are part of the caller's transaction, so they are kept only if that transaction
    /// commits.
    /// </summary>
    private static async Task EnsureIdentityAsync(SqliteConnection connection,
        SqliteTransaction transaction, CancellationToken token)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT version FROM replay_info";
        int version = Convert.ToInt32(await command.ExecuteScalarAsync(token), CultureInfo.InvariantCulture);
        if (version is (4 or 5))
        {
            await ReadIdentityAsync(connection, transaction, token);
            return;
        }
        if (version is not (1 or 2 or 3))
            throw new InvalidDataException("Unsupported replay recording version.");
        command.CommandText = """
            CREATE TABLE replay_identity (singleton INTEGER PRIMARY KEY CHECK(singleton=1), recording_id TEXT NOT NULL);
            INSERT INTO replay_identity(singleton,recording_id) VALUES(1,$id);
            UPDATE replay_info SET version=4;
            """;
        command.Parameters.AddWithValue("$id", Guid.NewGuid().ToString("N"));
        await command.ExecuteNonQueryAsync(token);
    }

    /// <summary>
    /// The table must hold exactly one row, with singleton 1 and a non-null, non-empty GUID in "N"
    /// format. A second row also fails. The result is "market/" followed by that GUID.
    /// </summary>
    private static async Task<string> ReadIdentityAsync(SqliteConnection connection,
        SqliteTransaction transaction, CancellationToken token)
    {
        try
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = "SELECT singleton,recording_id FROM replay_identity";
            await using var reader = await command.ExecuteReaderAsync(token);
            if (!await reader.ReadAsync(token) || reader.GetInt64(0) != 1 || reader.IsDBNull(1) ||
                    !Guid.TryParseExact(reader.GetString(1), "N", out var id) || id == Guid.Empty ||
                    await reader.ReadAsync(token))
                throw new InvalidDataException("Invalid persistent market recording identity.");
            return $"market/{id:N}";
        }
        catch (SqliteException exception)
        {
            // A SQLite error, such as the replay_identity table not existing, is reported as the
            // same kind of invalid-data failure as a malformed row.
            throw new InvalidDataException("Missing or invalid persistent market recording identity.", exception);
        }
    }

    /// <summary>
    /// Opens the file read-only with pooling disabled. If opening fails, the half-built connection
    /// is disposed before the exception is rethrown, so the caller only ever receives an open
    /// connection.
    /// </summary>
    private static async Task<SqliteConnection> OpenReadOnlyAsync(string path, CancellationToken cancellationToken)
    {
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = Path.GetFullPath(path), Mode = SqliteOpenMode.ReadOnly, Pooling = false
        }.ToString());
        try
        {
            await connection.OpenAsync(cancellationToken);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    /// <summary>
    /// Passes the arguments straight to SubscribePrimedCoreAsync; capacity defaults to 10,000.
    /// </summary>
    public Task<IPrimedCommittedMarketSubscription> SubscribeWithHistoryAsync(DateOnly fromUtcDate,
        int capacity = 10_000, CancellationToken token = default)
        => SubscribePrimedCoreAsync(fromUtcDate, capacity, token);

    /// <summary>
    /// Re-scans one captured history part up to its recorded last sequence. It fails if the number
    /// of events found differs from the count stored in the part. The scan's identity is used both
    /// as the merge identity and as the source recording id.
    /// </summary>
    private async Task<ReplayArchiveDescriptor> InspectHistoryPartAsync(
        CommittedMarketHistoryPart part, CancellationToken token)
    {
        await using var connection = await OpenReadOnlyAsync(part.RecordingPath, token);
        // A deferred transaction lets every read in the scan, including the possible second date
        // pass, run under the same read transaction.
        using var transaction = connection.BeginTransaction(deferred: true);
        var scan = await ScanPrefixAsync(connection, transaction, part.LastSequence, token);
        if (scan.Count != part.EventCount)
            throw new InvalidDataException("The captured market history was truncated.");
        return new ReplayArchiveDescriptor(
            part.RecordingPath, scan.Start, scan.End, scan.Count, part.LastSequence, true,
            "Complete captured history followed by this writer's future commits. " +
            scan.Capture.QualityMessage)
        {
            SourceFingerprint = scan.Fingerprint, MergeIdentity = scan.Identity, SourceRecordingId = scan.Identity,
            CaptureSummary = scan.Capture
        };
    }

    /// <summary>
    /// Only events whose InstrumentKey matches the definition's stable key case-insensitively, and
    /// whose kind is a bar, quote, trade or depth event, are considered. Each row is inserted only
    /// if its key is new, and the added and skipped counts are returned. An event of a listed kind
    /// whose payload is null counts as neither.
    /// </summary>
    private static async Task<ReplayRecordingAppendResult> AppendRecoveredToLegacyArchiveAsync(
        SqliteConnection connection, ReplayInstrument definition,
        IReadOnlyList<ReplayEvent> events, bool replaceExistingInstrumentData,
        CancellationToken cancellationToken)
    {
        var targetKey = definition.Instrument.StableKey;
        var transaction = (SqliteTransaction)await connection
            .BeginTransactionAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Because the delete runs in the same transaction before the keys are loaded,
            // replacement starts from empty key sets. Then only duplicates within the incoming
            // batch are skipped.
            if (replaceExistingInstrumentData)
                await DeleteLegacyInstrumentRowsAsync(
                    connection, transaction, targetKey, cancellationToken).ConfigureAwait(false);
            var barKeys = await LoadLegacyKeysAsync(connection, transaction,
                "SELECT timestamp_utc FROM realtime_bars WHERE instrument_key = $instrument_key",
                targetKey, cancellationToken).ConfigureAwait(false);
            var quoteKeys = await LoadLegacyQuoteKeysAsync(
                connection, transaction, targetKey, cancellationToken).ConfigureAwait(false);
            var tradeKeys = await LoadLegacyTradeKeysAsync(
                connection, transaction, targetKey, cancellationToken).ConfigureAwait(false);
            var depthKeys = await LoadLegacyKeysAsync(connection, transaction,
                "SELECT timestamp_utc FROM market_depth_snapshots WHERE instrument_key = $instrument_key",
                targetKey, cancellationToken).ConfigureAwait(false);
            int added = 0, skipped = 0;
            foreach (var item in events.Where(item =>
                item.InstrumentKey.Equals(targetKey, StringComparison.OrdinalIgnoreCase) &&
                item.Kind is ReplayEventKind.RealtimeBar or ReplayEventKind.HistoricalBar or
                    ReplayEventKind.Quote or ReplayEventKind.TradePrint or ReplayEventKind.MarketDepth))
            {
                cancellationToken.ThrowIfCancellationRequested();
                switch (item.Kind)
                {
                    // Historical bars that carry a Bar payload are stored in realtime_bars
                    // alongside realtime bars. They share that table's timestamp keys, so the two
                    // kinds deduplicate against each other.
                    case ReplayEventKind.RealtimeBar or ReplayEventKind.HistoricalBar
                        when item.Bar is not null:
                        var barKey = TimestampKey(item.Bar.TimestampUtc);
                        // HashSet.Add returns false for a key already stored or already inserted
                        // earlier in this batch, so repeated events within one call are skipped
                        // too.
                        if (!barKeys.Add(barKey)) { skipped++; break; }
                        await InsertLegacyBarAsync(connection, transaction, item.Bar,
                            cancellationToken).ConfigureAwait(false);
                        added++;
                        break;
                    case ReplayEventKind.Quote when item.Quote is not null:
                        var quoteKey = LegacyQuoteKey(item.Quote);
                        if (!quoteKeys.Add(quoteKey)) { skipped++; break; }
                        await InsertLegacyQuoteAsync(connection, transaction, item.Quote,
                            cancellationToken).ConfigureAwait(false);
                        added++;
                        break;
                    case ReplayEventKind.TradePrint when item.Trade is not null:
                        var tradeKey = LegacyTradeKey(item.Trade);
                        if (!tradeKeys.Add(tradeKey)) { skipped++; break; }
                        await InsertLegacyTradeAsync(connection, transaction, item.Trade,
                            cancellationToken).ConfigureAwait(false);
                        added++;
                        break;
                    case ReplayEventKind.MarketDepth when item.Depth is not null:
                        var depthKey = TimestampKey(item.Depth.TimestampUtc);
                        if (!depthKeys.Add(depthKey)) { skipped++; break; }
                        await InsertLegacyDepthAsync(connection, transaction, item.Depth,
                            cancellationToken).ConfigureAwait(false);
                        added++;
                        break;
                }
            }
            // Every insert and the optional delete become visible together only here.
            await transaction.CommitAsync(cancellationToken).ConfigureAwait(false);
            return new ReplayRecordingAppendResult(added, skipped, false);
        }
        // Nothing is committed until CommitAsync, so every failed or
        // cancelled snapshot append leaves the archive unchanged.
        finally
        {
            await transaction.DisposeAsync();
        }
    }

    private static async Task DeleteLegacyInstrumentRowsAsync(
        SqliteConnection connection, SqliteTransaction transaction, string instrumentKey,
        CancellationToken cancellationToken)
    {
        const string bars = "DELETE FROM realtime_bars WHERE instrument_key = $instrument_key";
        const string quotes = "DELETE FROM quote_ticks WHERE instrument_key = $instrument_key";
        const string trades = "DELETE FROM trade_prints WHERE instrument_key = $instrument_key";
        const string depthLevels = """
            DELETE FROM market_depth_levels WHERE snapshot_id IN (
                SELECT id FROM market_depth_snapshots WHERE instrument_key = $instrument_key)
            """;
        const string depth = "DELETE FROM market_depth_snapshots WHERE instrument_key = $instrument_key";
        // Depth levels are deleted first because they are found through their snapshots. Once the
        // snapshots are gone, the subquery would match nothing and the levels would remain.
        foreach (string commandText in new[] { depthLevels, depth, quotes, bars, trades })
        {
            using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = commandText;
            command.Parameters.AddWithValue("$instrument_key", instrumentKey);
            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Reads the first column of each row as text into an ordinal, case-sensitive set. The dedup
    /// check only matches when TimestampKey produces exactly the stored text.
    /// </summary>
    private static async Task<HashSet<string>> LoadLegacyKeysAsync(
        SqliteConnection connection, SqliteTransaction transaction, string commandText,
        string instrumentKey, CancellationToken cancellationToken)
    {
        var keys = new HashSet<string>(StringComparer.Ordinal);
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = commandText;
        command.Parameters.AddWithValue("$instrument_key", instrumentKey);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false)) keys.Add(reader.GetString(0));
        return keys;
    }

    /// <summary>
    /// Builds one combined key from all eight stored quote columns, with volume formatted as an
    /// invariant integer. A new quote is skipped only when LegacyQuoteKey yields the same combined
    /// string.
    /// </summary>
    private static async Task<HashSet<string>> LoadLegacyQuoteKeysAsync(
        SqliteConnection connection, SqliteTransaction transaction, string instrumentKey,
        CancellationToken cancellationToken)
    {
        const string commandText = """
            SELECT timestamp_utc, last, last_size, bid, ask, bid_size, ask_size, volume
            FROM quote_ticks
            WHERE instrument_key = $instrument_key
            """;
        var keys = new HashSet<string>(StringComparer.Ordinal);
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = commandText;
        command.Parameters.AddWithValue("$instrument_key", instrumentKey);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            keys.Add(LegacyKey(
                reader.GetString(0), reader.GetString(1), reader.GetString(2),
                reader.GetString(3), reader.GetString(4), reader.GetString(5),
                reader.GetString(6), reader.GetInt64(7).ToString(CultureInfo.InvariantCulture)));
        return keys;
    }

    /// <summary>
    /// Builds one combined key from the five stored trade columns, in the same way LegacyTradeKey
    /// must build it for new trades to match.
    /// </summary>
    private static async Task<HashSet<string>> LoadLegacyTradeKeysAsync(
        SqliteConnection connection, SqliteTransaction transaction, string instrumentKey,
        CancellationToken cancellationToken)
    {
        const string commandText = """
            SELECT timestamp_utc, price, size, exchange, special_conditions
            FROM trade_prints
            WHERE instrument_key = $instrument_key
            """;
        var keys = new HashSet<string>(StringComparer.Ordinal);
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = commandText;
        command.Parameters.AddWithValue("$instrument_key", instrumentKey);
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
            keys.Add(LegacyKey(
                reader.GetString(0), reader.GetString(1), reader.GetString(2),
                reader.GetString(3), reader.GetString(4)));
        return keys;
    }

    /// <summary>
    /// Writes one bar row in the current transaction. The timestamp uses TimestampText, the
    /// instrument key is trimmed, and price fields go through AddDecimal. Volume and trade count
    /// are bound as they are.
    /// </summary>
    private static async Task InsertLegacyBarAsync(
        SqliteConnection connection, SqliteTransaction transaction, RealtimeBarSnapshot bar,
        CancellationToken cancellationToken)
    {
        const string commandText = """
            INSERT INTO realtime_bars (
                timestamp_utc, instrument_key, open, high, low, close, wap, volume, trade_count)
            VALUES ($timestamp_utc, $instrument_key, $open, $high, $low, $close, $wap, $volume, $trade_count)
            """;
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = commandText;
        command.Parameters.AddWithValue("$timestamp_utc", TimestampText(bar.TimestampUtc));
        command.Parameters.AddWithValue("$instrument_key", bar.InstrumentKey.Trim());
        AddDecimal(command, "$open", bar.Open);
        AddDecimal(command, "$high", bar.High);
        AddDecimal(command, "$low", bar.Low);
        AddDecimal(command, "$close", bar.Close);
        AddDecimal(command, "$wap", bar.Wap);
        command.Parameters.AddWithValue("$volume", bar.Volume);
        command.Parameters.AddWithValue("$trade_count", bar.TradeCount);
        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }
}
