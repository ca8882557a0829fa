/*
 * One dashboard indicator's evaluated result: its status and detail, an optional value with
 * low/high range and timestamp, and eligible and candidate counts.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record MarketDashboardMetric(
    DashboardIndicatorDefinition Definition,
    MarketDashboardStatus Status,
    string Detail,
    string SourceKey = "",
    string BenchmarkKey = "",
    string AnchorId = "",
    decimal? Value = null,
    decimal? Low = null,
    decimal? High = null,
    DateTimeOffset? AsOfUtc = null,
    int EligibleCount = 0,
    int CandidateCount = 0);
