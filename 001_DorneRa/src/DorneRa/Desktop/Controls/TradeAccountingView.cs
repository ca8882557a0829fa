/*
 * Holds a trading ledger snapshot and an applied trade-accounting report, shows filtered analysis
 * and paged dashboard cards, and exports the report as JSON or CSV. Invalidation cascades: a
 * ledger change or an assumption edit calls ClearReport, which clears the analysis, which clears
 * the selection, which resets the dashboard and all result tables. Filter edits only clear the
 * selection and wait for Apply or Reset to recalculate. _updatingFilters mutes the change handlers
 * while code sets filter controls itself. _busy blocks overlapping exports and hides CurrentReport
 * while one runs.
 */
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
    /// <summary>
    /// _analysisRevision is incremented on every ClearSelection, so it changes whenever the current
    /// selection is dropped.
    /// </summary>
    TradeAccountingSelection? _selection; long _analysisRevision; bool _updatingFilters;
    /// <summary>
    /// _identity and _revision hold the composite keys last seen by SetLedger; a mismatch on either
    /// invalidates the report.
    /// </summary>
    TradingLedgerSnapshot _snapshot = new(); string _identity = ""; string _revision = "";
    /// <summary>
    /// _settingsRevision is incremented on every assumption edit.
    /// </summary>
    TradeAccountingReport? _report; bool _busy; long _settingsRevision;

    public TradeAccountingSelection? Selection => _selection;

    void ConfigureFilters()
    {
        // One binding object is shared by both combo boxes, so each shows its items' Label
        // property.
        CurrencyInput.DisplayMemberBinding = StrategyInput.DisplayMemberBinding = new Avalonia.Data.Binding("Label");
        CurrencyInput.SelectionChanged += (_, _) => FiltersChanged();
        StrategyInput.SelectionChanged += (_, _) => FiltersChanged();
        // PropertyChanged fires for every DatePicker property, so only SelectedDate changes count
        // as filter edits.
        FromDayInput.PropertyChanged += (_, e) => { if (e.Property == DatePicker.SelectedDateProperty) FiltersChanged(); };
        ThroughDayInput.PropertyChanged += (_, e) => { if (e.Property == DatePicker.SelectedDateProperty) FiltersChanged(); };
    }

    void FiltersChanged()
    {
        // Code that sets filters itself raises this flag so the selection is not cleared once per
        // assignment.
        if (_updatingFilters) return;
        ClearSelection();
        DorneRa.Desktop.Localization.Loc.Bind(AnalysisStatus, TextBlock.TextProperty, "Trade_CS_Filters_changed_Apply_to_recalculate_the_selec_5ba3a8");
    }

    async void ApplyFilters(object? sender, RoutedEventArgs e) => await RefreshAnalysisAsync();

    async void ResetFilters(object? sender, RoutedEventArgs e)
    {
        // Without the flag, each of the four assignments would fire FiltersChanged; instead the
        // analysis is refreshed once afterwards.
        _updatingFilters = true;
        FromDayInput.SelectedDate = ThroughDayInput.SelectedDate = null;
        CurrencyInput.SelectedIndex = StrategyInput.SelectedIndex = 0;
        _updatingFilters = false;
        await RefreshAnalysisAsync();
    }

    void ClearSelection()
    {
        // The selected-lots export is disabled here because it depends on the selection that was
        // just dropped.
        _analysisRevision++; _selection = null; SelectedCsvExportButton.IsEnabled = false; ClearDashboard();
        foreach (var r in new[] { TotalsRows, DailyRows, StrategiesRows, LotsRows, OpenLotsRows, CurveRows })
            r.SetRows(0, _ => "", false);
        RealizedChart.SetPoints([]);
        CurveLabel.Text = AnalysisStatus.Text = "";
    }

    void ClearAnalysis()
    {
        // Detaching the item sources changes the combo selections, which would otherwise call
        // FiltersChanged again.
        ClearSelection(); _updatingFilters = true; CurrencyInput.ItemsSource = StrategyInput.ItemsSource = null; _updatingFilters = false;
        ReportFilters.IsEnabled = false; IssuesRows.SetRows(0, _ => "", false);
    }

    internal Func<string, Desktop.ViewModels.DeskPriceFormat>? PriceFormat { get; set; }
    internal void RefreshPriceDisplay()
    {
        // With no selection the lot tables are empty, so there is nothing to re-render.
        if (_selection is null) return;
        LotsRows.Refresh(); OpenLotsRows.Refresh();
    }
    /// <summary>
    /// When PriceFormat is not set, the default format is used.
    /// </summary>
    string Price(string key, decimal value) => (PriceFormat?.Invoke(key) ?? default).Format(value, "—");
    /// <summary>
    /// Two localized strings are joined: the lot's symbol, quantity, prices and profits, then its
    /// open and close times, holding seconds, execution ids and strategies.
    /// </summary>
    string FormatLot(AccountedTradeLot lot) => DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_1_2_3_gross_4_net_5_6_8fd210", new object[]{lot.Symbol, lot.SignedQuantity, Price(lot.InstrumentKey, lot.EntryPrice), Price(lot.InstrumentKey, lot.ExitPrice), F(lot.GrossProfit), F(lot.NetProfit), lot.Currency}) +
        DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_yyyy_MM_dd_HH_mm_ss_1_yyyy_MM_dd_HH_mm_ss_UT_d76ccf", new object[]{lot.OpenedAtUtc, lot.ClosedAtUtc, lot.HoldingTime.TotalSeconds, lot.OpeningExecutionId, lot.ClosingExecutionId, lot.OpeningStrategy, lot.ClosingStrategy});
    /// <summary>
    /// Returns null while an export is in progress, including while the save dialog is open.
    /// </summary>
    public TradeAccountingReport? CurrentReport => _busy ? null : _report;

    public TradeAccountingView()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        ConfigureFilters();
        AnalysisTabs.SelectedItem = ReconstructionSetupTab;
        DashboardOperationLabel.PropertyChanged += (_, e) =>
        {
            // The operation label takes no space while its text is empty.
            if (e.Property == TextBlock.TextProperty)
                DashboardOperationLabel.IsVisible = !string.IsNullOrEmpty(DashboardOperationLabel.Text);
        };
        ReportStatus.PropertyChanged += (_, e) =>
        {
            // Until a report exists, report status messages are mirrored onto the dashboard.
            if (e.Property == TextBlock.TextProperty && _report is null)
                DashboardOperationLabel.Text = ReportStatus.Text;
        };
        AnalysisStatus.PropertyChanged += (_, e) =>
        {
            // Until a selection exists, analysis status messages are mirrored onto the dashboard.
            if (e.Property == TextBlock.TextProperty && _selection is null)
                DashboardOperationLabel.Text = AnalysisStatus.Text;
        };
        // Any change to the flat checkbox or the three text boxes counts as an assumption change
        // and discards the report.
        FlatInput.IsCheckedChanged += (_, _) => SettingsChanged();
        foreach (var box in new TextBox[] { BrokerZoneInput, ReportingZoneInput, OpeningLotsInput })
            box.PropertyChanged += (_, e) => { if (e.Property == TextBox.TextProperty) SettingsChanged(); };
    }

    void SettingsChanged() { _settingsRevision++; ClearReport(); DorneRa.Desktop.Localization.Loc.Bind(ReportStatus, TextBlock.TextProperty, "Trade_CS_Assumptions_changed_Reconstruct_before_exporti_18f70b"); }

    public void SetLedger(TradingLedgerSnapshot snapshot, string? sourceIdentity = null)
    {
        // Identity joins source, connection and account; a null source gives "|conn|acct" for
        // connection conn and account acct.
        var identity = $"{sourceIdentity}|{snapshot.Connection}|{snapshot.Account}";
        // Revision combines state, generation, last receive time in round-trip format, the last
        // journal sequence and four collection counts; a change in any of them means the observed
        // ledger moved.
        var revision = $"{snapshot.State}|{snapshot.Generation}|{snapshot.LastReceivedAtUtc:O}|{snapshot.Journal.LastOrDefault()?.Sequence}|{snapshot.Executions.Count}|{snapshot.Intents.Count}|{snapshot.Liquidations.Count}|{snapshot.Protections.Count}";
        var identityChanged = identity != _identity;
        // A new source resets the assumptions; if these values actually change, the input handlers
        // run SettingsChanged, and the status bound just below then replaces its message.
        if (identityChanged) { FlatInput.IsChecked = false; OpeningLotsInput.Text = "[]"; _identity = identity; }
        if (revision != _revision || identityChanged)
        {
            _revision = revision;
            ClearReport();
            DorneRa.Desktop.Localization.Loc.Bind(ReportStatus, TextBlock.TextProperty, "Trade_CS_Observed_ledger_changed_Reconstruct_to_use_the_e7798a");
        }
        // The snapshot is stored even when neither key changed, so the latest object is always
        // kept.
        _snapshot = snapshot;
    }

    void ClearReport()
    {
        _report = null;
        // Both report exports are disabled until a new reconstruction is applied.
        JsonExportButton.IsEnabled = CsvExportButton.IsEnabled = false;
        DorneRa.Desktop.Localization.Loc.Bind(DashboardObservationLabel, TextBlock.TextProperty, "Trade_CS_No_applied_reconstruction_Choose_assumptions_a_094c71");
        ClearAnalysis();
    }

    /// <summary>
    /// When set, replaces the default file publishing; it receives the destination path and a
    /// callback that writes the export to a stream.
    /// </summary>
    public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken, Task>? ExportPublisher { get; set; }

    async void ExportJson(object? sender, RoutedEventArgs e) => await Export(false, false);
    async void ExportCsv(object? sender, RoutedEventArgs e) => await Export(true, false);
    async void ExportSelectedCsv(object? sender, RoutedEventArgs e) => await Export(true, true);
    async Task Export(bool csv, bool selection)
    {
        // The report is captured in a local so the export keeps working with it even if the view
        // clears _report during the awaits.
        if (_busy || _report is not { } report || TopLevel.GetTopLevel(this) is not { } top || selection && _selection is null) return;
        // The selected lots are captured before the dialog opens, so the exported set is the one
        // visible when the button was pressed.
        var lots = selection ? _selection!.ClosedLots : null;
        try
        {
            // _busy is set before the picker opens, so repeated clicks return at the guard above.
            _busy = true;
            var file = await top.StorageProvider.SaveFilePickerAsync(new() {
                Title = csv ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Export_matched_FIFO_lots_68eec4") : DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Export_complete_trade_reconstruction_ee1b10"),
                SuggestedFileName = csv ? (selection ? "dornera-selected-lots.csv" : "dornera-matched-lots.csv") : "dornera-trade-accounting.json",
                DefaultExtension = csv ? "csv" : "json" }); if (file is null) return;
            // Storage items without a local path raise an IOException, which the catch below shows
            // as the status message.
            await PublishReportAsync(file.TryGetLocalPath() ?? throw new IOException(DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8")), report, csv, lots);
            DorneRa.Desktop.Localization.Loc.BindExpression(ReportStatus, TextBlock.TextProperty, () => DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Exported_the_captured_reconstruction_0_Observa_cd05e9", new object[]{selection ? DorneRa.Desktop.Localization.Loc.Format("Trade_CS_selection_0_lots_8dfb53", [lots!.Count]) : ""}), "Trade_");
            // The dashboard label is copied here because the mirroring handler only copies while
            // no report exists.
            DashboardOperationLabel.Text = ReportStatus.Text;
        }
        catch (Exception ex) { ReportStatus.Text = DashboardOperationLabel.Text = ex.Message; }
        finally { _busy = false; }
    }

    public Task PublishReportAsync(string path, TradeAccountingReport report, bool csv,
        IReadOnlyList<AccountedTradeLot>? selected = null, CancellationToken token = default)
    {
        // The extension check ignores case, so "lots.CSV" is accepted for a CSV export and
        // "lots.json" is rejected.
        if (!Path.GetExtension(path).Equals(csv ? ".csv" : ".json", StringComparison.OrdinalIgnoreCase))
            throw new IOException(csv ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Choose_a_csv_destination_26a5e5") : DorneRa.Desktop.Localization.Loc.Text("Trade_CS_Choose_a_json_destination_3d2cc8"));
        // The property is read once so the null check and the call use the same delegate.
        var publisher = ExportPublisher;
        return publisher is null
            ? AtomicFileExport.PublishAsync(path, (temp, _) => Task.Run(() => ExportFiles.Write(temp, report, csv, selected), token),
                Array.Empty<string>(), true, token)
            : publisher(path, (destination, cancellation) =>
                Task.Run(() => ExportFiles.Write(destination, report, csv, selected), cancellation), token);
    }

    /// <summary>
    /// Numbers use invariant culture with up to four decimals, trailing zeros dropped: 1.50000
    /// prints as "1.5". Null prints the localized unknown text.
    /// </summary>
    /// <summary>
    /// Writes the complete reconstruction as JSON, or its matched lots (or the given selection of
    /// them) as CSV, to a file path or to a stream the publisher hands in.
    /// </summary>
    static class ExportFiles
    {
        public static async Task Write(string path, TradeAccountingReport report, bool csv, IReadOnlyList<AccountedTradeLot>? selected)
        {
            // File.Create creates the file or truncates an existing one before writing.
            await using var output = File.Create(path);
            await Write(output, report, csv, selected);
        }

        /// <summary>
        /// CSV writes only matched lots, passing along the selection; JSON serializes the whole
        /// report with the shared export options.
        /// </summary>
        public static Task Write(Stream output, TradeAccountingReport report, bool csv, IReadOnlyList<AccountedTradeLot>? selected) => csv
            ? TradeAccountingExport.WriteMatchedLotsCsvAsync(output, report, selected)
            : JsonSerializer.SerializeAsync(output, report, TradeAccountingExport.JsonOptions);
    }

    static string F(decimal? value) => value?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) ?? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_unknown_50d8b4");
    /// <summary>
    /// Lots with known net are matched minus unknown: 10 matched with 2 unknown shows 8.
    /// </summary>
    static string Aggregate(TradeAccountingAggregate row) =>
        DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_gross_1_fees_2_net_3_a67500", new object[]{row.Currency, F(row.GrossProfit), F(row.Fees), F(row.NetProfit)}) + DorneRa.Desktop.Localization.Loc.Format("Trade_CS_Winning_matched_lots_0_1_with_known_net_2_3_un_00adc3", new object[]{row.WinningLots, row.MatchedLots - row.UnknownNetLots, F(row.WinningLotPercent), row.UnknownNetLots, row.QuantityWeightedHoldingSeconds});

    Desktop.ViewModels.TradeDashboardReadout? _dashboard;
    /// <summary>
    /// Page indexes start at 0 and count pages of CardsPerPage cards.
    /// </summary>
    int _globalPage, _strategyPage;
    const int CardsPerPage = 6;

    void RenderDashboard(Desktop.ViewModels.TradeDashboardReadout dashboard)
    {
        // A new dashboard always starts both card lists on their first page.
        _dashboard = dashboard; _globalPage = _strategyPage = 0;
        DashboardScopeLabel.Text = dashboard.Scope;
        // The empty notice depends only on the global cards.
        DashboardEmptyLabel.IsVisible = dashboard.Global.Count == 0;
        RenderDashboardPages();
    }

    void RenderDashboardPages()
    {
        var global = _dashboard?.Global ?? []; var strategies = _dashboard?.Strategies ?? [];
        // Page 2 skips 12 cards and shows cards 12 through 17.
        DashboardGlobalCards.ItemsSource = global.Skip(_globalPage * CardsPerPage).Take(CardsPerPage).ToArray();
        DashboardStrategyCards.ItemsSource = strategies.Skip(_strategyPage * CardsPerPage).Take(CardsPerPage).ToArray();
        GlobalPageLabel.Text = PageLabel(_globalPage, global.Count); StrategyPageLabel.Text = PageLabel(_strategyPage, strategies.Count);
        // Next stays enabled while cards remain past this page: with 13 cards, page 1 checks 12 <
        // 13 (enabled), page 2 checks 18 < 13 (disabled).
        GlobalPreviousButton.IsEnabled = _globalPage > 0; GlobalNextButton.IsEnabled = (_globalPage + 1) * CardsPerPage < global.Count;
        StrategyPreviousButton.IsEnabled = _strategyPage > 0; StrategyNextButton.IsEnabled = (_strategyPage + 1) * CardsPerPage < strategies.Count;
    }

    /// <summary>
    /// The label counts from 1; page 1 of 13 cards reads "7-12 of 13".
    /// </summary>
    static string PageLabel(int page, int count) => count == 0 ? DorneRa.Desktop.Localization.Loc.Text("Trade_CS_No_results_b993b0") : DorneRa.Desktop.Localization.Loc.Format("Trade_CS_0_1_of_2_f3818e", new object[]{page*CardsPerPage+1, Math.Min((page+1)*CardsPerPage,count), count});
    void GlobalPrevious(object? sender, RoutedEventArgs e) { if (_globalPage>0){_globalPage--;RenderDashboardPages();} }
    /// <summary>
    /// The handlers repeat the bounds checks, so a click does nothing if the page would move out of
    /// range.
    /// </summary>
    void GlobalNext(object? sender, RoutedEventArgs e) { if ((_globalPage+1)*CardsPerPage<(_dashboard?.Global.Count??0)){_globalPage++;RenderDashboardPages();} }
    void StrategyPrevious(object? sender, RoutedEventArgs e) { if (_strategyPage>0){_strategyPage--;RenderDashboardPages();} }
    void StrategyNext(object? sender, RoutedEventArgs e) { if ((_strategyPage+1)*CardsPerPage<(_dashboard?.Strategies.Count??0)){_strategyPage++;RenderDashboardPages();} }
    /// <summary>
    /// Rendering with no dashboard leaves both card lists empty and both page labels showing the
    /// no-results text.
    /// </summary>
    void ClearDashboard() { _dashboard=null; _globalPage=_strategyPage=0; DorneRa.Desktop.Localization.Loc.Bind(DashboardScopeLabel, TextBlock.TextProperty, "Trade_CS_Apply_a_reconstruction_and_its_filters_to_disp_894321"); DashboardEmptyLabel.IsVisible=false; RenderDashboardPages(); }
}
