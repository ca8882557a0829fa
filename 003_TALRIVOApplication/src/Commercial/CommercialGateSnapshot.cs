namespace TALRIVO.Application.Commercial;

/// <summary>
/// Only BeginPairingAsync sets Pairing. Every other snapshot carries none, so a later state change
/// drops the pending code.
/// </summary>
public sealed record CommercialGateSnapshot
{
    public required CommercialGateState State { get; init; }
    public required string Message { get; init; }
    public EntitlementAccessDecision? Access { get; init; }
    public PairingChallenge? Pairing { get; init; }
    public CommercialResolution Resolution { get; init; }
    /// <summary>Null when no account email is known.</summary>
    public string? AccountEmail { get; init; }
    /// <summary>True once the service answered, so a missing email means no linked account.</summary>
    public bool AccountContextKnown { get; init; }
    /// <summary>What a failed check ran into, for the support report.</summary>
    public int? HttpStatus { get; init; }
    public string? FailureKind { get; init; }
    public string? ProblemType { get; init; }
    public string? CorrelationId { get; init; }
}

/// <summary>What the user must do next to regain access.</summary>
public enum CommercialResolution
{
    None,
    /// <summary>Finish pairing this computer with a new code.</summary>
    CreateCode,
    /// <summary>Link this computer again after it was removed from the account.</summary>
    ReplaceLink,
    ManageSubscription,
    ContactSupport
}
