using System.Globalization;
using System.Text.Json;

namespace TALRIVO.Collector;

/// <summary>
/// The Collector's backend on this computer. Settings, the session queue and the store of
/// uploaded batches are JSON files in one folder; the market-group catalogue, the default Gateway
/// profile and the request policy come from the shipped collector.json.
/// </summary>
public sealed class CollectorApiClient(string directory, string? catalogPath = null, TimeProvider? time = null) : ICollectionBackend
{
    public static JsonSerializerOptions JsonOptions { get; } = new(JsonSerializerDefaults.Web);
    private const int PageSize = 50;
    private readonly SemaphoreSlim _gate = new(1);
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    private readonly string _catalog = catalogPath ?? Path.Combine(AppContext.BaseDirectory, "collector.json");
    private string SettingsPath => Path.Combine(directory, "settings.json");
    private string QueuePath => Path.Combine(directory, "queue.json");
    /// <summary>Uploaded batches, one file per batch key under the job's folder.</summary>
    public string StorePath => Path.Combine(directory, "store");

    private sealed record Target(CollectionQueueItem Item, CollectionJob Job);

    public Task<CollectorConfiguration> ConfigurationAsync(CancellationToken ct) => Locked(async () =>
    {
        var config = await LoadConfigurationAsync(ct);
        var items = (await ReadQueueAsync(ct)).Select(t => t.Item).ToArray();
        return config with
        {
            Queue = new CollectorQueue(items.Count(i => i.Status == "QUEUED"), items.Count(i => i.Status == "LEASED"),
                items.Count(i => i.Status == "COMPLETE"), items.Count(i => i.Status is "PARTIAL" or "BLOCKED" or "FAILED"))
        };
    }, ct);

    public Task<CollectionJob> ClaimAsync(string resumeId, string resumeLeaseId, CancellationToken ct) => Change(async targets =>
    {
        var config = await LoadConfigurationAsync(ct);
        var now = _time.GetUtcNow();
        // Each selected group gets a daily target for today and the catch-up days before it; the
        // run defers a session that has not closed yet.
        foreach (var group in config.Groups)
            for (var back = config.CatchUpDays; back >= 0; back--)
            {
                var date = TimeZoneInfo.ConvertTime(now, HistoricalIbClient.ExchangeZone(group.Definition.TimeZoneId)).Date.AddDays(-back);
                Add(targets, group, date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), "DAILY");
            }
        // The lease that the checkpoint names is handed back, so the run resumes where it stopped.
        var target = targets.FirstOrDefault(t => t.Item.Id == resumeId && t.Job.LeaseId == resumeLeaseId && t.Item.Status == "LEASED")
            ?? targets.Where(t => t.Item.Status is "QUEUED" or "LEASED" && t.Item.NextAttemptAt <= now)
                .OrderBy(t => t.Item.Origin == "DAILY" ? 0 : 1).ThenByDescending(t => t.Item.SessionDate).FirstOrDefault();
        if (target is null) return null!;
        var profile = config.Profiles.FirstOrDefault(p => p.Id == config.SelectedProfileId) ?? config.Profiles.First();
        var job = target.Job with
        {
            LeaseId = target.Item.Id == resumeId && target.Job.LeaseId == resumeLeaseId ? resumeLeaseId : Guid.NewGuid().ToString("N"),
            Profile = profile
        };
        Replace(targets, target, target.Item with { Status = "LEASED", Error = "" }, job);
        return job;
    }, ct);

    public Task HeartbeatAsync(CollectionJob job, CancellationToken ct) => Locked(async () =>
    {
        var target = (await ReadQueueAsync(ct)).FirstOrDefault(t => t.Item.Id == job.Id);
        // A target paused or cancelled from the queue no longer holds the lease.
        if (target is null || target.Item.Status != "LEASED" || target.Job.LeaseId != job.LeaseId)
            throw new OperationCanceledException("The collection target was paused or cancelled.");
        return 0;
    }, ct);

    public Task PlanAsync(CollectionJob job, CollectionContract[] contracts, CancellationToken ct) => Change(targets =>
    {
        var target = Find(targets, job.Id);
        Replace(targets, target, target.Item with { ContractCount = contracts.Length, PlanKnown = true }, target.Job with { Plan = contracts });
        return Task.FromResult(0);
    }, ct);

    public Task UploadAsync(CollectionJob job, CollectionBatch batch, CancellationToken ct) => Change(async targets =>
    {
        var target = Find(targets, job.Id);
        var file = Path.Combine(StorePath, job.Id, batch.BatchKey.Replace(':', '_') + ".json");
        // A batch sent again after a restart replaces its own file and is counted once.
        var added = !File.Exists(file);
        await CollectorFiles.WriteAtomicAsync(file, batch, ct);
        if (added) Replace(targets, target, target.Item with { Records = target.Item.Records + batch.Rows.Length }, target.Job);
        return 0;
    }, ct);

    public Task FinishAsync(CollectionJob job, CapabilityReport[] reports, string status, string error, CancellationToken ct) => Change(targets =>
    {
        var target = Find(targets, job.Id);
        // The stored progress ends with each contract's outcome, as the last screen update shows it.
        var plan = target.Job.Plan ?? [];
        var final = CollectionProgressProjection.From(new CollectionCheckpoint
        {
            Job = target.Job, Contracts = plan, ContractIndex = plan.Length, Reports = [.. reports], UploadedRows = target.Item.Records, Pages = target.Item.Progress.Pages
        }, CollectionStage.Finished, error ?? "") with { UpdatedAt = _time.GetUtcNow() };
        Replace(targets, target, target.Item with
        {
            Status = status, Error = error ?? "", Fraction = 1, Processed = reports.Length,
            Complete = reports.Count(r => r.Complete), NextAttemptAt = default, Progress = final
        }, target.Job with { PreviousReports = reports });
        return Task.FromResult(0);
    }, ct);

    public Task DeferAsync(CollectionJob job, DateTimeOffset until, string reason, CancellationToken ct) => Change(targets =>
    {
        var target = Find(targets, job.Id);
        Replace(targets, target, target.Item with { Status = "QUEUED", NextAttemptAt = until, Error = reason }, target.Job);
        return Task.FromResult(0);
    }, ct);

    public Task<CollectionQueuePage> QueueAsync(string groupId, string from, string to, int offset, bool includeCompleted, CancellationToken ct) => Locked(async () =>
    {
        var items = (await ReadQueueAsync(ct)).Select(t => t.Item)
            .Where(i => string.IsNullOrEmpty(groupId) || i.GroupId == groupId)
            .Where(i => (string.IsNullOrEmpty(from) || string.CompareOrdinal(i.SessionDate, from) >= 0)
                && (string.IsNullOrEmpty(to) || string.CompareOrdinal(i.SessionDate, to) <= 0))
            .Where(i => includeCompleted || i.Status is not ("COMPLETE" or "SKIPPED" or "CANCELLED"))
            .OrderBy(i => i.Status == "LEASED" ? 0 : i.Origin == "DAILY" ? 1 : 2).ThenByDescending(i => i.SessionDate).ToArray();
        var page = items.Skip(offset).Take(PageSize).ToArray();
        return new CollectionQueuePage(page, offset + page.Length < items.Length) { NextOffset = offset + page.Length };
    }, ct);

    public Task<CollectionQueueItem> QueueDetailAsync(string jobId, CancellationToken ct) =>
        Locked(async () => Find(await ReadQueueAsync(ct), jobId).Item, ct);

    public Task EnqueueAsync(string[] groupIds, string[] dates, CancellationToken ct) => Change(async targets =>
    {
        var config = await LoadConfigurationAsync(ct);
        foreach (var id in groupIds)
        {
            var group = config.AvailableGroups.FirstOrDefault(g => g.Id == id) ?? throw new InvalidDataException("Unknown market group.");
            foreach (var date in dates) Add(targets, group, date, "ARCHIVE");
        }
        return 0;
    }, ct);

    public Task QueueActionAsync(string jobId, string action, CancellationToken ct) => Change(targets =>
    {
        var target = Find(targets, jobId);
        var status = action switch
        {
            "pause" => "PAUSED",
            "resume" or "retry" => "QUEUED",
            "cancel" => "CANCELLED",
            _ => throw new ArgumentException("Unknown queue action.", nameof(action))
        };
        Replace(targets, target, target.Item with { Status = status, NextAttemptAt = default }, target.Job);
        return Task.FromResult(0);
    }, ct);

    public Task ReportProgressAsync(CollectionJob job, CollectionProgress progress, CancellationToken ct) => Change(targets =>
    {
        var target = Find(targets, job.Id);
        Replace(targets, target, target.Item with { Progress = progress, Fraction = progress.Fraction, PlanKnown = progress.PlanKnown }, target.Job);
        return Task.FromResult(0);
    }, ct);

    public Task YieldAsync(CollectionJob job, CancellationToken ct) => Change(targets =>
    {
        var target = Find(targets, job.Id);
        if (target.Item.Status == "LEASED") Replace(targets, target, target.Item with { Status = "QUEUED" }, target.Job);
        return Task.FromResult(0);
    }, ct);

    public Task<CollectorConfiguration> SaveSettingsAsync(CollectorSettings settings, CancellationToken ct) => Locked(async () =>
    {
        var current = await LoadConfigurationAsync(ct);
        if (settings.Revision != current.Revision)
            throw new InvalidDataException("The settings were changed meanwhile. Reload them and try again.");
        await CollectorFiles.WriteAtomicAsync(SettingsPath, settings with { Revision = settings.Revision + 1 }, ct);
        return await LoadConfigurationAsync(ct);
    }, ct);

    private async Task<CollectorConfiguration> LoadConfigurationAsync(CancellationToken ct)
    {
        var catalog = await CollectorFiles.ReadAsync<CollectorConfiguration>(_catalog, ct)
            ?? throw new FileNotFoundException("The Collector catalogue is missing.", _catalog);
        var settings = await CollectorFiles.ReadAsync<CollectorSettings>(SettingsPath, ct);
        var config = settings is null ? catalog : catalog with
        {
            Revision = settings.Revision, Enabled = settings.Enabled, Profiles = settings.Profiles,
            SelectedProfileId = settings.SelectedProfileId, CatchUpDays = settings.CatchUpDays,
            Groups = catalog.AvailableGroups.Where(g => settings.GroupIds.Contains(g.Id)).ToArray(),
            CollectionWindow = settings.CollectionWindow
        };
        var now = _time.GetUtcNow();
        return config with
        {
            // Schema 2 carries a request window with its status; without a window the gate stays open.
            SchemaVersion = config.CollectionWindow is null ? 1 : 2, StorageReady = true, ServerTime = now,
            WindowStatus = config.CollectionWindow is null ? null! : WindowStatus(config.CollectionWindow, now)
        };
    }

    /// <summary>The daily window is open when its next end comes before its next start.</summary>
    private static CollectorWindowStatus WindowStatus(CollectorRequestWindow window, DateTimeOffset now)
    {
        var zone = HistoricalIbClient.ExchangeZone(window.TimeZoneId);
        var today = TimeZoneInfo.ConvertTime(now, zone).Date;
        DateTimeOffset Next(string hour)
        {
            var local = today + TimeOnly.ParseExact(hour, "HH:mm", CultureInfo.InvariantCulture).ToTimeSpan();
            if (new DateTimeOffset(local, zone.GetUtcOffset(local)) <= now) local = local.AddDays(1);
            return new DateTimeOffset(local, zone.GetUtcOffset(local));
        }
        var (start, end) = (Next(window.Start), Next(window.End));
        return end < start ? new(true, null, end) : new(false, start, null);
    }

    private static void Add(List<Target> targets, CollectionGroup group, string date, string origin)
    {
        var id = $"{group.Id}-{date}";
        if (targets.Any(t => t.Item.Id == id)) return;
        targets.Add(new Target(
            new CollectionQueueItem
            {
                Id = id, GroupId = group.Id, Label = group.Label, SessionDate = date, Origin = origin,
                ContractCount = group.Definition.Kind == "members" ? group.Definition.Members.Length : group.Definition.ContractCount,
                Members = group.Definition.Members.Select(m => m.Symbol).ToArray()
            },
            new CollectionJob { Id = id, Origin = origin, SessionDate = date, Label = group.Label, Definition = group.Definition }));
    }

    private static Target Find(List<Target> targets, string id) =>
        targets.FirstOrDefault(t => t.Item.Id == id) ?? throw new KeyNotFoundException("The collection target no longer exists.");

    private static void Replace(List<Target> targets, Target target, CollectionQueueItem item, CollectionJob job) =>
        targets[targets.IndexOf(target)] = new Target(item, job);

    private async Task<List<Target>> ReadQueueAsync(CancellationToken ct) =>
        await CollectorFiles.ReadAsync<List<Target>>(QueuePath, ct) ?? [];

    private async Task<T> Locked<T>(Func<Task<T>> action, CancellationToken ct)
    {
        await _gate.WaitAsync(ct);
        try { return await action(); }
        finally { _gate.Release(); }
    }

    /// <summary>Reads the queue, applies the change and writes the queue back, one change at a time.</summary>
    private Task<T> Change<T>(Func<List<Target>, Task<T>> change, CancellationToken ct) => Locked(async () =>
    {
        var targets = await ReadQueueAsync(ct);
        var result = await change(targets);
        await CollectorFiles.WriteAtomicAsync(QueuePath, targets, ct);
        return result;
    }, ct);
}
