/*
 * Shows a floating week table for one instrument: a label column, one column per day and rows for
 * last price, variation, volume, open, high, low and trend, plus a five-day performance cell. A
 * one-second background timer calls Refresh, which reads state through the delegate passed to
 * SetInstrument and builds a snapshot with LegacyWeekViewProjection. The grid is rebuilt only when
 * that snapshot, the currency suffix or the price format differs from what was last drawn. A
 * language change clears the cached snapshot to force a redraw. ApplyLayout and CaptureLayout move
 * the window position into and out of a layout document.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using System;
using System.Globalization;
using System.Linq;

namespace DorneRa.Desktop;
public partial class WeekViewWindow : Window
{
    /// <summary>
    /// The order here sets grid rows 1 to 7 and must match the row indices hard-coded in Render;
    /// row 0 is the date header.
    /// </summary>
    private static readonly string[] RowNames = ["Last", "Variation", "Volume", "Open", "High", "Low", "Trend"];
    private readonly DispatcherTimer _timer;
    private Func<InstrumentRuntimeState?>? _getState;
    /// <summary>
    /// Last snapshot drawn; null means the placeholder or nothing is shown, so the next Refresh
    /// with state always redraws.
    /// </summary>
    private LegacyWeekViewSnapshot? _rendered;
    private string _renderedCurrency = string.Empty;
    public Func<bool>? IsPositionLocked { get; set; }
    public event EventHandler? LayoutChanged;
    private DeskPriceFormat _priceFormat;

    public WeekViewWindow()
    {
        InitializeComponent();
        // The timer runs on the UI dispatcher, so Refresh can touch controls directly. The Closed
        // handler stops it and detaches from the shared LocalizationService, which otherwise would
        // keep calling into a closed window.
        _timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_, _) => Refresh());
        _timer.Start();
        LocalizationService.Current.LanguageChanged += LanguageChanged;
        Closed += (_, _) =>
        {
            _timer.Stop();
            LocalizationService.Current.LanguageChanged -= LanguageChanged;
        };
    }

    private void LanguageChanged(object? sender, EventArgs e)
    {
        // Clearing the cache makes the equality check in Refresh fail, so headings and row labels
        // are drawn again in the new language.
        _rendered = null;
        Refresh();
    }

    public void SetInstrument(Func<InstrumentRuntimeState?> getState)
    {
        _getState = getState;
        Refresh();
    }

    public void ApplyLayout(FloatingWeekViewLayoutDocument layout)
    {
        // A layout without both saved coordinates leaves the current position unchanged.
        if (layout.X is not int x || layout.Y is not int y)
        {
            return;
        }
        var point = new PixelPoint(x, y);
        // The saved point is applied only if it lies on a connected screen, so a position from a
        // removed monitor cannot place the window off screen.
        if (Screens.All.Any(screen => screen.Bounds.Contains(point)))
        {
            Position = point;
        }
    }

    /// <summary>
    /// While minimized or maximized, Position does not give the normal placement, so the previous
    /// coordinates are kept.
    /// </summary>
    public FloatingWeekViewLayoutDocument CaptureLayout(FloatingWeekViewLayoutDocument previous) =>
        previous with
        {
            X = WindowState == WindowState.Normal ? Position.X : previous.X,
            Y = WindowState == WindowState.Normal ? Position.Y : previous.Y
        };

    public void Refresh()
    {
        var state = _getState?.Invoke();
        if (state is null)
        {
            // The placeholder is skipped only if it is already shown in the current language;
            // after a language change the old heading text no longer matches and is replaced.
            if (_rendered is null && InstrumentHeading.Text == Loc.Text("Core_Weekview_3bf184"))
            {
                return;
            }
            _rendered = null;
            _renderedCurrency = string.Empty;
            InstrumentHeading.Text = Loc.Text("Core_Weekview_3bf184");
            Render(null, "");
            return;
        }

        var weekSnapshot = LegacyWeekViewProjection.Build(state, DateTimeOffset.UtcNow);
        var currency = CurrencySuffix(state.Instrument);
        var priceFormat = DeskPriceFormat.Resolve(state).Item1;
        // Every field the table shows is compared, so a tick with unchanged data does not rebuild
        // the whole grid.
        if (_rendered is { } previous &&
            previous.InstrumentKey == weekSnapshot.InstrumentKey &&
            previous.DisplaySymbol == weekSnapshot.DisplaySymbol &&
            previous.FiveDayPerformancePercent == weekSnapshot.FiveDayPerformancePercent &&
            previous.Days.SequenceEqual(weekSnapshot.Days) &&
            _renderedCurrency == currency &&
            _priceFormat == priceFormat)
        {
            return;
        }
        _rendered = weekSnapshot;
        _renderedCurrency = currency;
        _priceFormat = priceFormat;
        InstrumentHeading.Text = Loc.Format("Core_Weekview_ea1a56", state.Instrument.DisplaySymbol);
        Render(weekSnapshot, currency);
    }

    private void Render(LegacyWeekViewSnapshot? snapshot, string currency)
    {
        // A today column widens the window from 624 to 723 pixels.
        Width = snapshot?.Days.Any(day => day.Today) == true ? 723 : 624;
        ValuesGrid.Children.Clear();
        ValuesGrid.ColumnDefinitions.Clear();
        ValuesGrid.RowDefinitions.Clear();
        ValuesGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(103)));
        foreach (var _ in snapshot?.Days ?? [])
        {
            ValuesGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(100)));
        }
        // Uses <= to add one extra row for the date header: 7 value rows plus 1 gives 8 rows of 22
        // pixels.
        for (var row = 0; row <= RowNames.Length; row++)
        {
            ValuesGrid.RowDefinitions.Add(new RowDefinition(new GridLength(22)));
        }

        AddCell(Loc.Text("Core_Report_Day"), 0, 0, heading: true);
        for (var row = 0; row < RowNames.Length; row++)
        {
            AddCell(PresentationText.Translate(RowNames[row], "Core_"), 0, row + 1, heading: true);
        }
        // Today is left out, so its still-moving high and low never take part in the extreme-value
        // highlight below.
        var history = snapshot?.Days.Where(day => !day.Today).ToArray() ?? [];
        // With no historical days or no values, the result is null and no cell is highlighted.
        var historicalHigh = history.Select(day => day.High).Where(value => value.HasValue).Max();
        var historicalLow = history.Select(day => day.Low).Where(value => value.HasValue).Min();
        for (var index = 0; index < (snapshot?.Days.Count ?? 0); index++)
        {
            var day = snapshot!.Days[index];
            var column = index + 1;
            AddCell(day.Today ? Loc.Format("Core_TodayDdMm_b324f1", day.Date) : day.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), column, 0, heading: true);
            AddCell(Price(day.Last, currency), column, 1);
            AddCell(Percent(day.VariationPercent), column, 2, tone: Tone(day.VariationPercent));
            AddCell(day.Volume?.ToString("N0", CultureInfo.InvariantCulture) ?? "—", column, 3);
            AddCell(Price(day.Open, currency), column, 4);
            // Every past day whose high equals the largest historical high is tinted positive, so
            // ties are all marked; the low row below does the same with the smallest low.
            AddCell(Price(day.High, currency), column, 5, tone: !day.Today && historicalHigh.HasValue && day.High == historicalHigh ? "week-positive" : null);
            AddCell(Price(day.Low, currency), column, 6, tone: !day.Today && historicalLow.HasValue && day.Low == historicalLow ? "week-negative" : null);
            AddCell(Percent(day.TrendPercent, false), column, 7);
        }
        // A null snapshot shows "—" and leaves the performance cell with no tone class.
        PerformanceValue.Text = Percent(snapshot?.FiveDayPerformancePercent);
        PerformanceCell.Classes.Clear();
        var tone = Tone(snapshot?.FiveDayPerformancePercent);
        if (tone is not null) PerformanceCell.Classes.Add(tone);
    }

    private void AddCell(string value, int column, int row, bool heading = false, string? tone = null)
    {
        // Only right and bottom edges are drawn, so neighbouring cells share a single line instead
        // of doubling it.
        var border = new Border { BorderBrush = Brushes.DimGray, BorderThickness = new Thickness(0, 0, 1, 1), Padding = new Thickness(5, 2) };
        var text = new TextBlock
        {
            Text = value,
            FontWeight = heading ? FontWeight.SemiBold : FontWeight.Normal,
            FontSize = 11,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = column == 0 ? HorizontalAlignment.Left : HorizontalAlignment.Center
        };
        border.Child = text;
        if (tone is not null) border.Classes.Add(tone);
        Grid.SetColumn(border, column);
        Grid.SetRow(border, row);
        ValuesGrid.Children.Add(border);
    }

    /// <summary>
    /// For example a STK instrument in "eur" gets "€"; any case not listed falls back to the raw
    /// currency code.
    /// </summary>
    private static string CurrencySuffix(ResolvedInstrument instrument) => instrument.SecurityType.ToUpperInvariant() switch
    {
        "STK" when instrument.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase) => "€",
        "STK" when instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase) => "$",
        "FUT" when instrument.Symbol is "YM" or "CAC40" => "pts",
        "FUT" when instrument.Symbol is "GC" or "CL" => "$",
        _ => instrument.Currency
    };

    /// <summary>
    /// The suffix is appended with no space, for example a formatted price followed directly by
    /// "€".
    /// </summary>
    private string Price(decimal? value, string currency) => value is null ? "—" : _priceFormat.Format(value, "—") + currency;
    /// <summary>
    /// Rounds to two decimals with a sign word in front: -1.234 gives "− 1.23 %", zero gives "=
    /// 0.00 %"; the trend row passes false to drop the " %".
    /// </summary>
    private static string Percent(decimal? value, bool suffix = true) => value is null ? "—" : (value > 0 ? "+" : value < 0 ? "−" : "=") + " " + Math.Abs(value.Value).ToString("0.00", CultureInfo.InvariantCulture) + (suffix ? " %" : "");
    /// <summary>
    /// Null and zero give no tone, so those cells keep their default style.
    /// </summary>
    private static string? Tone(decimal? value) => value > 0 ? "week-positive" : value < 0 ? "week-negative" : null;
    /// <summary>
    /// A null IsPositionLocked counts as unlocked; dragging starts only on a left-button press.
    /// </summary>
    private void DragWeekView(object? sender, PointerPressedEventArgs e) { if (IsPositionLocked?.Invoke() != true && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) BeginMoveDrag(e); }
    /// <summary>
    /// Hide keeps the window and its timer alive, unlike closing, and LayoutChanged tells listeners
    /// that the layout changed.
    /// </summary>
    private void HideWeekView(object? sender, RoutedEventArgs e) { Hide(); LayoutChanged?.Invoke(this, EventArgs.Empty); }
}
