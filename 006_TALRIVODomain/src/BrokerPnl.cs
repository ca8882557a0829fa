/*
 * Immutable P&L snapshot whose optional contract id decides which broker source label it reports.
 */
namespace TALRIVO.Domain;

public sealed record BrokerPnl
{
    public int? ConId { get; init; }

    /// <summary>
    /// Falls back to Updated when an initializer leaves State unset.
    /// </summary>
    public BrokerPnlState State { get; init; } = BrokerPnlState.Updated;

    public decimal? Daily { get; init; }

    public decimal? Unrealized { get; init; }

    public decimal? Realized { get; init; }

    public decimal? Quantity { get; init; }

    public decimal? Value { get; init; }

    public DateTimeOffset ReceivedAtUtc { get; init; }

    public string Message { get; init; } = "";

    /// <summary>
    /// Recomputed on each read, so a null ConId gives "IB pnl" and any ConId gives "IB pnlSingle".
    /// </summary>
    public string Source => ConId is null ? "IB pnl" : "IB pnlSingle";
}
