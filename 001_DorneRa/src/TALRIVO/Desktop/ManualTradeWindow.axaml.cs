/*
 * Shows a floating trade panel for one instrument: a quote summary, buy and sell prices and an
 * order-book depth grid, rebuilt every 500 ms while the window is visible. The host supplies the
 * instrument state and the paper-ticket callbacks through SetInstrument, and restores position and
 * grid options through ApplyLayout. Moves and option changes raise LayoutChanged so the host can
 * call CaptureLayout. A 350 ms timer debounces moves, and a pending flag makes each burst of moves
 * report once; saving is skipped while a layout is applied, while persistence is suspended, or
 * while the host reports the position locked.
 */
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Linq;

namespace TALRIVO.Desktop;

public partial class ManualTradeWindow : Window
{
    private Func<InstrumentRuntimeState?>? _source;
    private Func<OrderDirection, bool>? _openPaperTicket;
    private Func<bool>? _canOpenPaperTicket;
    private readonly DispatcherTimer _timer;
    private readonly DispatcherTimer _positionSaveTimer;
    private bool _applyingLayout;
    private bool _positionPending;
    private bool _closing;
    private bool _positionPersistenceSuspended;
    private PixelPoint? _lastNormalPosition;
    private readonly MenuItem _horizontalLines;
    private readonly MenuItem _verticalLines;
    private readonly MenuItem _alternateColors;

    public Func<bool>? IsPositionLocked { get; set; }

    public event EventHandler? LayoutChanged;

    public ManualTradeWindow()
    {
        InitializeComponent();
        // The context menu's first three MenuItems are taken by index as horizontal lines,
        // vertical lines and alternate colors, in that order; fewer than three throws.
        var menuItems = ((ContextMenu)DepthPanel.ContextMenu!).Items.OfType<MenuItem>().ToArray();
        _horizontalLines = menuItems[0];
        _verticalLines = menuItems[1];
        _alternateColors = menuItems[2];
        _alternateColors.IsChecked = true;
        _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, (_, _) => Refresh());
        _positionSaveTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(350), DispatcherPriority.Background, (_, _) => FlushPosition());
        PositionChanged += (_, _) =>
        {
            // Only visible, non-closing, Normal-state moves count, so maximized or minimized
            // coordinates never overwrite _lastNormalPosition.
            if (_closing || !IsVisible || WindowState != WindowState.Normal) return;
            _lastNormalPosition = Position;
            // The last normal position is still tracked even when saving is suppressed.
            if (_applyingLayout || _positionPersistenceSuspended || IsPositionLocked?.Invoke() == true) return;
            _positionPending = true;
            // Stopping and restarting the timer debounces moves: each move pushes the flush
            // another 350 ms out.
            _positionSaveTimer.Stop();
            _positionSaveTimer.Start();
        };
        Opened += (_, _) =>
        {
            Refresh();
            _timer.Start();
            if (WindowState == WindowState.Normal) _lastNormalPosition = Position;
            // Opening marks a save as pending so the initial position is reported once, unless the
            // position is locked.
            if (IsPositionLocked?.Invoke() != true)
            {
                _positionPending = true;
                _positionSaveTimer.Start();
            }
        };
        PropertyChanged += (_, args) =>
        {
            // Only visibility changes matter here; hiding stops polling and flushes any pending
            // move at once.
            if (args.Property != IsVisibleProperty) return;
            if (IsVisible)
            {
                Refresh();
                _timer.Start();
            }
            else
            {
                _timer.Stop();
                FlushPosition();
            }
        };
        Closing += (_, _) =>
        {
            // The position is captured before _closing is set, because PositionChanged ignores
            // moves once closing; CaptureLayout then reads this value.
            if (IsVisible && WindowState == WindowState.Normal) _lastNormalPosition = Position;
            _closing = true;
            FlushPosition();
        };
        Closed += (_, _) =>
        {
            _timer.Stop();
            _positionSaveTimer.Stop();
        };
    }

    public void SetInstrument(Func<InstrumentRuntimeState?> source, Func<bool>? canOpenPaperTicket, Func<OrderDirection, bool>? openPaperTicket)
    {
        _source = source;
        _canOpenPaperTicket = canOpenPaperTicket;
        _openPaperTicket = openPaperTicket;
        Refresh();
    }

    public void ApplyLayout(FloatingTradeLayoutDocument layout, string instrumentKey)
    {
        ApplyPresentation(layout);
        // Keys match case-insensitively; with no saved entry the window stays where it is, though
        // the presentation is already applied.
        var position = layout.Positions.FirstOrDefault(position => position.InstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
        if (position is null) return;
        var workflow = new WorkspaceWindowPlacementWorkflow();
        // The saved X/Y, the current size, every screen's working area and the minimum size go to
        // the placement workflow; the window moves only if it returns a position.
        var placement = workflow.Apply(new WindowLayoutDocument
        {
            X = position.X,
            Y = position.Y,
            Width = Width,
            Height = Height
        }, Screens.All.Select(screen => new WorkspaceScreenArea(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary)).ToArray(), MinWidth, MinHeight);
        if (placement.Position is { } saved)
        {
            // The flag keeps the resulting PositionChanged from scheduling a save; finally clears
            // it even if setting Position throws.
            _applyingLayout = true;
            try
            {
                Position = new PixelPoint(saved.X, saved.Y);
                _lastNormalPosition = Position;
            }
            finally { _applyingLayout = false; }
        }
    }

    private void FlushPosition()
    {
        // The timer is stopped first so a direct flush is not followed by a second one from the
        // timer.
        _positionSaveTimer.Stop();
        if (!_positionPending) return;
        _positionPending = false;
        LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    public void SuspendPositionPersistence()
    {
        // A move made before suspension is still reported before the flag blocks further saves.
        FlushPosition();
        _positionPersistenceSuspended = true;
    }

    /// <summary>
    /// Moves made while suspended are not reported on resume.
    /// </summary>
    public void ResumePositionPersistence() => _positionPersistenceSuspended = false;

    public void ApplyPresentation(FloatingTradeLayoutDocument layout)
    {
        _horizontalLines.IsChecked = layout.HorizontalLinesVisible;
        _verticalLines.IsChecked = layout.VerticalLinesVisible;
        _alternateColors.IsChecked = layout.AlternateRowColors;
        Refresh();
    }

    public FloatingTradeLayoutDocument CaptureLayout(FloatingTradeLayoutDocument previous, string instrumentKey)
    {
        // The list is copied so the previous document's positions are not altered.
        var positions = previous.Positions.ToList();
        if (WindowState == WindowState.Normal)
        {
            // While closing, the remembered Normal position is used instead of the current
            // Position.
            var savedPosition = _closing && _lastNormalPosition is { } normalPosition ? normalPosition : Position;
            positions.RemoveAll(position => position.InstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
            // After removing this key's entry, the list is capped so it stays at 500 with the new
            // entry: 500 entries drop the oldest 1, leaving 499.
            if (positions.Count >= 500) positions.RemoveRange(0, positions.Count - 499);
            positions.Add(new FloatingTradeWindowPosition { InstrumentKey = instrumentKey, X = savedPosition.X, Y = savedPosition.Y });
        }
        // Outside Normal state the saved positions pass through unchanged and only the grid
        // options update.
        return previous with
        {
            Positions = positions,
            HorizontalLinesVisible = _horizontalLines.IsChecked,
            VerticalLinesVisible = _verticalLines.IsChecked,
            AlternateRowColors = _alternateColors.IsChecked
        };
    }

    public void Refresh()
    {
        var view = ManualTradeQuoteProjection.Build(_source?.Invoke(), DateTimeOffset.UtcNow);
        // 1.25 shows as "+1.25 %", -0.4 as "-0.40 %", zero as "0.00 %", and a missing value as a
        // dash.
        var variation = view.VariationPercent is { } value ? $"{value:+0.00;-0.00;0.00} %" : "—";
        SummaryText.Text = $"{view.Symbol} | {view.Last?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) ?? "—"} {view.Currency} | {variation}";
        // With no variation both comparisons are false, so neither color class applies.
        SummaryText.Classes.Set("trade-positive", view.VariationPercent > 0m);
        SummaryText.Classes.Set("trade-negative", view.VariationPercent < 0m);
        Title = $"DorneRa · Trade · {view.Symbol}";
        BuyButton.Content = $"BUY\n{Price(view.BuyAtAsk)}";
        SellButton.Content = $"SELL\n{Price(view.SellAtBid)}";
        // Each button needs a price on its side and ticket permission.
        BuyButton.IsEnabled = view.BuyAtAsk.HasValue && _canOpenPaperTicket?.Invoke() == true;
        SellButton.IsEnabled = view.SellAtBid.HasValue && _canOpenPaperTicket?.Invoke() == true;
        // The vertical option gives a right border and the horizontal option a bottom border.
        var cellBorder = new Thickness(0, 0, _verticalLines.IsChecked == true ? 1 : 0, _horizontalLines.IsChecked == true ? 1 : 0);
        DepthRows.ItemsSource = view.Depth.Select((row, index) => new DepthRow(
            Size(row.BidSize),
            Price(row.Price),
            Size(row.AskSize),
            cellBorder,
            _alternateColors.IsChecked && index % 2 == 1,
            view.BookBlockThreshold > 0 && row.BidSize >= view.BookBlockThreshold,
            view.BookBlockThreshold > 0 && row.AskSize >= view.BookBlockThreshold)).ToArray();
        DepthUnavailable.IsVisible = view.Depth.Count == 0;
        var askTotal = view.Depth.Sum(row => row.AskSize);
        var bidTotal = view.Depth.Sum(row => row.BidSize);
        var depthTotal = askTotal + bidTotal;
        // Star heights follow the ask and bid totals, with a floor of 10% of the combined total:
        // ask 5 and bid 95 give heights 10 and 95. With no depth both rows are equal.
        SideGrid.RowDefinitions[0].Height = depthTotal > 0m ? new GridLength((double)Math.Max(askTotal, depthTotal * 0.1m), GridUnitType.Star) : new GridLength(1, GridUnitType.Star);
        SideGrid.RowDefinitions[1].Height = depthTotal > 0m ? new GridLength((double)Math.Max(bidTotal, depthTotal * 0.1m), GridUnitType.Star) : new GridLength(1, GridUnitType.Star);
        StatusText.Text = _canOpenPaperTicket?.Invoke() == true ? view.Status : view.Status + " · paper ticket unavailable";
    }

    private void ChooseBuy(object? sender, RoutedEventArgs e) => Choose(OrderDirection.Buy);
    private void ChooseSell(object? sender, RoutedEventArgs e) => Choose(OrderDirection.Sell);
    private void Choose(OrderDirection direction)
    {
        // The quote is rebuilt at click time, so a side whose price has gone blocks the ticket.
        var current = ManualTradeQuoteProjection.Build(_source?.Invoke(), DateTimeOffset.UtcNow);
        if ((direction == OrderDirection.Buy ? current.BuyAtAsk : current.SellAtBid) is null || _canOpenPaperTicket?.Invoke() != true)
        {
            Refresh();
            StatusText.Text = "Quote changed or paper ticket unavailable. No order was prepared.";
            return;
        }
        try
        {
            // A successful open hides the window, which stops polling and flushes the position
            // through the visibility handler, then reports the layout.
            if (_openPaperTicket?.Invoke(direction) == true)
            {
                Hide();
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            }
            else
                StatusText.Text = "Paper ticket could not be opened. No order was prepared.";
        }
        catch (Exception exception)
        {
            // Exceptions from the callback go to the status line instead of propagating.
            StatusText.Text = "Paper ticket unavailable: " + exception.Message;
        }
    }

    private void DragTradeWindow(object? sender, PointerPressedEventArgs e)
    {
        // Dragging needs the left button and an unlocked position.
        if (IsPositionLocked?.Invoke() != true && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) BeginMoveDrag(e);
    }

    private void DepthOptionsChanged(object? sender, RoutedEventArgs e)
    {
        Refresh();
        // Grid option changes are reported so the host can persist them.
        LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    private void CloseTradeWindow(object? sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// Null, zero or negative prices show a dash; sizes that are not positive show blank.
    /// </summary>
    private static string Price(decimal? value) => value is > 0 ? value.Value.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) : "—";
    private static string Size(decimal value) => value > 0 ? value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";

    private sealed record DepthRow(string BidSize, string Price, string AskSize, Thickness CellBorderThickness, bool Alternate, bool LargeBid, bool LargeAsk);
}
