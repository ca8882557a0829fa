/*
 * Immutable records that describe an equity-curve report built from recorded portfolio events. The
 * report carries its provenance (account, connection, recording, archive and input hash), the
 * ordered inputs with their availability times, and the derived points, gaps and per-segment and
 * per-day summaries. Every string and collection defaults to empty rather than null, so a partly
 * initialised report still has usable values.
 */
using System.Text.Json;

namespace TALRIVO.Domain;

public sealed record PortfolioEquityReport
{
    /// <summary>
    /// SchemaVersion and Method default to fixed labels naming the report layout and valuation
    /// method.
    /// </summary>
    public int SchemaVersion { get; init; } = 1;
    public string Method { get; init; } =
        "observed-net-liquidation-v1";
    public string ProductVersion { get; init; } = "";
    public string Account { get; init; } = "";
    public string Connection { get; init; } = "";
    public string SourceRecordingId { get; init; } = "";
    public ReplayArchiveDescriptor Archive { get; init; } =
        new("", default, default, 0, 0, false, "");
    public long EventsProcessed { get; init; }
    public DateTimeOffset PositionUtc { get; init; }
    public PortfolioEquityConfiguration Configuration { get; init; } = new();
    public string InputSha256 { get; init; } = "";
    public IReadOnlyList<PortfolioEquityInput> Inputs { get; init; } =
        Array.Empty<PortfolioEquityInput>();
    public IReadOnlyList<PortfolioEquityPoint> Points { get; init; } =
        Array.Empty<PortfolioEquityPoint>();
    public IReadOnlyList<PortfolioEquityGap> Gaps { get; init; } =
        Array.Empty<PortfolioEquityGap>();
    public IReadOnlyList<PortfolioEquityPeriod> Segments { get; init; } =
        Array.Empty<PortfolioEquityPeriod>();
    public IReadOnlyList<PortfolioEquityPeriod> Daily { get; init; } =
        Array.Empty<PortfolioEquityPeriod>();
    public string Status { get; init; } = "";
    /// <summary>
    /// As an init property, this disclaimer is part of each report value and can be replaced per
    /// instance.
    /// </summary>
    public string Assumptions { get; init; } =
        "Observed IB NetLiquidation only. Receipt times are not valuation times. " +
        "Currency labels, including BASE, are retained without inferred FX. " +
        "Missing snapshots, account changes, unavailable values and observation " +
        "gaps break the curve; peaks restart per segment. Changes and drawdowns " +
        "include deposits, withdrawals and other account effects; they are not " +
        "trading returns, FIFO profit or cash-flow-adjusted performance. " +
        "No interpolation or valuation outside the captured prefix.";
}

public sealed record PortfolioEquityInput(
    PortfolioEvent Event,
    DateTimeOffset AvailableAtUtc);

/// <summary>
/// Marks a break in the curve; the assumptions text says peaks restart per segment.
/// </summary>
public sealed record PortfolioEquityGap(
    int InputOrdinal,
    DateTimeOffset AvailableAtUtc,
    string Reason);

/// <summary>
/// Day is nullable, so one shape serves both Segments and Daily, and a drawdown percentage may be
/// absent.
/// </summary>
public sealed record PortfolioEquityPeriod(
    string Currency,
    int Segment,
    DateOnly? Day,
    int Observations,
    decimal First,
    decimal Last,
    decimal Change,
    decimal MaximumDrawdown,
    decimal? MaximumDrawdownPercent);
