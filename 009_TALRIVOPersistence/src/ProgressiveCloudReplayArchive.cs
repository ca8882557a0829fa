using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// One cloud recording played from a local SQLite cache that is filled page by page from the cloud
/// while playback reads past what is cached, so a replay starts before the whole recording has
/// downloaded and a second read comes from the cache. The file is tied to the recording's
/// signature; a cache written for another signature is started again.
/// </summary>
public sealed class ProgressiveCloudReplayArchive(
    string cachePath,
    string signature,
    ReplayInstrument definition,
    long eventCount,
    DateTimeOffset knownEnd,
    Func<long, CancellationToken, Task<IReadOnlyList<ReplayEvent>>> readPage) : IReplayArchive, IAsyncDisposable
{
    private static readonly ConcurrentDictionary<string, int> Pins = new(StringComparer.OrdinalIgnoreCase);
    private readonly SemaphoreSlim _download = new(1, 1);
    private IDisposable? _lease = Pin(cachePath);

    public string CachePath { get; } = Path.GetFullPath(cachePath);

    /// <summary>Keeps a cache file from Prune until the returned lease is disposed.</summary>
    public static IDisposable Pin(string path)
    {
        var key = Path.GetFullPath(path);
        Pins.AddOrUpdate(key, 1, (_, count) => count + 1);
        return new Lease(key);
    }

    /// <summary>Deletes the cache files of the folder that no playback or backtest holds.</summary>
    public static void Prune(string directory)
    {
        if (!Directory.Exists(directory)) return;
        foreach (var file in Directory.EnumerateFiles(directory, "*.sqlite"))
        {
            if (Pins.TryGetValue(Path.GetFullPath(file), out var count) && count > 0) continue;
            try
            {
                foreach (var part in new[] { file, file + "-wal", file + "-shm" })
                    if (File.Exists(part)) File.Delete(part);
            }
            catch (IOException) { }
        }
    }

    /// <summary>
    /// Downloads the first page when the cache is empty, so the recording's start is known; the
    /// descriptor is a preview whose count is the cloud's until the events have been read.
    /// </summary>
    public async Task<ReplayArchiveDescriptor> InspectAsync(string path, CancellationToken cancellationToken = default)
    {
        if (await CachedCountAsync(cancellationToken) == 0) await DownloadNextAsync(0, cancellationToken);
        await using var connection = await OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT MIN(available_utc) FROM replay_events";
        var start = await command.ExecuteScalarAsync(cancellationToken) is string first
            ? DateTimeOffset.Parse(first, CultureInfo.InvariantCulture)
            : throw new InvalidDataException("The cloud recording holds no events.");
        return new ReplayArchiveDescriptor(CachePath, start, knownEnd > start ? knownEnd : start, eventCount, eventCount, HasReceptionOrder: true,
            "Cloud market history, downloaded while it plays; its integrity is checked once it has been read.")
        {
            SourceFingerprint = ReplayPreviewArchive.PreviewFingerprint,
            SourceRecordingId = signature,
            Kind = ReplayRecordingKind.CloudManifest,
            MarketDates = [DateOnly.FromDateTime(start.UtcDateTime)]
        };
    }

    /// <summary>
    /// The instrument definition first, then the cached events, then each further page as it
    /// arrives (stored before it is returned), until the cloud's count is reached or a page is empty.
    /// </summary>
    public async IAsyncEnumerable<ReplayEvent> ReadAsync(ReplayArchiveDescriptor archive,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var read = 0L;
        var definitionSent = false;
        while (read < eventCount)
        {
            var page = new List<ReplayEvent>();
            await using (var connection = await OpenAsync(cancellationToken))
            await using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT sequence, available_utc, payload FROM replay_events WHERE sequence > $after ORDER BY sequence LIMIT 1000";
                command.Parameters.AddWithValue("$after", read);
                await using var reader = await command.ExecuteReaderAsync(cancellationToken);
                while (await reader.ReadAsync(cancellationToken))
                    page.Add((JsonSerializer.Deserialize<ReplayEvent>(reader.GetString(2)) ?? throw new InvalidDataException("Invalid cached cloud event.")) with
                    {
                        Sequence = reader.GetInt64(0),
                        AvailableAtUtc = DateTimeOffset.Parse(reader.GetString(1), CultureInfo.InvariantCulture)
                    });
            }
            if (page.Count == 0 && !await DownloadNextAsync(read, cancellationToken)) yield break;
            foreach (var item in page)
            {
                if (!definitionSent)
                {
                    definitionSent = true;
                    yield return new ReplayEvent
                    {
                        Kind = ReplayEventKind.Instrument, InstrumentKey = definition.Instrument.StableKey, IsContext = true,
                        AvailableAtUtc = item.AvailableAtUtc, Definition = definition
                    };
                }
                read = item.Sequence;
                yield return item;
            }
        }
    }

    public ValueTask DisposeAsync()
    {
        Interlocked.Exchange(ref _lease, null)?.Dispose();
        _download.Dispose();
        return ValueTask.CompletedTask;
    }

    private async Task<long> CachedCountAsync(CancellationToken cancellationToken)
    {
        await using var connection = await OpenAsync(cancellationToken);
        await using var command = connection.CreateCommand();
        command.CommandText = "SELECT COUNT(*) FROM replay_events";
        return (long)(await command.ExecuteScalarAsync(cancellationToken))!;
    }

    /// <summary>Fetches the page after the cached events (once, when several readers wait); false when the cloud has no more.</summary>
    private async Task<bool> DownloadNextAsync(long cached, CancellationToken cancellationToken)
    {
        await _download.WaitAsync(cancellationToken);
        try
        {
            var offset = await CachedCountAsync(cancellationToken);
            if (offset > cached) return true;
            if (offset >= eventCount) return false;
            var events = await readPage(offset, cancellationToken);
            if (events.Count == 0) return false;
            await using var connection = await OpenAsync(cancellationToken);
            await using var transaction = (SqliteTransaction)await connection.BeginTransactionAsync(cancellationToken);
            await using var insert = connection.CreateCommand();
            insert.Transaction = transaction;
            insert.CommandText = "INSERT INTO replay_events(sequence, available_utc, payload) VALUES($sequence, $available, $payload)";
            foreach (var item in events)
            {
                insert.Parameters.Clear();
                insert.Parameters.AddWithValue("$sequence", ++offset);
                insert.Parameters.AddWithValue("$available", item.AvailableAtUtc.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
                insert.Parameters.AddWithValue("$payload", JsonSerializer.Serialize(item));
                await insert.ExecuteNonQueryAsync(cancellationToken);
            }
            await transaction.CommitAsync(cancellationToken);
            return true;
        }
        finally { _download.Release(); }
    }

    /// <summary>Opens the cache in the journal's format, starting it again when it belongs to another signature.</summary>
    private async Task<SqliteConnection> OpenAsync(CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(CachePath)!);
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = CachePath, Pooling = false, DefaultTimeout = 10 }.ToString());
        try
        {
            await connection.OpenAsync(cancellationToken);
            await using var command = connection.CreateCommand();
            command.CommandText = """
                CREATE TABLE IF NOT EXISTS replay_info (version INTEGER NOT NULL);
                INSERT INTO replay_info SELECT 2 WHERE NOT EXISTS (SELECT 1 FROM replay_info);
                CREATE TABLE IF NOT EXISTS replay_events (sequence INTEGER PRIMARY KEY, available_utc TEXT NOT NULL, payload TEXT NOT NULL);
                CREATE TABLE IF NOT EXISTS cloud_cache (signature TEXT NOT NULL);
                INSERT INTO cloud_cache SELECT $signature WHERE NOT EXISTS (SELECT 1 FROM cloud_cache);
                SELECT signature FROM cloud_cache;
                """;
            command.Parameters.AddWithValue("$signature", signature);
            if ((string?)await command.ExecuteScalarAsync(cancellationToken) != signature)
            {
                command.Parameters.Clear();
                command.CommandText = "DELETE FROM replay_events; UPDATE cloud_cache SET signature = $signature;";
                command.Parameters.AddWithValue("$signature", signature);
                await command.ExecuteNonQueryAsync(cancellationToken);
            }
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    private sealed class Lease(string key) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0) Pins.AddOrUpdate(key, 0, (_, count) => Math.Max(0, count - 1));
        }
    }
}
