/*
 * Records start and completion markers for one writer segment in a SQLite business journal table.
 * Callers hold the writer through a Lease, which owns the one-slot gate until it is disposed.
 * BeforeAppendAsync inserts the start marker in the caller's transaction on the first tracked
 * write, and later calls verify that the marker is still present. CompleteAsync appends the
 * completion marker once no lease is active. Write failures and leases that never confirm a commit
 * are recorded, and CompleteAsync then refuses to certify the segment.
 */
using System.Globalization;
using System.Text.Json;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

internal sealed class BusinessCaptureWriter
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly string _path;
    private readonly bool _trading;
    private readonly bool _enabled;
    private readonly string _prefix;
    private readonly string? _segment;
    /// <summary>
    /// Marker ids are fixed for the writer's lifetime, so a retried start or completion reuses the
    /// same row id.
    /// </summary>
    private readonly string _startId = Guid.NewGuid().ToString("N");
    private readonly string _endId = Guid.NewGuid().ToString("N");
    /// <summary>
    /// These flags are volatile because EnterAsync reads them before taking the gate.
    /// </summary>
    private volatile bool _closing;
    private volatile bool _abandonRequested;
    private bool _closed;
    private bool _started;
    /// <summary>
    /// Cached marker text lets a retry insert identical JSON and lets verification compare exact
    /// payloads.
    /// </summary>
    private string? _startPayload;
    private string? _endPayload;
    private Exception? _failure;
    private Lease? _active;

    public BusinessCaptureWriter(string path, bool trading, bool enabled)
    {
        _path = path;
        _trading = trading;
        _enabled = enabled;
        _prefix = trading ? "trading" : "portfolio";
        _segment = Guid.NewGuid().ToString("N");
    }

    public string? Segment => _enabled ? _segment : null;

    public async Task<Lease> EnterAsync(CancellationToken token)
    {
        ObjectDisposedException.ThrowIf(_closing, this);
        await _gate.WaitAsync(token);
        // Closing can be requested while waiting, so it is checked again; the slot just acquired
        // is released before throwing.
        if (_closing) { _gate.Release(); throw new ObjectDisposedException("Business journal writer"); }
        // BeforeAppendAsync finds the current lease through _active, so writes must happen inside
        // this lease.
        return _active = new Lease(this);
    }

    public static async Task EnsureColumnAsync(SqliteConnection connection, string prefix, CancellationToken token)
    {
        await using var transaction = connection.BeginTransaction();
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT COUNT(*) FROM pragma_table_info($table) WHERE name='capture_segment'";
        command.Parameters.AddWithValue("$table", prefix + "_events");
        // The column is added only when it is absent, inside a transaction, so an existing column
        // is left alone.
        if (Convert.ToInt64(await command.ExecuteScalarAsync(token)) == 0)
        {
            command.Parameters.Clear();
            command.CommandText = $"ALTER TABLE {prefix}_events ADD COLUMN capture_segment TEXT";
            await command.ExecuteNonQueryAsync(token);
        }
        transaction.Commit();
    }

    public async Task BeforeAppendAsync(SqliteConnection connection, SqliteTransaction transaction, DateTimeOffset received, CancellationToken token)
    {
        if (!_enabled) return;
        var lease = _active ?? throw new InvalidOperationException("Capture writes require the shared writer lease.");
        lease.Touched = true;
        // _started is set only after a lease commits, so later writes just confirm the committed
        // start marker with this segment still exists.
        if (_started)
        {
            await using var verify = connection.CreateCommand();
            verify.Transaction = transaction;
            verify.CommandText = $"SELECT payload FROM {_prefix}_events WHERE id=$id AND capture_segment=$segment";
            verify.Parameters.AddWithValue("$id", _startId);
            verify.Parameters.AddWithValue("$segment", _segment);
            if ((string?)await verify.ExecuteScalarAsync(token) != _startPayload) throw new InvalidDataException("The active business recording was removed or replaced.");
            return;
        }
        // If the transaction that inserted the start marker rolled back, _started stays false and
        // the next write inserts the same cached payload again.
        if (_startPayload is null) _startPayload = Marker(_startId, RecordingCapturePhase.Started, received);
        await using var upgrade = connection.CreateCommand();
        upgrade.Transaction = transaction;
        // Trading tables get version 21 and portfolio tables version 3, the same values
        // CompleteAsync later checks.
        upgrade.CommandText = $"UPDATE {_prefix}_info SET version={(_trading ? 21 : 3)}";
        await upgrade.ExecuteNonQueryAsync(token);
        await InsertAsync(connection, transaction, _startId, _startPayload, token);
        // Started stays on the lease until Committed promotes it to the writer.
        lease.Started = true;
    }

    /// <summary>
    /// Taking and releasing the gate waits for any active lease to finish; afterwards EnterAsync
    /// refuses new leases and CompleteAsync throws.
    /// </summary>
    public async Task AbandonAsync(CancellationToken token = default)
    {
        _abandonRequested = true;
        _closing = true;
        await _gate.WaitAsync(token);
        _gate.Release();
    }

    public async Task CompleteAsync(CancellationToken token = default)
    {
        _closing = true;
        await _gate.WaitAsync(token);
        try
        {
            _closing = true;
            if (_closed) return;
            if (_abandonRequested) throw new IOException("Business capture was abandoned; its recorded prefix remains incomplete.");
            if (_failure is not null) throw new IOException("A business capture write failed; the segment cannot be certified closed.", _failure);
            // A disabled writer, or one whose start marker never committed, closes without writing
            // a completion marker.
            if (!_enabled || !_started) { _closed = true; return; }
            // A separate unpooled read-write connection is used, with a 10-second busy timeout.
            await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = _path, Mode = SqliteOpenMode.ReadWrite, Pooling = false, DefaultTimeout = 10 }.ToString());
            await connection.OpenAsync(token);
            await using var transaction = connection.BeginTransaction();
            await using var command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = $"SELECT payload FROM {_prefix}_events WHERE id=$id AND capture_segment=$segment";
            command.Parameters.AddWithValue("$id", _startId); command.Parameters.AddWithValue("$segment", _segment);
            if ((string?)await command.ExecuteScalarAsync(token) != _startPayload) throw new InvalidDataException("The business recording identity changed before closure.");
            command.Parameters.Clear();
            command.CommandText = $"SELECT version FROM {_prefix}_info";
            if (Convert.ToInt32(await command.ExecuteScalarAsync(token)) != (_trading ? 21 : 3))
                throw new InvalidDataException("The business capture format changed before closure.");
            command.CommandText = $"SELECT payload FROM {_prefix}_events WHERE id=$id";
            command.Parameters.AddWithValue("$id", _endId);
            // A completion marker that already exists must match the cached one; this lets a retry
            // after an uncertain commit finish without inserting twice.
            if (await command.ExecuteScalarAsync(token) as string is { } ended)
            {
                if (_endPayload is null || ended != _endPayload) throw new InvalidDataException("The business completion identity changed.");
                _closed = true;
                return;
            }
            // The completion time is the later of now and every recorded ReceivedAtUtc; with now
            // at 10:00 and an event at 10:05, it is 10:05.
            var floor = DateTimeOffset.UtcNow;
            command.Parameters.Clear();
            command.CommandText = $"SELECT json_extract(payload,'$.ReceivedAtUtc') FROM {_prefix}_events";
            await using (var reader = await command.ExecuteReaderAsync(token))
                while (await reader.ReadAsync(token))
                {
                    var value = DateTimeOffset.Parse(reader.GetString(0), CultureInfo.InvariantCulture);
                    if (value > floor)
                        floor = value;
                }
            // The payload from an earlier attempt is reused so that the check above can match it
            // on a retry.
            _endPayload ??= Marker(_endId, RecordingCapturePhase.Completed, floor);
            await InsertAsync(connection, transaction, _endId, _endPayload, token);
            transaction.Commit();
            _closed = true;
        }
        finally { _gate.Release(); }
    }

    private string Marker(string id, RecordingCapturePhase phase, DateTimeOffset received)
    {
        // ObservedAtUtc is always the current time, while ReceivedAtUtc comes from the caller.
        var capture = new RecordingCaptureEvent(_segment!, phase, DateTimeOffset.UtcNow);
        return _trading
            ? JsonSerializer.Serialize(new TradingEvent { Id = id, Account = "$capture", Connection = "$capture", Generation = _segment, Kind = TradingEventKind.Capture, ReceivedAtUtc = received, Capture = capture })
            : JsonSerializer.Serialize(new PortfolioEvent { Id = id, Account = "$capture", Connection = "$capture", Generation = _segment!, Kind = PortfolioEventKind.Capture, ReceivedAtUtc = received, Capture = capture });
    }

    private async Task InsertAsync(SqliteConnection connection, SqliteTransaction transaction, string id, string payload, CancellationToken token)
    {
        await using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = $"INSERT INTO {_prefix}_events(id,account,payload,capture_segment) VALUES($id,'$capture',$payload,$segment)";
        command.Parameters.AddWithValue("$id", id); command.Parameters.AddWithValue("$payload", payload); command.Parameters.AddWithValue("$segment", _segment);
        await command.ExecuteNonQueryAsync(token);
    }

    /// <summary>
    /// Holds the writer's gate from EnterAsync until Dispose, and tracks whether this lease's
    /// writes confirmed their transaction.
    /// </summary>
    internal sealed class Lease : IDisposable
    {
        private readonly BusinessCaptureWriter _owner;
        private bool _committed;
        private bool _disposed;
        internal bool Touched;
        internal bool Started;
        public Lease(BusinessCaptureWriter owner) { _owner = owner; }
        /// <summary>
        /// Only an enabled writer, one that has a segment, marks the lease as expecting a write.
        /// </summary>
        public void ExpectWrite() { if (_owner.Segment is not null) Touched = true; }
        public void Failed(Exception error)
        { if (_owner.Segment is not null && (error is IOException or SqliteException { SqliteErrorCode: not 19 })) _owner._failure ??= error; }
        public void Committed() { _committed = true; if (Started) _owner._started = true; }
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            // A tracked write whose commit was never confirmed poisons completion, because the
            // journal may or may not contain it.
            if (Touched && !_committed) _owner._failure ??= new IOException("A tracked business write did not confirm its transaction.");
            _owner._active = null;
            _owner._gate.Release();
        }
    }
}
