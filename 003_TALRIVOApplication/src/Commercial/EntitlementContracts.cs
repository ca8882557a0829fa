/*
 * Records passed between the access gate, the session guard and the entitlement service. They
 * describe what an installation sends to register, what a refresh returns and what pairing
 * exchanges. They hold data and no logic; the decisions are made by the code that reads them.
 */
namespace TALRIVO.Application.Commercial;

public sealed record InstallationRegistration
{
    /// <summary>
    /// The gate also passes this alone to RefreshAsync as the version being checked.
    /// </summary>
    public required string AppVersion { get; init; }
    public required string Platform { get; init; }
    public required string Architecture { get; init; }
    public required string MachineName { get; init; }
    public required string OsVersion { get; init; }
    public required string Locale { get; init; }
    public required string TimeZone { get; init; }
    public string? DeviceKey { get; init; }
}

public sealed record SignedEntitlement
{
    public required string Token { get; init; }
    public required string KeyId { get; init; }
    public required EntitlementAccessStatus Status { get; init; }
    public required DateTimeOffset ExpiresAtUtc { get; init; }
    public required DateTimeOffset OfflineUntilUtc { get; init; }
}

public sealed record EntitlementRefreshResult
{
    public required EntitlementAccessDecision Access { get; init; }
    public EntitlementSnapshot? Entitlement { get; init; }
    /// <summary>
    /// False means the decision came without server contact. The gate then may try registration and
    /// marks account context unknown, and the session guard sets it false for its own local
    /// denials.
    /// </summary>
    public bool ServerReached { get; init; }
}

/// <summary>
/// The verified content of a signed entitlement.
/// </summary>
public sealed record EntitlementSnapshot
{
    public Guid EntitlementId { get; init; }
    public Guid InstallationId { get; init; }
    public required EntitlementAccessStatus Status { get; init; }
    public DateTimeOffset IssuedAtUtc { get; init; }
    public DateTimeOffset ExpiresAtUtc { get; init; }
    public DateTimeOffset OfflineUntilUtc { get; init; }
    public DateTimeOffset? PaidThroughUtc { get; init; }
    public IReadOnlyList<string> Features { get; init; } = [];
}

public sealed record EntitlementAccessDecision
{
    public required bool IsAllowed { get; init; }
    public required EntitlementAccessStatus Status { get; init; }
    public required EntitlementAccessSource Source { get; init; }
    public required string Reason { get; init; }
    /// <summary>
    /// The session guard treats a null value here as denied, even when IsAllowed is true.
    /// </summary>
    public DateTimeOffset? AccessUntilUtc { get; init; }
    public IReadOnlyList<string> Features { get; init; } = [];
}

/// <summary>
/// ExpiresAtUtc bounds polling, PollAfter sets the wait between polls, and UserCode is shown to the
/// user in the pending message.
/// </summary>
public sealed record PairingChallenge(
    Guid PairingId,
    string UserCode,
    Uri VerificationUri,
    DateTimeOffset ExpiresAtUtc,
    TimeSpan PollAfter);

public sealed record PairingResult
{
    public required PairingStatus Status { get; init; }
    /// <summary>
    /// Read only when Status is Claimed; a Claimed result with this null keeps the gate polling.
    /// </summary>
    public EntitlementRefreshResult? Entitlement { get; init; }
}
