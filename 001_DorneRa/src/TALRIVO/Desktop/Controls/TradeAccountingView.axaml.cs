/*
 * Drives a trade-accounting panel. It keeps the latest ledger snapshot and rebuilds an accounting
 * report on a worker thread when asked. The user can then narrow that report by currency, opening
 * strategy and closing day, and see totals, paged rows, a realized curve and dashboard cards, with
 * JSON or CSV export. SetLedger and assumption edits drop the report, Reconstruct builds it,
 * RenderAnalysisAsync fills the filter lists, and ApplySelectionAsync computes the filtered
 * selection and dashboard. Clearing cascades from ClearReport through ClearAnalysis and
 * ClearSelection down to ClearDashboard. Revision counters and captured identities let background
 * results that finish after an input change be discarded, and a busy flag keeps reconstruction and
 * export from overlapping.
 */
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
namespace TALRIVO.Desktop.Controls;

public partial class TradeAccountingView : UserControl
{
    /// <summary>
    /// A filter list entry whose Label is what the combo boxes display; a null Value is the "all"
    /// entry and applies no restriction.
    /// </summary>
    private sealed record FilterChoice(string? Value, string Label);
    /// <summary>
    /// Used only to read the opening-lots text: a JSON property the lot type does not map throws
    /// instead of being ignored, and timestamps must carry an explicit offset.
    /// </summary>
    private static readonly JsonSerializerOptions OpeningJson = new()
    {
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
        Converters = { new ExplicitOffsetDateTimeConverter() }
    };
    /// <summary>
    /// Filtered result of the current report; null whenever the filters, report or settings changed
    /// since the last successful ApplySelectionAsync.
    /// </summary>
    private TradeAccountingSelection? _selection;
    /// <summary>
    /// Latest snapshot from SetLedger; Reconstruct reads it only when the user asks, so it can be
    /// newer than the current report.
    /// </summary>
    private TALRIVO.Domain.TradingLedgerSnapshot _snapshot = new();
    /// <summary>
    /// Source, connection and account joined with '|'; a change resets the opening assumptions.
    /// </summary>
    private string _identity = "";
    /// <summary>
    /// Fingerprint of the snapshot's state, generation, last receive time, last journal sequence
    /// and collection counts; a change drops the report.
    /// </summary>
    private string _revision = "";
    /// <summary>
    /// Incremented by every ClearSelection; an ApplySelectionAsync run shows its result only if the
    /// value it captured is still current.
    /// </summary>
    private long _analysisRevision;
    /// <summary>
    /// Set while code changes the filter controls itself, so FiltersChanged ignores the events that
    /// causes.
    /// </summary>
    private bool _updatingFilters;

    public TradeAccountingView()
    {
        // Named controls exist only after InitializeComponent, so the filter wiring has to follow
        // it.
        InitializeComponent();
        ConfigureFilters();
        AnalysisTabs.SelectedItem = ReconstructionSetupTab;
        // The operation label hides itself whenever its text becomes empty, so clearing the text
        // is enough to remove it.
        DashboardOperationLabel.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBlock.TextProperty)
                DashboardOperationLabel.IsVisible = !string.IsNullOrEmpty(DashboardOperationLabel.Text);
        };
        // Report status is mirrored onto the dashboard only while no report exists; once a report
        // is assigned the dashboard keeps its own message.
        ReportStatus.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBlock.TextProperty && _report is null)
                DashboardOperationLabel.Text = ReportStatus.Text;
        };
        // Analysis messages reach the dashboard only while there is no selection, such as the
        // filters-changed notice or an error from ApplySelectionAsync.
        AnalysisStatus.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBlock.TextProperty && _selection is null)
                DashboardOperationLabel.Text = AnalysisStatus.Text;
        };
        // Any change to an accounting assumption drops the report, including the resets SetLedger
        // makes when the ledger identity changes.
        FlatInput.IsCheckedChanged += (_, _) => SettingsChanged();
        foreach (var input in new[] { BrokerZoneInput, ReportingZoneInput, OpeningLotsInput })
            input.PropertyChanged += (_, e) => { if (e.Property == TextBox.TextProperty) SettingsChanged(); };
    }

    public TradeAccountingSelection? Selection => _selection;

    private void ConfigureFilters()
    {
        // Both combo boxes show FilterChoice.Label; their items are supplied later by
        // RenderAnalysisAsync.
        CurrencyInput.DisplayMemberBinding = StrategyInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        CurrencyInput.SelectionChanged += (_, _) => FiltersChanged();
        StrategyInput.SelectionChanged += (_, _) => FiltersChanged();
        // Only SelectedDate changes count; other property notifications from the date pickers are
        // ignored.
        FromDayInput.PropertyChanged += (_, e) => { if (e.Property == DatePicker.SelectedDateProperty) FiltersChanged(); };
        ThroughDayInput.PropertyChanged += (_, e) => { if (e.Property == DatePicker.SelectedDateProperty) FiltersChanged(); };
    }

    /// <summary>
    /// A user filter edit drops the current selection but does not recompute; recalculation waits
    /// for Apply.
    /// </summary>
    private void FiltersChanged()
    {
        if (_updatingFilters)
            return;
        ClearSelection();
        AnalysisStatus.Text = "Filters changed. Apply to recalculate the selected realized lots.";
    }

    /// <summary>
    /// Rebuilds both filter lists from the report, keeps the user's earlier choice where its value
    /// still exists, enables the filters, lists the report issues and then computes the first
    /// selection.
    /// </summary>
    private async Task RenderAnalysisAsync(TradeAccountingReport report)
    {
        // Replacing ItemsSource and SelectedItem raises selection events; the flag keeps them from
        // clearing the selection during the rebuild.
        _updatingFilters = true;
        // The earlier choices are read before ItemsSource is replaced so they can be restored by
        // value.
        var currency = (CurrencyInput.SelectedItem as FilterChoice)?.Value;
        var strategy = (StrategyInput.SelectedItem as FilterChoice)?.Value;
        // The "all" entry comes first, then distinct values from closed and open lots in ordinal
        // order; closed lots in EUR and USD plus an open USD lot give All, EUR, USD.
        var currencies = new[] { new FilterChoice(null, "All currencies") }.Concat(report.ClosedLots
            .Select(lot => lot.Currency).Concat(report.OpenLots.Select(lot => lot.Currency))
            .Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).Select(value => new FilterChoice(value, value))).ToArray();
        var strategies = new[] { new FilterChoice(null, "All opening strategies") }.Concat(report.ClosedLots
            .Select(lot => lot.OpeningStrategy).Concat(report.OpenLots.Select(lot => lot.Strategy))
            .Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).Select(value => new FilterChoice(value, value))).ToArray();
        CurrencyInput.ItemsSource = currencies;
        // An earlier value that no longer occurs falls back to the "all" entry at index 0.
        CurrencyInput.SelectedItem = currencies.FirstOrDefault(item => item.Value == currency) ?? currencies[0];
        // With "all" chosen and just one real currency (array length 2), that currency is selected
        // so the realized curve can be drawn at once.
        if (currency is null && currencies.Length == 2) CurrencyInput.SelectedItem = currencies[1];
        StrategyInput.ItemsSource = strategies;
        StrategyInput.SelectedItem = strategies.FirstOrDefault(item => item.Value == strategy) ?? strategies[0];
        FilterZoneLabel.Text = $"Closing dates · {report.Configuration.ReportingTimeZoneId} · strategy attributed to the opening lot";
        _updatingFilters = false;
        ReportFilters.IsEnabled = true;
        // Issues belong to the whole report and ignore the filters, so they are filled here rather
        // than in ApplySelectionAsync.
        IssuesRows.SetRows(report.Issues.Count, i => { var issue = report.Issues[i]; return $"{issue.InstrumentKey} · {issue.ExecutionId} · {issue.Message}"; }, false);
        await ApplySelectionAsync();
    }
    private async void ApplyFilters(object? sender, RoutedEventArgs e) => await ApplySelectionAsync();
    private async void ResetFilters(object? sender, RoutedEventArgs e)
    {
        // Resetting four controls would otherwise clear the selection four times; a single
        // recalculation follows instead.
        _updatingFilters = true;
        ThroughDayInput.SelectedDate = FromDayInput.SelectedDate = null;
        CurrencyInput.SelectedIndex = StrategyInput.SelectedIndex = 0;
        _updatingFilters = false;
        await ApplySelectionAsync();
    }

    /// <summary>
    /// Builds the filtered selection and its dashboard on a worker thread from the current report
    /// and filter controls, then fills every result view.
    /// </summary>
    private async Task ApplySelectionAsync()
    {
        // Clearing first bumps _analysisRevision, which makes any earlier run still in flight
        // discard its result.
        ClearSelection();
        if (_report is not { } report) return;
        var revision = _analysisRevision;
        try
        {
            var currency = (CurrencyInput.SelectedItem as FilterChoice)?.Value;
            var strategy = (StrategyInput.SelectedItem as FilterChoice)?.Value;
            // Each picker yields a calendar day taken from the DateTimeOffset's own clock time; an
            // empty picker leaves that end of the range open.
            var filter = new TradeAccountingFilter(currency, strategy,
                FromDayInput.SelectedDate is { } from ? DateOnly.FromDateTime(from.DateTime) : null,
                ThroughDayInput.SelectedDate is { } through ? DateOnly.FromDateTime(through.DateTime) : null);
            // The selection and its dashboard projection are both computed off the UI thread; only
            // the code after the await touches controls.
            var (selected, dashboard) = await Task.Run(() =>
            {
                var result = TradeAccountingSelection.Build(report, filter);
                return (result, TradeDashboardReadout.Project(result));
            });
            // A newer ClearSelection, or a reconstruction that replaced the report, makes this
            // result stale, so it is dropped without a message.
            if (revision != _analysisRevision || !ReferenceEquals(report, _report)) return;
            _selection = selected;
            SelectedCsvExportButton.IsEnabled = true;
            DashboardOperationLabel.Text = "";
            RenderDashboard(dashboard);
            // Lots with a null NetProfit are counted as unknown, giving text such as 12/40
            // selected with 3 unknown net results.
            AnalysisStatus.Text = $"{selected.ClosedLots.Count}/{report.ClosedLots.Count} matched lots selected · {selected.ClosedLots.Count(lot => !lot.NetProfit.HasValue)} unknown net results · source {report.InputSha256}";
            TotalsRows.SetRows(selected.Totals.Count, i => Aggregate(selected.Totals[i]), false);
            DailyRows.SetRows(selected.Daily.Count, i => $"{selected.Daily[i].Day:yyyy-MM-dd} · {Aggregate(selected.Daily[i])}",
                false);
            StrategiesRows.SetRows(selected.Strategies.Count, i => $"{selected.Strategies[i].Strategy} · {Aggregate(selected.Strategies[i])}",
                false);
            LotsRows.SetRows(selected.ClosedLots.Count, i => FormatLot(selected.ClosedLots[i]), false);
            OpenLotsRows.SetRows(selected.RemainingLots.Count, i => { var lot = selected.RemainingLots[i]; return $"{lot.Symbol} · {lot.SignedQuantity} × {lot.Price} {lot.Currency} · unallocated fees {F(lot.RemainingFees)} · {lot.Strategy} · {lot.ExecutionId}"; }, false);
            CurveRows.SetRows(selected.Curve.Count, i => { var point = selected.Curve[i]; return $"{point.TimeUtc:yyyy-MM-dd HH:mm:ss.fffffff} UTC · cumulative net {F(point.CumulativeNet)} · drawdown {F(point.Drawdown)} {point.Currency}"; }, false);
            // The curve is drawn only when one currency is chosen; with all currencies the chart
            // gets an empty list so different currencies are never plotted together.
            IReadOnlyList<RealizedTradePoint> chart = filter.Currency is null ? Array.Empty<RealizedTradePoint>() : selected.Curve;
            RealizedChart.SetPoints(chart);
            // Maximum drawdown shows as unknown when any point lacks a drawdown, instead of taking
            // the maximum of the known ones.
            CurveLabel.Text = filter.Currency is null ? "Choose one currency to draw its realized-only curve. Currencies are never combined."
                : chart.Count == 0 ? "No matched closes in this selection."
                : $"{chart[0].TimeUtc:yyyy-MM-dd HH:mm:ss} → {chart[^1].TimeUtc:yyyy-MM-dd HH:mm:ss} UTC · {filter.Currency}\n" +
                  $"Final cumulative net {F(chart[^1].CumulativeNet)} · maximum drawdown {(chart.Any(point => !point.Drawdown.HasValue) ? "unknown" : F(chart.Max(point => point.Drawdown)))} · {chart.Count} closing timestamps\n" +
                  "Starts from zero for the selected closes. Pixel-column envelopes preserve extrema; unknown results break the line. Exact observations are paged below.";
        }
        catch (Exception formatException)
        {
            // An error from a superseded run is not shown, so it cannot overwrite a newer status.
            if (revision == _analysisRevision)
                AnalysisStatus.Text = formatException.Message;
        }
    }

    /// <summary>
    /// Invalidates any running selection and empties every selection view, the chart and the
    /// dashboard; the report and its issues stay.
    /// </summary>
    private void ClearSelection()
    {
        _analysisRevision++;
        _selection = null;
        SelectedCsvExportButton.IsEnabled = false;
        ClearDashboard();
        foreach (var rows in new[] { TotalsRows, DailyRows, StrategiesRows, LotsRows, OpenLotsRows, CurveRows })
            rows.SetRows(0, _ => "", false);
        RealizedChart.SetPoints(Array.Empty<RealizedTradePoint>());
        CurveLabel.Text = "";
        AnalysisStatus.Text = "";
    }

    /// <summary>
    /// Also disables the filters and clears the issue list, which belong to the report rather than
    /// to one selection.
    /// </summary>
    private void ClearAnalysis()
    {
        ClearSelection();
        ReportFilters.IsEnabled = false;
        IssuesRows.SetRows(0, _ => "", false);
    }

    /// <summary>
    /// Three-line lot text: quantity and prices with gross and net, then open and close times in
    /// UTC with holding seconds, then execution ids and strategies.
    /// </summary>
    private static string FormatLot(AccountedTradeLot lot) =>
        $"{lot.Symbol} · {lot.SignedQuantity} × {lot.EntryPrice} → {lot.ExitPrice} · gross {F(lot.GrossProfit)} / net {F(lot.NetProfit)} {lot.Currency}" +
        $"\n{lot.OpenedAtUtc:yyyy-MM-dd HH:mm:ss} → {lot.ClosedAtUtc:yyyy-MM-dd HH:mm:ss} UTC · {lot.HoldingTime.TotalSeconds:N0}s" +
        $"\n{lot.OpeningExecutionId} → {lot.ClosingExecutionId} · {lot.OpeningStrategy} / {lot.ClosingStrategy}";
    /// <summary>
    /// Last completed reconstruction; null while none exists or after any ledger or assumption
    /// change.
    /// </summary>
    private TradeAccountingReport? _report;
    /// <summary>
    /// True during a reconstruction or an export; stops either from starting again.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Incremented on each assumption edit so that a reconstruction started under older settings is
    /// discarded.
    /// </summary>
    private long _settingsRevision;
    private TradeDashboardReadout? _dashboard;
    private int _globalPage;
    private int _strategyPage;
    /// <summary>
    /// Cards per page for both the global and the strategy card lists.
    /// </summary>
    private const int CardsPerPage = 6;
    /// <summary>
    /// Returns null while a reconstruction or export runs.
    /// </summary>
    public TradeAccountingReport? CurrentReport => _busy ? null : _report;

    /// <summary>
    /// Each assumption edit bumps the settings revision and drops the report, so an export can only
    /// use a report built from the assumptions on screen.
    /// </summary>
    private void SettingsChanged()
    {
        _settingsRevision++;
        ClearReport();
        ReportStatus.Text = "Assumptions changed. Reconstruct before exporting.";
    }

    /// <summary>
    /// Stores a new ledger snapshot without reconstructing; the report is dropped when the source
    /// or its observed content differs from the previous call.
    /// </summary>
    public void SetLedger(TALRIVO.Domain.TradingLedgerSnapshot snapshot, string? sourceIdentity = null)
    {
        // A null sourceIdentity adds nothing, so that key begins with the separator.
        var identity = sourceIdentity + "|" + snapshot.Connection + "|" + snapshot.Account;
        var revision = $"{snapshot.State}|{snapshot.Generation}|{snapshot.LastReceivedAtUtc:O}|{snapshot.Journal.LastOrDefault()?.Sequence}|{snapshot.Executions.Count}|{snapshot.Intents.Count}|{snapshot.Liquidations.Count}|{snapshot.Protections.Count}";
        var identityChanged = identity != _identity;
        // A different source or account resets the inputs to not-flat and an empty opening list,
        // which also clears the report through the input change handlers.
        if (identity != _identity) { FlatInput.IsChecked = false; OpeningLotsInput.Text = "[]"; _identity = identity; }
        // The same identity with a new generation, journal position or count still drops the
        // report, so it never describes an older observation.
        if (revision != _revision || identityChanged) { _revision = revision; ClearReport(); ReportStatus.Text = "Observed ledger changed. Reconstruct to use the current replay position or broker observations."; }
        // Stored unconditionally; a running Reconstruct keeps the snapshot it captured and is
        // discarded by its revision check.
        _snapshot = snapshot;
    }

    /// <summary>
    /// Builds the report from the stored snapshot and the entered assumptions, then renders filters
    /// and selection; any failure clears the report and shows its message.
    /// </summary>
    private async void Reconstruct(object? sender, RoutedEventArgs e)
    {
        if (_busy)
            return;
        try
        {
            _busy = true;
            ClearReport();
            // Read on the UI thread before the worker starts; invalid JSON, unknown properties,
            // dates without an offset or a literal null all throw into the catch below.
            var configuration = new TALRIVO.Domain.TradeAccountingConfiguration
            {
                AssumeFlatBeforeFirstExecution = FlatInput.IsChecked == true,
                UnzonedBrokerTimeZoneId = string.IsNullOrWhiteSpace(BrokerZoneInput.Text) ? null : BrokerZoneInput.Text.Trim(),
                ReportingTimeZoneId = ReportingZoneInput.Text?.Trim() ?? "",
                OpeningLots = JsonSerializer.Deserialize<TALRIVO.Domain.TradeOpeningLot[]>(OpeningLotsInput.Text ?? "[]", OpeningJson)
                    ?? throw new ArgumentException("Opening inventory cannot be null.")
            };
            // Captured before the await so the worker builds from one fixed snapshot and the state
            // can be compared once it returns.
            var snapshot = _snapshot;
            var revision = _revision;
            var identity = _identity;
            var settings = _settingsRevision;
            var report = await System.Threading.Tasks.Task.Run(() =>
                TALRIVO.Application.Services.TradeAccounting.Build(snapshot, configuration, BuildIdentity.Version));
            // A ledger, identity or assumption change during the build means the report no longer
            // matches the screen, so it is not applied.
            if (revision != _revision || identity != _identity || settings != _settingsRevision)
            {
                ReportStatus.Text = "Ledger changed during reconstruction. Reconstruct again at the desired observation.";
                return;
            }
            // Assigned before ReportStatus is written, so the status handler no longer copies the
            // status onto the dashboard label.
            _report = report;
            JsonExportButton.IsEnabled = CsvExportButton.IsEnabled = true;
            var observationTime = report.ObservedThroughUtc is { } observed
                ? observed.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " UTC"
                : "unknown";
            DashboardObservationLabel.Text = $"{(string.IsNullOrWhiteSpace(report.Account) ? "Account unknown" : report.Account)} · {(string.IsNullOrWhiteSpace(report.Connection) ? "Connection unknown" : report.Connection)} · {report.SourceState} · observed through {observationTime}\n{report.EffectiveExecutions} executions · {report.SupersededExecutions} superseded revisions · {report.Issues.Count} issues · dates {report.Configuration.ReportingTimeZoneId} · opening: {(report.Configuration.AssumeFlatBeforeFirstExecution ? "assumed flat except supplied lots" : "supplied lots only; other opening inventory unknown")}";
            DashboardOperationLabel.Text = "";
            ReportStatus.Text = $"{report.Method} · source {report.SourceState} · {report.EffectiveExecutions} effective executions · {report.SupersededExecutions} superseded revisions" +
                                $"\n{report.ClosedLots.Count} matched lots · {report.OpenLots.Count} remaining lots · {report.Issues.Count} issues" +
                                $"\nObserved through {report.ObservedThroughUtc:yyyy-MM-dd HH:mm:ss} UTC · input {report.InputSha256}";
            AssumptionsExpander.IsExpanded = false;
            await RenderAnalysisAsync(report);
            // Switches to results only if no newer reconstruction replaced the report, the
            // selection succeeded and the user is still on the setup tab.
            if (ReferenceEquals(_report, report) && _selection is not null && ReferenceEquals(AnalysisTabs.SelectedItem, ReconstructionSetupTab))
                AnalysisTabs.SelectedItem = ResultsDashboardTab;
        }
        catch (Exception ex)
        {
            // State from a failed build or render is dropped so no export can use it.
            ClearReport();
            ReportStatus.Text = ex.Message;
        }
        finally { _busy = false; }
    }

    private void ClearReport()
    {
        _report = null;
        JsonExportButton.IsEnabled = CsvExportButton.IsEnabled = false;
        DashboardObservationLabel.Text = "No applied reconstruction. Choose assumptions and reconstruct the current observation.";
        ClearAnalysis();
    }

    /// <summary>
    /// Optional replacement for the default file publisher, given the path, a writer callback and a
    /// token; when unset, AtomicFileExport is used.
    /// </summary>
    public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken, Task>? ExportPublisher { get; set; }

    private async void ExportJson(object? sender, RoutedEventArgs e) => await Export(csv: false, selection: false);
    private async void ExportCsv(object? sender, RoutedEventArgs e) => await Export(csv: true, selection: false);
    private async void ExportSelectedCsv(object? sender, RoutedEventArgs e) => await Export(csv: true, selection: true);

    private async System.Threading.Tasks.Task Export(bool csv, bool selection)
    {
        // Does nothing while busy, without a report, outside a top-level window, or for a
        // selection export when no selection exists.
        if (_busy || CurrentReport is not { } report || TopLevel.GetTopLevel(this) is not { } top || (selection && _selection is null)) return;
        // The selected lots are captured before the dialog opens, so filter changes made meanwhile
        // do not alter the export.
        var selected = selection ? _selection!.ClosedLots : null;
        try
        {
            // Staying busy through the dialog and the write blocks Reconstruct and makes
            // CurrentReport return null.
            _busy = true;
            var destination = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = csv ? "Export matched FIFO lots" : "Export complete trade reconstruction",
                SuggestedFileName = csv ? selection ? "dornera-selected-lots.csv" : "dornera-matched-lots.csv" : "dornera-trade-accounting.json",
                DefaultExtension = csv ? "csv" : "json"
            });
            // A cancelled dialog writes nothing and leaves the status unchanged.
            if (destination is null)
                return;
            // Only destinations with a local file path are accepted; others throw and the message
            // is shown in the status.
            await PublishReportAsync(destination.TryGetLocalPath() ?? throw new IOException("Choose a local export destination."), report, csv, selected);
            ReportStatus.Text = $"Exported the captured reconstruction{(selection ? $" selection ({selected!.Count} lots)" : "")}. Observation time and input fingerprint identify the source state.";
            DashboardOperationLabel.Text = ReportStatus.Text;
        }
        catch (Exception noReport) { ReportStatus.Text = DashboardOperationLabel.Text = noReport.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Writes the whole report as JSON, or its matched lots as CSV (only the given lots when a list
    /// is passed), to the path through the configured publisher.
    /// </summary>
    public Task PublishReportAsync(string path, TradeAccountingReport report, bool csv, IReadOnlyList<AccountedTradeLot>? selected = null, CancellationToken token = default)
    {
        // The extension must match the format ignoring case: "lots.CSV" passes for CSV, "lots.txt"
        // throws.
        if (!Path.GetExtension(path).Equals(csv ? ".csv" : ".json", StringComparison.OrdinalIgnoreCase))
            throw new IOException(csv ? "Choose a .csv destination." : "Choose a .json destination.");
        // The writer callback only streams into the stream it is handed, so the same logic serves
        // both publishers.
        Func<Stream, CancellationToken, Task> write = (output, cancellation) => !csv
            ? JsonSerializer.SerializeAsync(output, report, TradeAccountingExport.JsonOptions, cancellation)
            : TradeAccountingExport.WriteMatchedLotsCsvAsync(output, report, selected, cancellation);
        // On the default route the callback writes to the temporary path AtomicFileExport passes
        // in, and the file stream is disposed before the callback returns.
        return ExportPublisher is { } publish ? publish(path, write, token) : AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
        {
            await using var output = File.Create(temporary);
            await write(output, cancellation);
        }, Array.Empty<string>(), true, token);
    }

    // Serialize a decimal without exponents or grouping; null means absent/unknown.
    private static string F(decimal? value) => value?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) ?? "unknown";
    /// <summary>
    /// The win-rate denominator leaves out lots with unknown net: 10 matched, 2 unknown and 5
    /// winning shows 5/8.
    /// </summary>
    private static string Aggregate(TradeAccountingAggregate row) =>
        $"{row.Currency} · gross {F(row.GrossProfit)} · fees {F(row.Fees)} · net {F(row.NetProfit)}" +
        $"\nWinning matched lots {row.WinningLots}/{row.MatchedLots - row.UnknownNetLots} with known net ({F(row.WinningLotPercent)}%); {row.UnknownNetLots} unknown. Average holding {row.QuantityWeightedHoldingSeconds:N1}s, weighted by quantity.";

    /// <summary>
    /// New dashboard data always starts both card lists at their first page.
    /// </summary>
    private void RenderDashboard(TradeDashboardReadout dashboard)
    {
        _dashboard = dashboard;
        _globalPage = _strategyPage = 0;
        DashboardScopeLabel.Text = dashboard.Scope;
        DashboardEmptyLabel.IsVisible = dashboard.Global.Count == 0;
        RenderDashboardPages();
    }

    /// <summary>
    /// Shows the current page of each card list; with 14 cards, page 1 holds cards 7–12 and Next
    /// stays enabled because 12 &lt; 14.
    /// </summary>
    private void RenderDashboardPages()
    {
        var global = _dashboard?.Global ?? Array.Empty<TradeDashboardCard>();
        var strategies = _dashboard?.Strategies ?? Array.Empty<TradeDashboardCard>();
        DashboardGlobalCards.ItemsSource = global.Skip(_globalPage * CardsPerPage).Take(CardsPerPage).ToArray();
        DashboardStrategyCards.ItemsSource = strategies.Skip(_strategyPage * CardsPerPage).Take(CardsPerPage).ToArray();
        GlobalPageLabel.Text = PageLabel(_globalPage, global.Count);
        StrategyPageLabel.Text = PageLabel(_strategyPage, strategies.Count);
        GlobalPreviousButton.IsEnabled = _globalPage > 0;
        GlobalNextButton.IsEnabled = (_globalPage + 1) * CardsPerPage < global.Count;
        StrategyPreviousButton.IsEnabled = _strategyPage > 0;
        StrategyNextButton.IsEnabled = (_strategyPage + 1) * CardsPerPage < strategies.Count;
    }

    /// <summary>
    /// One-based range of the page, capped at the count; page 2 of 14 cards gives "13–14 of 14".
    /// </summary>
    private static string PageLabel(int page, int count) => count == 0 ? "No results"
        : $"{page * CardsPerPage + 1}–{Math.Min((page + 1) * CardsPerPage, count)} of {count}";

    private void GlobalPrevious(object? sender, RoutedEventArgs e) { if (_globalPage > 0) { _globalPage--; RenderDashboardPages(); } }
    /// <summary>
    /// The bound is checked again here rather than trusting IsEnabled, so a stale click cannot move
    /// past the last page.
    /// </summary>
    private void GlobalNext(object? sender, RoutedEventArgs e)
    { if ((_globalPage + 1) * CardsPerPage < (_dashboard?.Global.Count ?? 0)) { _globalPage++; RenderDashboardPages(); } }
    private void StrategyPrevious(object? sender, RoutedEventArgs e) { if (_strategyPage > 0) { _strategyPage--; RenderDashboardPages(); } }
    private void StrategyNext(object? sender, RoutedEventArgs e)
    { if ((_strategyPage + 1) * CardsPerPage < (_dashboard?.Strategies.Count ?? 0)) { _strategyPage++; RenderDashboardPages(); } }
    /// <summary>
    /// With no dashboard, the empty lists make RenderDashboardPages show "No results" and disable
    /// all page buttons.
    /// </summary>
    private void ClearDashboard()
    {
        _dashboard = null;
        _globalPage = _strategyPage = 0;
        DashboardScopeLabel.Text = "Apply a reconstruction and its filters to display results.";
        DashboardEmptyLabel.IsVisible = false;
        RenderDashboardPages();
    }
}

/// <summary>Accepts only explicit offsets; DateTimeOffset.Parse would synthesize the local offset.</summary>
internal sealed class ExplicitOffsetDateTimeConverter : JsonConverter<DateTimeOffset>
{
    /// <summary>
    /// A date-time string must end in Z or ±hh:mm before it is parsed, so a value without an offset
    /// is rejected rather than read as local time; the result is returned in UTC.
    /// </summary>
    public override DateTimeOffset Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
    {
        // A JSON null becomes empty text and so fails the pattern check below.
        var text = reader.GetString() ?? "";
        // The regex checks only the shape; TryParse must still succeed under invariant culture,
        // and either failure raises the same JsonException.
        if (!Regex.IsMatch(text, @"^\d{4}-\d{2}-\d{2}T.*(?:Z|[+-]\d{2}:\d{2})$") ||
            !DateTimeOffset.TryParse(text, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out var value))
            throw new JsonException("Opening dates need an explicit UTC offset.");
        return value.ToUniversalTime();
    }

    /// <summary>
    /// Values are written back normalized to UTC.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, DateTimeOffset value, JsonSerializerOptions options) =>
        writer.WriteStringValue(value.ToUniversalTime());
}
