/*
 * Loads a backtest configuration into the replay window's settings form on an all-or-nothing
 * basis. Loading is refused while the window is closing or replay is running. The input is copied,
 * passed to a FutureTrendBacktest constructor, and its source, benchmark and stock keys are
 * checked against the instruments on offer. Before any control is written, every ComboBox,
 * TextBox, NumericUpDown and CheckBox value in the panel is captured as a restore action, along
 * with the stock selection and the settings fields. If writing fails, or the form cannot reproduce
 * the configuration exactly, those actions put the old state back and the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using System.Text.Json;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    private void ApplyBacktestSettings(BacktestConfiguration settings, string sourceLabel)
    {
        // This check runs before anything is captured or changed, so a refusal leaves the form
        // untouched.
        if (_closing || _session.Snapshot.State == ReplayPlaybackState.Running)
            throw new InvalidOperationException("Pause replay before loading settings.");
        // A JSON round trip gives an object separate from the caller's. Its serialized form is
        // what the exactness check further down compares against.
        settings = JsonSerializer.Deserialize<BacktestConfiguration>(JsonSerializer.Serialize(settings))!;
        // The object is built and then discarded. Any exception its constructor throws stops the
        // load before the form changes.
        _ = new FutureTrendBacktest(settings, null);
        // SingleOrDefault also throws if two listed instruments share the same StableKey.
        var source = SourceInput.Items.OfType<ResolvedInstrument>().SingleOrDefault(i => i.StableKey == settings.SourceKey)
            ?? throw new InvalidOperationException($"Settings source is absent from the available instruments: {settings.SourceKey}");
        var benchmark = BenchmarkInput.Items.OfType<ResolvedInstrument>().SingleOrDefault(i => i.StableKey == settings.BenchmarkKey)
            ?? throw new InvalidOperationException($"Settings benchmark is absent from the available instruments: {settings.BenchmarkKey}");
        var stocks = AutoTradeStocksInput.Items.OfType<ResolvedInstrument>().ToArray();
        // Only the AutoTrade and Both strategies require every enabled stock to be available. For
        // other strategies, missing keys are allowed through and listed after a successful load.
        if (settings.Strategy is BacktestStrategy.AutoTrade or BacktestStrategy.Both &&
            settings.AutoTrade.EnabledInstrumentKeys.Any(k => stocks.All(i => i.StableKey != k)))
            throw new InvalidOperationException("Some configured stocks are absent from the available instruments. Load their recorded context before applying these settings.");
        // Each closure keeps its own control's current value, so running all of them rebuilds the
        // panel as it was before the load.
        var restore = new List<Action>();
        foreach (var c in BacktestSettingsPanel.GetLogicalDescendants().OfType<ComboBox>())
        {
            var old = c.SelectedItem; restore.Add(() => c.SelectedItem = old);
        }
        // The snapshot is copied to an array because selected.Clear() below would otherwise empty
        // it.
        var selected = AutoTradeStocksInput.SelectedItems!;
        var oldStocks = selected.Cast<object>().ToArray();
        restore.Add(() =>
        {
            selected.Clear();
            foreach (var s in oldStocks)
                selected.Add(s);
        });
        foreach (var c in BacktestSettingsPanel.GetLogicalDescendants().OfType<TextBox>())
        {
            var old = c.Text; restore.Add(() => c.Text = old);
        }
        foreach (var c in BacktestSettingsPanel.GetLogicalDescendants().OfType<NumericUpDown>())
        {
            var old = c.Value; restore.Add(() => c.Value = old);
        }
        foreach (var c in BacktestSettingsPanel.GetLogicalDescendants().OfType<CheckBox>())
        {
            var old = c.IsChecked; restore.Add(() => c.IsChecked = old);
        }
        // Window fields that are not controls are saved separately and put back in the catch
        // block.
        var oldTemplate = _settingsTemplate;
        var oldMissing = _missingSettingsStocks;
        var oldSource = _settingsSourceKey;
        var oldBenchmark = _settingsBenchmarkKey;
        try
        {
            _settingsTemplate = settings;
            _missingSettingsStocks = Array.Empty<string>();
            // The enum's numeric value is used directly as the item index, so the enum order must
            // match the combo box items.
            StrategyInput.SelectedIndex = (int)settings.Strategy;
            RulesInput.SelectedIndex = settings.RuleSet == FutureTrendRuleSet.Original ? 0 : 1;
            // Each two-way mapping sends every value other than the one tested to the other index.
            // For example, any execution model that is not Probabilistic selects index 1.
            ExecutionInput.SelectedIndex = settings.ExecutionModel == BacktestExecutionModel.Probabilistic ? 0 : 1;
            PriorityInput.SelectedIndex = settings.StrategyPriority == BacktestStrategyPriority.PersonalPace ? 1 : 0;
            // Any admission mode other than RunAll and SinglePanelFifo selects index 2.
            AutoAdmissionInput.SelectedIndex = settings.AutoTradeAdmission switch
            {
                AutoTradeAdmissionMode.RunAll => 0,
                AutoTradeAdmissionMode.SinglePanelFifo => 1,
                _ => 2
            };
            SourceInput.SelectedItem = source;
            BenchmarkInput.SelectedItem = benchmark;
            // Uses the round-trip "O" format in the invariant culture. A missing bound becomes
            // empty text.
            StudyStartInput.Text = settings.StudyStartUtc?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? "";
            StudyEndInput.Text = settings.StudyEndUtc?.ToString("O", System.Globalization.CultureInfo.InvariantCulture) ?? "";
            ProtectionInput.SelectedIndex = settings.ProtectionUnit == BacktestProtectionUnit.Points ? 0 : 1;
            RecordedFxInput.IsChecked = settings.FxPolicy == BacktestFxPolicy.RecordedQuotesOrConstantRates;
            LiquidityInput.SelectedIndex = settings.LiquidityPolicy switch
            {
                BacktestLiquidityPolicy.TopLevelFill => 0,
                BacktestLiquidityPolicy.ConservativePosition => 1,
                _ => 2
            };
            // TimeSpans are shown as whole-unit numbers. For example, a 90-second quote age is
            // shown as 90.
            FxAgeInput.Value = (decimal)settings.MaxFxQuoteAge.TotalSeconds;
            PortfolioSlotsInput.Value = settings.MaximumConcurrentPositions;
            // A null limit is shown as 0. If the form reads that back as something other than
            // null, the exactness check below rejects the load.
            PortfolioRiskInput.Value = settings.MaximumPortfolioStopRisk.GetValueOrDefault();
            PortfolioExposureInput.Value = settings.MaximumGrossExposure.GetValueOrDefault();
            StopAmountInput.Value = settings.StopAmount;
            TargetAmountInput.Value = settings.TargetAmount;
            TrailingInput.IsChecked = settings.TrailingStop;
            LiquidationInput.IsChecked = settings.LiquidateAtSessionEnd;
            LiquidationTimeInput.Text = FormatTime(settings.LiquidationTime);
            LatencyInput.Value = (decimal)settings.ExecutionLatency.TotalMilliseconds;
            EntryLifetimeInput.Value = (decimal)settings.EntryTimeout.TotalSeconds;
            CurrencyInput.Text = settings.AccountCurrency;
            CapitalInput.Value = settings.InitialCash;
            QuantityInput.Value = settings.Quantity;
            StopInput.Value = settings.StopPoints;
            TargetInput.Value = settings.TargetPoints;
            FeeInput.Value = settings.FeePerUnit;
            SlippageInput.Value = (decimal)settings.SlippageTicks;
            WindowInput.Value = (decimal)settings.WindowBars;
            TradingZoneInput.Text = settings.TradingTimeZoneId;
            TradingStartInput.Text = FormatTime(settings.TradingStart);
            TradingEndInput.Text = FormatTime(settings.TradingEnd);
            DailyLossInput.Value = settings.MaximumDailyLoss;
            SignalQuoteAgeInput.Value = (decimal)settings.MaxQuoteAge.TotalSeconds;
            var auto = settings.AutoTrade;
            // A null StrategyEnabled ticks the box, the same as true. Only an explicit false
            // leaves it clear.
            AutoStrategyEnabledInput.IsChecked = auto.StrategyEnabled != false;
            // The selection is rebuilt in the configured key order. Keys with no matching stock
            // are skipped here and reported later.
            selected.Clear();
            foreach (var key in auto.EnabledInstrumentKeys)
            {
                var item = stocks.SingleOrDefault(s => s.StableKey == key);
                if (item != null) selected.Add(item);
            }
            AutoNotionalInput.Value = auto.NativePositionNotional;
            AutoPaceInput.Value = (decimal)auto.MinimumEntryInterval.TotalSeconds;
            AutoExtremeInput.Value = (decimal)auto.ExtremeLifetime.TotalSeconds;
            AutoTrendAgeInput.Value = (decimal)auto.MaximumTrendAge.TotalSeconds;
            AutoEuroStartInput.Text = FormatTime(auto.EuroEntryStart);
            AutoEuroEndInput.Text = FormatTime(auto.EuroEntryEnd);
            AutoEuroExitInput.Text = FormatTime(auto.EuroLiquidation);
            AutoDollarStartInput.Text = FormatTime(auto.DollarEntryStart);
            AutoDollarEndInput.Text = FormatTime(auto.DollarEntryEnd);
            AutoDollarExitInput.Text = FormatTime(auto.DollarLiquidation);
            // A load is rejected if any numeric box holds a value outside its Minimum and Maximum.
            // It is also rejected if reading the form back gives JSON that differs from the loaded
            // settings, so a value that the editor would round or clamp cannot be loaded silently.
            if (BacktestSettingsPanel.GetLogicalDescendants().OfType<NumericUpDown>()
                    .Any(c => c.Value is { } v && (v < c.Minimum || v > c.Maximum)) ||
                JsonSerializer.Serialize(settings) != JsonSerializer.Serialize(ReadBacktestSettings()))
                throw new InvalidOperationException("These settings cannot be represented exactly by this editor. The previous form has been kept.");
            // Consent to estimated orders is cleared whenever a new configuration is loaded.
            EstimatedOrderConsent.IsChecked = false;
            SettingsSourceLabel.Text = sourceLabel;
            LoadedSettingsJson.Text = JsonSerializer.Serialize(settings, BacktestRunComparison.JsonOptions);
            _settingsSourceKey = settings.SourceKey;
            _settingsBenchmarkKey = settings.BenchmarkKey;
            _settingsStockOrder = settings.AutoTrade.EnabledInstrumentKeys.ToArray();
            // This list can be non-empty only for strategies that skipped the stock check above.
            _missingSettingsStocks = _settingsStockOrder.Where(k => stocks.All(i => i.StableKey != k)).ToArray();
            ShowMissingSettingsStocks();
            // Resets the scroll position to the top so the newly loaded form is viewed from the
            // start.
            BacktestSettingsScroll.Offset = default;
        }
        catch
        {
            // The template fields are restored first and the controls after them.
            _settingsTemplate = oldTemplate;
            _missingSettingsStocks = oldMissing;
            foreach (var restoreAction in restore)
                restoreAction();
            _settingsSourceKey = oldSource;
            _settingsBenchmarkKey = oldBenchmark;
            // Readiness is recomputed from the restored form. The bare throw then passes the
            // original exception to the caller unchanged.
            RefreshBacktestReadiness();
            throw;
        }
    }
}
