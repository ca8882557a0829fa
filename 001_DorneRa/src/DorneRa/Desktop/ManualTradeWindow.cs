/*
 * A floating trade window for one instrument that shows a quote summary, a depth book and buy/sell
 * buttons. It redraws every 500 ms from a state delegate the host passes to SetInstrument; until
 * then Refresh builds its view from a null state. When the window moves, LayoutChanged is raised
 * after a 350 ms debounce, and the host can then call CaptureLayout to store the position and the
 * context-menu display options. ApplyLayout restores that stored data. The private flags decide
 * whether a move is recorded, queued for saving or ignored.
 */
namespace DorneRa.Desktop;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using System.Globalization;

public partial class ManualTradeWindow : Window
{
    private Func<InstrumentRuntimeState?>? _source;
    private Func<OrderDirection, bool>? _openPaperTicket;
    private Func<bool>? _canOpenPaperTicket;
    private readonly DispatcherTimer _timer;
    private readonly DispatcherTimer _positionSaveTimer;
    /// <summary>
    /// _applyingLayout hides moves made by code from the save logic, _positionPending marks a move
    /// not yet reported, _closing stops position tracking once closing begins, and
    /// _positionPersistenceSuspended blocks new pending saves.
    /// </summary>
    private bool _applyingLayout, _positionPending, _closing, _positionPersistenceSuspended;
    /// <summary>
    /// The last position seen while the window was visible and in Normal state. CaptureLayout uses
    /// it during close instead of the live Position.
    /// </summary>
    private PixelPoint? _lastNormalPosition;
    public Func<bool>? IsPositionLocked { get; set; }
    private readonly MenuItem _horizontalLines, _verticalLines, _alternateColors;
    public event EventHandler? LayoutChanged;

    public ManualTradeWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        var menuItems = DepthPanel.ContextMenu!.Items.OfType<MenuItem>().ToArray();
        // This depends on the context menu's order: its first three MenuItems must be horizontal
        // lines, vertical lines and alternate colours. Fewer than three items throws here.
        _horizontalLines = menuItems[0]; _verticalLines = menuItems[1]; _alternateColors = menuItems[2];
        _alternateColors.IsChecked = true;
        _timer = new(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background, (_, _) => Refresh());
        // Each move restarts this timer, so a drag that raises many PositionChanged events
        // produces a single LayoutChanged 350 ms after the last one.
        _positionSaveTimer = new(TimeSpan.FromMilliseconds(350), DispatcherPriority.Background, (_, _) => FlushPosition());
        PositionChanged += (_, _) =>
        {
            // Minimized or maximized positions are never recorded, so the saved restore point
            // stays a Normal-state position.
            if (_closing || !IsVisible || WindowState != WindowState.Normal) return;
            _lastNormalPosition = Position;
            // _lastNormalPosition is still updated above even when saving is blocked here, so a
            // later capture still sees the true location.
            if (_applyingLayout || _positionPersistenceSuspended || IsPositionLocked?.Invoke() == true) return;
            _positionPending = true; _positionSaveTimer.Stop(); _positionSaveTimer.Start();
        };
        Opened += (_, _) =>
        {
            Refresh();
            _timer.Start();
            if (WindowState == WindowState.Normal) _lastNormalPosition = Position;
            // A save is queued on open even without a move, so the first position gets stored
            // unless it is locked.
            if (IsPositionLocked?.Invoke() != true) { _positionPending = true; _positionSaveTimer.Start(); }
        };
        PropertyChanged += (_, args) =>
        {
            if (args.Property != IsVisibleProperty) return;
            // Hiding stops the refresh timer and sends any pending move at once instead of waiting
            // for the debounce.
            if (IsVisible) { Refresh(); _timer.Start(); }
            else { _timer.Stop(); FlushPosition(); }
        };
        // _closing is set before the flush, so a CaptureLayout called from LayoutChanged uses the
        // saved Normal position.
        Closing += (_, _) => { if (IsVisible && WindowState == WindowState.Normal) _lastNormalPosition = Position; _closing = true; FlushPosition(); };
        Closed += (_, _) => { _timer.Stop(); _positionSaveTimer.Stop(); };
    }

    public void SetInstrument(Func<InstrumentRuntimeState?> source, Func<bool> canOpenPaperTicket, Func<OrderDirection, bool> openPaperTicket)
    {
        _source = source;
        _canOpenPaperTicket = canOpenPaperTicket;
        _openPaperTicket = openPaperTicket;
        Refresh();
    }
    public void ApplyLayout(FloatingTradeLayoutDocument layout, string instrumentKey)
    {
        ApplyPresentation(layout);
        // The key match ignores case. With no saved entry only the presentation options apply and
        // the window stays where it is.
        var position = layout.Positions.FirstOrDefault(p => p.InstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase)); if (position is null) return;
        // The saved X/Y and the current size go through the placement workflow together with each
        // screen's working area and scaling, so it can adjust or reject the point. A null result
        // Position means no move.
        var result = new DorneRa.Desktop.ViewModels.WorkspaceWindowPlacementWorkflow().Apply(new WindowLayoutDocument { X = position.X, Y = position.Y, Width = Width, Height = Height }, Screens.All.Select(screen => new DorneRa.Desktop.ViewModels.WorkspaceScreenArea(screen.WorkingArea.X, screen.WorkingArea.Y, screen.WorkingArea.Width, screen.WorkingArea.Height, screen.Scaling, screen.IsPrimary)).ToArray(), MinWidth, MinHeight);
        // The flag mutes the PositionChanged handler during this assignment, and finally clears it
        // even if setting Position throws.
        if (result.Position is { } appliedPosition) { _applyingLayout = true; try { Position = new PixelPoint(appliedPosition.X, appliedPosition.Y); _lastNormalPosition = Position; } finally { _applyingLayout = false; } }
    }

    private void FlushPosition()
    {
        _positionSaveTimer.Stop();
        // If nothing is pending this does nothing, so repeated flushes raise LayoutChanged at most
        // once for each run of moves.
        if (!_positionPending) return;
        _positionPending = false;
        LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The pending move is flushed before blocking, so it is not lost during the suspension.
    /// </summary>
    public void SuspendPositionPersistence() { FlushPosition(); _positionPersistenceSuspended = true; }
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
        var positions = previous.Positions.ToList();
        // Outside Normal state the stored entry for this instrument is kept as it was; only the
        // display options are updated.
        if (WindowState == WindowState.Normal)
        {
            var point = _closing ? _lastNormalPosition ?? Position : Position;
            positions.RemoveAll(position => position.InstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase));
            // The list is capped at 500 entries by dropping the oldest first. For example, 520
            // remaining entries lose 21 to leave 499, and the add brings the total to 500.
            if (positions.Count >= 500) positions.RemoveRange(0, positions.Count - 499);
            positions.Add(new FloatingTradeWindowPosition { InstrumentKey = instrumentKey, X = point.X, Y = point.Y });
        }
        return previous with
        {
            Positions = positions,
            HorizontalLinesVisible = _horizontalLines.IsChecked == true,
            VerticalLinesVisible = _verticalLines.IsChecked == true,
            AlternateRowColors = _alternateColors.IsChecked == true
        };
    }

    public void Refresh()
    {
        var state = _source?.Invoke();
        var view = ManualTradeQuoteProjection.Build(state, DateTimeOffset.UtcNow);
        // With no state the default format is used, and each missing value shows as the dash
        // fallback.
        var format = state is null ? default : DorneRa.Desktop.ViewModels.DeskPriceFormat.Resolve(state).Item1;
        string last = format.Format(view.Last, "—");
        // For example, 1.234 shows as "+1.23 %", -0.5 as "-0.50 %" and zero as "0.00 %".
        string change = view.VariationPercent is { } change_ ? $"{change_:+0.00;-0.00;0.00} %" : "—";
        SummaryText.Text = $"{view.Symbol} | {last} {view.Currency} | {change}";
        // A null variation makes both comparisons false, so both colour classes are cleared.
        SummaryText.Classes.Set("trade-positive", view.VariationPercent > 0);
        SummaryText.Classes.Set("trade-negative", view.VariationPercent < 0);
        Loc.Bind(this, TitleProperty, "Trade_CS_IB_Desk_Trade_0_823e28", view.Symbol);
        Loc.Bind(BuyButton, ContentProperty, "Trade_CS_BUY_0_fb635c", format.Format(view.BuyAtAsk, "—"));
        Loc.Bind(SellButton, ContentProperty, "Trade_CS_SELL_0_80eef1", format.Format(view.SellAtBid, "—"));
        // Each button needs a price on its own side and permission to open a ticket.
        BuyButton.IsEnabled = view.BuyAtAsk.HasValue && _canOpenPaperTicket?.Invoke() == true;
        SellButton.IsEnabled = view.SellAtBid.HasValue && _canOpenPaperTicket?.Invoke() == true;
        // Only the right and bottom edges get a border, so adjacent cells don't draw doubled
        // lines.
        var cellBorder = new Thickness(0, 0, _verticalLines.IsChecked == true ? 1 : 0, _horizontalLines.IsChecked == true ? 1 : 0);
        // Odd rows are shaded when alternation is on. A size is marked large only when the
        // threshold is positive and the size reaches it.
        DepthRows.ItemsSource = view.Depth.Select((row, index) => new DepthRow(Size(row.BidSize), format.Format(row.Price, "—"), Size(row.AskSize), cellBorder, _alternateColors.IsChecked == true && index % 2 == 1, view.BookBlockThreshold > 0 && row.BidSize >= view.BookBlockThreshold, view.BookBlockThreshold > 0 && row.AskSize >= view.BookBlockThreshold)).ToArray();
        DepthUnavailable.IsVisible = view.Depth.Count == 0;
        var askTotal = view.Depth.Sum(row => row.AskSize); var bidTotal = view.Depth.Sum(row => row.BidSize); var totalDepth = askTotal + bidTotal;
        // Each side's star weight is at least 10% of the total depth. For example, ask 5 and bid
        // 95 give weights 10:95. Empty depth falls back to 1:1.
        SideGrid.RowDefinitions[0].Height = new(totalDepth > 0 ? StableNumerics.ToDouble(Math.Max(askTotal, totalDepth * 0.1m)) : 1, GridUnitType.Star);
        SideGrid.RowDefinitions[1].Height = new(totalDepth > 0 ? StableNumerics.ToDouble(Math.Max(bidTotal, totalDepth * 0.1m)) : 1, GridUnitType.Star);
        Loc.BindExpression(StatusText, TextBlock.TextProperty, () => _canOpenPaperTicket?.Invoke() == true ? view.Status : Loc.Format("Trade_CS_0_paper_ticket_unavailable_f316d2", view.Status), "Trade_");
    }

    private void ChooseBuy(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Choose(OrderDirection.Buy);
    private void ChooseSell(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Choose(OrderDirection.Sell);
    private void Choose(OrderDirection direction)
    {
        // The projection is rebuilt at click time, so a price that vanished since the last refresh
        // blocks the order.
        var view = ManualTradeQuoteProjection.Build(_source?.Invoke(), DateTimeOffset.UtcNow);
        if (!(direction == OrderDirection.Buy ? view.BuyAtAsk : view.SellAtBid).HasValue || _canOpenPaperTicket?.Invoke() != true)
        { Refresh(); Loc.Bind(StatusText, TextBlock.TextProperty, "Trade_CS_Quote_changed_or_paper_ticket_unavailable_No_o_77dc8b"); return; }
        // Exceptions from the open delegate are shown in the status text instead of escaping the
        // click handler.
        try
        {
            if (_openPaperTicket?.Invoke(direction) == true)
            {
                // On success the window is hidden rather than closed, and LayoutChanged lets the
                // host save its state.
                Hide();
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            }
            else
                Loc.Bind(StatusText, TextBlock.TextProperty, "Trade_CS_Paper_ticket_could_not_be_opened_No_order_was__5ed9e0");
        }
        catch (Exception exception) { Loc.Bind(StatusText, TextBlock.TextProperty, "Trade_CS_Paper_ticket_unavailable_0_edc2c2", exception.Message); }
    }

    private void DragTradeWindow(object? sender, PointerPressedEventArgs e)
    {
        // Dragging starts only with the left button and only when the position isn't locked.
        if (IsPositionLocked?.Invoke() != true) if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) BeginMoveDrag(e);
    }

    /// <summary>
    /// Toggling a grid option redraws the rows and raises LayoutChanged so the option can be
    /// stored.
    /// </summary>
    private void DepthOptionsChanged(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { Refresh(); LayoutChanged?.Invoke(this, EventArgs.Empty); }

    /// <summary>
    /// Closing goes through the Closing handler, which records the position and flushes any pending
    /// save.
    /// </summary>
    private void CloseTradeWindow(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();

    /// <summary>
    /// Zero or negative sizes show as blank. Others show up to two decimals in invariant culture,
    /// so 1.5 stays "1.5".
    /// </summary>
    private static string Size(decimal value) =>
        value > 0 ? value.ToString("0.##", CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// One bound row of the depth grid, holding display-ready text and the border, alternation and
    /// large-size flags used for styling.
    /// </summary>
    private sealed record DepthRow(string BidSize, string Price, string AskSize, Thickness CellBorderThickness, bool Alternate, bool LargeBid, bool LargeAsk);
}
