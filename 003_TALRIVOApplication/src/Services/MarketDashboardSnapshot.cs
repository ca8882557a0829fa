/*
 * Groups the dashboard metrics evaluated at one position in time.
 */
namespace TALRIVO.Application.Services;

public sealed record MarketDashboardSnapshot(
    DateTimeOffset PositionUtc,
    IReadOnlyList<MarketDashboardMetric> Metrics);
