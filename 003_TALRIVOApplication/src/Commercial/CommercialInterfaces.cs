/*
 * Declares the cloud-facing contracts: a shared settings document fetched and written with an
 * ETag, a catalog of broker connection profiles, this installation's own connection choice, and
 * which computer executes the shared session plan. It also covers entitlement registration,
 * refresh, the cached access read, and device pairing. Settings and profile conflicts are surfaced
 * separately: CloudSettingsConflictException carries a revision number, while the profile catalog
 * reports failures through an event and a list of conflicting names.
 */
using System.Text.Json;
using TALRIVO.Domain;

namespace TALRIVO.Application.Commercial;

public interface ICloudSettingsClient
{
    Task<CloudSettingsSnapshot> FetchAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// The write takes the ETag of the snapshot the edit started from, and the call returns the
    /// snapshot the server holds after the write.
    /// </summary>
    Task<CloudSettingsSnapshot> PutAsync(JsonElement document, string expectedETag, CancellationToken cancellationToken = default);
}

/// <summary>
/// The shared settings document with the ETag and revision the server holds for it.
/// </summary>
public sealed record CloudSettingsSnapshot(long Revision, string ETag, JsonElement? Document, DateTimeOffset? UpdatedAtUtc = null);

public enum CloudSettingsRefreshResult
{
    Unavailable,
    Current,
    Applied,
    Empty,
    Conflict,
}

public enum ConnectionCatalogFailure
{
    Unavailable,
    Conflict,
}

/// <summary>
/// Broker login profiles kept outside the workspace and shared through the cloud catalog.
/// </summary>
public interface IConnectionCatalog
{
    /// <summary>
    /// ProfilesChanged hands subscribers the whole profile list, not a change set.
    /// SynchronizationFailed carries only whether the catalog was unavailable or in conflict.
    /// </summary>
    event Action<IReadOnlyList<BrokerConnectionProfile>>? ProfilesChanged;
    event Action<ConnectionCatalogFailure>? SynchronizationFailed;
    IReadOnlyList<string> ConflictingProfileNames { get; }
    Task SynchronizeAsync(CancellationToken cancellationToken = default);
    Task<IReadOnlyList<BrokerConnectionProfile>> LoadLocalAsync(IReadOnlyList<BrokerConnectionProfile> current, CancellationToken cancellationToken = default);
    /// <summary>
    /// SaveAsync reports its outcome as a bool result instead of the failure event that
    /// synchronization raises.
    /// </summary>
    Task<bool> SaveAsync(IReadOnlyList<BrokerConnectionProfile> profiles, CancellationToken cancellationToken = default);
}

/// <summary>
/// The connection this installation uses, kept out of the shared settings document.
/// </summary>
public interface IConnectionSelection
{
    Task<JsonElement?> LoadAsync(CancellationToken cancellationToken = default);
    Task SaveAsync(JsonElement connection, CancellationToken cancellationToken = default);
}

/// <summary>
/// Which computer executes the shared session plan.
/// </summary>
public interface ISessionDeskCloud
{
    /// <summary>
    /// Changed carries no arguments, so subscribers read IsExecutor, ExecutorName and ExecutorRuns
    /// again after it fires.
    /// </summary>
    bool IsExecutor { get; }
    string? ExecutorName { get; }
    IReadOnlyList<SessionOccurrence> ExecutorRuns { get; }
    event Action? Changed;
    Task DesignateThisComputerAsync(CancellationToken cancellationToken = default);
}

public enum PairingStatus
{
    Pending,
    Claimed,
    Expired,
    Denied,
}

public sealed class CloudSettingsConflictException : Exception
{
    public CloudSettingsConflictException(long currentRevision) : base("Cloud settings changed on another installation.")
    {
        CurrentRevision = currentRevision;
    }

    /// <summary>
    /// CurrentRevision holds the revision passed to the constructor; the message text stays fixed,
    /// whatever that revision is.
    /// </summary>
    public long CurrentRevision { get; }
}

public interface IEntitlementService
{
    /// <summary>
    /// Registration, refresh and the cached read all return EntitlementRefreshResult, so
    /// server-fetched and cached access are handled through one result type.
    /// </summary>
    Task<EntitlementRefreshResult> RegisterAsync(InstallationRegistration registration, CancellationToken cancellationToken = default);
    Task<EntitlementRefreshResult> RefreshAsync(string appVersion, CancellationToken cancellationToken = default);
    Task<EntitlementRefreshResult> GetCachedAccessAsync(CancellationToken cancellationToken = default);
    Task<PairingChallenge> CreatePairingAsync(CancellationToken cancellationToken = default);
    Task<PairingResult> PollPairingAsync(Guid pairingId, CancellationToken cancellationToken = default);
}
