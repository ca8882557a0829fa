namespace TALRIVO.Domain;

/// <summary>
/// Protection of a bracket's open exposure as far as the ledger proves it. Older spellings are
/// aliases of the value they name.
/// </summary>
public enum BracketProtectionState
{
    Indeterminate = 0,
    NotApplicable = 1,
    PendingEntry = 2,
    Protected = 3,
    NotProtected = 4,
    Resolved = 5,
    Overfilled = 6,
    PossibleReversal = 7,
    Inconsistent = 8,
    CancelPending = 9,
    CancelRejected = 10,
    Unknown = Indeterminate,
    Unreconciled = Indeterminate,
    Ambiguous = Indeterminate,
    NoProtectionRequired = NotApplicable,
    Pending = PendingEntry,
    PositionProtected = Protected,
    ProtectedWorking = PendingEntry,
    ProtectiveStopCovered = Protected,
    ValidActive = Protected,
    Flat = Resolved,
    Closed = Resolved,
    AllInactive = Resolved,
    TerminalUnfilled = Resolved,
    OverProtected = PossibleReversal,
    Reversed = PossibleReversal
}
