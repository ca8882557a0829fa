/*
 * Streams archived quote ticks for one instrument from the SQLite database kept for a single
 * market date, as an async sequence. A missing database file or a missing quote_ticks table yields
 * an empty sequence rather than an error. The SELECT is shaped to the columns the table actually
 * has, so a day's table that lacks some optional columns can still be read. Each row is then
 * mapped into a QuoteTick, with NULL fields becoming null properties.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed partial class DailySqliteMarketDataArchiveStore : IMarketDataArchiveStore, IMarketDataArchiveReader, ICommittedMarketSource, IPrimedCommittedMarketSource
{
    /// <summary>
    /// Each enumeration opens its own connection, command and reader, and holds them until the
    /// caller finishes iterating or disposes the enumerator. A token passed through
    /// WithCancellation reaches this parameter through the EnumeratorCancellation attribute.
    /// </summary>
    public async IAsyncEnumerable<QuoteTick> ReadQuotesAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using var connection = await OpenExistingDailyConnectionAsync(marketDate, cancellationToken)
            .ConfigureAwait(false);
        // No database exists for this date, so the sequence is simply empty.
        if (connection is null)
            yield break;

        if (!await TableExistsAsync(connection, "quote_ticks", cancellationToken).ConfigureAwait(false))
            yield break;

        // The column set lets each optional column below be selected directly or replaced, so
        // every alias the mapping later asks for by name exists in the result set.
        var columns = await ReadTableColumnsAsync(connection, "quote_ticks", cancellationToken)
            .ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        // halt_state falls back to the literal -1 instead of NULL, so ReadHaltState receives -1
        // for tables that lack that column.
        command.CommandText = BuildRangeQuery(
            $"""
            SELECT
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
                {SelectColumnOrNull(columns, "open")},
                {SelectColumnOrNull(columns, "low_13_week")},
                {SelectColumnOrNull(columns, "high_13_week")},
                {SelectColumnOrNull(columns, "low_26_week")},
                {SelectColumnOrNull(columns, "high_26_week")},
                {SelectColumnOrNull(columns, "low_52_week")},
                {SelectColumnOrNull(columns, "high_52_week")},
                {SelectColumnOrNull(columns, "average_volume")},
                {SelectColumnOrNull(columns, "shortable")},
                {SelectColumnOrNull(columns, "shortable_shares")},
                {(columns.Contains("halt_state") ? "halt_state" : "-1 AS halt_state")},
                {SelectColumnOrNull(columns, "quote_components")},
                {SelectColumnOrNull(columns, "last_trade_timestamp_utc")},
                {SelectColumnOrNull(columns, "feed_state")}
            FROM quote_ticks
            """);
        // The instrument key and the optional time bounds are bound as command parameters here,
        // after the query text is built, rather than being written into the SQL string.
        AddRangeParameters(command, instrumentKey, fromUtc, toUtc);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            // Fixed columns use non-nullable reads, so a NULL in last, bid, ask, the size columns
            // or volume would throw here. Optional columns go through nullable reads or IsDBNull
            // checks. Quote components are stored as JSON and deserialized per row. feed_state
            // holds the integer value of InstrumentFeedStateKind and is cast back to that enum.
            yield return new QuoteTick
            {
                TimestampUtc = ReadTimestamp(reader, "timestamp_utc"),
                InstrumentKey = reader.GetString(reader.GetOrdinal("instrument_key")),
                Last = ReadDecimal(reader, "last"),
                LastSize = ReadDecimal(reader, "last_size"),
                Bid = ReadDecimal(reader, "bid"),
                Ask = ReadDecimal(reader, "ask"),
                BidSize = ReadDecimal(reader, "bid_size"),
                AskSize = ReadDecimal(reader, "ask_size"),
                PreviousClose = ReadNullableDecimal(reader, "previous_close"),
                SessionHigh = ReadNullableDecimal(reader, "session_high"),
                SessionLow = ReadNullableDecimal(reader, "session_low"),
                Volume = reader.GetInt64(reader.GetOrdinal("volume")),
                Open = ReadNullableDecimal(reader, "open"),
                Low13Week = ReadNullableDecimal(reader, "low_13_week"),
                High13Week = ReadNullableDecimal(reader, "high_13_week"),
                Low26Week = ReadNullableDecimal(reader, "low_26_week"),
                High26Week = ReadNullableDecimal(reader, "high_26_week"),
                Low52Week = ReadNullableDecimal(reader, "low_52_week"),
                High52Week = ReadNullableDecimal(reader, "high_52_week"),
                AverageVolume = ReadNullableLong(reader, "average_volume"),
                Shortable = ReadNullableDecimal(reader, "shortable"),
                ShortableShares = ReadNullableLong(reader, "shortable_shares"),
                HaltState = ReadHaltState(reader, "halt_state"),
                Components = reader.IsDBNull(reader.GetOrdinal("quote_components"))
                    ? null
                    : JsonSerializer.Deserialize<QuoteComponentTimestamps>(
                        reader.GetString(reader.GetOrdinal("quote_components"))),
                LastTradeTimestampUtc = reader.IsDBNull(reader.GetOrdinal("last_trade_timestamp_utc"))
                    ? null
                    : ReadTimestamp(reader, "last_trade_timestamp_utc"),
                FeedState = reader.IsDBNull(reader.GetOrdinal("feed_state"))
                    ? null
                    : (InstrumentFeedStateKind?)reader.GetInt32(reader.GetOrdinal("feed_state"))
            };
        }
    }
}
