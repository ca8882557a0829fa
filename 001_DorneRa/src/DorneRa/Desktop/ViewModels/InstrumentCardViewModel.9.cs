using System.Collections.Generic;
using Avalonia.Collections;
using CommunityToolkit.Mvvm.ComponentModel;
using DorneRa.Domain;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel : ObservableObject
{
    /// <summary>
    /// Each [ObservableProperty] field backs a generated public property with change notification,
    /// so assign through that property, not the field, or bound views miss the update.
    /// </summary>
    [ObservableProperty]
    private double chartPanelLeft;

    /// <summary>
    /// The list properties start empty rather than null, so bindings can iterate them before any
    /// data arrives. Replace the whole list to trigger a refresh.
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<PriceChartCandleViewModel> chartCandles = [];

    [ObservableProperty]
    private IReadOnlyList<PriceChartVolumeViewModel> chartVolumes = [];

    [ObservableProperty]
    private bool chartVolumeVisible;

    [ObservableProperty]
    private IReadOnlyList<RealtimeBarSnapshot> chartBars = [];

    [ObservableProperty]
    private QuoteChartBarInterval chartBarInterval = QuoteChartBarInterval.FiveSeconds;

    [ObservableProperty]
    private IReadOnlyList<MiniPriceChartBucket> chartBuckets = [];

    [ObservableProperty]
    private IReadOnlyList<PriceChartLineSegmentViewModel> chartCloseLineSegments = [];

    [ObservableProperty]
    private IReadOnlyList<PriceChartAxisLabelViewModel> chartTimeLabels = [];

    [ObservableProperty]
    private IReadOnlyList<PriceChartGridLineViewModel> chartGridLines = [];

    /// <summary>
    /// "-" is the placeholder these text readouts show until values are set.
    /// </summary>
    [ObservableProperty]
    private string chartHighText = "-";

    [ObservableProperty]
    private string chartLowText = "-";

    [ObservableProperty]
    private string chartLastText = "-";

    [ObservableProperty]
    private string chartTimeRangeText = "-";

    [ObservableProperty]
    private string chartEmptyText = "ĺ¸‚ĺś şć•°ćŤ®ćśŞĺ°±ç»Ş";

    [ObservableProperty]
    private bool chartHoverVisible;

    [ObservableProperty]
    private bool workspaceVisible;

    [ObservableProperty]
    private bool autoHideEnabled;

    [ObservableProperty]
    private bool isRevealFlashing;

    [ObservableProperty]
    private double chartHoverLeft;

    [ObservableProperty]
    private double chartHoverLabelLeft;

    [ObservableProperty]
    private string chartHoverText = "-";

    [ObservableProperty]
    private IReadOnlyList<RelativeStrengthPoint> trendPoints = [];

    [ObservableProperty]
    private bool trendChannelVisible;

    [ObservableProperty]
    private IReadOnlyList<TrendBarViewModel> trendBars = [];

    /// <summary>
    /// This is a mutable AvaloniaList, so edits in place also raise collection change
    /// notifications. Swapping the instance raises a property change instead.
    /// </summary>
    [ObservableProperty]
    private AvaloniaList<Avalonia.Point> trendPolylinePoints = new();

    [ObservableProperty]
    private IReadOnlyList<TrendLineSegmentViewModel> trendPolylineSegments = [];

    [ObservableProperty]
    private double trendZeroTop = 6;

    [ObservableProperty]
    private string trendCurrentValueText = "+0.00%";

    [ObservableProperty]
    private string trendBenchmarkLabel = "SPY";

    [ObservableProperty]
    private string trendAnchorLabel = "è‡Şé€‰";

    [ObservableProperty]
    private string trendDirectionText = "â†’";

    /// <summary>
    /// The brush is held as a string in #AARRGGBB form, here with full alpha.
    /// </summary>
    [ObservableProperty]
    private string trendDirectionBrush = "#FF94A3B8";
}
