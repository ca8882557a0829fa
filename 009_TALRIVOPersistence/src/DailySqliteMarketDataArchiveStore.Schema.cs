using TALRIVO.Application.Abstractions;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// Daily SQLite archive for committed market data.
/// </summary>
public sealed partial class DailySqliteMarketDataArchiveStore
    : IMarketDataArchiveStore,
      IMarketDataArchiveReader,
      ICommittedMarketSource,
      IPrimedCommittedMarketSource
{
    /// <summary>
    /// Order matters: the batch must run first because the column and index steps alter quote_ticks
    /// and realtime_bars, which only exist once it has run. On a new file the later steps mostly
    /// find their columns present and return.
    /// </summary>
    private static async Task EnsureSchemaAsync(
        SqliteConnection connection,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        // busy_timeout makes this connection wait up to 5000 ms for a lock instead of failing at
        // once. foreign_keys is set per connection and is what lets ON DELETE CASCADE remove
        // market_depth_levels rows with their snapshot. The single-row schema table (CHECK id = 1)
        // is upserted, so its version is set to 3 on every open, whatever it held before. Prices
        // and sizes are stored as TEXT, while volumes and counts are INTEGER.
        command.CommandText = @"PRAGMA busy_timeout = 5000;
PRAGMA journal_mode = WAL;
PRAGMA synchronous = NORMAL;
PRAGMA foreign_keys = ON;

CREATE TABLE IF NOT EXISTS archive_schema_info (
    id INTEGER PRIMARY KEY CHECK (id = 1),
    schema_version INTEGER NOT NULL
);

INSERT INTO archive_schema_info (id, schema_version)
VALUES (1, 3)
ON CONFLICT(id) DO UPDATE SET
    schema_version = excluded.schema_version;

CREATE TABLE IF NOT EXISTS quote_ticks (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    timestamp_utc TEXT NOT NULL,
    instrument_key TEXT NOT NULL,
    last TEXT NOT NULL,
    last_size TEXT NOT NULL,
    bid TEXT NOT NULL,
    ask TEXT NOT NULL,
    bid_size TEXT NOT NULL,
    ask_size TEXT NOT NULL,
    previous_close TEXT NULL,
    session_high TEXT NULL,
    session_low TEXT NULL,
    volume INTEGER NOT NULL,
    open TEXT NULL,
    low_13_week TEXT NULL,
    high_13_week TEXT NULL,
    low_26_week TEXT NULL,
    high_26_week TEXT NULL,
    low_52_week TEXT NULL,
    high_52_week TEXT NULL,
    average_volume INTEGER NULL,
    shortable TEXT NULL,
    shortable_shares INTEGER NULL,
    halt_state INTEGER NOT NULL DEFAULT -1
);

CREATE TABLE IF NOT EXISTS realtime_bars (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    timestamp_utc TEXT NOT NULL,
    instrument_key TEXT NOT NULL,
    open TEXT NOT NULL,
    high TEXT NOT NULL,
    low TEXT NOT NULL,
    close TEXT NOT NULL,
    wap TEXT NOT NULL,
    volume INTEGER NOT NULL,
    trade_count INTEGER NOT NULL
);

CREATE TABLE IF NOT EXISTS historical_bars (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    timestamp_utc TEXT NOT NULL,
    instrument_key TEXT NOT NULL,
    bar_size TEXT NOT NULL,
    what_to_show TEXT NOT NULL,
    use_regular_trading_hours INTEGER NOT NULL,
    open TEXT NOT NULL,
    high TEXT NOT NULL,
    low TEXT NOT NULL,
    close TEXT NOT NULL,
    wap TEXT NOT NULL,
    volume INTEGER NOT NULL,
    trade_count INTEGER NOT NULL,
    UNIQUE(instrument_key, timestamp_utc, bar_size, what_to_show, use_regular_trading_hours)
);

CREATE TABLE IF NOT EXISTS daily_bars (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    date TEXT NOT NULL,
    timestamp_utc TEXT NOT NULL,
    instrument_key TEXT NOT NULL,
    open TEXT NOT NULL,
    high TEXT NOT NULL,
    low TEXT NOT NULL,
    close TEXT NOT NULL,
    volume INTEGER NOT NULL,
    UNIQUE(instrument_key, date)
);

CREATE TABLE IF NOT EXISTS trade_prints (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    timestamp_utc TEXT NOT NULL,
    instrument_key TEXT NOT NULL,
    price TEXT NOT NULL,
    size TEXT NOT NULL,
    exchange TEXT NOT NULL,
    special_conditions TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS market_depth_snapshots (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    timestamp_utc TEXT NOT NULL,
    instrument_key TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS market_depth_levels (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    snapshot_id INTEGER NOT NULL REFERENCES market_depth_snapshots(id) ON DELETE CASCADE,
    position INTEGER NOT NULL,
    bid_price TEXT NOT NULL,
    bid_size TEXT NOT NULL,
    ask_price TEXT NOT NULL,
    ask_size TEXT NOT NULL
);

CREATE INDEX IF NOT EXISTS ix_quote_ticks_instrument_time
    ON quote_ticks (instrument_key, timestamp_utc);

CREATE INDEX IF NOT EXISTS ix_realtime_bars_instrument_time
    ON realtime_bars (instrument_key, timestamp_utc);

CREATE INDEX IF NOT EXISTS ix_historical_bars_instrument_size_time
    ON historical_bars (instrument_key, bar_size, timestamp_utc);

CREATE INDEX IF NOT EXISTS ix_daily_bars_instrument_time
    ON daily_bars (instrument_key, timestamp_utc);

CREATE INDEX IF NOT EXISTS ix_trade_prints_instrument_time
    ON trade_prints (instrument_key, timestamp_utc);

CREATE INDEX IF NOT EXISTS ix_market_depth_snapshots_instrument_time
    ON market_depth_snapshots (instrument_key, timestamp_utc);

CREATE INDEX IF NOT EXISTS ix_market_depth_levels_snapshot
    ON market_depth_levels (snapshot_id, position);";

        // One ExecuteNonQueryAsync call runs every statement in the batch in order. A failure
        // partway leaves the earlier statements applied.
        await command.ExecuteNonQueryAsync(cancellationToken);
        // SQLite can only add a NOT NULL column when it has a non-null default. The DEFAULT -1
        // fills every existing row with -1, which matches what new rows get from the CREATE TABLE.
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "halt_state",
            "INTEGER NOT NULL DEFAULT -1",
            cancellationToken);
        // quote_components, last_trade_timestamp_utc and feed_state are not in the CREATE TABLE
        // above. They therefore reach both new and older files only through these calls.
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "quote_components",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "last_trade_timestamp_utc",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "feed_state",
            "INTEGER NULL",
            cancellationToken);
        // open through shortable_shares are already in the CREATE TABLE, so these calls only
        // change files whose quote_ticks table was created before those columns existed. Added
        // rows hold NULL in them.
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "open",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "low_13_week",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "high_13_week",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "low_26_week",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "high_26_week",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "low_52_week",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "high_52_week",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "average_volume",
            "INTEGER NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "shortable",
            "TEXT NULL",
            cancellationToken);
        await AddColumnIfMissingAsync(
            connection,
            "quote_ticks",
            "shortable_shares",
            "INTEGER NULL",
            cancellationToken);
        // Runs after the batch because it needs realtime_bars to exist. It may delete rows, so it
        // comes last, once the rest of the schema is in place.
        await EnsureRealtimeBarsUniqueIndexAsync(connection, cancellationToken);
    }

    /// <summary>
    /// Looks the name up in sqlite_master across all tables. Any index with that name counts,
    /// whichever table it belongs to.
    /// </summary>
    private static async Task<bool> IndexExistsAsync(
        SqliteConnection connection,
        string indexName,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.CommandText = @"SELECT 1
FROM sqlite_master
WHERE type = 'index'
  AND name = $name
LIMIT 1;";
        command.Parameters.AddWithValue("$name", indexName);
        // ExecuteScalarAsync gives null when no row matches. The SELECT 1 row is returned only
        // when an index with that name exists.
        return await command.ExecuteScalarAsync(cancellationToken) is not null;
    }

    /// <summary>
    /// Adds a column only if the table's current column names do not include it, so repeated opens
    /// do nothing. Table and column names are passed through QuoteIdentifier. The definition string
    /// is appended as-is as the column's type and constraints.
    /// </summary>
    private static async Task AddColumnIfMissingAsync(
        SqliteConnection connection,
        string tableName,
        string columnName,
        string definition,
        CancellationToken cancellationToken)
    {
        if ((await ReadTableColumnsAsync(connection, tableName, cancellationToken)).Contains(columnName))
        {
            return;
        }

        await using var command = connection.CreateCommand();
        command.CommandText =
            $"ALTER TABLE {QuoteIdentifier(tableName)} ADD COLUMN {QuoteIdentifier(columnName)} {definition};";
        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    /// <summary>
    /// The realtime-bar insert relies on a unique (instrument_key, timestamp_utc) index. Files made
    /// before that index keep their first row of each pair before it is created.
    /// </summary>
    private static async Task EnsureRealtimeBarsUniqueIndexAsync(
        SqliteConnection connection,
        CancellationToken cancellationToken)
    {
        // This name differs from the batch's non-unique ix_realtime_bars_instrument_time, so the
        // two indexes can coexist on the same columns.
        const string indexName = "ux_realtime_bars_instrument_time";
        // Once the unique index exists, no duplicates can be present. Returning here skips a
        // full-table delete scan on every later open.
        if (await IndexExistsAsync(connection, indexName, cancellationToken))
        {
            return;
        }

        await using var command = connection.CreateCommand();
        // For each (instrument_key, timestamp_utc) pair only the row with the lowest id survives.
        // For example, rows with ids 5 and 9 for the same instrument and time leave id 5. Without
        // this delete, CREATE UNIQUE INDEX would fail on an older file that holds duplicates.
        command.CommandText = $@"DELETE FROM realtime_bars
WHERE id NOT IN (SELECT MIN(id) FROM realtime_bars GROUP BY instrument_key, timestamp_utc);
CREATE UNIQUE INDEX IF NOT EXISTS {indexName}
    ON realtime_bars (instrument_key, timestamp_utc);";
        // The delete and the index creation run as one batch. If the delete fails, the index is
        // not created, and the next open tries both again.
        await command.ExecuteNonQueryAsync(cancellationToken);
    }
}
