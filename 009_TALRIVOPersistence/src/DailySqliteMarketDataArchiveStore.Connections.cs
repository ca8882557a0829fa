/*
 * Opens connections to per-day SQLite archive files and reads a table's column names. Both
 * OpenConnectionAsync overloads create the archive root, resolve a file path through
 * GetArchivePath, open without pooling and run EnsureSchemaAsync, so callers receive an open,
 * schema-ready connection they must dispose.
 */
using Microsoft.Data.Sqlite;
using TALRIVO.Application.Abstractions;

namespace TALRIVO.Persistence;

public sealed partial class DailySqliteMarketDataArchiveStore :
    IMarketDataArchiveStore,
    IMarketDataArchiveReader,
    ICommittedMarketSource,
    IPrimedCommittedMarketSource
{
    private static async Task<HashSet<string>> ReadTableColumnsAsync(
        SqliteConnection connection,
        string tableName,
        CancellationToken cancellationToken)
    {
        // Case-insensitive because SQLite identifiers are, so "Price" and "price" count as one
        // column.
        var columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        await using var command = connection.CreateCommand();
        command.CommandText =
            $"PRAGMA table_info({QuoteIdentifier(tableName)});";

        await using var reader = await command.ExecuteReaderAsync(
            cancellationToken);

        while (await reader.ReadAsync(cancellationToken))
        {
            // table_info yields one row per column; a missing table yields no rows and an empty
            // set.
            columns.Add(
                reader.GetString(reader.GetOrdinal("name")));
        }

        return columns;
    }

private async Task<SqliteConnection> OpenConnectionAsync(
        DateTimeOffset timestampUtc,
        CancellationToken cancellationToken)
    {
        // SQLite creates the file but not its parent directories.
        Directory.CreateDirectory(_archiveRoot);

        // With pooling off, disposing the connection releases the day's file handle.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = GetArchivePath(timestampUtc),
            Pooling = false
        };

        var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync(cancellationToken);
        // Schema is checked on every open.
        await EnsureSchemaAsync(connection, cancellationToken);
        return connection;
    }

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
