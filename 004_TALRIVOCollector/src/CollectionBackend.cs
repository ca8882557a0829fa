using System.Text.Json.Serialization;

namespace TALRIVO.Collector;

/// <summary>The Collector's local queue page. Every paginated Collector endpoint uses this one response contract.</summary>
public sealed record CollectionQueuePage(CollectionQueueItem[] Items, bool HasMore)
{
    /// <summary>The offset the Collector asks for next.</summary>
    public int NextOffset { get; init; }
}

/// <summary>The backend that hands out collection jobs and receives their results.</summary>
public interface ICollectionBackend
{
    /// <summary>Return the current collector configuration.</summary>
    Task<CollectorConfiguration> ConfigurationAsync(CancellationToken ct);

    /// <summary>Claim the next job, or resume the given lease.</summary>
    Task<CollectionJob> ClaimAsync(string resumeId, string resumeLeaseId, CancellationToken ct);

    /// <summary>Keep the lease of a claimed job alive.</summary>
    Task HeartbeatAsync(CollectionJob job, CancellationToken ct);

    /// <summary>Record the contracts a job resolved to.</summary>
    Task PlanAsync(CollectionJob job, CollectionContract[] contracts, CancellationToken ct);

    /// <summary>Send one downloaded batch.</summary>
    Task UploadAsync(CollectionJob job, CollectionBatch batch, CancellationToken ct);

    /// <summary>Close a job with its final status.</summary>
    Task FinishAsync(CollectionJob job, CapabilityReport[] reports, string status, string error, CancellationToken ct);

    /// <summary>Postpone a job until the given time.</summary>
    Task DeferAsync(CollectionJob job, DateTimeOffset until, string reason, CancellationToken ct);

    /// <summary>Return one page of the local queue.</summary>
    public Task<CollectionQueuePage> QueueAsync(
        string groupId, string from, string to, int offset,
        bool includeCompleted, CancellationToken ct)
        => Task.FromResult(new CollectionQueuePage([], false));

    /// <summary>Return one local collection target.</summary>
    public Task<CollectionQueueItem> QueueDetailAsync(string jobId, CancellationToken ct) =>
        throw new NotSupportedException();

    /// <summary>Create targets for the given groups and dates.</summary>
    public Task EnqueueAsync(string[] groupIds, string[] dates, CancellationToken ct) =>
        throw new NotSupportedException();

    /// <summary>Apply an action to one local target.</summary>
    public Task QueueActionAsync(string jobId, string action, CancellationToken ct) =>
        throw new NotSupportedException();

    /// <summary>Report supplemental task progress.</summary>
    public virtual Task ReportProgressAsync(CollectionJob job, CollectionProgress progress, CancellationToken ct) =>
        Task.CompletedTask;

    /// <summary>Put a job back in the pending queue.</summary>
    public Task YieldAsync(CollectionJob job, CancellationToken ct) =>
        throw new NotSupportedException();

    /// <summary>Save settings and return the updated configuration.</summary>
    public Task<CollectorConfiguration> SaveSettingsAsync(
        CollectorSettings settings, CancellationToken ct) =>
        throw new NotSupportedException("Update the backend to save settings from the Collector.");

    /// <summary>Return saved reference bar ranges; empty when the backend has no coverage yet.</summary>
    public Task<SavedBarCoverage[]> BarCoverageAsync(
        CollectionContract contract, CancellationToken ct) =>
        Task.FromResult(Array.Empty<SavedBarCoverage>());
}
