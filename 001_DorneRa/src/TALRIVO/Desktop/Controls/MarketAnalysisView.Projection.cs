/*
 * Runs the market analysis projection for this view and renders its dashboard. Refresh turns the
 * filter inputs and the latest incoming states into one pending request, and a single background
 * loop builds the newest request off the UI thread. A generation counter, a cancellation source
 * and the last published generation together decide IsProjectionReady, and that flag gates
 * exports, editing and most buttons through SetProjectionControls. Dashboard metrics are drawn
 * into reused cards and placed on a grid by row and column, with overlapping cards pushed down.
 * Exports copy the current capture and write it as JSON, either through a configurable publisher
 * or through an atomic file export.
 */
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.Desktop.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    private void RefreshDashboard()
    {
        // Nothing is touched until the control has finished initialising.
        if (!_ready) return;
        // The candidate and table filters, and the 650 minimum height, apply only outside the
        // dashboard tab.
        MarketCandidateFilters.IsVisible = CoverageLabel.IsVisible = MarketTableFilters.IsVisible =
            !DashboardTab.IsSelected;
        AnalysisLayout.MinHeight = DashboardTab.IsSelected ? 0 : 650;
        if (!DashboardTab.IsSelected) return;
        DashboardEditButton.IsEnabled = DashboardLoadButton.IsEnabled = DashboardSaveButton.IsEnabled =
            IsProjectionReady && DashboardModelReady;
        // The empty hint needs a loaded layout with every indicator hidden; with no layout yet it
        // stays hidden.
        DashboardEmptyLabel.IsVisible = _dashboardLayout is not null &&
            !_dashboardLayout.Indicators.Any(item => item.IsVisible);
        DashboardTemplateLabel.Text = _dashboardCapture?.Template ?? _dashboardTemplate;
        DashboardTimeLabel.Text = $"{_now:yyyy-MM-dd HH:mm:ss} UTC · Base100 differences in percentage points · current Paris market date · retained bars · workspace universe (table filters do not apply).";
        // With no capture there are no metrics, so the loop below removes every card.
        var values = _dashboardCapture?.Result.Metrics ?? [];
        // Cards are trimmed from the end and taken out of the grid too, so _dashboardCards stays
        // index-aligned with values.
        while (_dashboardCards.Count > values.Count)
        {
            DashboardGrid.Children.Remove(_dashboardCards[^1].Container);
            _dashboardCards.RemoveAt(_dashboardCards.Count - 1);
        }
        // Existing cards are reused and only the shortfall is built, which avoids rebuilding the
        // visual tree on every refresh.
        while (_dashboardCards.Count < values.Count)
        {
            var label = new TextBlock { FontSize = 14, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap };
            var value = new TextBlock { FontSize = 25, TextWrapping = TextWrapping.Wrap };
            var status = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            var detail = new TextBlock { FontSize = 12, TextWrapping = TextWrapping.Wrap };
            var stack = new StackPanel { Spacing = 8 };
            stack.Children.Add(label);
            stack.Children.Add(value);
            stack.Children.Add(status);
            stack.Children.Add(new Expander { Header = "Details", Content = detail });
            var container = new Border
            {
                Padding = new Thickness(12),
                Margin = new Thickness(4),
                BorderThickness = new Thickness(1),
                BorderBrush = Brush.Parse("#405466"),
                CornerRadius = new CornerRadius(6),
                Child = stack
            };
            _dashboardCards.Add(new DashboardCard(container, label, value, status, detail));
            DashboardGrid.Children.Add(container);
        }
        // Without a capture the grid defaults to 6 columns, and any configured count is clamped to
        // 1..12.
        var columns = Math.Clamp(_dashboardCapture?.Configuration.ColumnCount ?? 6, 1, 12);
        // Distinct sorted row numbers compact sparse rows: rows 2, 5 and 9 become indices 0, 1 and
        // 2.
        var rows = values.Select(value => value.Definition.Row).Distinct().Order().ToArray();
        var placements = new List<(int Row, int Column, int ColumnSpan)>();
        var occupied = new HashSet<(int Row, int Column)>();
        foreach (var value in values)
        {
            var rowIndex = Array.IndexOf(rows, value.Definition.Row);
            var column = Math.Clamp(value.Definition.Column, 0, columns - 1);
            // The span is clamped to stop at the last column; with 6 columns, column 4 and span 5
            // give span 2.
            var span = Math.Clamp(value.Definition.ColumnSpan, 1, columns - column);
            while (Enumerable.Range(column, span).Any(cell => occupied.Contains((rowIndex, cell)))) rowIndex++;
            foreach (var cell in Enumerable.Range(column, span)) occupied.Add((rowIndex, cell));
            placements.Add((rowIndex, column, span));
        }
        // The rendered row count is the highest placed row plus one, or zero when there are no
        // metrics.
        var renderedRows = placements.Count == 0 ? 0 : placements.Max(item => item.Row) + 1;
        // Definitions are replaced only when their count changes, so an unchanged layout keeps its
        // grid definitions.
        if (DashboardGrid.ColumnDefinitions.Count != columns)
            DashboardGrid.ColumnDefinitions = new ColumnDefinitions(string.Join(',', Enumerable.Repeat("*", columns)));
        if (DashboardGrid.RowDefinitions.Count != renderedRows)
            DashboardGrid.RowDefinitions = new RowDefinitions(string.Join(',', Enumerable.Repeat("Auto", renderedRows)));
        for (var index = 0; index < values.Count; index++)
        {
            var metric = values[index];
            var card = _dashboardCards[index];
            var definition = metric.Definition;
            card.Label.Text = definition.Label;
            // A metric that is not Available shows a dash. Spread shows its low and high bounds,
            // and the other kinds pick a unit suffix.
            card.Value.Text = metric.Status != MarketDashboardStatus.Available ? "—" : definition.MetricKind switch
            {
                DashboardIndicatorMetricKind.Spread => Number(metric.Low) + " / " + Number(metric.High) + " pp",
                DashboardIndicatorMetricKind.Rate => Number(metric.Value) + " pp/min",
                DashboardIndicatorMetricKind.Participation => Number(metric.Value) + "%",
                _ => Number(metric.Value) + " pp"
            };
            // The status line adds the as-of time only when present, and a source-versus-benchmark
            // line only when the source key is non-empty.
            card.Status.Text = $"{metric.Status}{(metric.AsOfUtc is { } age ? $" · {age:HH:mm:ss} UTC" : "")}{(metric.SourceKey.Length > 0 ? "\n" + metric.SourceKey + " vs " + metric.BenchmarkKey : "")}";
            // Anchor metrics also show eligible over candidate counts. The anchor id is trimmed
            // and lower-cased before matching, and unknown ids fall back to "stocks".
            if (definition.MetricKind is DashboardIndicatorMetricKind.AnchorChange or DashboardIndicatorMetricKind.AnchorBreadth)
                card.Status.Text += $"\n{metric.EligibleCount}/{metric.CandidateCount} eligible · " + (definition.AnchorId.Trim().ToLowerInvariant() switch
                {
                    "sbf-fce-0900" => "non-USD stocks",
                    "usd-ym-1530" => "USD stocks",
                    _ => "stocks"
                });
            card.Detail.Text = metric.Detail;
            // placements was filled in the same order as values, so index gives this card's cell.
            var placement = placements[index];
            Grid.SetColumn(card.Container, placement.Column);
            Grid.SetColumnSpan(card.Container, placement.ColumnSpan);
            Grid.SetRow(card.Container, placement.Row);
        }
    }
    /// <summary>
    /// Needs a current projection, a loaded dashboard model and a capture. The returned copy gets
    /// its own indicator list, so later layout edits do not change what is exported.
    /// </summary>
    public MarketDashboardExport CaptureDashboardExport()
    {
        RequireCurrentProjection();
        if (!DashboardModelReady)
            throw new InvalidOperationException("Wait for the current workspace dashboard configuration to finish loading.");
        var capture = _dashboardCapture ?? throw new InvalidOperationException(
            "Open the dashboard tab and wait for its analysis to finish.");
        return capture with { Configuration = capture.Configuration with
            { Indicators = capture.Configuration.Indicators.ToList() } };
    }
    private async void ExportDashboard(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RunAction(async () =>
    {
        // The capture is taken before the file picker opens, so a projection that is not ready
        // fails before any dialog appears.
        var capture = CaptureDashboardExport();
        var json = JsonSerializer.Serialize(capture, new JsonSerializerOptions { WriteIndented = true });
        var provider = TopLevel.GetTopLevel(this)?.StorageProvider;
        // Without a top-level storage provider the export ends quietly.
        if (provider is null) return;
        var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
        { Title = "Export dashboard snapshot", SuggestedFileName = "dornera-market-dashboard.json", DefaultExtension = "json" });
        if (file is null) return;
        // A picked file without a local path is rejected instead of written.
        await PublishDashboardJsonAsync(file.TryGetLocalPath() ?? throw new IOException("Choose a local destination."), json);
        StatusLabel.Text = $"Exported {capture.Result.Metrics.Count} dashboard metrics at {capture.Result.PositionUtc:HH:mm:ss} UTC with configuration and availability.";
    });
    /// <summary>Publishes a dashboard JSON snapshot.</summary>
    public Task PublishDashboardJsonAsync(string path, string json, CancellationToken token = default)
    {
        // The extension check ignores case, so ".JSON" is accepted.
        if (!Path.GetExtension(path).Equals(".json", StringComparison.OrdinalIgnoreCase))
            throw new IOException("Choose a .json destination for the dashboard.");
        // With a custom publisher the JSON is deserialized and written again to the given stream
        // using default serializer options. Otherwise the text is written through
        // AtomicFileExport.
        return DashboardExportPublisher is { } publisher
            ? publisher(path, async (stream, token) =>
                await JsonSerializer.SerializeAsync(stream, JsonSerializer.Deserialize<MarketDashboardExport>(json), cancellationToken: token), token)
            : AtomicFileExport.PublishAsync(path, async (destination, token) =>
                await File.WriteAllTextAsync(destination, json, token), [], true, token);
    }
    /// <summary>
    /// Returns a source that is already completed; continuations on it run asynchronously.
    /// </summary>
    private static TaskCompletionSource CompletedSignal()
    {
        var source = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        source.SetResult();
        return source;
    }
    /// <summary>
    /// Any InvalidateProjection bumps _projectionGeneration, so this stays false until a build of
    /// the new generation is published.
    /// </summary>
    public bool IsProjectionReady => !_projectionStopped &&
        _projectionActive && _snapshot is not null &&
        _publishedGeneration == _projectionGeneration && _projectionError is null;
    /// <summary>
    /// Waits until the processing loop goes idle, then throws if the result is stale, failed or
    /// paused.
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
        // Stopping is final here: once stopped, activation calls do nothing.
        if (_projectionStopped || _projectionActive == active) return;
        _projectionActive = active;
        // Invalidating first makes any in-flight build stale before the view resumes or pauses.
        InvalidateProjection();
        if (active) Refresh();
        else ProjectionStatusLabel.Text = "Markets paused while this view is hidden.";
    }
    public void StopProjection()
    {
        Dispatcher.UIThread.VerifyAccess();
        _projectionStopped = true;
        _projectionActive = false;
        // Dropping the incoming states leaves Refresh with nothing to project.
        _incomingStates = null;
        InvalidateProjection();
    }
    private void InvalidateProjection()
    {
        // A bumped generation marks a running build stale, so its result is discarded when it
        // returns.
        _projectionGeneration++;
        _pendingProjection = null;
        _projectionCancellation?.Cancel();
        SetProjectionControls();
    }
    private void RequireCurrentProjection()
    {
        // The error is checked first so callers see the failure and its inner exception rather
        // than the generic not-ready message.
        if (_projectionError is { } error)
            throw new InvalidOperationException(
                "Market analysis failed. Refresh the view before exporting.", error);
        if (!IsProjectionReady)
            throw new InvalidOperationException(
                "Wait for the current market analysis to finish before exporting or editing.");
    }
    private void SetProjectionControls()
    {
        ProjectionStatusLabel.IsVisible = !IsProjectionReady;
        // A busy view counts as not ready for every control below.
        var ready = IsProjectionReady && !_busy;
        TableExportButton.IsEnabled = ready;
        DailyExportButton.IsEnabled = ready && _selectedDaily is not null;
        WeekInstrumentInput.IsEnabled = Base100InstrumentInput.IsEnabled = DailyInstrumentInput.IsEnabled = ready;
        // With no Base100 selection the comparison is null, so the button stays disabled.
        Base100ExportButton.IsEnabled = ready && _selectedBase100?.Points.Count > 0;
        UpdateBase100Buttons();
        ShowDailyButton.IsEnabled = ShowWeekButton.IsEnabled = OpenInstrumentButton.IsEnabled =
            ready && RowsList.SelectedItem is not null;
        DashboardExportButton.IsEnabled = ready && DashboardModelReady && _dashboardCapture is not null;
        ClassificationActions.IsEnabled = FetchButton.IsEnabled = DailyBenchmarkSave.IsEnabled =
            ready && !_configurationChanging;
        IntradayBenchmarkEditor.IsEnabled = ready && !_configurationChanging && IntradayBenchmarkInput.ItemCount > 0;
        DashboardEditButton.IsEnabled = DashboardLoadButton.IsEnabled = DashboardSaveButton.IsEnabled =
            ready && DashboardModelReady;
    }
    private void Refresh()
    {
        Dispatcher.UIThread.VerifyAccess();
        // _refreshing blocks re-entry while selections are synchronised from code.
        if (_refreshing || !_ready || _projectionStopped) return;
        InvalidateProjection();
        // The old projection is invalidated even when inactive or without states, so readiness
        // drops right away.
        if (!_projectionActive || _incomingStates is null) return;
        _projectionError = null;
        // Empty inputs fall back to market "All", sort "Change", 0.1 spread, zero volume and a 30
        // second quote age.
        var options = new MarketScanOptions()
        {
            Market = MarketInput.SelectedItem as string ?? "All",
            Search = SearchInput.Text ?? "",
            Industry = _industry,
            Activity = _activity,
            SortBy = SortInput.SelectedItem as string ?? "Change",
            Descending = DescendingInput.IsChecked == true,
            ShortCandidates = DirectionInput.SelectedIndex == 1,
            MaximumSpreadPercent = SpreadInput.Value ?? 0.1m,
            MinimumVolumePerMinute = VolumeInput.Value ?? 0,
            MaximumQuoteAge = TimeSpan.FromSeconds((double)(AgeInput.Value ?? 30))
        };
        // A dashboard request is included only on the dashboard tab with a loaded model, and the
        // indicator list is copied so the background build cannot see UI edits.
        var dashboard = DashboardTab.IsSelected && DashboardModelReady && _dashboardLayout is { } layout
            ? layout with { Indicators = layout.Indicators.ToList() }
            : null;
        // The pending slot holds only the newest request, so a burst of refreshes collapses into
        // one build.
        _pendingProjection = new ProjectionWork(_projectionGeneration,
            new MarketViewProjectionRequest(_incomingStates, _incomingNow, options,
                EligibleInput.IsChecked == true,
                (RowsList.SelectedItem as MarketRowPresentation)?.Row.InstrumentKey, dashboard), _dashboardTemplate);
        ProjectionStatusLabel.Text = $"Updating analysis for {_incomingNow:yyyy-MM-dd HH:mm:ss} UTC…";
        // A running loop picks up this request after its current build, whose stale result it will
        // drop.
        if (_projecting) return;
        // Each loop run gets a fresh idle signal, so WaitForProjectionAsync waits for this run.
        _projectionIdle = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        _projecting = true;
        _ = ProcessProjectionsAsync();
    }
    private async Task ProcessProjectionsAsync()
    {
        try
        {
            while (_projectionActive && !_projectionStopped && _pendingProjection is { } work)
            {
                _pendingProjection = null;
                using var cancellation = new CancellationTokenSource();
                _projectionCancellation = cancellation;
                try
                {
                    // Build runs on the thread pool. Because the loop started on the UI thread,
                    // the code after the await resumes there and can touch controls.
                    var result = await Task.Run(() => _projection.Build(work.Input, cancellation.Token), cancellation.Token);
                    // Stale or paused work is skipped, and the finally block still clears the
                    // cancellation reference.
                    if (work.Generation != _projectionGeneration || !_projectionActive || _projectionStopped) continue;
                    _states = work.Input.States;
                    _now = work.Input.PositionUtc;
                    _selectedDaily = result.Daily;
                    _selectedDailyKey = result.SelectedKey;
                    _selectedBase100 = result.Base100;
                    _dashboardCapture = result.Dashboard is null ? null : new MarketDashboardExport(
                        1, BuildIdentity.Version, work.Template, work.Input.Dashboard!, result.Dashboard);
                    ApplyProjection(result);
                    // The generation is published only after ApplyProjection, so readiness turns
                    // true once the view shows the new result.
                    _publishedGeneration = work.Generation;
                    SetProjectionControls();
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested) { }
                catch (Exception exception)
                {
                    // Failures from stale work are ignored. A current failure is stored and keeps
                    // IsProjectionReady false until the next Refresh clears it.
                    if (work.Generation != _projectionGeneration || _projectionStopped) continue;
                    _projectionError = exception;
                    ProjectionStatusLabel.Text = "Market analysis unavailable: " + exception.Message;
                    SetProjectionControls();
                }
                finally { _projectionCancellation = null; }
            }
        }
        finally
        {
            // Reset even on an unexpected exception, so a later Refresh can start a new loop and
            // waiters are released.
            _projecting = false;
            _projectionIdle.TrySetResult();
        }
    }
    public event Action<string>? InstrumentRequested;
    public void ConfigureInstrumentNavigation(Action<string> navigate)
    {
        // Each call adds another handler, so one request can reach several navigators.
        InstrumentRequested += navigate;
        OpenInstrumentButton.IsVisible = true;
    }
    private void OpenMarketInstrument(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (!_busy && IsProjectionReady && RowsList.SelectedItem is MarketRowPresentation row)
            InstrumentRequested?.Invoke(row.Row.InstrumentKey);
    }
    private void ShowWeek(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        AnalysisTabs.SelectedItem = WeekTab;
    }
    private void DailyInstrumentSelected(object? sender, SelectionChangedEventArgs e)
    {
        // Ignored while _refreshing so that synchronising the combo boxes from code does not feed
        // back into RowsList.
        if (_ready && !_refreshing && sender is ComboBox box && box.SelectedItem is MarketRowPresentation row)
            RowsList.SelectedItem = row;
    }
    private void SynchronizeDailySelection()
    {
        // The previous flag is restored instead of being cleared, so a call made during an outer
        // refresh keeps it set.
        var refreshing = _refreshing;
        _refreshing = true;
        try { DailyInstrumentInput.SelectedItem = WeekInstrumentInput.SelectedItem = Base100InstrumentInput.SelectedItem = RowsList.SelectedItem; }
        finally { _refreshing = refreshing; }
    }
    private void ClearDailyViews(string message)
    {
        DailyList.ItemsSource = null;
        GapLabel.Text = OpeningGapLabel.Text = GapSummaryLabel.Text = OpeningGapSummaryLabel.Text = "";
        DailySelectionLabel.Text = message;
        WeekSourceLabel.Text = message;
        WeekPeriodLabel.Text = "";
        WeekGrid.Children.Clear();
        // The Base100 view is cleared with the same message as the daily and week views.
        ClearBase100(message);
    }
    public WeekViewReadout CaptureWeekView()
    {
        RequireCurrentProjection();
        var row = (RowsList.SelectedItem as MarketRowPresentation)?.Row
            ?? throw new InvalidOperationException("Select an instrument first.");
        // The daily result must belong to the selected row; a build for an earlier selection is
        // rejected.
        if (_selectedDailyKey != row.InstrumentKey || _selectedDaily is null)
            throw new InvalidOperationException("Wait for the selected daily analysis to finish.");
        return WeekViewReadout.Create(_selectedDaily, row.State.Instrument);
    }
}
