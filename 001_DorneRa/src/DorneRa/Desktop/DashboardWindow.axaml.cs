/*
 * Shows a floating window of account dashboard metrics as a row of tiles, one section at a time. A
 * one-second background timer calls Refresh, which captures the account and ledger, builds the
 * report off the UI thread and passes the projected sections to RenderSections. RenderSections
 * rebuilds the tiles only when a key built from the shown view, the legend flag and all metric
 * content changes, and it calls UpdateContextMenu, whose view and legend items feed back into the
 * same state. ApplyLayout and CaptureLayout move position, view and legend state to and from a
 * layout document, and LayoutChanged is raised when the user picks a view, toggles the legend or
 * hides the window from the menu.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop;
public partial class DashboardWindow : Window
{
    /// <summary>
    /// Maps section titles to their radio menu items so check marks can be updated without
    /// rebuilding the menu; ordinal comparison matches titles exactly.
    /// </summary>
    private readonly Dictionary<string, MenuItem> _viewMenuItems = new(StringComparer.Ordinal);
    private readonly TradingObservationService? _service;
    private readonly Func<OrderRiskContext>? _captureAccount;
    private readonly Func<AutoTradeLegacySignalProjection.DashboardObservation>? _currentSignal;
    private readonly Func<AutoTradeLegacySignalProjection.DashboardCapacity>? _currentCapacity;
    private readonly DispatcherTimer? _timer;
    /// <summary>
    /// Last sections passed to RenderSections, kept even when empty so menu clicks and ApplyLayout
    /// can re-render them.
    /// </summary>
    private IReadOnlyList<AccountDashboardSummarySection> _sections = Array.Empty<AccountDashboardSummarySection>();
    /// <summary>
    /// Requested view title; when no section has it, the first section is shown but this value is
    /// kept, so a later report containing it switches back.
    /// </summary>
    private string _selected = "Global";
    /// <summary>
    /// Fingerprint of the tiles last built; clearing it forces the next RenderSections to rebuild.
    /// </summary>
    private string _renderKey = "";
    /// <summary>
    /// Joined section titles the current context menu was built from.
    /// </summary>
    private string _menuTitles = "";
    private MenuItem? _legendMenuItem;
    private bool _legendVisible = true;
    /// <summary>
    /// Set while a report is being built so timer ticks during the await return early instead of
    /// overlapping.
    /// </summary>
    private bool _calculating;
    /// <summary>
    /// Set on Closed so timer ticks and awaited continuations stop updating the window.
    /// </summary>
    private bool _closed;
    public Func<bool>? IsPositionLocked { get; set; }

    public event EventHandler? LayoutChanged;

    /// <summary>
    /// Without a service no timer is created and Refresh returns at once.
    /// </summary>
    public DashboardWindow() { InitializeComponent(); TradingLocalization.Attach(this); }
    public DashboardWindow(TradingObservationService service, Func<OrderRiskContext> captureAccount,
        Func<AutoTradeLegacySignalProjection.DashboardObservation>? currentSignal = null,
        Func<AutoTradeLegacySignalProjection.DashboardCapacity>? currentCapacity = null) : this()
    {
        _service = service; _captureAccount = captureAccount;
        _currentSignal = currentSignal;
        _currentCapacity = currentCapacity;
        // Shows placeholder sections until the first report arrives.
        RenderSections(AccountDashboardSummaryProjection.EmptyLegacyWindow());
        _timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_, _) => Refresh());
        _timer.Start();
        Closed += (_, _) => { _closed = true; _timer.Stop(); };
        Refresh();
    }

    /// <summary>
    /// Position is restored only if it lies inside a current screen's bounds, so coordinates saved
    /// on a screen that is no longer present are ignored.
    /// </summary>
    public void ApplyLayout(FloatingDashboardLayoutDocument layout)
    {
        _selected = layout.SelectedView;
        _legendVisible = layout.LegendVisible;
        if (layout.X is { } x && layout.Y is { } y)
        {
            var point = new PixelPoint(x, y);
            if (Screens.All.Any(screen => screen.Bounds.Contains(point))) Position = point;
        }
        // Clearing the key makes the render below rebuild even if nothing else changed.
        _renderKey = "";
        RenderSections(_sections);
    }

    /// <summary>
    /// Position is read only in the Normal state; when maximized or minimized the previous
    /// coordinates are kept.
    /// </summary>
    public FloatingDashboardLayoutDocument CaptureLayout(FloatingDashboardLayoutDocument previous) => previous with
    {
        X = WindowState == WindowState.Normal ? Position.X : previous.X,
        Y = WindowState == WindowState.Normal ? Position.Y : previous.Y,
        SelectedView = _selected,
        LegendVisible = _legendVisible
    };

    /// <summary>
    /// Timer handler; build failures are caught inside and shown in the status line.
    /// </summary>
    private async void Refresh()
    {
        if (_service is null || _calculating || _closed) return;
        _calculating = true;
        try
        {
            AccountDashboardExport report;
            OrderRiskContext? account;
            TradingLedgerSnapshot ledger;
            try
            {
                account = _captureAccount?.Invoke();
                // Prefers the ledger from the captured account and falls back to the service
                // snapshot.
                ledger = account?.Ledger ?? _service.Snapshot;
                var input = new AccountDashboardInput(
                    AccountDashboardSource.LiveObservation, DateTimeOffset.UtcNow, "Live trading journal",
                    account is null ? "" : "Live portfolio journal", ledger,
                    account?.Portfolio ?? new PortfolioSnapshot(), account?.Session);
                report = await Task.Run(() => AccountDashboard.Build(input,
                    new AccountDashboardConfiguration("USD", 5, 500m, 1m, 300), BuildIdentity.Version));
                if (_closed) return;
                // The ledger is read again after the await; if the account or connection changed
                // during the build, the report is dropped and the next tick builds a fresh one.
                var current = _captureAccount?.Invoke()?.Ledger ?? _service.Snapshot;
                if (current.Account != ledger.Account || current.Connection != ledger.Connection) return;
                Loc.BindExpression(Caption, TextBlock.TextProperty,
                    () => string.IsNullOrWhiteSpace(report.Result.Account) ? Loc.Text("Trade_CS_Dashboard_live_account_cde6e5") : Loc.Format("Trade_CS_Dashboard_0_281ba1", report.Result.Account));
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                    () => report.Result.CompleteSnapshots
                        ? Loc.Format("Trade_CS_Observed_0_HH_mm_ss_UTC_read_only_hover_a_valu_649335", report.Result.PositionUtc)
                        : Loc.Text("Trade_CS_Incomplete_or_stale_account_order_snapshots_un_3847d0"));
                RenderSections(AccountDashboardSummaryProjection.BuildLegacyWindow(
                    report, _currentSignal?.Invoke(), _currentCapacity?.Invoke()));
            }
            catch (Exception error)
            {
                // The error path names the failure in the status line and resets the tiles to
                // placeholder sections.
                if (_closed) return;
                Loc.Bind(Caption, TextBlock.TextProperty, "Trade_CS_Dashboard_live_account_cde6e5");
                Loc.BindExpression(StatusLabel, TextBlock.TextProperty,
                    () => $"{Loc.Text("Trade_CS_Account_dashboard_unavailable_bbcf91")}{error.Message}");
                RenderSections(AccountDashboardSummaryProjection.EmptyLegacyWindow());
            }
        }
        finally { _calculating = false; }
    }

    private void RenderSections(IReadOnlyList<AccountDashboardSummarySection> observed)
    {
        _sections = observed;
        // An empty list leaves the current tiles and menu as they are, though _sections is
        // replaced.
        if (observed.Count == 0) return;
        var displayed = observed.Any(section => section.Title == _selected) ? _selected : observed[0].Title;
        // The unit and record separator characters keep section and metric text apart so different
        // contents don't concatenate to the same key.
        var key = displayed + _legendVisible + string.Join('\u001F', observed.Select(section =>
            section.Title + string.Join('\u001E', section.Metrics.Select(metric => metric.Label + metric.Value + metric.Detail + metric.Tone))));
        if (key == _renderKey) return;
        _renderKey = key;
        SectionLegend.Text = _legendVisible ? displayed : "";
        UpdateContextMenu(displayed);
        MetricsHost.Children.Clear();
        // Re-checks displayed against _sections, which now holds observed, so First always finds a
        // match.
        var section = _sections.First(item => item.Title == displayed);
        var metrics = section.Metrics;
        // Splits a 696-pixel row among the tiles after 3-pixel gaps; for 4 metrics, (696 - 9) / 4
        // = 171.75 each.
        var tileWidth = (696d - 3 * (metrics.Count - 1)) / metrics.Count;
        foreach (var metric in metrics)
        {
            var label = new TextBlock { FontSize = 10, TextWrapping = TextWrapping.Wrap, MaxHeight = 26 };
            label[!TextBlock.TextProperty] = Loc.ExpressionBinding(() => metric.Label);
            var value = new TextBlock
                { FontSize = 13, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap, MaxHeight = 34 };
            value[!TextBlock.TextProperty] = Loc.ExpressionBinding(() => metric.Value);
            var tile = new Border { Width = tileWidth, Height = 66, Padding = new(5, 3),
                Child = new StackPanel { Spacing = 2, Children = { label, value } } };
            tile.Classes.Add("dashboard-tile");
            // Tone classes let styles colour positive and negative tiles.
            if (metric.Tone == AccountDashboardSummaryTone.Positive) tile.Classes.Add("dashboard-positive");
            if (metric.Tone == AccountDashboardSummaryTone.Negative) tile.Classes.Add("dashboard-negative");
            ToolTip.SetTip(tile, metric.Detail);
            MetricsHost.Children.Add(tile);
        }
    }

    /// <summary>
    /// Rebuilds the menu only when the title list changes or no menu exists; otherwise it only
    /// refreshes check states.
    /// </summary>
    private void UpdateContextMenu(string displayed)
    {
        var titles = string.Join('\u001F', _sections.Select(section => section.Title));
        if (titles != _menuTitles || DashboardSurface.ContextMenu is null)
        {
            _menuTitles = titles;
            _viewMenuItems.Clear();
            var items = new List<object>();
            foreach (var section in _sections)
            {
                var title = section.Title;
                var item = new MenuItem
                {
                    ToggleType = MenuItemToggleType.Radio
                };
                // A section whose title equals that localized text gets the other localized
                // header; other titles are shown as they are.
                item[!MenuItem.HeaderProperty] = Loc.ExpressionBinding(() => title == Loc.Text("Trade_CS_Always_The_Trend_FR_b93928")
                    ? Loc.Text("Trade_CS_TALRIVO_FR_f6c446")
                    : title);
                item.Click += (_, _) =>
                {
                    // Changing the selection changes the render key, so the tiles are rebuilt for
                    // the new view.
                    _selected = title; RenderSections(_sections); LayoutChanged?.Invoke(this, EventArgs.Empty);
                };
                _viewMenuItems.Add(title, item);
                items.Add(item);
            }
            items.Add(new Separator());
            var hideItem = new MenuItem();
            hideItem[!MenuItem.HeaderProperty] = Loc.Binding("Trade_CS_Hide_34d8b6");
            // Raising LayoutChanged after hiding lets listeners react to the window being hidden.
            hideItem.Click += (_, _) => { Hide(); LayoutChanged?.Invoke(this, EventArgs.Empty); };
            items.Add(hideItem);
            _legendMenuItem = new MenuItem { ToggleType = MenuItemToggleType.CheckBox };
            _legendMenuItem[!MenuItem.HeaderProperty] = Loc.Binding("Trade_CS_Legend_584695");
            _legendMenuItem.Click += (_, _) =>
            {
                // Toggling the flag changes both the key and the legend text, so the render below
                // takes effect.
                _legendVisible = !_legendVisible; RenderSections(_sections);
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            };
            items.Add(_legendMenuItem);
            DashboardSurface.ContextMenu = new ContextMenu { ItemsSource = items };
        }
        // Check marks follow the displayed section, which may differ from _selected when the
        // requested title is absent.
        foreach (var (title, item) in _viewMenuItems) item.IsChecked = title == displayed;
        _legendMenuItem!.IsChecked = _legendVisible;
    }

    private void DragDashboard(object? sender, PointerPressedEventArgs e)
    {
        // A locked position disables dragging entirely.
        if (IsPositionLocked?.Invoke() == true) return;
        // Only a left press that doesn't start on a Button begins a move, so buttons still receive
        // their clicks.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && e.Source is not Button) BeginMoveDrag(e);
    }

    private void OpenDashboardMenu(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsRightButtonPressed) return;
        // The menu is opened by hand on a right press, and marking the event handled stops it from
        // reaching other pointer handlers.
        DashboardSurface.ContextMenu?.Open(DashboardSurface);
        e.Handled = true;
    }

    private void CloseDashboard(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => Close();
}
