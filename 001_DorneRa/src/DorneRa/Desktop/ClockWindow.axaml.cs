/*
 * Drives a small floating clock window that shows Paris time and a row of market quotes, and
 * colours each quote while its value has just moved. A 250 ms dispatcher timer calls Refresh,
 * which pulls items, trend, highlight settings and theme through the delegates given to the main
 * constructor, rebinds every text block, then passes each price to a per-role ClockValueFlash
 * whose returned direction drives ApplyFlash. Legend visibility and the points-or-percent choice
 * for the two index deltas live in fields that ApplyLayout loads and CaptureLayout writes back,
 * and each user change to them raises LayoutChanged. The parameterless constructor only loads the
 * markup: it sets no delegates and creates no timer.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DorneRa.Desktop;

public partial class ClockWindow : Window {
    /// <summary>
    /// Target zone for the clock; Refresh converts a UTC instant into Paris wall-clock time with
    /// it.
    /// </summary>
    private static readonly TimeZoneInfo Paris = ParisTimeZone.Value;
    /// <summary>
    /// Read on every refresh; it stays null when the parameterless constructor is used, and Refresh
    /// then stops right after updating the clock.
    /// </summary>
    private readonly Func<IReadOnlyList<MarketPulseItemViewModel>> _getItems;
    private readonly Func<BrokerSessionSnapshot>? _getSession;
    private readonly Func<decimal?>? _getTrend;
    private readonly Func<QuoteHighlightMode>? _getHighlightMode;
    private readonly Func<int>? _getHighlightDuration;
    private readonly Func<AppearanceThemeOption>? _getTheme;
    public Func<bool>? IsPositionLocked { get; set; }
    /// <summary>
    /// Theme the current palette was built from; it is null until the first Refresh, so the first
    /// pass always builds _flashPalette.
    /// </summary>
    private AppearanceThemeOption? _flashTheme;
    private FlashPalette _flashPalette;
    public event EventHandler? LayoutChanged;
    /// <summary>
    /// One tracker per quote role, created on first use by Observe, so each quote keeps its own
    /// previous value and flash timing.
    /// </summary>
    private readonly Dictionary<MarketPulseRole, ClockValueFlash> _flashes = new();
    /// <summary>
    /// The trend has no role, so it gets a tracker of its own outside the dictionary.
    /// </summary>
    private readonly ClockValueFlash _trendFlash = new();
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// These defaults match the legend menu item's initial check mark and the percent unit labels.
    /// </summary>
    private bool _legendVisible = true, _cacDeltaPercent = true, _dowDeltaPercent = true;

    public ClockWindow() {
        InitializeComponent();
    }

    public ClockWindow(Func<IReadOnlyList<MarketPulseItemViewModel>> getItems,
        Func<BrokerSessionSnapshot>? getSession = null,
        Func<decimal?>? getTrend = null,
        Func<QuoteHighlightMode>? getHighlightMode = null,
        Func<int>? getHighlightDuration = null,
        Func<AppearanceThemeOption>? getTheme = null) : this() {
        _getItems = getItems;
        _getSession = getSession;
        _getTrend = getTrend;
        _getHighlightMode = getHighlightMode;
        _getHighlightDuration = getHighlightDuration;
        _getTheme = getTheme;
        // Hide hides the window rather than closing it, so the Closed handler does not stop the
        // timer and the window can be shown again.
        var hide = new MenuItem { [!MenuItem.HeaderProperty] = Localization.Loc.DisplayBinding("Hide") };
        hide.Click += (_, _) => {
            Hide();
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        };
        // ApplyLayout looks this item up by Name to bring its check mark back in line with the
        // loaded layout.
        var legend = new MenuItem {
            Name = "ClockLegendMenuItem",
            [!MenuItem.HeaderProperty] = Localization.Loc.DisplayBinding("Legend"),
            ToggleType = MenuItemToggleType.CheckBox,
            IsChecked = true
        };
        // The field is the source of truth; IsChecked is set from it after the flip so the check
        // mark cannot drift from the field.
        legend.Click += (_, _) => {
            _legendVisible = !_legendVisible;
            UpdateLegend();
            legend.IsChecked = _legendVisible;
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        };
        ClockSurface.ContextMenu = new ContextMenu { ItemsSource = new object[] { hide, new Separator(), legend } };
        // Refresh rebinds every value on each tick, so the seconds display lags real time by at
        // most a quarter second.
        _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(250), DispatcherPriority.Background,
            (_, _) => Refresh());
        _timer.Start();
        Closed += (_, _) => _timer.Stop();
        // Fills the fields right away instead of leaving them empty until the first tick.
        Refresh();
    }

    /// <summary>
    /// Flags are set before UpdateDeltaUnits and Refresh so the unit labels and delta texts use the
    /// loaded unit. A saved position is applied only if some attached screen contains it; a point
    /// left over from a monitor that is no longer connected is ignored and the window stays where
    /// it is.
    /// </summary>
    public void ApplyLayout(FloatingClockLayoutDocument layout) {
        _legendVisible = layout.LegendVisible;
        _cacDeltaPercent = layout.CacDeltaPercent;
        _dowDeltaPercent = layout.DowDeltaPercent;
        UpdateLegend();
        UpdateDeltaUnits();
        Refresh();
        if (ClockSurface.ContextMenu?.Items is { } items)
            if (items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "ClockLegendMenuItem") is { } legend)
                legend.IsChecked = _legendVisible;
        if (layout.X is { } x && layout.Y is { } y) {
            var point = new PixelPoint(x, y);
            if (Screens.All.Any(screen => screen.Bounds.Contains(point))) Position = point;
        }
    }

    /// <summary>
    /// Keeps the previous coordinates while the window is minimized or maximized, so only a
    /// position read in the normal state is stored.
    /// </summary>
    public FloatingClockLayoutDocument CaptureLayout(FloatingClockLayoutDocument previous) => previous with {
        X = WindowState == WindowState.Normal ? Position.X : previous.X,
        Y = WindowState == WindowState.Normal ? Position.Y : previous.Y,
        LegendVisible = _legendVisible, CacDeltaPercent = _cacDeltaPercent,
        DowDeltaPercent = _dowDeltaPercent
    };

    private void UpdateLegend() {
        ParisLegend.Bind(TextBlock.TextProperty, Localization.Loc.DisplayBinding(_legendVisible ? "Paris" : ""));
        NewYorkLegend.Bind(TextBlock.TextProperty, Localization.Loc.DisplayBinding(_legendVisible ? "New York" : ""));
        IndicatorsLegend.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(_legendVisible ? "Indicators" : ""));
    }
    /// <summary>
    /// Sets only the unit labels; the delta values come from DisplayDelta in Refresh, so a flag
    /// change needs both calls.
    /// </summary>
    private void UpdateDeltaUnits() {
        CacDeltaUnit.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(_cacDeltaPercent ? "∆ %" : "∆ pts"));
        DowDeltaUnit.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(_dowDeltaPercent ? "∆ %" : "∆ pts"));
    }

    private void Refresh() {
        var now = DateTimeOffset.UtcNow;
        BrokerClockReading reading = default;
        // The broker clock counts only when a session delegate exists and TryResolve succeeds;
        // otherwise reading stays default and the displayed time falls back to the machine's UTC
        // now.
        var broker = _getSession is not null &&
                     BrokerClockProjection.TryResolve(_getSession(), now, out reading);
        TimeParis.Bind(TextBlock.TextProperty, Localization.Loc.DisplayBinding(TimeZoneInfo.ConvertTime(
            broker ? reading.TimeUtc : now, Paris).ToString("HH:mm:ss", CultureInfo.InvariantCulture)));
        // The response age is shown with one decimal, e.g. 2.34 s becomes "2.3".
        ToolTip.SetTip(TimeParis,
            broker
                ? $"IB server time in Paris · response {reading.ResponseAge.TotalSeconds.ToString("0.0", CultureInfo.InvariantCulture)} s ago"
                : "Paris local machine time · IB time unavailable or stale");
        if (_getItems is null) return;
        var items = _getItems();
        MarketPulseItemViewModel? Item(MarketPulseRole role) => items.FirstOrDefault(item => item.Role == role);
        // Null, blank and "-" all become an em dash, and ApplyFlash treats that dash as "no value"
        // and skips the highlight.
        static string Display(string? value) => string.IsNullOrWhiteSpace(value) || value == "-" ? "—" : value;
        CacValue.Bind(TextBlock.TextProperty, Localization.Loc.DisplayBinding(Display(Item(MarketPulseRole.Cac40)?.LastText)));
        CacDelta.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(DisplayDelta(Item(MarketPulseRole.Cac40), _cacDeltaPercent)));
        DowValue.Bind(TextBlock.TextProperty, Localization.Loc.DisplayBinding(Display(Item(MarketPulseRole.DowJones)?.LastText)));
        DowDelta.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(DisplayDelta(Item(MarketPulseRole.DowJones), _dowDeltaPercent)));
        EurValue.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(Display(Item(MarketPulseRole.EurUsd)?.LastText)));
        OilValue.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(Display(Item(MarketPulseRole.Oil)?.LastText)));
        GoldValue.Bind(TextBlock.TextProperty,
            Localization.Loc.DisplayBinding(Display(Item(MarketPulseRole.Gold)?.LastText)));
        var fceYmRatio = _getTrend?.Invoke();
        TrendValue.Bind(TextBlock.TextProperty, Localization.Loc.DisplayBinding(FormatTrend(fceYmRatio)));
        // Missing settings fall back to value-background mode and 1000 ms; the duration is clamped
        // to 1..60000 ms, so 0 becomes 1 ms and 120000 becomes 60 s.
        var highlightMode = _getHighlightMode?.Invoke() ?? QuoteHighlightMode.ValueBackground;
        var highlightDuration = TimeSpan.FromMilliseconds(
            Math.Clamp(_getHighlightDuration?.Invoke() ?? 1000, 1, 60000));
        var theme = _getTheme?.Invoke() ?? AppearanceThemeOption.All[0];
        // Brushes are parsed only when the theme changes, not on every tick; Equals also copes
        // with the null left from before the first pass.
        if (!Equals(theme, _flashTheme)) {
            _flashTheme = theme;
            _flashPalette = new FlashPalette(
                Brush.Parse(theme.TextPrimaryBrush), Brush.Parse(theme.PositiveBrush),
                Brush.Parse(theme.PositiveMutedBrush), Brush.Parse(theme.NegativeBrush),
                Brush.Parse(theme.NegativeMutedBrush));
        }
        var palette = _flashPalette;
        // CAC and Dow directions are computed once and applied to both the value and the delta
        // field, so both flash together from one observation.
        var cacDir = Observe(MarketPulseRole.Cac40, Item(MarketPulseRole.Cac40)?.DisplayPrice, now, highlightDuration);
        ApplyFlash(cacDir, highlightMode, palette, CacField, CacValueBorder, CacValue);
        ApplyFlash(cacDir, highlightMode, palette, CacDeltaField, CacDeltaBorder, CacDelta);
        var dowDir = Observe(MarketPulseRole.DowJones, Item(MarketPulseRole.DowJones)?.DisplayPrice, now, highlightDuration);
        ApplyFlash(dowDir, highlightMode, palette, DowField, DowValueBorder, DowValue);
        ApplyFlash(dowDir, highlightMode, palette, DowDeltaField, DowDeltaBorder, DowDelta);
        ApplyFlash(Observe(MarketPulseRole.EurUsd, Item(MarketPulseRole.EurUsd)?.DisplayPrice, now, highlightDuration),
            highlightMode, palette, EurField, EurValueBorder, EurValue);
        ApplyFlash(Observe(MarketPulseRole.Oil, Item(MarketPulseRole.Oil)?.DisplayPrice, now, highlightDuration),
            highlightMode, palette, OilField, OilValueBorder, OilValue);
        ApplyFlash(Observe(MarketPulseRole.Gold, Item(MarketPulseRole.Gold)?.DisplayPrice, now, highlightDuration),
            highlightMode, palette, GoldField, GoldValueBorder, GoldValue);
        ApplyFlash(_trendFlash.Observe(fceYmRatio, now, highlightDuration), highlightMode, palette, TrendField,
            TrendValueBorder, TrendValue);
        ToolTip.SetTip(TrendValue, fceYmRatio is null
            ? "FCE / YM 08:00 base-100 trend unavailable or ambiguous."
            : "FCE / YM relative strength from the Paris 08:00 base-100 anchor.");
    }

    /// <summary>
    /// Creates the role's tracker the first time the role is seen, then returns the tracker's
    /// direction for this value, where 0 means no highlight.
    /// </summary>
    private int Observe(MarketPulseRole role, decimal? value, DateTimeOffset nowUtc, TimeSpan duration) {
        if (!_flashes.TryGetValue(role, out var flash)) _flashes[role] = flash = new ClockValueFlash();
        return flash.Observe(value, nowUtc, duration);
    }

    /// <summary>
    /// Acts on the left button only; the press is marked handled so it is not routed any further.
    /// </summary>
    private void ToggleCacDelta(object? sender, PointerPressedEventArgs e) {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        _cacDeltaPercent = !_cacDeltaPercent;
        UpdateDeltaUnits(); Refresh(); LayoutChanged?.Invoke(this, EventArgs.Empty); e.Handled = true;
    }
    private void ToggleDowDelta(object? sender, PointerPressedEventArgs e) {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        _dowDeltaPercent = !_dowDeltaPercent;
        UpdateDeltaUnits(); Refresh(); LayoutChanged?.Invoke(this, EventArgs.Empty); e.Handled = true;
    }

    private void DragClock(object? sender, PointerPressedEventArgs e) {
        // The lock check runs first, so a locked window ignores drags entirely.
        if (IsPositionLocked?.Invoke() == true) return;
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) BeginMoveDrag(e);
    }

    private void OpenClockMenu(object? sender, PointerPressedEventArgs e) {
        if (!e.GetCurrentPoint(this).Properties.IsRightButtonPressed) return;
        ClockSurface.ContextMenu?.Open(ClockSurface);
        e.Handled = true;
    }
    /// <summary>
    /// All four visual properties are reset on every call, so a highlight from a previous tick or a
    /// different mode is cleared before the new one is applied. Any mode not listed,
    /// ValueBackground included, falls to the default branch and fills the value border with the
    /// muted colour.
    /// </summary>
    private static void ApplyFlash(int direction, QuoteHighlightMode mode, FlashPalette palette,
        StackPanel field, Border valueBorder, TextBlock text) {
        field.Background = Brushes.Transparent;
        valueBorder.Background = Brushes.Transparent;
        valueBorder.BorderBrush = Brushes.Transparent;
        valueBorder.BorderThickness = new(0);
        text.Foreground = palette.Text;
        if (direction == 0 || text.Text is null or "—") return;
        var color = direction > 0 ? palette.Positive : palette.Negative;
        var muted = direction > 0 ? palette.PositiveMuted : palette.NegativeMuted;
        switch (mode) {
        case QuoteHighlightMode.Foreground:
            text.Foreground = color; break;
        case QuoteHighlightMode.Background:
            field.Background = muted; break;
        case QuoteHighlightMode.Line:
            valueBorder.BorderBrush = color; valueBorder.BorderThickness = new(0, 0, 0, 2); break;
        default:
            valueBorder.Background = muted; break;
        }
    }

    /// <summary>
    /// Writes the sign as a separate symbol followed by the absolute value to three decimals: 0.5
    /// gives "+ 0.500", -0.25 gives "- 0.250", 0 gives "= 0.000", and null gives an em dash.
    /// </summary>
    private static string FormatTrend(decimal? value) => value is not { } ratio ? "—" :
        $"{(ratio > 0 ? "+" : ratio < 0 ? "-" : "=")} {Math.Abs(ratio).ToString("0.000", CultureInfo.InvariantCulture)}";
    /// <summary>
    /// Percent mode shows DeltaText with the same placeholder rules as Display. Points mode rounds
    /// ChangePoints to a whole number but takes the sign from the raw value, e.g. -12.4 gives "- 12
    /// pts" and 0.3 gives "+ 0 pts".
    /// </summary>
    private static string DisplayDelta(MarketPulseItemViewModel? item, bool percent) {
        if (percent) return string.IsNullOrWhiteSpace(item?.DeltaText) || item.DeltaText == "-" ? "—" : item.DeltaText;
        if (item?.ChangePoints is not { } change) return "—";
        var sign = change > 0 ? "+" : change < 0 ? "-" : "=";
        return $"{sign} {Math.Abs(change).ToString("0", CultureInfo.InvariantCulture)} pts";
    }

    /// <summary>
    /// Brushes parsed from the current theme, cached between ticks in _flashPalette.
    /// </summary>
    private sealed record FlashPalette(IBrush Text, IBrush Positive, IBrush PositiveMuted, IBrush Negative,
        IBrush NegativeMuted);
}
