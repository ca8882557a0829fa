using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// Keeps broker diagnostics in the workspace database, so the most recent ones can be loaded back
/// at startup.
/// </summary>
public sealed class SqliteDiagnosticsStore : IDiagnosticsStore
{
    private readonly string _databasePath;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public SqliteDiagnosticsStore(string databasePath)
    {
        _databasePath = Path.GetFullPath(databasePath);
    }

    public async ValueTask AppendAsync(IBrokerDiagnosticsEvent entry, CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
            await DailySqliteRuntimeTraceStore.InsertDiagnosticAsync(connection, entry, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Returns at most take of the newest entries, newest first; a database not yet written gives
    /// an empty list.
    /// </summary>
    public async ValueTask<IReadOnlyList<IBrokerDiagnosticsEvent>> LoadRecentAsync(int take, CancellationToken cancellationToken = default)
    {
        if (take <= 0 || !File.Exists(_databasePath))
        {
            return Array.Empty<IBrokerDiagnosticsEvent>();
        }

        await using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await using var command = connection.CreateCommand();
        command.CommandText = """
                              SELECT timestamp_utc, severity, kind, source, message, request_id, instrument_key, error_code, payload
                              FROM broker_diagnostics
                              ORDER BY id DESC
                              LIMIT $take;
                              """;
        command.Parameters.AddWithValue("$take", take);
        var entries = new List<IBrokerDiagnosticsEvent>();
        await using var reader = await command.ExecuteReaderAsync(cancellationToken).ConfigureAwait(false);
        while (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))
        {
            entries.Add(new IBrokerDiagnosticsEvent
            {
                TimestampUtc = DateTimeOffset.Parse(reader.GetString(0), System.Globalization.CultureInfo.InvariantCulture),
                // A name from an older build that no longer parses falls back to the enum's default.
                Severity = Enum.TryParse<BrokerDiagnosticSeverity>(reader.GetString(1), out var severity) ? severity : default,
                Kind = Enum.TryParse<BrokerDiagnosticKind>(reader.GetString(2), out var kind) ? kind : default,
                Source = reader.GetString(3),
                Message = reader.GetString(4),
                RequestId = reader.IsDBNull(5) ? null : reader.GetInt32(5),
                InstrumentKey = reader.IsDBNull(6) ? string.Empty : reader.GetString(6),
                ErrorCode = reader.IsDBNull(7) ? null : reader.GetInt32(7),
                Payload = reader.IsDBNull(8) ? string.Empty : reader.GetString(8)
            });
        }

        return entries;
    }

    private async Task<SqliteConnection> OpenConnectionAsync(CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_databasePath)!);
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder
        {
            DataSource = _databasePath,
            Pooling = false
        }.ToString());
        try
        {
            await connection.OpenAsync(cancellationToken).ConfigureAwait(false);
            await using var schema = connection.CreateCommand();
            schema.CommandText = """
                                 PRAGMA busy_timeout = 5000;
                                 CREATE TABLE IF NOT EXISTS broker_diagnostics (
                                     id INTEGER PRIMARY KEY AUTOINCREMENT,
                                     timestamp_utc TEXT NOT NULL,
                                     severity TEXT NOT NULL,
                                     kind TEXT NOT NULL,
                                     source TEXT NOT NULL,
                                     message TEXT NOT NULL,
                                     request_id INTEGER NULL,
                                     instrument_key TEXT NULL,
                                     error_code INTEGER NULL,
                                     payload TEXT NULL
                                 );
                                 """;
            await schema.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }
}
