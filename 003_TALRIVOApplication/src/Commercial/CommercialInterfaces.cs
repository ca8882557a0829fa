using System.Text.Json;

namespace TALRIVO.Application.Commercial;

/// <summary>
/// Cloud settings sync with optimistic concurrency: Put sends the ETag from the last Fetch.
/// </summary>
public interface ICloudSettingsClient
{
    Task<CloudSettingsSnapshot> FetchAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// When the stored settings changed since that ETag, expect CloudSettingsConflictException;
    /// fetch again and merge before retrying.
    /// </summary>
    Task<CloudSettingsSnapshot> PutAsync(JsonElement document, string expectedETag, CancellationToken cancellationToken = default);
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
    /// Revision held on the server when the conflict was raised.
    /// </summary>
    public long CurrentRevision { get; }
}

/// <summary>
/// Licence and device pairing: register an installation, refresh or read cached access, then pair
/// through a challenge that is polled by its id.
/// </summary>
public interface IEntitlementService
{
    Task<EntitlementRefreshResult> RegisterAsync(InstallationRegistration registration, CancellationToken cancellationToken = default);
    Task<EntitlementRefreshResult> RefreshAsync(string appVersion, CancellationToken cancellationToken = default);
    Task<EntitlementRefreshResult> GetCachedAccessAsync(CancellationToken cancellationToken = default);
    Task<PairingChallenge> CreatePairingAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// Poll until the status leaves Pending; Claimed, Expired and Denied end the pairing.
    /// </summary>
    Task<PairingResult> PollPairingAsync(Guid pairingId, CancellationToken cancellationToken = default);
}
