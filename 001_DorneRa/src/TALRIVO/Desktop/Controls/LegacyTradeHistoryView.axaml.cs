/*
 * Lists the saved legacy Trades copies from a library under the configured root, reviews the
 * chosen one on a background thread, and then analyses the completed source trades for one account
 * with optional currency, strategy and entry-date filters. Results appear in paged tabs (review
 * issues, currency cards, strategy, instrument, daily and trade tables) and in a chart of one
 * currency's daily results. Loading runs through Operate and analysis through Project; each owns a
 * cancellation source, and results are applied only if that source is still the current one.
 * _updating is raised whenever selectors are filled in code, so their change handlers do not start
 * extra loads or projections. Configure must run before RefreshAsync does anything, and after Stop
 * every entry point returns early.
 */
using System.Globalization;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace TALRIVO.Desktop.Controls;

public partial class LegacyTradeHistoryView : UserControl
{
    /// <summary>
    /// Selector item for one saved copy; its ToString is the shown text, using the first 8 of the
    /// 32 hex digits of the "N" form of the Id.
    /// </summary>
    private sealed record CopyChoice(LegacyExchangeEntry Entry)
    {
        public override string ToString() =>
            $"{Entry.Receipt.OriginalName} · {Entry.Receipt.Rows:N0} rows · {Entry.Receipt.Id.ToString("N")[..8]}";
    }

    /// <summary>
    /// Filter item with three meanings: All=true means no filter, a null Value with All=false means
    /// only rows whose label is missing, and any other Value means that exact label.
    /// </summary>
    private sealed record LabelChoice(string? Value, bool All = false)
    {
        public override string ToString() => All ? "All (no filter)" : Value ?? "Unknown (missing)";
    }

    /// <summary>
    /// Stays null until Configure; RefreshAsync returns early without it.
    /// </summary>
    private LegacyExchangeLibrary? _library;
    /// <summary>
    /// Cancellation source of the running load; Operate uses reference equality with it to tell the
    /// current load from stale ones.
    /// </summary>
    private CancellationTokenSource? _operation;
    /// <summary>
    /// Cancellation source of the running analysis; Project and ClearResults replace or cancel it.
    /// </summary>
    private CancellationTokenSource? _calculation;
    /// <summary>
    /// Set by Stop and never cleared in this class, so loading, analysis and error display all stay
    /// off afterwards.
    /// </summary>
    private bool _stopped;
    /// <summary>
    /// Raised while selectors are filled in code so CopyChanged, AccountChanged, FilterChanged and
    /// ChartCurrencyChanged ignore those changes.
    /// </summary>
    private bool _updating;
    private const int PageSize = 50;
    /// <summary>
    /// Ten column headings in the same order as the cells built by Amounts; the two must change
    /// together.
    /// </summary>
    private static readonly string[] AmountHeaders =
        ["Trades", "Gross", "Commission", "Net", "+ / flat / − / unknown", "Legacy ≥ 0 rate", "Average net",
            "Max known net", "Min known net", "Avg holding min"];

    private LegacyTradeReview? _review;
    private LegacyTradeProjection? _projection;
    private IReadOnlyList<string> _issues = [];
    private string _reviewSummary = "";
    /// <summary>
    /// Current page per tab; a missing key means page 0. ClearResults empties it, so each new
    /// projection starts every tab on its first page.
    /// </summary>
    private readonly Dictionary<TabItem, int> _pages = [];

    public LegacyTradeHistoryView()
    {
        InitializeComponent();
        // Index 1 switches the chart to the nonnegative rate in DrawChart; index 0 shows net P&L.
        ChartMetricSelector.ItemsSource = new[] { "Source net P&L", "Legacy ≥ 0 rate" };
        ChartMetricSelector.SelectedIndex = 0;
        // Redraws with the newly selected tab's stored page and row count.
        HistoryTabs.SelectionChanged += (_, _) => Draw();
    }

    public void Configure(string root) =>
        _library = new LegacyExchangeLibrary(Path.Combine(root, "legacy-exchanges"));

    /// <summary>
    /// Cancels both the load and the analysis; their completions then see _stopped and leave the
    /// view as it is.
    /// </summary>
    public void Stop()
    {
        _stopped = true;
        _operation?.Cancel();
        _calculation?.Cancel();
    }

    /// <summary>
    /// Keeps the requested copy, or else the current one, selected across the reload; if neither is
    /// still listed, the selector is left empty and a message explains why.
    /// </summary>
    public async Task RefreshAsync(Guid? preferredCopy = null)
    {
        if (_library is null || _stopped) return;
        var selected = preferredCopy ?? (CopySelector.SelectedItem as CopyChoice)?.Entry.Receipt.Id;
        await Operate(async token =>
        {
            ClearHistory();
            SourceLabel.Text = "Verifying saved Trades copies…";
            // Listing runs on the thread pool; the check after it drops results of a load that has
            // been replaced meanwhile.
            var entries = await Task.Run(() => _library.ListAsync(token), token);
            token.ThrowIfCancellationRequested();
            var transactionCopies = entries.Where(e => e.Receipt.Family ==
                LegacyExchangeFamily.Transactions).Select(e => new CopyChoice(e)).ToArray();
            // Without the guard, setting the selector would fire CopyChanged, whose Operate would
            // cancel this very load.
            _updating = true;
            try
            {
                CopySelector.ItemsSource = transactionCopies;
                CopySelector.SelectedItem = transactionCopies.FirstOrDefault(c =>
                    c.Entry.Receipt.Id == selected);
            }
            finally { _updating = false; }
            // Loads in the same operation and token, so a later refresh or copy change cancels it
            // too.
            if (CopySelector.SelectedItem is CopyChoice choice) await LoadAsync(choice, token);
            else SourceLabel.Text = preferredCopy is null
                ? "Choose a saved Trades copy. Import one from Parameters → Legacy import & export."
                : "The requested Trades copy is unavailable.";
        });
    }

    private async void RefreshCopies(object? sender, RoutedEventArgs e) =>
        await RefreshAsync();

    /// <summary>
    /// A user pick clears the shown history first; choosing nothing leaves it cleared.
    /// </summary>
    private async void CopyChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updating) return;
        var selected = CopySelector.SelectedItem as CopyChoice;
        await Operate(async token =>
        {
            ClearHistory();
            if (selected is not null) await LoadAsync(selected, token);
        });
    }

    /// <summary>
    /// Runs one load at a time: starting a new one cancels the previous, and the refresh button
    /// stays disabled until the newest one finishes. Cancellation is silent; other failures clear
    /// the view and show their message.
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
        catch (Exception error)
        {
            // A replaced or stopped operation must not overwrite the state of the newer one with
            // its error.
            if (ReferenceEquals(_operation, operation) && !_stopped)
            {
                ClearHistory();
                SourceLabel.Text = "Trades source unavailable: " + error.Message;
            }
        }
        finally
        {
            // Only the current operation resets the field and re-enables the button; a stale one
            // leaves both to its successor.
            if (ReferenceEquals(_operation, operation))
            {
                _operation = null;
                RefreshCopiesButton.IsEnabled = !_stopped;
            }
        }
    }

    /// <summary>
    /// Re-reads the copy's directory off the UI thread and builds the review there, then fills the
    /// summary and account selector and starts a projection.
    /// </summary>
    private async Task LoadAsync(CopyChoice choice, CancellationToken token)
    {
        SourceLabel.Text = "Reading and reviewing the verified Trades copy…";
        var review = await Task.Run(async () =>
        {
            var (receipt, dataset) = await LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token);
            // The receipt read now must equal the one listed earlier; a mismatch becomes an
            // IOException that Operate shows as "Trades source unavailable".
            if (receipt != choice.Entry.Receipt) throw new IOException("Source receipt changed. Refresh copies.");
            return LegacyTradeHistory.Review(dataset, token);
        }, token);
        token.ThrowIfCancellationRequested();
        if (_stopped) return;
        _review = review;
        SourceLabel.Text = $"{choice.Entry.Receipt.OriginalName} · {review.SourceRowCount:N0} source rows · saved copy {choice.Entry.Receipt.Id.ToString("N")[..8]}";
        ToolTip.SetTip(SourceLabel, $"Copy {choice.Entry.Receipt.Id:N}\nSHA-256 {review.Sha256}");
        // Warnings are every issue that is not an error: 5 issues with 2 errors read "2 errors · 3
        // warnings".
        var errorCount = review.Issues.Count(i => i.IsError);
        _reviewSummary =
            $"{errorCount:N0} errors · {review.Issues.Count - errorCount:N0} warnings · " +
            $"{review.Trades.Count:N0} distinct source transactions\n" +
            $"Copy {choice.Entry.Receipt.Id:N} · saved {choice.Entry.Receipt.ImportedUtc:yyyy-MM-dd HH:mm} UTC\n" +
            $"SHA-256 {review.Sha256}\n\n" +
            "The legacy export uses a twelve-hour clock without AM/PM or time zone. " +
            "Calendar dates are available; raw clock text is retained without inventing UTC timestamps " +
            "or intraday chronology. Source holding time is in minutes. Results use source amounts, " +
            "not broker fills or a FIFO reconstruction.\nSource account_localId identities are not IB " +
            "execution IDs. Exact duplicates retain all source row numbers; conflicting identities block " +
            "the complete file. Currency labels are kept exactly and never converted or combined. " +
            "Unknown currencies cannot yield monetary totals. Missing amounts stay unknown; zero and " +
            "signed amounts are preserved.\nDaily results and date filters use entry dates, as in the " +
            "legacy charts. The legacy nonnegative rate includes flat outcomes and uses known net results; " +
            "unknown results are listed separately. Correct source errors externally and import a new copy. " +
            "Original XML.zip remains available in Legacy import & export.";
        UpdateIssues();
        // When the review cannot be analysed, the filters stay disabled and the Review tab shows
        // why.
        HistorySelectors.IsEnabled = review.CanAnalyze;
        if (!review.CanAnalyze)
        {
            SummaryLabel.Text = errorCount > 0
                ? $"{errorCount:N0} source errors block analysis of the complete file."
                : "This source has no transactions.";
            HistoryTabs.SelectedItem = ReviewTab;
            Draw();
            return;
        }
        // The guard keeps AccountChanged and FilterChanged from projecting once per selector
        // change; the single Project call after it does the work.
        _updating = true;
        try
        {
            // Distinct accounts in ordinal order; only a single account is preselected, otherwise
            // Project asks the user to choose one.
            var accounts = review.Trades.Select(t => t.Account).Distinct(StringComparer.Ordinal)
                .Order(StringComparer.Ordinal).ToArray();
            HistoryAccountSelector.ItemsSource = accounts;
            HistoryAccountSelector.SelectedItem = accounts.Length == 1 ? accounts[0] : null;
            SetFilters();
            HistoryTabs.SelectedItem = OverviewTab;
        }
        finally { _updating = false; }
        Project();
    }

    /// <summary>
    /// Drops everything derived from a projection, including a running analysis, and rebuilds the
    /// issue list so only review issues remain.
    /// </summary>
    private void ClearResults()
    {
        _calculation?.Cancel();
        _projection = null;
        _pages.Clear();
        TotalsCards.Children.Clear();
        ResultsChart.SetDays([]);
        ChartStartLabel.Text = ChartEndLabel.Text = "";
        ChartScopeLabel.Text = "Choose one currency for the chart.";
        _updating = true;
        // Clearing the chart currency items would otherwise fire ChartCurrencyChanged.
        try { ChartCurrencySelector.ItemsSource = null; }
        finally { _updating = false; }
        foreach (var grid in new[] { StrategiesGrid, InstrumentsGrid, DailyGrid, TradesGrid })
            grid.Children.Clear();
        UpdateIssues();
        Draw();
    }

    /// <summary>
    /// Resets to the empty state used before and between loads, including the review and its
    /// summary.
    /// </summary>
    private void ClearHistory()
    {
        _review = null;
        _reviewSummary = "";
        ClearResults();
        HistorySelectors.IsEnabled = false;
        _updating = true;
        try
        {
            foreach (var c in new[] { HistoryAccountSelector, CurrencySelector, StrategySelector,
                FromDateSelector, ThroughDateSelector })
                c.ItemsSource = null;
        }
        finally { _updating = false; }
        SummaryLabel.Text = "No completed trade history loaded.";
        ToolTip.SetTip(SourceLabel, null);
        Draw();
    }

    /// <summary>
    /// Review issues come first, errors before warnings (true sorts first when descending) and then
    /// by row, e.g. "Row 12 · Error · …"; selection issues from the projection follow with a
    /// "Selection · " prefix.
    /// </summary>
    private void UpdateIssues() =>
        _issues = (_review?.Issues.OrderByDescending(i => i.IsError).ThenBy(i => i.Row)
            .Select(i => $"Row {i.Row} · {(i.IsError ? "Error" : "Warning")} · {i.Message}") ?? [])
            .Concat(_projection?.Issues.Select(i => "Selection · " + i) ?? []).ToArray();

    /// <summary>
    /// Rebuilds the currency, strategy and date choices from the trades of the selected account;
    /// each label selector starts on "All", and the dates default to the earliest and latest entry
    /// date.
    /// </summary>
    private void SetFilters()
    {
        // Trades are matched with == against the selected account string.
        var trades = _review?.Trades.Where(t => t.Account == HistoryAccountSelector.SelectedItem as string).ToArray() ?? [];
        CurrencySelector.ItemsSource = new[] { new LabelChoice(null, true) }
            .Concat(trades.Select(t => t.Currency).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal)
                .Select(t => new LabelChoice(t))).ToArray();
        CurrencySelector.SelectedIndex = 0;
        StrategySelector.ItemsSource = new[] { new LabelChoice(null, true) }
            .Concat(trades.Select(t => t.Strategy).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal)
                .Select(t => new LabelChoice(t))).ToArray();
        StrategySelector.SelectedIndex = 0;
        var dates = trades.Select(t => t.EntryDate).Distinct().Order().ToArray();
        FromDateSelector.ItemsSource = dates; ThroughDateSelector.ItemsSource = dates;
        FromDateSelector.SelectedItem = dates.Length == 0 ? null : dates[0];
        // With no dates both selectors stay empty, which Project treats as an incomplete
        // selection.
        ThroughDateSelector.SelectedItem = dates.Length == 0 ? null : dates[^1];
    }

    /// <summary>
    /// A new account changes which currencies, strategies and dates exist, so the filters are
    /// rebuilt under the guard before one projection.
    /// </summary>
    private void AccountChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updating) return;
        _updating = true;
        try { SetFilters(); }
        finally { _updating = false; }
        Project();
    }

    private void FilterChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Currency, strategy and date picks made by the user start a new projection.
        if (!_updating) Project();
    }

    /// <summary>
    /// Analyses the review for the current filters off the UI thread; ClearResults at the start
    /// cancels any earlier analysis, so only the latest selection's result is shown.
    /// </summary>
    private async void Project()
    {
        ClearResults();
        if (_review is not { CanAnalyze: true } review || HistoryAccountSelector.SelectedItem is not string account
            || FromDateSelector.SelectedItem is not DateOnly from || ThroughDateSelector.SelectedItem is not DateOnly through)
        {
            SummaryLabel.Text = "Choose a source account to review its transactions.";
            return;
        }
        var currency = CurrencySelector.SelectedItem as LabelChoice;
        var strategy = StrategySelector.SelectedItem as LabelChoice;
        // The missing flags are true only for the "Unknown (missing)" item: "All" gives Value null
        // with flag false, "USD" gives "USD" with flag false, and the missing item gives null with
        // flag true.
        var selection = new LegacyTradeSelection(account, currency?.Value, strategy?.Value, from, through,
            currency is not null && !currency.All && currency.Value is null,
            strategy is not null && !strategy.All && strategy.Value is null);
        using var calculation = new CancellationTokenSource();
        _calculation = calculation;
        SummaryLabel.Text = "Calculating source results…";
        try
        {
            var result = await Task.Run(() =>
                LegacyTradeHistory.Analyze(review, selection, calculation.Token), calculation.Token);
            calculation.Token.ThrowIfCancellationRequested();
            // Drops the result if the view stopped, another copy was loaded, or a newer projection
            // replaced this calculation.
            if (_stopped || _review != review || !ReferenceEquals(_calculation, calculation)) return;
            _projection = result;
            SummaryLabel.Text = $"{account} · {result.Trades.Count:N0} completed source trades · entry dates {from:yyyy-MM-dd} through {through:yyyy-MM-dd} · {result.Totals.Count:N0} separate currency groups";
            _updating = true;
            try
            {
                ChartCurrencySelector.ItemsSource = result.Totals.Select(t => new LabelChoice(t.Currency)).ToArray();
                // The chart currency is chosen automatically only when there is exactly one
                // currency group; otherwise the chart waits for the user's choice.
                ChartCurrencySelector.SelectedIndex = result.Totals.Count == 1 ? 0 : -1;
            }
            finally { _updating = false; }
            UpdateIssues();
            Draw();
            DrawChart();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            // Only the current calculation reports an error, so a stale failure cannot replace a
            // newer summary.
            if (ReferenceEquals(_calculation, calculation) && !_stopped)
                SummaryLabel.Text = "Trade analysis unavailable: " + error.Message;
        }
        finally { if (ReferenceEquals(_calculation, calculation)) _calculation = null; }
    }

    private void ChartCurrencyChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (!_updating) DrawChart();
    }

    /// <summary>
    /// Shows the selected currency's days; a null Value matches days whose currency is unknown, and
    /// with no projection or no choice the chart is emptied.
    /// </summary>
    private void DrawChart()
    {
        var days = _projection is not null
            && ChartCurrencySelector.SelectedItem is LabelChoice choice
            ? _projection.Days.Where(d => d.Currency == choice.Value).ToArray() : [];
        ResultsChart.ShowNonnegativeRate = ChartMetricSelector.SelectedIndex == 1;
        ResultsChart.SetDays(days);
        // Start and end labels take the first and last of the filtered days in the projection's
        // order.
        ChartStartLabel.Text = days.FirstOrDefault()?.EntryDate.ToString("yyyy-MM-dd") ?? "";
        ChartEndLabel.Text = days.LastOrDefault()?.EntryDate.ToString("yyyy-MM-dd") ?? "";
        ChartScopeLabel.Text = days.Length == 0
            ? "Choose one currency for the chart, or broaden the selection."
            : $"{days.Length:N0} recorded entry dates · {days[0].Currency ?? "currency unknown: monetary totals unavailable"} · " +
              (ResultsChart.ShowNonnegativeRate
                  ? "legacy nonnegative rate 0–100%"
                  : "source net: blue ≥ 0, red < 0") +
              " · orange unknown · hover for results";
    }

    /// <summary>
    /// Stored page of the selected tab, 0 when none is stored or no tab is selected.
    /// </summary>
    private int Page => HistoryTabs.SelectedItem is TabItem tab ? _pages.GetValueOrDefault(tab) : 0;
    /// <summary>
    /// Row count of the selected tab; any tab not listed here counts trades.
    /// </summary>
    private int Count =>
        HistoryTabs.SelectedItem == ReviewTab ? _issues.Count :
        HistoryTabs.SelectedItem == OverviewTab ? _projection?.Totals.Count ?? 0 :
        HistoryTabs.SelectedItem == StrategiesTab ? _projection?.Strategies.Count ?? 0 :
        HistoryTabs.SelectedItem == InstrumentsTab ? _projection?.Instruments.Count ?? 0 :
        HistoryTabs.SelectedItem == DailyTab ? _projection?.Days.Count ?? 0 :
        _projection?.Trades.Count ?? 0;

    /// <summary>
    /// Updates the pager and redraws only the selected tab. With 120 rows and page 1 the label
    /// reads "51–100 of 120" and Next stays enabled (100 &lt; 120); on page 2 it reads "101–120 of
    /// 120" and Next is disabled (150 ≥ 120).
    /// </summary>
    private void Draw()
    {
        // Returns while the named controls are not yet assigned.
        if (HistoryPageLabel is null) return;
        var page = Page; var total = Count;
        PreviousHistoryButton.IsEnabled = page > 0;
        NextHistoryButton.IsEnabled = (page + 1) * PageSize < total;
        HistoryPageLabel.Text = total == 0 ? "No rows" :
            $"{page * PageSize + 1:N0}–{Math.Min((page + 1) * PageSize, total):N0} of {total:N0}";
        if (HistoryTabs.SelectedItem == ReviewTab)
        {
            // The Review tab needs no projection: the summary is followed by the current page of
            // issue lines.
            ReviewLabel.Text = _reviewSummary + "\n\n" + string.Join("\n", _issues.Skip(page * PageSize).Take(PageSize));
            return;
        }
        // All other tabs show nothing until a projection exists.
        if (_projection is not { } result) return;
        if (HistoryTabs.SelectedItem == OverviewTab)
        {
            // One card per currency group; the card shows shortened averages while its tooltip
            // shows the full-precision values from F.
            TotalsCards.Children.Clear();
            foreach (var totals in result.Totals.Skip(page * PageSize).Take(PageSize))
            {
                var stack = new StackPanel { Spacing = 5 };
                stack.Children.Add(new TextBlock { Text = L(totals.Currency), FontSize = 18, FontWeight = FontWeight.SemiBold });
                stack.Children.Add(new TextBlock { Text = "Source net " + F(totals.Net), FontSize = 22, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap });
                stack.Children.Add(new TextBlock { Text = $"Gross {F(totals.Gross)} · commission {F(totals.Fees)}\n{totals.Count} trades · {totals.UnknownNet} net unknown\n{totals.Positive} positive · {totals.Flat} flat · {totals.Negative} negative\nLegacy ≥ 0 rate {Rate(totals.LegacyNonnegativePercent)} of known\nAverage net {Short(totals.AverageNet)}\nAverage holding {Short(totals.AverageHoldingMinutes)} min", TextWrapping = TextWrapping.Wrap });
                var card = new Border { Child = stack, Width = 290, Padding = new Thickness(12), Margin = new Thickness(0, 0, 8, 8), Background = this.FindResource("ThemeSurface2Brush") as IBrush };
                ToolTip.SetTip(card, $"{L(totals.Currency)}\nSource net {F(totals.Net)}\nGross {F(totals.Gross)}\nCommission {F(totals.Fees)}\nAverage net {F(totals.AverageNet)}\nAverage holding {F(totals.AverageHoldingMinutes)} min\nLegacy ≥ 0 rate {F(totals.LegacyNonnegativePercent)}% of known net results");
                TotalsCards.Children.Add(card);
            }
            return;
        }
        // Each table gets its own grid, rebuilt for the current page only.
        if (HistoryTabs.SelectedItem == StrategiesTab)
            Table(StrategiesGrid, ["Currency", "Strategy", .. AmountHeaders], Count,
                i => [L(result.Strategies[i].Currency), L(result.Strategies[i].Strategy), .. Amounts(result.Strategies[i].Totals)]);
        else if (HistoryTabs.SelectedItem == InstrumentsTab)
        {
            var headings = new List<string> { "Currency", "Source type", "Source symbol" };
            headings.AddRange(AmountHeaders);
            Table(InstrumentsGrid, headings.ToArray(), Count, i =>
            {
                var values = new List<string> { L(result.Instruments[i].Currency), L(result.Instruments[i].Type), L(result.Instruments[i].Symbol) };
                values.AddRange(Amounts(result.Instruments[i].Totals));
                return values.ToArray();
            });
        }
        else if (HistoryTabs.SelectedItem == DailyTab)
            Table(DailyGrid, ["Entry date", "Currency", .. AmountHeaders], Count,
                i => [result.Days[i].EntryDate.ToString("yyyy-MM-dd"), L(result.Days[i].Currency), .. Amounts(result.Days[i].Totals)]);
        else
            Table(TradesGrid, ["Source rows", "Source ID", "Account", "Type", "Symbol", "Currency", "Side",
                "Entry text (AM/PM ?)", "Exit text (AM/PM ?)",
                "Entry price", "Exit price", "Quantity", "Holding min", "Gross", "Net", "Commission", "Strategy"], Count,
                i =>
                {
                    // SourceRows may hold several row numbers, which are joined into one cell.
                    var trade = result.Trades[i];
                    return new[]
                    {
                        string.Join(", ", trade.SourceRows), trade.Id, trade.Account, L(trade.Type), L(trade.Symbol),
                        L(trade.Currency), L(trade.Side), trade.EntryText, trade.ExitText, F(trade.EntryPrice),
                        F(trade.ExitPrice), trade.Quantity?.ToString() ?? "—", trade.HoldingMinutes?.ToString() ?? "—", F(trade.Gross),
                        F(trade.Net), F(trade.Commission), L(trade.Strategy)
                    };
                });
    }

    /// <summary>
    /// Cells in AmountHeaders order; the fifth cell packs the positive, flat, negative and
    /// unknown-net counts into one.
    /// </summary>
    private static string[] Amounts(LegacyTradeTotals totals) =>
    [
        totals.Count.ToString(), F(totals.Gross), F(totals.Fees), F(totals.Net),
        $"{totals.Positive} / {totals.Flat} / {totals.Negative} / {totals.UnknownNet}",
        Rate(totals.LegacyNonnegativePercent), F(totals.AverageNet),
        F(totals.MaximumNet), F(totals.MinimumNet), F(totals.AverageHoldingMinutes)
    ];

    /// <summary>
    /// Rebuilds the grid from scratch: a heading row, then the current tab's page of rows. On page
    /// 2, items 100–149 land in grid rows 1–50.
    /// </summary>
    private void Table(Grid grid, string[] headings, int count, Func<int, string[]> row)
    {
        grid.Children.Clear();
        grid.ColumnDefinitions.Clear();
        grid.RowDefinitions.Clear();
        foreach (var h in headings)
            grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(
                h.Contains("text") || h.Contains("Strategy") || h.Contains("unknown") ? 210 : 140)));
        void Add(int index, string[] fields, bool heading)
        {
            grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
            for (var column = 0; column < fields.Length; column++)
            {
                var text = new TextBlock { Text = fields[column], TextTrimming = TextTrimming.CharacterEllipsis,
                    FontWeight = heading ? FontWeight.SemiBold : FontWeight.Normal };
                // Cells trim long text with an ellipsis, so the tooltip shows the full value.
                ToolTip.SetTip(text, fields[column]);
                var cell = new Border { Child = text, Padding = new Thickness(8) };
                Grid.SetRow(cell, index); Grid.SetColumn(cell, column);
                grid.Children.Add(cell);
            }
        }
        Add(0, headings, true);
        var start = Page * PageSize;
        // Page comes from the selected tab, so the grid passed in must belong to that tab.
        for (var i = start; i < Math.Min(start + PageSize, count); i++) Add(i - start + 1, row(i), false);
    }

    /// <summary>
    /// The page changes only on the selected tab and never below 0.
    /// </summary>
    private void PreviousPage(object? sender, RoutedEventArgs e)
    {
        if (HistoryTabs.SelectedItem is TabItem tab && Page > 0)
        {
            _pages[tab] = Page - 1;
            Draw();
        }
    }

    private void NextPage(object? sender, RoutedEventArgs e)
    {
        // Moves forward only while the next page would start before Count.
        if (HistoryTabs.SelectedItem is TabItem tab && (Page + 1) * PageSize < Count)
        {
            _pages[tab] = Page + 1;
            Draw();
        }
    }

    /// <summary>
    /// Full decimal precision in invariant form, with trailing zeros dropped by G29 (12.500 shows
    /// as 12.5); null shows as "—".
    /// </summary>
    private static string F(decimal? value) => value?.ToString("G29", CultureInfo.InvariantCulture) ?? "—";
    /// <summary>
    /// At most four decimals: 3.14159 shows as 3.1416.
    /// </summary>
    private static string Short(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
    /// <summary>
    /// Two decimals plus a percent sign, so 66.666 shows as 66.67%; null shows "—" with no sign.
    /// </summary>
    private static string Rate(decimal? value) =>
        (value?.ToString("0.##", CultureInfo.InvariantCulture) ?? "—") + (value is null ? "" : "%");
    private static string L(string? value) => value ?? "Unknown (missing)";
}
