/*
 * Immutable positional records carry account dashboard data: one gives per-strategy counts with an
 * optional nominal stop risk and intent ids, the other describes one order as seen in a snapshot.
 */
namespace TALRIVO.Application.Services;

/// <summary>
/// NominalStopRisk is nullable, so a strategy can report counts without any risk figure.
/// </summary>
public sealed record AccountDashboardStrategy(
    string Strategy,
    int Prepared,
    int Closed,
    int Open,
    int AwaitingEntry,
    int Unverified,
    decimal? NominalStopRisk,
    IReadOnlyList<string> IntentIds);

/// <summary>
/// Requested and remaining quantities may be null, while ExecutedQuantity always holds a value.
/// </summary>
public sealed record AccountDashboardOrderObservation(
    int OrderId,
    long PermanentId,
    int ParentId,
    string? InstrumentKey,
    string Instrument,
    string Role,
    string Side,
    string Type,
    decimal? RequestedQuantity,
    decimal ExecutedQuantity,
    decimal? RemainingQuantity,
    string Status,
    bool Completed,
    bool ObservedInCurrentSnapshot,
    DateTimeOffset? SnapshotReceivedAtUtc,
    string Observation,
    string Reconciliation);
