using System.Globalization;
using System.Text.Json;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Persistence;

public sealed partial class DailySqliteMarketDataArchiveStore :
    IMarketDataArchiveStore,
    IMarketDataArchiveReader,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource
{
    /// <summary>
    /// Writes one quote row inside the caller's transaction; the caller owns the connection, the
    /// transaction and the commit.
    /// </summary>
    private async Task WriteQuoteAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        Quote quote,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            """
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

        command.Parameters.AddWithValue(
            "$timestamp_utc",
            quote.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));

        // The key is normalized the same way in every writer, so rows for one instrument match in
        // lookups and in the bar conflict check whatever casing or spacing the caller used.
        command.Parameters.AddWithValue(
            "$instrument_key",
            NormalizeInstrumentKey(quote.InstrumentKey));

        AddDecimal(command, "$last", quote.Last);
        AddDecimal(command, "$last_size", quote.LastSize);
        AddDecimal(command, "$bid", quote.Bid);
        AddDecimal(command, "$ask", quote.Ask);
        AddDecimal(command, "$bid_size", quote.BidSize);
        AddDecimal(command, "$ask_size", quote.AskSize);
        AddNullableDecimal(command, "$previous_close", quote.PreviousClose);
        AddNullableDecimal(command, "$session_high", quote.SessionHigh);
        AddNullableDecimal(command, "$session_low", quote.SessionLow);
        command.Parameters.AddWithValue("$volume", quote.Volume);
        AddNullableDecimal(command, "$open", quote.Open);
        AddNullableDecimal(command, "$low_13_week", quote.Low13Week);
        AddNullableDecimal(command, "$high_13_week", quote.High13Week);
        AddNullableDecimal(command, "$low_26_week", quote.Low26Week);
        AddNullableDecimal(command, "$high_26_week", quote.High26Week);
        AddNullableDecimal(command, "$low_52_week", quote.Low52Week);
        AddNullableDecimal(command, "$high_52_week", quote.High52Week);
        AddNullableLong(command, "$average_volume", quote.AverageVolume);
        AddNullableDecimal(command, "$shortable", quote.Shortable);
        AddNullableLong(command, "$shortable_shares", quote.ShortableShares);
        // Enums are stored as their integer values, so renumbering HaltState or the feed state
        // enum changes the meaning of rows already written.
        command.Parameters.AddWithValue("$halt_state", (int)quote.HaltState);
        // Components are stored as JSON text, or as SQL NULL when absent, so readers can tell "no
        // components" from an empty collection.
        command.Parameters.AddWithValue(
            "$quote_components",
            quote.Components is null ? DBNull.Value : JsonSerializer.Serialize(quote.Components));
        // The cast to object lets the string and DBNull branches share one type; an absent last
        // trade time is stored as SQL NULL, not as empty text.
        command.Parameters.AddWithValue(
            "$last_trade_timestamp_utc",
            quote.LastTradeTimestampUtc?.ToString("O", CultureInfo.InvariantCulture)
            ?? (object)DBNull.Value);
        // An absent feed state is stored as NULL rather than as the enum's zero value, which would
        // read back as a real state.
        command.Parameters.AddWithValue(
            "$feed_state",
            quote.FeedState is { } feedState ? (int)feedState : DBNull.Value);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private async Task WriteRealtimeBarAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        RealtimeBar bar,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // A bar that repeats an instrument key and timestamp already stored is skipped silently
        // rather than failing the transaction, so replaying the same bar is harmless. Quotes and
        // trades have no such clause, so repeats of those become extra rows.
        command.CommandText =
            """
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

        // Timestamps are stored as round-trip "O" text in invariant culture, so the same instant
        // always yields the same string; the conflict check on bars compares these strings, not
        // instants.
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

    private async Task WriteTradeAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        TradeTick trade,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            """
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
        command.Parameters.AddWithValue(
            "$special_conditions",
            trade.SpecialConditions);

        await command.ExecuteNonQueryAsync(cancellationToken);
    }

    private async Task WriteDepthAsync(
        SqliteConnection connection,
        SqliteTransaction transaction,
        MarketDepthSnapshot depth,
        CancellationToken cancellationToken)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText =
            """
            INSERT INTO market_depth_snapshots (timestamp_utc, instrument_key)
            VALUES ($timestamp_utc, $instrument_key);

            SELECT last_insert_rowid();
            """;

        command.Parameters.AddWithValue(
            "$timestamp_utc",
            depth.TimestampUtc.ToString("O", CultureInfo.InvariantCulture));
        command.Parameters.AddWithValue(
            "$instrument_key",
            NormalizeInstrumentKey(depth.InstrumentKey));

        // The INSERT and the SELECT run as one batch on the same connection, so
        // last_insert_rowid() returns the snapshot row just inserted; the level rows below hang
        // off that id.
        var snapshotId = Convert.ToInt64(
            await command.ExecuteScalarAsync(cancellationToken),
            CultureInfo.InvariantCulture);

        // Levels share the caller's transaction with the snapshot row, so a failed level insert
        // rolls back when the caller rolls back, and no snapshot is left half written. An empty
        // Levels list still stores a snapshot with no levels.
        foreach (var level in depth.Levels)
        {
            await using var levelCommand = connection.CreateCommand();
            levelCommand.Transaction = transaction;
            levelCommand.CommandText =
                """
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
    /// Returns the column names of a table, compared without regard to case, because SQLite treats
    /// identifiers that way. A table that does not exist yields an empty set rather than an error.
    /// </summary>
    private static async Task<HashSet<string>> ReadTableColumnsAsync(
        SqliteConnection connection,
        string tableName,
        CancellationToken cancellationToken)
    {
        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        await using var command = connection.CreateCommand();
        command.CommandText =
            $"PRAGMA table_info({QuoteIdentifier(tableName)});";

        await using var reader = await command.ExecuteReaderAsync(
            cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            columns.Add(
                reader.GetString(reader.GetOrdinal("name")));
        }

        return columns;
    }

/// <summary>
/// Opens the file for the day of the given timestamp, creating the directory, file and schema when
/// first needed. The caller disposes the connection.
/// </summary>
private async Task<SqliteConnection> OpenConnectionAsync(
        DateTimeOffset timestampUtc,
        CancellationToken cancellationToken)
    {
        // SQLite creates a missing database file but not a missing directory, so the root is
        // created first; calling this again when it exists does nothing.
        Directory.CreateDirectory(_archiveRoot);

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = GetArchivePath(timestampUtc),
            Pooling = false
        };

        var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync(cancellationToken);
        // The schema is checked on every open, so a new day's file gets its tables before the
        // first write.
        await EnsureSchemaAsync(connection, cancellationToken);
        return connection;
    }

    /// <summary>
    /// Same as the timestamp overload but picks the file by market date directly.
    /// </summary>
    private async Task<SqliteConnection> OpenConnectionAsync(
        DateOnly marketDate,
        CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(_archiveRoot);

        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = GetArchivePath(marketDate),
            Pooling = false
        };

        var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync(cancellationToken);
        await EnsureSchemaAsync(connection, cancellationToken);
        return connection;
    }
}
