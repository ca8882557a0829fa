using System.Buffers;
using System.Data.Common;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Constants;
using TALRIVO.Application.Constants.Currency;
using TALRIVO.Application.Transport.Source;
using TALRIVO.Application.Ingestion;
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions.Transport;
using TALRIVO.Application.Services;
using TALRIVO.Domain.Models.Market;
using TALRIVO.Domain.Models.Time;
using TALRIVO.Domain.Models.Viewer;
using TALRIVO.Domain.ValueObjects;
using TALRIVO.Persistence.Archive;

using System.Threading;

namespace TALRIVO.Persistence;

public sealed partial class DailySqliteMarketDataArchiveStore :
    IMarketDataArchiveStore,
    IMarketDataArchiveReader,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource
{
    private async IAsyncEnumerable<T> ReadExactArchiveBranch<T>(
        DateOnly marketDate,
        string selectSql,
        Func<SqliteDataReader, T> map,
        string? instrumentKey = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using var connection =
            await OpenExistingDailyConnectionAsync(
                marketDate,
                cancellationToken);

        if (connection is null)
            yield break;

        var tableName = TryExtractSelectedTable(selectSql);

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
            BuildRangeQuery(
                selectSql,
                includeInstrument: null,
                includeFrom: false,
                includeTo: null);

        AddRangeParameters(
            command,
            instrumentKey,
            fromUtc,
            toUtc);

        await using var reader =
            await command.ExecuteReaderAsync(cancellationToken);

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

        return await command.ExecuteScalarAsync(cancellationToken)
            is not null;
    }
}
