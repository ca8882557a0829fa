using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using System.Text.Json;

namespace DorneRa.Desktop.Controls;

public partial class TradeAccountingView : UserControl
{
    TradeAccountingSelection? _selection; long _analysisRevision; bool _updatingFilters;
    TradingLedgerSnapshot _snapshot = new(); string _identity = ""; string _revision = "";
    TradeAccountingReport? _report; bool _busy; long _settingsRevision;

    public TradeAccountingSelection? Selection => _selection;

    void ConfigureFilters()
    {
        CurrencyInput.DisplayMemberBinding = StrategyInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        CurrencyInput.SelectionChanged += (_, _) => FiltersChanged();
        StrategyInput.SelectionChanged += (_, _) => FiltersChanged();
        FromDayInput.PropertyChanged += (_, e) => { if (e.Property == DatePicker.SelectedDateProperty) FiltersChanged(); };
        ThroughDayInput.PropertyChanged += (_, e) => { if (e.Property == DatePicker.SelectedDateProperty) FiltersChanged(); };
    }

    void FiltersChanged()
    {
        // Programmatic filter updates set _updatingFilters, so only user edits clear the selection
        // and ask for Apply.
        if (_updatingFilters) return;
        ClearSelection();
        DorneRa.Desktop.Localization.Loc.Bind(AnalysisStatus, TextBlock.TextProperty, "Trade_CS_Filters_changed_Apply_to_recalculate_the_selec_5ba3a8");
    }

    async Task RenderAnalysisAsync(TradeAccountingReport report)
    {
        var instruments = TradingReadModel.Instruments(report.Lots, _snapshot.Intents);
        // Strategies come from intents with a non-blank StrategyId, one per key; "all" is
        // prepended last so it ends up first, ahead of "none".
        var strategies = _snapshot.Intents.Where(i => !string.IsNullOrWhiteSpace(i.StrategyId))
            .Select(i => new FilterChoice(i.StrategyId, i.StrategyName ?? i.StrategyId)).DistinctBy(i => i.Key)
            .OrderBy(i => i.Label, StringComparer.CurrentCultureIgnoreCase)
            .Prepend(new FilterChoice("none", DorneRa.Desktop.Localization.Loc.Text("Trade_CS_No_strategy_attribution_5dbb84"))).Prepend(new FilterChoice("all", DorneRa.Desktop.Localization.Loc.Text("Trade_CS_All_strategies_cd1be0"))).ToArray();
        var currencies = report.Lots.Select(l => new FilterChoice(l.Currency, l.Currency)).DistinctBy(l => l.Key).OrderBy(l => l.Label, StringComparer.CurrentCultureIgnoreCase)
            .Prepend(new FilterChoice("all", DorneRa.Desktop.Localization.Loc.Text("Trade_CS_All_currencies_9db9ad"))).ToArray();
        // The previous choices are read before ItemsSource is replaced, so a currency or strategy
        // that still exists stays selected; otherwise the first entry, "all", is chosen.
        var selectedCurrency = CurrencyInput.SelectedItem is FilterChoice cv ? cv.Key : "all";
        var selectedStrategy = StrategyInput.SelectedItem is FilterChoice sv ? sv.Key : "all";
        // Resetting ItemsSource and SelectedItem raises SelectionChanged; the flag keeps
        // FiltersChanged from clearing the selection this method is about to build.
        _updatingFilters = true;
        try
        {
            CurrencyInput.ItemsSource = currencies;
            // currencies always holds at least the prepended "all" entry, so index 0 exists even
            // when the report has no lots.
            CurrencyInput.SelectedItem = currencies.FirstOrDefault(c => c.Key == selectedCurrency) ?? currencies[0];
            StrategyInput.ItemsSource = strategies;
            StrategyInput.SelectedItem = strategies.FirstOrDefault(s => s.Key == selectedStrategy) ?? strategies[0];
            ReportFilters.IsEnabled = true;
        }
        finally { _updatingFilters = false; }

        var filter = new TradeAnalysisFilter(CurrencyInput.SelectedItem is FilterChoice currency ? currency.Key : "all",
            StrategyInput.SelectedItem is FilterChoice strategy ? strategy.Key : "all", FromDayInput.SelectedDate, ThroughDayInput.SelectedDate);
        var dashboard = await Task.Run(() => TradingReadModel.Dashboard(report, _snapshot.Intents, filter));
        DashboardOperationLabel.Text = dashboard.Operation;
        RenderDashboard(dashboard);

        // Nulling _selection before the status text changes lets the AnalysisStatus handler mirror
        // the interim text into DashboardOperationLabel.
        _selection = null;
        _analysisRevision++;
        var revision = _analysisRevision;
        // The status reports at most 25 of the asset scopes; for example 40 scopes shows 25 of 40.
        AnalysisStatus.Text = dashboard.Assets.Count == 0
            ? dashboard.Operation
            : DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Dashboard_captured_0_of_1_asset_scopes_computing_them_5266dd", new object[]{Math.Min(25, dashboard.Assets.Count), dashboard.Assets.Count});

        var matched = report.Lots.Where(l => l.RealizedPnLKnown).ToArray();
        var unknown = report.Lots.Length - matched.Length;
        var totals = new[]
        {
            DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Real_P_L_9f22f6") + Aggregate(dashboard.Aggregate),
            DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Matched_0_unrealized_1_skipped_non_positive_quantity_p_a03fc0", new object[]{matched.Length, dashboard.DroppedExecutions}),
            DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Unrealized_outside_this_report_2_Unknown_economics_3_D_632f79", new object[]{report.UnmatchedQuantity, unknown, report.InvalidExecutionCount, report.MissingMarkPriceCount})
        };
        TotalsRows.SetRows(totals.Length, i => totals[i], false);
        DailyRows.SetRows(dashboard.Daily.Length, i =>
        {
            var row = dashboard.Daily[i];
            return DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_1_lots_2_3_wins_with_known_net_4_ca76b4", new object[]{row.Day, row.Aggregate.MatchedLots, Aggregate(row.Aggregate), row.Aggregate.WinningLots}) + DorneRa.Desktop.Localization.Loc.Format("Trade_CS_gross_5_6_fees_7_net_8_9_wr_c2d4d0", new object[]{F(row.Aggregate.GrossProfit), row.Aggregate.Currency, F(row.Aggregate.Fees), F(row.Aggregate.NetProfit), F(row.Aggregate.WinningLotPercent)});
        });
        StrategiesRows.SetRows(dashboard.Strategies.Count, i =>
        {
            var card = dashboard.Strategies[i];
            return card.Title + "    " + card.Subtitle + "    " + string.Join("    ", card.Metrics.Skip(1).Select(metric => metric.Label + ": " + metric.Value)) + (card.Empty ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_no_closed_lots_147f86") : "");
        });
        LotsRows.SetRows(report.Lots.Length, i => FormatLot(report.Lots[i]));
        OpenLotsRows.SetRows(report.OpenPositions.Length, i =>
        {
            var position = report.OpenPositions[i]; var state = report.MarkStates.FirstOrDefault(value => value.InstrumentKey == position.InstrumentKey);
            var instrument = instruments.FirstOrDefault(value => value.Key == position.InstrumentKey);
            return $"{instrument?.Label ?? position.InstrumentKey}    {position.SignedQuantity}    {Price(position.InstrumentKey, position.AverageCost)}    {Price(position.InstrumentKey, position.MarkPrice)}    {F(position.UnrealizedPnL)} {position.Currency}" +
                DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Basis_0_state_1_observed_2_price_timestamp_3_PriceNa_da31d5", new object[]{state?.BasisKind.ToString() ?? DorneRa.Desktop.Localization.Loc.Text("Trade_Basis_unknown"), state?.State.ToString() ?? ReconstructionState.NotApplicable.ToString(), state?.ObservedAtUtc?.ToString("yyyy-MM-dd HH:mm:ss UTC") ?? "—"});
        });

        var flexIssues = report.FlexSource?.Issues.Select(issue => issue.Kind + ": " + issue.Detail).ToArray() ?? [];
        // Issue rows are one flattened index over four lists in order: warnings, unmatched
        // reductions, account issues, then Flex issues. With 2, 1, 3 and 1 items, index 3 maps to
        // account issue 0 and index 6 to Flex issue 0.
        IssuesRows.SetRows(report.Warnings.Length + report.UnmatchedReductions.Length + report.Account.Issues.Length + flexIssues.Length,
            i => i < report.Warnings.Length ? report.Warnings[i].ToString() : i < report.Warnings.Length + report.UnmatchedReductions.Length ? report.UnmatchedReductions[i - report.Warnings.Length].ToString() : i < report.Warnings.Length + report.UnmatchedReductions.Length + report.Account.Issues.Length ? report.Account.Issues[i - report.Warnings.Length - report.UnmatchedReductions.Length].ToString() : flexIssues[i - report.Warnings.Length - report.UnmatchedReductions.Length - report.Account.Issues.Length], false);
        RealizedChart.SetPoints([], _report.AccountRegime);
        CurveLabel.Text = dashboard.Operation;
        CurveRows.SetRows(0, null, false);
        // Each table is set to one blank row while the selection is computed, so stale rows from a
        // previous report are not shown alongside the new dashboard.
        foreach (var r in new[] { TotalsRows, DailyRows, StrategiesRows, LotsRows, OpenLotsRows, CurveRows }) r.SetRows(1, _ => "", false);
        SelectedCsvExportButton.IsEnabled = false;

        var computed = await Task.Run(() => TradingReadModel.SelectDashboard(dashboard.Trades, new Domain.TradingReadModelLimits()));
        // Reconstruction or filter changes during the background selection bump _analysisRevision,
        // so a late result is discarded instead of replacing the newer selection.
        if (revision != _analysisRevision) return;
        SelectSelection(dashboard.Operation, report.CapturedAtUtc, computed.Value, null);
        AnalysisStatus.Text = DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Calculated_from_the_current_Observed_reconstruction_34ca4f");
    }

    async void ApplyFilters(object? sender, RoutedEventArgs e) => await ApplySelectionAsync();

    async void ResetFilters(object? sender, RoutedEventArgs e)
    {
        _updatingFilters = true;
        FromDayInput.SelectedDate = ThroughDayInput.SelectedDate = null;
        CurrencyInput.SelectedIndex = StrategyInput.SelectedIndex = 0;
        _updatingFilters = false;
        await ApplySelectionAsync();
    }

    async Task ApplySelectionAsync()
    {
        // Nothing runs while another operation holds _busy, before a report exists, or if either
        // filter box has no FilterChoice selected.
        if (_busy || _report is null || CurrencyInput.SelectedItem is not FilterChoice currency
            || StrategyInput.SelectedItem is not FilterChoice strategy) return;
        var filter = new TradeAnalysisFilter(currency.Key, strategy.Key, FromDayInput.SelectedDate, ThroughDayInput.SelectedDate);
        // An invalid filter, such as a bad date range, reports its message and leaves the current
        // dashboard in place.
        try { filter.Validate(); }
        catch (Exception ex) { AnalysisStatus.Text = ex.Message; return; }
        // The revision is taken before any await; the same value is compared after each background
        // step.
        var revision = _analysisRevision;
        _busy = true;
        CsvExportButton.IsEnabled = JsonExportButton.IsEnabled = SelectedCsvExportButton.IsEnabled = false;
        DorneRa.Desktop.Localization.Loc.Bind(AnalysisStatus, TextBlock.TextProperty, "Trade_CS_Updating_the_dashboard_shown_under_the_current_filte_5f13ee");
        try
        {
            // Fields are copied to locals so the background work and the later staleness checks
            // see the values captured at start, not ones replaced meanwhile.
            var identity = _identity; var snapshot = _snapshot; var report = _report;
            var dashboard = await Task.Run(() => TradingReadModel.Dashboard(report, snapshot.Intents, filter));
            // The awaited dashboard is dropped if a filter change, a new ledger identity or a new
            // report arrived meanwhile; each of those bumps the revision, changes the identity or
            // replaces the report reference, so a stale result never overwrites a newer view.
            if (revision != _analysisRevision || identity != _identity || !ReferenceEquals(report, _report)) return;
            RenderDashboard(dashboard);
            var (scope, version, trades) = (dashboard.Operation, report.CapturedAtUtc, dashboard.Trades);
            AnalysisStatus.Text = dashboard.Assets.Count == 0
                ? dashboard.Operation
                : DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Dashboard_updated_0_selection_1_of_2_scopes_comput_10f3a3", new object[]{filter.Describe(), Math.Min(25, dashboard.Assets.Count), dashboard.Assets.Count});
            var computed = await Task.Run(() => TradingReadModel.SelectDashboard(trades, new Domain.TradingReadModelLimits()));
            if (revision != _analysisRevision || identity != _identity || !ReferenceEquals(report, _report)) return;
            SelectSelection(scope, version, computed.Value, report.AccountRegime);
        }
        catch (Exception ex) { AnalysisStatus.Text = ex.Message; }
        finally { _busy = false; }
    }

    void ClearSelection()
    {
        // Bumping the revision here makes any in-flight RenderAnalysisAsync or ApplySelectionAsync
        // discard its result.
        _analysisRevision++; _selection = null; SelectedCsvExportButton.IsEnabled = false; ClearDashboard();
        foreach (var r in new[] { TotalsRows, DailyRows, StrategiesRows, LotsRows, OpenLotsRows, CurveRows })
            r.SetRows(0, _ => "", false);
        RealizedChart.SetPoints([]);
        CurveLabel.Text = AnalysisStatus.Text = "";
    }

    void ClearAnalysis()
    {
        // Clearing ItemsSource raises SelectionChanged; the flag keeps that from re-entering
        // FiltersChanged.
        ClearSelection(); _updatingFilters = true; CurrencyInput.ItemsSource = StrategyInput.ItemsSource = null; _updatingFilters = false;
        ReportFilters.IsEnabled = false; IssuesRows.SetRows(0, _ => "", false);
    }

    internal Func<string, Desktop.ViewModels.DeskPriceFormat>? PriceFormat { get; set; }
    internal void RefreshPriceDisplay()
    {
        if (_selection is null) return;
        LotsRows.Refresh(); OpenLotsRows.Refresh();
    }
    string Price(string key, decimal value) => (PriceFormat?.Invoke(key) ?? default).Format(value, "—");
    string FormatLot(AccountedTradeLot lot) => DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_1_2_3_gross_4_net_5_6_8fd210", new object[]{lot.Symbol, lot.SignedQuantity, Price(lot.InstrumentKey, lot.EntryPrice), Price(lot.InstrumentKey, lot.ExitPrice), F(lot.GrossProfit), F(lot.NetProfit), lot.Currency}) +
        DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_mm_ss_UT_d76ccf", new object[]{lot.OpenedAtUtc, lot.ClosedAtUtc, lot.HoldingTime.TotalSeconds, lot.OpeningExecutionId, lot.ClosingExecutionId, lot.OpeningStrategy, lot.ClosingStrategy});
    /// <summary>
    /// Callers get no report while an operation is running, so they never read one that is being
    /// replaced or exported.
    /// </summary>
    public TradeAccountingReport? CurrentReport => _busy ? null : _report;

    public TradeAccountingView()
    {
        // Filters are wired after InitializeComponent because the handlers attach to the named
        // controls it creates.
        InitializeComponent(true);
        TradingLocalization.Attach(this);
        ConfigureFilters();
        AnalysisTabs.SelectedItem = ReconstructionSetupTab;
        DashboardOperationLabel.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBlock.TextProperty)
                DashboardOperationLabel.IsVisible = !string.IsNullOrEmpty(DashboardOperationLabel.Text);
        };
        ReportStatus.PropertyChanged += (_, e) =>
        {
            // Until a report exists, the operation label follows the report status; afterwards it
            // follows analysis status while no selection is set.
            if (e.Property == TextBlock.TextProperty && _report is null)
                DashboardOperationLabel.Text = ReportStatus.Text;
        };
        AnalysisStatus.PropertyChanged += (_, e) =>
        {
            if (e.Property == TextBlock.TextProperty && _selection is null)
                DashboardOperationLabel.Text = AnalysisStatus.Text;
        };
        FlatInput.IsCheckedChanged += (_, _) => SettingsChanged();
        foreach (var box in new TextBox[] { BrokerZoneInput, ReportingZoneInput, OpeningLotsInput })
            box.PropertyChanged += (_, e) => { if (e.Property == TextBox.TextProperty) SettingsChanged(); };
    }

    /// <summary>
    /// Any assumption edit invalidates the report; the counter also cancels a reconstruction
    /// already in flight.
    /// </summary>
    void SettingsChanged() { _settingsRevision++; ClearReport(); DorneRa.Desktop.Localization.Loc.Bind(ReportStatus, TextBlock.TextProperty, "Trade_CS_Assumptions_changed_Reconstruct_before_exporti_18f70b"); }

    public void SetLedger(TradingLedgerSnapshot snapshot, string? sourceIdentity = null)
    {
        // Identity combines source, connection and account; revision combines the state,
        // generation, last receipt time, last journal sequence and collection counts, so any new
        // ledger data clears the report.
        var identity = $"{sourceIdentity}|{snapshot.Connection}|{snapshot.Account}";
        var revision = $"{snapshot.State}|{snapshot.Generation}|{snapshot.LastReceivedAtUtc:O}|{snapshot.Journal.LastOrDefault()?.Sequence}|{snapshot.Executions.Count}|{snapshot.Intents.Count}|{snapshot.Liquidations.Count}|{snapshot.Protections.Count}";
        var identityChanged = identity != _identity;
        // A different account or source resets the flat-start flag and opening lots to an empty
        // JSON array, so assumptions from one account are not reused for another. Those edits also
        // raise SettingsChanged.
        if (identityChanged) { FlatInput.IsChecked = false; OpeningLotsInput.Text = "[]"; _identity = identity; }
        if (revision != _revision || identityChanged)
        {
            _revision = revision;
            ClearReport();
            DorneRa.Desktop.Localization.Loc.Bind(ReportStatus, TextBlock.TextProperty, "Trade_CS_Observed_ledger_changed_Reconstruct_to_use_the_e7798a");
        }
        _snapshot = snapshot;
    }

    async void Reconstruct(object? sender, RoutedEventArgs e)
    {
        // The zone check and settings revision are captured before the first await; the revision
        // is compared after computing.
        if (_busy) return; var zoneIsOffset = TradingReadModel.KnownZones.Contains(BrokerZoneInput.Text ?? ""); var settingsRevision = _settingsRevision;
        (_busy, ReconstructButton.IsEnabled, CsvExportButton.IsEnabled, JsonExportButton.IsEnabled) = (true, false, false, false);
        try
        {
            // Blank opening-lot text means no opening lots; JSON that deserializes to null also
            // yields an empty list. Property names match case-insensitively.
            IReadOnlyList<OpeningLotInput> openingLots = string.IsNullOrWhiteSpace(OpeningLotsInput.Text) ? [] :
                JsonSerializer.Deserialize<OpeningLotInput[]>(OpeningLotsInput.Text, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) ?? [];
            var assumptions = new TradeEconomicAssumptions((BrokerZoneInput.Text ?? "").Trim(), FlatInput.IsChecked == true,
                (ReportingZoneInput.Text ?? "").Trim(), openingLots.ToArray());
            var snapshot = _snapshot;
            var report = await Task.Run(() => TradingReadModel.Compute(snapshot, assumptions));
            // Assumption edits bump _settingsRevision and a new ledger swaps _snapshot, so a
            // report computed from inputs that have since changed is thrown away and never becomes
            // _report.
            if (settingsRevision != _settingsRevision || !ReferenceEquals(snapshot, _snapshot)) return;
            _report = report;
            CsvExportButton.IsEnabled = JsonExportButton.IsEnabled = true;
            ReportStatus.Text = DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Reconstruction_ready_confidence_0_skipped_non_positive_quantity_2_26da11", new object[]{report.Confidence, report.DroppedExecutionCount}) + (!zoneIsOffset ? DorneRa.Desktop.Localization.Loc.Format("Trade_CST_openingdate_Zone_0_labels_are_not_DST_aware_fixed_offse_c53c04", [(object) (BrokerZoneInput.Text ?? "").Trim()]) : "") + (!assumptions.FlatPositionBasisKnown ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Flat_start_was_not_asserted_open_lots_are_necessary_but_n_84b9a9") : "");
            DashboardOperationLabel.Text = ReportStatus.Text;
            await RenderAnalysisAsync(report);
        }
        catch (Exception ex) { ReportStatus.Text = DashboardOperationLabel.Text = ex.Message; }
        finally { _busy = false; ReconstructButton.IsEnabled = true; }
    }

    void ClearReport()
    {
        _report = null;
        JsonExportButton.IsEnabled = CsvExportButton.IsEnabled = false;
        DorneRa.Desktop.Localization.Loc.Bind(DashboardObservationLabel, TextBlock.TextProperty, "Trade_CS_No_applied_reconstruction_Choose_assumptions_a_094c71");
        ClearAnalysis();
    }

    public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken, Task>? ExportPublisher { get; set; }

    async void ExportJson(object? sender, RoutedEventArgs e) => await Export(false, false);
    async void ExportCsv(object? sender, RoutedEventArgs e) => await Export(true, false);
    async void ExportSelectedCsv(object? sender, RoutedEventArgs e) => await Export(true, true);
    async Task Export(bool csv, bool selection)
    {
        // Export needs an idle view, a report, a window for the file picker, and, for a
        // selected-lot export, a current selection.
        if (_busy || _report is not { } report || TopLevel.GetTopLevel(this) is not { } top || selection && _selection is null) return;
        // The lot list is taken before the picker awaits, so the exported selection is the one
        // shown when export was clicked.
        var lots = selection ? _selection!.ClosedLots : null;
        try
        {
            _busy = true;
            var file = await top.StorageProvider.SaveFilePickerAsync(new() {
                Title = csv ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Export_matched_FIFO_lots_68eec4") : DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Export_complete_trade_reconstruction_ee1b10"),
                SuggestedFileName = csv ? (selection ? "dornera-selected-lots.csv" : "dornera-matched-lots.csv") : "dornera-trade-accounting.json",
                DefaultExtension = csv ? "csv" : "json" }); if (file is null) return;
            // Only local file paths are accepted; a picker result without one fails with a message
            // instead of being written.
            await PublishReportAsync(file.TryGetLocalPath() ?? throw new IOException(DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8")), report, csv, lots);
            DorneRa.Desktop.Localization.Loc.BindExpression(ReportStatus, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Exported_the_captured_reconstruction_0_Observa_cd05e9", new object[]{selection ? DorneRa.Desktop.Localization.Loc.Format("Trade_CS_selection_0_lots_8dfb53", [lots!.Count]) : ""}), "Trade_");
            DashboardOperationLabel.Text = ReportStatus.Text;
        }
        catch (Exception ex) { ReportStatus.Text = DashboardOperationLabel.Text = ex.Message; }
        finally { _busy = false; }
    }

    public Task PublishReportAsync(string path, TradeAccountingReport report, bool csv,
        IReadOnlyList<AccountedTradeLot>? selected = null, CancellationToken token = default)
    {
        // The extension must match the format, compared case-insensitively, so JSON is never
        // written to a .csv file or the reverse.
        if (!Path.GetExtension(path).Equals(csv ? ".csv" : ".json", StringComparison.OrdinalIgnoreCase))
            throw new IOException(csv ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Choose_a_csv_destination_26a5e5") : DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Choose_a_json_destination_3d2cc8"));
        var publisher = ExportPublisher;
        // Without an injected publisher the file is first written to a temporary path handed in by
        // AtomicFileExport; a supplied publisher receives the destination and cancellation token
        // instead.
        return publisher is null
            ? AtomicFileExport.PublishAsync(path, (temp, _) => Task.Run(() => ExportFiles.Write(temp, report, csv, selected), token),
                token: token)
            : publisher(path, (destination, cancellation) =>
                Task.Run(() => ExportFiles.Write(destination, report, csv, selected), cancellation), token);
    }

    /// <summary>
    /// Numbers use invariant culture with up to four decimals, trailing zeros dropped: 1.50000
    /// prints as "1.5". Null prints the localized unknown text.
    /// </summary>
    static string F(decimal? value) => value?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) ?? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_unknown_50d8b4");
    static string Aggregate(TradeAccountingAggregate row) =>
        DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_gross_1_fees_2_net_3_a67500", new object[]{row.Currency, F(row.GrossProfit), F(row.Fees), F(row.NetProfit)}) + DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Winning_matched_lots_0_1_with_known_net_2_3_un_00adc3", new object[]{row.WinningLots, row.MatchedLots - row.UnknownNetLots, F(row.WinningLotPercent), row.UnknownNetLots, row.QuantityWeightedHoldingSeconds});

    Desktop.ViewModels.TradeDashboardReadout? _dashboard;
    int _globalPage, _strategyPage;
    const int CardsPerPage = 6;

    void RenderDashboard(Desktop.ViewModels.TradeDashboardReadout dashboard)
    {
        // A new dashboard always starts both card lists on their first page.
        _dashboard = dashboard; _globalPage = _strategyPage = 0;
        DashboardScopeLabel.Text = dashboard.Scope;
        DashboardEmptyLabel.IsVisible = dashboard.Global.Count == 0;
        RenderDashboardPages();
    }

    void RenderDashboardPages()
    {
        var global = _dashboard?.Global ?? []; var strategies = _dashboard?.Strategies ?? [];
        DashboardGlobalCards.ItemsSource = global.Skip(_globalPage * CardsPerPage).Take(CardsPerPage).ToArray();
        DashboardStrategyCards.ItemsSource = strategies.Skip(_strategyPage * CardsPerPage).Take(CardsPerPage).ToArray();
        GlobalPageLabel.Text = PageLabel(_globalPage, global.Count); StrategyPageLabel.Text = PageLabel(_strategyPage, strategies.Count);
        // Next is enabled only while more cards remain after this page; with 13 cards and 6 per
        // page, page 2 shows cards 13 to 13 and disables Next.
        GlobalPreviousButton.IsEnabled = _globalPage > 0; GlobalNextButton.IsEnabled = (_globalPage + 1) * CardsPerPage < global.Count;
        StrategyPreviousButton.IsEnabled = _strategyPage > 0; StrategyNextButton.IsEnabled = (_strategyPage + 1) * CardsPerPage < strategies.Count;
    }

    /// <summary>
    /// The label counts from 1; page 1 of 13 cards reads "7-12 of 13". The literal 6 here and in
    /// the Next handlers is the same value as CardsPerPage.
    /// </summary>
    static string PageLabel(int page, int count) => count == 0 ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_No_results_b993b0") : DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_1_of_2_f3818e", new object[]{page*6+1, Math.Min((page+1)*6,count), count});
    void GlobalPrevious(object? sender, RoutedEventArgs e) { if (_globalPage>0){_globalPage--;RenderDashboardPages();} }
    void GlobalNext(object? sender, RoutedEventArgs e) { if ((_globalPage+1)*6<(_dashboard?.Global.Count??0)){_globalPage++;RenderDashboardPages();} }
    void StrategyPrevious(object? sender, RoutedEventArgs e) { if (_strategyPage>0){_strategyPage--;RenderDashboardPages();} }
    void StrategyNext(object? sender, RoutedEventArgs e) { if ((_strategyPage+1)*6<(_dashboard?.Strategies.Count??0)){_strategyPage++;RenderDashboardPages();} }
    void ClearDashboard() { _dashboard=null; _globalPage=_strategyPage=0; DorneRa.Desktop.Localization.Loc.Bind(DashboardScopeLabel, TextBlock.TextProperty, "Trade_CS_Apply_a_reconstruction_and_its_filters_to_disp_894321"); DashboardEmptyLabel.IsVisible=false; RenderDashboardPages(); }
}
