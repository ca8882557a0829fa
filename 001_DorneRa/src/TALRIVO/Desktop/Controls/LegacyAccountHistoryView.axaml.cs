/*
 * Lists saved Accounts-family legacy exchange copies, re-reads and reviews the chosen copy off the
 * UI thread, and shows the result. The user then picks an account and date to see projected
 * values, a net-value curve, a paged observation grid and a paged issue list. Refresh and copy
 * changes run through Operate, which cancels the previous operation. Account and date changes run
 * through Project, which cancels the previous calculation. The _updating flag mutes selection
 * handlers while code fills selectors, _stopped blocks new work once Stop is called, and page
 * counters are shared between the drawing methods, SetPaging and the Previous/Next handlers.
 */
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using System.Globalization;
using System.IO;

namespace TALRIVO.Desktop.Controls;

public partial class LegacyAccountHistoryView : UserControl
{
    /// <summary>
    /// Null until Configure is called; RefreshAsync returns immediately while it is null.
    /// </summary>
    private LegacyExchangeLibrary? _library;
    /// <summary>
    /// Each field holds the token source of the newest run of its kind; a finishing run clears the
    /// field only if it is still that newest run.
    /// </summary>
    private CancellationTokenSource? _operation, _calculation;
    /// <summary>
    /// _stopped is set by Stop and never reset here; _updating is true while selectors are changed
    /// in code, so their change handlers return early.
    /// </summary>
    private bool _stopped, _updating;
    private LegacyAccountReview? _review;
    /// <summary>
    /// Observations of the current projection in reversed date order, sliced into pages of PageSize
    /// for the grid.
    /// </summary>
    private IReadOnlyList<LegacyAccountObservation> _rows = [];
    /// <summary>
    /// Observation count per date, read for the last grid column; it must come from the same
    /// projection as _rows, because the grid looks each row's date up by indexer.
    /// </summary>
    private IReadOnlyDictionary<DateOnly, int> _dateObservationCounts = new Dictionary<DateOnly, int>();
    private LegacyAccountHistoryProjection? _projection;
    private IReadOnlyList<LegacyAccountIssue> _issues = [];
    private string _reviewSummary = "";
    /// <summary>
    /// Zero-based page indexes, one for the observation grid and one for the issue list, kept
    /// independently.
    /// </summary>
    private int _page, _issuePage;
    /// <summary>
    /// Shared page size for both lists; 250 items give pages 0, 1 and 2, the last showing items
    /// 201–250.
    /// </summary>
    private const int PageSize = 100;

    public LegacyAccountHistoryView()
    {
        InitializeComponent();
        // Tabs page different lists, so the buttons and the page label are recomputed for
        // whichever tab is now selected.
        HistoryTabs.SelectionChanged += (_, _) => SetPaging();
    }
    public void Configure(string root) => _library = new(Path.Combine(root, "legacy-exchanges"));
    /// <summary>
    /// Cancels any running load and calculation; since _stopped stays set, later refreshes and
    /// operations do nothing.
    /// </summary>
    public void Stop() { _stopped = true; _operation?.Cancel(); _calculation?.Cancel(); }
    public async Task RefreshAsync(Guid? preferredCopy = null)
    {
        if (_library == null || _stopped) return;
        // The copy to reselect after listing is an explicit preferredCopy, otherwise the receipt
        // Id of the current selection.
        var selected = preferredCopy ?? (CopySelector.SelectedItem as CopyChoice)?.Entry.Receipt.Id;
        await Operate(async token =>
        {
            ClearHistory();
            SourceLabel.Text = "Verifying saved source copies…";
            // Listing runs on the thread pool; the token is checked again afterwards because a
            // superseded run may still finish the list.
            var entries = await Task.Run(() => _library.ListAsync(token), token);
            token.ThrowIfCancellationRequested();
            // Setting ItemsSource and SelectedItem raises CopyChanged, which would start a second
            // Operate and cancel this one.
            _updating = true;
            try
            {
                CopySelector.ItemsSource = entries.Where(e => e.Receipt.Family == LegacyExchangeFamily.Accounts)
                    .Select(e => new CopyChoice(e)).ToArray();
                // If the remembered Id is no longer listed, nothing is selected and the message
                // below explains why.
                CopySelector.SelectedItem = CopySelector.Items.OfType<CopyChoice>()
                    .FirstOrDefault(c => c.Entry.Receipt.Id == selected);
            }
            finally { _updating = false; }
            if (CopySelector.SelectedItem is CopyChoice c) await LoadAsync(c, token);
            else SourceLabel.Text = preferredCopy == null
                ? "Choose a saved Accounts copy. Import one from Parameters → Legacy import & export."
                : "The requested Accounts copy is unavailable. Refresh or import it again.";
        });
    }
    private async void RefreshCopies(object? sender, RoutedEventArgs e) => await RefreshAsync();
    private async void CopyChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Ignores selection changes made by RefreshAsync itself.
        if (_updating) return;
        // Captured before Operate runs, so the load uses the item selected at the time of the
        // event.
        var selected = CopySelector.SelectedItem as CopyChoice;
        await Operate(async token =>
        {
            ClearHistory();
            if (selected != null) await LoadAsync(selected, token);
        });
    }
    /// <summary>
    /// Cancels the previous operation, then runs the action with a fresh token while the refresh
    /// button is disabled. Cancellation is swallowed. Other errors clear the view and show their
    /// message, but only if this run is still current and the view is not stopped, so a superseded
    /// run cannot overwrite a newer one's display.
    /// </summary>
    private async Task Operate(Func<CancellationToken, Task> action)
    {
        if (_stopped) return;
        _operation?.Cancel();
        using var operation = new CancellationTokenSource();
        _operation = operation;
        RefreshCopiesButton.IsEnabled = false;
        try { await action(operation.Token); }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            if (_operation == operation && !_stopped)
            {
                ClearHistory();
                SourceLabel.Text = "Accounts source unavailable: " + ex.Message;
            }
        }
        finally
        {
            // Only the current run re-enables the button; a superseded run leaves it disabled for
            // the newer run still in progress.
            if (_operation == operation) { _operation = null; RefreshCopiesButton.IsEnabled = !_stopped; }
        }
    }
    private async Task LoadAsync(CopyChoice choice, CancellationToken token)
    {
        SourceLabel.Text = "Reading and reviewing the verified Accounts copy…";
        // The copy is inspected again rather than trusting the listed entry, and both reading and
        // review happen on the thread pool.
        var review = await Task.Run(async () =>
        {
            var (receipt, dataset) = await LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token);
            // If the receipt read now differs from the listed one, the file changed since listing;
            // the IOException reaches Operate, which shows it as the source being unavailable.
            if (receipt != choice.Entry.Receipt)
                throw new IOException("Source receipt changed. Refresh copies.");
            return LegacyAccountHistory.Review(dataset, token);
        }, token);
        token.ThrowIfCancellationRequested();
        if (_stopped) return;
        _review = review;
        // The short Id is the first 8 characters of the hyphen-free 32-digit "N" format.
        SourceLabel.Text = $"{choice.Entry.Receipt.OriginalName} · {review.SourceRowCount:N0} source rows · saved copy {choice.Entry.Receipt.Id.ToString("N")[..8]}";
        ToolTip.SetTip(SourceLabel,
            $"Copy {choice.Entry.Receipt.Id:N}\nSHA-256 {review.Sha256}");
        // Counts errors only; warnings are the remaining issues, as used in the summary.
        var issues = review.Issues.Count(i => i.IsError);
        // Descending on a bool puts errors (true) before warnings, each group then ordered by
        // source row.
        _issues = review.Issues.OrderByDescending(i => i.IsError)
            .ThenBy(i => i.Row).ToArray();
        _issuePage = 0;
        _reviewSummary =
            $"{issues:N0} errors · {review.Issues.Count - issues:N0} warnings · {review.Observations.Count:N0} distinct observations\n" +
            $"Copy {choice.Entry.Receipt.Id:N} · saved {choice.Entry.Receipt.ImportedUtc:yyyy-MM-dd HH:mm} UTC\n" +
            $"SHA-256 {review.Sha256}\n\n" +
            "Only calendar dates are available; file order is not intraday chronology. " +
            "Distinct observations on the same date are all retained. Cards initially show only values shared by all observations; a source row can be selected explicitly. The net-value curve always uses shared values.\n" +
            "Zero and negative amounts are retained; absent amounts remain unknown. Realized and unrealized P&L retain their source meaning and unknown reset periods. Currency and connection are unknown. No observations become broker balances, fills or trading risk.\n" +
            "Errors block the complete source. Original XML.zip remains available in Legacy import & export. All issues are accessible through Previous / Next.";
        ShowReview();
        HistorySelectors.IsEnabled = review.CanAnalyze;
        if (!review.CanAnalyze)
        {
            SummaryLabel.Text = issues > 0
                ? $"{issues:N0} source errors block analysis of the complete file. Correct the original externally and import a new copy."
                : "This source has no observations.";
            // Switching to the Review tab shows the issues that block analysis.
            HistoryTabs.SelectedItem = ReviewTab;
            return;
        }

        _updating = true;
        try
        {
            // Distinct accounts in ordinal order; one is preselected only when there is exactly
            // one, otherwise Project shows the prompt to choose an account.
            var accounts = review.Observations.Select(o => o.Account).Distinct(StringComparer.Ordinal)
                .Order(StringComparer.Ordinal).ToArray();
            HistoryAccountSelector.ItemsSource = accounts;
            HistoryAccountSelector.SelectedItem = accounts.Length == 1 ? accounts[0] : null;
            SetDates();
            HistoryTabs.SelectedItem = OverviewTab;
        }
        finally { _updating = false; }
        // Runs once after _updating is cleared, because the selector changes above were muted.
        Project();
    }
    private void ClearValues()
    {
        // Cancelling here makes an in-flight Project discard its result after its await.
        _calculation?.Cancel();
        _projection = null;
        _rows = [];
        _dateObservationCounts = new Dictionary<DateOnly, int>();
        _page = 0;
        Value(NetValueLabel, FreeCashLabel, BuyingPowerLabel, LeverageLabel, RealisedLabel, UnrealisedLabel);
        BalanceScopeLabel.Text = "Choose a source account.";
        CurveRangeLabel.Text = CurveStartLabel.Text = CurveEndLabel.Text = "";
        EquityChart.SetDates([]);
        ObservationsGrid.Children.Clear();
        void Value(params TextBlock[] values)
        {
            foreach (var value in values)
            {
                value.Text = "—";
                ToolTip.SetTip(value, null);
            }
        }
        SetPaging();
    }
    private void ClearHistory()
    {
        ClearValues();
        _review = null;
        _issues = [];
        _reviewSummary = "";
        _issuePage = 0;
        HistorySelectors.IsEnabled = false;
        // Setting ItemsSource to null can raise selection changes, which must not start Project or
        // ShowValues on cleared state.
        _updating = true;
        try
        {
            HistoryAccountSelector.ItemsSource = null;
            HistoryDateSelector.ItemsSource = null;
            ObservationSelector.ItemsSource = null;
        }
        finally { _updating = false; }
        SummaryLabel.Text = "No account history loaded.";
        ReviewLabel.Text = "No source reviewed.";
        SetPaging();
    }
    private void SetDates()
    {
        // A date still present for the new account stays selected; otherwise the newest date is
        // chosen, because the list is sorted descending.
        var previous = HistoryDateSelector.SelectedItem is DateOnly d ? d : (DateOnly?)null;
        var dates = _review?.Observations
            .Where(o => o.Account == HistoryAccountSelector.SelectedItem as string)
            .Select(o => o.Date).Distinct().OrderDescending().ToArray() ?? [];
        HistoryDateSelector.ItemsSource = dates;
        HistoryDateSelector.SelectedItem = dates.Length == 0 ? null :
            previous is { } p && dates.Contains(p) ? p : dates[0];
        // Emptied here and refilled by Project for the chosen date.
        ObservationSelector.ItemsSource = null;
    }
    private void AccountChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updating) return;
        _updating = true;
        // Refilling dates under _updating stops DateChanged from also calling Project, so it runs
        // once below.
        try { SetDates(); } finally { _updating = false; }
        Project();
    }
    private void DateChanged(object? sender, SelectionChangedEventArgs e) { if (!_updating) Project(); }
    /// <summary>
    /// Clears values (which cancels any running calculation), checks that the review can be
    /// analyzed and that an account and date are chosen, then runs Analyze on the thread pool.
    /// After the await, the result is dropped if it was cancelled, the view stopped, or a newer
    /// copy replaced _review meanwhile.
    /// </summary>
    private async void Project()
    {
        ClearValues();
        _updating = true;
        try { ObservationSelector.ItemsSource = null; } finally { _updating = false; }
        if (_review is not { CanAnalyze: true } ||
            HistoryAccountSelector.SelectedItem is not string account ||
            HistoryDateSelector.SelectedItem is not DateOnly date)
        {
            SummaryLabel.Text = "Choose a source account to inspect its saved observations.";
            return;
        }
        using var calculation = new CancellationTokenSource();
        _calculation = calculation;
        SummaryLabel.Text = "Calculating account history…";
        try
        {
            // Captured so the check after the await can detect that another copy was loaded.
            var review = _review;
            var projection = await Task.Run(() => LegacyAccountHistory.Analyze(review, account, date, calculation.Token), calculation.Token);
            calculation.Token.ThrowIfCancellationRequested();
            if (_stopped || _review != review) return;
            _projection = projection;
            _dateObservationCounts = projection.Dates.ToDictionary(d => d.Date, d => d.Observations.Count);
            // The grid lists dates in the reverse of projection.Dates, whose first and latest
            // entries the curve labels use as start and end.
            _rows = projection.Dates.Reverse().SelectMany(d => d.Observations).ToArray();
            _page = 0;
            SummaryLabel.Text = $"{account} · {_rows.Count:N0} observations on {projection.Dates.Count:N0} dates through {date:yyyy-MM-dd} · currency unknown";
            var latest = projection.Latest;
            _updating = true;
            try
            {
                // The first choice, with a null observation, stands for the shared values; the
                // others are the latest date's observations. Index 1 picks the sole observation
                // when there is exactly one, otherwise the shared entry.
                ObservationSelector.ItemsSource = latest is null
                    ? Array.Empty<ObservationChoice>()
                    : new[] { new ObservationChoice(null) }
                        .Concat(latest.Observations.Select(o => new ObservationChoice(o))).ToArray();
                ObservationSelector.SelectedIndex = latest?.Observations.Count == 1 ? 1 : 0;
            }
            finally { _updating = false; }
            ShowValues();
            EquityChart.SetDates(projection.Dates);
            // Dates without a common net value are counted as unknown or ambiguous; 10 dates with
            // 7 points give "7 … · 3 …".
            var points = projection.Dates.Where(d => d.CommonValues.NetValue is not null).ToArray();
            CurveRangeLabel.Text = $"{points.Length:N0} dates with a common net value · {projection.Dates.Count - points.Length:N0} dates unknown or ambiguous" +
                (points.Length == 0 ? "" : $" · range {Value(points.Min(d => d.CommonValues.NetValue))} to {Value(points.Max(d => d.CommonValues.NetValue))}");
            CurveStartLabel.Text = projection.Dates.FirstOrDefault()?.Date.ToString("yyyy-MM-dd") ?? "";
            CurveEndLabel.Text = latest?.Date.ToString("yyyy-MM-dd") ?? "";
            DrawObservations();
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            if (_calculation == calculation && !_stopped)
                SummaryLabel.Text = "Account analysis unavailable: " + ex.Message;
        }
        finally { if (_calculation == calculation) _calculation = null; }
    }
    private void ObservationChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_updating) ShowValues();
    }
    private void ShowValues()
    {
        // Without a latest date there is nothing to show.
        if (_projection?.Latest is not { } latest) return;
        var choice = ObservationSelector.SelectedItem as ObservationChoice;
        // An explicitly selected observation supplies its own values; the shared entry or no
        // selection falls back to the latest date's common values.
        var values = choice?.Observation?.Values ?? latest.CommonValues;
        BalanceScopeLabel.Text = $"{_projection.Account} · source date {latest.Date:yyyy-MM-dd} · " +
            (choice?.Observation is { } o
                ? "explicit source rows " + string.Join(", ", o.SourceRows.Take(10))
                : $"shared values across {latest.Observations.Count} observations; intraday order unknown") +
            " · currency unknown";
        // Both arrays must stay in the same order, because index i pairs each value with its
        // label.
        var items = new[] { values.NetValue, values.FreeCash, values.BuyingPower, values.Leverage, values.Realised, values.Unrealised };
        var labels = new[] { NetValueLabel, FreeCashLabel, BuyingPowerLabel, LeverageLabel, RealisedLabel, UnrealisedLabel };
        for (var i = 0; i < labels.Length; i++)
        {
            labels[i].Text = Value(items[i]);
            ToolTip.SetTip(labels[i], Value(items[i]) + "\n" + BalanceScopeLabel.Text);
        }
    }
    /// <summary>
    /// G29 with the invariant culture prints the decimal without grouping or culture-specific
    /// separators; null prints a dash, meaning unknown.
    /// </summary>
    private static string Value(decimal? value)
        => value?.ToString("G29", CultureInfo.InvariantCulture) ?? "—";
    /// <summary>
    /// Each cell trims long text with an ellipsis but keeps the full text in its tooltip.
    /// </summary>
    private static void Cell(Grid grid, int row, int column, string text, bool heading = false)
    {
        var label = new TextBlock { Text = text, FontWeight = heading ? FontWeight.SemiBold : FontWeight.Normal, TextTrimming = TextTrimming.CharacterEllipsis };
        ToolTip.SetTip(label, text);
        var border = new Border { Child = label, Padding = new Thickness(8), BorderBrush = Brushes.DimGray, BorderThickness = new Thickness(0, 0, 0, .5) };
        Grid.SetRow(border, row); Grid.SetColumn(border, column);
        grid.Children.Add(border);
    }
    private void DrawObservations()
    {
        // The grid is rebuilt from scratch for each page.
        ObservationsGrid.Children.Clear();
        ObservationsGrid.ColumnDefinitions.Clear();
        ObservationsGrid.RowDefinitions.Clear();
        string[] columns = ["Source date", "Source rows", "Net value", "Free cash",
            "Buying power", "Leverage", "Realized P&L", "Unrealized P&L", "Date observations"];
        foreach (var _ in columns) ObservationsGrid.ColumnDefinitions.Add(new(new GridLength(140)));
        ObservationsGrid.RowDefinitions.Add(new(GridLength.Auto));
        for (var i = 0; i < columns.Length; i++) Cell(ObservationsGrid, 0, i, columns[i], true);
        var row = 0;
        // Row 0 is the header, so observations start at row 1; page 2 skips 200 and takes up to
        // 100.
        foreach (var observation in _rows.Skip(_page * PageSize).Take(PageSize))
        {
            row++;
            ObservationsGrid.RowDefinitions.Add(new(GridLength.Auto));
            var values = observation.Values;
            // A missing date would throw here; both collections come from the same projection in
            // Project.
            var dateCount = _dateObservationCounts[observation.Date];
            string[] cells =
            [
                observation.Date.ToString("yyyy-MM-dd"),
                string.Join(", ", observation.SourceRows.Take(10)) + (observation.SourceRows.Count > 10 ? "…" : ""),
                Value(values.NetValue), Value(values.FreeCash), Value(values.BuyingPower),
                Value(values.Leverage), Value(values.Realised), Value(values.Unrealised),
                dateCount > 1 ? $"{dateCount} · order unknown" : "1"]; 
            for (var i = 0; i < cells.Length; i++) Cell(ObservationsGrid, row, i, cells[i]);
        }
        SetPaging();
    }
    private void ShowReview()
    {
        // The review summary is followed by the current page of issues.
        ReviewLabel.Text = _reviewSummary + "\n\n" + string.Join("\n",
            _issues.Skip(_issuePage * PageSize).Take(PageSize)
                .Select(i => $"Row {i.Row} · {(i.IsError ? "Error" : "Warning")} · {i.Message}"));
        SetPaging();
    }
    private void SetPaging()
    {
        // The Overview tab has no paging; the label shows how many dates the projection recorded.
        if (HistoryTabs.SelectedItem == OverviewTab)
        {
            PreviousHistoryButton.IsEnabled = NextHistoryButton.IsEnabled = false;
            HistoryPageLabel.Text = $"{_projection?.Dates.Count ?? 0:N0} recorded dates";
            return;
        }
        var review = HistoryTabs.SelectedItem == ReviewTab;
        var page = review ? _issuePage : _page;
        var count = review ? _issues.Count : _rows.Count;
        PreviousHistoryButton.IsEnabled = page > 0;
        // Next stays enabled while items remain beyond this page: with 250 items, page 1 checks
        // 200 < 250 (enabled) and page 2 checks 300 < 250 (disabled).
        NextHistoryButton.IsEnabled = (page + 1) * PageSize < count;
        // The range is 1-based; page 2 of 250 items shows "201–250 of 250".
        HistoryPageLabel.Text = count == 0 ? review ? "No source issues" : "No observations" :
            $"{(review ? "Issues" : "Observations")} {page * PageSize + 1:N0}–{Math.Min((page + 1) * PageSize, count):N0} of {count:N0}";
    }
    private void PreviousPage(object? sender, RoutedEventArgs e)
    {
        // The Review tab pages issues; any other tab pages observations, with the same bounds as
        // SetPaging.
        if (HistoryTabs.SelectedItem == ReviewTab) { if (_issuePage > 0) { _issuePage--; ShowReview(); } }
        else if (_page > 0) { _page--; DrawObservations(); }
    }
    private void NextPage(object? sender, RoutedEventArgs e)
    {
        if (HistoryTabs.SelectedItem == ReviewTab)
        { if ((_issuePage + 1) * PageSize < _issues.Count) { _issuePage++; ShowReview(); } }
        else if ((_page + 1) * PageSize < _rows.Count) { _page++; DrawObservations(); }
    }
    private sealed record CopyChoice(LegacyExchangeEntry Entry)
    {
        /// <summary>
        /// This text is what the copy selector displays for each entry.
        /// </summary>
        public override string ToString() => $"{Entry.Receipt.OriginalName} · {Entry.Receipt.Rows:N0} rows · {Entry.Receipt.ImportedUtc:yyyy-MM-dd HH:mm} UTC · {Entry.Receipt.Id.ToString("N")[..8]}";
    }
    private sealed record ObservationChoice(LegacyAccountObservation? Observation)
    {
        /// <summary>
        /// Lists at most four source rows, adding an ellipsis when there are more.
        /// </summary>
        public override string ToString() => Observation is null ? "Shared values · no intraday order" :
            "Source rows " + string.Join(", ", Observation.SourceRows.Take(4)) + (Observation.SourceRows.Count > 4 ? "…" : "");
    }
}
