/*
 * Builds the market view's exports and drives its paged Base100 readout and its dashboard editor.
 * The table, Base100 and daily exports follow the same path: capture the data, ask for a save
 * location, then write UTF-8 CSV bytes with a byte order mark through an injectable publisher or a
 * built-in file export. Every user action goes through RunAction, which uses the _busy flag to
 * drop overlapping runs, disables four editing controls, shows any exception message in
 * StatusLabel, and then calls SetProjectionControls. Base100 points are shown 100 per page, and
 * the page resets only when the captured series changes. Dashboard configuration stores a layout
 * and its revision, which later decides whether the editor applies changes locally or saves them
 * through a callback.
 */
#pragma warning disable CS0618
using System.Globalization;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using DorneRa.Desktop.Localization;

namespace DorneRa.Desktop.Controls;

public partial class MarketAnalysisView : UserControl
{
    /// <summary>
    /// Stamps every row with the single value _now, so one export shares one timestamp, and returns
    /// that time, the row count and the text. Each field passes through Csv, so all fields are
    /// quoted. Null numbers become empty fields, and numbers are written with the invariant
    /// culture, so the decimal separator is "." whatever the UI culture is.
    /// </summary>
    public (DateTimeOffset Snapshot, int Rows, string Csv) CaptureTableExport()
    {
        RequireCurrentProjection();
        // ToArray fixes the row set, so the returned count matches the number of lines written.
        var rows = _rows.Select(static item => item.Row).ToArray();
        var snapshot = _now;
        var csv = new System.Text.StringBuilder();
        // The header has 25 columns, and their order must match the field array below. Fresh comes
        // from IsFresh and Candidate comes from IsEligible.
        csv.AppendLine(
            "TimeUtc,InstrumentKey,Symbol,Currency,Industry,Activity,Subactivity,ChangePercent,RelativeStrength,SpreadPercent,ObservedVolumePerMinute,Fresh,Candidate,Exclusions,RegularGapState,RegularGapStartUtc,RegularGapReferenceDate,RegularGapReferenceClose,RegularGapPoints,RegularGapRemainingPoints,RegularGapObservedFillPercent,RegularGapFillBarUtc,RegularGapObservedBars,RegularGapExpectedBars,RegularGapDetail");
        foreach (var row in rows)
            csv.AppendLine(string.Join(',', new[]
            {
                snapshot.ToString("O"), row.InstrumentKey, row.Symbol,
                row.State.Instrument.Currency,
                row.Classification.Industry, row.Classification.Activity,
                row.Classification.Subactivity,
                row.ChangePercent?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.RelativeStrength?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.SpreadPercent?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.VolumePerMinute?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.IsFresh.ToString(), row.IsEligible.ToString(),
                string.Join("; ", row.Exclusions),
                row.Daily.OpeningGap.State.ToString(),
                row.Daily.OpeningGap.SessionStartUtc?.ToString("O") ?? "",
                row.Daily.OpeningGap.ReferenceDate?.ToString("yyyy-MM-dd") ?? "",
                row.Daily.OpeningGap.ReferenceClose?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.Daily.OpeningGap.SignedPoints?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.Daily.OpeningGap.RemainingPoints?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.Daily.OpeningGap.FilledPercent?.ToString(CultureInfo.InvariantCulture) ?? "",
                row.Daily.OpeningGap.FirstObservedFillBarUtc?.ToString("O") ?? "",
                row.Daily.OpeningGap.ObservedBars.ToString(CultureInfo.InvariantCulture),
                row.Daily.OpeningGap.ExpectedBars.ToString(CultureInfo.InvariantCulture),
                row.Daily.OpeningGap.Detail
            }.Select(Csv)));
        return (snapshot, rows.Length, csv.ToString());
    }

    /// <summary>
    /// The data is captured before the picker opens, so the file reflects the moment of the click
    /// rather than the state after the dialog closes. The handler returns quietly when there is no
    /// storage provider or the user cancels. A picked location without a local path raises an
    /// IOException, which RunAction shows in the status label.
    /// </summary>
    private async void ExportTable(object? sender, RoutedEventArgs e)
    {
        await RunAction(async () =>
        {
            var capture = CaptureTableExport();
            var top = TopLevel.GetTopLevel(this)?.StorageProvider;
            if (top is null) return;
            var file = await top.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_market_table_91f53f"),
                SuggestedFileName = "dornera-markets.csv",
                DefaultExtension = "csv"
            });
            if (file is null) return;
            var path = file.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8"));
            await PublishTableCsvAsync(path, capture.Csv);
            // The status message reports the captured row count and snapshot time, not values read
            // after writing.
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Exported_0_rows_at_1_HH_mm_ss_UTC_1dec03", capture.Rows, capture.Snapshot);
        });
    }

    /// <summary>
    /// Publishes the CSV with a UTF-8 byte order mark through the configured table publisher,
    /// or through a snapshot file export when none is configured.
    /// </summary>
    public Task PublishTableCsvAsync(
        string path,
        string csv,
        System.Threading.CancellationToken token = default)
    {
        // The extension check ignores case, so "out.CSV" passes while "out.txt" or a path with no
        // extension is rejected before any bytes are built.
        if (!Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            throw new IOException(Loc.Text("Trade_CS_Choose_a_csv_export_destination_11c627"));
        // The payload is built once, so either route writes the same array each time its write
        // callback runs.
        byte[] bytes = new System.Text.UTF8Encoding(true).GetPreamble().Concat(
                System.Text.Encoding.UTF8.GetBytes(csv)).ToArray();
        // The property is read once into a local, so the null check and the call use the same
        // delegate.
        var publisher = TableExportPublisher;
        return publisher is not null
            ? publisher(path, (stream, writeToken) => stream.WriteAsync(bytes, writeToken).AsTask(), token)
            : TALRIVO.Persistence.SnapshotFileExport.PublishAsync(
                path, ".csv",
                (stream, writeToken) => stream.WriteAsync(bytes, writeToken).AsTask(),
                System.Array.Empty<string>(), null, token);
    }

    /// <summary>
    /// Always wraps the value in double quotes and doubles any inner quote, so a"b becomes "a""b".
    /// After leading whitespace is skipped, a value starting with =, + or @ gets an apostrophe
    /// prefix so spreadsheets show it as text. A leading - gets the same prefix unless the whole
    /// value parses as an invariant number. For example, "-1.5" stays as it is and "-x" becomes
    /// "'-x".
    /// </summary>
    private static string Csv(string text)
    {
        if (text.TrimStart().StartsWith('=') || text.TrimStart().StartsWith('+') || text.TrimStart().StartsWith('@') ||
            (text.TrimStart().StartsWith('-') && !decimal.TryParse(
                text, NumberStyles.Number, CultureInfo.InvariantCulture, out _)))
            text = "'" + text;
        return "\"" + text.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// While _busy is set, a second call returns without running, so repeated clicks are dropped.
    /// RequireCurrentProjection sits inside the try, so a stale projection also ends up as a status
    /// message. The finally block clears _busy and refreshes the selection only when the projection
    /// is ready.
    /// </summary>
    private async Task RunAction(Func<Task> action)
    {
        if (_busy) return; _busy = true; IntradayBenchmarkEditor.IsEnabled = FetchButton.IsEnabled = DailyBenchmarkSave.IsEnabled = ClassificationActions.IsEnabled = false;
        try { RequireCurrentProjection(); await action(); }
        catch (Exception exception) { StatusLabel.Text = exception.Message; }
        finally { _busy = false; if (IsProjectionReady) RefreshSelection(); SetProjectionControls(); }
    }

    /// <summary>
    /// Writes up to four decimals and drops trailing zeros, so 1.50000 becomes "1.5", while null
    /// becomes an em dash.
    /// </summary>
    internal static string Number(decimal? value) =>
        value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
    private void Base100FiltersChanged(object? sender, RoutedEventArgs e)
    {
        // Filter changes that arrive before the view is ready are ignored.
        if (_ready) RefreshDashboard();
    }
    /// <summary>
    /// Returns the cached series only when it belongs to the row selected right now. A series left
    /// over from an earlier selection, or a missing one, throws, so callers never get another
    /// instrument's data.
    /// </summary>
    public MarketBase100Readout CaptureBase100()
    {
        RequireCurrentProjection();
        var selected = (RowsList.SelectedItem as MarketRowPresentation)?.Row;
        var series = _selectedBase100;
        if (series is null || selected is null || series.SourceKey != selected.InstrumentKey)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Wait_for_the_selected_Base100_observation_to_f_5ede86"));
        return series;
    }
    /// <summary>
    /// Emptying _base100Identity makes the next rendered series count as new, so it starts on the
    /// first page.
    /// </summary>
    private void ClearBase100(string message)
    {
        _base100Identity = ""; _base100Page = 0;
        Base100SourceLabel.Text = message; Base100CurrentLabel.Text = "";
        Base100SourceLegend.Text = Base100BenchmarkLegend.Text = Base100ChannelLegend.Text = "";
        ToolTip.SetTip(Base100CurrentLabel, null);
        Base100Rows.ItemsSource = null;
        Base100PriceChart.SetPoints([]); Base100DeltaChart.SetPoints([]);
        Loc.Bind(Base100PageLabel, TextBlock.TextProperty, "Trade_CS_No_observed_common_minutes_447638");
        UpdateBase100Buttons();
    }
    private void RenderBase100()
    {
        var capture = _selectedBase100;
        if (capture is null)
        {
            ClearBase100(Loc.Text("Trade_Readout_No_captured_Base100_series_for_this_instrumen_fbb29894"));
            return;
        }
        // The identity combines source, benchmark, anchor and market date. A change in any of them
        // resets to page 0, while re-rendering the same series keeps the current page.
        var identity = $"{capture.SourceKey}|{capture.BenchmarkKey}|{capture.AnchorId}|{capture.MarketDate}";
        if (identity != _base100Identity) _base100Page = 0;
        _base100Identity = identity;
        Loc.BindExpression(Base100SourceLabel, TextBlock.TextProperty, () =>
            Loc.Format("Trade_Base100Session", capture.MarketDate.ToString(
                "dd MMM yyyy", Localization.LocalizationService.Current.Culture),
                capture.AnchorId, capture.Points.Count), "Trade_");
        Loc.Bind(Base100SourceLegend, TextBlock.TextProperty, "Trade_Base100SeriesLegend", capture.SourceSymbol);
        Loc.Bind(Base100BenchmarkLegend, TextBlock.TextProperty, "Trade_Base100SeriesLegend", capture.BenchmarkSymbol);
        Loc.Bind(Base100ChannelLegend, TextBlock.TextProperty, "Trade_Base100TrendChannelLegend", capture.SourceSymbol);
        Loc.BindExpression(Base100CurrentLabel, TextBlock.TextProperty, () =>
            capture.CurrentTrend.Value is { } value
                ? Loc.Format("Trade_Base100CurrentSpread", value.ToString(
                    "+0.####;-0.####;0", Localization.LocalizationService.Current.Culture))
                : Loc.Text("Trade_Base100SpreadUnavailable"), "Trade_");
        // The tooltip resource key is built from the name of the current trend status.
        Loc.Bind(Base100CurrentLabel, ToolTip.TipProperty,
            "Trade_Base100Status_" + capture.CurrentTrend.Status);
        Base100PriceChart.SetPoints(capture.Points);
        Base100DeltaChart.SetPoints(capture.Points);
        RenderBase100Page();
    }
    private void RenderBase100Page()
    {
        var points = _selectedBase100?.Points ?? [];
        // The last page index is (Count - 1) / 100. With 250 points the page is clamped to 0..2,
        // and page 2 shows items 200–249 with the label "201–250 of 250". With no points the range
        // is just page 0.
        _base100Page = Math.Clamp(_base100Page, 0, Math.Max(0, (points.Count - 1) / 100));
        Base100Rows.ItemsSource = points.Skip(_base100Page * 100).Take(100)
            .Select(static point => new Base100RowPresentation(point)).ToArray();
        Loc.BindExpression(Base100PageLabel, TextBlock.TextProperty, () => points.Count == 0
            ? Loc.Text("Trade_CS_No_observed_common_minutes_447638")
            : Loc.Format("Trade_CS_0_N0_1_N0_of_2_N0_3f29e2", _base100Page * 100 + 1,
                Math.Min((_base100Page + 1) * 100, points.Count), points.Count), "Trade_");
        UpdateBase100Buttons();
    }
    private void UpdateBase100Buttons()
    {
        // Returns early when the button field is not yet assigned, for example if this runs before
        // the named controls exist.
        if (Base100PreviousButton is null) return;
        bool loaded = IsProjectionReady && !_busy;
        Base100PreviousButton.IsEnabled = loaded && _base100Page > 0;
        // Next is enabled only when a further page has points. With 200 points on page 1, (1 + 1)
        // * 100 < 200 is false.
        Base100NextButton.IsEnabled = loaded && (_base100Page + 1) * 100 < (_selectedBase100?.Points.Count ?? 0);
    }
    private void Base100Previous(object? sender, RoutedEventArgs e)
    {
        // Both paging handlers repeat the button bounds checks, so a stale enabled state cannot
        // move past either end.
        if (_base100Page <= 0) return; _base100Page--; RenderBase100Page();
    }
    private void Base100Next(object? sender, RoutedEventArgs e)
    {
        if ((_base100Page + 1) * 100 >= (_selectedBase100?.Points.Count ?? 0)) return;
        _base100Page++; RenderBase100Page();
    }
    /// <summary>
    /// The write goes through PublishDailyCsvAsync, so this export uses DailyExportPublisher or the
    /// atomic file export, not the table publisher. An empty series is rejected before the picker
    /// opens.
    /// </summary>
    private async void ExportBase100(object? sender, RoutedEventArgs e)
    {
        await RunAction(async () =>
        {
            var capture = CaptureBase100();
            if (capture.Points.Count == 0) throw new InvalidOperationException(Loc.Text("Trade_CS_There_are_no_recorded_common_Base100_minutes_t_eb9bc1"));
            var csv = MarketBase100Csv.Write(capture);
            var top = TopLevel.GetTopLevel(this)?.StorageProvider;
            if (top is null) return;
            var file = await top.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_observed_Base100_series_781117"),
                SuggestedFileName = "dornera-base100.csv",
                DefaultExtension = "csv"
            });
            if (file is null) return;
            var path = file.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8"));
            await PublishDailyCsvAsync(path, csv);
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Exported_0_N0_observed_Base100_minutes_for_1_v_e88ada", capture.Points.Count, capture.SourceSymbol, capture.BenchmarkSymbol);
        });
    }

    /// <summary>
    /// When set, receives the path, a callback that writes the bytes to a stream, and the token. It
    /// replaces the built-in atomic write for both daily and Base100 exports.
    /// </summary>
    public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken, Task>?
        DailyExportPublisher { get; set; }

    /// <summary>
    /// The daily analysis is used only when its key matches the selected row; otherwise this throws
    /// and the user must wait. The benchmark is found by a case-insensitive stable-key match on the
    /// row's preferences and stays null when no state matches. Sessions are copied into an array
    /// behind a read-only wrapper, so the capture keeps the sessions present at this moment.
    /// </summary>
    public DailySessionsExport CaptureDailyExport()
    {
        RequireCurrentProjection();
        var selected = (RowsList.SelectedItem as MarketRowPresentation)?.Row ??
            throw new InvalidOperationException(Loc.Text("Trade_CS_Select_an_instrument_first_b14ef3"));
        var benchmark = _states.FirstOrDefault(item =>
            item.Instrument.StableKey.Equals(
                selected.State.Preferences.DailyBenchmarkInstrumentKey,
                StringComparison.OrdinalIgnoreCase));
        var analysis = _selectedDailyKey == selected.InstrumentKey
            ? _selectedDaily
            : null;
        if (analysis is null) throw new InvalidOperationException(Loc.Text("Trade_CS_Wait_for_the_selected_daily_analysis_to_finish_e42a6b"));
        return new(_now, selected.State.Instrument, benchmark?.Instrument,
            System.Array.AsReadOnly(analysis.Sessions.ToArray()));
    }

    private async void ExportDaily(object? sender, RoutedEventArgs e)
    {
        await RunAction(async () =>
        {
            var capture = CaptureDailyExport();
            var csv = DailySessionsCsv.Write(capture);
            var top = TopLevel.GetTopLevel(this)?.StorageProvider;
            if (top is null) return;
            var file = await top.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = Loc.Text("Trade_CS_Export_recorded_daily_sessions_5ee4dd"),
                SuggestedFileName = "dornera-daily-sessions.csv",
                DefaultExtension = "csv"
            });
            if (file is null) return;
            var path = file.TryGetLocalPath() ?? throw new IOException(Loc.Text("Trade_CS_Choose_a_local_export_destination_9377b8"));
            await PublishDailyCsvAsync(path, csv);
            // The capture time is shown as its UTC DateTime, matching the message's UTC format.
            Loc.Bind(StatusLabel, TextBlock.TextProperty, "Trade_CS_Exported_0_daily_rows_for_1_at_2_yyyy_MM_dd_HH_942f98", capture.Sessions.Count, capture.Instrument.DisplaySymbol, capture.CapturedAtUtc.UtcDateTime);
        });
    }

    /// <summary>
    /// Publishes the CSV with a UTF-8 byte order mark through the configured daily publisher,
    /// or through an atomic file export when none is configured.
    /// </summary>
    public Task PublishDailyCsvAsync(string path, string csv,
        CancellationToken token = default)
    {
        // Same case-insensitive .csv rule as the table export, but with a message specific to
        // daily sessions.
        if (!Path.GetExtension(path).Equals(".csv", StringComparison.OrdinalIgnoreCase))
            throw new IOException(Loc.Text("Trade_CS_Choose_a_csv_destination_for_daily_sessions_3ffde5"));
        byte[] bytes = new System.Text.UTF8Encoding(true).GetPreamble().Concat(
                System.Text.Encoding.UTF8.GetBytes(csv)).ToArray();
        var publisher = DailyExportPublisher;
        if (publisher is not null)
            return publisher(path, (stream, writeToken) =>
                stream.WriteAsync(bytes, writeToken).AsTask(), token);
        // The fallback receives a callback that writes the prepared bytes to the temporary path it
        // supplies.
        return TALRIVO.Persistence.AtomicFileExport.PublishAsync(path,
            (temporary, exportToken) => File.WriteAllBytesAsync(temporary, bytes, exportToken),
            System.Array.Empty<string>(), true, token);
    }

    public Func<string, Func<Stream, CancellationToken, Task>, CancellationToken, Task>? DashboardExportPublisher { get; set; }
    /// <summary>
    /// Stores the layout, its description and the revision it was loaded at. DashboardModelReady
    /// later compares this revision with _workspaceRevision. The view refreshes only once it is
    /// ready.
    /// </summary>
    public void ConfigureDashboard(DashboardLayoutDocument layout, string description,
        long revision = 0)
    {
        _dashboardLayout = layout;
        _dashboardTemplate = description;
        _dashboardLoadedRevision = revision;
        if (_ready) Refresh();
    }

    /// <summary>
    /// Setting a save callback switches the editor from applying changes locally to saving the
    /// workspace dashboard.
    /// </summary>
    public void ConfigureDashboardEditing(
        Func<DashboardLayoutDocument, long, Task<DashboardLayoutDocument>> save) => _saveDashboard = save;

    /// <summary>
    /// A layout is always required. Without a save callback that is enough. With one, no
    /// configuration change may be in progress and the loaded revision must equal the workspace
    /// revision.
    /// </summary>
    private bool DashboardModelReady => _dashboardLayout is not null &&
        (_saveDashboard is null || (!_configurationChanging && _dashboardLoadedRevision == _workspaceRevision));

    private async void EditDashboard(object? sender, RoutedEventArgs e)
    {
        await RunAction(() => OpenDashboardEditorAsync(null));
    }

    /// <summary>
    /// Requires a hosting Window, because the editor opens as a modal dialog owned by it. The
    /// revision is captured before the dialog, so a save stays tied to the snapshot the editor
    /// opened from even if newer configuration arrives meanwhile. An imported layout, when given,
    /// is the initial document. CurrentLayout is passed in so the editor can re-read the latest
    /// layout, and it throws when none exists.
    /// </summary>
    public async Task OpenDashboardEditorAsync(DashboardLayoutDocument? imported)
    {
        if (TopLevel.GetTopLevel(this) is not Window owner)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Open_the_dashboard_in_a_window_first_b44d22"));
        var loadedSnapshotRevision = _dashboardLoadedRevision;
        DashboardLayoutDocument CurrentLayout() => _dashboardLayout ?? throw new InvalidOperationException(
            Loc.Text("Trade_Readout_The_dashboard_model_is_not_ready_91f65a"));
        var currentLayout = CurrentLayout();
        await new DashboardEditorWindow(imported ?? currentLayout, _states,
            _saveDashboard is null
                ? Loc.Text("Trade_Readout_Analysis_model_for_this_replay_window_It_chan_3133298d")
                : Loc.Text("Trade_Readout_Workspace_dashboard_Saving_replaces_only_its__b61f45ed"),
            _saveDashboard is null
                ? Loc.Text("Trade_Readout_Apply_analysis_model_7c453f0c")
                : Loc.Text("Trade_Readout_Save_workspace_dashboard_87b86913"),
            async document =>
            {
                // Without a save callback, the accepted document replaces the in-memory layout
                // directly. Otherwise it is sent with the revision captured when the editor
                // opened.
                if (_saveDashboard is null) _dashboardLayout = document;
                else await _saveDashboard(document, loadedSnapshotRevision);
            },
            CurrentLayout)
            .ShowDialog(owner);
    }
}
