/*
 * Stores one decimal price per UTC tick, first in a dictionary. Once the dictionary reaches its
 * limit, prices move to a SQLite database in a fresh scratch subdirectory. AddFirst keeps only the
 * first price seen for a tick, and Find reads from whichever store is active. An exception inside
 * AddFirst, Find or Reset marks the index failed, after which every call except Dispose throws.
 * Reset and Dispose close the connection and delete the scratch subdirectory.
 */
using System.Buffers.Binary;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// Queryable financial benchmark price index. One primary row per UTC tick stores the
/// CLR decimal bit-shape without conversion or disposable file indexes. The scratch file
/// is process-owned; cleanup is bounded to its exact path.
/// </summary>
public sealed class SqliteBenchmarkPriceIndex : TALRIVO.Application.Abstractions.IBenchmarkPriceIndex, IDisposable
{
    public const int DefaultMemoryPriceLimit = 8192;
    /// <summary>
    /// Holds prices only until the first spill; it is emptied once they move to SQLite.
    /// </summary>
    private readonly Dictionary<long, decimal> _memory = new();
    private readonly int _memoryPriceLimit;
    private readonly string _scratchRoot;
    private string? _directory;
    private SqliteConnection? _connection;
    private SqliteTransaction? _transaction;
    private SqliteCommand? _insert, _find;
    /// <summary>
    /// _failed is never cleared, so an index that failed once stays unusable.
    /// </summary>
    private bool _disposed, _failed;
    /// <summary>
    /// Counts distinct ticks accepted, across both the dictionary and the database.
    /// </summary>
    public long Count { get; private set; }
    public int InMemoryCount => _memory.Count;
    public bool UsesDisk => _connection != null;

    public SqliteBenchmarkPriceIndex(string? scratchRoot = null, int memoryPriceLimit = DefaultMemoryPriceLimit)
    {
        // The limit must lie between 1 and 1,000,000 inclusive.
        if (memoryPriceLimit is < 1 or > 1_000_000)
            throw new ArgumentOutOfRangeException(nameof(memoryPriceLimit));
        // The root is made absolute here, so Spill and cleanup always work with full paths.
        _scratchRoot = Path.GetFullPath(scratchRoot ?? Path.Combine(Path.GetTempPath(), "dornera-ftf-index"));
        _memoryPriceLimit = memoryPriceLimit;
    }

    public void AddFirst(DateTimeOffset timestamp, decimal price)
    {
        EnsureUsable();
        try
        {
            var ticks = timestamp.UtcTicks;
            if (_connection is null)
            {
                // A repeated tick is ignored: the first price wins and Count does not change.
                if (_memory.ContainsKey(ticks)) return;
                // With the default limit of 8192, ticks 1 to 8192 stay in memory. The 8193rd
                // distinct tick calls Spill, which copies those 8192 prices to SQLite; this tick
                // is then inserted, and Count becomes 8193.
                if (_memory.Count < _memoryPriceLimit)
                {
                    _memory.Add(ticks, price);
                    Count++;
                    return;
                }
                Spill();
            }
            // Insert reports true only when a row was added. ON CONFLICT DO NOTHING affects 0 rows
            // for a tick already stored, so duplicates on disk leave Count unchanged.
            if (Insert(ticks, price)) Count++;
        }
        catch { _failed = true; throw; }
    }

    public decimal? Find(DateTimeOffset timestamp)
    {
        EnsureUsable();
        try
        {
            if (_connection is null)
                return _memory.TryGetValue(timestamp.UtcTicks, out var remembered) ? remembered : null;

            // _find is set together with _connection in Spill, so it is not null here.
            _find!.Parameters["$ticks"].Value = timestamp.UtcTicks;
            var value = _find.ExecuteScalar();
            if (value is null) return null;
            // The blob must be exactly 16 bytes: the four little-endian Int32 values that Insert
            // writes.
            if (value is not byte[] bytes || bytes.Length != 16)
                throw new InvalidDataException("Invalid temporary benchmark price.");
            var bits = new int[4];
            for (var i = 0; i < bits.Length; i++)
                bits[i] = BinaryPrimitives.ReadInt32LittleEndian(bytes.AsSpan(i * 4, 4));
            return new decimal(bits);
        }
        catch { _failed = true; throw; }
    }

    /// <summary>Releases only the process-owned scratch database while retaining this handle.</summary>
    public void Reset()
    {
        EnsureUsable();
        try
        {
            // After Reset, a later spill creates a new subdirectory under the same root.
            ReleaseDisk();
            _memory.Clear();
            Count = 0;
        }
        catch { _failed = true; throw; }
    }

    private void Spill()
    {
        // Each spill gets its own GUID-named subdirectory. On non-Windows systems, it is created
        // with read, write and execute permission for the owner only.
        Directory.CreateDirectory(_scratchRoot);
        _directory = Path.Combine(_scratchRoot, Guid.NewGuid().ToString("N"));
        if (OperatingSystem.IsWindows()) Directory.CreateDirectory(_directory);
        else Directory.CreateDirectory(_directory,
            UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var builder = new SqliteConnectionStringBuilder
        {
            DataSource = Path.Combine(_directory, "prices.sqlite"),
            Mode = SqliteOpenMode.ReadWriteCreate,
            Pooling = false
        };
        // Pooling is off, so disposing the connection closes the file before ReleaseDisk deletes
        // the directory.
        _connection = new SqliteConnection(builder.ToString());
        _connection.Open();
        using (var pragma = _connection.CreateCommand())
        {
            // Turns off the journal and syncing, sets a 2048 KiB cache (negative means KiB),
            // disables memory mapping and keeps temporary data in files. The CHECK rejects any
            // blob other than 16 bytes.
            pragma.CommandText = """
                PRAGMA journal_mode=OFF;
                PRAGMA synchronous=OFF;
                PRAGMA cache_size=-2048;
                PRAGMA mmap_size=0;
                PRAGMA temp_store=FILE;
                CREATE TABLE prices (utc_ticks INTEGER PRIMARY KEY, value BLOB NOT NULL CHECK(length(value)=16));
                """;
            pragma.ExecuteNonQuery();
        }
        // This one transaction stays open for the whole life of the disk store. Every insert and
        // lookup runs inside it until ReleaseDisk disposes it.
        _transaction = _connection.BeginTransaction();
        _insert = _connection.CreateCommand();
        _insert.Transaction = _transaction;
        _insert.CommandText = "INSERT INTO prices(utc_ticks,value) VALUES($ticks,$value) ON CONFLICT(utc_ticks) DO NOTHING";
        _insert.Parameters.Add("$ticks", SqliteType.Integer);
        _insert.Parameters.Add("$value", SqliteType.Blob);
        _insert.Prepare();
        _find = _connection.CreateCommand();
        _find.Transaction = _transaction;
        _find.CommandText = "SELECT value FROM prices WHERE utc_ticks=$ticks";
        _find.Parameters.Add("$ticks", SqliteType.Integer);
        _find.Prepare();
        // The moved keys are already distinct, and Count already includes them, so the return
        // values are not used.
        foreach (var price in _memory) Insert(price.Key, price.Value);
        _memory.Clear();
        // TrimExcess releases the dictionary's capacity, since it stays empty from now on.
        _memory.TrimExcess();
    }

    private bool Insert(long ticks, decimal price)
    {
        // GetBits yields lo, mid, hi and flags; for example, 1.5m gives {15, 0, 0, 0x00010000}
        // (scale 1 in bits 16–23).
        Span<int> bits = stackalloc int[4];
        decimal.GetBits(price, bits);
        var bytes = new byte[16];
        for (var i = 0; i < bits.Length; i++)
            BinaryPrimitives.WriteInt32LittleEndian(bytes.AsSpan(i * 4, 4), bits[i]);
        _insert!.Parameters["$ticks"].Value = ticks;
        _insert.Parameters["$value"].Value = bytes;
        return _insert.ExecuteNonQuery() == 1;
    }

    private void EnsureUsable()
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        if (_failed) throw new InvalidOperationException(
            "The temporary benchmark index failed. Reconstruct the run with a new index.");
    }

    private void ReleaseDisk()
    {
        // The inner finally disposes the connection even if disposing the transaction throws. The
        // outer finally deletes the scratch directory even if any disposal throws.
        try
        {
            _find?.Dispose(); _find = null;
            _insert?.Dispose(); _insert = null;
            try { _transaction?.Dispose(); }
            finally { _transaction = null; _connection?.Dispose(); _connection = null; }
        }
        finally
        {
            if (_directory != null && Directory.Exists(_directory)) Directory.Delete(_directory, true);
            _directory = null;
        }
    }

    public void Dispose()
    {
        // Dispose may run more than once, because ReleaseDisk checks each field for null and
        // clears it.
        _disposed = true;
        _memory.Clear();
        ReleaseDisk();
    }
}
