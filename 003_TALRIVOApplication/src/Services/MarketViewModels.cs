/*
 * Builds everything the market view shows for one position in time. It first creates the analysis
 * table and filters its rows, then picks one selected row and looks up that row's two benchmark
 * instruments among the same states. Next it builds the base-100 readout, which is passed into the
 * daily analysis, and then the optional dashboard. Cancellation is checked between these stages.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record MarketViewProjectionRequest(
    IReadOnlyList<InstrumentRuntimeState> States,
    DateTimeOffset PositionUtc,
    MarketScanOptions Options,
    bool EligibleOnly,
    string? SelectedKey,
    DashboardLayoutDocument? Dashboard);

public sealed record MarketViewProjectionResult(
    MarketAnalysisSnapshot Table,
    IReadOnlyList<MarketScanRow> VisibleRows,
    string? SelectedKey,
    InstrumentDailyAnalysis? Daily,
    MarketDashboardSnapshot? Dashboard)
{
    /// <summary>
    /// This is null when no row is selected.
    /// </summary>
    public MarketBase100Readout? Base100 { get; init; }
}

/// <summary>
/// The analysis and dashboard services are created once for each projection instance and reused on
/// every Build call.
/// </summary>
public sealed class MarketViewProjection : IMarketViewProjection
{
    private readonly MarketAnalysisService _analysis = new();
    private readonly MarketDashboardService _dashboard = new();

    public MarketViewProjectionResult Build(
        MarketViewProjectionRequest request,
        CancellationToken token = default)
    {
        var table = _analysis.Build(
            request.States, request.PositionUtc, request.Options, token);
        var rows = table.Rows
            .Where(row => !request.EligibleOnly || row.IsEligible)
            .ToArray();
        // The key match ignores case. If the requested key was filtered out or matches nothing,
        // the first visible row is selected, and there is no selection only when no rows remain.
        var selected = rows.FirstOrDefault(row =>
                           string.Equals(
                               row.InstrumentKey, request.SelectedKey,
                               StringComparison.OrdinalIgnoreCase)) ??
                       rows.FirstOrDefault();
        // Two different benchmarks are looked up here. The daily benchmark comes from the selected
        // instrument's preferences, and the indicator benchmark comes from its indicators, which
        // feed the base-100 readout.
        var benchmark = request.States.FirstOrDefault(state =>
            string.Equals(
                state.Instrument.StableKey,
                selected?.State.Preferences.DailyBenchmarkInstrumentKey,
                StringComparison.OrdinalIgnoreCase));
        var indicatorBenchmark = request.States.FirstOrDefault(state =>
            string.Equals(
                state.Instrument.StableKey,
                selected?.State.Indicators.BenchmarkInstrumentKey,
                StringComparison.OrdinalIgnoreCase));
        // The readout has to be built before the daily analysis, because that analysis receives it
        // as an input.
        var base100 = selected is null
            ? null
            : MarketBase100Readout.Build(
                  selected.State, indicatorBenchmark,
                  request.PositionUtc, token);
        var daily = selected is null
            ? null
            : MarketAnalysisService.AnalyzeDaily(
                  selected.State, request.PositionUtc, benchmark,
                  260, token, base100);
        token.ThrowIfCancellationRequested();
        var dashboard = request.Dashboard is null
            ? null
            : _dashboard.Build(
                  request.Dashboard, request.States,
                  request.PositionUtc, token);
        token.ThrowIfCancellationRequested();
        // SelectedKey holds the row that was actually chosen, which can differ from the requested
        // key after the fallback.
        return new MarketViewProjectionResult(
                table, rows, selected?.InstrumentKey, daily, dashboard)
            {
                Base100 = base100
            };
    }
}
