namespace TALRIVO.Collector;

/// <summary>
/// Declaration order fixes each stage's integer value, so inserting or reordering members changes
/// any stored or serialized numeric stage.
/// </summary>
public enum CollectionStage { Connecting, Preparing, Downloading, Uploading, Pacing, Finalizing, Waiting, Idle, Retrying, Paused, Finished, Failed }

/// <summary>Connects to CSharpAPI, resolves contracts, and downloads available history.</summary>
public interface IHistoricalCollectionBroker : IAsyncDisposable
{
    Task ConnectAsync(GatewayProfile profile, CancellationToken ct);
    /// <summary>Resolve one definition to its contracts for a session date.</summary>
    Task<CollectionContract[]> ResolveAsync(CollectionDefinition definition, string sessionDate, CancellationToken ct);
    /// <summary>Read available exchange-session ranges for a Gateway date.</summary>
    Task<CollectionSchedule> ScheduleAsync(CollectionContract contract, string sessionDate, bool regularHours, CancellationToken ct);
    /// <summary>
    /// Ticks are requested by end time only, so how far back a call reaches is left to the broker.
    /// </summary>
    Task<CollectionRow[]> TicksAsync(CollectionContract contract, DateTimeOffset end, string stream, bool regularHours, CancellationToken ct);
    /// <summary>
    /// Bars take an explicit start and end range.
    /// </summary>
    Task<CollectionRow[]> BarsAsync(CollectionContract contract, DateTimeOffset start, DateTimeOffset end, bool regularHours, CancellationToken ct);
}
