/*
 * Lists the saved Daily copies in a library folder under the configured root. It loads the chosen
 * copy on a background task, checks that its receipt still matches the listed one, and reviews it
 * into sessions and issues. For a chosen series, date and optional benchmark it then shows an
 * analysis in a paged daily grid, a five-session week grid and a paged issue list. Copy work and
 * analysis each have their own cancellation source: a new request cancels the previous one, and
 * late results are dropped once superseded or after Stop. Configure must run before RefreshAsync
 * does anything.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using TALRIVO.Persistence;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DorneRa.Desktop.Localization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DorneRa.Desktop.Controls;

public partial class LegacyDailyHistoryView : UserControl
{
    /// <summary>
    /// Stays null until Configure is called; RefreshAsync returns without doing anything while it
    /// is null.
    /// </summary>
    private LegacyExchangeLibrary? _library;
    /// <summary>
    /// The source of the latest Operate run. Runs compare it by reference to tell whether they are
    /// still the current one.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// The source of the latest Project run, checked by reference in the same way as _operation.
    /// </summary>
    private CancellationTokenSource? _projection;
    /// <summary>
    /// _stopped is set by Stop and never cleared. _updating is raised while code fills the
    /// selectors, so their change handlers return instead of starting loads or projections.
    /// </summary>
    private bool _stopped, _updating;
    private LegacyDailyReview? _review;
    /// <summary>
    /// Holds Analyze's output in reverse order. DrawDaily pages through it, and DrawWeek reads its
    /// first five entries.
    /// </summary>
    private IReadOnlyList<LegacyDailyAnalysisRow> _rows = Array.Empty<LegacyDailyAnalysisRow>();
    private IReadOnlyList<LegacyDailyIssue> _issues = Array.Empty<LegacyDailyIssue>();
    private string _reviewSummary = "";
    /// <summary>
    /// Zero-based page indexes: _page into _rows and _issuePage into _issues.
    /// </summary>
    private int _page, _issuePage;
    /// <summary>
    /// Shared by the session grid and the issue list, so page 2 covers items 200 to 299.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Display wrapper for one saved copy; the short id is the first 8 hex characters of the
    /// receipt Id in hyphen-free "N" format.
    /// </summary>
    private sealed record CopyChoice(LegacyExchangeEntry Entry) { public override string ToString() => Loc.Format("Replay_0_1_N0_rows_2_yyyy_MM_dd_HH_mm_UTC_3_d5c37d2", Entry.Receipt.OriginalName, Entry.Receipt.Rows, Entry.Receipt.ImportedUtc, Entry.Receipt.Id.ToString("N")[..8]); }
    /// <summary>
    /// A null Series stands for the no-benchmark choice, which LoadAsync puts first in the list.
    /// </summary>
    private sealed record BenchmarkChoice(string? Series) { public override string ToString() => Series ?? Loc.Text("Replay_No_benchmark_4b21b1d"); }

    public LegacyDailyHistoryView()
    {
        InitializeComponent();
        CopySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        BenchmarkSelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        // On a language change, the grids and review text are rebuilt so their headings and
        // messages are localized again.
        ReplayLocalization.FollowLanguage(this, () => { DrawDaily(); DrawWeek(); ShowReview(); });
        // Paging state depends on which tab is selected, so a tab switch recomputes it.
        HistoryTabs.SelectionChanged += (_, _) => SetPaging();
    }

    /// <summary>
    /// Replaces any earlier library; copies are read from the "legacy-exchanges" folder under root.
    /// </summary>
    public void Configure(string root) => _library = new(Path.Combine(root, "legacy-exchanges"));
    /// <summary>
    /// Cancels both in-flight tasks. Later Operate calls return at once, and Project drops any
    /// result that arrives afterwards.
    /// </summary>
    public void Stop() { _stopped = true; _operation?.Cancel(); _projection?.Cancel(); }
    public async Task RefreshAsync(Guid? preferredCopy = null)
    {
        if (_library is null || _stopped) return;
        // A preferred copy wins; otherwise the current selection's receipt Id is kept so it can be
        // reselected in the refreshed list.
        Guid? selected = preferredCopy ?? (CopySelector.SelectedItem as CopyChoice)?.Entry.Receipt.Id;
        await Operate(async token =>
        {
            ClearHistory();
            Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Verifying_saved_source_copies_14d39e8"), "Replay_");
            // Listing runs on the thread pool; the token both cancels the listing and stops the
            // task from starting if already cancelled.
            IReadOnlyList<LegacyExchangeEntry> copies = await Task.Run(() => _library!.ListAsync(token), token);
            token.ThrowIfCancellationRequested();
            // Guards CopyChanged, which would otherwise start a second load while the list and
            // selection are being replaced.
            _updating = true;
            try
            {
                // Only copies of the Daily family are offered.
                CopySelector.ItemsSource = copies.Where(e => e.Receipt.Family == LegacyExchangeFamily.Daily).Select(e => new CopyChoice(e)).ToArray();
                // Yields null when the remembered Id is no longer listed, or when nothing was
                // selected.
                CopySelector.SelectedItem = CopySelector.Items.OfType<CopyChoice>().FirstOrDefault(c => c.Entry.Receipt.Id == selected);
            }
            finally { _updating = false; }
            // With no match, the label asks for a choice, or reports the copy unavailable if a
            // specific copy had been requested.
            if (CopySelector.SelectedItem is CopyChoice chosen) await LoadAsync(chosen, token);
            else Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => preferredCopy is null ? Loc.Text("Replay_Choose_a_saved_Daily_copy_Import_one_from_Par_df06b79") : Loc.Text("Replay_The_requested_Daily_copy_is_unavailable_Refre_3cc9d27"), "Replay_");
        });
    }
    private async void RefreshCopies(object? sender, RoutedEventArgs e) => await RefreshAsync();
    /// <summary>
    /// A user selection starts a new operation, which cancels any listing or load still running.
    /// </summary>
    private async void CopyChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updating) return;
        CopyChoice? selected = CopySelector.SelectedItem as CopyChoice;
        await Operate(async token => { ClearHistory(); if (selected is not null) await LoadAsync(selected, token); });
    }

    /// <summary>
    /// Runs one copy operation at a time: the previous one is cancelled and this run becomes
    /// _operation until it finishes. Cancellation is swallowed. Other errors and the button reset
    /// apply only if this run is still current, so a late-finishing older run cannot overwrite a
    /// newer one's state.
    /// </summary>
    private async Task Operate(Func<CancellationToken, Task> action)
    {
        if (_stopped) return;
        _operation?.Cancel();
        using CancellationTokenSource operation = new();
        _operation = operation;
        // Only the current run's finally re-enables the button, and it stays disabled after Stop.
        RefreshCopiesButton.IsEnabled = false;
        try { await action(operation.Token); }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            // A failure from a superseded run, or after Stop, is ignored silently.
            if (ReferenceEquals(_operation, operation) && !_stopped)
            {
                ClearHistory();
                Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Daily_source_unavailable_c524ef3") + ReplayLocalization.Text(error.Message), "Replay_");
            }
        }
        finally { if (ReferenceEquals(_operation, operation)) { _operation = null; RefreshCopiesButton.IsEnabled = !_stopped; } }
    }

    /// <summary>
    /// Inspects the copy's directory off the UI thread and rejects it if its receipt differs from
    /// the listed one. It then reviews the dataset, fills the issue list and, when the review can
    /// be analysed, repopulates the series, date and benchmark selectors before one projection.
    /// </summary>
    private async Task LoadAsync(CopyChoice choice, CancellationToken token)
    {
        Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Reading_and_reviewing_the_verified_Daily_copy_d87cb52"), "Replay_");
        LegacyDailyReview loaded = await Task.Run(async () =>
        {
            (LegacyExchangeReceipt receipt, LegacyExchangeDataset dataset) = await LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token);
            // The IOException reaches Operate, which shows its message as the source being
            // unavailable.
            if (receipt != choice.Entry.Receipt) throw new IOException(Loc.Text("Replay_Source_receipt_changed_Refresh_copies_86b7907"));
            return LegacyDailyHistory.Review(dataset, token);
        }, token);
        // Re-checked after the await because the UI may have moved on while the background task
        // ran.
        token.ThrowIfCancellationRequested();
        if (_stopped) return;
        _review = loaded;
        Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_source_rows_saved_copy_2_dc2637f", choice.Entry.Receipt.OriginalName, loaded.SourceRowCount, choice.Entry.Receipt.Id.ToString("N")[..8]), "Replay_");
        Loc.BindExpression(SourceLabel, ToolTip.TipProperty, () => Loc.Format("Replay_Copy_0_N_SHA_256_1_8cd47d5", choice.Entry.Receipt.Id, loaded.Sha256), "Replay_");
        int errors = loaded.Issues.Count(i => i.IsError);
        // Every issue that is not an error counts as a warning.
        int warnings = loaded.Issues.Count - errors;
        // Descending on IsError puts errors (true) before warnings, each group in ascending row
        // order.
        _issues = loaded.Issues.OrderByDescending(i => i.IsError).ThenBy(i => i.Row).ToArray();
        _issuePage = 0;
        _reviewSummary = Loc.Format("Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_label_ff48cb5", errors, warnings, loaded.Sessions.Count) + Loc.Format("Replay_Copy_0_N_saved_1_yyyy_MM_dd_HH_mm_UTC_SHA_256_b1a4c89", choice.Entry.Receipt.Id, choice.Entry.Receipt.ImportedUtc, loaded.Sha256) + Loc.Text("Replay_Trend_source_positive_source_perf_100_perf_ze_d1788b2") + Loc.Text("Replay_Identical_duplicates_retain_all_source_row_nu_7be2931") + Loc.Text("Replay_Errors_are_listed_first_followed_by_source_wa_046f453");
        ShowReview();
        HistorySelectors.IsEnabled = loaded.CanAnalyze;
        // An unanalysable review disables the selectors, explains why in the summary and switches
        // to the review tab before any series are filled in.
        if (!loaded.CanAnalyze) { Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => errors > 0 ? Loc.Format("Replay_0_N0_source_errors_block_analysis_of_the_comp_9c630f4", errors) : Loc.Text("Replay_This_source_has_no_sessions_23da6e5"), "Replay_"); HistoryTabs.SelectedItem = ReviewHistoryTab; return; }
        _updating = true;
        try
        {
            // Ordinal comparison keeps series that differ only in case as separate entries, in a
            // stable order.
            string[] series = loaded.Sessions.Select(s => s.Series).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToArray();
            SeriesSelector.ItemsSource = series; SeriesSelector.SelectedIndex = 0;
            // Every series, including the one being analysed, is offered as a benchmark after the
            // null choice.
            BenchmarkSelector.ItemsSource = new[] { new BenchmarkChoice(null) }.Concat(series.Select(s => new BenchmarkChoice(s))).ToArray(); BenchmarkSelector.SelectedIndex = 0;
            // Relies on SeriesSelector.SelectedIndex having just been set to 0.
            SetDates();
            HistoryTabs.SelectedItem = DailyHistoryTab;
        }
        finally { _updating = false; }
        // Called once after the guard is lowered, because the handlers skipped every selector
        // change made above.
        Project();
    }

    private void ClearHistory()
    {
        // Cancels any projection, so a pending analysis cannot fill the cleared grids. The copy
        // selector is left untouched.
        _projection?.Cancel(); _review = null; _rows = Array.Empty<LegacyDailyAnalysisRow>(); _issues = Array.Empty<LegacyDailyIssue>(); _reviewSummary = ""; _page = _issuePage = 0; HistorySelectors.IsEnabled = false;
        DailyGrid.Children.Clear(); WeekGrid.Children.Clear(); _updating = true;
        // Clearing the sources raises selection changes; the guard keeps them from calling
        // SetDates or Project.
        try { SeriesSelector.ItemsSource = null; DateSelector.ItemsSource = null; BenchmarkSelector.ItemsSource = null; }
        finally { _updating = false; }
        Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_historical_source_loaded_4f12ed3"), "Replay_");
        Loc.BindExpression(ReviewLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_source_reviewed_13faaa3"), "Replay_");
        SetPaging();
    }

    /// <summary>
    /// Fills the dates for the selected series newest first. It keeps the previous date if that
    /// series has it; otherwise it selects the newest date.
    /// </summary>
    private void SetDates()
    {
        DateOnly? previous = DateSelector.SelectedItem as DateOnly?;
        DateOnly[] dates = _review?.Sessions.Where(s => s.Series == SeriesSelector.SelectedItem as string).Select(s => s.Date).OrderDescending().ToArray() ?? Array.Empty<DateOnly>();
        DateSelector.ItemsSource = dates;
        DateSelector.SelectedItem = previous is DateOnly value && dates.Contains(value) ? value : dates.FirstOrDefault();
    }

    /// <summary>
    /// Dates are rebuilt under the guard so the date change does not project on its own; a single
    /// Project follows.
    /// </summary>
    private void SeriesChanged(object? sender, SelectionChangedEventArgs e) { if (_updating) return; _updating = true; try { SetDates(); } finally { _updating = false; } Project(); }
    /// <summary>
    /// Handles date and benchmark changes.
    /// </summary>
    private void ProjectionChanged(object? sender, SelectionChangedEventArgs e) { if (!_updating) Project(); }
    /// <summary>
    /// Analyses the chosen series up to the chosen date against the optional benchmark, on the
    /// thread pool. It clears the grids first. The result is kept only if this run is current, not
    /// stopped, and _review is still the review it started from.
    /// </summary>
    private async void Project()
    {
        // Snapshot so a reload during the await can be detected by reference.
        LegacyDailyReview? review = _review;
        // Does nothing until an analysable review exists and both a series and a date are
        // selected.
        if (review is null || !review.CanAnalyze || SeriesSelector.SelectedItem is not string series || DateSelector.SelectedItem is not DateOnly date) return;
        _projection?.Cancel(); using CancellationTokenSource projection = new(); _projection = projection;
        string? benchmark = (BenchmarkSelector.SelectedItem as BenchmarkChoice)?.Series;
        _rows = Array.Empty<LegacyDailyAnalysisRow>(); _page = 0; DailyGrid.Children.Clear(); WeekGrid.Children.Clear(); SetPaging();
        Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Calculating_historical_sessions_08f710e"), "Replay_");
        try
        {
            LegacyDailyAnalysisRow[] rows = await Task.Run(() => LegacyDailyHistory.Analyze(review, series, date, benchmark, projection.Token).Reverse().ToArray(), projection.Token);
            projection.Token.ThrowIfCancellationRequested();
            // Drops the result if a new copy was loaded or cleared while Analyze ran.
            if (_stopped || !ReferenceEquals(_review, review)) return;
            _rows = rows; Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_recorded_sessions_through_2_yyyy_MM_dd_5efb62c", series, _rows.Count, date), "Replay_");
            DrawWeek(); DrawDaily();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            // Errors from a superseded projection are not shown.
            if (ReferenceEquals(_projection, projection) && !_stopped) Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Historical_analysis_unavailable_3fff489") + ReplayLocalization.Text(error.Message), "Replay_");
        }
        finally { if (ReferenceEquals(_projection, projection)) _projection = null; }
    }
    /// <summary>
    /// Formats in invariant culture with up to four decimals and no trailing zeros: 12.50000 gives
    /// "12.5". Null gives an em dash.
    /// </summary>
    private static string Value(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
    /// <summary>
    /// Appends "%" without scaling, so 1.25 gives "1.25%".
    /// </summary>
    private static string Percent(decimal? value) => value is null ? "—" : Value(value) + "%";
    /// <summary>
    /// Adds one bordered text cell at a grid position. Long text is cut with an ellipsis, but the
    /// tooltip shows it in full.
    /// </summary>
    private static void Cell(Grid grid, int row, int column, string text, bool heading = false)
    {
        TextBlock block = new()
        {
            Text = text,
            FontWeight = heading ? Avalonia.Media.FontWeight.SemiBold : Avalonia.Media.FontWeight.Normal,
            TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis
        };
        ToolTip.SetTip(block, text);
        Border border = new()
        {
            Child = block,
            Padding = new(8),
            BorderBrush = Avalonia.Media.Brushes.DimGray,
            BorderThickness = new(0, 0, 0, .5)
        };
        Grid.SetRow(border, row); Grid.SetColumn(border, column); grid.Children.Add(border);
    }
    private void DrawDaily()
    {
        // Headings are localized on every call so a language change relabels the grid. The values
        // array below must stay in the same column order.
        string[] headings = { Loc.Text("Replay_Source_date_1356aee"), Loc.Text("Replay_OpenPrice"), Loc.Text("Replay_High_b1a5954"), Loc.Text("Replay_Low_a124947"), Loc.Text("Replay_ClosePrice"), Loc.Text("Replay_Volume_3b18e8e"), Loc.Text("Replay_Previous_date_19aba7f"), Loc.Text("Replay_Previous_close_3f13c7d"), Loc.Text("Replay_Change_c7fe86a"), Loc.Text("Replay_Open_close_64587a6"), Loc.Text("Replay_Open_gap_b4cf4da"), Loc.Text("Replay_Open_gap_445e94a"), Loc.Text("Replay_Relative_pp_292f60d"), Loc.Text("Replay_Source_perf_base_100_b158582"), Loc.Text("Replay_Trend_source_9832049"), Loc.Text("Replay_Source_rows_34fa110"), Loc.Text("Replay_Benchmark_comparison_383bbb1") };
        DailyGrid.Children.Clear(); DailyGrid.RowDefinitions.Clear(); DailyGrid.ColumnDefinitions.Clear();
        // Widths are picked by comparing localized heading text: 390 for the benchmark column, 175
        // for the performance-index and open-close columns, 125 for the rest.
        foreach (string heading in headings) DailyGrid.ColumnDefinitions.Add(new(new GridLength(heading == Loc.Text("Replay_Benchmark_comparison_383bbb1") ? 390 : heading == Loc.Text("Replay_Source_perf_base_100_b158582") || heading == Loc.Text("Replay_Open_close_64587a6") ? 175 : 125)));
        DailyGrid.RowDefinitions.Add(new(GridLength.Auto));
        for (int i = 0; i < headings.Length; i++) Cell(DailyGrid, 0, i, headings[i], true);
        // _page 1 takes rows 100 to 199 of _rows.
        var pageRows = _rows.Skip(_page * PageSize).Take(PageSize);
        int row = 0;
        foreach (LegacyDailyAnalysisRow analysis in pageRows)
        {
            LegacyDailySession session = analysis.Session;
            // Row 0 holds the headings, so data rows start at 1.
            row++; DailyGrid.RowDefinitions.Add(new(GridLength.Auto));
            // Lists at most ten source row numbers: a session with 14 rows shows ten, then "
            // (+4)".
            string[] values = { session.Date.ToString("yyyy-MM-dd"), Value(session.Open), Value(session.High), Value(session.Low), Value(session.Close), session.Volume?.ToString(CultureInfo.InvariantCulture) ?? "—", analysis.ReferenceDate?.ToString("yyyy-MM-dd") ?? "—", Value(analysis.ReferenceClose), Percent(analysis.ChangePercent), Percent(analysis.IntradayPercent), Value(analysis.OpeningGapPoints), Percent(analysis.OpeningGapPercent), Value(analysis.RelativePercent), Value(session.SourcePerformanceIndex), Percent(session.SourceTrendPercent), string.Join(", ", session.SourceRows.Take(10)) + (session.SourceRows.Count > 10 ? $" (+{session.SourceRows.Count - 10:N0})" : ""), analysis.Comparison };
            for (int column = 0; column < values.Length; column++) Cell(DailyGrid, row, column, values[column]);
        }
        // Recomputes the paging buttons after each redraw.
        SetPaging();
    }
    /// <summary>
    /// A transposed table: the first column holds field names and each further column is one
    /// session, up to five.
    /// </summary>
    private void DrawWeek()
    {
        WeekGrid.Children.Clear(); WeekGrid.RowDefinitions.Clear(); WeekGrid.ColumnDefinitions.Clear();
        WeekGrid.ColumnDefinitions.Add(new(new GridLength(180)));
        // The first five entries of _rows, reversed, so columns run in Analyze's original order.
        // Fewer rows give fewer columns.
        LegacyDailyAnalysisRow[] recent = _rows.Take(5).Reverse().ToArray();
        foreach (LegacyDailyAnalysisRow _ in recent) WeekGrid.ColumnDefinitions.Add(new(new GridLength(155)));
        string[] headings = { Loc.Text("Replay_Recorded_session_19abf37"), Loc.Text("Replay_ClosePrice"), Loc.Text("Replay_Change_c7fe86a"), Loc.Text("Replay_Volume_3b18e8e"), Loc.Text("Replay_OpenPrice"), Loc.Text("Replay_High_b1a5954"), Loc.Text("Replay_Low_a124947"), Loc.Text("Replay_Trend_source_99d0e4b"), Loc.Text("Replay_Previous_close_3f13c7d"), Loc.Text("Replay_Open_close_64587a6"), Loc.Text("Replay_Relative_pp_292f60d"), Loc.Text("Replay_Reference_date_2657cbe") };
        for (int r = 0; r < headings.Length; r++) { WeekGrid.RowDefinitions.Add(new(GridLength.Auto)); Cell(WeekGrid, r, 0, headings[r], true); }
        for (int c = 0; c < recent.Length; c++)
        {
            LegacyDailyAnalysisRow analysis = recent[c]; LegacyDailySession s = analysis.Session;
            string[] values = { s.Date.ToString("yyyy-MM-dd"), Value(s.Close), Percent(analysis.ChangePercent), s.Volume?.ToString(CultureInfo.InvariantCulture) ?? "—", Value(s.Open), Value(s.High), Value(s.Low), Percent(s.SourceTrendPercent), Value(analysis.ReferenceClose), Percent(analysis.IntradayPercent), Value(analysis.RelativePercent), analysis.ReferenceDate?.ToString("yyyy-MM-dd") ?? "—" };
            // The first value row holds the session date and is bolded like a heading.
            for (int r = 0; r < values.Length; r++) Cell(WeekGrid, r, c + 1, values[r], r == 0);
        }
    }
    /// <summary>
    /// Shows the review summary, then the current page of issues, one line each with row number,
    /// severity and message.
    /// </summary>
    private void ShowReview() { Loc.BindExpression(ReviewLabel, TextBlock.TextProperty, () => ReplayLocalization.Text(_reviewSummary) + "\n\n" + string.Join("\n", _issues.Skip(_issuePage * PageSize).Take(PageSize).Select(i => Loc.Format("Replay_Row_0_1_2_0b06f1d", i.Row, i.IsError ? Loc.Text("Replay_Error_7f2f6a1") : Loc.Text("Replay_Warning_e9c4556"), ReplayLocalization.Text(i.Message)))), "Replay_"); SetPaging(); }
    /// <summary>
    /// The week tab has no paging, so both buttons are disabled. The other tabs page through issues
    /// or sessions: with 250 items, page 1 shows 101 to 200 with Next enabled because 200 &lt; 250,
    /// and page 2 shows 201 to 250 with Next disabled.
    /// </summary>
    private void SetPaging()
    {
        if (ReferenceEquals(HistoryTabs.SelectedItem, WeekHistoryTab))
        {
            PreviousHistoryButton.IsEnabled = NextHistoryButton.IsEnabled = false;
            Loc.BindExpression(HistoryPageLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_recorded_sessions_2cd0661", Math.Min(5, _rows.Count)), "Replay_");
            return;
        }
        bool reviewing = ReferenceEquals(HistoryTabs.SelectedItem, ReviewHistoryTab);
        int page = reviewing ? _issuePage : _page;
        int count = reviewing ? _issues.Count : _rows.Count;
        PreviousHistoryButton.IsEnabled = page > 0;
        NextHistoryButton.IsEnabled = (page + 1) * PageSize < count;
        Loc.BindExpression(HistoryPageLabel, TextBlock.TextProperty, () => count > 0
            ? Loc.Format("Replay_0_1_N0_2_N0_of_3_N0_870a6e3", reviewing ? Loc.Text("Replay_Issues_30ce4cb") : Loc.Text("Replay_Sessions_e11e37a"), page * PageSize + 1, Math.Min((page + 1) * PageSize, count), count)
            : reviewing ? Loc.Text("Replay_No_source_issues_7d8a9c4") : Loc.Text("Replay_No_sessions_ee05217"), "Replay_");
    }
    /// <summary>
    /// Steps back on the list of the selected tab and redraws only that view.
    /// </summary>
    private void PreviousPage(object? sender, RoutedEventArgs e) { if (ReferenceEquals(HistoryTabs.SelectedItem, ReviewHistoryTab)) { if (_issuePage > 0) { _issuePage--; ShowReview(); } } else if (_page > 0) { _page--; DrawDaily(); } }
    /// <summary>
    /// Advances only while another page starts before the item count.
    /// </summary>
    private void NextPage(object? sender, RoutedEventArgs e) { if (ReferenceEquals(HistoryTabs.SelectedItem, ReviewHistoryTab)) { if ((_issuePage + 1) * PageSize < _issues.Count) { _issuePage++; ShowReview(); } } else if ((_page + 1) * PageSize < _rows.Count) { _page++; DrawDaily(); } }
}
