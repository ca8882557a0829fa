/*
 * Declares the contracts between the entitlement service and its callers: the service interface,
 * the registration request, the refresh result with its access decision, pairing records, status
 * and source enums, and the device-limit exception. A result carries both the policy decision and
 * the verified snapshot, and ServerReached says whether the answer came after a live server call.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Application.Commercial;

public interface IEntitlementService
{
    Task<EntitlementRefreshResult> RegisterAsync(
        InstallationRegistration registration, CancellationToken cancellationToken = default);

    Task<EntitlementRefreshResult> RefreshAsync(
        string appVersion, CancellationToken cancellationToken = default);

    Task<EntitlementRefreshResult> GetCachedAccessAsync(CancellationToken cancellationToken = default);
}

public sealed record InstallationRegistration(
    string ClientVersion,
    string OperatingSystem,
    string OperatingSystemVersion,
    string UserInterfaceCulture,
    string WorkloadClass,
    string BenchmarkSummaryJson)
{
    /// <summary>
    /// Kept outside the positional parameters, so callers can leave it unset; EntitlementService
    /// fills it through a with-expression with the derived key before sending.
    /// </summary>
    public string? DeviceKey { get; init; }
}

public sealed record EntitlementRefreshResult
{
    public required EntitlementAccessDecision Access { get; init; }
    /// <summary>
    /// Null when no entitlement verified, as for a pending registration or a no-credential result.
    /// </summary>
    public EntitlementSnapshot? Entitlement { get; init; }
    public bool ServerReached { get; init; }
}

public enum EntitlementAccessStatus
{
    /// <summary>
    /// Zero is the default, so an uninitialized status reads as NoCredential rather than as any
    /// form of access.
    /// </summary>
    NoCredential = 0,
    Trial,
    PendingActivation,
    Active,
    GracePeriod,
    Inactive,
    ExpiredTrial,
    ClockTampered,
    VerificationFailed,
    ServerUnavailable
}

public enum EntitlementAccessSource
{
    /// <summary>
    /// Zero is the default, so an unset source reads as None.
    /// </summary>
    None = 0,
    Server,
    SignedCache,
    ExpiredCache
}

public sealed record EntitlementAccessDecision
{
    public required bool IsAllowed { get; init; }
    public required EntitlementAccessStatus Status { get; init; }
    public required EntitlementAccessSource Source { get; init; }
    public required string Reason { get; init; }
    public DateTimeOffset? ValidUntilUtc { get; init; }
    public DateTimeOffset? NextCheckAfterUtc { get; init; }
    public DateTimeOffset? GraceUntilUtc { get; init; }
}

public sealed record PairingChallenge(
    Guid PairingId,
    string ShortCode,
    string CompletionUrl,
    DateTimeOffset ExpiresAtUtc);

public sealed record PairingResult
{
    public required PairingStatus Status { get; init; }
    /// <summary>
    /// Set only when Status is Claimed; other statuses carry no entitlement.
    /// </summary>
    public EntitlementRefreshResult? Entitlement { get; init; }
}

public enum PairingStatus
{
    Pending = 0,
    Claimed,
    Expired,
    Rejected
}

public sealed class DeviceLimitReachedException : Exception
{
    /// <summary>
    /// The limit may be null; the message never includes it, so callers read
    /// MaximumActiveInstallations for the number.
    /// </summary>
    public DeviceLimitReachedException(int? maximumActiveInstallations)
        : base("The maximum number of active desktop activations has been reached.")
    {
        MaximumActiveInstallations = maximumActiveInstallations;
    }

    public int? MaximumActiveInstallations { get; }
}
