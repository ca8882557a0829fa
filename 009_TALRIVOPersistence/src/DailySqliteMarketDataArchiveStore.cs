/*
 * Archives broker market data twice. Each appended batch first goes to a replay journal in a
 * "market" subfolder, and its non-context, non-instrument records are then written into one SQLite
 * file per calendar day of the archive time zone, named yyyy-MM-dd.sqlite. The Append and Register
 * methods wrap their input as MarketDataArchiveRecord values and pass it to AppendBatchAsync,
 * which groups records by target file and writes each group in one transaction through the Insert
 * helpers. Readers map rows back with the Read helpers, and decimals, timestamps and instrument
 * keys are written and read through shared helpers so both sides agree. A store built by ReadFile
 * points every dated read at one file and refuses appends and live subscriptions.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed partial class DailySqliteMarketDataArchiveStore :
    IMarketDataArchiveStore,
    IMarketDataArchiveReader,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource
{
    /// <summary>
    /// Absolute once the constructor has run; the daily files sit directly in this folder.
    /// </summary>
    private readonly string _archiveRoot;
    /// <summary>
    /// Decides which calendar day, and so which daily file, a UTC timestamp belongs to.
    /// </summary>
    private readonly TimeZoneInfo _archiveTimeZone;
    /// <summary>
    /// Receives every appended record before any daily file does, and also backs the
    /// committed-stream subscriptions and the restored-bar reads.
    /// </summary>
    private readonly SqliteReplayJournal _replayJournal;
    /// <summary>
    /// Full path of the single file a ReadFile store reads. When it is set, appends and
    /// subscriptions throw and every market date maps to this file.
    /// </summary>
    private string? _readOnlyFile;

    public Task<ICommittedMarketSubscription> SubscribeCommittedAsync(
        int capacity = 10000,
        CancellationToken token = default)
    {
        // Only a store built by the constructor alone, not by ReadFile, hands out a live stream;
        // the journal owns the subscription and its buffer capacity.
        return _readOnlyFile is null
            ? _replayJournal.SubscribeCommittedAsync(capacity, token)
            : throw new InvalidOperationException("A read-only archive has no live committed stream.");
    }

    public Task<IPrimedCommittedMarketSubscription> SubscribeWithHistoryAsync(
        DateOnly fromUtcDate,
        int capacity = 10000,
        CancellationToken token = default)
    {
        // Same read-only rule as SubscribeCommittedAsync; the journal supplies the history from
        // the given UTC date onward before live items.
        return _readOnlyFile is null
            ? _replayJournal.SubscribeWithHistoryAsync(fromUtcDate, capacity, token)
            : throw new InvalidOperationException("A read-only archive has no live committed stream.");
    }

    internal bool TracksCaptureLifecycle => _replayJournal.TracksCaptureLifecycle;

    internal Task CompleteCaptureAsync()
    {
        // CancellationToken.None lets the journal finish closing its capture segments even when
        // the caller is already shutting down.
        return _replayJournal.CloseCaptureSegmentsAsync(CancellationToken.None);
    }

    internal void CompleteCommittedStreams(Exception failure)
    {
        // The given exception is passed on to the journal, which ends its committed streams with
        // it.
        _replayJournal.CompleteCommittedStreams(failure);
    }

    public static DailySqliteMarketDataArchiveStore ReadFile(string path)
    {
        // The file's folder becomes the archive root, so the journal is pointed at a "market"
        // folder beside the file. Lifecycle tracking is off and the default time zone applies.
        return new DailySqliteMarketDataArchiveStore(
            Path.GetDirectoryName(Path.GetFullPath(path))!,
            trackCaptureLifecycle: false)
        {
            // The object initializer runs after the constructor, so the read-only path is set only
            // once the normal fields exist.
            _readOnlyFile = Path.GetFullPath(path)
        };
    }

    public DailySqliteMarketDataArchiveStore(
        string archiveRoot,
        string? archiveTimeZoneId = null,
        bool trackCaptureLifecycle = false)
    {
        // A relative root is resolved against AppContext.BaseDirectory, not the process working
        // directory. For example, "archive" ends up under the application's base folder.
        _archiveRoot = Path.IsPathRooted(archiveRoot)
            ? archiveRoot
            : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, archiveRoot));
        // A null zone id falls back to WorkspaceTimeZone.DefaultId.
        _archiveTimeZone = WorkspaceTimeZone.Resolve(archiveTimeZoneId ?? WorkspaceTimeZone.DefaultId);
        // The replay journal lives in a "market" subfolder of the archive root, next to the daily
        // files, where the cloud journal and the replay records window look for it.
        _replayJournal = new SqliteReplayJournal(
            Path.Combine(_archiveRoot, "market"),
            trackCaptureLifecycle);
    }

    public ValueTask AppendMarketEventAsync(
        BrokerMarketEvent item,
        CancellationToken cancellationToken = default)
    {
        // Each single-item append becomes a one-element batch, so it takes the same path as
        // AppendBatchAsync: read-only check, journal first, then one transaction per daily file.
        return AppendBatchAsync([MarketDataArchiveRecord.FromMarketEvent(item)], cancellationToken);
    }

    public ValueTask AppendQuoteAsync(
        QuoteTick quote,
        CancellationToken cancellationToken = default)
    {
        return AppendBatchAsync([MarketDataArchiveRecord.FromQuote(quote)], cancellationToken);
    }

    public ValueTask AppendRuntimeContextAsync(
        InstrumentRuntimeState state,
        CancellationToken cancellationToken = default)
    {
        // Runtime context can turn into several records. If it yields none, AppendBatchAsync
        // returns before touching the journal.
        return AppendBatchAsync(MarketDataArchiveRecord.FromRuntimeContext(state).ToArray(), cancellationToken);
    }

    public ValueTask AppendRealtimeBarAsync(
        RealtimeBarSnapshot bar,
        CancellationToken cancellationToken = default)
    {
        return AppendBatchAsync([MarketDataArchiveRecord.FromRealtimeBar(bar)], cancellationToken);
    }

    public ValueTask AppendHistoricalRealtimeBarAsync(
        RealtimeBarSnapshot bar,
        CancellationToken cancellationToken = default)
    {
        // Historical realtime bars share the realtime_bars table and switch case with live bars.
        // Whichever bar reaches a given instrument and timestamp first stays there.
        return AppendBatchAsync([MarketDataArchiveRecord.FromHistoricalRealtimeBar(bar)], cancellationToken);
    }

    public ValueTask AppendHistoricalBarAsync(
        HistoricalBarSnapshot bar,
        CancellationToken cancellationToken = default)
    {
        return AppendBatchAsync([MarketDataArchiveRecord.FromHistoricalBar(bar)], cancellationToken);
    }

    public ValueTask AppendDailyBarAsync(
        DailyBarSnapshot bar,
        CancellationToken cancellationToken = default)
    {
        return AppendBatchAsync([MarketDataArchiveRecord.FromDailyBar(bar)], cancellationToken);
    }

    public ValueTask AppendTradePrintAsync(
        TradePrint trade,
        CancellationToken cancellationToken = default)
    {
        return AppendBatchAsync([MarketDataArchiveRecord.FromTradePrint(trade)], cancellationToken);
    }

    public ValueTask AppendMarketDepthAsync(
        MarketDepthSnapshot depth,
        CancellationToken cancellationToken = default)
    {
        return AppendBatchAsync([MarketDataArchiveRecord.FromMarketDepth(depth)], cancellationToken);
    }

    public ValueTask RegisterInstrumentAsync(
        ResolvedInstrument instrument,
        QuotePreferences preferences,
        CancellationToken cancellationToken = default,
        IReadOnlyList<BenchmarkRelation>? benchmarks = null,
        bool isSystemInstrument = false,
        ReplayRuntimeStatus? runtimeStatus = null)
    {
        // Instrument records are filtered out of the daily files by AppendBatchAsync, so this
        // registration reaches only the replay journal.
        return AppendBatchAsync([
            MarketDataArchiveRecord.FromInstrument(
                instrument,
                preferences,
                benchmarks,
                isSystemInstrument,
                runtimeStatus)
        ], cancellationToken);
    }

    /// <summary>
    /// Writes a batch to the journal, then splits the eligible records by daily file and writes
    /// each file's share inside its own transaction, committing after the last row.
    /// </summary>
    public async ValueTask AppendBatchAsync(
        IReadOnlyList<MarketDataArchiveRecord> records,
        CancellationToken cancellationToken = default)
    {
        // This check comes before the empty-batch check, so even an empty batch throws on a
        // read-only store.
        if (_readOnlyFile is not null)
        {
            throw new InvalidOperationException("This archive was opened for replay only.");
        }

        // An empty batch touches neither the journal nor the disk.
        if (records.Count == 0)
        {
            return;
        }

        // The journal is appended before any daily file. A failure here stops before any daily
        // write, and a later failure in a daily file does not take records back out of the
        // journal.
        await _replayJournal.AppendAsync(records, cancellationToken);
        // SQLite creates a missing database file but not its folder. CreateDirectory does nothing
        // when the folder already exists.
        Directory.CreateDirectory(_archiveRoot);

        // Context and instrument records are skipped. The rest are grouped by target path, so a
        // batch straddling midnight in the archive zone writes two files with two separate
        // transactions. Path keys compare without regard to case.
        foreach (var group in records
            .Where(static record => record is
            { IsContext: false, Kind: not MarketDataArchiveRecordKind.Instrument })
            .GroupBy(record => GetArchivePath(record.TimestampUtc), StringComparer.OrdinalIgnoreCase))
        {
            // With pooling off, disposing the connection releases the file, and each batch opens
            // the file afresh.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = group.Key,
                Pooling = false
            };
            await using var connection = new SqliteConnection(builder.ToString());
            await connection.OpenAsync(cancellationToken);
            // The schema check runs on every open, before the transaction starts, so a newly
            // created file has its tables before the first insert.
            await EnsureSchemaAsync(connection, cancellationToken);

            // Every row for this file commits together or not at all. If an exception leaves the
            // block before CommitAsync, disposing the uncommitted transaction rolls it back, while
            // files from earlier groups stay committed.
            await using var transaction = (SqliteTransaction)await connection
                .BeginTransactionAsync(cancellationToken);

            foreach (var record in group)
            {
                // Cancellation is checked before each record. Cancelling abandons the current
                // file's uncommitted rows but not the files already committed.
                cancellationToken.ThrowIfCancellationRequested();

                switch (record.Kind)
                {
                    case MarketDataArchiveRecordKind.Quote:
                        // The null-forgiving payload access relies on the record's Kind matching
                        // the payload it carries.
                        await InsertQuoteAsync(
                            connection,
                            transaction,
                            record.Quote!,
                            cancellationToken);
                        break;
                    case MarketDataArchiveRecordKind.RealtimeBar:
                    case MarketDataArchiveRecordKind.HistoricalRealtimeBar:
                        await InsertRealtimeBarAsync(
                            connection,
                            transaction,
                            record.RealtimeBar!,
                            cancellationToken);
                        break;
                    case MarketDataArchiveRecordKind.HistoricalBar:
                        await InsertHistoricalBarAsync(
                            connection,
                            transaction,
                            record.HistoricalBar!,
                            cancellationToken);
                        break;
                    case MarketDataArchiveRecordKind.DailyBar:
                        await InsertDailyBarAsync(
                            connection,
                            transaction,
                            record.DailyBar!,
                            cancellationToken);
                        break;
                    case MarketDataArchiveRecordKind.TradePrint:
                        await InsertTradePrintAsync(
                            connection,
                            transaction,
                            record.TradePrint!,
                            cancellationToken);
                        break;
                    case MarketDataArchiveRecordKind.MarketDepth:
                        await InsertMarketDepthAsync(
                            connection,
                            transaction,
                            record.MarketDepth!,
                            cancellationToken);
                        break;
                    // An unknown kind throws, and the file's open transaction is then abandoned
                    // uncommitted.
                    default:
                        throw new ArgumentOutOfRangeException(
                            nameof(record.Kind),
                            record.Kind,
                            "Unsupported archive record kind.");
                }
            }

            await transaction.CommitAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Converts the instant into the archive zone and names the file after that local date. For
    /// example, 03:00 UTC in a zone five hours behind UTC is 22:00 of the previous day, so the
    /// timestamp goes into the previous day's file.
    /// </summary>
    public string GetArchivePath(DateTimeOffset timestampUtc)
    {
        var archiveDate = TimeZoneInfo.ConvertTime(timestampUtc, _archiveTimeZone).Date;
        return Path.Combine(
            _archiveRoot,
            $"{DateOnly.FromDateTime(archiveDate):yyyy-MM-dd}.sqlite");
    }

    /// <summary>
    /// Adds one quote row through a plain INSERT with no conflict clause. Nullable fields become
    /// SQL NULL, and the column list and VALUES list must stay in the same order.
    /// </summary>
    private static async Task InsertQuoteAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        QuoteTick quote,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // language=sqlite
        command.CommandText = """
            INSERT INTO quote_ticks (
                timestamp_utc,
                instrument_key,
                last,
                last_size,
                bid,
                ask,
                bid_size,
                ask_size,
                previous_close,
                session_high,
                session_low,
                volume,
                open,
                low_13_week,
                high_13_week,
                low_26_week,
                high_26_week,
                low_52_week,
                high_52_week,
                average_volume,
                shortable,
                shortable_shares,
                halt_state, quote_components, last_trade_timestamp_utc, feed_state)
            VALUES (
                $timestamp_utc,
                $instrument_key,
                $last,
                $last_size,
                $bid,
                $ask,
                $bid_size,
                $ask_size,
                $previous_close,
                $session_high,
                $session_low,
                $volume,
                $open,
                $low_13_week,
                $high_13_week,
                $low_26_week,
                $high_26_week,
                $low_52_week,
                $high_52_week,
                $average_volume,
                $shortable,
                $shortable_shares,
                $halt_state, $quote_components, $last_trade_timestamp_utc, $feed_state);
            """;
        // The "O" round-trip text is the form ReadTimestamp parses back. Range filters compare
        // these strings, which orders them chronologically only while values share the same offset
        // and format.
        command.Parameters.AddWithValue(
            "$timestamp_utc",
            quote.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue(
            "$instrument_key",
            NormalizeInstrumentKey(quote.InstrumentKey));
        // Decimals are bound as invariant text rather than numbers, so SQLite does not turn them
        // into binary doubles and the exact digits survive; ReadDecimal parses them back.
        AddDecimal(command, "$last", quote.Last);
        AddDecimal(command, "$last_size", quote.LastSize);
        AddDecimal(command, "$bid", quote.Bid);
        AddDecimal(command, "$ask", quote.Ask);
        AddDecimal(command, "$bid_size", quote.BidSize);
        AddDecimal(command, "$ask_size", quote.AskSize);
        AddNullableDecimal(command, "$previous_close", quote.PreviousClose);
        AddNullableDecimal(command, "$session_high", quote.SessionHigh);
        AddNullableDecimal(command, "$session_low", quote.SessionLow);
        // Volume is bound as its numeric value, unlike the price fields.
        command.Parameters.AddWithValue("$volume", quote.Volume);
        AddNullableDecimal(command, "$open", quote.Open);
        AddNullableDecimal(command, "$low_13_week", quote.Low13Week);
        AddNullableDecimal(command, "$high_13_week", quote.High13Week);
        AddNullableDecimal(command, "$low_26_week", quote.Low26Week);
        AddNullableDecimal(command, "$high_26_week", quote.High26Week);
        AddNullableDecimal(command, "$low_52_week", quote.Low52Week);
        AddNullableDecimal(command, "$high_52_week", quote.High52Week);
        AddNullableLong(command, "$average_volume", quote.AverageVolume);
        // Shortable is a nullable decimal and is stored as text like the prices.
        AddNullableDecimal(command, "$shortable", quote.Shortable);
        AddNullableLong(command, "$shortable_shares", quote.ShortableShares);
        // Enum values are stored as their integers. Renumbering TradingHaltState would change how
        // rows already in older files read back.
        command.Parameters.AddWithValue("$halt_state", (int)quote.HaltState);
        // Components are stored as a JSON string made with default serializer options, or SQL NULL
        // when absent.
        command.Parameters.AddWithValue(
            "$quote_components",
            quote.Components is null
                ? DBNull.Value
                : JsonSerializer.Serialize(quote.Components));
        // The cast to object lets the null-coalescing expression mix a string with DBNull.
        command.Parameters.AddWithValue(
            "$last_trade_timestamp_utc",
            quote.LastTradeTimestampUtc?.ToString("O", CultureInfo.InvariantCulture) ?? (object)DBNull.Value);
        // A missing feed state becomes SQL NULL; otherwise its enum integer is stored.
        command.Parameters.AddWithValue(
            "$feed_state",
            quote.FeedState is null ? DBNull.Value : (int)quote.FeedState.Value);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Inserts a bar unless one already exists for the same instrument and timestamp, in which case
    /// the first bar is kept unchanged. The ON CONFLICT target requires a matching unique index or
    /// constraint in the schema, or SQLite rejects the statement.
    /// </summary>
    private static async Task InsertRealtimeBarAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        RealtimeBarSnapshot bar,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // language=sqlite
        command.CommandText = """
            INSERT INTO realtime_bars (
                timestamp_utc,
                instrument_key,
                open,
                high,
                low,
                close,
                wap,
                volume,
                trade_count)
            VALUES (
                $timestamp_utc,
                $instrument_key,
                $open,
                $high,
                $low,
                $close,
                $wap,
                $volume,
                $trade_count)
            ON CONFLICT(instrument_key, timestamp_utc) DO NOTHING;
            """;
        command.Parameters.AddWithValue(
            "$timestamp_utc",
            bar.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue(
            "$instrument_key",
            NormalizeInstrumentKey(bar.InstrumentKey));
        AddDecimal(command, "$open", bar.Open);
        AddDecimal(command, "$high", bar.High);
        AddDecimal(command, "$low", bar.Low);
        AddDecimal(command, "$close", bar.Close);
        AddDecimal(command, "$wap", bar.Wap);
        command.Parameters.AddWithValue("$volume", bar.Volume);
        command.Parameters.AddWithValue("$trade_count", bar.TradeCount);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Upserts a bar keyed on instrument, timestamp, bar size, what-to-show and trading-hours flag.
    /// A repeat with the same key overwrites the prices, volume and trade count, so the latest
    /// value wins.
    /// </summary>
    private static async Task InsertHistoricalBarAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        HistoricalBarSnapshot bar,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // language=sqlite
        command.CommandText = """
            INSERT INTO historical_bars (
                timestamp_utc,
                instrument_key,
                bar_size,
                what_to_show,
                use_regular_trading_hours,
                open,
                high,
                low,
                close,
                wap,
                volume,
                trade_count)
            VALUES (
                $timestamp_utc,
                $instrument_key,
                $bar_size,
                $what_to_show,
                $use_regular_trading_hours,
                $open,
                $high,
                $low,
                $close,
                $wap,
                $volume,
                $trade_count)
            ON CONFLICT(instrument_key, timestamp_utc, bar_size, what_to_show, use_regular_trading_hours) DO UPDATE SET
                open = excluded.open,
                high = excluded.high,
                low = excluded.low,
                close = excluded.close,
                wap = excluded.wap,
                volume = excluded.volume,
                trade_count = excluded.trade_count;
            """;
        // Bar size and what-to-show are bound as given, not upper-cased, which is why the
        // historical read filter compares them through UPPER.
        BindHistoricalBar(command, bar);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Upserts one daily bar per instrument and date. A later bar for the same pair replaces the
    /// stored timestamp and values.
    /// </summary>
    private static async Task InsertDailyBarAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        DailyBarSnapshot bar,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // language=sqlite
        command.CommandText = """
            INSERT INTO daily_bars (
                date,
                timestamp_utc,
                instrument_key,
                open,
                high,
                low,
                close,
                volume)
            VALUES (
                $date,
                $timestamp_utc,
                $instrument_key,
                $open,
                $high,
                $low,
                $close,
                $volume)
            ON CONFLICT(instrument_key, date) DO UPDATE SET
                timestamp_utc = excluded.timestamp_utc,
                open = excluded.open,
                high = excluded.high,
                low = excluded.low,
                close = excluded.close,
                volume = excluded.volume;
            """;
        // The date is stored as yyyy-MM-dd text, the exact form ReadDailyBarsAsync parses.
        command.Parameters.AddWithValue(
            "$date",
            bar.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue(
            "$timestamp_utc",
            bar.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue(
            "$instrument_key",
            NormalizeInstrumentKey(bar.InstrumentKey));
        AddDecimal(command, "$open", bar.Open);
        AddDecimal(command, "$high", bar.High);
        AddDecimal(command, "$low", bar.Low);
        AddDecimal(command, "$close", bar.Close);
        command.Parameters.AddWithValue("$volume", bar.Volume);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Adds one trade print row with a plain INSERT; exchange and conditions are bound as given.
    /// </summary>
    private static async Task InsertTradePrintAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        TradePrint trade,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // language=sqlite
        command.CommandText = """
            INSERT INTO trade_prints (
                timestamp_utc,
                instrument_key,
                price,
                size,
                exchange,
                special_conditions)
            VALUES (
                $timestamp_utc,
                $instrument_key,
                $price,
                $size,
                $exchange,
                $special_conditions);
            """;
        command.Parameters.AddWithValue(
            "$timestamp_utc",
            trade.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue(
            "$instrument_key",
            NormalizeInstrumentKey(trade.InstrumentKey));
        AddDecimal(command, "$price", trade.Price);
        AddDecimal(command, "$size", trade.Size);
        command.Parameters.AddWithValue("$exchange", trade.Exchange);
        command.Parameters.AddWithValue("$special_conditions", trade.SpecialConditions);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// Writes a depth snapshot header row, then one child row per level linked by the header's row
    /// id, all inside the caller's transaction so header and levels commit together.
    /// </summary>
    private static async Task InsertMarketDepthAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        MarketDepthSnapshot depth,
        CancellationToken cancellationToken)
    {
        await using var snapshotCommand = connection.CreateCommand();
        snapshotCommand.Transaction = transaction;
        // language=sqlite
        snapshotCommand.CommandText = """
            INSERT INTO market_depth_snapshots (timestamp_utc, instrument_key)
            VALUES ($timestamp_utc, $instrument_key);

            SELECT last_insert_rowid();
            """;
        snapshotCommand.Parameters.AddWithValue(
            "$timestamp_utc",
            depth.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        snapshotCommand.Parameters.AddWithValue(
            "$instrument_key",
            NormalizeInstrumentKey(depth.InstrumentKey));
        // The INSERT produces no result, so the scalar comes from the SELECT: the row id just
        // assigned on this connection.
        var rowId = await snapshotCommand.ExecuteScalarAsync(cancellationToken);
        // The scalar arrives boxed; it is converted to a long before being bound to each level.
        var snapshotId = Convert.ToInt64(rowId, CultureInfo.InvariantCulture);

        // An empty Levels list still leaves the snapshot row, with no level rows under it.
        foreach (var level in depth.Levels)
        {
            // A fresh command per level keeps each level's parameters separate.
            await using var levelCommand = connection.CreateCommand();
            levelCommand.Transaction = transaction;
            // language=sqlite
            levelCommand.CommandText = """
                INSERT INTO market_depth_levels (
                    snapshot_id,
                    position,
                    bid_price,
                    bid_size,
                    ask_price,
                    ask_size)
                VALUES (
                    $snapshot_id,
                    $position,
                    $bid_price,
                    $bid_size,
                    $ask_price,
                    $ask_size);
                """;
            levelCommand.Parameters.AddWithValue("$snapshot_id", snapshotId);
            levelCommand.Parameters.AddWithValue("$position", level.Position);
            AddDecimal(levelCommand, "$bid_price", level.BidPrice);
            AddDecimal(levelCommand, "$bid_size", level.BidSize);
            AddDecimal(levelCommand, "$ask_price", level.AskPrice);
            AddDecimal(levelCommand, "$ask_size", level.AskSize);
            await levelCommand.ExecuteNonQueryAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Passes a bare SELECT, with no WHERE or ORDER BY, and a row mapper to ReadRowsAsync. The
    /// mapper reads columns by name, so each column it reads must appear in the select list.
    /// </summary>
    public IAsyncEnumerable<RealtimeBarSnapshot> ReadRealtimeBarsAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default)
    {
        // language=sqlite
        // cSpell:disable
        return ReadRowsAsync(
            marketDate,
            instrumentKey,
            fromUtc,
            toUtc,
            """
            SELECT
                timestamp_utc,
                instrument_key,
                open,
                high,
                low,
                close,
                wap,
                volume,
                trade_count
            FROM realtime_bars
            """,
            static reader => new RealtimeBarSnapshot
            {
                TimestampUtc = ReadTimestamp(reader, "timestamp_utc"),
                InstrumentKey = reader.GetString(reader.GetOrdinal("instrument_key")),
                Open = ReadDecimal(reader, "open"),
                High = ReadDecimal(reader, "high"),
                Low = ReadDecimal(reader, "low"),
                Close = ReadDecimal(reader, "close"),
                Wap = ReadDecimal(reader, "wap"),
                Volume = reader.GetInt64(reader.GetOrdinal("volume")),
                TradeCount = reader.GetInt32(reader.GetOrdinal("trade_count")),
            },
            cancellationToken);
        // cSpell:enable
    }

    /// <summary>
    /// Restored five-second bars kept only as context in the replay journal, whose files are split
    /// by UTC day (the daily files are split by archive-zone day).
    /// </summary>
    public IAsyncEnumerable<RealtimeBarSnapshot> ReadRestoredRealtimeBarsAsync(
        DateOnly utcDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default)
    {
        // Missing bounds widen to the full DateTimeOffset range, so the journal always receives
        // both ends.
        return _replayJournal.ReadContextBarsAsync(utcDate, instrumentKey,
            fromUtc ?? DateTimeOffset.MinValue, toUtc ?? DateTimeOffset.MaxValue, cancellationToken);
    }

    /// <summary>
    /// Same pattern as ReadRealtimeBarsAsync: a bare select over trade_prints plus a mapper reading
    /// the same column names.
    /// </summary>
    public IAsyncEnumerable<TradePrint> ReadTradePrintsAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default)
    {
        // language=sqlite
        // cSpell:disable
        return ReadRowsAsync(
            marketDate,
            instrumentKey,
            fromUtc,
            toUtc,
            """
            SELECT
                timestamp_utc,
                instrument_key,
                price,
                size,
                exchange,
                special_conditions
            FROM trade_prints
            """,
            static reader => new TradePrint
            {
                TimestampUtc = ReadTimestamp(reader, "timestamp_utc"),
                InstrumentKey = reader.GetString(reader.GetOrdinal("instrument_key")),
                Price = ReadDecimal(reader, "price"),
                Size = ReadDecimal(reader, "size"),
                Exchange = reader.GetString(reader.GetOrdinal("exchange")),
                SpecialConditions = reader.GetString(reader.GetOrdinal("special_conditions")),
            },
            cancellationToken);
        // cSpell:enable
    }

    /// <summary>
    /// Forwards to the private async iterator, so no file is opened until the caller starts
    /// enumerating.
    /// </summary>
    public IAsyncEnumerable<HistoricalBarSnapshot> ReadHistoricalBarsAsync(
        DateOnly marketDate,
        string instrumentKey,
        string? barSize = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default)
    {
        return ReadHistoricalRowsAsync(
            marketDate,
            instrumentKey,
            barSize,
            fromUtc,
            toUtc,
            cancellationToken);
    }

    /// <summary>
    /// Builds the WHERE clause from whichever filters were supplied and streams matching rows in a
    /// fixed order. [EnumeratorCancellation] merges a token passed through WithCancellation with
    /// this argument.
    /// </summary>
    private async IAsyncEnumerable<HistoricalBarSnapshot> ReadHistoricalRowsAsync(
        DateOnly marketDate,
        string instrumentKey,
        string? barSize,
        DateTimeOffset? fromUtc,
        DateTimeOffset? toUtc,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // On a ReadFile store this is the single file, whatever the date.
        var archivePath = GetArchivePath(marketDate);
        // A missing file yields an empty sequence, and the read creates nothing.
        if (!File.Exists(archivePath))
        {
            yield break;
        }

        // Read-only mode stops SQLite from creating or altering the file while reading.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = archivePath,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false
        };
        await using var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();

        // Only fixed condition text goes into the list; every caller value is bound as a
        // parameter.
        var filters = new List<string>();
        if (fromUtc is not null)
        {
            command.Parameters.AddWithValue(
                "$from_utc",
                fromUtc.Value.ToString("O", CultureInfo.InvariantCulture));
            filters.Add("timestamp_utc >= $from_utc");
        }
        if (toUtc is not null)
        {
            command.Parameters.AddWithValue(
                "$to_utc",
                toUtc.Value.ToString("O", CultureInfo.InvariantCulture));
            filters.Add("timestamp_utc <= $to_utc");
        }
        // A null or whitespace bar size means no filter. Otherwise both sides are upper-cased, so
        // " 5 mins" binds "5 MINS" and matches a stored "5 mins".
        if (!string.IsNullOrWhiteSpace(barSize))
        {
            command.Parameters.AddWithValue(
                "$bar_size",
                barSize.Trim().ToUpperInvariant());
            filters.Add("UPPER(bar_size) = $bar_size");
        }

        // For example, with only fromUtc and barSize set, the text becomes " AND timestamp_utc >=
        // $from_utc AND UPPER(bar_size) = $bar_size" after the instrument condition.
        var filterText = filters.Count == 0
            ? string.Empty
            : " AND " + string.Join(" AND ", filters);

        // language=sqlite
        command.CommandText = $"""
            SELECT
                timestamp_utc,
                instrument_key,
                bar_size,
                what_to_show,
                use_regular_trading_hours,
                open,
                high,
                low,
                close,
                wap,
                volume,
                trade_count
            FROM historical_bars
            WHERE instrument_key = $instrument_key{filterText}
            ORDER BY timestamp_utc, bar_size, what_to_show, use_regular_trading_hours;
            """;
        // The key is normalized the same way as on insert, so "aapl " finds rows stored as "AAPL".
        command.Parameters.AddWithValue("$instrument_key", NormalizeInstrumentKey(instrumentKey));

        // The reader, command and connection are disposed when the enumeration finishes or the
        // consumer stops early.
        await using var reader = await command.ExecuteReaderAsync(
            cancellationToken);
        while (await reader.ReadAsync(cancellationToken))
        {
            yield return ReadHistoricalBar(reader);
        }
    }

    /// <summary>
    /// Same pattern as ReadRealtimeBarsAsync, plus the stored date text parsed back exactly as
    /// yyyy-MM-dd.
    /// </summary>
    public IAsyncEnumerable<DailyBarSnapshot> ReadDailyBarsAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default)
    {
        // language=sqlite
        // cSpell:disable
        return ReadRowsAsync(
            marketDate,
            instrumentKey,
            fromUtc,
            toUtc,
            """
            SELECT
                date,
                timestamp_utc,
                instrument_key,
                open,
                high,
                low,
                close,
                volume
            FROM daily_bars
            """,
            static reader => new DailyBarSnapshot
            {
                Date = DateOnly.ParseExact(
                    reader.GetString(reader.GetOrdinal("date")),
                    "yyyy-MM-dd",
                    CultureInfo.InvariantCulture),
                TimestampUtc = ReadTimestamp(reader, "timestamp_utc"),
                InstrumentKey = reader.GetString(reader.GetOrdinal("instrument_key")),
                Open = ReadDecimal(reader, "open"),
                High = ReadDecimal(reader, "high"),
                Low = ReadDecimal(reader, "low"),
                Close = ReadDecimal(reader, "close"),
                Volume = reader.GetInt64(reader.GetOrdinal("volume")),
            },
            cancellationToken);
        // cSpell:enable
    }

    /// <summary>
    /// A store opened through ReadFile reads its one file whatever the date.
    /// </summary>
    private string GetArchivePath(DateOnly marketDate) =>
        _readOnlyFile ?? GetArchivePath(new DateTimeOffset(marketDate.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero));

    /// <summary>
    /// Opens a market date's file read-only, or returns null when that day has no file, so reading
    /// never creates a file or changes its schema.
    /// </summary>
    private async Task<SqliteConnection?> OpenExistingDailyConnectionAsync(
        DateOnly marketDate,
        CancellationToken cancellationToken)
    {
        // On a ReadFile store the lookup ignores the date and returns the single file.
        var path = GetArchivePath(marketDate);
        if (!File.Exists(path))
        {
            return null;
        }

        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = path,
            Mode = SqliteOpenMode.ReadOnly,
            Pooling = false
        }.ToString());
        // If opening fails, the connection is disposed before the exception is rethrown. On
        // success, the caller owns the connection and must dispose it.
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
    /// Appends the instrument and the optional inclusive time bounds bound by AddRangeParameters,
    /// and orders rows by time (and row id, so the rows of one snapshot stay together).
    /// </summary>
    private static string BuildRangeQuery(string selectSql, string? alias = null, bool includeId = false)
    {
        // With alias "s", every column becomes "s.timestamp_utc" and so on. With includeId, the
        // ordering becomes "s.timestamp_utc, s.id".
        var prefix = alias is null ? string.Empty : alias + ".";
        // The IS NULL checks let one SQL text serve callers with or without bounds, since a
        // missing bound is bound as NULL.
        return $"""
            {selectSql}
            WHERE {prefix}instrument_key = $instrument_key
              AND ($from_utc IS NULL OR {prefix}timestamp_utc >= $from_utc)
              AND ($to_utc IS NULL OR {prefix}timestamp_utc <= $to_utc)
            ORDER BY {prefix}timestamp_utc{(includeId ? $", {prefix}id" : string.Empty)};
            """;
    }

    /// <summary>
    /// Binds all three parameters every time, because the range query always names all three. A
    /// missing bound is bound as DBNull.
    /// </summary>
    private static void AddRangeParameters(
        SqliteCommand command,
        string instrumentKey,
        DateTimeOffset? fromUtc,
        DateTimeOffset? toUtc)
    {
        // A null instrument key throws in NormalizeInstrumentKey before anything is bound.
        command.Parameters.AddWithValue("$instrument_key", NormalizeInstrumentKey(instrumentKey));
        command.Parameters.AddWithValue(
            "$from_utc",
            fromUtc?.ToString("O", CultureInfo.InvariantCulture) ?? (object)DBNull.Value);
        command.Parameters.AddWithValue(
            "$to_utc",
            toUtc?.ToString("O", CultureInfo.InvariantCulture) ?? (object)DBNull.Value);
    }

    /// <summary>
    /// Returns the first word following FROM, or null. For example, "SELECT a FROM trade_prints"
    /// gives "trade_prints", and for "main.t" only "main" is captured.
    /// </summary>
    private static string? TryExtractSelectedTable(string selectSql) =>
        Regex.Match(selectSql, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase) is { Success: true } match
            ? match.Groups[1].Value
            : null;

    /// <summary>
    /// Wraps a name in double quotes and doubles any quote inside it, so a"b becomes "a""b".
    /// </summary>
    private static string QuoteIdentifier(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Lets a select list name a column the file's table may lack: a missing column is selected as
    /// a NULL aliased to the same name. Matching follows the set's comparer.
    /// </summary>
    private static string SelectColumnOrNull(HashSet<string> columns, string name) =>
        columns.Contains(name) ? name : "NULL AS " + name;

    /// <summary>
    /// Trims and upper-cases with invariant rules, so " aapl " becomes "AAPL". Writes and reads
    /// both pass keys through here so they match.
    /// </summary>
    private static string NormalizeInstrumentKey(string instrumentKey) => instrumentKey.Trim().ToUpperInvariant();

    /// <summary>
    /// Invariant formatting keeps a period as the decimal mark, so 1.5 is never written as "1,5"
    /// under another culture.
    /// </summary>
    private static void AddDecimal(SqliteCommand command, string name, decimal value) =>
        command.Parameters.AddWithValue(name, value.ToString(CultureInfo.InvariantCulture));

    /// <summary>
    /// Same text form as AddDecimal, or SQL NULL when the value is absent.
    /// </summary>
    private static void AddNullableDecimal(SqliteCommand command, string name, decimal? value) =>
        command.Parameters.AddWithValue(name, value is { } number ? number.ToString(CultureInfo.InvariantCulture) : DBNull.Value);

    /// <summary>
    /// Binds the number itself as an integer, or SQL NULL when absent.
    /// </summary>
    private static void AddNullableLong(SqliteCommand command, string name, long? value) =>
        command.Parameters.AddWithValue(name, value is { } number ? number : DBNull.Value);

    private static void BindHistoricalBar(SqliteCommand command, HistoricalBarSnapshot bar)
    {
        command.Parameters.AddWithValue("$timestamp_utc", bar.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue("$instrument_key", NormalizeInstrumentKey(bar.InstrumentKey));
        command.Parameters.AddWithValue("$bar_size", bar.BarSize);
        command.Parameters.AddWithValue("$what_to_show", bar.WhatToShow);
        // The flag is stored as 1 or 0; ReadHistoricalBar treats any non-zero value as true.
        command.Parameters.AddWithValue("$use_regular_trading_hours", bar.UseRegularTradingHours ? 1 : 0);
        AddDecimal(command, "$open", bar.Open);
        AddDecimal(command, "$high", bar.High);
        AddDecimal(command, "$low", bar.Low);
        AddDecimal(command, "$close", bar.Close);
        AddDecimal(command, "$wap", bar.Wap);
        command.Parameters.AddWithValue("$volume", bar.Volume);
        command.Parameters.AddWithValue("$trade_count", bar.TradeCount);
    }

    /// <summary>
    /// Maps the current row by column name, parsing decimals and timestamps back from the text
    /// forms the insert helpers wrote.
    /// </summary>
    private static HistoricalBarSnapshot ReadHistoricalBar(SqliteDataReader reader) => new()
    {
        TimestampUtc = ReadTimestamp(reader, "timestamp_utc"),
        InstrumentKey = reader.GetString(reader.GetOrdinal("instrument_key")),
        BarSize = reader.GetString(reader.GetOrdinal("bar_size")),
        WhatToShow = reader.GetString(reader.GetOrdinal("what_to_show")),
        UseRegularTradingHours = reader.GetInt64(reader.GetOrdinal("use_regular_trading_hours")) != 0,
        Open = ReadDecimal(reader, "open"),
        High = ReadDecimal(reader, "high"),
        Low = ReadDecimal(reader, "low"),
        Close = ReadDecimal(reader, "close"),
        Wap = ReadDecimal(reader, "wap"),
        Volume = reader.GetInt64(reader.GetOrdinal("volume")),
        TradeCount = reader.GetInt32(reader.GetOrdinal("trade_count"))
    };

    /// <summary>
    /// RoundtripKind matches the "O" format used on write, so the stored offset comes back as
    /// written.
    /// </summary>
    private static DateTimeOffset ReadTimestamp(SqliteDataReader reader, string name) =>
        DateTimeOffset.Parse(reader.GetString(reader.GetOrdinal(name)), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);

    /// <summary>
    /// The column must hold text. NumberStyles.Float accepts a sign, a decimal point and an
    /// exponent, but not thousands separators.
    /// </summary>
    private static decimal ReadDecimal(SqliteDataReader reader, string name) =>
        decimal.Parse(reader.GetString(reader.GetOrdinal(name)), NumberStyles.Float, CultureInfo.InvariantCulture);

    /// <summary>
    /// Checks for SQL NULL first, because ReadDecimal would fail reading a NULL column as a string.
    /// </summary>
    private static decimal? ReadNullableDecimal(SqliteDataReader reader, string name) =>
        reader.IsDBNull(reader.GetOrdinal(name)) ? null : ReadDecimal(reader, name);

    /// <summary>
    /// Same NULL check, then reads the stored integer.
    /// </summary>
    private static long? ReadNullableLong(SqliteDataReader reader, string name) =>
        reader.IsDBNull(reader.GetOrdinal(name)) ? null : reader.GetInt64(reader.GetOrdinal(name));

    /// <summary>
    /// The cast does not validate, so an integer outside the enum's defined members comes back as
    /// an undefined TradingHaltState rather than throwing.
    /// </summary>
    private static TradingHaltState ReadHaltState(SqliteDataReader reader, string name) =>
        (TradingHaltState)reader.GetInt32(reader.GetOrdinal(name));
}
