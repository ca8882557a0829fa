/*
 * Scheduled close steps: cancellation, then liquidation, each prepared then observed, before
 * Closed.
 */
namespace TALRIVO.Domain;

public enum ScheduledClosePhase
{
    Occurrence,
    CancellationPrepared,
    CancellationObserved,
    LiquidationPrepared,
    LiquidationObserved,
    Closed
}
