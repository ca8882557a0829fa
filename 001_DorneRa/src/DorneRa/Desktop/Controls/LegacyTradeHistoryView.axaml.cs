/*
 * Shows saved Trades copies from a legacy exchange library and lets the user pick one. The chosen
 * copy is re-read and reviewed on a background thread. The user can then filter its trades by
 * account, currency, strategy and entry-date range, and the view shows the analysed results as
 * totals cards, paged tables and a daily chart. List and load runs share one cancellation source
 * through Operate, and projections use a second one. A newer run cancels the older one, and
 * results are applied only if their source and token are still current. Configure must run before
 * RefreshAsync, and after Stop no further results are applied.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;
using System.Globalization;

namespace DorneRa.Desktop.Controls;

public partial class LegacyTradeHistoryView : UserControl
{
  /// <summary>
  /// Null until Configure runs; RefreshAsync does nothing while it is null.
  /// </summary>
  private LegacyExchangeLibrary? _library;
  /// <summary>
  /// Token source of the list or load run that currently owns the view; Operate compares against it
  /// by reference to tell whether its run was replaced.
  /// </summary>
  private CancellationTokenSource? _operation;
  /// <summary>
  /// Token source of the running projection; ClearResults and Stop cancel it, and Project compares
  /// against it to drop stale results.
  /// </summary>
  private CancellationTokenSource? _calculation;
  /// <summary>
  /// _stopped is set only by Stop and never cleared. _updating is raised while code changes
  /// selector items or selections, so the selection handlers ignore those changes instead of
  /// starting extra loads or projections.
  /// </summary>
  private bool _stopped, _updating;
  /// <summary>
  /// The review of the loaded copy; Project keeps a reference and discards its result if this has
  /// been replaced in the meantime.
  /// </summary>
  private LegacyTradeReview? _review;
  private string _reviewSummary = "";
  /// <summary>
  /// Formatted lines for the Review tab: review issues first, then selection issues from the
  /// projection. Rebuilt by UpdateIssues.
  /// </summary>
  private IReadOnlyList<string> _issues = [];
  private LegacyTradeProjection? _projection;
  /// <summary>
  /// Current page index per tab; a missing tab means page 0. ClearResults empties it, so each new
  /// projection starts every tab on its first page.
  /// </summary>
  private readonly Dictionary<TabItem, int> _pages = [];
  /// <summary>
  /// Rows per page for every tab; page 2 covers items 100 to 149.
  /// </summary>
  private const int PageSize = 50;
  /// <summary>
  /// Copy selector item. Its text shows the file name, the row count and the first 8 characters of
  /// the Id; format "N" gives 32 hex digits with no hyphens.
  /// </summary>
  private sealed record CopyChoice(LegacyExchangeEntry Entry) { public override string ToString() => Loc.Format("Replay_0_1_N0_rows_2_c479819", Entry.Receipt.OriginalName, Entry.Receipt.Rows, Entry.Receipt.Id.ToString("N")[..8]); }
  /// <summary>
  /// Filter choice. All = true means no filter. A null Value with All = false is the explicit
  /// "Unknown" choice, which Project turns into a filter for missing values.
  /// </summary>
  private sealed record LabelChoice(string? Value, bool All = false) { public override string ToString() => All ? Loc.Text("Replay_All_no_filter_7fc2dcd") : Value ?? Loc.Text("Replay_Unknown_missing_8dc348a"); }

  public LegacyTradeHistoryView()
  {
    InitializeComponent();
    CopySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
    CurrencySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
    StrategySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
    ChartMetricSelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
    ChartCurrencySelector.ItemTemplate = Loc.ChoiceTemplate(ReplayLocalization.Choice);
    // Issue lines, tables and chart captions are built as text, so a language change rebuilds the
    // issue lines and redraws both views.
    ReplayLocalization.FollowLanguage(
      this,
      () =>
      {
        Draw();
        DrawChart();
        UpdateIssues();
      });
    // Index 0 plots source net P/L and index 1 the legacy rate; DrawChart reads SelectedIndex == 1
    // to pick the mode.
    ChartMetricSelector.ItemsSource = new[]
    { Loc.Text("Replay_Source_net_P_L_e364aa6"), Loc.Text("Replay_Legacy_0_rate_5233876") };
    ChartMetricSelector.SelectedIndex = 0;
    // Switching tabs redraws only the newly selected tab, at the page saved for it.
    HistoryTabs.SelectionChanged += (_, _) => Draw();
  }

  /// <summary>
  /// The library lives in the "legacy-exchanges" subfolder of the given root.
  /// </summary>
  public void Configure(string root) => _library = new(Path.Combine(root, "legacy-exchanges"));
  /// <summary>
  /// Cancels both runs and blocks any further work; there is no way to restart.
  /// </summary>
  public void Stop() { _stopped = true; _operation?.Cancel(); _calculation?.Cancel(); }

  /// <summary>
  /// Reloads the copy list. The copy to reselect is preferredCopy if given, otherwise the current
  /// selection matched by Id, so a refresh keeps the same copy when it still exists.
  /// </summary>
  public async Task RefreshAsync(Guid? preferredCopy = null)
  {
    if (_library is null || _stopped) return;
    var selected = preferredCopy ?? (CopySelector.SelectedItem as CopyChoice)?.Entry.Receipt.Id;
    await Operate(async token =>
    {
      ClearHistory();
      Loc.BindExpression(SourceLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_Verifying_saved_Trades_copies_355d42a"));
      // Lists the copies on the thread pool; the token is cancelled if another Operate call
      // starts.
      var copies = await Task.Run(() => _library.ListAsync(token), token);
      // A superseded refresh stops here, before it can overwrite the selector.
      token.ThrowIfCancellationRequested();
      // Without this guard, setting the items would raise CopyChanged, which would start a new
      // Operate and cancel this run.
      _updating = true;
      try
      {
        // Only copies of the Trades family are offered.
        CopySelector.ItemsSource = copies.Where(e => e.Receipt.Family == LegacyExchangeFamily.Trades).Select(e => new CopyChoice(e)).ToArray();
        // Null when the wanted Id is no longer listed, which leads to the prompt in the else
        // branch.
        CopySelector.SelectedItem = CopySelector.Items.OfType<CopyChoice>().FirstOrDefault(c => c.Entry.Receipt.Id == selected);
      }
      finally { _updating = false; }
      // The load runs inside the same operation, so it shares the refresh's token.
      if (CopySelector.SelectedItem is CopyChoice choice) await LoadAsync(choice, token);
      else Loc.BindExpression(SourceLabel, Avalonia.Controls.TextBlock.TextProperty, () => preferredCopy is null ? Loc.Text("Replay_Choose_a_saved_Trades_copy_Import_one_from_Pa_e9b9fd9") : Loc.Text("Replay_The_requested_Trades_copy_is_unavailable_44aeb3e"));
    });
  }
  private async void RefreshCopies(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await RefreshAsync();
  /// <summary>
  /// Starts a fresh load for the chosen copy; choosing nothing just clears the view.
  /// </summary>
  private async void CopyChanged(object? sender, SelectionChangedEventArgs e)
  {
    if (_updating) return;
    var selected = CopySelector.SelectedItem as CopyChoice;
    await Operate(async token => { ClearHistory(); if (selected is not null) await LoadAsync(selected, token); });
  }
  /// <summary>
  /// Runs one list or load operation at a time, and the newest one wins. It cancels the previous
  /// run and disables the refresh button. Cancellation is swallowed silently. Other errors are
  /// shown only by the run that still owns _operation, and only that run re-enables the button in
  /// finally.
  /// </summary>
  private async Task Operate(Func<CancellationToken, Task> action)
  {
    if (_stopped) return;
    _operation?.Cancel();
    // Disposed when this method exits; the reference is kept in _operation only to check
    // ownership.
    using var operation = new CancellationTokenSource();
    _operation = operation;
    RefreshCopiesButton.IsEnabled = false;
    try { await action(operation.Token); }
    catch (OperationCanceledException) { }
    catch (Exception error)
    {
      // A replaced or stopped run's failure is ignored, so it cannot wipe the newer run's display.
      if (_operation == operation && !_stopped)
      { ClearHistory(); Loc.BindExpression(SourceLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_Trades_source_unavailable_6975f00") + ReplayLocalization.Text(error.Message)); }
    }
    finally
    { if (_operation == operation) { _operation = null; RefreshCopiesButton.IsEnabled = !_stopped; } }
  }

  /// <summary>
  /// Re-inspects the copy's directory off the UI thread and checks that it still matches the listed
  /// receipt. It then reviews the dataset, fills in the source labels, summary and account list,
  /// and starts the first projection.
  /// </summary>
  private async Task LoadAsync(CopyChoice choice, CancellationToken token)
  {
    Loc.BindExpression(SourceLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_Reading_and_reviewing_the_verified_Trades_cop_d07f74c"));
    var review = await Task.Run(async () =>
    {
      var (receipt, dataset) = await LegacyExchangeLibrary.InspectAsync(choice.Entry.Directory, token);
      // The receipt read now is compared with the one from the listing. A difference throws
      // IOException, and Operate shows that message.
      if (receipt != choice.Entry.Receipt) throw new IOException(Loc.Text("Replay_Source_receipt_changed_Refresh_copies_86b7907"));
      return LegacyTradeHistory.Review(dataset, token);
    }, token);
    // Checked after the await so that cancelled or stopped loads change no state.
    token.ThrowIfCancellationRequested();
    if (_stopped) return;
    _review = review;
    Loc.BindExpression(SourceLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_source_rows_saved_copy_2_dc2637f", choice.Entry.Receipt.OriginalName, review.SourceRowCount, choice.Entry.Receipt.Id.ToString("N")[..8]));
    Loc.BindExpression(SourceLabel, ToolTip.TipProperty, () => Loc.Format("Replay_Copy_0_N_SHA_256_1_8cd47d5", choice.Entry.Receipt.Id, review.Sha256));
    // Errors are the issues marked IsError; the remaining issues are counted as warnings.
    var errors = review.Issues.Count(i => i.IsError);
    // The counts, Id, import time and hash are followed by fixed explanatory notes. The whole text
    // is shown above the issue list on the Review tab.
    _reviewSummary = Loc.Format("Replay_0_N0_errors_1_N0_warnings_2_N0_distinct_sourc_13687f4", errors, review.Issues.Count - errors, review.Trades.Count, choice.Entry.Receipt.Id, choice.Entry.Receipt.ImportedUtc, review.Sha256)
      + Loc.Text("Replay_The_legacy_export_uses_a_twelve_hour_clock_wi_171306a") + Loc.Text("Replay_Source_account_localId_identities_are_not_IB__9d7815a") + Loc.Text("Replay_Daily_results_and_date_filters_use_entry_date_d872360");
    UpdateIssues();
    HistorySelectors.IsEnabled = review.CanAnalyze;
    // Not analyzable: the summary says whether errors block analysis or the source has no
    // transactions, and the Review tab is brought forward.
    if (!review.CanAnalyze)
    {
      Loc.BindExpression(SummaryLabel, Avalonia.Controls.TextBlock.TextProperty, () => errors > 0 ? Loc.Format("Replay_0_N0_source_errors_block_analysis_of_the_comp_95e2cf8", errors) : Loc.Text("Replay_This_source_has_no_transactions_b8ce8a9"));
      HistoryTabs.SelectedItem = ReviewTab;
      Draw(); return;
    }
    _updating = true;
    try
    {
      // Distinct account names, compared and sorted ordinally.
      var accounts = review.Trades.Select(t => t.Account).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).ToArray();
      HistoryAccountSelector.ItemsSource = accounts;
      // An account is preselected only when there is exactly one; otherwise Project shows the
      // choose-account prompt until the user picks one.
      HistoryAccountSelector.SelectedItem = accounts.Length == 1 ? accounts[0] : null;
      // Filters are reset under _updating so their selection changes do not each start a
      // projection; Project runs once afterwards.
      SetFilters();
      HistoryTabs.SelectedItem = OverviewTab;
    }
    finally { _updating = false; }
    Project();
  }

  /// <summary>
  /// Cancels any projection and removes all results: cards, tables, chart and paging. It then
  /// rebuilds the issue lines without selection issues and redraws.
  /// </summary>
  private void ClearResults()
  {
    _calculation?.Cancel();
    _projection = null; _pages.Clear(); TotalsCards.Children.Clear();
    ResultsChart.SetDays([]); ChartStartLabel.Text = ChartEndLabel.Text = "";
    Loc.BindExpression(ChartScopeLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_Choose_one_currency_for_the_chart_fde8a03"));
    // Guarded so ChartCurrencyChanged does not redraw the chart while its items are being removed.
    _updating = true; try { ChartCurrencySelector.ItemsSource = null; } finally { _updating = false; }
    foreach (var grid in new[] { StrategiesGrid, InstrumentsGrid, DailyGrid, TradesGrid }) grid.Children.Clear();
    UpdateIssues(); Draw();
  }
  private void ClearHistory()
  {
    // _review is cleared before ClearResults, so the issue list that ClearResults rebuilds comes
    // out empty.
    _review = null; _reviewSummary = ""; ClearResults(); HistorySelectors.IsEnabled = false;
    _updating = true;
    try { foreach (var selector in new[] { HistoryAccountSelector, CurrencySelector, StrategySelector, FromDateSelector, ThroughDateSelector }) selector.ItemsSource = null; }
    finally { _updating = false; }
    Loc.BindExpression(SummaryLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_No_completed_trade_history_loaded_9085f7d"));
    // Removes the copy Id and hash tooltip left by the previous load.
    ToolTip.SetTip(SourceLabel, null);
    Draw();
  }
  /// <summary>
  /// Errors come before warnings (true sorts first when descending), then rows in ascending order.
  /// Selection issues are appended after them with a prefix.
  /// </summary>
  private void UpdateIssues()
  {
    _issues = (_review?.Issues.OrderByDescending(i => i.IsError).ThenBy(i => i.Row).Select(i => Loc.Format("Replay_Row_0_1_2_0b06f1d", i.Row, i.IsError ? Loc.Text("Replay_Error_7f2f6a1") : Loc.Text("Replay_Warning_e9c4556"), ReplayLocalization.Text(i.Message))) ?? [])
      .Concat(_projection?.Issues.Select(i => Loc.Text("Replay_Selection_fb6b813") + ReplayLocalization.Text(i)) ?? []).ToArray();
  }

  /// <summary>
  /// Rebuilds the currency, strategy and date choices from the trades whose account equals the
  /// selected item. Each list starts with "All", and the date range defaults to the earliest and
  /// latest entry dates.
  /// </summary>
  private void SetFilters()
  {
    // With no review loaded, the trades list is empty, so every selector gets only its "All" item
    // or no dates.
    var trades = _review?.Trades.Where(t => t.Account == HistoryAccountSelector.SelectedItem as string).ToArray() ?? [];
    CurrencySelector.ItemsSource = new LabelChoice[] { new(null, true) }
      .Concat(trades.Select(t => t.Currency).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).Select(t => new LabelChoice(t))).ToArray();
    CurrencySelector.SelectedIndex = 0;
    StrategySelector.ItemsSource = new LabelChoice[] { new(null, true) }
      .Concat(trades.Select(t => t.Strategy).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal).Select(t => new LabelChoice(t))).ToArray();
    StrategySelector.SelectedIndex = 0;
    // A trade with no dates leaves both date selectors empty, and Project then shows its prompt.
    var days = trades.Select(t => t.EntryDate).Distinct().Order().ToArray();
    FromDateSelector.ItemsSource = days; ThroughDateSelector.ItemsSource = days;
    FromDateSelector.SelectedItem = days.Length == 0 ? null : days[0];
    ThroughDateSelector.SelectedItem = days.Length == 0 ? null : days[^1];
  }

  /// <summary>
  /// A new account needs new filter choices; they are rebuilt under the guard, and then one
  /// projection runs.
  /// </summary>
  private void AccountChanged(object? sender, SelectionChangedEventArgs e)
  { if (_updating) return; _updating = true; try { SetFilters(); } finally { _updating = false; } Project(); }
  /// <summary>
  /// Selection changes made by code during _updating are ignored.
  /// </summary>
  private void FilterChanged(object? sender, SelectionChangedEventArgs e) { if (!_updating) Project(); }
  /// <summary>
  /// Recomputes results for the current filters on a background thread. A result is applied only if
  /// it is still the latest calculation for the same review and the view has not been stopped.
  /// </summary>
  private async void Project()
  {
    ClearResults();
    var review = _review;
    // An account and both dates must be chosen; otherwise the prompt is shown and nothing is
    // calculated.
    if (review?.CanAnalyze != true || HistoryAccountSelector.SelectedItem is not string account ||
        FromDateSelector.SelectedItem is not DateOnly from || ThroughDateSelector.SelectedItem is not DateOnly through)
    { Loc.BindExpression(SummaryLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_Choose_a_source_account_to_review_its_transac_5274897")); return; }
    var currency = CurrencySelector.SelectedItem as LabelChoice;
    var strategy = StrategySelector.SelectedItem as LabelChoice;
    // The last two arguments are true only for the "Unknown" choice. For example,
    // LabelChoice(null) gives true and LabelChoice(null, true) gives false.
    var selection = new LegacyTradeSelection(account, currency?.Value, strategy?.Value, from, through,
      currency is not null && !currency.All && currency.Value is null, strategy is not null && !strategy.All && strategy.Value is null);
    // Any earlier calculation was already cancelled by ClearResults at the top of this method.
    using var calculation = new CancellationTokenSource();
    try
    {
      _calculation = calculation;
      Loc.BindExpression(SummaryLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_Calculating_source_results_473494b"));
      var result = await Task.Run(() => LegacyTradeHistory.Analyze(review, selection, calculation.Token), calculation.Token);
      calculation.Token.ThrowIfCancellationRequested();
      // Drops the result if the view stopped, the review changed, or a newer calculation has
      // replaced this one.
      if (_stopped || _review != review || _calculation != calculation) return;
      _projection = result;
      Loc.BindExpression(SummaryLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Format("Replay_0_1_N0_completed_source_trades_entry_dates_2__24a9505", account, result.Trades.Count, from, through, result.Totals.Count));
      _updating = true;
      try
      {
        ChartCurrencySelector.ItemsSource = result.Totals.Select(t => new LabelChoice(t.Currency)).ToArray();
        // A chart currency is preselected only when there is a single currency. Otherwise -1
        // leaves the chart empty with its choose-currency caption.
        ChartCurrencySelector.SelectedIndex = result.Totals.Count == 1 ? 0 : -1;
      }
      finally { _updating = false; }
      UpdateIssues(); Draw(); DrawChart();
    }
    catch (OperationCanceledException) { }
    catch (Exception error)
    {
      // Only the current calculation reports its error.
      if (_calculation == calculation && !_stopped)
        Loc.BindExpression(SummaryLabel, Avalonia.Controls.TextBlock.TextProperty, () => Loc.Text("Replay_Trade_analysis_unavailable_e737698") + ReplayLocalization.Text(error.Message));
    }
    finally { if (_calculation == calculation) _calculation = null; }
  }

  private void ChartCurrencyChanged(object? sender, SelectionChangedEventArgs e)
  { if (!_updating) DrawChart(); }
  /// <summary>
  /// Plots the projection's days for the chosen chart currency in the selected metric. With no
  /// projection or no currency chosen, it draws an empty chart.
  /// </summary>
  private void DrawChart()
  {
    var days = _projection is not null && ChartCurrencySelector.SelectedItem is LabelChoice choice
      ? _projection.Days.Where(d => d.Currency == choice.Value).ToArray() : [];
    // Metric index 1 switches the chart to the legacy nonnegative rate.
    ResultsChart.ShowNonnegativeRate = ChartMetricSelector.SelectedIndex == 1;
    ResultsChart.SetDays(days);
    // The range labels take the first and last day in the projection's order, or are blank when
    // there are none.
    ChartStartLabel.Text = days.FirstOrDefault()?.EntryDate.ToString("yyyy-MM-dd") ?? "";
    ChartEndLabel.Text = days.LastOrDefault()?.EntryDate.ToString("yyyy-MM-dd") ?? "";
    Loc.BindExpression(ChartScopeLabel, Avalonia.Controls.TextBlock.TextProperty, () => days.Length == 0
      ? Loc.Text("Replay_Choose_one_currency_for_the_chart_or_broaden__0dc6ce1")
      : Loc.Format("Replay_0_N0_recorded_entry_dates_1_cc764b1", days.Length, days[0].Currency ?? Loc.Text("Replay_currency_unknown_monetary_totals_unavailable_48995a3"))
        + (ResultsChart.ShowNonnegativeRate ? Loc.Text("Replay_legacy_nonnegative_rate_0100_d7aa240") : Loc.Text("Replay_source_net_blue_0_red_0_853fa94"))
        + Loc.Text("Replay_orange_unknown_hover_for_results_80800f7"));
  }
  /// <summary>
  /// Full decimal precision in invariant culture; null becomes "—".
  /// </summary>
  private static string F(decimal? value) => value?.ToString("G29", CultureInfo.InvariantCulture) ?? "—";
  /// <summary>
  /// At most four decimals, so 2.345678 becomes "2.3457".
  /// </summary>
  private static string Short(decimal? value) => value?.ToString("0.####", CultureInfo.InvariantCulture) ?? "—";
  /// <summary>
  /// Two decimals plus "%", so 12.3456 becomes "12.35%"; null becomes "—" with no percent sign.
  /// </summary>
  private static string Rate(decimal? value) => (value?.ToString("0.##", CultureInfo.InvariantCulture) ?? "—") + (value is null ? "" : "%");
  /// <summary>
  /// A missing label is shown as the localized "Unknown".
  /// </summary>
  private static string L(string? value) => value ?? Loc.Text("Replay_Unknown_missing_8dc348a");
  /// <summary>
  /// The value order must match AmountHeaders column by column, because both are spread into the
  /// same table rows.
  /// </summary>
  private static string[] Amounts(LegacyTradeTotals t) =>
  [
    t.Count.ToString(), F(t.Gross), F(t.Fees), F(t.Net), $"{t.Positive} / {t.Flat} / {t.Negative} / {t.UnknownNet}", Rate(t.LegacyNonnegativePercent),
    F(t.AverageNet), F(t.MaximumNet), F(t.MinimumNet), F(t.AverageHoldingMinutes)
  ];
  /// <summary>
  /// Built on each access so the headings follow the current language.
  /// </summary>
  private static string[] AmountHeaders => [
    Loc.Text("Replay_Trades_597b109"), Loc.Text("Replay_Gross_9580a61"), Loc.Text("Replay_Commission_4bfc46b"), Loc.Text("Replay_Net_9bb81c2"), Loc.Text("Replay_flat_unknown_552de18"),
    Loc.Text("Replay_Legacy_0_rate_5233876"), Loc.Text("Replay_Average_net_f98a475"), Loc.Text("Replay_Max_known_net_e3fd7e8"), Loc.Text("Replay_Min_known_net_23138ff"),
    Loc.Text("Replay_Avg_holding_min_7871f27")];
  private int Page => HistoryTabs.SelectedItem is TabItem tab ? _pages.GetValueOrDefault(tab) : 0;
  /// <summary>
  /// Row count of the selected tab; any tab not named here is treated as the Trades tab.
  /// </summary>
  private int Count => HistoryTabs.SelectedItem == ReviewTab ? _issues.Count : HistoryTabs.SelectedItem == OverviewTab ? _projection?.Totals.Count ?? 0
    : HistoryTabs.SelectedItem == StrategiesTab ? _projection?.Strategies.Count ?? 0
    : HistoryTabs.SelectedItem == InstrumentsTab ? _projection?.Instruments.Count ?? 0
    : HistoryTabs.SelectedItem == DailyTab ? _projection?.Days.Count ?? 0 : _projection?.Trades.Count ?? 0;
  /// <summary>
  /// Updates the paging buttons and label, then renders only the selected tab's current page.
  /// </summary>
  private void Draw()
  {
    // Guards calls made before the named controls exist.
    if (HistoryPageLabel is null) return;
    var page = Page; var count = Count;
    PreviousHistoryButton.IsEnabled = page > 0;
    // With page 0, a count of 50 disables Next and a count of 51 enables it.
    NextHistoryButton.IsEnabled = (page + 1) * PageSize < count;
    // For example, page 1 with 120 rows reads 51 to 100 of 120.
    Loc.BindExpression(HistoryPageLabel, Avalonia.Controls.TextBlock.TextProperty, () => count == 0 ? Loc.Text("Replay_No_rows_4759786") : Loc.Format("Replay_0_N0_1_N0_of_2_N0_3f29e2c", page * PageSize + 1, Math.Min((page + 1) * PageSize, count), count));
    // The Review tab needs no projection: it shows the summary and then a page of issue lines.
    if (HistoryTabs.SelectedItem == ReviewTab)
    { ReviewLabel.Text = ReplayLocalization.Text(_reviewSummary) + "\n\n" + string.Join("\n", _issues.Skip(page * PageSize).Take(PageSize)); return; }
    // The other tabs stay empty, as ClearResults left them, until a projection exists.
    var result = _projection; if (result is null) return;
    if (HistoryTabs.SelectedItem == OverviewTab)
    {
      TotalsCards.Children.Clear();
      foreach (var t in result.Totals.Skip(page * PageSize).Take(PageSize))
      {
        var card = new StackPanel { Spacing = 5 };
        card.Children.Add(new TextBlock { Text = L(t.Currency), FontSize = 18, FontWeight = FontWeight.SemiBold });
        // Bound through an expression so a language change re-evaluates the text.
        card.Children.Add(new TextBlock { [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => Loc.Text("Replay_Source_net_7d45f17") + F(t.Net)), FontSize = 22, FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap });
        card.Children.Add(new TextBlock
        {
          [!TextBlock.TextProperty] = Loc.ExpressionBinding(() => Loc.Format("Replay_Gross_0_commission_1_2_trades_3_net_unknown_4_c16b00d", F(t.Gross), F(t.Fees), t.Count, t.UnknownNet, t.Positive, t.Flat, t.Negative, Rate(t.LegacyNonnegativePercent), Short(t.AverageNet), Short(t.AverageHoldingMinutes))),
          TextWrapping = TextWrapping.Wrap });
        // The card background comes from the theme resource of that name.
        var border = new Border { Child = card, Width = 290, Padding = new(12), Margin = new(0, 0, 8, 8), Background = (IBrush?)this.FindResource("ThemeSurface2Brush") };
        Loc.BindExpression(border, ToolTip.TipProperty, () => Loc.Format("Replay_0_Source_net_1_Gross_2_Commission_3_Average_n_925beaf", L(t.Currency), F(t.Net), F(t.Gross), F(t.Fees), F(t.AverageNet), F(t.AverageHoldingMinutes), F(t.LegacyNonnegativePercent)));
        TotalsCards.Children.Add(border);
      }
    }
    else if (HistoryTabs.SelectedItem == StrategiesTab)
      Table(StrategiesGrid, [Loc.Text("Replay_Currency_e070de2"), Loc.Text("Replay_Strategy_69fb26d"), .. AmountHeaders],
        Count, i => [L(result.Strategies[i].Currency), L(result.Strategies[i].Strategy), .. Amounts(result.Strategies[i].Totals)]);
    else if (HistoryTabs.SelectedItem == InstrumentsTab)
      Table(InstrumentsGrid, [Loc.Text("Replay_Currency_e070de2"), Loc.Text("Replay_Source_type_5d02ee8"), Loc.Text("Replay_Source_symbol_ffd1a84"), .. AmountHeaders],
        Count, i => [L(result.Instruments[i].Currency), L(result.Instruments[i].Type), L(result.Instruments[i].Symbol), .. Amounts(result.Instruments[i].Totals)]);
    else if (HistoryTabs.SelectedItem == DailyTab)
      Table(DailyGrid, [Loc.Text("Replay_Entry_date_5bdbc68"), Loc.Text("Replay_Currency_e070de2"), .. AmountHeaders],
        Count, i => [result.Days[i].EntryDate.ToString("yyyy-MM-dd"), L(result.Days[i].Currency), .. Amounts(result.Days[i].Totals)]);
    else Table(TradesGrid, [Loc.Text("Replay_Source_rows_34fa110"), Loc.Text("Replay_Source_ID_6c6c269"), Loc.Text("Replay_Account_85dfa32"), Loc.Text("Replay_Type_3deb745"), Loc.Text("Replay_Symbol_3f84ef5"), Loc.Text("Replay_Currency_e070de2"), Loc.Text("Replay_Side_2652838"), Loc.Text("Replay_Entry_text_AM_PM_e8d7cef"), Loc.Text("Replay_Exit_text_AM_PM_1cdb440"), Loc.Text("Replay_Entry_price_b30218a"), Loc.Text("Replay_Exit_price_6a55015"), Loc.Text("Replay_Quantity_44f6af6"), Loc.Text("Replay_Holding_min_9124a0c"), Loc.Text("Replay_Gross_9580a61"), Loc.Text("Replay_Net_9bb81c2"), Loc.Text("Replay_Commission_4bfc46b"), Loc.Text("Replay_Strategy_69fb26d")],
      Count,
        i => { var t = result.Trades[i]; return [string.Join(", ", t.SourceRows), t.Id, t.Account, L(t.Type), L(t.Symbol), L(t.Currency), L(t.Side), t.EntryText, t.ExitText, F(t.EntryPrice), F(t.ExitPrice), t.Quantity?.ToString() ?? "—", t.HoldingMinutes?.ToString() ?? "—", F(t.Gross), F(t.Net), F(t.Commission), L(t.Strategy)]; });
  }
  /// <summary>
  /// Rebuilds the grid from scratch. Row 0 holds the headings, and up to PageSize data rows follow
  /// for the current page.
  /// </summary>
  private void Table(Grid grid, string[] headings, int count, Func<int, string[]> row)
  {
    grid.Children.Clear(); grid.ColumnDefinitions.Clear(); grid.RowDefinitions.Clear();
    // A column is 210 wide if its heading contains "text", "unknown" or the localized Strategy
    // label; otherwise it is 140 wide.
    foreach (var heading in headings) grid.ColumnDefinitions.Add(new(new GridLength(heading.Contains("text") || heading.Contains(Loc.Text("Replay_Strategy_69fb26d")) || heading.Contains("unknown") ? 210 : 140)));
    Cell(0, headings, true);
    var start = Page * PageSize;
    // row gets the item's absolute index; the grid row is offset by one for the heading row.
    for (var i = start; i < Math.Min(start + PageSize, count); i++) Cell(i - start + 1, row(i), false);
    void Cell(int index, string[] fields, bool heading)
    {
      grid.RowDefinitions.Add(new(GridLength.Auto));
      for (var column = 0; column < fields.Length; column++)
      {
        var text = new TextBlock { Text = fields[column], TextTrimming = TextTrimming.CharacterEllipsis, FontWeight = heading ? FontWeight.SemiBold : FontWeight.Normal };
        // The tooltip carries the full text, because the cell trims it with an ellipsis.
        ToolTip.SetTip(text, fields[column]);
        var cell = new Border { Child = text, Padding = new(8) };
        Grid.SetRow(cell, index); Grid.SetColumn(cell, column); grid.Children.Add(cell);
      }
    }
  }
  /// <summary>
  /// The page is stored for the selected tab; the bound checks match the buttons' enabled state.
  /// </summary>
  private void PreviousPage(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (HistoryTabs.SelectedItem is TabItem tab && Page > 0) { _pages[tab] = Page - 1; Draw(); } }
  private void NextPage(object? sender, Avalonia.Interactivity.RoutedEventArgs e) { if (HistoryTabs.SelectedItem is TabItem tab && (Page + 1) * PageSize < Count) { _pages[tab] = Page + 1; Draw(); } }
}
