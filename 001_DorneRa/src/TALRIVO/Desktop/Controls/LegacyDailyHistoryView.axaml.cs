/*
 * Lists saved Daily legacy exchange copies, verifies and reviews the chosen one off the UI thread,
 * and shows its issues, a paged daily table and a five-session week view. Refresh and copy changes
 * run through Operate, which cancels any earlier load. LoadAsync checks the receipt, builds the
 * review and fills the selectors. Project then analyses the chosen series, date and benchmark in
 * the background and redraws both grids. The _updating flag keeps the selection handlers quiet
 * while code sets selectors, and Stop cancels both token sources and blocks any later work.
 */
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TALRIVO.Desktop.Controls;

public partial class LegacyDailyHistoryView : UserControl
{
    private LegacyExchangeLibrary? _library;
    /// <summary>
    /// _operation belongs to the running load or refresh and _projection to the running analysis;
    /// each is replaced when a newer one starts and cleared only by the task that still owns it.
    /// </summary>
    private CancellationTokenSource? _operation, _projection;
    private TALRIVO.Persistence.LegacyDailyReview? _review;
    /// <summary>
    /// Holds the analysis rows in reverse of the order Analyze returns them; DrawDaily pages
    /// through them and DrawWeek uses the first five.
    /// </summary>
    private IReadOnlyList<LegacyDailyAnalysisRow> _rows = [];
    private IReadOnlyList<LegacyDailyIssue> _issues = [];
    private string _reviewSummary = "";
    /// <summary>
    /// Zero-based page indexes, kept separately for the daily rows and the review issues.
    /// </summary>
    private int _page, _issuePage;
    /// <summary>
    /// Set by Stop and not cleared here, so later refreshes, loads and projections return early or
    /// discard their results.
    /// </summary>
    private bool _stopped;
    /// <summary>
    /// True while code itself changes selector items or selection, so the change handlers do not
    /// start loads or projections for those changes.
    /// </summary>
    private bool _updating;
    /// <summary>
    /// Shared by both paged lists, so page 2 shows items 201–300.
    /// </summary>
    private const int PageSize = 100;

    /// <summary>
    /// Each tab pages a different list, so the buttons and page label are recomputed whenever the
    /// tab changes.
    /// </summary>
    public LegacyDailyHistoryView(){ InitializeComponent(); HistoryTabs.SelectionChanged += (_, _) => SetPaging(); }
    /// <summary>
    /// Must run before RefreshAsync; without a library a refresh returns without doing anything.
    /// </summary>
    public void Configure(string root) => _library = new LegacyExchangeLibrary(Path.Combine(root, "legacy-exchanges"));
    public void Stop() { _stopped = true; _operation?.Cancel(); _projection?.Cancel(); }

    public async Task RefreshAsync(Guid? preferredCopy = null)
    {
        if (_library is null || _stopped) return;
        // An explicit copy id takes priority; otherwise the current selection's id is captured
        // here, before ClearHistory empties the selectors.
        Guid? selected = preferredCopy ?? (CopySelector.SelectedItem as CopyChoice)?.Entry.Receipt.Id;
        await Operate(async token =>
        {
            ClearHistory(); SourceLabel.Text = "Verifying saved source copies…";
            var copies = await Task.Run(() => _library.ListAsync(token), token);
            token.ThrowIfCancellationRequested();
            _updating = true;
            // Only Daily-family copies are offered. The earlier selection is restored by id, and
            // when it has no match the selector ends up with nothing selected.
            try { CopySelector.ItemsSource = copies.Where(e => e.Receipt.Family == LegacyExchangeFamily.Daily).Select(e => new CopyChoice(e)).ToArray(); CopySelector.SelectedItem = CopySelector.Items.OfType<CopyChoice>().FirstOrDefault(c => selected is { } id && c.Entry.Receipt.Id == id); }
            finally { _updating = false; }
            // With no selection the message says either that nothing was chosen yet or that the
            // requested copy is no longer listed.
            if (CopySelector.SelectedItem is CopyChoice choice) await LoadAsync(choice, token); else SourceLabel.Text = preferredCopy is null ? "Choose a saved Daily copy. Import one from Parameters → Legacy import & export." : "The requested Daily copy is unavailable. Refresh or import it again.";
        });
    }
    /// <summary>
    /// An async void event handler; exceptions are absorbed inside Operate, so none escape to the
    /// dispatcher.
    /// </summary>
    private async void RefreshCopies(object? sender, RoutedEventArgs e) => await RefreshAsync();
    private async void CopyChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Skips selection changes made while RefreshAsync repopulates the list, because
        // RefreshAsync loads the copy itself.
        if (_updating) return;
        var selected = CopySelector.SelectedItem as CopyChoice;
        await Operate(async token => { ClearHistory(); if (selected is not null) await LoadAsync(selected, token); });
    }

    /// <summary>
    /// Cancellation ends silently. Other exceptions are shown only if this is still the current
    /// operation and the view is not stopped; a superseded operation's error is dropped. The
    /// refresh button comes back only when the current operation finishes.
    /// </summary>
    private async Task Operate(Func<CancellationToken, Task> action)
    {
        if (_stopped) return;
        _operation?.Cancel();
        // The token source is disposed when this method returns, and the reference comparisons
        // below tell whether a newer operation has replaced it.
        using var operation = new CancellationTokenSource();
        _operation = operation; RefreshCopiesButton.IsEnabled = false;
        try { await action(operation.Token); }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (_operation == operation && !_stopped) { ClearHistory(); SourceLabel.Text = "Daily source unavailable: " + ex.Message; }
        catch (Exception) { }
        finally { if (_operation == operation) { _operation = null; RefreshCopiesButton.IsEnabled = !_stopped; } }
    }

    private async Task LoadAsync(CopyChoice choice, CancellationToken token)
    {
        SourceLabel.Text = "Reading and reviewing the verified Daily copy…";
        var review = await Task.Run(async () =>
        {
            var (receipt, dataset) = await LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token);
            // The copy is re-read from disk and compared with the receipt listed earlier. A
            // mismatch throws IOException, which Operate shows as "Daily source unavailable".
            if (receipt != choice.Entry.Receipt) throw new IOException("Source receipt changed. Refresh copies.");
            return LegacyDailyHistory.Review(dataset, token);
        }, token);
        token.ThrowIfCancellationRequested();
        if (_stopped) return;
        _review = review;
        // Shows only the first eight hex digits of the id in "N" format, which has no dashes; the
        // tooltip holds the full id.
        SourceLabel.Text = $"{choice.Entry.Receipt.OriginalName} · {review.SourceRowCount:N0} source rows · saved copy {choice.Entry.Receipt.Id.ToString("N")[..8]}";
        ToolTip.SetTip(SourceLabel, $"Copy {choice.Entry.Receipt.Id:N}\nSHA-256 {review.Sha256}");
        var errorCount = review.Issues.Count(i => i.IsError);
        var warningCount = review.Issues.Count - errorCount;
        // Descending on IsError puts errors (true) before warnings, and each group is ordered by
        // source row.
        _issues = [.. review.Issues.OrderByDescending(i => i.IsError).ThenBy(i => i.Row)];
        _issuePage = 0;
        _reviewSummary =
            $"{errorCount:N0} errors · {warningCount:N0} warnings · {review.Sessions.Count:N0} distinct label/date rows\n" +
            $"Copy {choice.Entry.Receipt.Id:N} · saved {choice.Entry.Receipt.ImportedUtc:yyyy-MM-dd HH:mm} UTC\n" +
            $"SHA-256 {review.Sha256}\n\n" +
            "Trend (source) = positive source perf − 100; perf zero or absent means unknown. Open → close is computed independently from prices.\n" +
            "Prices equal to zero and missing prices remain unknown. Negative finite prices are retained; percentage calculations require positive prices.\n" +
            "Identical duplicates retain all source row numbers. Conflicts block the complete source. Original XML.zip remains available in Legacy import & export.\n\n" +
            "Errors are listed first, followed by source warnings. All issues are available through Previous / Next.";
        ShowReview();
        HistorySelectors.IsEnabled = review.CanAnalyze;
        // A review that cannot be analysed leaves the selectors disabled and switches to the
        // review tab, so nothing is projected.
        if (!review.CanAnalyze)
        {
            SummaryLabel.Text = errorCount > 0 ? $"{errorCount:N0} source errors block analysis of the complete file. Review the source, correct it externally, then import a new copy." : "This source has no sessions.";
            HistoryTabs.SelectedItem = ReviewHistoryTab;
            return;
        }

        // The selectors are filled with the handlers suppressed, and Project then runs once for
        // the final selection rather than once for each change.
        _updating = true;
        try
        {
            // Series names are made distinct and sorted with ordinal comparison, so case
            // differences count as different series.
            var series = review.Sessions.Select(s => s.Series).Distinct(StringComparer.Ordinal).OrderBy(s => s, StringComparer.Ordinal).ToArray();
            SeriesSelector.ItemsSource = series; SeriesSelector.SelectedIndex = 0;
            // The first entry carries a null series, shown as "No benchmark", and it is the
            // default.
            BenchmarkSelector.ItemsSource = new[] { new BenchmarkChoice(null) }.Concat(series.Select(s => new BenchmarkChoice(s))).ToArray();
            BenchmarkSelector.SelectedIndex = 0;
            SetDates();
            HistoryTabs.SelectedItem = DailyHistoryTab;
        }
        finally { _updating = false; }
        Project();
    }

    /// <summary>
    /// Cancels any running projection and returns every field, grid and selector to the empty
    /// state. Selectors are cleared with _updating set so that no handler reloads.
    /// </summary>
    private void ClearHistory()
    {
        _projection?.Cancel();
        _review = null;
        _rows = [];
        _issues = [];
        _reviewSummary = "";
        _page = _issuePage = 0;
        HistorySelectors.IsEnabled = false;
        DailyGrid.Children.Clear();
        WeekGrid.Children.Clear();
        _updating = true;
        try
        {
            SeriesSelector.ItemsSource = null;
            DateSelector.ItemsSource = null;
            BenchmarkSelector.ItemsSource = null;
        }
        finally { _updating = false; }
        SummaryLabel.Text = "No historical source loaded.";
        ReviewLabel.Text = "No source reviewed.";
        SetPaging();
    }

    private void SetDates()
    {
        var previous = DateSelector.SelectedItem as DateOnly?;
        // Dates for the selected series, newest first; with no review the list is empty.
        DateOnly[] dates = _review is null ? [] : _review.Sessions.Where(s => s.Series == SeriesSelector.SelectedItem as string).Select(s => s.Date).OrderDescending().ToArray();
        DateSelector.ItemsSource = dates;
        // Keeps the earlier date when the new series also has it; otherwise falls back to the
        // newest date, or default when there are none.
        DateSelector.SelectedItem = previous is { } old && dates.Contains(old) ? old : dates.FirstOrDefault();
    }

    /// <summary>
    /// Rebuilds the date list without firing ProjectionChanged, then projects once.
    /// </summary>
    private void SeriesChanged(object? sender, SelectionChangedEventArgs e) { if (!_updating) { _updating = true; try { SetDates(); } finally { _updating = false; } Project(); } }
    private void ProjectionChanged(object? sender, SelectionChangedEventArgs e) { if (!_updating) Project(); }

    /// <summary>
    /// Returns quietly unless an analysable review, a series and a date are all selected. Earlier
    /// results are cleared before the new calculation, so stale rows never sit under a new
    /// selection.
    /// </summary>
    private async void Project()
    {
        if (_review is not { CanAnalyze: true } review || SeriesSelector.SelectedItem is not string series || DateSelector.SelectedItem is not DateOnly date) return;
        _projection?.Cancel();
        using var projection = new CancellationTokenSource();
        _projection = projection;
        var benchmark = (BenchmarkSelector.SelectedItem as BenchmarkChoice)?.Series;
        _rows = [];
        _page = 0;
        DailyGrid.Children.Clear(); WeekGrid.Children.Clear();
        SetPaging();
        SummaryLabel.Text = "Calculating historical sessions…";
        try
        {
            // The rows are reversed on the worker thread so that _rows holds them in reverse of
            // the order Analyze returns them.
            var rows = await Task.Run(() => LegacyDailyHistory.Analyze(review, series, date, benchmark, projection.Token).Reverse().ToArray(), projection.Token);
            projection.Token.ThrowIfCancellationRequested();
            // A new load may have replaced the review while the analysis ran; in that case these
            // rows are discarded.
            if (_stopped || _review != review) return;
            _rows = rows;
            SummaryLabel.Text = $"{series} · {_rows.Count:N0} recorded sessions through {date:yyyy-MM-dd} · changes use the previous recorded close. Opening gap uses daily open; intraday gap filling is unknown.";
            DrawWeek(); DrawDaily();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex) when (_projection == projection && !_stopped) { SummaryLabel.Text = "Historical analysis unavailable: " + ex.Message; }
        catch (Exception) { }
        finally { if (_projection == projection) _projection = null; }
    }

    /// <summary>
    /// Formats with up to four decimals in the invariant culture, so 12.50 becomes "12.5" and null
    /// becomes "—".
    /// </summary>
    private static string Value(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
    private static string Percent(decimal? value) => value is null ? "—" : Value(value) + "%";

    private static void Cell(Grid grid, int row, int column, string text, bool heading = false)
    {
        // Long text is trimmed with an ellipsis, and the tooltip keeps the full value readable.
        var tb = new TextBlock { Text = text, FontWeight = heading ? FontWeight.SemiBold : FontWeight.Normal, TextTrimming = TextTrimming.CharacterEllipsis };
        ToolTip.SetTip(tb, text);
        var cell = new Border { Child = tb, Padding = new Thickness(8), BorderBrush = Brushes.DimGray, BorderThickness = new Thickness(0, 0, 0, .5) };
        Grid.SetRow(cell, row); Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
    }

    private void DrawDaily()
    {
        string[] heads =
        {
            "Source date", "Open", "High", "Low", "Close", "Volume", "Previous date", "Previous close", "Change %", "Open → close %", "Open gap",
            "Open gap %", "Relative (pp)", "Source perf (base 100)", "Trend (source) %", "Source rows", "Benchmark comparison"
        };
        DailyGrid.Children.Clear();
        DailyGrid.RowDefinitions.Clear();
        DailyGrid.ColumnDefinitions.Clear();
        // Column widths are fixed: the comparison column is 390, the perf and open → close columns
        // 175, and all others 125.
        foreach (var head in heads) DailyGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(head == "Benchmark comparison" ? 390 : head is "Source perf (base 100)" or "Open → close %" ? 175 : 125)));
        DailyGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        for (int column = 0; column < heads.Length; column++) Cell(DailyGrid, 0, column, heads[column], true);
        int r = 0;
        // Grid row 0 is the header, so data rows start at 1. On page 1 this draws _rows items
        // 100–199.
        foreach (LegacyDailyAnalysisRow row in _rows.Skip(_page * PageSize).Take(PageSize))
        {
            LegacyDailySession s = row.Session;
            r++;
            DailyGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            string[] values =
            {
                s.Date.ToString("yyyy-MM-dd"), Value(s.Open), Value(s.High), Value(s.Low), Value(s.Close), s.Volume?.ToString(CultureInfo.InvariantCulture) ?? "—",
                row.ReferenceDate?.ToString("yyyy-MM-dd") ?? "—", Value(row.ReferenceClose), Percent(row.ChangePercent), Percent(row.IntradayPercent), Value(row.OpeningGapPoints),
                Percent(row.OpeningGapPercent), Value(row.RelativePercent), Value(s.SourcePerformanceIndex), Percent(s.SourceTrendPercent),
                string.Join(", ", s.SourceRows.Take(10)) + (s.SourceRows.Count > 10 ? $" (+{s.SourceRows.Count - 10:N0})" : ""), row.Comparison
            };
            for (int column = 0; column < values.Length; column++) Cell(DailyGrid, r, column, values[column]);
        }
        SetPaging();
    }

    private void DrawWeek()
    {
        WeekGrid.Children.Clear(); WeekGrid.RowDefinitions.Clear(); WeekGrid.ColumnDefinitions.Clear();
        WeekGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(180)));
        // Takes the first five entries of _rows and reverses them, so the columns run in the order
        // Analyze returned those sessions.
        LegacyDailyAnalysisRow[] rows = _rows.Take(5).Reverse().ToArray();
        foreach (var _ in rows) WeekGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(155)));
        string[] heads = { "Recorded session", "Close", "Change %", "Volume", "Open", "High", "Low", "Trend (source)", "Previous close", "Open → close %", "Relative (pp)", "Reference date" };
        // The week view is transposed: each row is a field and each column after the first is a
        // session.
        for (int row = 0; row < heads.Length; row++) { WeekGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto)); Cell(WeekGrid, row, 0, heads[row], true); }
        for (int column = 0; column < rows.Length; column++)
        {
            var row = rows[column]; LegacyDailySession s = row.Session;
            string[] values = { s.Date.ToString("yyyy-MM-dd"), Value(s.Close), Percent(row.ChangePercent), s.Volume?.ToString(CultureInfo.InvariantCulture) ?? "—", Value(s.Open), Value(s.High), Value(s.Low), Percent(s.SourceTrendPercent), Value(row.ReferenceClose), Percent(row.IntradayPercent), Value(row.RelativePercent), row.ReferenceDate?.ToString("yyyy-MM-dd") ?? "—" };
            // The first row (the session date) is drawn as a heading in every session column.
            for (int r = 0; r < values.Length; r++) Cell(WeekGrid, r, column + 1, values[r], r == 0);
        }
    }

    private void ShowReview()
    {
        // Shows the fixed summary followed by the current page of issues.
        ReviewLabel.Text = _reviewSummary + "\n\n" + string.Join("\n", _issues.Skip(_issuePage * PageSize).Take(PageSize).Select(i => $"Row {i.Row} · {(i.IsError ? "Error" : "Warning")} · {i.Message}"));
        SetPaging();
    }

    private void SetPaging()
    {
        // The week tab has no paging; it reports up to five sessions.
        if (HistoryTabs.SelectedItem == WeekHistoryTab) { PreviousHistoryButton.IsEnabled = NextHistoryButton.IsEnabled = false; HistoryPageLabel.Text = $"{Math.Min(5, _rows.Count)} recorded sessions"; return; }
        bool review = HistoryTabs.SelectedItem == ReviewHistoryTab;
        int page = review ? _issuePage : _page, count = review ? _issues.Count : _rows.Count;
        PreviousHistoryButton.IsEnabled = page > 0;
        NextHistoryButton.IsEnabled = (page + 1) * PageSize < count;
        // With page 1 and 250 rows the label reads "Sessions 101–200 of 250", and Next stays
        // enabled because 200 < 250.
        HistoryPageLabel.Text = count == 0 ? review ? "No source issues" : "No sessions" : $"{(review ? "Issues" : "Sessions")} {page * PageSize + 1:N0}–{Math.Min((page + 1) * PageSize, count):N0} of {count:N0}";
    }

    /// <summary>
    /// Steps back on whichever list the active tab shows, doing nothing on the first page.
    /// </summary>
    private void PreviousPage(object? sender, RoutedEventArgs e) { if (HistoryTabs.SelectedItem == ReviewHistoryTab) { if (_issuePage > 0) { _issuePage--; ShowReview(); } } else if (_page > 0) { _page--; DrawDaily(); } }
    /// <summary>
    /// Advances only while another page exists, using the same bound as SetPaging.
    /// </summary>
    private void NextPage(object? sender, RoutedEventArgs e) { if (HistoryTabs.SelectedItem == ReviewHistoryTab) { if ((_issuePage + 1) * PageSize < _issues.Count) { _issuePage++; ShowReview(); } } else if ((_page + 1) * PageSize < _rows.Count) { _page++; DrawDaily(); } }
    /// <summary>
    /// ToString supplies the selector text: name, row count, import time in UTC and a short id.
    /// </summary>
    private sealed record CopyChoice(LegacyExchangeEntry Entry) { public override string ToString() => $"{Entry.Receipt.OriginalName} · {Entry.Receipt.Rows:N0} rows · {Entry.Receipt.ImportedUtc:yyyy-MM-dd HH:mm} UTC · {Entry.Receipt.Id.ToString("N")[..8]}"; }
    private sealed record BenchmarkChoice(string? Series) { public override string ToString() => Series ?? "No benchmark"; }
}
