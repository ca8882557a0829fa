/*
 * Shows a heat map of stock performance for one of two markets, grouped by industry, by industry
 * plus activity, or per stock. A frame supplier provides instrument states. RefreshAsync builds an
 * analysis snapshot off the UI thread, and Render turns that snapshot into tile buttons. Tiles are
 * reused by key and kept in a stable order by KeepSortOrder. Live windows refresh every five
 * seconds and re-sort on a separate timer, while replay windows poll every 150 ms and skip frames
 * that have not changed. ApplyLayout and CaptureLayout load and save market, mode, size, position,
 * resize flag and sort interval, and LayoutChanged tells the host when that state changed.
 */
using System.Collections;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using TALRIVO.Application.Services;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Avalonia.Input;
using TALRIVO.Application.Abstractions;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Styling;
using DorneRa.Desktop.Localization;
using Avalonia.VisualTree;
using Avalonia.Data;
using Avalonia.Platform;

namespace DorneRa.Desktop;

public partial class HeatMapWindow : Window
{
    /// <summary>
    /// The service is owned by this window and is called from a thread-pool task inside
    /// RefreshAsync.
    /// </summary>
    private readonly MarketAnalysisService _analysis = new MarketAnalysisService();
    /// <summary>
    /// Returns the frame to analyze on each refresh; when it is null RefreshAsync returns at once,
    /// so the window stays empty.
    /// </summary>
    private readonly Func<HeatMapFrame>? _frame;
    /// <summary>
    /// Called with an instrument key when a stock tile is double-clicked; SelectStock turns its
    /// true, false or null result into a status message.
    /// </summary>
    private readonly Func<string, bool?>? _toggleQuote;
    /// <summary>
    /// Switches to replay behavior: faster polling, no sort timer, change detection against the
    /// last frame, and different status texts.
    /// </summary>
    private readonly bool _replay;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// Only created for live windows; each tick clears the sort context so the next Render re-sorts
    /// the tiles.
    /// </summary>
    private readonly DispatcherTimer? _sortTimer;
    /// <summary>
    /// Cancelled when the window closes, which stops the background build, discards late results
    /// and ends the re-run loop in RefreshAsync.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Null until the first refresh finishes and again after a market switch; Render does nothing
    /// while it is null.
    /// </summary>
    private MarketAnalysisSnapshot? _snapshot;
    /// <summary>
    /// Prevents overlapping refreshes; a call that arrives while one is running only sets
    /// _refreshRequested, and the refresh then runs once more when the current one ends.
    /// </summary>
    private bool _refreshing;
    private bool _refreshRequested;
    /// <summary>
    /// Starts at -1 so the first replay frame never counts as unchanged; together with the next
    /// four fields it describes the last frame that was rendered.
    /// </summary>
    private long _lastReplayRevision = -1;
    private DateTimeOffset _lastReplayPosition;
    private object? _lastReplaySource;
    private ReplayPlaybackState? _lastReplayPlaybackState;
    private QuotePriceDisplayPreferences[] _lastReplayPriceSettings = [];
    /// <summary>
    /// Names the list (market plus mode) that _tileSortOrder belongs to; an empty value forces
    /// KeepSortOrder to sort again.
    /// </summary>
    private string _sortContext = string.Empty;
    /// <summary>
    /// Instrument or group keys in the order of the last sort; between sorts, tiles keep these
    /// positions even when their values change.
    /// </summary>
    private string[] _tileSortOrder = [];
    private DateTimeOffset _lastSortUtc;
    private string _market = "FR";
    private string _mode = "Industry";
    private bool _resizeEnabled = true;
    /// <summary>
    /// Seconds between re-sorts, kept within 1 to 120.
    /// </summary>
    private int _sortIntervalSeconds = 5;
    /// <summary>
    /// Keys have the form market:mode:group and are compared case-insensitively, so an existing
    /// button is updated rather than recreated.
    /// </summary>
    private readonly Dictionary<string, TileView> _tiles = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds exactly the keys that _market and _mode can take; UpdateSelectionIcons indexes it
    /// directly, and the icons are disposed when the window closes.
    /// </summary>
    private readonly Dictionary<string, Bitmap> _icons;

    /// <summary>
    /// Creates a window with no frame source and no callback, so it never shows data.
    /// </summary>
    public HeatMapWindow() : this(null, null, false)
    {
    }

    /// <summary>
    /// Live constructor: each refresh takes a new runtime snapshot from the workspace and stamps it
    /// with the current UTC time; a null workspace leaves no frame source.
    /// </summary>
    public HeatMapWindow(IQuoteWorkspaceService? workspace, Func<string, bool?> toggleQuote)
        : this(workspace == null ? null : () => new HeatMapFrame(workspace.GetRuntimeSnapshot(), DateTimeOffset.UtcNow), toggleQuote, false)
    {
    }

    public HeatMapWindow(Func<HeatMapFrame>? frame, Func<string, bool?>? toggleQuote, bool replay)
    {
        InitializeComponent();
        TradingLocalization.Attach(this, null);
        _frame = frame;
        _toggleQuote = toggleQuote;
        _replay = replay;
        // Replay windows get their own title and a status hint about selecting in Records.
        if (replay)
        {
            Loc.Bind(this, Window.TitleProperty, "Trade_CS_IB_Desk_Replay_heatmap_b12709");
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Double_click_a_stock_to_select_it_in_Records_3fe0e8");
        }
        _icons = new(StringComparer.Ordinal)
        {
            ["FR"] = LoadIcon("flag_FR.png"), ["US"] = LoadIcon("flag_US.png"),
            ["Industry"] = LoadIcon("Industry_Black.png"), ["Activity"] = LoadIcon("Activity_Black.png"), ["Stock"] = LoadIcon("Stocks_Black.png")
        };
        // Must run after _icons is filled, because it looks up icons by the current market and
        // mode.
        UpdateSelectionIcons();
        var hide = new MenuItem { [!HeaderedSelectingItemsControl.HeaderProperty] = Loc.Binding("Trade_CS_Hide_34d8b6") };
        // Hiding and toggling resize both raise LayoutChanged so the host can save the new state.
        hide.Click += (_, _) => { Hide(); LayoutChanged?.Invoke(this, EventArgs.Empty); };
        _resizeMenuItem = new MenuItem { [!HeaderedSelectingItemsControl.HeaderProperty] = Loc.Binding("Trade_CS_Resize_f52dc7"), ToggleType = MenuItemToggleType.CheckBox, IsChecked = true };
        _resizeMenuItem.Click += (_, _) => { SetResizeMode(!_resizeEnabled); LayoutChanged?.Invoke(this, EventArgs.Empty); };
        var items = new List<object> { hide, _resizeMenuItem };
        // The sort-interval item is live-only, because replay windows have no sort timer.
        if (!replay)
        {
            var sortInterval = new MenuItem { [!HeaderedSelectingItemsControl.HeaderProperty] = Loc.Binding("Trade_CS_Sort_interval_cd915d") };
            sortInterval.Click += async (_, _) => await ChangeSortIntervalAsync();
            items.Add(sortInterval);
        }
        Toolbar.ContextMenu = new ContextMenu { ItemsSource = items };
        // Ticks at Background priority; RefreshAsync itself skips the work while the window is
        // hidden or minimized.
        _timer = new DispatcherTimer(replay ? TimeSpan.FromMilliseconds(150) : TimeSpan.FromSeconds(5), DispatcherPriority.Background, async (_, _) => await RefreshAsync());
        if (!replay)
        {
            _sortTimer = new DispatcherTimer(TimeSpan.FromSeconds(_sortIntervalSeconds), DispatcherPriority.Background, (_, _) =>
            {
                // Clearing _sortContext makes KeepSortOrder rebuild the order on this Render, even
                // if its own elapsed-time check would not have.
                if (!IsVisible || WindowState == WindowState.Minimized)
                    return;
                _sortContext = string.Empty;
                Render();
            });
        }
        // Timers start only once the window is open, and an immediate refresh follows so the map
        // does not wait a full interval before showing data.
        Opened += async (_, _) => { _timer.Start(); _sortTimer?.Start(); await RefreshAsync(); };
        // Cancelling _lifetime makes an in-flight refresh return without rendering once its await
        // completes.
        Closed += (_, _) =>
        {
            _timer.Stop();
            _sortTimer?.Stop();
            _lifetime.Cancel();
            foreach (Bitmap icon in _icons.Values)
                icon.Dispose();
        };
    }

    /// <summary>
    /// Set by the host; when it returns true, dragging the toolbar does not move the window.
    /// </summary>
    public Func<bool>? IsPositionLocked { get; set; }
    public event EventHandler? LayoutChanged;
    private readonly MenuItem _resizeMenuItem;
    /// <summary>
    /// Marks that the "no stocks" text is showing, so the normal hint is restored once, when tiles
    /// return.
    /// </summary>
    private bool _showingEmpty;

    /// <summary>
    /// Unknown markets fall back to FR, unknown modes to Industry, and a sort interval outside
    /// 1..120 becomes 5. Size is clamped between the minimum and 2400x1800. The saved position is
    /// used only if it lies inside a current screen, so a window saved on a disconnected monitor
    /// keeps its default place.
    /// </summary>
    public void ApplyLayout(HeatMapLayoutDocument layout)
    {
        SetMarket(layout.Market == "US" ? "US" : "FR");
        SetMode(layout.Mode is "Activity" or "Stock" ? layout.Mode : "Industry");
        Width = Math.Clamp(layout.Width, MinWidth, 2400);
        Height = Math.Clamp(layout.Height, MinHeight, 1800);
        SetResizeMode(layout.ResizeEnabled);
        _sortIntervalSeconds = layout.SortIntervalSeconds is >= 1 and <= 120 ? layout.SortIntervalSeconds : 5;
        if (_sortTimer != null) _sortTimer.Interval = TimeSpan.FromSeconds(_sortIntervalSeconds);
        if (layout.X is { } x && layout.Y is { } y)
        {
            var point = new PixelPoint(x, y);
            if (Screens.All.Any(screen => screen.Bounds.Contains(point)))
                Position = point;
        }
    }

    /// <summary>
    /// Size and position are read only in the Normal state; when maximized or minimized the
    /// previous values are kept, so a maximized size is never saved as the normal size.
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
    /// Turning resize off also removes window decorations, which is what allows DragToolbar to move
    /// the window instead.
    /// </summary>
    private void SetResizeMode(bool enabled)
    {
        _resizeEnabled = enabled;
        _resizeMenuItem.IsChecked = enabled;
        CanResize = enabled;
        WindowDecorations = enabled ? WindowDecorations.Full : WindowDecorations.None;
    }
    /// <summary>
    /// Builds a small modal dialog. Save returns the spinner value, Cancel returns null. Only a
    /// value from 1 to 120 that differs from the current one is applied. In that case the timer
    /// restarts so the new interval counts from now, the order is reset and re-rendered, and
    /// LayoutChanged is raised.
    /// </summary>
    private async Task ChangeSortIntervalAsync()
    {
        var value = new NumericUpDown { Minimum = 1, Maximum = 120, Increment = 1, FormatString = "0", Width = 72, Value = _sortIntervalSeconds };
        var ok = new Button { [!ContentControl.ContentProperty] = Loc.Binding("Trade_CS_Save_efc007"), MinWidth = 70 };
        var cancel = new Button { [!ContentControl.ContentProperty] = Loc.Binding("Trade_CS_Cancel_77dfd2"), MinWidth = 70 };
        var dialog = new Window
        {
            [!Window.TitleProperty] = Loc.Binding("Trade_CS_Heatmap_refresh_rate_ec24df"), Width = 340, Height = 135, CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner, Background = Background,
            Content = new StackPanel
            {
                Margin = new Thickness(16), Spacing = 12,
                Children =
                {
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal, Spacing = 8,
                        Children = { new TextBlock { [!TextBlock.TextProperty] = Loc.Binding("Trade_CS_Sort_Heatmap_each_281230"), VerticalAlignment = VerticalAlignment.Center }, value, new TextBlock { [!TextBlock.TextProperty] = Loc.Binding("Trade_CS_sec_920a25"), VerticalAlignment = VerticalAlignment.Center } }
                    },
                    new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } }
                }
            }
        };
        // NumericUpDown.Value is a nullable decimal; an empty spinner gives null, which counts as
        // a cancel.
        ok.Click += (_, _) => dialog.Close(value.Value is null ? null : (int)value.Value);
        cancel.Click += (_, _) => dialog.Close(null);
        if (await dialog.ShowDialog<int?>(this) is { } seconds && seconds is >= 1 and <= 120 && seconds != _sortIntervalSeconds)
        {
            _sortIntervalSeconds = seconds;
            if (_sortTimer != null)
            {
                _sortTimer.Stop();
                _sortTimer.Interval = TimeSpan.FromSeconds(seconds);
                _sortTimer.Start();
            }
            _sortContext = string.Empty;
            Render();
            LayoutChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A right click opens the toolbar menu. A left drag moves the window only when the position is
    /// not locked, resize mode is off, and the press landed on the toolbar or count label
    /// themselves rather than on a child button.
    /// </summary>
    private void DragToolbar(object? sender, PointerPressedEventArgs e)
    {
        if (e.GetCurrentPoint(this).Properties.IsRightButtonPressed)
        {
            Toolbar.ContextMenu?.Open(Toolbar);
            e.Handled = true;
        }
        else if (IsPositionLocked?.Invoke() != true && !_resizeEnabled &&
            e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && (ReferenceEquals(e.Source, Toolbar) || ReferenceEquals(e.Source, CountLabel)))
            BeginMoveDrag(e);
    }
    /// <summary>
    /// Reads the image from the application's embedded assets; the stream is disposed once the
    /// bitmap has been built.
    /// </summary>
    private static Bitmap LoadIcon(string name)
    {
        using var stream = AssetLoader.Open(new Uri($"avares://TALRIVO.Desktop/Assets/HeatMap/{name}"));
        return new Bitmap(stream);
    }
    /// <summary>
    /// The tooltip and the automation name state the current choice and the one a click switches
    /// to, following the cycles FR↔US and Industry→Activity→Stock→Industry.
    /// </summary>
    private void UpdateSelectionIcons()
    {
        MarketIcon.Source = _icons[_market];
        ModeIcon.Source = _icons[_mode];
        string marketTip = Loc.Format("Trade_Readout_0_market_click_for_1_5165e4f8", _market, _market == "FR" ? "US" : "FR");
        string modeTip = Loc.Format("Trade_Readout_0_heatmap_click_for_1_7102d80b", _mode, _mode == "Industry" ? "Activity" : _mode == "Activity" ? "Stock" : "Industry");
        ToolTip.SetTip(MarketButton, marketTip);
        ToolTip.SetTip(ModeButton, modeTip);
        AutomationProperties.SetName(MarketButton, marketTip);
        AutomationProperties.SetName(ModeButton, modeTip);
    }
    /// <summary>
    /// Does nothing for the same market. Otherwise it drops the snapshot and every tile, because
    /// both belong to the old market. It shows placeholder counts and resets the replay revision so
    /// the next frame is not skipped as unchanged. Then it starts a refresh without awaiting it.
    /// </summary>
    private void SetMarket(string market)
    {
        if (_market == market)
            return;
        _market = market;
        UpdateSelectionIcons();
        _snapshot = null;
        _lastReplayRevision = -1;
        Tiles.Children.Clear();
        CountLabel.Text = "—|—";
        Loc.BindExpression(CountLabel, ToolTip.TipProperty, () => Loc.Text("Trade_CS_Loading_market_5d26e3"), "Trade_");
        CountLabel.Classes.Remove("heatmap-count-up");
        CountLabel.Classes.Remove("heatmap-count-down");
        _tiles.Clear();
        _ = RefreshAsync();
    }
    /// <summary>
    /// A mode change needs no new data, because the snapshot already holds industries, activities
    /// and rows; re-rendering is enough.
    /// </summary>
    private void SetMode(string mode)
    {
        if (_mode == mode)
            return;
        _mode = mode;
        UpdateSelectionIcons();
        Render();
    }
    private void CycleMarket(object? sender, RoutedEventArgs e) => SetMarket(_market == "FR" ? "US" : "FR");
    private void CycleMode(object? sender, RoutedEventArgs e) => SetMode(_mode switch { "Industry" => "Activity", "Activity" => "Stock", _ => "Industry" });

    /// <summary>
    /// Returns without work when there is no source, the window is closing, hidden or minimized.
    /// The frame is read on the UI thread, the analysis is built on the thread pool under the
    /// lifetime token, and the result is applied back on the UI thread.
    /// </summary>
    private async Task RefreshAsync()
    {
        if (_frame is null || _lifetime.IsCancellationRequested || !IsVisible || WindowState == WindowState.Minimized)
            return;
        if (_refreshing)
        {
            _refreshRequested = true;
            return;
        }
        _refreshing = true;
        try
        {
            var market = _market == "US" ? "USD stocks" : "EUR stocks";
            var frame = _frame();
            // In replay the price display settings are compared too, so changing how prices are
            // shown re-renders even when the frame itself is unchanged.
            var priceSettings = _replay ? frame.Instruments.Select(state => state.Preferences.Display.PriceDisplay).ToArray() : [];
            // Resets the tile order when the source changes, the revision moves backward, the
            // position jumps more than 5 seconds, or playback is running and the revision or state
            // changed. For example, seeking from 10:00:00 to 10:00:07 is a 7 s jump, so the tiles
            // re-sort at once.
            if (_replay &&
                (frame.Source != _lastReplaySource || frame.Revision < _lastReplayRevision || Math.Abs((frame.PositionUtc - _lastReplayPosition).TotalSeconds) > 5 ||
                 ((frame.PlaybackState is ReplayPlaybackState.Playing) &&
                  (frame.Revision != _lastReplayRevision || frame.PlaybackState != _lastReplayPlaybackState))))
            {
                _sortContext = string.Empty;
                _tileSortOrder = [];
            }
            // Skips the build when the frame matches the last rendered one in every tracked
            // respect; with 150 ms polling this avoids rebuilding while replay is paused.
            if (_replay && _snapshot is not null && frame.Revision == _lastReplayRevision && frame.PositionUtc == _lastReplayPosition &&
                frame.Source == _lastReplaySource && frame.PlaybackState == _lastReplayPlaybackState &&
                priceSettings.SequenceEqual(_lastReplayPriceSettings))
                return;
            var states = frame.Instruments.ToArray();
            var analysis = await Task.Run(() => LegacyHeatMapProjection.Apply(_analysis.Build(states, frame.PositionUtc, new MarketScanOptions { Market = market }, _lifetime.Token)), _lifetime.Token);
            // Checks the market again after the await. If the user switched markets during the
            // build, the stale result is dropped; SetMarket's refresh was queued through
            // _refreshRequested and runs in finally.
            if (_lifetime.IsCancellationRequested || market != (_market == "US" ? "USD stocks" : "EUR stocks"))
                return;
            _snapshot = analysis;
            if (_replay)
            {
                _lastReplayRevision = frame.Revision;
                _lastReplayPosition = frame.PositionUtc;
                _lastReplaySource = frame.Source;
                _lastReplayPlaybackState = frame.PlaybackState;
                _lastReplayPriceSettings = priceSettings;
            }
            Render();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            // Failures show their message in the status bar unless the window is closing;
            // cancellation is ignored.
            if (!_lifetime.IsCancellationRequested)
                Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Heatmap_unavailable_0_d032bf", error.Message);
        }
        finally
        {
            // Clears the flag before the queued re-run; otherwise that re-run would only queue
            // itself again.
            _refreshing = false;
            if (_refreshRequested && !_lifetime.IsCancellationRequested)
            {
                _refreshRequested = false;
                await RefreshAsync();
            }
        }
    }

    /// <summary>
    /// Counts gainers and losers over the values of the current mode. In Stock mode only STK rows
    /// count, and stale rows count as unavailable. For example, changes +1.2, -0.5, 0 and null give
    /// "1|1", neither color class, and a tooltip with one unchanged and one unavailable.
    /// </summary>
    private void Render()
    {
        if (_snapshot is null)
            return;
        var breadth = _snapshot.Breadth; var mode = _mode;
        IEnumerable<decimal?> changes = mode switch
        {
            "Activity" => _snapshot.Activities.Select(item => item.ChangePercent),
            "Industry" => _snapshot.Industries.Select(item => item.ChangePercent),
            _ => _snapshot.Rows.Where(row => row.State.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)).Select(row => row.IsFresh ? row.ChangePercent : null)
        };
        var changeValues = changes.ToArray();
        int gainers = changeValues.Count(value => value > 0), losers = changeValues.Count(value => value < 0);
        CountLabel.Text = $"{gainers}|{losers}";
        // With equal counts both classes are off, so the label shows no direction.
        CountLabel.Classes.Set("heatmap-count-up", gainers > losers);
        CountLabel.Classes.Set("heatmap-count-down", gainers < losers);
        Loc.BindExpression(CountLabel, ToolTip.TipProperty, () => Loc.Format(
            "Trade_CS_0_1_yyyy_MM_dd_HH_mm_ss_UTC_32bca1", _replay ? Loc.Text("Trade_CS_Replay_c0f85d") : Loc.Text("Trade_CS_Live_65c821"), _snapshot.TimestampUtc) +
            Loc.Format("Trade_CS_0_1_fresh_quotes_2_3_4_5_77356e", breadth.Observed, breadth.Total, mode, gainers, losers, changeValues.Count(value => value == 0)) +
            Loc.Format("Trade_CS_0_unavailable_d5acbb", changeValues.Count(value => value is null)));
        var visible = new List<TileView>();
        // One tile per STK row, titled by the long name or else the symbol. Only these tiles get
        // an InstrumentKey, so double-clicking a sector tile does nothing.
        if (mode == "Stock")
        {
            var rows = _snapshot.Rows.Where(row => row.State.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)).ToArray();
            var ordered = KeepSortOrder(rows, _market + ":Stock", row => row.InstrumentKey, row => row.IsFresh ? row.ChangePercent : null, row => row.Symbol);
            foreach (var row in ordered)
            {
                var state = row.State.Quote; var pnl = row.IsFresh ? row.ChangePercent : (decimal?)null;
                string last = row.IsFresh && state is not null ? DeskPriceFormat.Resolve(row.State).Item1.Format(state.Last, "—") : "—";
                var view = UpdateTile(_market + ":Stock:" + row.InstrumentKey, string.IsNullOrWhiteSpace(row.State.Instrument.LongName) ? row.Symbol : row.State.Instrument.LongName, $"{Percent(pnl)}\n{last} {row.State.Instrument.Currency}", pnl, $"{row.State.Instrument.LongName} · {row.Classification.Industry} / {row.Classification.Activity}");
                view.InstrumentKey = row.InstrumentKey; view.Symbol = row.Symbol; visible.Add(view);
            }
        }
        else
        {
            var useActivity = mode == "Activity";
            var sectors = useActivity ? _snapshot.Activities : _snapshot.Industries;
            // Activity keys join industry and activity with a unit separator, so the same activity
            // name under two industries stays two tiles.
            IReadOnlyList<SectorAnalysis> orderedSectors = useActivity
                ? KeepSortOrder(sectors, _market + ":Activity", item => item.Industry + "\u001F" + item.Activity, item => item.ChangePercent, item => item.Industry + "\u001F" + item.Activity)
                : KeepSortOrder(sectors, _market + ":Industry", item => item.Industry, item => item.ChangePercent, item => item.Industry);
            foreach (var sector in orderedSectors)
            {
                string title = (useActivity ? sector.Activity : sector.Industry).ToUpperInvariant();
                // Rows are matched to the sector by their normalized classification: trimmed,
                // blank replaced by the Unclassified label, and compared case-insensitively.
                var values = _snapshot.Rows.Where(row => row.State.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase) &&
                    NormalizeGroup(row.Classification.Industry).Equals(sector.Industry, StringComparison.OrdinalIgnoreCase) &&
                    (!useActivity || NormalizeGroup(row.Classification.Activity).Equals(sector.Activity, StringComparison.OrdinalIgnoreCase)));
                // Stocks inside a falling sector are listed worst first, others (including a null
                // sector change) best first. Stale rows or rows without a change follow
                // alphabetically.
                var ranked = sector.ChangePercent < 0
                    ? values.Where(row => row.IsFresh && row.ChangePercent.HasValue).OrderBy(row => row.ChangePercent).ThenBy(row => row.Symbol)
                        .Concat(values.Where(row => !row.IsFresh || !row.ChangePercent.HasValue).OrderBy(row => row.Symbol))
                    : values.Where(row => row.IsFresh && row.ChangePercent.HasValue).OrderByDescending(row => row.ChangePercent).ThenBy(row => row.Symbol)
                        .Concat(values.Where(row => !row.IsFresh || !row.ChangePercent.HasValue).OrderBy(row => row.Symbol));
                var stocks = string.Join(Environment.NewLine, ranked.Select(row =>
                {
                    var quote = row.State.Quote;
                    string last = row.IsFresh && quote is not null ? DeskPriceFormat.Resolve(row.State).Item1.Format(quote.Last, "—") : "—";
                    return $"{row.Symbol} | {last} {row.State.Instrument.Currency} | {Percent(row.IsFresh ? row.ChangePercent : null)}";
                }));
                var key = useActivity ? sector.Industry + "\u001F" + sector.Activity : sector.Industry;
                // The tile shows the sector change and observed/total counts; the tooltip adds
                // gainer, loser and unchanged counts and the ranked stock lines.
                visible.Add(UpdateTile(_market + ":" + mode + ":" + key, title, $"{Percent(sector.ChangePercent)}\n{sector.Breadth.Observed}/{sector.Breadth.Total} observed",
                    sector.ChangePercent, (useActivity ? sector.Industry + " / " + sector.Activity + Environment.NewLine : "") +
                    $"↑ {sector.Breadth.Gainers} · ↓ {sector.Breadth.Losers} · = {sector.Breadth.Unchanged}{(string.IsNullOrEmpty(stocks) ? "" : Environment.NewLine + stocks)}"));
            }
        }
        SynchronizeTiles(visible);
        // The normal hint is rebound only on the switch from empty back to non-empty, not on every
        // render.
        if (visible.Count == 0)
        {
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_No_stocks_configured_for_this_market_4bae3b");
            _showingEmpty = true;
        }
        else if (_showingEmpty)
        {
            Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => _replay
                ? Loc.Text("Trade_CS_Double_click_a_stock_to_select_it_in_Records_3fe0e8")
                : Loc.Text("Trade_CS_Double_click_a_stock_to_show_or_hide_its_quote_1accb5"), "Trade_");
            _showingEmpty = false;
        }
    }

    /// <summary>
    /// Keeps tiles still between sorts. If every value is null, it orders by the tie-break text and
    /// clears the stored order, so real values trigger a sort later. It re-sorts by value (nulls
    /// last, then tie-break) when the context changed, no order is stored, or the interval has
    /// passed. Otherwise items keep their stored positions. For example, with order A,B,C, a jump
    /// in B within the interval leaves A,B,C, and a new item D goes last.
    /// </summary>
    private IReadOnlyList<T> KeepSortOrder<T>(IReadOnlyList<T> items, string context, Func<T, string> key, Func<T, decimal?> value, Func<T, string> tieBreak)
    {
        if (items.All(item => value(item) is null))
        {
            _sortContext = context;
            _tileSortOrder = [];
            return items.OrderBy(tieBreak, StringComparer.OrdinalIgnoreCase).ToArray();
        }
        var now = DateTimeOffset.UtcNow;
        if (context != _sortContext || _tileSortOrder.Length == 0 || now - _lastSortUtc >= TimeSpan.FromSeconds(_sortIntervalSeconds))
        {
            _sortContext = context;
            _lastSortUtc = now;
            _tileSortOrder = items.OrderByDescending(value).ThenBy(tieBreak, StringComparer.OrdinalIgnoreCase).Select(key).ToArray();
        }
        // Maps each stored key to its index so each item's position can be looked up.
        var positions = _tileSortOrder.Select((item, index) => (item, index)).ToDictionary(pair => pair.item, pair => pair.index, StringComparer.OrdinalIgnoreCase);
        return items.OrderBy(item => positions.TryGetValue(key(item), out int index) ? index : int.MaxValue).ThenBy(tieBreak, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Creates the button and its text blocks the first time a key is seen, and afterwards only
    /// updates their texts. The status class is swapped only when the sign changes, so a button has
    /// one status class at a time: positive, negative, neutral for zero, or unavailable for null.
    /// </summary>
    private TileView UpdateTile(string key, string title, string detail, decimal? change, string tip)
    {
        if (!_tiles.TryGetValue(key, out var view))
        {
            var titleText = new TextBlock { TextWrapping = TextWrapping.Wrap, FontWeight = Avalonia.Media.FontWeight.SemiBold };
            var detailText = new TextBlock { TextWrapping = TextWrapping.Wrap };
            var tipText = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 520 };
            var button = new Button { Width = 190, MinHeight = 100, Margin = new Thickness(0, 0, 8, 8), HorizontalContentAlignment = Avalonia.Layout.HorizontalAlignment.Stretch, Content = new StackPanel { Spacing = 7, Children = { titleText, detailText } } };
            button.Classes.Add("heatmap-tile");
            ToolTip.SetTip(button, tipText);
            view = new TileView(key, button, titleText, detailText, tipText);
            // The handler captures the view, whose InstrumentKey and Symbol Render sets after this
            // call returns.
            button.DoubleTapped += (_, _) => SelectStock(view);
            _tiles.Add(key, view);
        }
        view.Title.Text = title; view.Detail.Text = detail; view.Tip.Text = tip;
        string status = change switch { > 0 => "heatmap-tile-positive", < 0 => "heatmap-tile-negative", 0 => "heatmap-tile-neutral", _ => "heatmap-tile-unavailable" };
        if (view.StatusClass != status)
        {
            if (view.StatusClass is not null)
                view.Button.Classes.Remove(view.StatusClass);
            view.Button.Classes.Add(status);
            view.StatusClass = status;
        }
        return view;
    }

    /// <summary>
    /// In replay, true means the stock was selected in Records and anything else means it is
    /// unavailable there. Live, null means no quote card is open, and true or false means the card
    /// is now shown or hidden. The text is bound as an expression so it follows language changes.
    /// </summary>
    private void SelectStock(TileView view)
    {
        if (_toggleQuote is null || view.InstrumentKey is null)
            return;
        var visible = _toggleQuote(view.InstrumentKey);
        Loc.BindExpression(StatusLabel, TextBlock.TextProperty, () => _replay
            ? visible is true ? Loc.Format("Trade_CS_0_selected_in_Records_a11bf4", view.Symbol) : Loc.Format("Trade_CS_0_unavailable_in_Records_e1e2d0", view.Symbol)
            : visible == null ? Loc.Format("Trade_CS_0_no_quote_card_is_open_on_the_desk_812841", view.Symbol) : Loc.Format("Trade_CS_0_quote_card_1_on_the_desk_87debd", view.Symbol, visible == true ? Loc.Text("Trade_CS_shown_552a9a") : Loc.Text("Trade_CS_hidden_99d72c")), "Trade_");
    }

    /// <summary>
    /// First removes tiles whose keys are no longer visible, from both the panel and the
    /// dictionary. It then moves each button to its index only when it sits elsewhere. For example,
    /// panel A,B,C with visible B,A,C: B moves from 1 to 0, giving B,A,C, and nothing else moves.
    /// </summary>
    private void SynchronizeTiles(IReadOnlyList<TileView> visible)
    {
        var keys = visible.Select(view => view.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var key in _tiles.Keys.Where(key => !keys.Contains(key)).ToArray())
        {
            Tiles.Children.Remove(_tiles[key].Button);
            _tiles.Remove(key);
        }
        for (int i = 0; i < visible.Count; i++)
        {
            var button = visible[i].Button;
            var current = Tiles.Children.IndexOf(button);
            if (current != i)
            {
                if (current >= 0)
                    Tiles.Children.RemoveAt(current);
                Tiles.Children.Insert(i, button);
            }
        }
    }

    /// <summary>
    /// Zero is shown as "=", other values signed with two decimals, e.g. 1.234 gives "+1.23%" and
    /// -0.5 gives "-0.50%"; null gives "—".
    /// </summary>
    private static string Percent(decimal? value) => value is decimal number ? number == 0m ? "=" : number.ToString("+0.00;-0.00;0.00") + "%" : "—";
    /// <summary>
    /// A blank or missing group becomes the localized Unclassified label; anything else is trimmed
    /// before comparison.
    /// </summary>
    private static string NormalizeGroup(string? value) => string.IsNullOrWhiteSpace(value) ? Loc.Text("Trade_CS_Unclassified_390c48") : value.Trim();
    private sealed partial class TileView
    {
        /// <summary>
        /// Holds one tile's key, button and text blocks; StatusClass, InstrumentKey and Symbol are
        /// filled in later by UpdateTile and Render.
        /// </summary>
        public TileView(string key, Button button, TextBlock title, TextBlock detail, TextBlock tip) { Key = key; Button = button; Title = title; Detail = detail; Tip = tip; }
        public Button Button { get; }
        public string Key { get; } public TextBlock Title { get; } public TextBlock Detail { get; } public TextBlock Tip { get; }
        public string? StatusClass { get; set; }
        public string? InstrumentKey { get; set; }
        public string? Symbol { get; set; }
    }
}
