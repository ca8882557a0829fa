/*
 * Runs a markets window with two modes: a compact, sortable quote table and a detailed analysis
 * area with tabs. The workspace constructor builds a refresh closure that a one-second timer runs.
 * Each run takes the workspace's runtime snapshot and projects it into the compact table. In
 * detailed mode it also feeds the snapshot to Analysis and reloads the saved dashboard when the
 * rollover revision changes. Every column, sort, page or width change replaces the immutable
 * _columns record, clears _compactSnapshot and calls the refresh again. Closing the window stops
 * projection, history and the timer, and cancels _lifetime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.Localization;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorneRa.Desktop;

public partial class MarketsWindow : Window
{
    /// <summary>
    /// Only the workspace constructor creates this, so it stays null for a window built with the
    /// parameterless constructor.
    /// </summary>
    private readonly DispatcherTimer? _timer;
    /// <summary>
    /// Gets the instrument key of a tapped compact row; its return value is ignored here.
    /// </summary>
    private readonly Func<string,bool?>? _toggleQuote;
    /// <summary>
    /// Cancelled when the window closes. Its token goes to every workspace call, and the refresh
    /// closures check it so they stop updating the UI after close.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    private readonly ObservableCollection<CompactMarketRow> _compactRows = new();
    /// <summary>
    /// Holds the price format of each instrument from the last rebuild, keyed by ordinal stable
    /// key. UpdateCompact compares against it so that a format change alone still forces a rebuild.
    /// </summary>
    private Dictionary<string,DeskPriceFormat> _compactPriceFormats = new(StringComparer.Ordinal);
    /// <summary>
    /// The snapshot last drawn into the table. Setting it to null makes the next UpdateCompact
    /// rebuild even when the rows are equal.
    /// </summary>
    private TALRIVO.Application.Services.LegacyMarketsTapeSnapshot? _compactSnapshot;
    private LegacyMarketsPage _page = LegacyMarketsPage.Futures;
    private bool _detailed;
    /// <summary>
    /// The persisted layout record. It is replaced through `with` and never mutated, and
    /// CaptureLayout returns it with geometry and page filled in.
    /// </summary>
    private MarketsLayoutDocument _columns = new();
    /// <summary>
    /// Holds the compact size while the window is enlarged for detailed mode, so leaving that mode
    /// and saving the layout both use the compact size.
    /// </summary>
    private double _compactWidth = 580;
    private double _compactHeight = 310;
    /// <summary>
    /// Set to the workspace refresh closure. It stays null otherwise, so the ?.Invoke calls below
    /// do nothing.
    /// </summary>
    private Action? _refresh;

    public void ConfigureInstrumentNavigation(Action<string> navigate)
    {
        Analysis.ConfigureInstrumentNavigation(navigate);
    }

    public MarketsWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        CompactRows.ItemsSource = _compactRows;
        // Uses handledEventsToo so column widths are still captured when a splitter drag has
        // already marked its completion as handled.
        CompactHeader.AddHandler(
            Avalonia.Controls.Primitives.Thumb.DragCompletedEvent,
            (_, _) => CaptureColumnWidths(),
            RoutingStrategies.Bubble,
            handledEventsToo: true);
        ApplyColumns();
        // Projection starts off and is switched on only through UpdateProjectionActivity.
        Analysis.SetProjectionActive(false);
        PropertyChanged += (_, e) =>
        {
            if (e.Property == IsVisibleProperty ||
                e.Property == WindowStateProperty)
            {
                UpdateProjectionActivity();
            }
        };
        SourceTabs.SelectionChanged += (_, _) => UpdateProjectionActivity();
        Closed += (_,_) =>
        {
            Analysis.StopProjection();
            LegacyHistory.Stop();
            _lifetime.Cancel();
            _timer?.Stop();
        };
    }

    /// <summary>
    /// Projection runs only while every condition holds: the window is visible, it is not
    /// minimised, it is in detailed mode and the workspace tab is selected.
    /// </summary>
    private void UpdateProjectionActivity()
    {
        Analysis.SetProjectionActive(
            IsVisible && WindowState != WindowState.Minimized &&
            _detailed && SourceTabs.SelectedItem == WorkspaceMarketsTab);
    }

    /// <summary>
    /// Each call adds another Opened handler, so history refreshes when the window opens.
    /// </summary>
    public void ConfigureLegacyHistory(string root)
    {
        LegacyHistory.Configure(root);
        Opened += async (_, _) => await LegacyHistory.RefreshAsync();
    }

    public async Task ShowLegacyHistoryAsync(Guid copyId)
    {
        // ToggleDetail also resizes the window, so it runs only when the window is not yet
        // detailed.
        if (!_detailed) ToggleDetail(this, new RoutedEventArgs());
        SourceTabs.SelectedItem = LegacyMarketsTab;
        await LegacyHistory.RefreshAsync(copyId);
    }

    public MarketsWindow(IQuoteWorkspaceService workspace,
        Func<string, bool?>? toggleQuote = null) : this()
    {
        _toggleQuote = toggleQuote;
        // Starts at -1, so any rollover revision other than -1 triggers the first dashboard load
        // once detailed mode is on. dashboardLoading keeps two loads from overlapping; both values
        // are shared by the closures below.
        long dashboardRevision = -1;
        bool dashboardLoading = false;
        Action refreshAnalysis = () =>
        {
            if (_lifetime.IsCancellationRequested) return;
            var rollover = workspace.RolloverState;
            if (_detailed && !rollover.IsRunning &&
                dashboardRevision != rollover.Revision)
            {
                // The load is fire-and-forget; RefreshDashboard catches its own exceptions. No
                // load starts while a rollover is running.
                _ = RefreshDashboard(rollover.Revision);
            }
            var instruments = workspace.GetRuntimeSnapshot();
            var now = DateTimeOffset.UtcNow;
            // The compact table is updated on every tick, even while it is hidden behind the
            // detailed view.
            UpdateCompact(LegacyMarketsTapeProjection.Build(
                instruments, now, _page), instruments);
            if (_detailed)
                Analysis.Update(instruments, now, rollover.Revision,
                    rollover.IsRunning);
        };
        // Supplies three editors: classification, daily history backfill and daily benchmark. The
        // two preference editors load the stored preferences, change one field with `with`, save,
        // and then redraw at once instead of waiting for the timer.
        Analysis.ConfigureEditing(
            async (key, classification) =>
            {
                var preferences = await workspace.LoadPreferencesAsync(key,
                    _lifetime.Token);
                await workspace.SavePreferencesAsync(
                    preferences with {Classification = classification},
                    _lifetime.Token);
                refreshAnalysis();
            },
            async instrument =>
            {
                var source = await workspace.LoadPreferencesAsync(
                    instrument.StableKey, _lifetime.Token);
                // The benchmark is looked up only among instruments in the current runtime
                // snapshot. If it is missing, it becomes null and OfType drops it.
                var benchmark = workspace.GetRuntimeSnapshot().FirstOrDefault(
                    state => state.Instrument.StableKey ==
                        source.DailyBenchmarkInstrumentKey)?.Instrument;
                // DistinctBy avoids fetching twice when the instrument is its own benchmark.
                foreach (var target in new[]{instrument, benchmark}
                             .OfType<ResolvedInstrument>()
                             .DistinctBy(item => item.StableKey))
                {
                    var backfill = await workspace
                        .BackfillHistoricalRealtimeBarsAsync(target,
                            new HistoricalRealtimeBarBackfillRequest
                            {
                                InstrumentKey = target.StableKey,
                                EndTimestampUtc = DateTimeOffset.UtcNow,
                                Duration = TimeSpan.FromDays(90),
                                BarSize = "1 day",
                                WhatToShow = "TRADES",
                                UseRegularTradingHours = true,
                                TimeZoneId = target.TimeZoneId,
                                Reason = "markets-daily-history",
                            }, _lifetime.Token);
                    // A fetch with no bars throws, which skips any remaining target and the redraw
                    // below.
                    if (backfill.BarCount == 0)
                        throw new InvalidOperationException(Loc.Format(
                            "Trade_CS_No_daily_sessions_returned_for_0_1_4e4d6b",
                            target.DisplaySymbol,TradingLocalization.Display(backfill.Message)));
                }
                refreshAnalysis();
            },
            async (key, benchmark) =>
            {
                var preferences = await workspace.LoadPreferencesAsync(key,
                    _lifetime.Token);
                await workspace.SavePreferencesAsync(
                    preferences with {DailyBenchmarkInstrumentKey = benchmark},
                    _lifetime.Token);
                refreshAnalysis();
            });
        Analysis.ConfigureDashboardEditing(async (document, revision) =>
            await workspace.SaveDashboardAsync(document, revision,
                _lifetime.Token));
        // Shows a loading message with no dashboard until RefreshDashboard supplies one.
        Analysis.ConfigureDashboard(null,
            Loc.Text("Trade_List_Loading_saved_workspace_dashboard_ae9f2913"));
        Analysis.ConfigureIntradayEditing(async (key, benchmark, revision) =>
        {
            await workspace.SetIntradayBenchmarkAsync(key, benchmark, revision,
                _lifetime.Token);
            refreshAnalysis();
        });

        // After the await, the layout is used only if the rollover is still stopped and still at
        // the requested revision. For example, a load asked for revision 5 is dropped if the
        // rollover moved to 6 during the load; dashboardRevision then stays unchanged, so a later
        // tick loads revision 6.
        async Task RefreshDashboard(long revision)
        {
            if (dashboardLoading) return;
            dashboardLoading = true;
            try
            {
                var layout = await workspace.LoadLayoutAsync(_lifetime.Token);
                if (_lifetime.IsCancellationRequested) return;
                var rollover = workspace.RolloverState;
                if (rollover is null || rollover.IsRunning ||
                    rollover.Revision != revision) return;
                dashboardRevision = revision;
                Analysis.ConfigureDashboard(layout.Dashboard,
                    Loc.Text("Trade_List_Saved_workspace_dashboard_ef3d7bc3"),
                    revision);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                // Failures also leave dashboardRevision unchanged, so loading is retried on later
                // ticks. No message is shown once the window is closing.
                if (!_lifetime.IsCancellationRequested)
                    Analysis.ConfigureDashboard(null,
                        Loc.Format("Trade_List_Dashboard_unavailable_0_4f40c8bc",
                        exception.Message));
            }
            finally
            {
                dashboardLoading = false;
            }
        }

        _refresh = refreshAnalysis;
        // Runs at Background priority. The direct call below draws the first frame without waiting
        // a full second.
        _timer = new DispatcherTimer(TimeSpan.FromSeconds(1),
            DispatcherPriority.Background, (_, _) => refreshAnalysis());
        _timer.Start();
        refreshAnalysis();
    }

    public void ApplyLayout(MarketsLayoutDocument layout)
    {
        _columns = layout;
        ApplyColumns();
        // Any page code other than "FR" or "US" maps to Futures and is labelled "FUT".
        _page = layout.Page switch
        {
            "FR" => LegacyMarketsPage.France,
            "US" => LegacyMarketsPage.UnitedStates,
            _ => LegacyMarketsPage.Futures
        };
        PageButton.Content = layout.Page is "FR" or "US" ? layout.Page : "FUT";
        // Size is clamped to the compact limits; for example, a stored width of 2000 becomes 1800.
        // The result is also kept as the compact size.
        _compactWidth = Width = Math.Clamp(layout.Width, 450, 1800);
        _compactHeight = Height = Math.Clamp(layout.Height, 220, 1200);
        // A stored position is restored only if it lies inside some screen's bounds, so a window
        // is not placed on a monitor that is no longer attached.
        if (layout.X is { } x && layout.Y is { } y)
        {
            var point = new PixelPoint(x, y);
            if (Screens.All.Any(screen => screen.Bounds.Contains(point)))
                Position = point;
        }
        _compactSnapshot = null;
        _refresh?.Invoke();
    }

    /// <summary>
    /// Geometry is captured only in the Normal state; when maximised or minimised, the previous
    /// values are kept. In detailed mode the remembered compact size is saved instead of the
    /// enlarged bounds, and widths below 450 are raised, so 400 saves as 450.
    /// </summary>
    public MarketsLayoutDocument CaptureLayout(MarketsLayoutDocument previous) =>
        _columns with
        {
            Width = WindowState == WindowState.Normal
                ? Math.Max(450, _detailed ? _compactWidth : Bounds.Width)
                : previous.Width,
            Height = WindowState == WindowState.Normal
                ? Math.Max(220, _detailed ? _compactHeight : Bounds.Height)
                : previous.Height,
            X = WindowState == WindowState.Normal ? Position.X : previous.X,
            Y = WindowState == WindowState.Normal ? Position.Y : previous.Y,
            Page = _page switch
            {
                LegacyMarketsPage.France => "FR",
                LegacyMarketsPage.UnitedStates => "US",
                _ => "FUT"
            }
        };

    public void ApplyDisplayPage(string page)
    {
        // "US" selects the United States page and any other value selects France; this method
        // never selects Futures.
        _page = page == "US" ? LegacyMarketsPage.UnitedStates :
            LegacyMarketsPage.France;
        PageButton.Content = page;
        _compactSnapshot = null;
        _refresh?.Invoke();
    }

    private void ToggleColumnsPanel(object? sender, RoutedEventArgs e) =>
        ColumnsPanel.IsVisible = !ColumnsPanel.IsVisible;

    private void ColumnMenuChanged(object? sender, RoutedEventArgs e)
    {
        // Rebuilds every display flag from the checkbox states; an unset (null) checkbox counts as
        // false.
        _columns = _columns with
        {
            HeadersVisible = HeadersOption.IsChecked == true,
            SymbolVisible = SymbolOption.IsChecked == true,
            NameVisible = NameOption.IsChecked == true,
            CloseVisible = CloseOption.IsChecked == true,
            VolumeVisible = VolumeOption.IsChecked == true,
            HorizontalLinesVisible = HorizontalLinesOption.IsChecked == true,
            VerticalLinesVisible = VerticalLinesOption.IsChecked == true,
            AlternateRowColors = AlternateColorsOption.IsChecked == true
        };
        ApplyColumns();
        _compactSnapshot = null;
        _refresh?.Invoke();
    }

    /// <summary>
    /// Pushes _columns into the checkboxes and header. Last and % are always visible. A hidden
    /// column gets width 0 and no minimum, while a visible one keeps its saved width with a minimum
    /// of 45.
    /// </summary>
    private void ApplyColumns()
    {
        HeadersOption.IsChecked = _columns.HeadersVisible;
        SymbolOption.IsChecked = _columns.SymbolVisible;
        NameOption.IsChecked = _columns.NameVisible;
        CloseOption.IsChecked = _columns.CloseVisible;
        VolumeOption.IsChecked = _columns.VolumeVisible;
        HorizontalLinesOption.IsChecked = _columns.HorizontalLinesVisible;
        VerticalLinesOption.IsChecked = _columns.VerticalLinesVisible;
        AlternateColorsOption.IsChecked = _columns.AlternateRowColors;
        SymbolHeader.Text = SortedHeader(Loc.Text("Trade_CS_Symbol_3f84ef"));
        NameHeader.Text = SortedHeader(Loc.Text("Trade_CS_Name_709a23"));
        LastHeader.Text = SortedHeader(Loc.Text("Trade_CS_Last_d1c69a"));
        ChangeHeader.Text = SortedHeader("%");
        CloseHeader.Text = SortedHeader(Loc.Text("Trade_CS_Close_bbfa77"));
        VolumeHeader.Text = SortedHeader(Loc.Text("Trade_CS_Volume_3b18e8"));
        CompactHeader.IsVisible = _columns.HeadersVisible;
        SymbolHeader.IsVisible = _columns.SymbolVisible;
        NameHeader.IsVisible = _columns.NameVisible;
        CloseHeader.IsVisible = _columns.CloseVisible;
        VolumeHeader.IsVisible = _columns.VolumeVisible;
        var widths = new[] {
            _columns.SymbolVisible, _columns.NameVisible, true, true,
            _columns.CloseVisible, _columns.VolumeVisible };
        var sizes = new[] {
            _columns.SymbolColumnWidth, _columns.NameColumnWidth,
            _columns.LastColumnWidth, _columns.ChangeColumnWidth,
            _columns.CloseColumnWidth, _columns.VolumeColumnWidth };
        for (var index = 0; index < sizes.Length; index++)
        {
            CompactHeader.ColumnDefinitions[index].MinWidth =
                widths[index] ? 45 : 0;
            CompactHeader.ColumnDefinitions[index].Width = new(
                widths[index] ? sizes[index] : 0);
        }
        GridSplitter[] splitters =
        {
            SymbolSplitter, NameSplitter, LastSplitter, ChangeSplitter,
            CloseSplitter
        };
        // Splitter i sits between columns i and i+1 and is shown only when both are visible. For
        // example, hiding Name hides both SymbolSplitter and NameSplitter.
        for (var index = 0; index < splitters.Length; index++)
            splitters[index].IsVisible = widths[index] && widths[index + 1];
    }

    /// <summary>
    /// Appends an up arrow for ascending or a down arrow for descending when the given text equals
    /// SortedColumn.
    /// </summary>
    private string SortedHeader(string column) =>
        _columns.SortedColumn == column
            ? $"{column} {(_columns.SortAscending ? "↑" : "↓")}"
            : column;

    private void SortByHeader(object? sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
        var requested = sender switch
        {
            TextBlock textBlock when ReferenceEquals(textBlock, SymbolHeader) => "Symbol",
            TextBlock textBlock when ReferenceEquals(textBlock, NameHeader) => "Name",
            TextBlock textBlock when ReferenceEquals(textBlock, LastHeader) => "Last",
            TextBlock textBlock when ReferenceEquals(textBlock, ChangeHeader) => "%",
            TextBlock textBlock when ReferenceEquals(textBlock, CloseHeader) => "Close",
            TextBlock textBlock when ReferenceEquals(textBlock, VolumeHeader) => "Volume",
            _ => null
        };
        if (requested is null) return;
        // Clicking the sorted header flips its direction, and clicking another header starts it
        // ascending. For example, with Last ascending, clicking Last gives descending, while
        // clicking Volume gives Volume ascending.
        _columns = _columns with
        {
            SortedColumn = requested,
            SortAscending = requested != _columns.SortedColumn || !_columns.SortAscending
        };
        ApplyColumns();
        _compactSnapshot = null;
        _refresh?.Invoke();
        e.Handled = true;
    }

    /// <summary>
    /// Reads each column's actual width after a splitter drag. A width under 45, as on a hidden
    /// zero-width column, keeps the saved value; other widths are clamped to 45–500, so 620 is
    /// stored as 500.
    /// </summary>
    private void CaptureColumnWidths()
    {
        var widths = CompactHeader.ColumnDefinitions;
        double Width(int index, double previous) => widths[index].ActualWidth >= 45
            ? Math.Clamp(widths[index].ActualWidth, 45, 500) : previous;
        _columns = _columns with
        {
            SymbolColumnWidth = Width(0, _columns.SymbolColumnWidth),
            NameColumnWidth = Width(1, _columns.NameColumnWidth),
            LastColumnWidth = Width(2, _columns.LastColumnWidth),
            ChangeColumnWidth = Width(3, _columns.ChangeColumnWidth),
            CloseColumnWidth = Width(4, _columns.CloseColumnWidth),
            VolumeColumnWidth = Width(5, _columns.VolumeColumnWidth)
        };
        _compactSnapshot = null;
        _refresh?.Invoke();
    }

    private void CyclePage(object? sender, RoutedEventArgs e)
    {
        // Changing the page clears the snapshot so the new page's rows replace the old ones on
        // this refresh.
        _page = LegacyMarketsTapeProjection.Next(_page);
        _compactSnapshot = null;
        PageButton.Content = _page switch
        {
            LegacyMarketsPage.France => "FR",
            LegacyMarketsPage.UnitedStates => "US",
            _ => "FUT"
        };
        _refresh?.Invoke();
    }

    private void ToggleDetail(object? sender, RoutedEventArgs e)
    {
        ColumnsPanel.IsVisible = false;
        if (!_detailed)
        {
            // Records the compact size before enlarging. Bounds can be zero before the first
            // layout pass, so the requested Width and Height are used then.
            _compactWidth = Bounds.Width > 0 ? Bounds.Width : Width;
            _compactHeight = Bounds.Height > 0 ? Bounds.Height : Height;
        }
        _detailed = !_detailed;
        CompactScroller.IsVisible = !_detailed;
        SourceTabs.IsVisible = _detailed;
        Loc.BindExpression(DetailButton,ContentControl.ContentProperty,
            () => _detailed ? Loc.Text("Trade_CS_Compact_table_bd1734") :
            Loc.Text("Trade_CS_Detailed_analysis_cc9960"), "Trade_");
        // The minimum size is set before the size itself. When returning to compact mode, the
        // 1100×750 minimum is lowered first, so the window can shrink back to its compact size.
        MinWidth = _detailed ? 1100 : 450;
        MinHeight = _detailed ? 750 : 220;
        Width = _detailed ? 1240 : _compactWidth;
        Height = _detailed ? 900 : _compactHeight;
        UpdateProjectionActivity();
        _refresh?.Invoke();
    }

    private void OpenQuoteFromRow(object? sender, Avalonia.Input.TappedEventArgs e)
    {
        // Acts on the selected row rather than the tapped element, and does nothing when no row is
        // selected.
        if (CompactRows.SelectedItem is CompactMarketRow row)
            _toggleQuote?.Invoke(row.InstrumentKey);
    }

    private void UpdateCompact(
        TALRIVO.Application.Services.LegacyMarketsTapeSnapshot snapshot,
        IReadOnlyList<InstrumentRuntimeState> instruments)
    {
        // ToDictionary throws if two runtime states share a stable key. Instruments missing from
        // the map get a default format below.
        var formats = instruments.ToDictionary(
            state => state.Instrument.StableKey,
            state => DeskPriceFormat.Resolve(state).Format,
            StringComparer.Ordinal);
        // Skips the rebuild only when the page, every row (compared with Equals) and each row's
        // price format all match the last render.
        if (_compactSnapshot?.Page == snapshot.Page &&
            _compactSnapshot.Rows.SequenceEqual(snapshot.Rows) &&
            snapshot.Rows.All(row =>
                formats.GetValueOrDefault(row.InstrumentKey) ==
                _compactPriceFormats.GetValueOrDefault(row.InstrumentKey)))
        {
            return;
        }
        _compactPriceFormats = formats;
        _compactSnapshot = snapshot;
        // The selection is restored by instrument key after the rebuild, and it is cleared if that
        // instrument has left the table.
        var selected = (CompactRows.SelectedItem as CompactMarketRow)?.InstrumentKey;
        _compactRows.Clear();
        foreach (var row in LegacyMarketsTapeProjection.SortRows(
                     snapshot.Rows, _columns.SortedColumn,
                     _columns.SortAscending))
            _compactRows.Add(new CompactMarketRow(row, _columns,
                _compactRows.Count,
                formats.GetValueOrDefault(row.InstrumentKey)));
        CompactRows.SelectedItem = _compactRows.FirstOrDefault(
            row => row.InstrumentKey == selected);
        // Shows gainers against non-gainers, such as "7|3", or is empty when Gainers is null. Then
        // 7 > 3 marks it positive, and with a null Gainers both comparisons are false, so no class
        // is added.
        BreadthLabel.Text = snapshot.Gainers is { } gainers
            ? $"{gainers}|{snapshot.NonGainers}" : string.Empty;
        BreadthLabel.Classes.Remove("market-positive");
        BreadthLabel.Classes.Remove("market-negative");
        if (snapshot.Gainers > snapshot.NonGainers)
            BreadthLabel.Classes.Add("market-positive");
        else if (snapshot.Gainers < snapshot.NonGainers)
            BreadthLabel.Classes.Add("market-negative");
    }
}
