/*
 * Streams the stored order-book depth snapshots for one instrument and one market date, lazily and
 * in the order the reader returns rows. Each snapshot row is joined to its level rows, and
 * consecutive rows that share a snapshot id are folded into one MarketDepthSnapshot. This grouping
 * relies on all rows of a snapshot arriving together.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed partial class DailySqliteMarketDataArchiveStore : IMarketDataArchiveStore, IMarketDataArchiveReader, ICommittedMarketSource, IPrimedCommittedMarketSource
{
    public async IAsyncEnumerable<MarketDepthSnapshot> ReadMarketDepthAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // When the helper returns null, the sequence simply ends with no snapshots.
        await using var connection = await OpenExistingDailyConnectionAsync(marketDate, cancellationToken);
        if (connection is null)
        {
            yield break;
        }

        await using var command = connection.CreateCommand();
        // The LEFT JOIN keeps snapshots that have no level rows; their level columns come back
        // null.
        command.CommandText = BuildRangeQuery(
            """
            SELECT
                snapshot.id,
                snapshot.timestamp_utc,
                snapshot.instrument_key,
                level.position,
                level.bid_price,
                level.bid_size,
                level.ask_price,
                level.ask_size
            FROM market_depth_snapshots snapshot
            LEFT JOIN market_depth_levels level
                ON level.snapshot_id = snapshot.id
            """,
            "snapshot",
            includeId: true);
        AddRangeParameters(command, instrumentKey, fromUtc, toUtc);

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        // These hold the snapshot being assembled; the id stays null until the first row is read.
        long? activeSnapshotId = null;
        var activeTimestampUtc = new DateTimeOffset();
        var activeInstrumentKey = string.Empty;
        var activeLevels = new List<MarketDepthLevel>();

        while (await reader.ReadAsync(cancellationToken))
        {
            var snapshotId = reader.GetInt64(reader.GetOrdinal("id"));
            // A new id means the previous snapshot is complete. For example, rows with ids 5, 5, 6
            // yield snapshot 5 with two levels when the third row is read.
            if (activeSnapshotId is not null && snapshotId != activeSnapshotId.Value)
            {
                yield return new MarketDepthSnapshot
                {
                    TimestampUtc = activeTimestampUtc,
                    InstrumentKey = activeInstrumentKey,
                    Levels = activeLevels.ToArray()
                };
                // ToArray has already copied the levels, so the list can be reused for the next
                // snapshot.
                activeLevels.Clear();
            }

            activeSnapshotId = snapshotId;
            activeTimestampUtc = ReadTimestamp(reader, "timestamp_utc");
            activeInstrumentKey = reader.GetString(reader.GetOrdinal("instrument_key"));

            var positionOrdinal = reader.GetOrdinal("position");
            // A null position means no level matched, so the snapshot keeps an empty Levels array.
            if (!reader.IsDBNull(positionOrdinal))
            {
                activeLevels.Add(new MarketDepthLevel
                {
                    Position = reader.GetInt32(positionOrdinal),
                    BidPrice = ReadDecimal(reader, "bid_price"),
                    BidSize = ReadDecimal(reader, "bid_size"),
                    AskPrice = ReadDecimal(reader, "ask_price"),
                    AskSize = ReadDecimal(reader, "ask_size")
                });
            }
        }

        // The last snapshot has no following id change to emit it, so it is emitted here. The id
        // is still null only when no rows matched.
        if (activeSnapshotId is not null)
        {
            yield return new MarketDepthSnapshot
            {
                TimestampUtc = activeTimestampUtc,
                InstrumentKey = activeInstrumentKey,
                Levels = activeLevels.ToArray()
            };
        }
    }
}
