/*
 * Records describing one market scan: a row per instrument, breadth counts of gainers and losers,
 * summaries by industry and by activity, and a timestamped snapshot that holds them together.
 */
namespace TALRIVO.Domain;

public sealed record MarketScanRow(
    InstrumentRuntimeState State,
    string Market,
    MarketClassification Classification,
    decimal? ChangePercent,
    decimal? OpenChangePercent,
    decimal? RelativeStrength,
    decimal? SpreadPercent,
    decimal? VolumePerMinute,
    bool IsFresh,
    bool IsEligible,
    IReadOnlyList<string> Exclusions,
    InstrumentDailyAnalysis Daily)
{
    /// <summary>
    /// Key and symbol are computed from State.Instrument on each access rather than stored, so they
    /// always match the row's state object.
    /// </summary>
    public string InstrumentKey => State.Instrument.StableKey;
    public string Symbol => State.Instrument.DisplaySymbol;
}

public sealed record MarketBreadth(
    int Total,
    int Observed,
    int Gainers,
    int Losers,
    int Unchanged,
    int Unavailable);

public sealed record SectorAnalysis(
    string? Industry,
    string? Activity,
    decimal? ChangePercent,
    MarketBreadth Breadth);

public sealed record MarketAnalysisSnapshot(
    DateTimeOffset TimestampUtc,
    IReadOnlyList<MarketScanRow> Rows,
    MarketBreadth Breadth,
    IReadOnlyList<SectorAnalysis> Industries,
    IReadOnlyList<SectorAnalysis> Activities);
