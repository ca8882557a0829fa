/*
 * Immutable account value keeping the raw string beside an optional parsed number.
 */
namespace TALRIVO.Domain;

public sealed record AccountValue(
    string Key,
    string RawValue,
    string Currency,
    decimal? Number,
    DateTimeOffset ReceivedAtUtc);
