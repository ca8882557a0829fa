/*
 * Shows a compact market tape grid that a one-second background timer rebuilds from the workspace
 * runtime snapshot, and can switch to a larger detailed view whose tabs host the Analysis and
 * LegacyHistory controls. The service-taking constructor connects the Analysis editing callbacks
 * to workspace preference, backfill, dashboard and intraday benchmark calls, and each of them
 * refreshes afterwards. Column visibility, widths, sort and page live in an immutable layout
 * record that is replaced with `with` copies. Each such change clears the cached compact snapshot
 * and invokes the stored refresh delegate so the grid is rebuilt. Closing the window cancels the
 * shared lifetime token and stops the timer, projection and history work.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.Controls;
using TALRIVO.Domain;

namespace TALRIVO.Desktop;

public partial class MarketsWindow : Window
{
    /// <summary>
    /// Created only by the workspace constructor, so it stays null when only the parameterless
    /// constructor runs.
    /// </summary>
    private readonly DispatcherTimer? _timer;
    /// <summary>
    /// Cancelled on close, and every workspace call takes its token; Refresh and the dashboard
    /// loader check it so nothing touches the UI after close.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Bound as the grid's item source, and cleared and refilled whole on each rebuild.
    /// </summary>
    private readonly ObservableCollection<CompactMarketRow> _compactRows = [];
    private readonly Func<string,bool?>? _toggleQuote;
    private MarketsLayoutDocument _columns = new();
    /// <summary>
    /// The last snapshot shown; setting it to null forces the next UpdateCompact to rebuild even if
    /// the rows are equal.
    /// </summary>
    private LegacyMarketsTapeSnapshot? _compactSnapshot;
    /// <summary>
    /// Holds the local Refresh from the workspace constructor; callers use `?.Invoke` because it is
    /// null otherwise.
    /// </summary>
    private Action? _refresh;
    private LegacyMarketsPage _page = LegacyMarketsPage.FixedIncome;
    /// <summary>
    /// Compact size saved before switching to the detailed view, so toggling back restores it and
    /// CaptureLayout can persist it.
    /// </summary>
    private double _compactWidth = 580;
    private double _compactHeight = 310;
    private bool _detailed;
    public void ConfigureInstrumentNavigation(Action<string> navigate)=>Analysis.ConfigureInstrumentNavigation(navigate);

    public MarketsWindow()
    {
        InitializeComponent(true);
        CompactRows.ItemsSource=_compactRows;
        // handledEventsToo is true, so splitter drags inside the header are caught even when
        // already marked handled, and the widths are saved after each drag.
        CompactHeader.AddHandler(Thumb.DragCompletedEvent,(_,_)=>CaptureColumnWidths(),RoutingStrategies.Bubble,true);
        ApplyColumns();
        // Projection starts off; UpdateProjectionActivity turns it on only when all of its
        // conditions hold.
        Analysis.SetProjectionActive(false);
        PropertyChanged += (_, e) =>
        {
            if (e.Property == IsVisibleProperty ||
                e.Property == WindowStateProperty)
                UpdateProjectionActivity();
        };
        SourceTabs.SelectionChanged += (_,_)=>UpdateProjectionActivity();
        Closed += (_, _) =>
        {
            Analysis.StopProjection();
            LegacyHistory.Stop();
            _lifetime.Cancel();
            _timer?.Stop();
        };
    }
    /// <summary>
    /// Projection runs only when the window is visible, not minimized, in detailed mode and on the
    /// workspace tab.
    /// </summary>
    private void UpdateProjectionActivity()
    {
        Analysis.SetProjectionActive(IsVisible&&WindowState!=WindowState.Minimized&&_detailed&&
            ReferenceEquals(SourceTabs.SelectedItem,WorkspaceMarketsTab));
    }
    public void ConfigureLegacyHistory(string root)
    {
        LegacyHistory.Configure(root);
        Opened += async (_,_)=>await LegacyHistory.RefreshAsync();
    }
    public async Task ShowLegacyHistoryAsync(Guid copyId)
    {
        // Switches to the detailed view first, because the tabs are hidden in compact mode.
        if(!_detailed)ToggleDetail(this,new RoutedEventArgs());
        SourceTabs.SelectedItem=LegacyMarketsTab;
        await LegacyHistory.RefreshAsync(copyId);
    }

    public MarketsWindow(IQuoteWorkspaceService workspace,
        Func<string,bool?>? toggleQuote=null) : this()
    {
        _toggleQuote=toggleQuote;
        // Captured by the closures below; -1 matches no revision, so the first Refresh in detailed
        // mode with no rollover running starts a dashboard load.
        var dashboardRevision=-1L;
        // Stops overlapping loads; a skipped load is retried on a later tick because
        // dashboardRevision has not changed.
        var dashboardLoading=false;
        Analysis.ConfigureEditing(async (key,c) => {
            var p=await workspace.LoadPreferencesAsync(key,_lifetime.Token);
            await workspace.SavePreferencesAsync(
                p with { Classification=c },_lifetime.Token);Refresh();
        },async instrument => {
            var sourcePreferences=await workspace.LoadPreferencesAsync(
                instrument.StableKey,_lifetime.Token);
            // The benchmark is looked up in the runtime snapshot and is null when untracked;
            // OfType then drops it.
            var benchmark=workspace.GetRuntimeSnapshot().FirstOrDefault(state =>
                    state.Instrument.StableKey==sourcePreferences.DailyBenchmarkInstrumentKey)?.Instrument;
            // DistinctBy keeps an instrument that is its own benchmark from being backfilled
            // twice.
            foreach(var target in new[]{instrument,benchmark}.OfType<ResolvedInstrument>().DistinctBy(item => item.StableKey))
            {
                var result=await workspace.BackfillHistoricalRealtimeBarsAsync(target,
                    new HistoricalRealtimeBarBackfillRequest
                    {
                        InstrumentKey=target.StableKey,
                        EndTimestampUtc=DateTimeOffset.UtcNow,
                        Duration=TimeSpan.FromDays(90),
                        BarSize="1 day",
                        WhatToShow="TRADES",
                        UseRegularTradingHours=true,
                        TimeZoneId=target.TimeZoneId,
                        Reason="markets-daily-history"
                    },_lifetime.Token);
                // Zero bars throws to the caller of this callback, so the remaining targets are
                // skipped and Refresh does not run.
                if(result.BarCount==0)
                    throw new InvalidOperationException("No daily sessions returned for "+
                        target.DisplaySymbol+". "+result.Message);
            }Refresh();
            },async (key,benchmarkKey) => {
                var p=await workspace.LoadPreferencesAsync(key,_lifetime.Token);
                await workspace.SavePreferencesAsync(
                    p with { DailyBenchmarkInstrumentKey=benchmarkKey },_lifetime.Token);Refresh();
            });
        Analysis.ConfigureDashboardEditing((document,revision)=>
            workspace.SaveDashboardAsync(document,revision,_lifetime.Token));
        // Placeholder with revision 0 until the saved layout arrives.
        Analysis.ConfigureDashboard(null,"Loading saved workspace dashboard…",0);
        async Task LoadDashboardAsync(long revision)
        {
            if(dashboardLoading)return;
            dashboardLoading=true;
            try
            {
                var layout=await workspace.LoadLayoutAsync(_lifetime.Token);
                // The result is applied only if the window is still open, no rollover is running
                // and the revision equals the one requested; otherwise it is dropped and a later
                // tick retries.
                if(!_lifetime.IsCancellationRequested&&
                    workspace.RolloverState is{IsRunning:false}current&&
                    current.Revision==revision)
                {
                    dashboardRevision=revision;
                    Analysis.ConfigureDashboard(layout.Dashboard,
                        "Saved workspace dashboard",revision);
                }
            }
            catch(OperationCanceledException){}
            catch(Exception exception)
            {
                // Failures show the message with revision 0, and dashboardRevision stays
                // unchanged, so each tick retries the load.
                if(!_lifetime.IsCancellationRequested)
                    Analysis.ConfigureDashboard(null,
                        "Dashboard unavailable: "+exception.Message,0);
            }
            finally{dashboardLoading=false;}
        }
        Analysis.ConfigureIntradayEditing(async (key,benchmark,revision)=>{
            await workspace.SetIntradayBenchmarkAsync(key,benchmark,revision,_lifetime.Token);
            Refresh();
        });
        void Refresh()
        {
            if(_lifetime.IsCancellationRequested)return;
            var rollover=workspace.RolloverState;
            // The dashboard reloads only in detailed mode, and only when the rollover revision
            // differs from the one last loaded.
            if(_detailed&&!rollover.IsRunning&&dashboardRevision!=rollover.Revision)
                _=LoadDashboardAsync(rollover.Revision);
            var runtime=workspace.GetRuntimeSnapshot();
            var now=DateTimeOffset.UtcNow;
            // The compact tape is built even in detailed mode; UpdateCompact skips the work when
            // nothing changed.
            UpdateCompact(LegacyMarketsTapeProjection.Build(runtime,now,
                _page));
            if(_detailed)Analysis.Update(runtime,now,rollover.Revision,rollover.IsRunning);
        }
        _refresh=Refresh;
        _timer=new DispatcherTimer(TimeSpan.FromSeconds(1),DispatcherPriority.Background,(_,_)=>Refresh());
        _timer.Start();
        // Populates the window at once instead of waiting for the first tick.
        Refresh();
    }
    public void ApplyLayout(MarketsLayoutDocument layout)
    {
        _columns=layout;
        ApplyColumns();
        // "FR" and "US" map to their pages and any other code to Futures; for example, "XYZ" gives
        // Futures and the button shows "FUT".
        _page=layout.Page switch{"FR"=>LegacyMarketsPage.FixedIncome,"US"=>LegacyMarketsPage.UnitedStates,_=>
            LegacyMarketsPage.Futures};
        PageButton.Content=layout.Page is "FR" or "US" ?  layout.Page:"FUT";
        // Sizes are clamped to the compact limits; for example, a saved width of 2000 becomes
        // 1800.
        Width=_compactWidth=Math.Clamp(layout.Width,450,1800);
        Height=_compactHeight=Math.Clamp(layout.Height,220,1200);
        // The saved position is restored only if some current screen contains it, which keeps the
        // window reachable.
        if(layout.X is { } x && layout.Y is { } y)
        {
            var point=new PixelPoint(x,y);
            if(Screens.All.Any(screen=>screen.Bounds.Contains(point)))
                Position=point;
        }_compactSnapshot=null;_refresh?.Invoke();
    }
    public MarketsLayoutDocument CaptureLayout(MarketsLayoutDocument previous)
    {
        // In Normal state the compact size is stored, not the detailed bounds when detailed.
        // Maximized or minimized windows keep the previous size and position.
        MarketsLayoutDocument layout=_columns with
        {
            Width=WindowState==WindowState.Normal?Math.Max(450,_detailed?_compactWidth:Bounds.Width):previous.Width,
            Height=WindowState==WindowState.Normal?Math.Max(220,_detailed?_compactHeight:Bounds.Height):previous.Height,X=WindowState==WindowState.Normal?Position.X:previous.X,
            Y=WindowState==WindowState.Normal?Position.Y:previous.Y,
            Page=_page switch{LegacyMarketsPage.FixedIncome=>"FR",LegacyMarketsPage.UnitedStates=>"US",_=>"FUT"
        }};return layout;
    }
    public void ApplyDisplayPage(string page)
    {
        // Only "US" selects the US page; every other value selects fixed income.
        _page=page=="US"?LegacyMarketsPage.UnitedStates:LegacyMarketsPage.FixedIncome;
        PageButton.Content=page;_compactSnapshot=null;_refresh?.Invoke();
    }
    private void ToggleColumnsPanel(object? sender,RoutedEventArgs e)=>
        ColumnsPanel.IsVisible=!ColumnsPanel.IsVisible;

    private void ColumnMenuChanged(object? sender,RoutedEventArgs e)
    {
        _columns=_columns with
        {
            HeadersVisible=HeadersOption.IsChecked==true,
            SymbolVisible=SymbolOption.IsChecked==true,
            NameVisible=NameOption.IsChecked==true,
            CloseVisible=CloseOption.IsChecked==true,
            VolumeVisible=VolumeOption.IsChecked==true,
            HorizontalLinesVisible=HorizontalLinesOption.IsChecked==true,
            VerticalLinesVisible=VerticalLinesOption.IsChecked==true,
            AlternateRowColors=AlternateColorsOption.IsChecked==true
        };
        ApplyColumns();_compactSnapshot=null;_refresh?.Invoke();
    }
    private void ApplyColumns()
    {
        HeadersOption.IsChecked=_columns.HeadersVisible;SymbolOption.IsChecked=_columns.SymbolVisible;
        NameOption.IsChecked=_columns.NameVisible;CloseOption.IsChecked=_columns.CloseVisible;
        VolumeOption.IsChecked=_columns.VolumeVisible;HorizontalLinesOption.IsChecked=_columns.HorizontalLinesVisible;
        VerticalLinesOption.IsChecked=_columns.VerticalLinesVisible;AlternateColorsOption.IsChecked=_columns.AlternateRowColors;
        SymbolHeader.Text=SortedHeader("Symbol");
        NameHeader.Text=SortedHeader("Name");
        LastHeader.Text=SortedHeader("Last");
        ChangeHeader.Text=SortedHeader("%");
        CloseHeader.Text=SortedHeader("Close");
        VolumeHeader.Text=SortedHeader("Volume");
        CompactHeader.IsVisible=_columns.HeadersVisible;
        SymbolHeader.IsVisible=_columns.SymbolVisible;NameHeader.IsVisible=_columns.NameVisible;
        CloseHeader.IsVisible=_columns.CloseVisible;VolumeHeader.IsVisible=_columns.VolumeVisible;
        // Last and % have no visibility option and are always shown.
        bool[] visible={_columns.SymbolVisible,_columns.NameVisible,true,true,_columns.CloseVisible,_columns.VolumeVisible};
        double[] widths={
            _columns.SymbolColumnWidth,
            _columns.NameColumnWidth,
            _columns.LastColumnWidth,
            _columns.ChangeColumnWidth,
            _columns.CloseColumnWidth,
            _columns.VolumeColumnWidth};
        for(var i=0;i<widths.Length;i++)
        {
            // Hidden columns collapse to zero width with no minimum, and visible ones keep at
            // least 45.
            CompactHeader.ColumnDefinitions[i].MinWidth=visible[i]?45:0;
            CompactHeader.ColumnDefinitions[i].Width=new GridLength(visible[i]?widths[i]:0);
        }
        // Splitter i sits between columns i and i+1 and is shown only if both are visible; hiding
        // Name hides both the Symbol and Name splitters.
        GridSplitter[] splitters={SymbolSplitter,NameSplitter,LastSplitter,ChangeSplitter,CloseSplitter};
        for(var i=0;i<splitters.Length;i++)
            splitters[i].IsVisible=visible[i]&&visible[i+1];
    }
    /// <summary>
    /// For example, with Last sorted ascending the header reads "Last ↑".
    /// </summary>
    private string SortedHeader(string column)=>_columns.SortedColumn==column
        ? $"{column} {(_columns.SortAscending ? "↑" : "↓")}" : column;

    private void SortByHeader(object? sender,PointerPressedEventArgs e)
    {
        var pointer=e.GetCurrentPoint(this);
        if(!pointer.Properties.IsLeftButtonPressed)return;
        var column=sender switch
        {
            _ when ReferenceEquals(sender,SymbolHeader)=>"Symbol",
            _ when ReferenceEquals(sender,NameHeader)=>"Name",
            _ when ReferenceEquals(sender,LastHeader)=>"Last",
            _ when ReferenceEquals(sender,ChangeHeader)=>"%",
            _ when ReferenceEquals(sender,CloseHeader)=>"Close",
            _ when ReferenceEquals(sender,VolumeHeader)=>"Volume",
            _ => null
        };
        if(column is null)return;
        // Picking a new column sorts ascending; clicking the current one flips the direction, so
        // clicking Last while ascending gives descending.
        _columns=_columns with
        {
            SortedColumn=column,
            SortAscending=column!=_columns.SortedColumn||!_columns.SortAscending
        };
        ApplyColumns();_compactSnapshot=null;_refresh?.Invoke();e.Handled=true;
    }

    private void CaptureColumnWidths()
    {
        var widths=CompactHeader.ColumnDefinitions;
        // Widths under 45, such as hidden columns at 0, keep the saved value; others clamp to
        // 45–500, so 600 is stored as 500.
        double Width(int index,double previous)=>widths[index].ActualWidth<45
            ? previous : Math.Clamp(widths[index].ActualWidth,45,500);

        _columns=_columns with
        {
            SymbolColumnWidth=Width(0,_columns.SymbolColumnWidth),
            NameColumnWidth=Width(1,_columns.NameColumnWidth),
            LastColumnWidth=Width(2,_columns.LastColumnWidth),
            ChangeColumnWidth=Width(3,_columns.ChangeColumnWidth),
            CloseColumnWidth=Width(4,_columns.CloseColumnWidth),
            VolumeColumnWidth=Width(5,_columns.VolumeColumnWidth)
        };
        _compactSnapshot=null;_refresh?.Invoke();
    }
    private void CyclePage(object? sender,RoutedEventArgs e)
    {
        _page=LegacyMarketsTapeProjection.Next(_page);
        _compactSnapshot=null;
        PageButton.Content=_page switch{LegacyMarketsPage.FixedIncome=>"FR",LegacyMarketsPage.UnitedStates=>"US",_=>"FUT"};
        _refresh?.Invoke();
    }
    private void ToggleDetail(object? sender,RoutedEventArgs e)
    {
        ColumnsPanel.IsVisible=false;
        if(!_detailed)
        {
            // Bounds may be 0 before layout, so the requested Width and Height are used instead.
            _compactWidth=Bounds.Width>0 ? Bounds.Width : Width;
            _compactHeight=Bounds.Height>0 ? Bounds.Height : Height;
        }
        _detailed=!_detailed;CompactScroller.IsVisible=!_detailed;SourceTabs.IsVisible=_detailed;
        // Minimum sizes switch with the mode, so the detailed view cannot shrink below 1100 by
        // 750.
        DetailButton.Content=_detailed?"Tableau compact":"Analyse détaillée";MinWidth=_detailed?1100:450;MinHeight=_detailed?750:220;
        Width=_detailed?1240:_compactWidth;Height=_detailed?900:_compactHeight;
        UpdateProjectionActivity();
        _refresh?.Invoke();
    }
    private void OpenQuoteFromRow(object? sender,TappedEventArgs e)
    {
        // Tapping a row toggles the quote for the selected row's instrument; the returned state is
        // ignored.
        if(CompactRows.SelectedItem is CompactMarketRow row)
            _toggleQuote?.Invoke(row.InstrumentKey);
    }
    private void UpdateCompact(LegacyMarketsTapeSnapshot snapshot)
    {
        // An unchanged page with equal rows in the same order skips the rebuild and keeps the grid
        // steady.
        if(_compactSnapshot?.Page==snapshot.Page&&
            _compactSnapshot.Rows.SequenceEqual(snapshot.Rows))return;
        _compactSnapshot=snapshot;
        // The selection is saved by instrument key and reapplied after the rebuild; it clears if
        // that key is gone.
        var selected=(CompactRows.SelectedItem as CompactMarketRow)?.InstrumentKey;
        _compactRows.Clear();
        var rows=LegacyMarketsTapeProjection.SortRows(snapshot.Rows,
            _columns.SortedColumn,_columns.SortAscending);
        for(var i=0;i<rows.Count;i++)
            _compactRows.Add(new(rows[i],_columns,i));

        CompactRows.SelectedItem=_compactRows.FirstOrDefault(row=>
            row.InstrumentKey==selected);
        // With no gainer count the breadth label is empty.
        BreadthLabel.Text=snapshot.Gainers is { } gain
            ? $"{gain}|{snapshot.NonGainers}":string.Empty;
        BreadthLabel.Classes.Remove("market-positive");
        BreadthLabel.Classes.Remove("market-negative");
        // Comparisons with a null Gainers are false both ways, so neither colour class is added.
        if(snapshot.Gainers>snapshot.NonGainers)
            BreadthLabel.Classes.Add("market-positive");
        else if(snapshot.Gainers<snapshot.NonGainers)
            BreadthLabel.Classes.Add("market-negative");
    }
}
