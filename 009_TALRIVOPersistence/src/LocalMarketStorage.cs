using System.Globalization;
using System.Text.Json;
using TALRIVO.Application.Abstractions;
using Microsoft.Data.Sqlite;

namespace TALRIVO.Persistence;

/// <summary>
/// Lists what the workstation keeps on this computer and plans deletions. A planned cleanup is
/// only carried out by ReconcileAsync at the next start, when no archive is open, and each file is
/// checked again then.
/// </summary>
public sealed class LocalMarketStorage
{
    /// <summary>
    /// Both files live directly in the root and are left out of the inventory.
    /// </summary>
    private const string PlanName = "storage-cleanup.json";
    private const string ResultName = "storage-cleanup-result.json";
    /// <summary>
    /// A file last written less than a day ago is protected. One written at 10:00 UTC stays
    /// protected until 10:00 UTC the next day.
    /// </summary>
    private static readonly TimeSpan RecentWindow = TimeSpan.FromDays(1);
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };
    private readonly string _root;
    private readonly Func<CancellationToken, Task<IReadOnlyList<Guid>>>? _retirementAcknowledgementReader;

    public LocalMarketStorage(
        string root,
        Func<CancellationToken, Task<IReadOnlyList<Guid>>>? retirementAcknowledgementReader = null)
    {
        _root = Path.GetFullPath(root);
        _retirementAcknowledgementReader = retirementAcknowledgementReader;
    }

    public bool HasPendingCleanup => File.Exists(Path.Combine(_root, PlanName));

    public Task<LocalStorageInventory> InspectAsync(CancellationToken token = default) =>
        InspectAsync(_root, _retirementAcknowledgementReader, token);

    public async Task<string?> PendingSummaryAsync(CancellationToken token = default)
    {
        var plan = await ReadAsync<CleanupPlan>(Path.Combine(_root, PlanName), token);
        return plan is null
            ? null
            : $"{plan.Items.Count} file(s), {plan.Items.Sum(item => item.Bytes):N0} bytes, will be deleted at the next start.";
    }

    public async Task<string?> LastResultAsync(CancellationToken token = default) =>
        (await ReadAsync<CleanupResult>(Path.Combine(_root, ResultName), token))?.Message;

    /// <summary>
    /// Plans the deletion of the given items. With confirmedOnly, a file is deleted only if its
    /// upload is then confirmed for the same recording and sequence; with sendFirst the upload may
    /// still be running now.
    /// </summary>
    public async Task QueueCleanupAsync(
        IReadOnlyList<LocalStorageItem> items,
        bool confirmedOnly,
        CancellationToken token = default,
        bool sendFirst = false)
    {
        if (items.Count == 0) throw new ArgumentException("Select files to delete.", nameof(items));
        if (HasPendingCleanup) throw new InvalidOperationException("A cleanup is already planned. Cancel it before planning another.");
        foreach (var item in items)
        {
            // With confirmedOnly and no sendFirst, the upload must already be confirmed now.
            // Otherwise CanDelete is enough here, and confirmation is tested again in
            // ReconcileAsync.
            var allowed = confirmedOnly && !sendFirst ? item.CanRelease : item.CanDelete;
            if (!allowed) throw new InvalidOperationException("This file is protected and cannot be deleted: " + item.Key);
        }

        // SourceId and LastSequence are recorded so ReconcileAsync can tell whether the recording
        // changed since planning.
        var plan = new CleanupPlan(DateTimeOffset.UtcNow, confirmedOnly,
            items.Select(item => new PlannedFile(item.Key, item.Bytes, item.SourceId, item.LastSequence)).ToList());
        await WriteAsync(Path.Combine(_root, PlanName), plan, token);
    }

    public Task CancelCleanupAsync(CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        // File.Delete does not throw for a missing file, so cancelling with no plan does nothing.
        File.Delete(Path.Combine(_root, PlanName));
        return Task.CompletedTask;
    }

    /// <summary>
    /// Carries out a planned cleanup, at most activeMaximum files per pass. A file that became
    /// protected, changed, or whose confirmed upload cannot be shown again is kept; files not
    /// reached stay planned for a later pass.
    /// </summary>
    public static async Task ReconcileAsync(
        string root,
        Func<CancellationToken, Task<IReadOnlyList<Guid>>>? retirementAcknowledgementReader,
        int activeMaximum,
        CancellationToken token = default)
    {
        root = Path.GetFullPath(root);
        var planPath = Path.Combine(root, PlanName);
        var plan = await ReadAsync<CleanupPlan>(planPath, token);
        // With no plan, no result file is written and the previous result stays.
        if (plan is null) return;
        var inventory = await InspectAsync(root, retirementAcknowledgementReader, token);
        var current = inventory.Items.ToDictionary(item => item.Key, StringComparer.Ordinal);
        int deleted = 0, kept = 0;
        long freed = 0;
        var remaining = new List<PlannedFile>();
        foreach (var planned in plan.Items)
        {
            token.ThrowIfCancellationRequested();
            // Kept files count toward the limit as well as deleted ones. With activeMaximum 2 and
            // 5 planned files, two are decided and three are written back. A value of 0 or less
            // decides none.
            if (deleted + kept >= activeMaximum) { remaining.Add(planned); continue; }
            // A file that is gone counts as kept.
            if (!current.TryGetValue(planned.Key, out var item)) { kept++; continue; }
            // Sameness is required only for confirmedOnly plans. Otherwise a file that grew is
            // still deleted if CanDelete.
            var unchanged = item.SourceId == planned.SourceId && item.LastSequence == planned.LastSequence;
            var allowed = plan.ConfirmedOnly ? item.CanRelease && unchanged : item.CanDelete;
            if (!allowed) { kept++; continue; }
            var path = Path.Combine(root, planned.Key);
            // The sidecars go first and the database file last.
            foreach (var suffix in new[] { "-wal", "-shm", "-journal", "" })
                File.Delete(path + suffix);
            deleted++;
            // Freed bytes come from the current inventory, sidecars included, not from the plan.
            freed += item.Bytes;
        }

        await WriteAsync(Path.Combine(root, ResultName), new CleanupResult(DateTimeOffset.UtcNow,
            $"Cleanup deleted {deleted} file(s) and freed {freed:N0} bytes; {kept} file(s) were kept because they changed or are protected."), token);
        // The result is written before the plan is rewritten. The rewritten plan holds only files
        // not reached in this pass.
        if (remaining.Count > 0) await WriteAsync(planPath, plan with { Items = remaining }, token);
        else File.Delete(planPath);
    }

    /// <summary>
    /// Market journals (archives/market) are sent to the cloud and get an upload state from the
    /// sync cursors; daily archives hold history and charts; logs are diagnostics; the rest keeps
    /// the workstation running and is never offered for deletion.
    /// </summary>
    public static async Task<LocalStorageInventory> InspectAsync(
        string root,
        Func<CancellationToken, Task<IReadOnlyList<Guid>>>? retirementAcknowledgementReader,
        CancellationToken token = default)
    {
        root = Path.GetFullPath(root);
        var items = new List<LocalStorageItem>();
        // A missing root gives an empty inventory.
        if (!Directory.Exists(root)) return new LocalStorageInventory(items, 0, FreeBytes(root));
        SyncState? sync = null;
        string? syncError = null;
        // A sync file that cannot be read does not stop the listing. Its message becomes the Error
        // of each market journal. A missing file leaves both null.
        try { sync = await ReadAsync<SyncState>(Path.Combine(root, "cloud", "market-sync.json"), token); }
        catch (Exception error) when (error is JsonException or IOException) { syncError = error.Message; }
        IReadOnlyCollection<Guid> removed = retirementAcknowledgementReader is null ? [] : await retirementAcknowledgementReader(token);
        var market = Path.Combine(root, "archives", "market");
        var now = DateTimeOffset.UtcNow;
        // Ordinal ordering keeps the list the same from one run to the next.
        foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
        {
            token.ThrowIfCancellationRequested();
            var info = new FileInfo(file);
            // SQLite sidecars are counted with their database, not listed on their own.
            if (info.Name.EndsWith("-wal", StringComparison.Ordinal) || info.Name.EndsWith("-shm", StringComparison.Ordinal)
                || info.Name.EndsWith("-journal", StringComparison.Ordinal) || info.Name is PlanName or ResultName) continue;
            var key = Path.GetRelativePath(root, file);
            var bytes = info.Length + Sidecars(file).Sum(side => new FileInfo(side).Length);
            var folder = Path.GetDirectoryName(file)!;
            // Only .sqlite files directly in archives/market are Data, and only those directly in
            // archives are Chart. The extension test is case-sensitive. Files in other folders,
            // outside logs, are Config.
            var kind = folder == market && info.Extension == ".sqlite" ? LocalStorageKind.Data
                : folder == Path.Combine(root, "archives") && info.Extension == ".sqlite" ? LocalStorageKind.Chart
                : key.StartsWith("logs" + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? LocalStorageKind.Log
                : LocalStorageKind.Config;
            var protection = kind == LocalStorageKind.Config ? "Needed to run the workstation."
                : now - info.LastWriteTimeUtc < RecentWindow ? "Recently written or in use."
                : null;
            var item = new LocalStorageItem(key, kind, bytes)
            {
                Day = DateOnly.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day) ? day : null,
                Protection = protection,
                CanDelete = protection is null
            };
            if (kind == LocalStorageKind.Data) item = await WithUploadStateAsync(item, file, sync, syncError, removed, token);
            items.Add(item);
        }

        return new LocalStorageInventory(items, items.Sum(item => item.Bytes), FreeBytes(root));
    }

    private static async Task<LocalStorageItem> WithUploadStateAsync(
        LocalStorageItem item, string file, SyncState? sync, string? syncError, IReadOnlyCollection<Guid> removed, CancellationToken token)
    {
        Guid sourceId;
        long last;
        try
        {
            // Read-only and unpooled, so the file handle is released at dispose and planning a
            // deletion does not keep the journal open.
            await using var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            await connection.OpenAsync(token);
            await using var command = connection.CreateCommand();
            command.CommandText = "SELECT recording_id FROM replay_identity WHERE singleton=1";
            // The identity must be 32 hex digits with no hyphens ("N"), or the state is Unknown.
            if (await command.ExecuteScalarAsync(token) is not string id || !Guid.TryParseExact(id, "N", out sourceId))
                return item with { UploadState = LocalUploadState.Unknown, Error = "The market recording has no identity." };
            // An empty replay_events gives 0.
            command.CommandText = "SELECT COALESCE(MAX(sequence),0) FROM replay_events";
            last = Convert.ToInt64(await command.ExecuteScalarAsync(token), CultureInfo.InvariantCulture);
        }
        catch (SqliteException error)
        {
            // A file that is not a market journal, or lacks these tables, ends as Unknown with
            // SQLite's message.
            return item with { UploadState = LocalUploadState.Unknown, Error = error.Message };
        }

        item = item with { SourceId = sourceId, LastSequence = last };
        if (sync is null)
            return item with { UploadState = LocalUploadState.Unknown, Error = syncError };
        var name = Path.GetFileName(file);
        // A cursor counts only for the same recording, so a file name reused by a new recording
        // starts at 0 confirmed.
        var confirmed = sync.Cursors.TryGetValue(name, out var cursor) && cursor.SourceId == sourceId ? cursor.Sequence : 0;
        // Clamped at 0. With last 120 and confirmed 100 it is 20; with confirmed 130 it is 0.
        item = item with { ConfirmedSequence = confirmed, PendingSequences = Math.Max(0, last - confirmed) };
        // Retired recordings stay Unknown and never get CanRelease.
        if (removed.Contains(sourceId))
            return item with { UploadState = LocalUploadState.Unknown };
        // last > 0 keeps an empty recording from ever being Confirmed. Release still needs the
        // file to be unprotected.
        if (confirmed == last && last > 0)
            return item with { UploadState = LocalUploadState.Confirmed, CanRelease = item.Protection is null };
        // Enrolled if requested by file name, or if dated on or after FirstDate.
        var enrolled = sync.Requested.Contains(name) || item.Day is { } day && day >= sync.FirstDate;
        return item with { UploadState = enrolled ? LocalUploadState.PendingUpload : LocalUploadState.NotEligible };
    }

    private static IEnumerable<string> Sidecars(string file) =>
        new[] { "-wal", "-shm", "-journal" }.Select(suffix => file + suffix).Where(File.Exists);

    private static long? FreeBytes(string root)
    {
        // Any of these failures gives null free space rather than an error.
        try { return new DriveInfo(Path.GetPathRoot(root)!).AvailableFreeSpace; }
        catch (Exception error) when (error is IOException or ArgumentException or UnauthorizedAccessException) { return null; }
    }

    private static async Task<T?> ReadAsync<T>(string path, CancellationToken token) where T : class
    {
        // A missing file gives null, and so does a file holding JSON null.
        if (!File.Exists(path)) return null;
        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<T>(stream, Json, token);
    }

    private static Task WriteAsync<T>(string path, T value, CancellationToken token) =>
        AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
        {
            await using var stream = File.Create(temporary);
            await JsonSerializer.SerializeAsync(stream, value, Json, cancellation);
        }, [], overwrite: true, token);

    private sealed record PlannedFile(string Key, long Bytes, Guid? SourceId, long? LastSequence);
    private sealed record CleanupPlan(DateTimeOffset CreatedUtc, bool ConfirmedOnly, List<PlannedFile> Items);
    private sealed record CleanupResult(DateTimeOffset CompletedUtc, string Message);

    /// <summary>
    /// The parts of the market sync's own state file (cloud/market-sync.json) that tell what the
    /// cloud has confirmed.
    /// </summary>
    private sealed record SyncCursor(Guid SourceId, long Sequence);
    private sealed record SyncState(Dictionary<string, SyncCursor> Cursors, DateOnly FirstDate, List<string>? Requested)
    {
        /// <summary>
        /// A Requested absent or null in the JSON becomes an empty list.
        /// </summary>
        public List<string> Requested { get; init; } = Requested ?? [];
    }
}
