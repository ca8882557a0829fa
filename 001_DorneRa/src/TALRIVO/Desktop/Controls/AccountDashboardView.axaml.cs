/*
 * Shows an account dashboard for one ledger snapshot. SetObservation keeps only the recorded
 * portfolios that match the ledger's account and connection, and the selected one becomes an
 * AccountDashboardInput. Any change to the input or the settings bumps a revision counter, clears
 * the shown report and schedules a background build. CalculateLatestAsync runs
 * AccountDashboard.Build off the UI thread and renders only a result whose revision is still
 * current; if the revision moved on meanwhile, it loops and builds again. Edited analysis limits
 * set a dirty flag that blocks calculation until Apply validates them. The last rendered report
 * can be exported as indented JSON, either through an injectable publisher or through an atomic
 * file write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;

namespace TALRIVO.Desktop.Controls;

public partial class AccountDashboardView : UserControl
{
    /// <summary>
    /// Set only after a build whose revision was still current has rendered. ClearReport resets it
    /// to null and disables the export button at the same time.
    /// </summary>
    public AccountDashboardExport? Report { get; private set; }
    /// <summary>
    /// When set, PublishAsync passes it the destination path, a serializer callback and the token,
    /// and does not write the file itself.
    /// </summary>
    public Func<string, Func<Stream, System.Threading.CancellationToken, System.Threading.Tasks.Task>, System.Threading.CancellationToken, System.Threading.Tasks.Task>? ExportPublisher { get; set; }
    private AccountDashboardInput? _input;
    /// <summary>
    /// Limits used until Apply accepts new ones. The arguments follow the order Apply builds them
    /// in: currency, maximum slots, stop-risk budget, fee and maximum age in seconds.
    /// </summary>
    private AccountDashboardConfiguration _configuration = new("USD", 5, 500m, 1m, 300);
    private AccountDashboardSource _source;
    private BrokerSessionSnapshot? _session;
    private TradingLedgerSnapshot _ledger = new();
    private string _ledgerSource = "";
    private AutoTradeLegacySignalProjection.DashboardObservation? _signal;
    private DateTimeOffset _now;
    /// <summary>
    /// Incremented on every input, settings, apply or detach change. A build records it before
    /// starting and throws away its result if the value has changed by the time it finishes.
    /// </summary>
    private long _revision;
    /// <summary>
    /// The choice keys joined by newlines. The combo box is repopulated only when this differs, so
    /// repeated observations with the same candidates keep the user's selection.
    /// </summary>
    private string _choicesSignature = "";
    private IReadOnlyList<PortfolioChoice> _choices = Array.Empty<PortfolioChoice>();
    /// <summary>
    /// Stops SelectionChanged from adopting input while ItemsSource and SelectedItem are replaced
    /// in code. SetObservation calls AdoptInput once after the swap.
    /// </summary>
    private bool _updatingChoices;
    /// <summary>
    /// Edited but unapplied limits. While set, Schedule does nothing and a running build loop stops
    /// before its next iteration.
    /// </summary>
    private bool _dirty;
    /// <summary>
    /// Keeps a single CalculateLatestAsync loop running. Changes made during a build are picked up
    /// by that loop's next iteration rather than by a second task.
    /// </summary>
    private bool _calculating;
    private bool _attached;
    private const int StrategyCardPageSize = 6;
    private IReadOnlyList<AccountStrategyCard> _strategyCards = [];
    /// <summary>
    /// Zero-based page index. RenderStrategyPage clamps it to the current card count.
    /// </summary>
    private int _strategyPage;

    public AccountDashboardView()
    {
        InitializeComponent();
        PortfolioInput.DisplayMemberBinding = new Avalonia.Data.Binding(nameof(PortfolioChoice.Label));
        PortfolioInput.SelectionChanged += (_, _) => { if (!_updatingChoices) AdoptInput(); };
        CurrencyInput.PropertyChanged += (_, e) => { if (e.Property == TextBox.TextProperty) SettingsChanged(); };
        // Edits to any limit only mark the view dirty. Nothing is recalculated until Apply.
        foreach (var input in new[] { SlotsInput, BudgetInput, FeeInput, AgeInput })
            input.PropertyChanged += (_, e) => { if (e.Property == NumericUpDown.ValueProperty) SettingsChanged(); };
        AttachedToVisualTree += (_, _) => { _attached = true; Schedule(); };
        // Bumping the revision makes an in-flight build discard its result, and clearing _attached
        // ends its loop.
        DetachedFromVisualTree += (_, _) => { _attached = false; _revision++; ClearReport(); };
    }

    public void SetObservation(AccountDashboardSource source, DateTimeOffset now, string ledgerSource,
        TradingLedgerSnapshot ledger, IReadOnlyList<RecordedPortfolioSnapshot> portfolios,
        BrokerSessionSnapshot? session = null, AutoTradeLegacySignalProjection.DashboardObservation? signal = null)
    {
        // Captured before the fields are overwritten. The signal is not part of
        // AccountDashboardInput, so AdoptInput may return early on an unchanged input; the summary
        // is then redrawn here instead.
        var signalChanged = _signal != signal;
        _source = source; _now = now; _ledgerSource = ledgerSource; _ledger = ledger; _session = session; _signal = signal;
        // Only portfolios whose account and connection equal the ledger's are offered. Each key
        // combines recording id, account and connection, e.g. "a|X|C". Ordinal sorting gives a
        // stable order and a stable signature.
        _choices = portfolios.Where(p => p.Portfolio.Account == ledger.Account && p.Portfolio.Connection == ledger.Connection)
            .Select(p => new PortfolioChoice($"{p.SourceRecordingId}|{p.Portfolio.Account}|{p.Portfolio.Connection}",
                $"{p.Portfolio.Account} · {p.Portfolio.Connection} · source {p.SourceRecordingId}", p))
            .OrderBy(p => p.Key, StringComparer.Ordinal).ToArray();
        var signature = string.Join('\n', _choices.Select(p => p.Key));
        // The selector appears only when there is a real choice. A single candidate is selected
        // automatically below.
        PortfolioInput.IsVisible = _choices.Count > 1;
        if (signature != _choicesSignature)
        {
            _updatingChoices = true;
            var selected = (PortfolioInput.SelectedItem as PortfolioChoice)?.Key;
            _choicesSignature = signature;
            PortfolioInput.ItemsSource = _choices;
            // The previous selection is kept by key if it is still offered. Otherwise exactly one
            // candidate is auto-selected, and several candidates leave the selection null so the
            // user must pick one.
            PortfolioInput.SelectedItem = _choices.FirstOrDefault(p => p.Key == selected) ?? (_choices.Count == 1 ? _choices[0] : null);
            _updatingChoices = false;
        }
        AdoptInput();
        if (signalChanged && Report is { } report) RenderSummary(report);
    }

    private void AdoptInput()
    {
        // The selected key is looked up again in the current _choices, so an item from an earlier
        // list is never used directly.
        var choice = (PortfolioInput.SelectedItem as PortfolioChoice)?.Key is { } k ? _choices.SingleOrDefault(p => p.Key == k) : null;
        SourceLabel.IsVisible = choice is null;
        // The message distinguishes no matching snapshot from an unresolved choice among several.
        // It is hidden once a choice exists.
        SourceLabel.Text = _choices.Count == 0 ? "No matching portfolio snapshot is available. Refresh accounts and orders, or choose a matching recording." : choice is null ? "Several portfolio sources match; choose one explicitly." : "";
        // Without a choice, an input is still formed, using an empty portfolio source and a new
        // PortfolioSnapshot.
        var input = new AccountDashboardInput(_source, _now, _ledgerSource, choice?.Item.SourceRecordingId ?? "", _ledger, choice?.Item.Portfolio ?? new PortfolioSnapshot(), _session);
        // An identical input leaves the current report and any running build untouched.
        if (input == _input) return;
        // When the sources, account and connection are unchanged, the existing rows and strategy
        // page stay visible during recalculation instead of being blanked and reset to page zero.
        var sameInventory = _input is { } current && current.Source == input.Source && current.LedgerSource == input.LedgerSource && current.PortfolioSource == input.PortfolioSource && current.Ledger.Account == input.Ledger.Account && current.Ledger.Connection == input.Ledger.Connection;
        _input = input; _revision++; ClearReport(clearRows: !sameInventory); Schedule();
    }

    private void SettingsChanged() { _dirty = true; _revision++; ClearReport(); StatusLabel.Text = "Analysis limits changed. Apply to recalculate; order policies remain unchanged."; }
    private void Apply(object? sender, RoutedEventArgs e)
    {
        try
        {
            // The check runs before the (int) casts below, which would truncate; 5.5 slots is
            // rejected rather than silently becoming 5.
            if (SlotsInput.Value is not { } slots || slots != decimal.Truncate(slots) ||
                AgeInput.Value is not { } age || age != decimal.Truncate(age))
                throw new ArgumentException("Slots and maximum age must be whole numbers.");
            // Currency is trimmed and upper-cased. Missing values fall back to 0 or -1 and are
            // left for Validate to judge.
            var configuration = new AccountDashboardConfiguration((CurrencyInput.Text ?? "").Trim().ToUpperInvariant(), (int)(SlotsInput.Value ?? 0), BudgetInput.Value ?? 0m,
                FeeInput.Value ?? -1m, (int)(AgeInput.Value ?? 0));
            // The configuration is replaced only after Validate succeeds. If it throws, the
            // message goes to the status label and both the old configuration and the dirty flag
            // stay as they were.
            configuration.Validate(); _configuration = configuration; _dirty = false; _revision++; ClearReport(); Schedule();
        }
        catch (Exception ex) { StatusLabel.Text = ex.Message; }
    }
    private void Schedule() { if (!_calculating && !_dirty && _attached && _input is not null) _ = CalculateLatestAsync(); }
    private async System.Threading.Tasks.Task CalculateLatestAsync()
    {
        _calculating = true;
        try
        {
            // The pattern re-reads _input on each pass, so a retry after a stale result builds the
            // latest input.
            while (_attached && !_dirty && _input is { } input)
            {
                // Both values are captured before the await, so the build and its staleness check
                // use one consistent snapshot.
                var revision = _revision; var config = _configuration;
                try
                {
                    // Build runs on the thread pool. The continuation resumes on the UI context so
                    // Render can touch controls.
                    var exportResult = await System.Threading.Tasks.Task.Run(() => AccountDashboard.Build(input, config, BuildIdentity.Version));
                    // A stale result is dropped and the loop re-reads the newest input and
                    // configuration. It exits if the view was detached or limits were edited.
                    if (revision != _revision) continue;
                    Report = exportResult;
                    Render(exportResult);
                    break;
                }
                catch (Exception ex)
                {
                    // An error from a stale build is ignored the same way; only a current failure
                    // is shown.
                    if (revision != _revision) continue;
                    StatusLabel.Text = ex.Message;
                    break;
                }
            }
        }
        finally
        {
            _calculating = false;
        }
    }
    private void ClearReport(bool clearRows = true)
    {
        // Report, export and summary are always cleared. Only the detailed rows below depend on
        // clearRows.
        Report = null; ExportButton.IsEnabled = false; SummaryTabs.ItemsSource = null; SummaryTabs.IsVisible = false; ClearStrategyOverview(clearRows);
        StatusLabel.Text = _dirty ? "Apply the edited analysis limits to recalculate." : "Recalculating at the latest observation…";
        if (!clearRows) return;
        SlotsLabel.Text = RiskLabel.Text = "";
        NetValueLabel.Text = AvailableFundsLabel.Text = UnrealizedLabel.Text = RealizedLabel.Text = "unknown";
        foreach (var label in new[] { NetValueLabel, AvailableFundsLabel, UnrealizedLabel, RealizedLabel }) ToolTip.SetTip(label, null);
        EvidenceLabel.Text = ""; PositionsStatusLabel.Text = OrdersStatusLabel.Text = "";
        foreach (var rows in new[] { PositionsRows, OrdersRows, ValuesRows, StrategiesRows, ComponentsRows, BracketsRows, IssuesRows })
            rows.SetRows(0, _ => "", false);
    }
    /// <summary>
    /// Render runs inside CalculateLatestAsync's try block, so an exception here is reported on the
    /// status label like a build failure.
    /// </summary>
    private void Render(AccountDashboardExport report)
    {
        var result = report.Result; var config = report.Configuration;
        RenderStrategyOverview(report);
        // Export is enabled only when the result names an account.
        ExportButton.IsEnabled = !string.IsNullOrWhiteSpace(result.Account);
        StatusLabel.Text = $"{result.Account} · {(report.Input.Source == AccountDashboardSource.Recorded ? "Recorded" : "Live")} · {result.PositionUtc:yyyy-MM-dd HH:mm:ss} UTC · {(result.CompleteSnapshots ? "complete snapshots" : "incomplete/unavailable observations")}";
        EvidenceLabel.Text = $"Orders: {report.Input.LedgerSource}\nPortfolio: {report.Input.PortfolioSource}\nConnection: {result.Connection}\nInput {report.InputSha256}";
        // Each of the four keys must appear exactly once in result.Values; otherwise Single
        // throws.
        void Value(TextBlock label, string key)
        {
            var value = result.Values.Single(item => item.Key == key);
            label.Text = F(value.Amount) + " " + config.Currency;
            ToolTip.SetTip(label, value.Status + "\nReceived " + T(value.ReceivedAtUtc));
        }
        Value(NetValueLabel, "NetLiquidation"); Value(AvailableFundsLabel, "AvailableFunds");
        Value(UnrealizedLabel, "UnrealizedPnL"); Value(RealizedLabel, "RealizedPnL");
        RenderSummary(report);
        // Occupied and available counts read "unknown" when null. The second line shows what makes
        // up occupancy: nonzero positions plus parent entry reservations.
        SlotsLabel.Text = $"Slots {result.OccupiedSlots?.ToString() ?? "unknown"} / {config.MaximumSlots} · available {result.AvailableSlots?.ToString() ?? "unknown"}\nObserved nonzero positions {result.ObservedPositions} + parent entry reservations {result.ObservedEntryOrders}";
        // The over-budget note is appended only when the total risk exceeds the configured budget.
        RiskLabel.Text = $"Nominal stop risk {F(result.StopRisk.TotalRisk)} / {F(config.StopRiskBudget)} {config.Currency}"; if (result.StopRisk.TotalRisk > config.StopRiskBudget) RiskLabel.Text += " · above analysis budget";
        // The configured maximum age is reused as the freshness limit for position and order rows.
        var positionMaximumAge = TimeSpan.FromSeconds(config.MaximumAgeSeconds);
        var positionRows = AccountDashboard.ProjectPositions(report.Input.Portfolio, result.PositionUtc, positionMaximumAge);
        var orderRows = AccountDashboard.ProjectOrders(report.Input.Ledger, result.PositionUtc, positionMaximumAge);
        PositionsStatusLabel.Text = positionRows.Count == 0 ? "No nonzero positions are present in the selected portfolio snapshot." : $"{positionRows.Count} nonzero position(s) · quantities and average costs are broker observations, not reconstructed fills.";
        OrdersStatusLabel.Text = orderRows.Count == 0 ? "No order rows are present in the selected ledger snapshot." : $"{orderRows.Count} order row(s) · entry reservations and child/protection candidates are labelled conservatively. Unverified rows keep capacity and risk unknown.";
        PositionsRows.SetRows(positionRows.Count, index => { var p = positionRows[index]; return $"{p.Instrument} · {p.SecurityType} · {p.Currency} · quantity {F(p.Quantity)} · IB average cost {F(p.AverageCost)}\nContract {p.InstrumentKey} · received {T(p.ReceivedAtUtc)}\n{p.Status}"; });
        OrdersRows.SetRows(orderRows.Count, index => { var o = orderRows[index]; return $"{o.Instrument} · {o.Role} · {o.Side} {F(o.RequestedQuantity)} · {o.Type} · status {o.Status}\nOrder {o.OrderId} / permanent {o.PermanentId} / parent {o.ParentId} · executed {F(o.ExecutedQuantity)} · remaining {F(o.RemainingQuantity)} · snapshot {T(o.SnapshotReceivedAtUtc)}\n{o.Observation}\n{o.Reconciliation}"; });
        ValuesRows.SetRows(result.Values.Count, index => { var v = result.Values[index]; return $"{v.Key} · {F(v.Amount)} {config.Currency}\nReceived {v.ReceivedAtUtc:yyyy-MM-dd HH:mm:ss} UTC · {v.Status}"; });
        StrategiesRows.SetRows(result.Strategies.Count, index => { var s = result.Strategies[index]; return $"{s.Strategy} · nominal stop risk {F(s.NominalStopRisk)} {config.Currency}\nPrepared {s.Prepared} · open {s.Open} · awaiting entry {s.AwaitingEntry} · closed {s.Closed} · unverified {s.Unverified}\n{s.IntentIds.Count} recorded intentions; inspect Bracket evidence for their identities."; });
        ComponentsRows.SetRows(result.StopRisk.Components.Count, index => { var c = result.StopRisk.Components[index]; return $"{c.IntentId} · {c.InstrumentKey} · {c.Direction} · nominal risk {F(c.Risk)} {config.Currency}\nOpen {F(c.OpenQuantity)} / pending {F(c.PendingQuantity)} · entry basis {F(c.EntryPriceBasis)} → stop {F(c.StopPrice)} · multiplier {F(c.Multiplier)} · fee/unit/side {F(c.FeePerUnitPerSide)}"; });
        BracketsRows.SetRows(result.Brackets.Count, index => { var b = result.Brackets[index]; return $"{b.IntentId} · {b.State} · observed open {F(b.OpenQuantity)}\n{string.Join(" ", b.Reasons)}"; });
        IssuesRows.SetRows(result.Reasons.Count, index => result.Reasons[index]);
    }
    /// <summary>
    /// The previously selected tab is remembered by its header text, so a redraw with the same
    /// section titles keeps the user on that tab; otherwise the first tab is selected.
    /// </summary>
    private void RenderSummary(AccountDashboardExport report)
    {
        var selected = (SummaryTabs.SelectedItem as TabItem)?.Header as string;
        var sections = AccountDashboardSummaryProjection.Build(report, _signal);
        var tabs = sections.Select(section =>
        {
            var metricsPanel = new WrapPanel { Orientation = Avalonia.Layout.Orientation.Horizontal, Margin = new Thickness(0, 5, 0, 0) };
            foreach (var metric in section.Metrics)
            {
                var border = new Border { Width = 154, MinHeight = 70, Padding = new Thickness(7), Margin = new Thickness(0, 0, 4, 4) };
                border.Child = new StackPanel { Spacing = 3 }; var panel = (StackPanel)border.Child;
                panel.Children.Add(new TextBlock { Text = metric.Label, FontSize = 11 });
                panel.Children.Add(new TextBlock { Text = metric.Value, FontSize = 17, FontWeight = Avalonia.Media.FontWeight.SemiBold, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
                // Tone only adds style classes; neutral metrics keep just the base card class.
                border.Classes.Add("dashboard-summary-card");
                if (metric.Tone == AccountDashboardSummaryTone.Positive) border.Classes.Add("dashboard-summary-positive");
                if (metric.Tone == AccountDashboardSummaryTone.Negative) border.Classes.Add("dashboard-summary-negative");
                ToolTip.SetTip(border, metric.Detail);
                metricsPanel.Children.Add(border);
            }
            return new TabItem { Header = section.Title, Content = metricsPanel };
        }).ToArray();
        SummaryTabs.ItemsSource = tabs;
        SummaryTabs.SelectedItem = tabs.FirstOrDefault(tab => tab.Header as string == selected) ?? tabs.FirstOrDefault();
        SummaryTabs.IsVisible = tabs.Length > 0;
    }
    /// <summary>
    /// async void as an event handler, so every failure is caught and shown on the status label.
    /// Cancelling the picker does nothing, and a non-local destination is rejected.
    /// </summary>
    private async void Export(object? sender, RoutedEventArgs e)
    {
        if (Report is not { } report || TopLevel.GetTopLevel(this) is not { } top) return;
        try
        {
            var result = await top.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions { Title = "Export captured account dashboard", SuggestedFileName = "dornera-account-dashboard.json", DefaultExtension = "json" });
            if (result is null) return;
            await PublishAsync(result.TryGetLocalPath() ?? throw new IOException("Choose a local export destination."), report);
        }
        catch (Exception ex) { StatusLabel.Text = ex.Message; }
    }

    /// <summary>
    /// A path without a .json extension, compared case-insensitively, is rejected before anything
    /// is serialized or written.
    /// </summary>
    public System.Threading.Tasks.Task PublishAsync(string path, AccountDashboardExport report, CancellationToken token = default)
    {
        if (!System.IO.Path.GetExtension(path).Equals(".json", StringComparison.OrdinalIgnoreCase)) throw new IOException("Choose a .json destination.");
        Func<Stream, CancellationToken, System.Threading.Tasks.Task> serialize = async (stream, cancellation) =>
            await System.Text.Json.JsonSerializer.SerializeAsync(stream, report, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }, cancellation);
        var publisher = ExportPublisher;
        return publisher is not null
            ? publisher(path, serialize, token)
            : AtomicFileExport.PublishAsync(path, async (temporary, cancellation) =>
        {
            await using var stream = File.Create(temporary);
            await serialize(stream, cancellation);
        }, cancellation: token);
    }
    /// <summary>
    /// Prints up to four decimals in invariant culture, e.g. 1.23456 → "1.2346" and 2.50 → "2.5".
    /// Null prints "unknown".
    /// </summary>
    private static string F(decimal? value) => value?.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) ?? "unknown";
    private static string T(DateTimeOffset? value) => value?.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", System.Globalization.CultureInfo.InvariantCulture) ?? "unavailable";

    /// <summary>
    /// RenderStrategyOverview enables the realized-results button only while this event has a
    /// subscriber.
    /// </summary>
    public event Action? RealizedResultsRequested;

    /// <summary>
    /// resetPage is false when the same inventory is recalculated, so the user stays on the current
    /// page.
    /// </summary>
    private void ClearStrategyOverview(bool resetPage)
    {
        if (resetPage) _strategyPage = 0;
        _strategyCards = Array.Empty<AccountStrategyCard>();
        StrategyCards.ItemsSource = null;
        StrategyScopeLabel.Text = "Waiting for an applied account observation.";
        StrategyEmptyLabel.IsVisible = false;
        StrategyPageLabel.Text = ""; StrategyPreviousButton.IsEnabled = StrategyNextButton.IsEnabled = false;
        StrategyOverviewButton.IsEnabled = StrategyDetailsButton.IsEnabled = RealizedResultsButton.IsEnabled = false;
    }

    private void RenderStrategyOverview(AccountDashboardExport report)
    {
        var result = report.Result;
        // Two named groups are listed first, then all others in ordinal order.
        _strategyCards = result.Strategies
            .OrderBy(strategy => strategy.Strategy switch { "Future Trend Following" => 0, "AutoTrade" => 1, _ => 2 })
            .ThenBy(strategy => strategy.Strategy, StringComparer.Ordinal)
            .Select(strategy =>
            {
                var label = string.IsNullOrEmpty(strategy.Strategy) ? "Unnamed strategy" : strategy.Strategy;
                // Unlike F, this keeps up to 28 decimals, so card risks are not rounded to four
                // places.
                var risk = strategy.NominalStopRisk?.ToString("0.############################",
                    System.Globalization.CultureInfo.InvariantCulture) ?? "unknown";
                return new AccountStrategyCard(label, $"{risk} {report.Configuration.Currency}",
                    $"Open / protected {strategy.Open} · awaiting entry {strategy.AwaitingEntry}",
                    $"Prepared {strategy.Prepared} · closed {strategy.Closed} · unverified {strategy.Unverified}",
                    $"{strategy.IntentIds.Count} identified intention(s)");
            })
            .ToArray();
        StrategyScopeLabel.Text = result.Account + " · " + result.Strategies.Count + " identified strategy group(s) · "
            + result.PositionUtc.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss")
            + " UTC · " + (result.CompleteSnapshots ? "complete observations" : "incomplete observations; current strategy risk is unknown");
        StrategyOverviewButton.IsEnabled = StrategyDetailsButton.IsEnabled = true;
        RealizedResultsButton.IsEnabled = RealizedResultsRequested is not null && !string.IsNullOrWhiteSpace(result.Account);
        StrategyEmptyLabel.IsVisible = _strategyCards.Count == 0;
        RenderStrategyPage();
    }

    private void RenderStrategyPage()
    {
        // Clamps the page index to the last page, e.g. 13 cards give a last index of (13-1)/6 = 2.
        // With no cards the index becomes 0.
        _strategyPage = Math.Min(_strategyPage, Math.Max(0, (_strategyCards.Count - 1) / StrategyCardPageSize));
        // For page 2 of 13 cards, start is 12 and count is 1.
        var start = _strategyPage * StrategyCardPageSize; var count = Math.Min(StrategyCardPageSize, _strategyCards.Count - start);
        StrategyCards.ItemsSource = _strategyCards.Skip(start).Take(count).ToArray();
        // That example reads "13–13 / 13 · page 3/3"; the total page count rounds up.
        StrategyPageLabel.Text = _strategyCards.Count == 0 ? "0 strategies" : $"{start + 1}–{start + count} / {_strategyCards.Count} · page {_strategyPage + 1}/{(_strategyCards.Count + StrategyCardPageSize - 1) / StrategyCardPageSize}";
        StrategyPreviousButton.IsEnabled = _strategyPage > 0; StrategyNextButton.IsEnabled = start + count < _strategyCards.Count;
    }

    private void StrategyPrevious(object? sender, RoutedEventArgs e) { if (_strategyPage > 0) { _strategyPage--; RenderStrategyPage(); } }
    /// <summary>
    /// The guard repeats the button's enabled rule, so a stray click past the last page does
    /// nothing.
    /// </summary>
    private void StrategyNext(object? sender, RoutedEventArgs e) { if ((_strategyPage + 1) * StrategyCardPageSize < _strategyCards.Count) { _strategyPage++; RenderStrategyPage(); } }
    private void OpenStrategies(object? sender, RoutedEventArgs e) => DashboardTabs.SelectedItem = StrategyOverviewTab;
    /// <summary>
    /// Selects tabs by fixed index, which relies on the tab order in the markup.
    /// </summary>
    private void OpenStrategyDetails(object? sender, RoutedEventArgs e) { DashboardTabs.SelectedIndex = 3; AnalysisTabs.SelectedIndex = 0; }
    private void OpenResults(object? sender, RoutedEventArgs e) => RealizedResultsRequested?.Invoke();

    /// <summary>
    /// Key identifies a candidate across observations, and Label is what the combo box displays.
    /// </summary>
    private sealed record PortfolioChoice(string Key, string Label, RecordedPortfolioSnapshot Item);
}
