/*
 * Lists saved Accounts-family legacy exchange copies and lets the user pick one, account and date,
 * then shows the result as balance labels, a chart, a paged observation grid and a paged issue
 * list. RefreshAsync or a copy change runs through Operate into LoadAsync, which re-inspects and
 * reviews the copy on the thread pool. Account or date changes call Project, which analyzes on the
 * thread pool and feeds ShowValues and DrawObservations. _updating mutes selection handlers while
 * code sets selectors, _operation and _calculation let newer work cancel older work, and _stopped
 * ends all work. Configure must run before RefreshAsync does anything.
 */
using Avalonia.Controls;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;
using System.IO;

namespace DorneRa.Desktop.Controls;

public partial class LegacyAccountHistoryView : UserControl
{
    /// <summary>
    /// Null until Configure runs; while null, RefreshAsync returns without doing anything.
    /// </summary>
    private LegacyExchangeLibrary? _library;
    /// <summary>
    /// _operation belongs to the run inside Operate and _calculation to the run inside Project. A
    /// new run cancels the old one, and identity checks against these fields tell a finishing run
    /// whether it is still the latest.
    /// </summary>
    private CancellationTokenSource? _operation, _calculation;
    /// <summary>
    /// _stopped is set only by Stop and never cleared here. _updating is true while code changes
    /// selector items or selection, so the change handlers return without acting.
    /// </summary>
    private bool _stopped, _updating;
    /// <summary>
    /// Observations of the current projection across all its dates, in reversed date order, paged
    /// into the grid.
    /// </summary>
    private IReadOnlyList<LegacyAccountObservation> _rows = [];
    /// <summary>
    /// Observation count per date for the grid's last column. Every grid row's date must be a key
    /// here, because the indexer throws on a missing key; both collections come from the same
    /// projection.
    /// </summary>
    private IReadOnlyDictionary<DateOnly, int> _dateObservationCounts = new Dictionary<DateOnly, int>();
    private LegacyAccountReview? _review;
    private LegacyAccountHistoryProjection? _projection;
    private IReadOnlyList<LegacyAccountIssue> _issues = [];
    private string _reviewSummary = "";
    /// <summary>
    /// Zero-based page indexes, each page holding PageSize entries: _page for the observation grid
    /// and _issuePage for the issue list.
    /// </summary>
    private int _page, _issuePage;
    private const int PageSize = 100;

    public LegacyAccountHistoryView()
    {
        InitializeComponent();
        CopySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        ObservationSelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
        // On a language change the values, grid and review text are rebuilt so they pick up the
        // new language.
        ReplayLocalization.FollowLanguage(this, () => { ShowValues(); DrawObservations(); ShowReview(); });
        // The paging buttons and label depend on which tab is selected, so they are refreshed on
        // every tab switch.
        HistoryTabs.SelectionChanged += (_, _) => SetPaging();
    }

    public void Configure(string root) => _library = new(Path.Combine(root, "legacy-exchanges"));

    /// <summary>
    /// Stopping is permanent: both running tasks are cancelled, and later calls to RefreshAsync or
    /// Operate return at once.
    /// </summary>
    public void Stop()
    {
        _stopped = true;
        _operation?.Cancel();
        _calculation?.Cancel();
    }

    public async Task RefreshAsync(Guid? preferredCopy = null)
    {
        if (_library is null || _stopped) return;
        // A requested copy id takes priority over the current selection, so the same copy stays
        // selected after the list reloads when it still exists.
        var selected = preferredCopy ?? (CopySelector.SelectedItem as CopyChoice)?.Entry.Receipt.Id;
        await Operate(async token =>
        {
            ClearHistory();
            Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Verifying_saved_source_copies_14d39e8"), "Replay_");
            var copies = await Task.Run(() => _library.ListAsync(token), token);
            token.ThrowIfCancellationRequested();
            // Programmatic selection would otherwise raise CopyChanged, which would start a second
            // Operate and cancel this one.
            _updating = true;
            try
            {
                CopySelector.ItemsSource = copies.Where(e => e.Receipt.Family == LegacyExchangeFamily.Accounts)
                    .Select(e => new CopyChoice(e)).ToArray();
                CopySelector.SelectedItem = CopySelector.Items.OfType<CopyChoice>().FirstOrDefault(c => c.Entry.Receipt.Id == selected);
            }
            finally { _updating = false; }
            // When no listed copy matches the wanted id, the message depends on whether a specific
            // copy was requested.
            if (CopySelector.SelectedItem is CopyChoice choice) await LoadAsync(choice, token);
            else Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => preferredCopy is not null
                ? Loc.Text("Replay_The_requested_Accounts_copy_is_unavailable_Re_fbd62e6")
                : Loc.Text("Replay_Choose_a_saved_Accounts_copy_Import_one_from__3f719d8"), "Replay_");
        });
    }

    private async void RefreshCopies(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
        => await RefreshAsync();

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
    /// Runs one source operation at a time and cancels any earlier one. Cancellation is silent, and
    /// other errors are shown only if this run is still current and the view is not stopped. The
    /// finally block restores the button only when this run is current. Example: A starts, B starts
    /// and cancels A; A's finally sees _operation is B and leaves the button disabled for B.
    /// </summary>
    private async Task Operate(Func<CancellationToken, Task> action)
    {
        if (_stopped) return;
        _operation?.Cancel();
        using var cancellation = new CancellationTokenSource();
        _operation = cancellation; RefreshCopiesButton.IsEnabled = false;
        try { await action(cancellation.Token); }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            if (_operation != cancellation || _stopped) return;
            ClearHistory();
            Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Accounts_source_unavailable_8caac10") + ReplayLocalization.Text(error.Message), "Replay_");
        }
        finally { if (_operation == cancellation) { _operation = null; RefreshCopiesButton.IsEnabled = !_stopped; } }
    }

    /// <summary>
    /// Re-inspects the copy's directory and compares its receipt with the listed one before
    /// reviewing. A copy that changed after listing raises IOException, which Operate shows as an
    /// error.
    /// </summary>
    private async Task LoadAsync(CopyChoice choice, CancellationToken token)
    {
        Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Reading_and_reviewing_the_verified_Accounts_c_9a78945"), "Replay_");
        var loaded = await Task.Run(async () =>
        {
            var inspected = await LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token);
            if (inspected.Receipt != choice.Entry.Receipt) throw new IOException(Loc.Text("Replay_Source_receipt_changed_Refresh_copies_86b7907"));
            return LegacyAccountHistory.Review(inspected.Dataset, token);
        }, token);
        token.ThrowIfCancellationRequested();
        if (_stopped) return;
        _review = loaded;
        // The short id is the first 8 of the 32 hex digits that the "N" Guid format gives.
        Loc.BindExpression(SourceLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_source_rows_saved_copy_2_dc2637f", choice.Entry.Receipt.OriginalName, loaded.SourceRowCount, choice.Entry.Receipt.Id.ToString("N")[..8]), "Replay_");
        Loc.BindExpression(SourceLabel, ToolTip.TipProperty, () => Loc.Format("Replay_Copy_0_N_SHA_256_1_8cd47d5", choice.Entry.Receipt.Id, loaded.Sha256), "Replay_");
        var errors = loaded.Issues.Count(i => i.IsError);
        // Errors come before warnings, and each group is ordered by source row.
        _issues = loaded.Issues.OrderByDescending(i => i.IsError).ThenBy(i => i.Row).ToArray();
        _issuePage = 0;
        _reviewSummary = Loc.Format("Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_obser_d6b896a", errors, loaded.Issues.Count - errors, loaded.Observations.Count)
            + Loc.Format("Replay_Copy_0_N_saved_1_yyyy_MM_dd_HH_mm_UTC_SHA_256_b1a4c89", choice.Entry.Receipt.Id, choice.Entry.Receipt.ImportedUtc, loaded.Sha256)
            + Loc.Text("Replay_Only_calendar_dates_are_available_file_order__800c1ef")
            + Loc.Text("Replay_Zero_and_negative_amounts_are_retained_absent_0f29e4d")
            + Loc.Text("Replay_Errors_block_the_complete_source_Original_XML_58bbf7b");
        ShowReview();
        HistorySelectors.IsEnabled = loaded.CanAnalyze;
        // An unanalyzable source gets a message that depends on its state: an error count when
        // errors exist, otherwise no observations. The view then switches to the Review tab and
        // skips account setup.
        if (!loaded.CanAnalyze)
        {
            Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => errors > 0
                ? Loc.Format("Replay_0_N0_source_errors_block_analysis_of_the_comp_d19e570", errors)
                : Loc.Text("Replay_This_source_has_no_observations_82add3f"), "Replay_");
            HistoryTabs.SelectedItem = ReviewTab;
            return;
        }
        _updating = true;
        try
        {
            // Distinct accounts in ordinal order. One is selected automatically only when it is
            // the sole account; otherwise Project shows a prompt until the user picks one.
            var accounts = loaded.Observations.Select(o => o.Account).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToArray();
            HistoryAccountSelector.ItemsSource = accounts;
            HistoryAccountSelector.SelectedItem = accounts.Length == 1 ? accounts[0] : null;
            // Dates and tab are set while muted so AccountChanged and DateChanged stay quiet; the
            // single Project call below then runs once.
            SetDates();
            HistoryTabs.SelectedItem = OverviewTab;
        }
        finally { _updating = false; }
        Project();
    }

    /// <summary>
    /// Resets everything that comes from a projection and cancels any running calculation so its
    /// result is never applied.
    /// </summary>
    private void ClearValues()
    {
        _calculation?.Cancel();
        _projection = null;
        _rows = [];
        _dateObservationCounts = new Dictionary<DateOnly, int>();
        _page = 0;
        foreach (var label in new[] { NetValueLabel, FreeCashLabel, BuyingPowerLabel, LeverageLabel, RealisedLabel, UnrealisedLabel })
        {
            label.Text = "—";
            ToolTip.SetTip(label, null);
        }
        Loc.BindExpression(BalanceScopeLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Choose_a_source_account_f10eb1c"), "Replay_");
        CurveRangeLabel.Text = CurveStartLabel.Text = CurveEndLabel.Text = "";
        EquityChart.SetDates([]);
        ObservationsGrid.Children.Clear();
        SetPaging();
    }

    /// <summary>
    /// Also drops the review and empties all three history selectors while muted, so no handler
    /// projects on the cleared state.
    /// </summary>
    private void ClearHistory()
    {
        ClearValues();
        _review = null;
        _issues = [];
        _reviewSummary = "";
        _issuePage = 0;
        HistorySelectors.IsEnabled = false;
        _updating = true;
        try
        {
            HistoryAccountSelector.ItemsSource = null;
            HistoryDateSelector.ItemsSource = null;
            ObservationSelector.ItemsSource = null;
        }
        finally { _updating = false; }
        Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_account_history_loaded_149f1e6"), "Replay_");
        Loc.BindExpression(ReviewLabel, TextBlock.TextProperty, () => Loc.Text("Replay_No_source_reviewed_13faaa3"), "Replay_");
        SetPaging();
    }

    /// <summary>
    /// Lists the selected account's dates newest first. The previously chosen date stays selected
    /// when the new list still has it, otherwise the newest is chosen. Example: dates D3 &gt; D2
    /// &gt; D1 with D2 chosen keeps D2; if D2 is gone, D3 is selected.
    /// </summary>
    private void SetDates()
    {
        var selectedDate = HistoryDateSelector.SelectedItem as DateOnly?;
        var dates = _review is null ? [] : _review.Observations.Where(o => o.Account == HistoryAccountSelector.SelectedItem as string)
            .Select(o => o.Date).Distinct().OrderDescending().ToArray();
        HistoryDateSelector.ItemsSource = dates;
        HistoryDateSelector.SelectedItem = dates.Length == 0 ? null : selectedDate is { } d && dates.Contains(d) ? d : dates[0];
        ObservationSelector.ItemsSource = null;
    }

    /// <summary>
    /// Rebuilding the dates while muted means the date change does not trigger its own projection;
    /// one Project call follows.
    /// </summary>
    private void AccountChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updating) return;
        _updating = true;
        try { SetDates(); }
        finally { _updating = false; }
        Project();
    }

    private void DateChanged(object? sender, SelectionChangedEventArgs e) { if (!_updating) Project(); }

    /// <summary>
    /// Captures the review before ClearValues, which cancels any earlier calculation, so only the
    /// latest request is applied. After the await, the result is dropped if the view stopped or a
    /// different review has been loaded since.
    /// </summary>
    private async void Project()
    {
        var review = _review;
        ClearValues();
        _updating = true;
        try { ObservationSelector.ItemsSource = null; }
        finally { _updating = false; }
        // Without an analyzable review and both an account and a date selected, only a prompt is
        // shown.
        if (review is not { CanAnalyze: true } || HistoryAccountSelector.SelectedItem is not string account
            || HistoryDateSelector.SelectedItem is not DateOnly selectedDate)
        {
            Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Choose_a_source_account_to_inspect_its_saved__07f7a22"), "Replay_");
            return;
        }
        using var calculation = new CancellationTokenSource();
        _calculation = calculation;
        Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Calculating_account_history_20d1a96"), "Replay_");
        try
        {
            var projection = await Task.Run(() => LegacyAccountHistory.Analyze(review, account, selectedDate, calculation.Token), calculation.Token);
            calculation.Token.ThrowIfCancellationRequested();
            if (_stopped || _review != review) return;

            _projection = projection;
            // Assumes each date appears once in projection.Dates, since ToDictionary throws on a
            // duplicate key.
            _dateObservationCounts = projection.Dates.ToDictionary(d => d.Date, d => d.Observations.Count);
            // Reversed, so the grid begins with the last entry of projection.Dates.
            _rows = projection.Dates.Reverse().SelectMany(d => d.Observations).ToArray();
            _page = 0;
            Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_observations_on_2_N0_dates_through_3_y_a7bf732", account, _rows.Count, projection.Dates.Count, selectedDate), "Replay_");
            var latest = projection.Latest;
            _updating = true;
            try
            {
                // Index 0 is the shared-values entry, whose observation is null. When the latest
                // date has exactly one observation, index 1 is selected; otherwise the shared
                // entry is.
                ObservationSelector.ItemsSource = latest is null ? Array.Empty<ObservationChoice>()
                    : new ObservationChoice[] { new(null) }.Concat(latest.Observations.Select(o => new ObservationChoice(o))).ToArray();
                ObservationSelector.SelectedIndex = latest?.Observations.Count == 1 ? 1 : 0;
            }
            finally { _updating = false; }
            ShowValues();

            EquityChart.SetDates(projection.Dates);
            // Only dates with a common net value count toward the range, and the range text is
            // left out when there are none.
            var known = projection.Dates.Where(d => d.CommonValues.NetValue is not null).ToArray();
            Loc.BindExpression(CurveRangeLabel, TextBlock.TextProperty, () =>
                Loc.Format("Replay_0_N0_dates_with_a_common_net_value_1_N0_dates_1b1c512", known.Length, projection.Dates.Count - known.Length)
                + (known.Length == 0 ? "" : Loc.Format("Replay_range_0_to_1_fd528b9", Value(known.Min(d => d.CommonValues.NetValue)), Value(known.Max(d => d.CommonValues.NetValue)))), "Replay_");
            CurveStartLabel.Text = projection.Dates.FirstOrDefault()?.Date.ToString("yyyy-MM-dd") ?? "";
            CurveEndLabel.Text = latest?.Date.ToString("yyyy-MM-dd") ?? "";
            DrawObservations();
        }
        catch (OperationCanceledException) { }
        catch (Exception error)
        {
            if (_calculation != calculation || _stopped) return;
            Loc.BindExpression(SummaryLabel, TextBlock.TextProperty, () => Loc.Text("Replay_Account_analysis_unavailable_b9144db") + ReplayLocalization.Text(error.Message), "Replay_");
        }
        finally { if (_calculation == calculation) _calculation = null; }
    }

    private void ObservationChanged(object? sender, SelectionChangedEventArgs e) { if (!_updating) ShowValues(); }

    /// <summary>
    /// Shows values for the projection's latest date: the selected observation's own values, or the
    /// date's CommonValues when the shared entry is selected. Each tooltip combines the value with
    /// the scope text set just before.
    /// </summary>
    private void ShowValues()
    {
        if (_projection?.Latest is not { } date) return;
        var observation = (ObservationSelector.SelectedItem as ObservationChoice)?.Observation;
        var values = observation?.Values ?? date.CommonValues;
        Loc.BindExpression(BalanceScopeLabel, TextBlock.TextProperty, () =>
            Loc.Format("Replay_0_source_date_1_yyyy_MM_dd_3a66ef8", _projection.Account, date.Date)
            + (observation is null ? Loc.Format("Replay_shared_values_across_0_observations_intraday__8411b1b", date.Observations.Count)
                : Loc.Text("Replay_explicit_source_rows_7d88593") + string.Join(", ", observation.SourceRows.Take(10)))
            + Loc.Text("Replay_currency_unknown_428d746"), "Replay_");
        // This array and the labels array must stay in the same order, because index i of one
        // fills index i of the other.
        var values_arr = new[] { values.NetValue, values.FreeCash, values.BuyingPower, values.Leverage, values.Realised, values.Unrealised };
        var labels = new[] { NetValueLabel, FreeCashLabel, BuyingPowerLabel, LeverageLabel, RealisedLabel, UnrealisedLabel };
        for (int i = 0; i < labels.Length; i++)
        {
            labels[i].Text = Value(values_arr[i]);
            ToolTip.SetTip(labels[i], Value(values_arr[i]) + "\n" + BalanceScopeLabel.Text);
        }
    }

    /// <summary>
    /// G29 with invariant culture prints every significant digit with no group separators and drops
    /// trailing zeros, so 1234.500m becomes "1234.5". Null becomes an em dash.
    /// </summary>
    private static string Value(decimal? value) => value?.ToString("G29", global::System.Globalization.CultureInfo.InvariantCulture) ?? "—";

    /// <summary>
    /// Adds one trimmed text cell with a bottom border; the tooltip carries the full text that
    /// trimming may hide.
    /// </summary>
    private static void Cell(Grid grid, int row, int column, string text, bool heading = false)
    {
        var label = new TextBlock { Text = text, FontWeight = heading ? FontWeight.SemiBold : FontWeight.Normal, TextTrimming = TextTrimming.CharacterEllipsis };
        ToolTip.SetTip(label, text);
        var cell = new Border { Child = label, Padding = new(8), BorderBrush = Brushes.DimGray, BorderThickness = new(0, 0, 0, 0.5) };
        Grid.SetRow(cell, row); Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
    }

    /// <summary>
    /// Rebuilds the grid for the current page: nine fixed 140-pixel columns, a heading row 0, then
    /// up to PageSize observations starting at _page * PageSize. For example, _page 2 shows entries
    /// 200 to 299.
    /// </summary>
    private void DrawObservations()
    {
        ObservationsGrid.Children.Clear();
        ObservationsGrid.ColumnDefinitions.Clear();
        ObservationsGrid.RowDefinitions.Clear();
        var headings = new[] { Loc.Text("Replay_Source_date_1356aee"), Loc.Text("Replay_Source_rows_34fa110"), Loc.Text("Replay_Net_value_402eded"), Loc.Text("Replay_Free_cash_ac0b06e"), Loc.Text("Replay_Buying_power_abddff6"), Loc.Text("Replay_Leverage_b5cb9da"), Loc.Text("Replay_Realized_P_L_2a89469"), Loc.Text("Replay_Unrealized_P_L_73c67ef"), Loc.Text("Replay_Date_observations_833dcd7") };
        foreach (var _ in headings) ObservationsGrid.ColumnDefinitions.Add(new(new GridLength(140)));
        ObservationsGrid.RowDefinitions.Add(new(GridLength.Auto));
        for (int c = 0; c < headings.Length; c++) Cell(ObservationsGrid, 0, c, headings[c], true);
        int row = 0;
        foreach (var observation in _rows.Skip(_page * PageSize).Take(PageSize))
        {
            row++;
            ObservationsGrid.RowDefinitions.Add(new(GridLength.Auto));
            var v = observation.Values;
            // When a date has more than one observation, the last column shows the count together
            // with an order-unknown note.
            var count = _dateObservationCounts[observation.Date];
            string[] cells =
            [
                observation.Date.ToString("yyyy-MM-dd"),
                string.Join(", ", observation.SourceRows.Take(10)) + (observation.SourceRows.Count > 10 ? "…" : ""),
                Value(v.NetValue), Value(v.FreeCash), Value(v.BuyingPower),
                Value(v.Leverage), Value(v.Realised), Value(v.Unrealised),
                count > 1 ? Loc.Format("Replay_0_order_unknown_70a9978", count) : "1"
            ];
            for (int c = 0; c < cells.Length; c++) Cell(ObservationsGrid, row, c, cells[c]);
        }
        SetPaging();
    }

    /// <summary>
    /// Shows the summary followed by one line per issue on the current issue page, then updates the
    /// paging controls.
    /// </summary>
    private void ShowReview()
    {
        Loc.BindExpression(ReviewLabel, TextBlock.TextProperty, () => ReplayLocalization.Text(_reviewSummary) + "\n\n" + string.Join("\n", _issues.Skip(_issuePage * PageSize).Take(PageSize).Select(i => Loc.Format("Replay_Row_0_1_2_0b06f1d", i.Row, i.IsError ? Loc.Text("Replay_Error_7f2f6a1") : Loc.Text("Replay_Warning_e9c4556"), ReplayLocalization.Text(i.Message)))), "Replay_");
        SetPaging();
    }

    /// <summary>
    /// The Overview tab has no paging: its buttons are disabled and only the date count is shown.
    /// Example on another tab: 250 items on page 2 enables Previous, disables Next (300 is not less
    /// than 250) and shows 201 to 250 of 250.
    /// </summary>
    private void SetPaging()
    {
        if (HistoryTabs.SelectedItem == OverviewTab)
        {
            PreviousHistoryButton.IsEnabled = NextHistoryButton.IsEnabled = false;
            Loc.BindExpression(HistoryPageLabel, TextBlock.TextProperty, () => Loc.Format("Replay_0_N0_recorded_dates_52d7ae3", _projection?.Dates.Count ?? 0), "Replay_");
            return;
        }
        var review = HistoryTabs.SelectedItem == ReviewTab;
        var page = review ? _issuePage : _page;
        var count = review ? _issues.Count : _rows.Count;
        PreviousHistoryButton.IsEnabled = page > 0;
        NextHistoryButton.IsEnabled = (page + 1) * PageSize < count;
        Loc.BindExpression(HistoryPageLabel, TextBlock.TextProperty, () => count == 0
            ? (review ? Loc.Text("Replay_No_source_issues_7d8a9c4") : Loc.Text("Replay_No_observations_2047a0a"))
            : Loc.Format("Replay_0_1_N0_2_N0_of_3_N0_870a6e3", review ? Loc.Text("Replay_Issues_30ce4cb") : Loc.Text("Replay_Observations_461ebaa"), page * PageSize + 1, Math.Min((page + 1) * PageSize, count), count), "Replay_");
    }

    /// <summary>
    /// The Review tab pages issues; any other tab pages the observation grid. The bounds checks
    /// match the button states set in SetPaging.
    /// </summary>
    private void PreviousPage(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (HistoryTabs.SelectedItem == ReviewTab) { if (_issuePage > 0) { _issuePage--; ShowReview(); } }
        else if (_page > 0) { _page--; DrawObservations(); }
    }

    private void NextPage(object? sender, global::Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (HistoryTabs.SelectedItem == ReviewTab) { if ((_issuePage + 1) * PageSize < _issues.Count) { _issuePage++; ShowReview(); } }
        else if ((_page + 1) * PageSize < _rows.Count) { _page++; DrawObservations(); }
    }

    /// <summary>
    /// A saved copy shown in the copy selector as name, row count, import time in UTC and short id.
    /// </summary>
    private sealed record CopyChoice(LegacyExchangeEntry Entry)
    {
        public override string ToString() => Loc.Format("Replay_0_1_N0_rows_2_yyyy_MM_dd_HH_mm_UTC_3_d5c37d2", Entry.Receipt.OriginalName, Entry.Receipt.Rows, Entry.Receipt.ImportedUtc, Entry.Receipt.Id.ToString("N")[..8]);
    }

    /// <summary>
    /// A null observation is the shared-values entry. Otherwise up to four source rows are listed,
    /// with an ellipsis when there are more.
    /// </summary>
    private sealed record ObservationChoice(LegacyAccountObservation? Observation)
    {
        public override string ToString() => Observation is null ? Loc.Text("Replay_Shared_values_no_intraday_order_29f5d56")
            : Loc.Text("Replay_Source_rows_d2d5495") + string.Join(", ", Observation.SourceRows.Take(4)) + (Observation.SourceRows.Count > 4 ? "…" : "");
    }
}
