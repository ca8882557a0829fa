/*
 * Immutable records that pair journaled trading events with a sequence number, and describe broker
 * orders and executions as observed, with their status, fill totals and commission.
 */
namespace TALRIVO.Domain;

public sealed record TradingJournalEntry(long Sequence, TradingEvent Event);

public sealed record ObservedOrder(
    BrokerOrder Order,
    BrokerOrderStatus LastStatus,
    bool ObservedInCurrentSnapshot,
    decimal ExecutionQuantity,
    decimal? ExecutionAveragePrice,
    string Reconciliation);

public sealed record ObservedExecution(BrokerExecution Execution, BrokerCommission? Commission, bool Superseded)
{
    /// <summary>
    /// These init-only properties sit outside the positional constructor, so they are set through
    /// object initializers or with-expressions and are left out of deconstruction.
    /// </summary>
    public DateTimeOffset? FirstReceivedAtUtc { get; init; }
    public long FirstObservationOrdinal { get; init; }
    public string Generation { get; init; } = "";
}
