/*
 * Sets up a strategy observation run and shows the latest recorded AutoTrade decision. The
 * parameterless constructor fills the strategy, priority and protection choices and the paper
 * limits, then sets _ready. The controller constructor chains to it, loads instruments, starts a
 * 300 ms background timer that calls Refresh, and reloads profiles on Opened when a profile store
 * is given. Instrument reloads and user picks both go through StrategyContractSelection.Project,
 * using _contractDefinitions and the requested source and benchmark keys. Every update path ends
 * in Refresh, which turns an exception into status text.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Threading;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Persistence;

namespace DorneRa.Desktop;

public partial class StrategyObservationWindow : Window
{
    private readonly CancellationTokenSource _lifetime = new();
    private string _accountSignature = "";
    private long _lastDecision = -1;
    private string _lastFile = "";
	    /// <summary>
	    /// Stock and future instruments from the last LoadInstruments call, in display-symbol
	    /// order. The list stays empty until then, and every contract-selection projection reads
	    /// it.
	    /// </summary>
	    private IReadOnlyList<ResolvedInstrument> _contractDefinitions = Array.Empty<ResolvedInstrument>();

	    private void RenderAutoTradeDecision(
	        StrategyObservationDecision? decision,
	        BacktestStrategy strategy,
	        StrategyObservationConfiguration configuration)
	    {
	        // With no instruments delegate an empty state list is used, so the price-format lookup
	        // still exists.
	        var priceFormats = DeskPriceFormat.ForInstruments(_instruments?.Invoke() ?? Array.Empty<InstrumentRuntimeState>());
	        // The readout can be null. Every binding below then falls back to empty text or empty
	        // lists, so the panel clears instead of keeping the previous decision's values.
	        var readout = AutoTradeDecisionReadout.Project(
	            decision,
	            configuration,
	            key => priceFormats(key));
	        // The panel appears only for the two strategies that include AutoTrade, and its
	        // content appears only when a readout exists.
	        AutoDecisionPanel.IsVisible = strategy is BacktestStrategy.AutoTrade
	            or BacktestStrategy.FutureTrendFollowingWithAutoTrade;
	        AutoDecisionContent.IsVisible = readout is not null;
	        // Without a readout, the status tells two cases apart: a decision with no AutoTrade
	        // part, and no decision recorded yet.
	        Loc.BindExpression(AutoDecisionStatus, TextBlock.TextProperty,
	            () => readout?.Status ?? (decision is not null ? Loc.Text("Trade_CS_No_AutoTrade_decision_in_this_event_6bee7e") :
	                Loc.Text("Trade_CS_Waiting_for_a_recorded_AutoTrade_decision_81f3ea")),
	            "Trade_,Shell_");
	        Loc.BindExpression(AutoDecisionReason, TextBlock.TextProperty,
	            () => readout?.Reason
	            ?? Loc.Text("Trade_CS_Choose_market_contracts_and_allowed_stocks_the_cd2739"),
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoRecordedAt, TextBlock.TextProperty, readout?.RecordedAt ?? "",
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoMarketLabel, TextBlock.TextProperty, readout?.Market ?? "",
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoLeaderLabel, TextBlock.TextProperty, readout?.Leader ?? "",
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoSelectedLabel, TextBlock.TextProperty, readout?.Selected ?? "",
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoProposalLabel, TextBlock.TextProperty, readout?.Proposal ?? "",
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoRiskLabel, TextBlock.TextProperty, readout?.Risk ?? "",
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoChecksLabel, TextBlock.TextProperty, readout?.Checks ?? "",
	            "Trade_,Shell_");
	        Loc.BindDisplay(AutoRankingNotice, TextBlock.TextProperty, readout?.RankingNotice ?? "",
	            "Trade_,Shell_");
	        // Selections are cleared before the sources change, and the details box is reset to
	        // its prompt below, so no candidate from an earlier decision stays selected or
	        // described.
	        AutoRankedList.SelectedItem = AutoExcludedList.SelectedItem = null;
	        AutoRankedList.ItemsSource = readout?.Ranked ?? Array.Empty<AutoTradeCandidateReadout>();
	        AutoExcludedList.ItemsSource = readout?.Excluded
	            ?? Array.Empty<AutoTradeCandidateReadout>();
	        AutoGroupsList.ItemsSource = readout?.Groups ?? Array.Empty<AutoTradeGroupReadout>();
	        Loc.Bind(AutoCandidateDetails, TextBox.TextProperty,
	            "Trade_CS_Select_a_candidate_or_excluded_stock_to_inspec_a40023");
	        // Counts show how many rows are listed against the recorded total. For example, 20
	        // listed ranked rows with RankedCount 150 read as 20 of 150 market eligible
	        // candidates.
	        AutoRankedCountLabel.Text = Count(readout?.Ranked.Count ?? 0,
	            readout?.RankedCount ?? 0, Loc.Text("Trade_CS_market_eligible_candidates_3268b5"));
	        AutoExcludedCountLabel.Text = Count(readout?.Excluded.Count ?? 0,
	            readout?.ExcludedCount ?? 0, Loc.Text("Trade_CS_market_excluded_stocks_db9fb1"));
	        AutoGroupCountLabel.Text = Count(readout?.Groups.Count ?? 0,
	            readout?.GroupCount ?? 0, Loc.Text("Trade_CS_industry_activity_rows_94e4fb"));
	    }

	    private static string Count(int shown, int total, string label)
	    {
	        return Loc.Format("Trade_CS_0_of_1_2_Full_evidence_remains_in_the_recordin_c7fe5b", shown, total, label);
	    }

	    /// <summary>
	    /// The ranked and excluded lists share this handler. Deselection leaves a null item and
	    /// returns here, including the event raised by clearing the other list below.
	    /// </summary>
	    private void AutoCandidateSelected(object? sender, SelectionChangedEventArgs e)
	    {
	        if (sender is not ListBox selector || selector.SelectedItem
	            is not AutoTradeCandidateReadout candidate)
	            return;
	        // Clearing the opposite list keeps at most one candidate selected across both lists.
	        var other = ReferenceEquals(selector, AutoRankedList) ? AutoExcludedList : AutoRankedList;
	        other.SelectedItem = null;
	        Loc.BindDisplay(AutoCandidateDetails, TextBox.TextProperty, candidate.Details,
	            "Trade_,Shell_");
	        AutoCandidateDetailsExpander.IsExpanded = true;
	    }

    /// <summary>
    /// Both dashboard values pass through from the controller and are null when the window was
    /// built without one.
    /// </summary>
    public AutoTradeLegacySignalProjection.DashboardObservation? DashboardObservation =>
        _controller?.DashboardObservation;
    public AutoTradeLegacySignalProjection.DashboardCapacity? DashboardCapacity => _controller?.DashboardCapacity;

    /// <summary>
    /// _ready is set only at the end, so selection events raised while the choice lists are filled
    /// return early in ContractChanged and Refresh.
    /// </summary>
    public StrategyObservationWindow()
    {
        InitializeComponent();
        TradingLocalization.Attach(this);
        ResultTabs.SelectionChanged += ResultTabChanged;
        // Paper attempts may range from 1 to 100. Paper duration, in minutes, runs from 1 up to
        // the contract maximum and starts at the contract default.
        PaperAttemptsInput.Minimum = 1;
        PaperAttemptsInput.Maximum = 100;
        PaperDurationInput.Minimum = 1;
        PaperDurationInput.Maximum = StableNumerics.ToDecimal(
            StrategyPaperAuthorityContract.MaximumDuration.TotalMinutes);
        PaperDurationInput.Value = StableNumerics.ToDecimal(
            StrategyPaperAuthorityContract.DefaultDuration.TotalMinutes);
        StrategyInput.ItemsSource = new[]
        {
            new StrategyChoice(BacktestStrategy.FutureTrendFollowing, "Future trend following"),
            new StrategyChoice(BacktestStrategy.AutoTrade, "AutoTrade"),
            new StrategyChoice(BacktestStrategy.FutureTrendFollowingWithAutoTrade,
                "FTF + AutoTrade · account arbitration")
        };
        StrategyInput.SelectedIndex = 0;
        PriorityInput.ItemsSource = new[]
        {
            new PriorityChoice(BacktestStrategyPriority.FutureTrendFollowingFirst,
                "Future Trend Following first"),
            new PriorityChoice(BacktestStrategyPriority.AutoTradeFirst, "AutoTrade first")
        };
        PriorityInput.SelectedIndex = 0;
        ProtectionInput.ItemsSource = new[]
        {
            new ProtectionChoice(BacktestProtectionUnit.PricePoints, "Price points"),
            new ProtectionChoice(BacktestProtectionUnit.NativeAmount, "Native amount per position")
        };
        // Index 1 selects the native amount per position as the default protection unit.
        ProtectionInput.SelectedIndex = 1;
        HistoryInput.SelectedDate = DateTimeOffset.UtcNow;
        _ready = true;
        UpdateStrategy();
    }

    /// <summary>
    /// Chaining to this() builds the controls and choices before the dependencies are stored. The
    /// profiles panel is shown only when a store is given.
    /// </summary>
    public StrategyObservationWindow(
        StrategyObservationController controller,
        Func<IReadOnlyList<InstrumentRuntimeState>>? instruments,
        Func<string, Task>? reviewPrepared = null,
        SqliteStrategyProfileStore? profiles = null) : this()
    {
        _controller = controller;
        _instruments = instruments;
        _reviewPrepared = reviewPrepared;
        _profiles = profiles;
        ProfilesPanel.IsVisible = profiles is not null;
	        LoadInstruments();
	        Opened += async (_, _) =>
	        {
	            if (_profiles is not null) await Perform(ReloadProfilesAsync);
	        };
	        // The timer polls Refresh every 300 ms at background priority. The direct call after
	        // it fills the status before the first tick.
	        _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(300),
	            DispatcherPriority.Background, (_, _) => Refresh());
	        _timer.Start();
	        Closing += ClosingWindow;
	        Refresh();
    }

    private void LoadInstruments()
    {
        if (_instruments is null) return;
        // Selected stock keys are captured before ItemsSource is replaced, because replacing the
        // source drops the selection. Keys are de-duplicated case-insensitively.
        var previousSelection = StocksInput.SelectedItems?
            .Cast<InstrumentChoice>()
            .Select(choice => choice.Instrument.StableKey)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray() ?? Array.Empty<string>();
        // Only STK and FUT instruments are kept, matched case-insensitively and sorted by display
        // symbol.
        var choices = _instruments()
            .Where(state =>
                state.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase) ||
                state.Instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase))
            .Select(state => new InstrumentChoice(state.Instrument))
            .OrderBy(choice => choice.Instrument.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        _contractDefinitions = choices.Select(item => item.Instrument).ToArray();
        var selectedStrategy = (StrategyInput.SelectedItem as StrategyChoice)?.Value
            ?? BacktestStrategy.FutureTrendFollowing;
        // The projection result preselects the source and benchmark boxes.
        var contractSelection = StrategyContractSelection.Project(
            _contractDefinitions, selectedStrategy,
            _requestedSourceKey, _requestedBenchmarkKey, true);
        // While this flag is set, ContractChanged ignores the selection events raised by swapping
        // sources. The finally block resets it even if loading throws.
        _loadingInstruments = true;
        try
        {
            SourceInput.ItemsSource = choices;
            BenchmarkInput.ItemsSource = choices;
            SourceInput.SelectedItem = choices.FirstOrDefault(choice =>
                choice.Instrument == contractSelection.Source);
            BenchmarkInput.SelectedItem = choices.FirstOrDefault(choice =>
                choice.Instrument == contractSelection.Benchmark);
            // Each key is filled only if it is still null, so a pair the user chose earlier keeps
            // priority over the projected default.
            _requestedSourceKey ??= contractSelection.Source?.StableKey;
            _requestedBenchmarkKey ??= contractSelection.Benchmark?.StableKey;
            var stocks = choices.Where(choice => choice.Instrument.SecurityType
                .Equals("STK", StringComparison.OrdinalIgnoreCase)).ToArray();
	            StocksInput.ItemsSource = stocks;
	            StocksInput.SelectedItems.Clear();
	            // Previous keys are matched back to the new stock list. Stocks that no longer
	            // exist are skipped.
	            foreach (var key in previousSelection)
	            {
	                var stock = stocks.SingleOrDefault(item =>
	                    item.Instrument.StableKey == key);
	                if (stock is not null) StocksInput.SelectedItems.Add(stock);
	            }
		        }
		        finally
		        {
	            _loadingInstruments = false;
	        }
	        // Readiness is recomputed once, after the flag is reset, because events raised during
	        // loading were ignored.
	        RefreshContractSelection();
    }

	    private void ContractChanged(object? sender, SelectionChangedEventArgs e)
	    {
	        // Selection events are ignored before construction finishes and during an instrument
	        // reload.
	        if (!_ready || _loadingInstruments) return;
	        // Only the changed box's key is recorded. An empty selection stores null.
	        if (sender == SourceInput)
	            _requestedSourceKey = (SourceInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey;
	        if (sender == BenchmarkInput)
	            _requestedBenchmarkKey = (BenchmarkInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey;
	        RefreshContractSelection();
	    }

	    private void RefreshContractSelection()
	    {
	        var strategy = (StrategyInput.SelectedItem as StrategyChoice)?.Value
	            ?? BacktestStrategy.FutureTrendFollowing;
	        var selection = StrategyContractSelection.Project(
	            _contractDefinitions, strategy,
	            _requestedSourceKey, _requestedBenchmarkKey, false);
	        _contractsReady = selection.IsReady;
	        // The error is cleared only when it is the contract error message, so any other error
	        // stays visible after the pair becomes ready.
	        if (selection.IsReady && _error is not null
	            && _error == _contractErrorMessage) _error = null;
	        Loc.BindDisplay(ContractPairSummary, TextBlock.TextProperty, selection.Message, "Trade_");
	        // A ready summary is dimmed. A summary that still needs action stays at full opacity.
	        ContractPairSummary.Opacity = selection.IsReady ? 0.8 : 1;
	        Refresh();
	    }

    private void Refresh()
    {
        // Refresh does nothing until construction has finished.
        if (!_ready) return;
        try { RefreshCore(); }
        catch (Exception exception)
        {
            // Any failure in RefreshCore is shown as status text, and both start and enable are
            // blocked until a later refresh succeeds.
            StatusLabel.Text = exception.Message;
            StartButton.IsEnabled = EnableButton.IsEnabled = false;
        }
    }
}
