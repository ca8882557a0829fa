/*
 * Shows a floating, read-only account dashboard that refreshes every second. Refresh captures the
 * account context and builds the dashboard export on a worker thread. It drops the result if the
 * account or connection changed during the build, and otherwise passes the sections to
 * RenderSections. RenderSections draws the selected section as a single row of tiles and skips the
 * redraw when nothing visible has changed. The selected view, legend visibility and position are
 * restored by ApplyLayout and saved by CaptureLayout, and each menu action raises LayoutChanged so
 * the owner can persist them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class DashboardWindow : Window
{
    private readonly TradingObservationService? _service;
    private readonly Func<OrderRiskContext>? _captureAccount;
    private readonly Func<AutoTradeLegacySignalProjection.DashboardObservation>? _currentSignal;
    private readonly Func<AutoTradeLegacySignalProjection.DashboardCapacity>? _currentCapacity;
    private readonly DispatcherTimer? _timer;
    /// <summary>
    /// Stops Refresh calls from overlapping, because the timer keeps ticking while a build is
    /// awaited.
    /// </summary>
    private bool _calculating;
    /// <summary>
    /// Set by the Closed handler and checked after each await, so a result that arrives after
    /// closing never touches the controls.
    /// </summary>
    private bool _closed;
    private IReadOnlyList<AccountDashboardSummarySection> _sections = Array.Empty<AccountDashboardSummarySection>();
    private string _selected = "Global";
    /// <summary>
    /// A digest of everything visible in the last render; the empty string forces the next render
    /// to redraw.
    /// </summary>
    private string _renderKey = "";
    /// <summary>
    /// Section titles the current context menu was built from, joined the same way as the render
    /// key.
    /// </summary>
    private string _menuTitles = "";
    private readonly Dictionary<string, MenuItem> _viewMenuItems = new(StringComparer.Ordinal);
    private MenuItem? _legendMenuItem;
    private bool _legendVisible = true;
    public Func<bool>? IsPositionLocked { get; set; }
    public event EventHandler? LayoutChanged;
    public DashboardWindow() => InitializeComponent();

    /// <summary>
    /// Renders the empty window first so the placeholder tiles exist before the first refresh
    /// finishes. Then it starts the timer and makes a first refresh call without waiting for the
    /// first tick.
    /// </summary>
    public DashboardWindow(
        TradingObservationService service,
        Func<OrderRiskContext> captureAccount,
        Func<AutoTradeLegacySignalProjection.DashboardObservation>? currentSignal = null,
        Func<AutoTradeLegacySignalProjection.DashboardCapacity>? currentCapacity = null) : this()
    {
        _service = service;
        _captureAccount = captureAccount;
        _currentSignal = currentSignal;
        _currentCapacity = currentCapacity;
        RenderSections(AccountDashboardSummaryProjection.EmptyLegacyWindow());
        _timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (_, _) => Refresh());
        _timer.Start();
        Closed += (_, _) => { _closed = true; _timer.Stop(); };
        Refresh();
    }

    public void ApplyLayout(FloatingDashboardLayoutDocument layout)
    {
        _selected = layout.SelectedView;
        _legendVisible = layout.LegendVisible;
        if (layout.X is { } x && layout.Y is { } y)
        {
            var point = new PixelPoint(x, y);
            // A saved point off every current screen keeps the
            // default position.
            if (Screens.All.Any(screen => screen.Bounds.Contains(point)))
                Position = point;
        }
        // Clearing the key forces the tiles and menu to be rebuilt with the restored selection and
        // legend state.
        _renderKey = "";
        RenderSections(_sections);
    }

    /// <summary>
    /// Position is recorded only in the Normal state; a maximized or minimized window keeps the
    /// previously saved coordinates.
    /// </summary>
    public FloatingDashboardLayoutDocument CaptureLayout(FloatingDashboardLayoutDocument previous) => previous with
    {
        X = WindowState == WindowState.Normal ? Position.X : previous.X,
        Y = WindowState == WindowState.Normal ? Position.Y : previous.Y,
        SelectedView = _selected, LegendVisible = _legendVisible
    };

    private async void Refresh()
    {
        // Returns at once for the parameterless constructor (no service), while a build is still
        // running, or after closing.
        if (_service is null || _calculating || _closed) return;
        _calculating = true;
        try
        {
            var context = _captureAccount?.Invoke();
            // Uses the service's own snapshot when there is no context or the context has no
            // ledger.
            var ledger = context?.Ledger ?? _service.Snapshot;
            var source = new AccountDashboardInput(
                AccountDashboardSource.Live,
                DateTimeOffset.UtcNow,
                "Live trading journal",
                context is null ? "" : "Live portfolio journal",
                ledger,
                context?.Portfolio ?? new PortfolioSnapshot(),
                context?.Session);
            var export = await Task.Run(() => AccountDashboard.Build(
                source, new AccountDashboardConfiguration("USD", 5m, 500m, 1m, 300), BuildIdentity.Version));
            if (_closed) return;
            // Reads the ledger again after the await. A build for the previous account or
            // connection is dropped, and the last render stays until the next tick.
            var current = _captureAccount?.Invoke()?.Ledger ?? _service.Snapshot;
            if (current.Account != ledger.Account || current.Connection != ledger.Connection) return;
            Caption.Text = string.IsNullOrWhiteSpace(export.Result.Account) ? "Dashboard · live account" : $"Dashboard · {export.Result.Account}";
            StatusLabel.Text = export.Result.CompleteSnapshots ? $"Observed {export.Result.PositionUtc:HH:mm:ss} UTC · read-only · hover a value for its definition" : "Incomplete or stale account/order snapshots · unknown values remain —";
            RenderSections(AccountDashboardSummaryProjection.BuildLegacyWindow(export, _currentSignal?.Invoke(), _currentCapacity?.Invoke()));
        }
        catch (Exception exception)
        {
            // On failure the window falls back to the empty placeholder sections and shows the
            // exception message.
            if (_closed) return;
            Caption.Text = "Dashboard · live account";
            StatusLabel.Text = "Account dashboard unavailable: " + exception.Message;
            RenderSections(AccountDashboardSummaryProjection.EmptyLegacyWindow());
        }
        finally { _calculating = false; }
    }

    private void RenderSections(IReadOnlyList<AccountDashboardSummarySection> observed)
    {
        _sections = observed;
        // An empty list is stored but leaves the existing tiles and menu as they are.
        if (observed.Count == 0) return;
        // If the saved view is missing, for example after a layout names a section that is absent,
        // the first section is shown. _selected itself is kept.
        var displayed = observed.Any(section => section.Title == _selected)
            ? _selected
            : observed[0].Title;
        // The key joins the displayed title, the legend flag and every label, value, detail and
        // tone, so a change to any of them triggers a redraw.
        var key = displayed + _legendVisible + string.Join('\u001F', observed.Select(section => section.Title
            + string.Join('\u001E', section.Metrics.Select(metric => metric.Label + metric.Value + metric.Detail + metric.Tone))));
        if (key == _renderKey) return;
        _renderKey = key;
        SectionLegend.Text = _legendVisible ? displayed : "";
        UpdateContextMenu(displayed);
        MetricsHost.Children.Clear();
        var active = _sections.First(section => section.Title == displayed);
        // For example, 8 metrics give (696 − 21) / 8 = 84.375 pixels per tile.
        var metrics = active.Metrics;
        // Fixed usable width less the 3-pixel gaps, divided across the
        // complete metric count. No scrollbars.
        var width = (696d - 3 * (metrics.Count - 1)) / metrics.Count;
        foreach (var metric in metrics)
        {
            var tile = new Border
            {
                Width = width, Height = 66, Padding = new Thickness(5, 3),
                Classes = { "dashboard-tile" },
                Child = new StackPanel { Spacing = 2, Children =
                {
                    new TextBlock { Text = metric.Label, FontSize = 10, TextWrapping = TextWrapping.Wrap, MaxHeight = 26 },
                    new TextBlock { Text = metric.Value, FontSize = 13, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap, MaxHeight = 34 }
                } }
            };
            // Metrics with any other tone get no extra class and keep the base tile style.
            if (metric.Tone == AccountDashboardSummaryTone.Positive) tile.Classes.Add("dashboard-positive");
            if (metric.Tone == AccountDashboardSummaryTone.Negative) tile.Classes.Add("dashboard-negative");
            ToolTip.SetTip(tile, metric.Detail);
            MetricsHost.Children.Add(tile);
        }
    }

    private void UpdateContextMenu(string displayed)
    {
        // The menu is rebuilt only when the section titles change or no menu exists yet. Check
        // marks are refreshed on every call.
        var menuKey = string.Join('\u001F', _sections.Select(section => section.Title));
        if (menuKey != _menuTitles || (DashboardSurface.ContextMenu is null))
        {
            _menuTitles = menuKey;
            _viewMenuItems.Clear();
            var items = new List<object>();
            foreach (var section in _sections)
            {
                var view = section.Title;
                var item = new MenuItem
                {
                    Header = view == "Always The Trend [FR]" ? "TALRIVO [FR]" : view,
                    ToggleType = MenuItemToggleType.Radio
                };
                // Each handler captures its own loop-local view, so every item selects its own
                // section.
                item.Click += (_, _) =>
                {
                    _selected = view;
                    RenderSections(_sections);
                    LayoutChanged?.Invoke(this, EventArgs.Empty);
                };
                _viewMenuItems.Add(view, item);
                items.Add(item);
            }
            items.Add(new Separator());
            var hide = new MenuItem { Header = "Hide" };
            hide.Click += (_, _) =>
            {
                Hide();
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            };
            items.Add(hide);
            _legendMenuItem = new MenuItem { Header = "Legend", ToggleType = MenuItemToggleType.CheckBox };
            _legendMenuItem.Click += (_, _) =>
            {
                _legendVisible = !_legendVisible;
                RenderSections(_sections);
                LayoutChanged?.Invoke(this, EventArgs.Empty);
            };
            items.Add(_legendMenuItem);
            DashboardSurface.ContextMenu = new ContextMenu { ItemsSource = items };
        }
        foreach (var (title, item) in _viewMenuItems) item.IsChecked = title == displayed;
        // The null-forgiving operator holds because the first call always takes the rebuild
        // branch, since no context menu exists yet.
        _legendMenuItem!.IsChecked = _legendVisible;
    }

    private void DragDashboard(object? sender, PointerPressedEventArgs e)
    {
        // A position lock reported by the owner disables dragging.
        if (IsPositionLocked?.Invoke() == true) return;
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        // Presses that start on a button do not start a drag, so the button's own click still
        // fires.
        if (e.Source is Button) return;
        BeginMoveDrag(e);
    }

    private void OpenDashboardMenu(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsRightButtonPressed) return;
        DashboardSurface.ContextMenu?.Open(DashboardSurface);
        // Marks the press handled so it stops routing further once the menu is open.
        e.Handled = true;
    }

    private void CloseDashboard(object? sender, RoutedEventArgs e) => Close();
}
