/*
 * Defines equity-series settings, which default to UTC and 300 seconds, and the record for one
 * point with its value, peak and drawdown.
 */
namespace TALRIVO.Domain;

public sealed record PortfolioEquityConfiguration
{
    public string ReportingTimeZoneId { get; init; } = "UTC";
    public int MaximumObservationGapSeconds { get; init; } = 300;
}

public sealed record PortfolioEquityPoint(
    int InputOrdinal, string EventId, DateTimeOffset AvailableAtUtc,
    DateTimeOffset ValueReceivedAtUtc, string Generation, string Currency, int Segment,
    decimal Value, decimal Peak, decimal Drawdown, decimal? DrawdownPercent);
