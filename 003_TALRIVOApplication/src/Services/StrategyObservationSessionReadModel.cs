/*
 * Immutable view records for a strategy observation session: one holds a single instrument's
 * position snapshot, and the other describes an interruption with its flags, reported loss and the
 * positions snapshot it carries.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record StrategyObservationPositionView(
    string InstrumentKey,
    string DisplaySymbol,
    string SecurityType,
    string Currency,
    decimal Quantity,
    decimal? AverageCost,
    decimal? UnrealizedPnl,
    BrokerPnlState? PnlState,
    string PnlStatus,
    DateTimeOffset ReceivedAtUtc,
    string Status);

public sealed record StrategyObservationInterruptionView(
    StrategyObservationInterruptionKind Kind,
    string Label,
    string Reason,
    bool BlocksAutomaticEntries,
    bool RequiresRecovery,
    bool PositionSnapshotComplete,
    string PositionsNotice,
    IReadOnlyList<StrategyObservationPositionView> Positions,
    decimal? ReportedLoss)
{
    /// <summary>
    /// Only Kind is checked, so a None kind counts as healthy whatever the other flags hold.
    /// </summary>
    public bool IsHealthy => Kind == StrategyObservationInterruptionKind.None;
}
