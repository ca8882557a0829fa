/*
 * Immutable records for a simulated broker: events logged against bracket legs, and orders still
 * working.
 */
namespace TALRIVO.Domain;

/// <summary>
/// Price is nullable, so an event may carry none.
/// </summary>
public sealed record SimulatedOrderEvent(
    long Sequence,
    DateTimeOffset TimeUtc,
    string BracketId,
    string Leg,
    SimulatedOrderAction Action,
    decimal Quantity,
    decimal Remaining,
    decimal? Price,
    string Reason);

/// <summary>
/// A null ExpiresAtUtc means the order has no expiry.
/// </summary>
public sealed record SimulatedWorkingOrder(
    string BracketId,
    string InstrumentKey,
    string Leg,
    string Type,
    string Side,
    decimal Remaining,
    decimal? Price,
    DateTimeOffset? ExpiresAtUtc);
