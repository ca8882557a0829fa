/*
 * Shows a window of colored tiles that summarize market moves, fed by a delegate that returns a
 * frame of instrument states and a timestamp. RefreshAsync pulls a frame, builds an analysis
 * snapshot on the thread pool and stores it in _snapshot. Render reads that snapshot and orders
 * groups or stocks through KeepSortOrder, so tiles only reshuffle once per sort interval. It
 * reuses tile views through UpdateTile and reconciles the panel in SynchronizeTiles. Replay mode
 * polls every 150 ms and skips unchanged frames, while live mode polls every 5 s and adds a
 * re-sort timer. Market, mode, geometry, resize and sort interval round-trip through ApplyLayout
 * and CaptureLayout, and LayoutChanged fires after user changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;

namespace TALRIVO.Desktop;

public partial class HeatMapWindow : Window
{
    /// <summary>
    /// Holds one tile's button and text blocks under the same key used in _tiles. StatusClass
    /// records the color class currently applied, so UpdateTile can swap it. InstrumentKey and
    /// Symbol are set only for stock tiles and stay null on group tiles, which makes SelectStock
    /// ignore double-clicks on groups.
    /// </summary>
    private sealed class TileView
    {
        public TileView(string key, Button button, TextBlock title, TextBlock detail, TextBlock tip)
        {
            Key = key;
            Button = button;
            Title = title;
            Detail = detail;
            Tip = tip;
        }
        public string Key { get; }
        public Button Button { get; }
        public TextBlock Title { get; }
        public TextBlock Detail { get; }
        public TextBlock Tip { get; }
        public string? StatusClass { get; set; }
        public string? InstrumentKey { get; set; }
        public string? Symbol { get; set; }
    }

    private readonly MarketAnalysisService _analysis = new();
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Tiles are keyed "market:mode:group" or "market:Stock:instrument key" and compared
    /// case-insensitively, matching the set built in SynchronizeTiles.
    /// </summary>
    private readonly Dictionary<string, TileView> _tiles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Null when the parameterless constructor is used; RefreshAsync then returns at once and the
    /// window stays empty.
    /// </summary>
    private readonly Func<HeatMapFrame>? _frame;
    private readonly Func<string, bool?>? _toggleQuote;
    private readonly bool _replay;
    private readonly DispatcherTimer _timer;
    private readonly DispatcherTimer? _sortTimer;
    private MarketAnalysisSnapshot? _snapshot;
    /// <summary>
    /// Coalesces overlapping refreshes: a call made while one is running only sets
    /// _refreshRequested, and the finally block of the running call performs exactly one more
    /// refresh.
    /// </summary>
    private bool _refreshing;
    private bool _refreshRequested;
    /// <summary>
    /// Identity of the last replay frame that produced a snapshot; -1 guarantees the next frame is
    /// never treated as unchanged.
    /// </summary>
    private long _lastReplayRevision = -1;
    private DateTimeOffset _lastReplayPosition;
    private object? _lastReplaySource;
    private ReplayPlaybackState? _lastReplayPlaybackState;
    /// <summary>
    /// _sortContext names the list that _tileSortOrder ranks, such as "FR:Industry"; setting it to
    /// "" forces KeepSortOrder to re-rank on the next render.
    /// </summary>
    private string _sortContext = "";
    private DateTimeOffset _lastSortUtc;
    private string[] _tileSortOrder = [];
    /// <summary>
    /// Only "FR"/"US" and "Industry"/"Activity"/"Stock" are ever stored here; both also serve as
    /// keys into _icons.
    /// </summary>
    private string _market = "FR";
    private string _mode = "Industry";
    private bool _resizeEnabled = true;
    private int _sortIntervalSeconds = 5;
    private readonly Dictionary<string, Bitmap> _icons;
    private readonly MenuItem _resizeMenuItem;
    /// <summary>
    /// Lets Render restore the hint text only when leaving the empty state, so status messages from
    /// SelectStock are not overwritten on every render.
    /// </summary>
    private bool _showingEmpty;
    /// <summary>
    /// When this returns true, dragging the toolbar does not move the window.
    /// </summary>
    public Func<bool>? IsPositionLocked { get; set; }

    public event EventHandler? LayoutChanged;

    public HeatMapWindow() : this(null, null, false) { }

    /// <summary>
    /// Live variant: each frame is a fresh runtime snapshot of the workspace stamped with the
    /// current UTC time.
    /// </summary>
    public HeatMapWindow(IQuoteWorkspaceService? workspace, Func<string, bool?>? toggleQuote)
        : this(workspace is null ? null : () => new HeatMapFrame(workspace.GetRuntimeSnapshot(), DateTimeOffset.UtcNow), toggleQuote, false) { }

    public HeatMapWindow(Func<HeatMapFrame>? frame, Func<string, bool?>? toggleQuote, bool replay)
    {
        InitializeComponent();
        _frame = frame;
        _toggleQuote = toggleQuote;
        _replay = replay;
        if (replay) { Title = "DorneRa · Replay heatmap"; StatusLabel.Text = "Double-click a stock to select it in Records."; }
        _icons = new Dictionary<string, Bitmap>(StringComparer.Ordinal)
        {
            ["FR"] = LoadIcon("flag_FR.png"),
            ["US"] = LoadIcon("flag_US.png"),
            ["Industry"] = LoadIcon("Industry_Black.png"),
            ["Activity"] = LoadIcon("Activity_Black.png"),
            ["Stock"] = LoadIcon("Stocks_Black.png")
        };
        // Must run after _icons is filled, since it looks up the current market and mode there.
        UpdateSelectionIcons();

        var hide = new MenuItem { Header = "Hide" };
        hide.Click += (_, _) => { Hide(); LayoutChanged?.Invoke(this, EventArgs.Empty); };
        _resizeMenuItem = new MenuItem { Header = "Resize", ToggleType = MenuItemToggleType.CheckBox, IsChecked = true };
        _resizeMenuItem.Click += (_, _) => { SetResizeMode(!_resizeEnabled); LayoutChanged?.Invoke(this, EventArgs.Empty); };
        var menu = new List<object> { hide, _resizeMenuItem };
        // The sort-interval item exists only in live mode, where _sortTimer exists too.
        if (!replay) { var interval = new MenuItem { Header = "Sort interval…" }; interval.Click += async (_, _) => await ChangeSortIntervalAsync(); menu.Add(interval); }
        Toolbar.ContextMenu = new ContextMenu { ItemsSource = menu };
        _timer = new DispatcherTimer(replay ? TimeSpan.FromMilliseconds(150) : TimeSpan.FromSeconds(5), DispatcherPriority.Background, async (_, _) => await RefreshAsync());
        // Each tick clears the sort context and re-renders the existing snapshot, so the tiles
        // re-rank without fetching new data; ticks are skipped while the window is hidden or
        // minimized.
        if (!replay) _sortTimer = new DispatcherTimer(TimeSpan.FromSeconds(_sortIntervalSeconds), DispatcherPriority.Background, (_, _) =>
        {
            if (!IsVisible || WindowState == WindowState.Minimized) return;
            _sortContext = "";
            Render();
        });
        // Closing cancels _lifetime, which aborts any running analysis and makes later
        // RefreshAsync calls return immediately; the icons are disposed only then because the
        // toolbar images use them.
        Opened += async (_, _) => { _timer.Start(); _sortTimer?.Start(); await RefreshAsync(); };
        Closed += (_, _) => { _timer.Stop(); _sortTimer?.Stop(); _lifetime.Cancel(); foreach (var icon in _icons.Values) icon.Dispose(); };
    }

    /// <summary>
    /// Normalizes every stored value: an unknown market becomes FR, an unknown mode becomes
    /// Industry, size is clamped to the minimum and 2400x1800, and an interval outside 1–120
    /// becomes 5. SetMarket starts a refresh when the market changes. A saved position lying
    /// outside every current screen is ignored.
    /// </summary>
    public void ApplyLayout(HeatMapLayoutDocument layout)
    {
        SetMarket(layout.Market == "US" ? "US" : "FR");
        SetMode(layout.Mode is "Activity" or "Stock" ? layout.Mode : "Industry");
        Width = Math.Clamp(layout.Width, MinWidth, 2400);
        Height = Math.Clamp(layout.Height, MinHeight, 1800);
        SetResizeMode(layout.ResizeEnabled);
        _sortIntervalSeconds = layout.SortIntervalSeconds is >= 1 and <= 120 ? layout.SortIntervalSeconds : 5;
        if (_sortTimer is not null) _sortTimer.Interval = TimeSpan.FromSeconds(_sortIntervalSeconds);
        if (layout.X is { } x && layout.Y is { } y)
        {
            var point = new PixelPoint(x, y);
            if (Screens.All.Any(screen => screen.Bounds.Contains(point))) Position = point;
        }
    }

    /// <summary>
    /// Size and position are only read in the Normal state; when maximized or minimized, the
    /// previous values are kept so the restored geometry is not overwritten.
    /// </summary>
    public HeatMapLayoutDocument CaptureLayout(HeatMapLayoutDocument previous) => previous with
    {
        Width = WindowState == WindowState.Normal ? Math.Max(MinWidth, Bounds.Width) : previous.Width,
        Height = WindowState == WindowState.Normal ? Math.Max(MinHeight, Bounds.Height) : previous.Height,
        ResizeEnabled = _resizeEnabled,
        SortIntervalSeconds = _sortIntervalSeconds,
        X = WindowState == WindowState.Normal ? Position.X : previous.X,
        Y = WindowState == WindowState.Normal ? Position.Y : previous.Y,
        Market = _market,
        Mode = _mode
    };

    /// <summary>
    /// With resizing off, the window also loses its decorations, so it can only be moved by
    /// dragging the toolbar (see DragToolbar).
    /// </summary>
    private void SetResizeMode(bool enabled)
    {
        _resizeEnabled = enabled;
        _resizeMenuItem.IsChecked = enabled;
        CanResize = enabled;
        WindowDecorations = enabled ? WindowDecorations.Full : WindowDecorations.None;
    }

    /// <summary>
    /// Shows a modal dialog that returns null on Cancel or on close. Values outside 1–120, or equal
    /// to the current interval, change nothing. Otherwise the timer is restarted so the new
    /// interval counts from now, the tiles are re-ranked immediately and the layout change is
    /// announced.
    /// </summary>
    private async Task ChangeSortIntervalAsync()
    {
        var value = new NumericUpDown { Minimum = 1, Maximum = 120, Increment = 1, FormatString = "0", Value = _sortIntervalSeconds, Width = 72 };
        var ok = new Button { Content = "Save", MinWidth = 70 };
        var cancel = new Button { Content = "Cancel", MinWidth = 70 };
        var dialog = new Window { Title = "Heatmap refresh rate", Width = 340, Height = 135, CanResize = false, WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = Background };
        dialog.Content = new StackPanel
        {
            Margin = new Thickness(16),
            Spacing = 12,
            Children =
            {
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, Children =
                {
                    new TextBlock { Text = "Sort Heatmap each", VerticalAlignment = VerticalAlignment.Center },
                    value,
                    new TextBlock { Text = "sec", VerticalAlignment = VerticalAlignment.Center }
                }},
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
            }
        };
        ok.Click += (_, _) => dialog.Close((int?)value.Value);
        cancel.Click += (_, _) => dialog.Close(null);
        var result = await dialog.ShowDialog<int?>(this);
        if (result is not { } seconds || seconds is < 1 or > 120 || seconds == _sortIntervalSeconds) return;
        _sortIntervalSeconds = seconds;
        if (_sortTimer is not null)
        {
            _sortTimer.Stop();
            _sortTimer.Interval = TimeSpan.FromSeconds(seconds);
            _sortTimer.Start();
        }
        _sortContext = "";
        Render();
        LayoutChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// A right press opens the menu even when the position is locked. A left drag moves the window
    /// only when resizing is off and the press lands directly on the toolbar or the count label,
    /// not on its buttons.
    /// </summary>
    private void DragToolbar(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed) { Toolbar.ContextMenu?.Open(Toolbar); e.Handled = true; return; }
        if (IsPositionLocked?.Invoke() == true) return;
        if (!_resizeEnabled && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && (ReferenceEquals(e.Source, Toolbar) || ReferenceEquals(e.Source, CountLabel))) BeginMoveDrag(e);
    }

    /// <summary>
    /// The stream is disposed when the method returns, after the Bitmap has been built from it.
    /// </summary>
    private static Bitmap LoadIcon(string name)
    {
        using var stream = AssetLoader.Open(new Uri("avares://TALRIVO.Desktop/Assets/HeatMap/" + name));
        return new Bitmap(stream);
    }

    /// <summary>
    /// Each tip names the next value in the same cycle that CycleMarket and CycleMode follow; for
    /// example, mode Activity gives "click for Stock". The same text becomes the automation name.
    /// </summary>
    private void UpdateSelectionIcons()
    {
        MarketIcon.Source = _icons[_market];
        ModeIcon.Source = _icons[_mode];
        var marketTip = $"{_market} market · click for {(_market == "FR" ? "US" : "FR")}";
        var modeTip = $"{_mode} heatmap · click for {(_mode == "Industry" ? "Activity" : _mode == "Activity" ? "Stock" : "Industry")}";
        ToolTip.SetTip(MarketButton, marketTip);
        ToolTip.SetTip(ModeButton, modeTip);
        AutomationProperties.SetName(MarketButton, marketTip);
        AutomationProperties.SetName(ModeButton, modeTip);
    }

    /// <summary>
    /// Discards everything from the previous market: snapshot, tiles, counter and replay revision,
    /// so the next replay frame is not skipped. If a refresh is already running, the new
    /// RefreshAsync call is coalesced into a rerun after it finishes.
    /// </summary>
    private void SetMarket(string market)
    {
        if (_market == market) return;
        _market = market;
        UpdateSelectionIcons();
        _snapshot = null;
        _lastReplayRevision = -1;
        Tiles.Children.Clear();
        CountLabel.Text = "—|—";
        ToolTip.SetTip(CountLabel, "Loading market…");
        CountLabel.Classes.Remove("heatmap-count-up");
        CountLabel.Classes.Remove("heatmap-count-down");
        _tiles.Clear();
        _ = RefreshAsync();
    }

    /// <summary>
    /// No fetch is needed because the snapshot already holds industries, activities and rows. Each
    /// mode has its own sort context, so KeepSortOrder re-ranks on this render.
    /// </summary>
    private void SetMode(string mode)
    {
        if (_mode == mode) return;
        _mode = mode;
        UpdateSelectionIcons();
        Render();
    }

    private void CycleMarket(object? sender, RoutedEventArgs e) => SetMarket(_market == "FR" ? "US" : "FR");

    private void CycleMode(object? sender, RoutedEventArgs e) => SetMode(_mode == "Industry" ? "Activity" : _mode == "Activity" ? "Stock" : "Industry");

    private async Task RefreshAsync()
    {
        // Hidden or minimized windows skip the work, but the timers keep ticking, so polling
        // resumes when the window is shown again.
        if (_frame is null || _lifetime.IsCancellationRequested || !IsVisible || WindowState == WindowState.Minimized) return;
        if (_refreshing) { _refreshRequested = true; return; }
        _refreshing = true;
        try
        {
            var market = _market == "US" ? "USD stocks" : "EUR stocks";
            var frame = _frame();
            // Re-ranks immediately in replay mode when the frame comes from another source object,
            // its revision goes backward, or its position jumps more than 5 seconds. It also
            // re-ranks while paused, rewinding or fast-forwarding whenever the revision or
            // playback state changes; otherwise replay relies on KeepSortOrder's interval, since
            // there is no sort timer.
            if (_replay && (frame.Source != _lastReplaySource || frame.Revision < _lastReplayRevision || Math.Abs((frame.PositionUtc - _lastReplayPosition).TotalSeconds) > 5
                || ((frame.PlaybackState == ReplayPlaybackState.Paused || frame.PlaybackState is ReplayPlaybackState.Rewinding or ReplayPlaybackState.FastForwarding) && (frame.Revision != _lastReplayRevision || frame.PlaybackState != _lastReplayPlaybackState))))
            { _sortContext = ""; _tileSortOrder = []; }
            // Nothing changed since the last snapshot, so the analysis is skipped; this applies
            // only once a snapshot exists.
            if (_replay && _snapshot is not null && frame.Revision == _lastReplayRevision && frame.PositionUtc == _lastReplayPosition && frame.Source == _lastReplaySource && frame.PlaybackState == _lastReplayPlaybackState) return;
            // Materializes the instrument sequence on the UI thread before it is handed to the
            // thread pool.
            var states = frame.Instruments.ToArray();
            var snapshot = await Task.Run(() => LegacyHeatMapProjection.Apply(_analysis.Build(states, frame.PositionUtc, new MarketScanOptions { Market = market }, _lifetime.Token)), _lifetime.Token);
            // Drops the result if the window closed or the market was switched during the await,
            // so the old market's data never reaches the tiles.
            if (_lifetime.IsCancellationRequested || market != (_market == "US" ? "USD stocks" : "EUR stocks")) return;
            _snapshot = snapshot;
            // Replay identity is recorded only after a successful snapshot, so a failed build is
            // retried on the next tick.
            if (_replay) { _lastReplayRevision = frame.Revision; _lastReplayPosition = frame.PositionUtc; _lastReplaySource = frame.Source; _lastReplayPlaybackState = frame.PlaybackState; }
            Render();
        }
        catch (OperationCanceledException) { }
        catch (Exception e) { if (!_lifetime.IsCancellationRequested) StatusLabel.Text = "Heatmap unavailable: " + e.Message; }
        finally
        {
            _refreshing = false;
            // Runs the single pending refresh that was requested while this one was in progress.
            if (_refreshRequested && !_lifetime.IsCancellationRequested) { _refreshRequested = false; await RefreshAsync(); }
        }
    }

    private void Render()
    {
        if (_snapshot is null) return;
        var breadth = _snapshot.Breadth;
        // These values feed only the counter. Stock mode counts only STK rows and treats stale
        // rows as null, that is, unavailable.
        var values = (_mode switch
        {
            "Activity" => _snapshot.Activities.Select(item => item.ChangePercent),
            "Industry" => _snapshot.Industries.Select(item => item.ChangePercent),
            _ => _snapshot.Rows.Where(row => row.State.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)).Select(row => row.IsFresh ? row.ChangePercent : null)
        }).ToArray();
        // For example, values [1.2, -0.5, 0, null] give "1|1" with neither color class set; the
        // tooltip then reports = 1 and 1 unavailable.
        var up = values.Count(value => value > 0);
        var down = values.Count(value => value < 0);
        CountLabel.Text = $"{up}|{down}";
        CountLabel.Classes.Set("heatmap-count-up", up > down);
        CountLabel.Classes.Set("heatmap-count-down", up < down);
        ToolTip.SetTip(CountLabel, $"{(_replay ? "Replay" : "Live")} · {_snapshot.TimestampUtc:yyyy-MM-dd HH:mm:ss} UTC · {breadth.Observed}/{breadth.Total} fresh quotes · {_mode}: ↑ {up}  ↓ {down}  = {values.Count(value => value == 0)} · {values.Count(value => value is null)} unavailable");
        var visible = new List<TileView>();
        if (_mode == "Stock")
        {
            var stocks = _snapshot.Rows.Where(row => row.State.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)).ToArray();
            // Stocks are ranked by their fresh change, keyed by instrument key, with ties and
            // unranked rows ordered by symbol.
            foreach (var row in KeepSortOrder(stocks, $"{_market}:Stock", row => row.InstrumentKey, row => row.IsFresh ? row.ChangePercent : null, row => row.Symbol))
            {
                var q = row.State.Quote;
                var change = row.IsFresh ? row.ChangePercent : null;
                // Stale rows show "—" for both change and last price, even if an old quote is
                // present.
                var last = row.IsFresh && q is not null ? q.Last.ToString("N2", CultureInfo.CurrentCulture) : "—";
                var key = $"{_market}:Stock:{row.InstrumentKey}";
                var title = string.IsNullOrWhiteSpace(row.State.Instrument.LongName) ? row.Symbol : row.State.Instrument.LongName;
                var detail = $"{Percent(change)}\n{last} {row.State.Instrument.Currency}";
                var tile = UpdateTile(key, title, detail, change, row.State.Instrument.LongName + " · " + row.Classification.Industry + " / " + row.Classification.Activity);
                tile.InstrumentKey = row.InstrumentKey;
                tile.Symbol = row.Symbol;
                visible.Add(tile);
            }
        }
        else
        {
            var isActivity = _mode == "Activity";
            var groups = isActivity ? _snapshot.Activities : _snapshot.Industries;
            var ordered = isActivity
                ? KeepSortOrder(groups, $"{_market}:Activity", sector => sector.Industry + "\u001F" + sector.Activity, sector => sector.ChangePercent, sector => sector.Industry + "\u001F" + sector.Activity)
                : KeepSortOrder(groups, $"{_market}:Industry", sector => sector.Industry, sector => sector.ChangePercent, sector => sector.Industry);
            foreach (var sector in ordered)
            {
                var name = (isActivity ? sector.Activity : sector.Industry).ToUpperInvariant();
                // Blank classifications count as "Unclassified" and names are trimmed before the
                // case-insensitive match against the sector names.
                var candidates = _snapshot.Rows.Where(row => row.State.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
                    && NormalizeGroup(row.Classification.Industry).Equals(sector.Industry, StringComparison.OrdinalIgnoreCase)
                    && (!isActivity || NormalizeGroup(row.Classification.Activity).Equals(sector.Activity, StringComparison.OrdinalIgnoreCase)));
                // The tooltip lists stocks in the direction of the sector's move: worst first for
                // a losing sector, best first otherwise, with rows lacking a fresh change last,
                // sorted by symbol. For example, at -1% with A -3, B -1 and C stale, the order is
                // A, B, C.
                var stocks = sector.ChangePercent < 0
                    ? candidates.Where(row => row.IsFresh && row.ChangePercent is not null).OrderBy(row => row.ChangePercent).ThenBy(row => row.Symbol)
                        .Concat(candidates.Where(row => !(row.IsFresh && row.ChangePercent is not null)).OrderBy(row => row.Symbol))
                    : candidates.Where(row => row.IsFresh && row.ChangePercent is not null).OrderByDescending(row => row.ChangePercent).ThenBy(row => row.Symbol)
                        .Concat(candidates.Where(row => !(row.IsFresh && row.ChangePercent is not null)).OrderBy(row => row.Symbol));
                var lines = string.Join(Environment.NewLine, stocks.Select(row =>
                {
                    var q = row.State.Quote;
                    var last = row.IsFresh && q is not null ? q.Last.ToString("N2", CultureInfo.CurrentCulture) : "—";
                    return $"{row.Symbol} | {last} {row.State.Instrument.Currency} | {Percent(row.IsFresh ? row.ChangePercent : null)}";
                }));
                // Same identity as the sort key above, prefixed with market and mode, so it never
                // collides with stock-tile keys.
                var key = $"{_market}:{_mode}:{(isActivity ? sector.Industry + "\u001F" + sector.Activity : sector.Industry)}";
                visible.Add(UpdateTile(key, name, $"{Percent(sector.ChangePercent)}\n{sector.Breadth.Observed}/{sector.Breadth.Total} observed",
                    sector.ChangePercent, $"{(isActivity ? sector.Industry + " / " + sector.Activity + Environment.NewLine : "")}↑ {sector.Breadth.Gainers} · ↓ {sector.Breadth.Losers} · = {sector.Breadth.Unchanged}{(string.IsNullOrEmpty(lines) ? "" : Environment.NewLine + lines)}"));
            }
        }

        SynchronizeTiles(visible);
        if (visible.Count == 0) { StatusLabel.Text = "No stocks configured for this market."; _showingEmpty = true; }
        else if (_showingEmpty) { StatusLabel.Text = _replay ? "Double-click a stock to select it in Records." : "Double-click a stock to show or hide its quote card."; _showingEmpty = false; }
    }

    /// <summary>
    /// Ranks items by value, highest first, with nulls last and ties broken case-insensitively. The
    /// ranking is frozen in _tileSortOrder and reused until the context changes, the ranking is
    /// empty, or the sort interval elapses. Between re-ranks, items keep their frozen positions
    /// while their values update, and items missing from the ranking go after all ranked ones; with
    /// ranking [A,B], a new C shows as A, B, C even if C leads. When every value is null, items are
    /// sorted alphabetically and the ranking is cleared, so the first real value triggers a fresh
    /// rank.
    /// </summary>
    private IReadOnlyList<T> KeepSortOrder<T>(IReadOnlyList<T> items, string context, Func<T, string> key, Func<T, decimal?> value, Func<T, string> tieBreak)
    {
        if (items.All(item => value(item) is null))
        {
            _sortContext = context; _tileSortOrder = [];
            return items.OrderBy(tieBreak, StringComparer.OrdinalIgnoreCase).ToArray();
        }
        var now = DateTimeOffset.UtcNow;
        if (context != _sortContext || _tileSortOrder.Length == 0 || now - _lastSortUtc >= TimeSpan.FromSeconds(_sortIntervalSeconds))
        {
            _sortContext = context; _lastSortUtc = now;
            _tileSortOrder = items.OrderByDescending(value).ThenBy(tieBreak, StringComparer.OrdinalIgnoreCase).Select(key).ToArray();
        }
        var positions = _tileSortOrder.Select((item, index) => (item, index)).ToDictionary(pair => pair.item, pair => pair.index, StringComparer.OrdinalIgnoreCase);
        return items.OrderBy(item => positions.TryGetValue(key(item), out var index) ? index : int.MaxValue)
            .ThenBy(tieBreak, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Creates a tile the first time a key is seen and reuses it afterwards, so its handler and
    /// tooltip persist across renders; the texts are rewritten on every render. Null change maps to
    /// the unavailable class, and the class list is touched only when the class actually changes.
    /// </summary>
    private TileView UpdateTile(string key, string title, string detail, decimal? change, string tip)
    {
        if (!_tiles.TryGetValue(key, out var view))
        {
            var titleBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold };
            var detailBlock = new TextBlock { TextWrapping = TextWrapping.Wrap };
            var tipBlock = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 520 };
            var button = new Button { Width = 190, MinHeight = 100, Margin = new Thickness(0, 0, 8, 8), HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Content = new StackPanel { Spacing = 7, Children = { titleBlock, detailBlock } } };
            button.Classes.Add("heatmap-tile");
            ToolTip.SetTip(button, tipBlock);
            view = new TileView(key, button, titleBlock, detailBlock, tipBlock);
            // The lambda captures the view, so it sees the InstrumentKey and Symbol assigned on
            // later renders.
            button.DoubleTapped += (_, _) => SelectStock(view);
            _tiles.Add(key, view);
        }
        view.Title.Text = title; view.Detail.Text = detail; view.Tip.Text = tip;
        var statusClass = change is > 0 ? "heatmap-tile-positive" : change is < 0 ? "heatmap-tile-negative" : change == 0 ? "heatmap-tile-neutral" : "heatmap-tile-unavailable";
        if (view.StatusClass != statusClass) { if (view.StatusClass is not null) view.Button.Classes.Remove(view.StatusClass); view.Button.Classes.Add(statusClass); view.StatusClass = statusClass; }
        return view;
    }

    /// <summary>
    /// In replay, true means the stock was selected in Records. In live mode, null means no quote
    /// card is open, and true or false means the card was shown or hidden.
    /// </summary>
    private void SelectStock(TileView view)
    {
        if (_toggleQuote is null || view.InstrumentKey is null) return;
        var selected = _toggleQuote(view.InstrumentKey);
        StatusLabel.Text = _replay
            ? (selected == true ? view.Symbol + ": selected in Records." : view.Symbol + ": unavailable in Records.")
            : selected is null ? view.Symbol + ": no quote card is open on the desk." : view.Symbol + ": quote card " + (selected.Value ? "shown" : "hidden") + " on the desk.";
    }

    /// <summary>
    /// First removes tiles no longer visible from both the panel and the dictionary. It then moves
    /// each button only if it sits at another index, and new buttons (IndexOf -1) are inserted. For
    /// example, children [A,B,C] with visible [B,A,C] move only B, to index 0; an unchanged order
    /// leaves the panel untouched.
    /// </summary>
    private void SynchronizeTiles(IReadOnlyList<TileView> visible)
    {
        var keys = visible.Select(view => view.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var key in _tiles.Keys.Where(key => !keys.Contains(key)).ToArray()) { Tiles.Children.Remove(_tiles[key].Button); _tiles.Remove(key); }
        for (var index = 0; index < visible.Count; index++)
        {
            var button = visible[index].Button;
            var current = Tiles.Children.IndexOf(button);
            if (current != index) { if (current >= 0) Tiles.Children.RemoveAt(current); Tiles.Children.Insert(index, button); }
        }
    }

    /// <summary>
    /// Null gives "—" and zero gives "="; other values get a sign and two decimals, so 1.5 gives
    /// "+1.50%" and -0.25 gives "-0.25%".
    /// </summary>
    private static string Percent(decimal? value) => value is null ? "—" : value == 0 ? "=" : $"{value.Value:+0.00;-0.00;0.00}%";
    private static string NormalizeGroup(string? value) => string.IsNullOrWhiteSpace(value) ? "Unclassified" : value.Trim();
}
