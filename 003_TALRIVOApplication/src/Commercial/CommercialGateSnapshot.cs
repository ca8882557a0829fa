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
}
