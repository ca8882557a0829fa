/*
 * Turns the replay window's backtest form into a BacktestConfiguration and keeps the form's
 * controls consistent with the chosen strategy, rules and execution model. ReadBacktestSettings
 * starts from the loaded settings template, or a fresh configuration, and overrides it with
 * control values, throwing InvalidOperationException when a required choice is missing.
 * StrategyChanged forces the rule and execution selectors, then chains into RulesChanged and
 * UpdateExecutionOptions, so visibility and enablement are recomputed in that order. ExportResult
 * runs through ExecuteAsync, which admits one operation at a time, owns the cancellation source
 * and reports success, cancellation or the exception message in the status label.
 */
using TALRIVO.Application.Commands;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Persistence.Database;
using TALRIVO.IB.Session;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using TALRIVO.Desktop.Services;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// Strategy index 0 is Future Trend Following alone, 1 is AutoTrade alone and 2 runs both;
    /// every other selector is read by index, and an unexpected index in the admission, priority or
    /// liquidity selectors throws rather than guessing.
    /// </summary>
    private BacktestConfiguration ReadBacktestSettings()
    {
        var source = SourceInput.SelectedItem as TALRIVO.Domain.ResolvedInstrument;
        var benchmark = BenchmarkInput.SelectedItem as TALRIVO.Domain.ResolvedInstrument;
        if (source is null || benchmark is null)
            throw new InvalidOperationException("Select the source and benchmark instruments.");

        // Missing configured stocks only block strategies that include AutoTrade (index 1 or 2).
        if (StrategyInput.SelectedIndex is 1 or 2 && _missingSettingsStocks.Length != 0)
            throw new InvalidOperationException("Configured stocks are absent from the loaded recording: " +
                string.Join(", ", _missingSettingsStocks));

        // Index 2 makes both flags true, so the combined strategy gets AutoTrade settings and the
        // trend-following checks and times.
        var future = StrategyInput.SelectedIndex is 1 or 2;
        var trendFollowing = StrategyInput.SelectedIndex != 1;
        // The resolver's result is discarded, so the call matters only for any exception it
        // raises, which stops the read before a configuration is built.
        if (trendFollowing)
            FutureTrendContractPairResolver.Resolve(new[] { source, benchmark }, source.StableKey, benchmark.StableKey);

        // Fields not set below keep the template's values; the with expression builds a new
        // configuration and leaves _settingsTemplate as it was.
        var template = _settingsTemplate ?? new BacktestConfiguration();
        // StrategyEnabled is false when the box is unchecked, true when checked and the template
        // already had true, otherwise null. Risk and exposure limits of 0 or empty become null.
        // For AutoTrade alone, LiquidationTime and TradingStart fall back to the template or
        // default; with rules and execution both nonzero, the zone falls back to the template or
        // "UTC". Decimal casts to int truncate, and empty numeric inputs become 0, except slots
        // (1) and window bars (13).
        return template with
        {
            StudyStartUtc = BacktestStudyPeriod.ParseUtc(StudyStartInput.Text),
            StudyEndUtc = BacktestStudyPeriod.ParseUtc(StudyEndInput.Text),
            Strategy = StrategyInput.SelectedIndex == 2
                ? BacktestStrategy.FutureTrendWithAutoTrade
                : future
                    ? BacktestStrategy.AutoTrade
                    : BacktestStrategy.FutureTrendFollowing,
            AutoTradeAdmission = StrategyInput.SelectedIndex is 1 or 2 ? AutoAdmissionInput.SelectedIndex switch
            {
                0 => TALRIVO.Domain.AutoTradeAdmissionMode.Operational,
                1 => TALRIVO.Domain.AutoTradeAdmissionMode.Research,
                2 => null,
                _ => throw new InvalidOperationException("Choose an AutoTrade admission method.")
            } : null,
            StrategyPriority = StrategyInput.SelectedIndex == 2 ? PriorityInput.SelectedIndex switch
            {
                0 => BacktestStrategyPriority.FutureTrendFollowing,
                1 => BacktestStrategyPriority.AutoTrade,
                _ => throw new InvalidOperationException("Choose a strategy priority.")
            } : null,
            AutoTrade = !future ? template.AutoTrade with
            {
                EnabledInstrumentKeys = template.AutoTrade.EnabledInstrumentKeys.ToArray()
            } : template.AutoTrade with
            {
                StrategyEnabled = AutoStrategyEnabledInput.IsChecked != true
                    ? false
                    : template.AutoTrade.StrategyEnabled == true
                        ? true
                        : null,
                EnabledInstrumentKeys = AutoTradeStocksInput.SelectedItems
                    .Cast<TALRIVO.Domain.ResolvedInstrument>()
                    .Select(item => item.StableKey)
                    .ToArray(),
                NativePositionNotional = AutoNotionalInput.Value ?? 0m,
                MinimumEntryInterval = TimeSpan.FromSeconds((double)(AutoPaceInput.Value ?? 0m)),
                ExtremeLifetime = TimeSpan.FromSeconds((double)(AutoExtremeInput.Value ?? 0m)),
                MaximumTrendAge = TimeSpan.FromSeconds((double)(AutoTrendAgeInput.Value ?? 0m)),
                EuroEntryStart = Time(AutoEuroStartInput),
                EuroEntryEnd = Time(AutoEuroEndInput),
                EuroLiquidation = Time(AutoEuroExitInput),
                DollarEntryStart = Time(AutoDollarStartInput),
                DollarEntryEnd = Time(AutoDollarEndInput),
                DollarLiquidation = Time(AutoDollarExitInput)
            },
            RuleSet = RulesInput.SelectedIndex == 0
                ? FutureTrendRuleSet.All
                : FutureTrendRuleSet.LegacyInitialMinimum,
            ExecutionModel = ExecutionInput.SelectedIndex == 0
                ? BacktestExecutionModel.SimultaneousBracket
                : BacktestExecutionModel.MarketStudy,
            ProtectionUnit = ProtectionInput.SelectedIndex == 0
                ? BacktestProtectionUnit.Amount
                : BacktestProtectionUnit.Points,
            FxPolicy = RecordedFxInput.IsChecked == true
                ? BacktestFxPolicy.RecordedProviderCcyCashMarket
                : BacktestFxPolicy.FixedRate,
            LiquidityPolicy = LiquidityInput.SelectedIndex switch
            {
                0 => BacktestLiquidityPolicy.PassiveLimit,
                1 => BacktestLiquidityPolicy.Marketable,
                2 => null,
                _ => throw new InvalidOperationException("Choose a liquidity policy.")
            },
            MaximumConcurrentPositions = (int)(PortfolioSlotsInput.Value ?? 1m),
            MaximumPortfolioStopRisk = PortfolioRiskInput.Value is > 0m ? PortfolioRiskInput.Value : null,
            MaximumGrossExposure = PortfolioExposureInput.Value is > 0m ? PortfolioExposureInput.Value : null,
            MaxFxQuoteAge = TimeSpan.FromSeconds((double)(FxAgeInput.Value ?? 0m)),
            StopAmount = StopAmountInput.Value ?? 0m,
            TargetAmount = TargetAmountInput.Value ?? 0m,
            TrailingStop = TrailingInput.IsChecked == true,
            LiquidateAtSessionEnd = LiquidationInput.IsChecked == true,
            LiquidationTime = trendFollowing && ExecutionInput.SelectedIndex == 0 &&
                LiquidationInput.IsChecked == true
                    ? Time(LiquidationTimeInput)
                    : _settingsTemplate?.LiquidationTime ?? default,
            ExecutionLatency = TimeSpan.FromMilliseconds((double)(LatencyInput.Value ?? 0m)),
            EntryTimeout = ExecutionInput.SelectedIndex == 0 ? TimeSpan.FromSeconds((double)(EntryLifetimeInput.Value ?? 0m))
                : _settingsTemplate?.EntryTimeout ?? TimeSpan.FromSeconds(120),
            SourceKey = source.StableKey,
            BenchmarkKey = benchmark.StableKey,
            AccountCurrency = CurrencyInput.Text?.Trim().ToUpperInvariant() ?? "",
            InitialCash = CapitalInput.Value ?? 0m,
            Quantity = QuantityInput.Value ?? 0m,
            StopPoints = StopInput.Value ?? 0m,
            TargetPoints = TargetInput.Value ?? 0m,
            FeePerUnit = FeeInput.Value ?? 0m,
            SlippageTicks = (int)(SlippageInput.Value ?? 0m),
            WindowBars = (int)(WindowInput.Value ?? 13m),
            TradingTimeZoneId = RulesInput.SelectedIndex != 0 && ExecutionInput.SelectedIndex != 0
                ? _settingsTemplate?.TradingTimeZoneId ?? "UTC"
                : TradingZoneInput.Text?.Trim() ?? "",
            TradingStart = trendFollowing && (RulesInput.SelectedIndex == 0 || ExecutionInput.SelectedIndex == 0)
                ? Time(TradingStartInput)
                : _settingsTemplate?.TradingStart ?? default,
            TradingEnd = trendFollowing && (RulesInput.SelectedIndex == 0 || ExecutionInput.SelectedIndex == 0)
                ? Time(TradingEndInput)
                : _settingsTemplate?.TradingEnd ?? default,
            MaximumDailyLoss = DailyLossInput.Value ?? 0m,
            MaxQuoteAge = TimeSpan.FromSeconds((double)(SignalQuoteAgeInput.Value ?? 0m))
        };
    }

    /// <summary>
    /// Rebuilds the form for the chosen strategy, then reruns the rules and execution updates,
    /// readiness and presentation so every dependent control reflects the new choice.
    /// </summary>
    private void StrategyChanged(object sender, SelectionChangedEventArgs e)
    {
        // Returns early while any of these named controls is still null, so the handler is
        // harmless if it fires before the form is built.
        if (RulesInput is null || AutoTradeSettings is null || ExecutionInput is null)
            return;
        var auto = StrategyInput.SelectedIndex is 1 or 2;
        var combined = StrategyInput.SelectedIndex == 2;
        AutoTradeSettings.IsVisible = auto;
        AutoTradeSettings.IsExpanded = auto;
        // The Future Trend quantity panel stays visible for index 0 and index 2.
        BacktestFtfQuantityPanel.IsVisible = !auto || combined;
        CombinedSettings.IsVisible = combined;
        if (AutoTrendAgeInput is not null)
            AutoTrendAgeInput.IsEnabled = auto;
        // For the combined strategy the rules selector is shown but locked.
        RulesInput.IsVisible = !auto || combined;
        RulesInput.IsEnabled = !auto;
        ExecutionInput.IsEnabled = !auto;
        if (auto)
        {
            // Forcing index 0 means any strategy with AutoTrade reads as the simultaneous bracket
            // model with the All rule set.
            ExecutionInput.SelectedIndex = 0;
            RulesInput.SelectedIndex = 0;
        }
        BacktestTitle.Text = combined ? "FTF + AutoTrade" : auto ? "AutoTrade" : "Future Trend Following";
        BacktestSourceRole.Text = auto && !combined ? "Market source · EUR future" : "FCE / CAC40 contract";
        BacktestBenchmarkRole.Text = auto && !combined ? "Benchmark · USD future" : "YM contract";
        // Called directly because assigning an index that is already selected raises no
        // SelectionChanged, so the dependent controls would otherwise stay stale.
        RulesChanged(sender, e);
        RefreshBacktestReadiness();
        UpdateBacktestPresentation();
    }

    /// <summary>
    /// Here auto means AutoTrade alone (index 1); the combined strategy is treated like trend
    /// following.
    /// </summary>
    private void RulesChanged(object sender, SelectionChangedEventArgs e)
    {
        // Equals the WindowBars fallback in ReadBacktestSettings, so locked and empty windows both
        // give 13 bars.
        const int legacyWindow = 13;
        if (WindowInput is null || LegacyHoursPanel is null)
            return;
        var auto = StrategyInput?.SelectedIndex == 1;
        var legacy = !auto && RulesInput.SelectedIndex == 0;
        WindowInput.IsEnabled = !legacy && !auto;
        QuantityInput.IsEnabled = !auto;
        if (legacy)
            WindowInput.Value = legacyWindow;
        // UpdateExecutionOptions, called at the end, sets this visibility again with its own
        // condition, so its value is the one that remains.
        LegacyHoursPanel.IsVisible = legacy;
        if (LegacyRulesHint is not null)
            LegacyRulesHint.IsVisible = legacy;
        if (LegacyLossHint is not null)
            LegacyLossHint.IsVisible = legacy || auto;
        UpdateExecutionOptions();
    }

    private void ExecutionChanged(object sender, SelectionChangedEventArgs e) => UpdateExecutionOptions();

    /// <summary>
    /// Shows either amount or point fields for stops and targets and enables only the inputs that
    /// ReadBacktestSettings will actually read for the current execution and rule choices.
    /// </summary>
    private void UpdateExecutionOptions()
    {
        if (BracketSettings is null || ProtectionInput is null || PointStopPanel is null || ExecutionHint is null)
            return;
        var marketStudy = ExecutionInput.SelectedIndex == 0;
        // Amount panels appear only when execution and protection are both index 0; for example
        // execution 0 with protection 1 shows point panels.
        var amountSettings = marketStudy && ProtectionInput.SelectedIndex == 0;
        ProtectionInput.IsEnabled = EntryLifetimeInput.IsEnabled = marketStudy;
        ProtectionInput.IsVisible = marketStudy;
        ProtectionUnitLabel.Text = marketStudy ? "Protection unit" : "Protection: price points";
        BracketSettings.IsVisible = marketStudy;
        PointStopPanel.IsVisible = PointTargetPanel.IsVisible = !amountSettings;
        AmountStopPanel.IsVisible = AmountTargetPanel.IsVisible = amountSettings;
        var auto = StrategyInput?.SelectedIndex == 1;
        // Same condition as TradingStart and TradingEnd in ReadBacktestSettings, so the hours are
        // shown exactly when they are read.
        LegacyHoursPanel.IsVisible = !auto && (RulesInput.SelectedIndex == 0 || marketStudy);
        // Matches the TradingTimeZoneId rule: the typed zone is read unless rules and execution
        // are both nonzero.
        TradingZoneInput.IsEnabled = RulesInput.SelectedIndex == 0 || marketStudy;
        // The daily loss limit applies to AutoTrade alone or to rule set index 0.
        DailyLossInput.IsEnabled = auto || RulesInput.SelectedIndex == 0;
        TradingStartInput.IsEnabled = TradingEndInput.IsEnabled = LiquidationTimeInput.IsEnabled = !auto;
        ExecutionHint.Text = marketStudy
            ? "Entry limit is fixed from a fresh quote within the entry hours, then waits for a subsequent quote within that limit. Targets remain limits; stops remain market exits once triggered. GTD expiry and the optional session deadline are recorded even without fills. Historical bars never execute orders."
            : "Market study: entries fill on a subsequent fresh bid/ask with recorded size. Stops and targets use price points. Bracket settings and session liquidation do not apply. Historical bars never execute orders.";
    }

    /// <summary>
    /// async void is needed for the event handler; ExecuteAsync catches every exception, so none
    /// escapes it.
    /// </summary>
    private async void ExportResult(object? sender, RoutedEventArgs e) => await ExecuteAsync(async token =>
    {
        // This exception is caught in ExecuteAsync and its message becomes the status text.
        if (_backtest is null || _session.Snapshot.State != ReplayPlaybackState.Completed)
            throw new InvalidOperationException("Complete a backtest before exporting the result.");
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export backtest result",
            SuggestedFileName = "dornera-backtest.json",
            DefaultExtension = "json"
        });
        // A dismissed save dialog returns null and ends the export quietly with status "Ready".
        if (file is null)
            return;
        await PublishReplayJsonAsync(
            file,
            CaptureCurrentRun(),
            BacktestRunComparison.JsonOptions,
            token);
    });

    /// <summary>
    /// Runs one UI operation at a time with a fresh cancellation token and converts the outcome
    /// into status text instead of letting it propagate.
    /// </summary>
    private async Task ExecuteAsync(Func<CancellationToken, Task> action)
    {
        // A call made while another runs, or while closing, returns at once; nothing is queued.
        if (_busy || _closing)
            return;
        _busy = true;
        MarketAnalysis.SetProjectionActive(false);
        // The previous operation's source is disposed only here, so the last source stays alive
        // until the next operation starts.
        _operation?.Dispose();
        _operation = new CancellationTokenSource();
        StatusLabel.Text = "Working…";
        Refresh();
        try
        {
            await action(_operation.Token);
            StatusLabel.Text = "Ready";
        }
        catch (OperationCanceledException)
        {
            // Cancellation gets its own message, stating that no live orders were sent.
            StatusLabel.Text = "Operation cancelled. No live orders were sent.";
        }
        catch (Exception exception)
        {
            StatusLabel.Text = exception.Message;
        }
        finally
        {
            // Cleared in finally so a failed or cancelled operation never leaves the window stuck
            // busy; both last-refresh values are set to zero before the final Refresh.
            _busy = false;
            _lastMarketRefresh = _lastPortfolioRefresh = 0;
            Refresh();
        }
    }

    private void InstrumentChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Refresh is skipped while _updatingInstrumentChoices is set, so filling the selectors in
        // code does not trigger one refresh per change.
        if (_session is not null && !_updatingInstrumentChoices)
            Refresh();
    }
}
