/*
 * Responds to changes in the card's toggles by rebuilding derived chart data or raising change
 * notifications for computed properties. It also defines value-comparable signatures that
 * summarise the tape and relative-strength trend inputs, and a helper that filters timestamped
 * rows through the session calendar. The auto-hide handler resets fields shared with the card's
 * visibility logic.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using TALRIVO.Application;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using DorneRa.Desktop.Controls;
using System.Globalization;
using System.Linq;

namespace DorneRa.Desktop.ViewModels;

public partial class InstrumentCardViewModel
{
    partial void OnPriceChannelVisibleChanged(bool value)
    {
        // Channels are only built when the chart panel is also visible; otherwise an empty array
        // is stored so no channel is drawn.
        PriceTrendChannels = value && ChartPanelVisible
            ? MiniPriceTrendChannel.FromBars(ChartBars, NativeChartInterval)
            : Array.Empty<MiniPriceTrendChannel>();
    }

    partial void OnExtendedSessionEnabledChanged(bool value)
    {
        // These properties are computed from the extended-session flag, so bindings get no update
        // unless they are raised here.
        OnPropertyChanged(nameof(LiquidHoursEnabled));
        OnPropertyChanged(nameof(LiquidHoursFontWeight));
        OnPropertyChanged(nameof(TradingHoursFontWeight));
    }

    partial void OnWorkspaceVisibleChanged(bool value)
    {
        OnPropertyChanged(nameof(IsCardVisible));
    }

    partial void OnAutoHideEnabledChanged(bool value)
    {
        // Switching auto-hide on or off discards any pending transient display and its expiry.
        _autoHideTransientVisible = false;
        _autoHideUntilUtc = null;
        // The current quote's last value becomes the reference point, or null when no quote or
        // components exist yet.
        _lastAutoHideLastAtUtc = LatestState.Quote?.Components?.Last;
        OnPropertyChanged(nameof(IsCardVisible));
    }

    private static readonly TimeSpan OptionalPanelRefreshMinimumInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan ExtremeSignalPulseInterval = TimeSpan.FromMilliseconds(500);
    private static readonly string[] CardHeaderCompanySuffixes = ["SA", "S.A.", "NV", "N.V."];

    /// <summary>
    /// Record-struct equality compares the two lists with their own Equals, which for ordinary
    /// lists means the same instance.
    /// </summary>
    private readonly record struct TapeRowsSignature(
        IReadOnlyList<RealtimeBarSnapshot> BarsReference,
        IReadOnlyList<TradePrint> TapeReference,
        QuoteTapeDisplayMode DisplayMode,
        DeskPriceFormat Precision);

    private readonly record struct TrendRenderSignature(
        int Count,
        DateTimeOffset FirstTimestampUtc,
        DateTimeOffset LastTimestampUtc,
        decimal FirstDelta,
        decimal LastDelta,
        int Checksum,
        decimal? MainTrend,
        string BenchmarkDisplaySymbol,
        string AnchorId)
    {
        public static TrendRenderSignature Create(InstrumentRuntimeIndicators indicators)
        {
            var points = indicators.RelativeStrengthPoints;
            if (points.Count == 0)
            {
                // An empty series returns default, so every empty series matches every other one
                // whatever its trend, benchmark or anchor.
                return default;
            }

            // Hashing every point catches edits between the endpoints that count and endpoint
            // deltas alone would miss.
            var checksum = new HashCode();
            for (var index = 0; index < points.Count; index++)
            {
                var point = points[index];
                checksum.Add(point.TimestampUtc);
                checksum.Add(point.Delta);
                checksum.Add(point.SourceBase100);
                checksum.Add(point.BenchmarkBase100);
            }

            return new TrendRenderSignature(
                points.Count,
                points[0].TimestampUtc,
                points[^1].TimestampUtc,
                points[0].Delta,
                points[^1].Delta,
                checksum.ToHashCode(),
                indicators.MainTrend,
                indicators.BenchmarkDisplaySymbol,
                indicators.RelativeStrengthAnchorId);
        }
    }
    /// <summary>
    /// Row selection is delegated to the session calendar using the feed preferences and the
    /// timestamp picked by the caller.
    /// </summary>
    private IReadOnlyList<T> GetCalendarDisplayedRows<T>(
        IReadOnlyList<T> source,
        Func<T, DateTimeOffset> timestamp,
        InstrumentRuntimeState state,
        DateTimeOffset now) => _sessionCalendar.SelectDisplayed(
            state.Preferences.Feeds,
            now,
            source,
            timestamp);
}
