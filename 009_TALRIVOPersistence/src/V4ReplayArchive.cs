/*
 * Opens a SQLite replay file and routes it by which info table it contains: replay, trading and
 * portfolio recordings go to their own readers, and older v4 market archives are handled here. For
 * a v4 archive, each table and instrument key (and bar size, for historical bars) becomes its own
 * row stream from the daily store. A priority queue merges these streams by estimated availability
 * time, numbers every event and inserts an instrument definition before the first event of each
 * known instrument. A fingerprint of the file and its -wal companion is stored in the descriptor
 * at inspection and compared again during reading, so a file that changes in between is rejected.
 */
using System.Collections.Concurrent;
using System.Data.Common;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices.Marshalling;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// The optional instrument list is used only to emit definition events, keyed case-insensitively by
/// stable key; two entries with the same key make ToDictionary throw once estimated reading starts.
/// </summary>
public sealed class V4ReplayArchive(IReadOnlyList<ReplayInstrument>? knownInstruments = null) : IReplayArchive
{
    /// <summary>
    /// The scan order of these tables fixes the stream indexes, and those indexes break ties
    /// between events at the same tick.
    /// </summary>
    private static readonly string[] Tables =
    [
        "quote_ticks", "realtime_bars", "historical_bars",
        "daily_bars", "trade_prints", "market_depth_snapshots"
    ];

    /// <summary>
    /// The journal instance receives the path per call through InspectAsync and ReadAsync, so the
    /// empty constructor path is not used by this class.
    /// </summary>
    private readonly SqliteReplayJournal _journal = new("", false);
    private readonly TradingReplayArchive _trading = new();
    private readonly PortfolioReplayArchive _portfolio = new();

    /// <summary>
    /// Probes sqlite_master in a fixed order (replay_info, trading_info, portfolio_info) and hands
    /// off to the first match, so a file with several of these tables goes to the earliest one.
    /// Only if none match is archive_schema_info required.
    /// </summary>
    public async Task<ReplayArchiveDescriptor> InspectAsync(string path, CancellationToken cancellationToken = default)
    {
        // Pooling is off so that no pooled connection keeps the file open after this probe is
        // disposed.
        await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = Path.GetFullPath(path), Mode = SqliteOpenMode.ReadOnly, Pooling = false
        }.ToString());
        await connection.OpenAsync(cancellationToken);
        await using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='replay_info'";
            // COUNT(*) comes back from SQLite as a 64-bit integer, hence the cast to long.
            if ((long)await command.ExecuteScalarAsync(cancellationToken) > 0)
                return await _journal.InspectAsync(path, cancellationToken);
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='trading_info'";
            if ((long)await command.ExecuteScalarAsync(cancellationToken) > 0)
                return await _trading.InspectAsync(path, cancellationToken);
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='portfolio_info'";
            if ((long)await command.ExecuteScalarAsync(cancellationToken) > 0)
                return await _portfolio.InspectAsync(path, cancellationToken);
            command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='archive_schema_info'";
            if ((long)await command.ExecuteScalarAsync(cancellationToken) == 0)
                throw new InvalidDataException("Select an DorneRa v4 market archive, portfolio journal or replay recording.");
        }
        // Taken before the full scan and compared after it, so any change in size or write time of
        // the file or its WAL during inspection aborts the inspection.
        var fingerprint = Fingerprint(path);
        DateTimeOffset? start = null;
        DateTimeOffset? end = null;
        var count = 0L;
        // The merge yields events in ascending ticks, so the first item gives the start and the
        // last gives the end. The count includes the inserted instrument definition events.
        await foreach (var item in ReadEstimatedAsync(path, cancellationToken))
        {
            start ??= item.AvailableAtUtc;
            end = item.AvailableAtUtc;
            count++;
        }
        if (start is null) throw new InvalidDataException("This archive contains no market events.");
        if (fingerprint != Fingerprint(path))
            throw new IOException("Archive changed during inspection. Open a closed recording or a stable copy.");
        // SourceFingerprint is carried in the descriptor so that ReadAsync can detect a file that
        // changed after it was opened.
        return new ReplayArchiveDescriptor(Path.GetFullPath(path), start.Value, end.Value, count, count, false,
            "Earlier v4 archive: reception order and backfill arrival times were not recorded. Playback uses estimated availability; backtest results require explicit acceptance of this limitation.")
        { SourceFingerprint = fingerprint };
    }

    public async IAsyncEnumerable<ReplayEvent> ReadAsync(
        ReplayArchiveDescriptor archive,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The check runs before the first event and again after the last one. The second check
        // runs only if the caller enumerates to the end, because breaking out early never reaches
        // it.
        CheckStableSource(archive);
        var events = archive.Kind == ReplayRecordingKind.Trading ? _trading.ReadAsync(archive, cancellationToken)
            : archive.Kind == ReplayRecordingKind.Portfolio ? _portfolio.ReadAsync(archive, cancellationToken)
            : archive.HasReceptionOrder ? _journal.ReadAsync(archive, cancellationToken)
            : ReadEstimatedAsync(archive.Path, cancellationToken);
        await foreach (var item in events) yield return item;
        CheckStableSource(archive);
    }

    private static void CheckStableSource(ReplayArchiveDescriptor archive)
    {
        // Descriptors with reception order skip the check entirely; for the others, any difference
        // in either file's length or write ticks throws.
        if (!archive.HasReceptionOrder && archive.SourceFingerprint != Fingerprint(archive.Path))
            throw new IOException("Archive changed since it was opened. Reopen a stable copy before continuing this study.");
    }

    /// <summary>
    /// Produces "length:ticks" for the file and for its -wal file, or "missing" for a file that is
    /// absent. For example, a 4096-byte archive with no WAL gives "4096:&lt;ticks&gt;|missing".
    /// </summary>
    private static string Fingerprint(string path) => string.Join("|", new[] { path, path + "-wal" }.Select(file =>
    {
        var info = new FileInfo(file);
        return info.Exists ? $"{info.Length}:{info.LastWriteTimeUtc.Ticks}" : "missing";
    }));

    private async IAsyncEnumerable<ReplayEvent> ReadEstimatedAsync(
        string path,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var knownByKey = (knownInstruments ?? []).ToDictionary(item => item.Instrument.StableKey,
            StringComparer.OrdinalIgnoreCase);
        var source = DailySqliteMarketDataArchiveStore.ReadFile(path);
        var streams = new List<IAsyncEnumerator<ReplayEvent>>();
        // The priority is (ticks, stream index), so events at the same tick come out by table
        // order and then by instrument key order, which keeps the output deterministic. Each
        // stream has at most one entry queued at a time.
        var pending = new PriorityQueue<(int Stream, ReplayEvent Event), (long Ticks, int Stream)>();
        await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path, Mode = SqliteOpenMode.ReadOnly, Pooling = false
        }.ToString());
        await connection.OpenAsync(cancellationToken);
        try
        {
            foreach (var table in Tables)
            {
                using var check = connection.CreateCommand();
                check.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=$table";
                check.Parameters.AddWithValue("$table", table);
                // Tables absent from this archive are skipped rather than treated as errors.
                if ((long)await check.ExecuteScalarAsync(cancellationToken) == 0) continue;
                using var keys = connection.CreateCommand();
                // Historical bars are split by bar size as well, because each size adds a
                // different availability offset. The table name interpolated below always comes
                // from the fixed Tables array.
                keys.CommandText = table == "historical_bars"
                    ? "SELECT DISTINCT instrument_key, bar_size FROM historical_bars ORDER BY instrument_key, bar_size"
                    : $"SELECT DISTINCT instrument_key FROM {table} ORDER BY instrument_key";
                await using var reader = await keys.ExecuteReaderAsync(cancellationToken);
                while (await reader.ReadAsync(cancellationToken))
                {
                    var key = reader.GetString(0);
                    var stream = ReadStream(source, table, key,
                        table == "historical_bars" ? reader.GetString(1) : null, cancellationToken)
                        .GetAsyncEnumerator(cancellationToken);
                    var streamIndex = streams.Count;
                    streams.Add(stream);
                    // Empty streams are still kept in the list so that the finally block disposes
                    // them.
                    if (await stream.MoveNextAsync())
                        pending.Enqueue((streamIndex, stream.Current),
                            (stream.Current.AvailableAtUtc.UtcTicks, streamIndex));
                }
            }

            // A definition event is emitted once per key (ignoring case), directly before that
            // key's first event and with the same time. Keys without a known instrument get no
            // definition, but they are still marked as seen.
            var emittedDefinitions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var sequence = 0L;
            while (pending.TryDequeue(out var item, out _))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (emittedDefinitions.Add(item.Event.InstrumentKey)
                    && knownByKey.TryGetValue(item.Event.InstrumentKey, out var instrument))
                    yield return new ReplayEvent
                    {
                        Sequence = ++sequence,
                        AvailableAtUtc = item.Event.AvailableAtUtc,
                        Kind = ReplayEventKind.Instrument,
                        InstrumentKey = item.Event.InstrumentKey,
                        Definition = instrument
                    };
                // The source sequence is replaced, so numbering runs 1, 2, 3 … across definitions
                // and market events alike.
                yield return item.Event with { Sequence = ++sequence };
                var next = streams[item.Stream];
                // Only the stream that was just consumed is advanced. This merge is ordered only
                // if each stream yields non-decreasing availability times.
                if (await next.MoveNextAsync())
                    pending.Enqueue((item.Stream, next.Current), (next.Current.AvailableAtUtc.UtcTicks, item.Stream));
            }
        }
        finally
        {
            // Runs on completion, on cancellation and when the consumer stops early, so every
            // stream enumerator opened above is disposed.
            foreach (var stream in streams)
                await stream.DisposeAsync();
        }
    }

    private static async IAsyncEnumerable<ReplayEvent> ReadStream(
        DailySqliteMarketDataArchiveStore store, string table, string key, string? barSize,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The same fixed date is passed to every store reader, with null for the two bounds that
        // follow the key.
        var day = new DateOnly(2000, 1, 1);
        switch (table)
        {
            // Quotes, trade prints and depth snapshots count as available at their own timestamps.
            case "quote_ticks":
                await foreach (var quote in store.ReadQuotesAsync(day, key, null, null, cancellationToken))
                    yield return MarketDataArchiveRecord.FromQuote(quote).ToReplayEvent() with
                    {
                        AvailableAtUtc = quote.TimestampUtc
                    };
                break;
            // Realtime bars become available five seconds after their timestamp; for example, a
            // bar stamped 14:30:00 becomes available at 14:30:05.
            case "realtime_bars":
                await foreach (var bar in store.ReadRealtimeBarsAsync(day, key, null, null, cancellationToken))
                    yield return MarketDataArchiveRecord.FromRealtimeBar(bar).ToReplayEvent() with
                    {
                        AvailableAtUtc = bar.TimestampUtc.AddSeconds(5)
                    };
                break;
            // barSize is never null here because ReadEstimatedAsync always passes it for this
            // table. A "1 min" bar stamped 14:30 becomes available at 14:31.
            case "historical_bars":
                await foreach (var bar in store.ReadHistoricalBarsAsync(day, key, barSize!, null, null, cancellationToken))
                    yield return MarketDataArchiveRecord.FromHistoricalBar(bar).ToReplayEvent() with
                    {
                        AvailableAtUtc = bar.TimestampUtc.Add(BarDuration(bar.BarSize))
                    };
                break;
            // A daily bar for day D becomes available at 00:00 UTC on day D+1.
            case "daily_bars":
                await foreach (var bar in store.ReadDailyBarsAsync(day, key, null, null, cancellationToken))
                    yield return MarketDataArchiveRecord.FromDailyBar(bar).ToReplayEvent() with
                    {
                        AvailableAtUtc = new DateTimeOffset(bar.Date.AddDays(1).ToDateTime(TimeOnly.MinValue), TimeSpan.Zero)
                    };
                break;
            case "trade_prints":
                await foreach (var trade in store.ReadTradePrintsAsync(day, key, null, null, cancellationToken))
                    yield return MarketDataArchiveRecord.FromTradePrint(trade).ToReplayEvent() with
                    {
                        AvailableAtUtc = trade.TimestampUtc
                    };
                break;
            case "market_depth_snapshots":
                await foreach (var depth in store.ReadMarketDepthAsync(day, key, null, null, cancellationToken))
                    yield return MarketDataArchiveRecord.FromMarketDepth(depth).ToReplayEvent() with
                    {
                        AvailableAtUtc = depth.TimestampUtc
                    };
                break;
        }
    }

    /// <summary>
    /// Expects exactly "amount unit", with a positive amount parsed using the invariant culture,
    /// and matches units ignoring case. For example, "30 secs" gives 30 s and "1.5 hours" gives 90
    /// min, while "0 mins" and "1 min extra" are rejected as unknown and "1 W" as unsupported.
    /// </summary>
    private static TimeSpan BarDuration(string value)
    {
        var parts = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2
            || !double.TryParse(parts[0], NumberStyles.Number, CultureInfo.InvariantCulture, out var amount)
            || amount <= 0)
            throw new InvalidDataException("Unknown historical interval: " + value);
        return parts[1].ToLowerInvariant() switch
        {
            "s" or "sec" or "secs" => TimeSpan.FromSeconds(amount),
            "min" or "mins" => TimeSpan.FromMinutes(amount),
            "hour" or "hours" => TimeSpan.FromHours(amount),
            "day" or "days" => TimeSpan.FromDays(amount),
            _ => throw new InvalidDataException("Unsupported historical interval: " + value)
        };
    }
}
