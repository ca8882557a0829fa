/*
 * Streams rows for one instrument from a per-day SQLite database, passing each row through a
 * caller-supplied mapping function. A missing daily database, or a missing table named in the
 * query, gives an empty sequence instead of an error; the table is checked in sqlite_master before
 * the query runs.
 */
using System.Runtime.CompilerServices;
using TALRIVO.Application.Abstractions;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed partial class DailySqliteMarketDataArchiveStore :
    IMarketDataArchiveStore,
    IMarketDataArchiveReader,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource
{
    /// <summary>
    /// Rows are yielded lazily, so the connection and reader stay open until the caller finishes or
    /// abandons the enumeration.
    /// </summary>
    private async IAsyncEnumerable<T> ReadRowsAsync<T>(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc,
        DateTimeOffset? toUtc,
        string selectSql,
        Func<SqliteDataReader, T> map,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using var connection =
            await OpenExistingDailyConnectionAsync(
                marketDate,
                cancellationToken);

        if (connection is null)
            yield break;

        var tableName = TryExtractSelectedTable(selectSql);

        // When no table name can be extracted, the existence check is skipped and the query runs
        // as is.
        if (!string.IsNullOrWhiteSpace(tableName))
        {
            var exists = await TableExistsAsync(
                connection,
                tableName,
                cancellationToken);

            if (!exists)
                yield break;
        }

        var command =
            connection.CreateCommand();

        command.CommandText =
            BuildRangeQuery(selectSql);

        AddRangeParameters(
            command,
            instrumentKey,
            fromUtc,
            toUtc);

        await using var reader =
            await command.ExecuteReaderAsync(cancellationToken);

        // map sees the reader only while it is positioned on the current row, so it must copy
        // values out rather than keep the reader.
        while (await reader.ReadAsync(cancellationToken))
            yield return map(reader);
    }

    private static async ValueTask<bool> TableExistsAsync(
        SqliteConnection connection,
        string tableName,
        CancellationToken cancellationToken)
    {
        var command =
            connection.CreateCommand();

        command.CommandText =
            """
            SELECT 1
            FROM sqlite_master
            WHERE type = 'table'
              AND name = $name
            LIMIT 1;
            """;

        command.Parameters.AddWithValue(
            "$name",
            tableName);

        // ExecuteScalarAsync returns null when the query yields no row, so a non-null result means
        // the table exists.
        return await command.ExecuteScalarAsync(cancellationToken)
            is not null;
    }
}
