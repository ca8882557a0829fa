namespace TALRIVO.Domain;
/// <summary>
/// Only Protected, Flat, NotApplicable, CancelPending and CancelRejected allow new entries; every other state,
/// including any added later, blocks them.
/// </summary>
public sealed record BracketProtectionAssessment(
    string IntentId,
    BracketProtectionState State,
    decimal? OpenQuantity,
    decimal? StopRemaining,
    decimal? TargetRemaining,
    IReadOnlyList<string> Reasons)
{ public bool BlocksNewEntries => State is not (BracketProtectionState.Protected or BracketProtectionState.Flat or BracketProtectionState.NotApplicable or BracketProtectionState.CancelPending or BracketProtectionState.CancelRejected); }
