/*
 * Appends runtime trace entries and broker diagnostic events to SQLite files, one file per local
 * calendar day under a root folder. Both AppendAsync overloads follow the same path: they wait on
 * a single semaphore, pick the day's file from the entry's timestamp, open a fresh unpooled
 * connection, create the schema on the first open of that path, insert one row and release the
 * semaphore. Because every write holds the semaphore, only one write runs at a time across both
 * entry kinds. The set of initialized paths lives only as long as this instance.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

public sealed class DailySqliteRuntimeTraceStore : IRuntimeTraceStore, IDiagnosticsStore
{
    /// <summary>
    /// Always absolute, so every database path built from it is absolute too.
    /// </summary>
    private readonly string _rootPath;
    /// <summary>
    /// Shared by both AppendAsync overloads, so a trace write and a diagnostic write never run at
    /// the same time.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly HashSet<string> _initializedDatabases = new(StringComparer.Ordinal);

    /// <summary>
    /// A relative root is resolved against the application's base directory rather than the current
    /// working directory, so the location does not change with the launch folder.
    /// </summary>
    public DailySqliteRuntimeTraceStore(string rootPath)
    {
        _rootPath = Path.IsPathRooted(rootPath)
            ? rootPath
            : Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, rootPath));
    }

    public async ValueTask AppendAsync(
        RuntimeTraceEntry entry,
        CancellationToken cancellationToken = default)
    {
        // The wait sits outside the try, so a cancelled wait throws without calling Release on a
        // semaphore it never acquired.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            var databasePath = ResolveDatabasePath(entry.TimestampUtc);
            // A new connection per entry, disposed when the method ends, so no file handle stays
            // open between writes.
            await using var connection = await OpenConnectionAsync(databasePath, cancellationToken).ConfigureAwait(false);

            var command = connection.CreateCommand();
            command.CommandText = """
                                  INSERT INTO runtime_trace (
                                      timestamp_utc,
                                      component,
                                      event_name,
                                      severity,
                                      message,
                                      payload
                                  ) VALUES (
                                      $timestamp_utc,
                                      $component,
                                      $event_name,
                                      $severity,
                                      $message,
                                      $payload
                                  );
                                  """;

            // The round-trip "O" format keeps the offset and sub-second precision. Text sorting
            // matches time order only while every stored value has the same offset.
            command.Parameters.AddWithValue("$timestamp_utc", entry.TimestampUtc.ToString("O"));
            command.Parameters.AddWithValue("$component", entry.Component);
            command.Parameters.AddWithValue("$event_name", entry.EventName);
            command.Parameters.AddWithValue("$severity", entry.Severity);
            command.Parameters.AddWithValue("$message", entry.Message);
            // A null payload is stored as SQL NULL, which the nullable payload column accepts.
            command.Parameters.AddWithValue("$payload", entry.Payload ?? (object)DBNull.Value);

            await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async ValueTask AppendAsync(
        IBrokerDiagnosticsEvent entry,
        CancellationToken cancellationToken = default)
    {
        // Same semaphore as the trace overload, and for the same reason the wait comes before the
        // try.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            var databasePath = ResolveDatabasePath(entry.TimestampUtc);
            await using var connection = await OpenConnectionAsync(databasePath, cancellationToken).ConfigureAwait(false);

            await InsertDiagnosticAsync(connection, entry, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Writes one broker diagnostic row; shared with SqliteDiagnosticsStore, whose table has the same columns.</summary>
    internal static async Task InsertDiagnosticAsync(
        SqliteConnection connection,
        IBrokerDiagnosticsEvent entry,
        CancellationToken cancellationToken)
    {
        var command = connection.CreateCommand();
        command.CommandText = """
                              INSERT INTO broker_diagnostics (
                                  timestamp_utc,
                                  severity,
                                  kind,
                                  source,
                                  message,
                                  request_id,
                                  instrument_key,
                                  error_code,
                                  payload
                              ) VALUES (
                                  $timestamp_utc,
                                  $severity,
                                  $kind,
                                  $source,
                                  $message,
                                  $request_id,
                                  $instrument_key,
                                  $error_code,
                                  $payload
                              );
                              """;

        command.Parameters.AddWithValue("$timestamp_utc", entry.TimestampUtc.ToString("O"));
        // Severity and kind are stored as their ToString text, not as numbers.
        command.Parameters.AddWithValue("$severity", entry.Severity.ToString());
        command.Parameters.AddWithValue("$kind", entry.Kind.ToString());
        command.Parameters.AddWithValue("$source", entry.Source);
        command.Parameters.AddWithValue("$message", entry.Message);
        // A missing request id or error code is stored as NULL rather than zero, so a real zero
        // stays distinct from an absent value.
        command.Parameters.AddWithValue("$request_id", entry.RequestId is null ? DBNull.Value : entry.RequestId.Value);
        command.Parameters.AddWithValue("$instrument_key", entry.InstrumentKey ?? (object)DBNull.Value);
        command.Parameters.AddWithValue("$error_code", entry.ErrorCode is null ? DBNull.Value : entry.ErrorCode.Value);
        command.Parameters.AddWithValue("$payload", entry.Payload ?? (object)DBNull.Value);

        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    public ValueTask<IReadOnlyList<IBrokerDiagnosticsEvent>> LoadRecentAsync(
        int take,
        CancellationToken cancellationToken = default)
    {
        return ValueTask.FromResult<IReadOnlyList<IBrokerDiagnosticsEvent>>(Array.Empty<IBrokerDiagnosticsEvent>());
    }

    private async ValueTask<SqliteConnection> OpenConnectionAsync(
        string databasePath,
        CancellationToken cancellationToken)
    {
        // Creates the root folder on the first write if it is missing, and does nothing if it
        // already exists. The fallback to the root only applies if no parent directory can be
        // taken from the path.
        Directory.CreateDirectory(Path.GetDirectoryName(databasePath) ?? _rootPath);

        // With pooling off, disposing the connection closes the file itself, so no pooled handle
        // keeps a finished day's file open.
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = databasePath,
            Pooling = false,
        };

        var connection = new SqliteConnection(builder.ToString());
        await connection.OpenAsync(cancellationToken).ConfigureAwait(false);

        // The schema runs only on the first open of each path within this instance, so a new day's
        // file gets its tables on its first write. The set is only touched while _gate is held,
        // which is why a plain HashSet is enough. If EnsureSchemaAsync throws, the path is not
        // marked and the next write to that file retries the schema.
        if (!_initializedDatabases.Contains(databasePath))
        {
            await EnsureSchemaAsync(connection, cancellationToken).ConfigureAwait(false);
            _initializedDatabases.Add(databasePath);
        }

        return connection;
    }

    /// <summary>
    /// Every statement is idempotent, so running it again is harmless. For example, after a process
    /// restart the initialized set is empty and the schema runs against an existing day file
    /// without changing it.
    /// </summary>
    private static async Task EnsureSchemaAsync(
        SqliteConnection connection,
        CancellationToken cancellationToken)
    {
        var command = connection.CreateCommand();
        // WAL mode is stored in the database file, so it only needs to be set once per file.
        command.CommandText = """
                              PRAGMA journal_mode = WAL;

                              CREATE TABLE IF NOT EXISTS schema_info (
                                  id INTEGER PRIMARY KEY CHECK (id = 1),
                                  schema_version INTEGER NOT NULL
                              );

                              INSERT INTO schema_info (id, schema_version)
                              VALUES (1, 1)
                              ON CONFLICT(id) DO NOTHING;

                              CREATE TABLE IF NOT EXISTS runtime_trace (
                                  id INTEGER PRIMARY KEY AUTOINCREMENT,
                                  timestamp_utc TEXT NOT NULL,
                                  component TEXT NOT NULL,
                                  event_name TEXT NOT NULL,
                                  severity TEXT NOT NULL,
                                  message TEXT NOT NULL,
                                  payload TEXT NULL
                              );

                              CREATE INDEX IF NOT EXISTS ix_runtime_trace_timestamp
                                  ON runtime_trace (timestamp_utc);

                              CREATE INDEX IF NOT EXISTS ix_runtime_trace_component_event
                                  ON runtime_trace (component, event_name, timestamp_utc);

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

                              CREATE INDEX IF NOT EXISTS ix_broker_diagnostics_timestamp
                                  ON broker_diagnostics (timestamp_utc);

                              CREATE INDEX IF NOT EXISTS ix_broker_diagnostics_kind_source
                                  ON broker_diagnostics (kind, source, timestamp_utc);
                              """;

        await command.ExecuteNonQueryAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The file is chosen by the machine's local date, not the UTC date. For example, an entry at
    /// 23:30 UTC on a machine at UTC+2 is 01:30 local time and goes into the file named for the
    /// next calendar day. Each file holds both tables.
    /// </summary>
    private string ResolveDatabasePath(DateTimeOffset timestampUtc)
    {
        var local = timestampUtc.ToLocalTime();
        return Path.Combine(_rootPath, $"{local:yyyy-MM-dd}.sqlite");
    }
}
