/*
 * Immutable snapshot of a held quantity and optional average cost per resolved instrument.
 */
namespace TALRIVO.Domain;

public sealed record AccountPosition(
    ResolvedInstrument Instrument,
    decimal Quantity,
    decimal? AverageCost,
    DateTimeOffset ReceivedAtUtc);
