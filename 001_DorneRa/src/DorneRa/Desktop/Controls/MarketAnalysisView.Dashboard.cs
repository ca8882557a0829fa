/*
 * Drives the dashboard tab of the market analysis view and the lifecycle of its background market
 * projection. It loads and saves dashboard layout JSON through file pickers, exports the latest
 * capture as a snapshot, and rebuilds a grid of metric cards from the current capture. Refresh
 * bumps a generation counter, stores a pending request tagged with that generation and starts
 * ProcessProjectionsAsync unless a run is already in progress. IsProjectionReady holds only while
 * the published generation equals the current one, and SetProjectionControls derives button
 * enablement from it, the busy flag and DashboardModelReady. Every public projection entry point
 * must run on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using TALRIVO.Domain;
using TALRIVO.Persistence;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView
{
    /// <summary>
    /// Returns without error when no storage provider is available or the picker is cancelled; a
    /// file without a local path throws inside the RunAction delegate, and the parsed layout is
    /// passed to the editor.
    /// </summary>
    private async void LoadDashboardModel(object? sender, RoutedEventArgs e)
    {
        await RunAction(async () =>
        {
            if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
            var files = await storage.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = Loc.Text("Trade_CS_Load_dashboard_model_or_dashboard_export_651b63"),
                AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType(Loc.Text("Trade_CS_IB_Desk_dashboard_JSON_62760e")) { Patterns = ["*.json"] }]
            });
            if (files.Count == 0) return;
            var layout = await ReadDashboardModelAsync(files[0].TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_dashboard_file_984303")));
            await OpenDashboardEditorAsync(layout);
        });
    }

    /// <summary>
    /// Parses a dashboard layout file with DashboardConfiguration.ReadJson; static, so it can be
    /// used without a view instance.
    /// </summary>
    public static async Task<DashboardLayoutDocument> ReadDashboardModelAsync(
        string path, CancellationToken token = default)
    {
        using var reader = File.OpenText(path);
        // The buffer holds 1,048,577 characters, so one ReadBlockAsync call reads at most that
        // many.
        var buffer = new char[1024 * 1024 + 1];
        // count can be smaller than the buffer for a short file, and only the first count
        // characters become the JSON string.
        int count = await reader.ReadBlockAsync(buffer, token);
        return DashboardConfiguration.ReadJson(new string(buffer, 0, count));
    }

    private async void SaveDashboardModel(object? sender, RoutedEventArgs e)
    {
        await RunAction(async () =>
        {
            // The layout is checked and serialized before the picker opens, so a model that is not
            // loaded fails before any dialog is shown.
            if (!DashboardModelReady)
                throw new InvalidOperationException(Loc.Text("Trade_CS_Wait_for_the_dashboard_configuration_to_load_ee1501"));
            string json = DashboardConfiguration.WriteJson(_dashboardLayout);
            if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
            var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Save_reusable_dashboard_model_d4c259"),
                SuggestedFileName = "dornera-dashboard-model.json",
                DefaultExtension = "json"
            });
            if (file is null) return;
            await PublishDashboardJsonAsync(file.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_destination_894139")), json);
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Saved_a_reusable_dashboard_model_Market_observ_831627");
        });
    }

    private void DashboardTabChanged(object? sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged is a bubbling routed event, so selectors nested inside the tabs also
        // raise it here; the source check limits the work to tab switches on AnalysisTabs itself.
        if (_ready && ReferenceEquals(e.Source, AnalysisTabs))
        {
            RefreshDashboard();
            Refresh();
        }
    }

    private void RefreshDashboard()
    {
        if (!_ready) return;
        // Filters are hidden on the dashboard tab and on the Base100 tab unless its filter box is
        // checked, and shown on every other tab.
        bool showFilters = !DashboardTab.IsSelected && (!Base100Tab.IsSelected || Base100FiltersInput.IsChecked == true);
        MarketCandidateFilters.IsVisible = MarketTableFilters.IsVisible = CoverageLabel.IsVisible = showFilters;
        // CandidateSettings is hidden only when the Base100 tab is selected with its filters
        // turned off.
        CandidateSettings.IsVisible = !Base100Tab.IsSelected || showFilters;
        AnalysisLayout.MinHeight = DashboardTab.IsSelected ? 0 : Base100Tab.IsSelected ? 460 : 650;
        if (!DashboardTab.IsSelected) return;

        DashboardEditButton.IsEnabled = DashboardLoadButton.IsEnabled = DashboardSaveButton.IsEnabled =
            IsProjectionReady && DashboardModelReady;
        // A null layout hides the empty message; it appears only when a layout exists and none of
        // its indicators is visible.
        DashboardEmptyLabel.IsVisible = _dashboardLayout is not null && !_dashboardLayout.Indicators.Any(item => item.IsVisible);
        DashboardTemplateLabel.Text = _dashboardCapture?.Template ?? _dashboardTemplate;
        Loc.Bind(DashboardTimeLabel, TextBlock.TextProperty, "Trade_CS_0_yyyy_MM_dd_HH_mm_ss_UTC_Base100_differences__091a31", [_now]);
        IReadOnlyList<MarketDashboardMetric> metrics = _dashboardCapture?.Result.Metrics ?? [];
        // Cards are pooled and matched to metrics by index, so extra cards are removed from the
        // end and missing ones appended below.
        while (_dashboardCards.Count > metrics.Count)
        {
            DashboardGrid.Children.Remove(_dashboardCards[^1].Container);
            _dashboardCards.RemoveAt(_dashboardCards.Count - 1);
        }
        while (_dashboardCards.Count < metrics.Count)
        {
            var label = new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
            var value = new TextBlock { FontSize = 25, TextWrapping = TextWrapping.Wrap };
            var status = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            var detail = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            var panel = new StackPanel { Spacing = 8 };
            panel.Children.Add(label);
            panel.Children.Add(value);
            panel.Children.Add(status);
            panel.Children.Add(new Expander { Header = Loc.Text("Trade_CS_Details_dc3dec"), Content = detail });
            var container = new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(4),
                BorderThickness = new Thickness(1),
                BorderBrush = Brush.Parse("#405466"),
                CornerRadius = new CornerRadius(6),
                Child = panel
            };
            _dashboardCards.Add(new(container, label, value, status, detail));
            DashboardGrid.Children.Add(container);
        }

        // Without a capture the grid uses 6 columns, and any configured count is clamped to the
        // range 1 to 12.
        int columns = Math.Clamp(_dashboardCapture?.Configuration.ColumnCount ?? 6, 1, 12);
        // Definition rows are compacted to their rank: rows 2, 5 and 9 become grid rows 0, 1 and
        // 2.
        int[] rows = metrics.Select(value => value.Definition.Row).Distinct().Order().ToArray();
        var placements = new List<(int row, int column, int span)>();
        var occupied = new HashSet<(int row, int column)>();
        foreach (var metric in metrics)
        {
            int row = Array.IndexOf(rows, metric.Definition.Row);
            // The column is pulled into range first, then the span is trimmed to fit: with 6
            // columns, column 4 and span 5 give span 2.
            int column = Math.Clamp(metric.Definition.Column, 0, columns - 1);
            int span = Math.Clamp(metric.Definition.ColumnSpan, 1, columns - column);
            while (Enumerable.Range(column, span).Any(cell => occupied.Contains((row, cell)))) row++;
            foreach (int cell in Enumerable.Range(column, span)) occupied.Add((row, cell));
            placements.Add((row, column, span));
        }
        // The grid gets one Auto row for each row index up to the lowest placed card, or none when
        // there are no metrics.
        int rowCount = placements.Count == 0 ? 0 : placements.Max(item => item.row) + 1;
        // Definitions are replaced only when the count changes, so a refresh with the same shape
        // leaves the grid definitions alone.
        if (DashboardGrid.ColumnDefinitions.Count != columns)
            DashboardGrid.ColumnDefinitions = new ColumnDefinitions(string.Join(
                ',', Enumerable.Repeat("*", columns)));
        if (DashboardGrid.RowDefinitions.Count != rowCount)
            DashboardGrid.RowDefinitions = new RowDefinitions(string.Join(
                ',', Enumerable.Repeat("Auto", rowCount)));
        for (int index = 0; index < metrics.Count; index++)
        {
            var metric = metrics[index];
            var card = _dashboardCards[index];
            var metricDefinition = metric.Definition;
            card.Label.Text = metricDefinition.Label;
            // Any metric whose status is not Ready shows a dash instead of a number.
            card.Value.Text = metric.Status != MarketDashboardStatus.Ready
                ? "—" : metricDefinition.MetricKind switch
                {
                    DashboardIndicatorMetricKind.RelativeStrengthHighLow =>
                        Loc.Format("Trade_CS_0_1_pp_e7921e", Number(metric.Low), Number(metric.High)),
                    DashboardIndicatorMetricKind.RelativeStrengthVelocity =>
                        Loc.Format("Trade_CS_0_pp_min_8ab663", Number(metric.Value)),
                    DashboardIndicatorMetricKind.FeedHealth => Number(metric.Value) + "%",
                    _ => Loc.Format("Trade_CS_0_pp_dfa215", Number(metric.Value))
                };
            // Status text is the localized status label, followed by the reading time when one
            // exists and by the source and benchmark keys when SourceKey is not empty.
            TradingLocalization.SetText(card.Status, TextBlock.TextProperty, () =>
            {
                string detail = TradingLocalization.ChoiceLabel(metric.Status);
                if (metric.AsOfUtc is { } readingTime) detail += Loc.Format("Trade_CS_0_HH_mm_ss_UTC_22c685", readingTime);
                if (metric.SourceKey.Length > 0) detail += Loc.Format("Trade_CS_0_vs_1_4962de", metric.SourceKey, metric.BenchmarkKey);
                return detail;
            }, "Trade_");
            // Only the strongest and weakest relative strength metrics get the eligible count and
            // the stock scope appended.
            if (metricDefinition.MetricKind is DashboardIndicatorMetricKind.StrongestRelativeStrength
                or DashboardIndicatorMetricKind.WeakestRelativeStrength)
                TradingLocalization.AppendText(card.Status, TextBlock.TextProperty, () =>
                {
                    // The anchor id is trimmed and lowercased before matching, and any unmatched
                    // id falls back to the generic stocks label.
                    string scope = metricDefinition.AnchorId.Trim().ToLowerInvariant() switch
                    {
                        "sbf-fce-0900" => Loc.Text("Trade_CS_non_USD_stocks_f39058"),
                        "usd-ym-1530" => Loc.Text("Trade_CS_USD_stocks_bb0525"),
                        _ => Loc.Text("Trade_CS_stocks_0530b4")
                    };
                    return Loc.Format("Trade_CS_0_1_eligible_ab9eb4", metric.EligibleCount, metric.CandidateCount) + scope;
                }, "Trade_");
            Loc.BindDisplay(card.Detail, TextBlock.TextProperty, metric.Detail, "Trade_");
            // placements was filled in metric order, so the same index gives this card its grid
            // position.
            var place = placements[index];
            Grid.SetColumn(card.Container, place.column);
            Grid.SetColumnSpan(card.Container, place.span);
            Grid.SetRow(card.Container, place.row);
        }
    }

    /// <summary>
    /// Throws when the projection is failed or stale, when the layout is not ready, or when no
    /// capture exists yet; the copy has its own Indicators collection, while the indicator items
    /// are still shared with the stored capture.
    /// </summary>
    public MarketDashboardExport CaptureDashboardExport()
    {
        RequireCurrentProjection();
        if (!DashboardModelReady)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Wait_for_the_current_workspace_dashboard_confi_3c1f64"));
        var capture = _dashboardCapture
                      ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Open_the_dashboard_tab_and_wait_for_its_analys_0c9a86"));
        return capture with { Configuration = capture.Configuration with { Indicators = [.. capture.Configuration.Indicators] } };
    }

    private async void ExportDashboard(object? sender, RoutedEventArgs e)
    {
        await RunAction(async () =>
        {
            var capture = CaptureDashboardExport();
            // The snapshot is serialized before the picker opens, so a capture failure shows up
            // without a dialog.
            string json = JsonSerializer.Serialize(capture, new JsonSerializerOptions { WriteIndented = true });
            if (TopLevel.GetTopLevel(this)?.StorageProvider is not { } storage) return;
            var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_dashboard_snapshot_9e1197"),
                SuggestedFileName = "dornera-market-dashboard.json",
                DefaultExtension = "json"
            });
            if (file is null) return;
            await PublishDashboardJsonAsync(file.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_destination_894139")), json);
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Exported_0_dashboard_metrics_at_1_HH_mm_ss_UTC_9fcc81",
                capture.Result.Metrics.Count, capture.Result.PositionUtc);
        });
    }

    public Task PublishDashboardJsonAsync(
        string path, string json, CancellationToken token = default)
    {
        // The extension check ignores case, so a path ending in .JSON is accepted.
        if (!Path.GetExtension(path).Equals(".json", StringComparison.OrdinalIgnoreCase))
            throw new IOException(Loc.Text("Trade_CS_Choose_a_json_destination_for_the_dashboard_c94cdd"));
        // When DashboardExportPublisher is set it receives a writer that puts the UTF-8 bytes of
        // the JSON on its stream; when it is null, AtomicFileExport.PublishAsync writes the text
        // through a temporary path instead.
        return DashboardExportPublisher?.Invoke(
                path, (stream, cancellation) => stream.WriteAsync(Encoding.UTF8.GetBytes(json), cancellation).AsTask(), token)
               ?? AtomicFileExport.PublishAsync(path, (temporaryPath, cancellation) =>
                   File.WriteAllTextAsync(temporaryPath, json, cancellation), Array.Empty<string>(), true, token);
    }

    /// <summary>
    /// Returns a signal that is already completed, and its continuations run asynchronously rather
    /// than inline on the completing thread.
    /// </summary>
    private static TaskCompletionSource CompletedSignal()
    {
        var completed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        completed.SetResult();
        return completed;
    }

    /// <summary>
    /// The projection counts as current only when it is active and not stopped, a snapshot exists,
    /// its published generation matches the latest request, and no error is recorded.
    /// </summary>
    public bool IsProjectionReady => !_projectionStopped && _projectionActive && _snapshot is not null
                                                                          && _publishedGeneration == _projectionGeneration
                                                                          && _projectionError is null;

    /// <summary>
    /// Throws when called off the UI thread; after the idle signal completes,
    /// RequireCurrentProjection still throws if the result is stale or failed.
    /// </summary>
    public async Task WaitForProjectionAsync(CancellationToken token = default)
    {
        Dispatcher.UIThread.VerifyAccess();
        await _projectionIdle.Task.WaitAsync(token);
        RequireCurrentProjection();
    }

    public void SetProjectionActive(bool active)
    {
        Dispatcher.UIThread.VerifyAccess();
        // Does nothing after StopProjection or when the state does not change, so repeated calls
        // do not start extra refreshes.
        if (_projectionStopped || _projectionActive == active) return;
        _projectionActive = active;
        InvalidateProjection();
        if (active) Refresh();
        else Loc.Bind(ProjectionStatusLabel, TextBlock.TextProperty, "Trade_CS_Markets_paused_while_this_view_is_hidden_867382");
    }

    public void StopProjection()
    {
        Dispatcher.UIThread.VerifyAccess();
        // The stopped flag makes Refresh and SetProjectionActive return early, and clearing the
        // incoming states leaves nothing to project.
        _projectionStopped = true;
        _projectionActive = false;
        _incomingStates = null;
        InvalidateProjection();
    }

    private void InvalidateProjection()
    {
        // Bumping the generation makes IsProjectionReady false until a result for the new
        // generation is published; the queued request is dropped and any run in progress is
        // cancelled.
        _projectionGeneration++;
        _pendingProjection = null;
        _projectionCancellation?.Cancel();
        SetProjectionControls();
    }

    private void RequireCurrentProjection()
    {
        // The recorded error is checked first so it becomes the inner exception instead of the
        // generic not-ready message.
        if (_projectionError is { } failure)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Market_analysis_failed_Refresh_the_view_before_844396"), failure);
        if (!IsProjectionReady)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Wait_for_the_current_market_analysis_to_finish_6ab513"));
    }

    private void SetProjectionControls()
    {
        ProjectionStatusLabel.IsVisible = !IsProjectionReady;
        // Controls tied to analysis results need a current projection and no running action.
        bool current = IsProjectionReady && !_busy;
        TableExportButton.IsEnabled = current;
        DailyExportButton.IsEnabled = current && _selectedDaily is not null;
        WeekInstrumentInput.IsEnabled = Base100InstrumentInput.IsEnabled = DailyInstrumentInput.IsEnabled = current;
        Base100ExportButton.IsEnabled = current && _selectedBase100?.Points.Count > 0;
        UpdateBase100Buttons();
        ShowDailyButton.IsEnabled = ShowWeekButton.IsEnabled = OpenInstrumentButton.IsEnabled = current && RowsList.SelectedItem is not null;
        DashboardExportButton.IsEnabled = current && DashboardModelReady && _dashboardCapture is not null;
        DailyBenchmarkSave.IsEnabled = FetchButton.IsEnabled = ClassificationActions.IsEnabled = current && !_configurationChanging;
        IntradayBenchmarkEditor.IsEnabled = current && !_configurationChanging && IntradayBenchmarkInput.ItemCount > 0;
        DashboardEditButton.IsEnabled = DashboardLoadButton.IsEnabled = DashboardSaveButton.IsEnabled =
            current && DashboardModelReady;
    }

    private void Refresh()
    {
        Dispatcher.UIThread.VerifyAccess();
        // Re-entrant calls, calls before the view is ready and calls after stop are ignored.
        if (_refreshing || !_ready || _projectionStopped) return;
        // The projection is invalidated before the active check, so a paused view or one without
        // market states also drops its stale result.
        InvalidateProjection();
        if (!_projectionActive || _incomingStates is null) return;
        _projectionError = null;
        var options = new MarketScanOptions
        {
            Market = MarketInput.SelectedItem as string ?? "All",
            Search = SearchInput.Text ?? "", Industry = _industry, Activity = _activity,
            SortBy = SortInput.SelectedItem as string ?? "Change",
            Descending = DescendingInput.IsChecked == true,
            ShortCandidates = DirectionInput.SelectedIndex == 1,
            MaximumSpreadPercent = SpreadInput.Value ?? .1m,
            MinimumVolumePerMinute = VolumeInput.Value ?? 0,
            MaximumQuoteAge = TimeSpan.FromSeconds(StableNumerics.ToDouble(AgeInput.Value ?? 30))
        };
        // The layout is sent only while the dashboard tab is selected and its model is ready, with
        // a copied indicator collection so later edits to the stored layout do not change the
        // request.
        DashboardLayoutDocument? dashboard = DashboardTab.IsSelected && DashboardModelReady
            ? _dashboardLayout is { } layout
                ? layout with { Indicators = [.. layout.Indicators] }
                : null
            : null;
        // The request is tagged with the generation that was just bumped, so its result counts as
        // current only if no further invalidation happens first.
        _pendingProjection = new(
            _projectionGeneration,
            new MarketViewProjectionRequest(
                _incomingStates,
                _incomingNow,
                options,
                EligibleInput.IsChecked == true,
                (RowsList.SelectedItem as MarketRowPresentation)?.Row.InstrumentKey,
                dashboard),
            _dashboardTemplate);
        Loc.Bind(ProjectionStatusLabel, TextBlock.TextProperty, "Trade_CS_Updating_analysis_for_0_yyyy_MM_dd_HH_mm_ss_UT_25d7e9", _incomingNow);
        // While a run is in progress only the pending request is replaced; otherwise a fresh idle
        // signal is created before processing starts, so WaitForProjectionAsync waits for this
        // run.
        if (_projecting) return;
        _projectionIdle = new(TaskCreationOptions.RunContinuationsAsynchronously);
        _projecting = true;
        _ = ProcessProjectionsAsync();
    }
}
