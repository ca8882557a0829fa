/*
 * Captures one currency conversion as an immutable record: the quote's sequence, timing, bid and
 * ask, direction flags and the rate applied.
 */
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

public sealed record FxConversionEvidence(
    string FromCurrency,
    string ToCurrency,
    string InstrumentKey,
    long QuoteSequence,
    DateTimeOffset QuoteTimeUtc,
    DateTimeOffset AvailableAtUtc,
    decimal Bid,
    decimal Ask,
    bool Inverse,
    bool IsContext,
    decimal Rate)
{
    /// <summary>
    /// Left out of JSON output when null.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public QuoteComponentTimestamps? QuoteComponents { get; init; }
}
