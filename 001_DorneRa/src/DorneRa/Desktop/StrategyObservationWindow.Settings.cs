/*
 * Moves strategy observation settings between the form controls and a StrategyProfileSettings, and
 * routes the window's commands to the observation controller. ReadProfileSettings checks the
 * selections, then lays the edited values over _profileTemplate so that settings with no input
 * keep their template values. ApplyProfileSettings goes the other way: it makes the profile the
 * template, fills the controls, and proves the round trip by reading the form back. While it runs,
 * _applyingProfile is set, which tells UpdateStrategy to leave the label alone and skip reloading
 * instruments. The button handlers mostly wrap controller calls in Perform or try/catch and then
 * call Refresh.
 */
using System.Globalization;
using System.IO;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Localization;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;

namespace DorneRa.Desktop;

public partial class StrategyObservationWindow : Window
{
    private StrategyProfileSettings ReadProfileSettings()
    {
        // A strategy must be chosen first, because every later branch depends on it.
        BacktestStrategy strategy = (StrategyInput.SelectedItem as StrategyChoice
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_strategy_3055d6"))).Value;
        // When an instrument provider is set, its current instruments are used; otherwise the
        // stored contract definitions are used.
        ResolvedInstrument[]? instruments = _instruments?.Invoke()
            .Select(item => item.Instrument)
            .ToArray();
        IReadOnlyList<ResolvedInstrument> contracts = instruments ?? _contractDefinitions;
        // The chosen strategy and the selected source and benchmark keys are checked against the
        // contracts before the individual inputs are read. A null key stands for an empty
        // selection.
        StrategyContractSelection selection = StrategyContractSelection.Project(
            contracts,
            strategy,
            (SourceInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey,
            (BenchmarkInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey,
            false);
        if (!selection.IsReady)
        {
            // The message is kept in _contractErrorMessage as well as thrown, so it is still
            // available after the exception has been handled.
            _contractErrorMessage = selection.Message;
            throw new InvalidOperationException(selection.Message);
        }
        InstrumentChoice? source = SourceInput.SelectedItem as InstrumentChoice
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_the_market_source_instrument_a7411f"));
        InstrumentChoice? benchmark = BenchmarkInput.SelectedItem as InstrumentChoice
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_the_benchmark_instrument_11e5e3"));
        BacktestProtectionUnit protectionUnit = (ProtectionInput.SelectedItem as ProtectionChoice
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_protection_unit_c35296"))).Value;
        // When SelectedItems is null, the list of allowed keys is empty, so both AutoTrade
        // variants reject the form in the next check.
        string[] allowed = StocksInput.SelectedItems?
            .Cast<InstrumentChoice>()
            .Select(choice => choice.Instrument.StableKey)
            .ToArray() ?? [];
        if ((strategy is BacktestStrategy.AutoTrade or BacktestStrategy.FtfAutoTrade)
            && allowed.Length == 0)
            throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_at_least_one_allowed_stock_for_AutoTrad_48a109"));
        // This runs for both AutoTrade variants. The source must be a EUR future and the benchmark
        // a USD future; any other currency or security type is refused.
        if (strategy is BacktestStrategy.AutoTrade or BacktestStrategy.FtfAutoTrade
            && (source.Instrument is not
            {
                SecurityType: "FUT",
                Currency: "EUR"
            }
            || benchmark.Instrument is not
            {
                SecurityType: "FUT",
                Currency: "USD"
            }))
            throw new InvalidOperationException(Loc.Text("Trade_CS_AutoTrade_requires_an_EUR_future_as_market_sou_d68bc2"));
        // The AutoTrade block is rebuilt from the inputs only for the AutoTrade variants. Other
        // strategies pass the template's block through untouched. StrategyEnabled has three
        // states: unchecked gives false, checked with a template value of true gives true, and
        // checked otherwise gives null.
        AutoTradeConfiguration autoTrade = strategy is BacktestStrategy.AutoTrade or BacktestStrategy.FtfAutoTrade
            ? (_profileTemplate?.Signals.AutoTrade ?? new AutoTradeConfiguration()) with
            {
                StrategyEnabled = AutoTradeStrategyEnabledInput.IsChecked != true
                    ? false
                    : _profileTemplate?.Signals.AutoTrade.StrategyEnabled == true
                        ? true
                        : null,
                EnabledInstrumentKeys = allowed,
                NativePositionNotional = Number(NotionalInput),
                MinimumEntryInterval = TimeSpan.FromSeconds(Number(PaceInput).ToDouble()),
                ExtremeLifetime = TimeSpan.FromSeconds(Number(ExtremeInput).ToDouble()),
                MaximumTrendAge = TimeSpan.FromSeconds(Number(TrendAgeInput).ToDouble()),
                EuroEntryStart = Time(EuroStartInput),
                EuroEntryEnd = Time(EuroEndInput),
                DollarEntryStart = Time(DollarStartInput),
                DollarEntryEnd = Time(DollarEndInput)
            }
            : _profileTemplate?.Signals.AutoTrade ?? new AutoTradeConfiguration();
        // Only plain AutoTrade takes the quantity from the template, or 1 without one, because its
        // quantity input is disabled. FtfAutoTrade reads the input like Future Trend Following.
        decimal quantity = strategy == BacktestStrategy.AutoTrade
            ? _profileTemplate?.Signals.Quantity ?? 1
            : Number(QuantityInput);
        // The quantity must be whole: 3 passes and 2.5 is refused.
        if (quantity != decimal.Truncate(quantity))
            throw new InvalidOperationException(Loc.Text("Trade_CS_Use_a_whole_number_of_shares_or_contracts_for__47a2a5"));
        // StrategyPriority and CombinedLabels are filled only for FtfAutoTrade and are null for
        // every other strategy. The stop and target inputs set the fields of the selected
        // protection unit. The other unit's fields keep the template's values, or copy the input
        // when there is no template.
        var configuration = new StrategyObservationConfiguration
        {
            StrategyLabel = StrategyLabelInput.Text?.Trim() ?? "",
            CombinedLabels = strategy == BacktestStrategy.FtfAutoTrade
                ? new CombinedObservationLabels(
                    FutureTrendLabelInput.Text?.Trim() ?? "",
                    AutoTradeLabelInput.Text?.Trim() ?? "")
                : null,
            Signals = (_profileTemplate?.Signals ?? new BacktestConfiguration()) with
            {
                Strategy = strategy,
                StrategyPriority = strategy == BacktestStrategy.FtfAutoTrade
                    ? (PriorityInput.SelectedItem as PriorityChoice)?.Value
                    : null,
                SourceKey = source.Instrument.StableKey,
                BenchmarkKey = benchmark.Instrument.StableKey,
                Quantity = quantity,
                EntryTimeout = TimeSpan.FromMinutes(Number(ExpiryInput).ToDouble()),
                ProtectionUnit = protectionUnit,
                StopAmount = protectionUnit == BacktestProtectionUnit.Amount ? Number(StopInput)
                    : _profileTemplate?.Signals.StopAmount ?? Number(StopInput),
                StopPoints = protectionUnit == BacktestProtectionUnit.Points ? Number(StopInput)
                    : _profileTemplate?.Signals.StopPoints ?? Number(StopInput),
                TargetAmount = protectionUnit == BacktestProtectionUnit.Amount ? Number(TargetInput)
                    : _profileTemplate?.Signals.TargetAmount ?? Number(TargetInput),
                TargetPoints = protectionUnit == BacktestProtectionUnit.Points ? Number(TargetInput)
                    : _profileTemplate?.Signals.TargetPoints ?? Number(TargetInput),
                TrailingStop = TrailingInput.IsChecked == true,
                TradingTimeZoneId = ZoneInput.Text?.Trim() ?? "",
                TradingStart = strategy == BacktestStrategy.AutoTrade ? _profileTemplate?.Signals.TradingStart ?? new TimeOnly(8, 0)
                    : Time(StartTimeInput),
                TradingEnd = strategy == BacktestStrategy.AutoTrade ? _profileTemplate?.Signals.TradingEnd ?? new TimeOnly(21, 50)
                    : Time(EndTimeInput),
                MaxQuoteAge = TimeSpan.FromSeconds(Number(SignalAgeInput).ToDouble()),
                AutoTrade = autoTrade
            },
            Risk = new TradingRiskPolicy
            {
                Currency = CurrencyInput.Text?.Trim().ToUpperInvariant() ?? "",
                MaxOrderNotional = Number(OrderNotionalInput),
                MaxAccountGrossNotional = Number(GrossInput),
                MaxStopRisk = Number(StopRiskInput),
                MaxAccountStopRisk = AccountStopBudgetEnabledInput.IsChecked == true
                    ? Number(AccountStopBudgetInput)
                    : null,
                MaxDailyLoss = Number(LossInput),
                MinimumAvailableFunds = Number(FundsInput),
                MaxPositionSlots = WholeSlots(),
                EstimatedFeePerUnitPerSide = Number(FeeInput),
                MaxEntryDistancePercent = Number(DistanceInput),
                MaxQuoteAge = TimeSpan.FromSeconds(Number(QuoteAgeInput).ToDouble()),
                MaxAccountAge = TimeSpan.FromSeconds(Number(AccountAgeInput).ToDouble())
            }
        };
        // Validate runs on the captured profile, so a combination the profile contract refuses
        // throws here and is never returned.
        StrategyProfileSettings profile = StrategyProfileContract.Capture(configuration);
        StrategyProfileContract.Validate(profile);
        return profile;
    }

    /// <summary>
    /// Puts a saved profile's settings into the form: the inverse of ReadProfileSettings. The
    /// profile becomes the template for settings the form has no input for; its source,
    /// benchmark and allowed stocks must be present in this workspace, and the form must read the
    /// profile back unchanged, or nothing changes.
    /// </summary>
    private void ApplyProfileSettings(StrategyProfileSettings settings)
    {
        // Source, benchmark and allowed stocks are checked before any control is touched, so a
        // profile from another workspace is refused with the form unchanged.
        var signals = settings.Signals;
        var choices = SourceInput.Items.OfType<InstrumentChoice>().ToArray();
        if (!choices.Any(choice => choice.Instrument.StableKey == signals.SourceKey))
            throw new InvalidOperationException(Loc.Text("Trade_CS_Profile_source_is_missing_from_this_workspace_f40b6a"));
        if (!choices.Any(choice => choice.Instrument.StableKey == signals.BenchmarkKey))
            throw new InvalidOperationException(Loc.Text("Trade_CS_Profile_benchmark_is_missing_from_this_workspa_dbb1e0"));
        var stocks = StocksInput.Items.OfType<InstrumentChoice>().ToArray();
        if (signals.AutoTrade.EnabledInstrumentKeys.Any(key => stocks.All(stock => stock.Instrument.StableKey != key)))
            throw new InvalidOperationException(Loc.Text("Trade_CS_Some_allowed_stocks_in_this_profile_are_missin_e08e35"));
        // The old template is kept so the catch block can restore it if any later step throws.
        var previousTemplate = _profileTemplate;
        // With this flag set, UpdateStrategy keeps the label being applied and refreshes the
        // contract selection instead of reloading instruments.
        _applyingProfile = true;
        try
        {
            _profileTemplate = settings;
            // If no choice matches, FirstOrDefault leaves the selection null. ReadProfileSettings
            // then throws during the read-back below, and the template is rolled back.
            StrategyInput.SelectedItem = StrategyInput.Items.OfType<StrategyChoice>().FirstOrDefault(choice => choice.Value == signals.Strategy);
            // A null or unmatched priority keeps the current selection, because
            // ReadProfileSettings ignores the priority for every strategy except FtfAutoTrade.
            PriorityInput.SelectedItem = PriorityInput.Items.OfType<PriorityChoice>().FirstOrDefault(choice => choice.Value == signals.StrategyPriority)
                ?? PriorityInput.SelectedItem;
            ProtectionInput.SelectedItem = ProtectionInput.Items.OfType<ProtectionChoice>().FirstOrDefault(choice => choice.Value == signals.ProtectionUnit);
            StrategyLabelInput.Text = settings.StrategyLabel;
            // Without combined labels, the existing label texts stay. They are read back only for
            // FtfAutoTrade.
            FutureTrendLabelInput.Text = settings.CombinedLabels?.FutureTrend ?? FutureTrendLabelInput.Text;
            AutoTradeLabelInput.Text = settings.CombinedLabels?.AutoTrade ?? AutoTradeLabelInput.Text;
            _requestedSourceKey = signals.SourceKey;
            _requestedBenchmarkKey = signals.BenchmarkKey;
            SourceInput.SelectedItem = choices.First(choice => choice.Instrument.StableKey == signals.SourceKey);
            BenchmarkInput.SelectedItem = choices.First(choice => choice.Instrument.StableKey == signals.BenchmarkKey);
            var auto = signals.AutoTrade;
            // This matches the three-state read in ReadProfileSettings, with this profile as the
            // template. False leaves the box unchecked and reads back false. True and null both
            // check it, and read back as true and null respectively.
            AutoTradeStrategyEnabledInput.IsChecked = auto.StrategyEnabled != false;
            // The selection is cleared before adding, so stocks from an earlier profile do not
            // remain selected.
            StocksInput.SelectedItems!.Clear();
            foreach (var stock in stocks.Where(stock => auto.EnabledInstrumentKeys.Contains(stock.Instrument.StableKey)))
                StocksInput.SelectedItems.Add(stock);
            NotionalInput.Value = auto.NativePositionNotional;
            PaceInput.Value = StableNumerics.ToDecimal(auto.MinimumEntryInterval.TotalSeconds);
            ExtremeInput.Value = StableNumerics.ToDecimal(auto.ExtremeLifetime.TotalSeconds);
            TrendAgeInput.Value = StableNumerics.ToDecimal(auto.MaximumTrendAge.TotalSeconds);
            EuroStartInput.Text = TimeLabel(auto.EuroEntryStart);
            EuroEndInput.Text = TimeLabel(auto.EuroEntryEnd);
            DollarStartInput.Text = TimeLabel(auto.DollarEntryStart);
            DollarEndInput.Text = TimeLabel(auto.DollarEntryEnd);
            QuantityInput.Value = signals.Quantity;
            ExpiryInput.Value = StableNumerics.ToDecimal(signals.EntryTimeout.TotalMinutes);
            var amounts = signals.ProtectionUnit == BacktestProtectionUnit.Amount;
            StopInput.Value = amounts ? signals.StopAmount : signals.StopPoints;
            TargetInput.Value = amounts ? signals.TargetAmount : signals.TargetPoints;
            TrailingInput.IsChecked = signals.TrailingStop;
            ZoneInput.Text = signals.TradingTimeZoneId;
            StartTimeInput.Text = TimeLabel(signals.TradingStart);
            EndTimeInput.Text = TimeLabel(signals.TradingEnd);
            SignalAgeInput.Value = StableNumerics.ToDecimal(signals.MaxQuoteAge.TotalSeconds);
            var risk = settings.Risk;
            CurrencyInput.Text = risk.Currency;
            OrderNotionalInput.Value = risk.MaxOrderNotional;
            GrossInput.Value = risk.MaxAccountGrossNotional;
            StopRiskInput.Value = risk.MaxStopRisk;
            AccountStopBudgetEnabledInput.IsChecked = risk.MaxAccountStopRisk is not null;
            // A null budget unchecks the box and keeps the old number. With the box unchecked,
            // ReadProfileSettings reads null, so the hidden number does not matter.
            AccountStopBudgetInput.Value = risk.MaxAccountStopRisk ?? AccountStopBudgetInput.Value;
            LossInput.Value = risk.MaxDailyLoss;
            FundsInput.Value = risk.MinimumAvailableFunds;
            SlotsInput.Value = risk.MaxPositionSlots;
            FeeInput.Value = risk.EstimatedFeePerUnitPerSide;
            DistanceInput.Value = risk.MaxEntryDistancePercent;
            QuoteAgeInput.Value = StableNumerics.ToDecimal(risk.MaxQuoteAge.TotalSeconds);
            AccountAgeInput.Value = StableNumerics.ToDecimal(risk.MaxAccountAge.TotalSeconds);
            // Labels and visibility are refreshed for the applied strategy before the read-back,
            // so the form is in its final state when it is read.
            UpdateStrategy();
            // A setting the form cannot hold exactly reads back differently, so it is refused
            // rather than observed in an altered form.
            if (System.Text.Json.JsonSerializer.Serialize(ReadProfileSettings()) != System.Text.Json.JsonSerializer.Serialize(settings))
                throw new InvalidOperationException(Loc.Text("Trade_CS_This_profile_contains_settings_the_current_for_c38ef2"));
        }
        catch
        {
            // Only the template is restored here. The exception is rethrown so the caller can
            // report it.
            _profileTemplate = previousTemplate;
            throw;
        }
        finally
        {
            // The flag is cleared on success and on failure, so later strategy changes behave
            // normally again.
            _applyingProfile = false;
        }
    }

    /// <summary>
    /// Slots must be whole: 4 gives 4 and 4.5 throws. The int cast throws OverflowException for
    /// values beyond the int range.
    /// </summary>
    private int WholeSlots()
    {
        decimal value = Number(SlotsInput);
        if (value != decimal.Truncate(value))
            throw new InvalidOperationException(Loc.Text("Trade_CS_Use_a_whole_number_of_position_slots_f7e441"));
        return (int)value;
    }

    /// <summary>
    /// An empty numeric box has a null Value, and that is refused rather than treated as zero.
    /// </summary>
    private static decimal Number(NumericUpDown input) => input.Value ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Enter_all_numeric_settings_before_starting_8ea1d9"));

    /// <summary>
    /// The text must be exactly two-digit 24-hour time in the invariant culture. "08:05" parses,
    /// while "8:05", "08:05:00" and "24:00" are refused.
    /// </summary>
    private static TimeOnly Time(TextBox input) => TimeOnly.TryParseExact(input.Text, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out TimeOnly value)
        ? value : throw new InvalidOperationException(Loc.Text("Trade_CS_Use_HH_mm_for_entry_hours_000e38"));

    private void StrategyChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Selection changes raised while _ready is false are ignored.
        if (_ready) UpdateStrategy();
    }

    private void UpdateStrategy()
    {
        // At most one of these flags is true. Both are false for Future Trend Following or when no
        // strategy is selected.
        bool auto = (StrategyInput.SelectedItem as StrategyChoice)?.Value is BacktestStrategy.AutoTrade;
        bool combined = (StrategyInput.SelectedItem as StrategyChoice)?.Value is BacktestStrategy.FtfAutoTrade;
        if (!_applyingProfile)
        {
            string? current = StrategyLabelInput.Text;
            // The label is replaced only while it still holds one of the three default names, so a
            // label the user typed survives a strategy change.
            if (current is "Future Trend Following" or "Auto Trade" or "FTF + AutoTrade")
                StrategyLabelInput.Text = combined
                    ? "FTF + AutoTrade"
                    : auto ? "Auto Trade" : "Future Trend Following";
        }
        CombinedSettings.IsVisible = combined;
        Loc.BindExpression(
            ObservationTitle,
            TextBlock.TextProperty,
            () => combined ? Loc.Text("Trade_CS_FTF_AutoTrade_a808e2")
                : auto ? Loc.Text("Trade_CS_AutoTrade_906eb9")
                : Loc.Text("Trade_CS_Future_Trend_Following_f22b7c"),
            "Trade_");
        // The window title is built from ObservationTitle's current text, so it has to follow the
        // title binding above.
        Loc.Bind(this, TitleProperty, "Trade_CS_IB_Desk_0_8cdc5f", ObservationTitle.Text);
        Loc.BindExpression(
            ContractPairTitle,
            TextBlock.TextProperty,
            () => auto ? Loc.Text("Trade_CS_AutoTrade_market_direction_4a922b") : Loc.Text("Trade_CS_FTF_FCE_YM_476f06"),
            "Trade_");
        Loc.BindExpression(
            SourceRoleLabel,
            TextBlock.TextProperty,
            () => auto ? Loc.Text("Trade_CS_Market_source_EUR_future_5040e2")
            : Loc.Text("Trade_CS_FCE_CAC40_contract_ef902c"),
            "Trade_");
        Loc.BindExpression(
            BenchmarkRoleLabel,
            TextBlock.TextProperty,
            () => auto ? Loc.Text("Trade_CS_Benchmark_USD_future_adc077") : Loc.Text("Trade_CS_YM_contract_89d1e4"),
            "Trade_");
        Loc.BindExpression(
            ObservationSubtitle,
            TextBlock.TextProperty,
            () => combined ? Loc.Text("Trade_CS_Observe_both_strategies_against_one_account_wi_d40574")
                : auto ? Loc.Text("Trade_CS_Observe_stock_candidates_and_account_admission_acb20f")
                : Loc.Text("Trade_CS_FCE_CAC40_and_YM_successive_blocks_of_13_posit_5ed243"),
            "Trade_");
        // The AutoTrade settings are shown and expanded for both AutoTrade variants.
        AutoSettings.IsVisible = auto || combined;
        AutoSettings.IsExpanded = auto || combined;
        // Quantity and trading times stay editable for FtfAutoTrade. They are disabled only for
        // plain AutoTrade, whose values ReadProfileSettings takes from the template.
        FtfQuantityPanel.IsVisible = !auto;
        bool simpleTiming = !auto;
        QuantityInput.IsEnabled = StartTimeInput.IsEnabled = EndTimeInput.IsEnabled = simpleTiming;
        // Without a controller snapshot, the decision view is cleared.
        if (_controller?.Snapshot is null)
            RenderDecision(null, null);
        // Instruments are reloaded only on a user change with a provider set. While a profile is
        // applied, only the contract selection is refreshed, so the instruments just checked stay
        // in place.
        if (!_applyingProfile && _instruments is not null)
            LoadInstruments();
        else
            RefreshContractSelection();
    }

    private void SelectStocks(object? sender, RoutedEventArgs e)
    {
        // Every item in ItemsSource is selected. ItemsSource must be set when the button is used.
        StocksInput.SelectedItems!.Clear();
        foreach (object? item in StocksInput.ItemsSource!)
            StocksInput.SelectedItems.Add(item);
    }

    private void ReloadInstruments(object? sender, RoutedEventArgs e) => LoadInstruments();

    /// <summary>
    /// The selected date is taken as a UTC day. A day after today's UTC date is refused before the
    /// controller starts.
    /// </summary>
    private async void Start(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        StrategyObservationConfiguration configuration = ReadConfiguration();
        DateTimeOffset selectedDay = HistoryInput.SelectedDate
            ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_the_first_recorded_UTC_day_0bc603"));
        DateOnly recordedDay = DateOnly.FromDateTime(selectedDay.Date);
        if (recordedDay > DateOnly.FromDateTime(DateTime.UtcNow))
            throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_today_or_an_earlier_UTC_day_for_recorde_b087a1"));
        await _controller!.StartAsync(configuration, recordedDay, _lifetime.Token);
    });

    private async void Enable(object? sender, RoutedEventArgs e) => await Perform(() =>
    {
        _controller!.EnableProposals();
        return Task.CompletedTask;
    });

    private async void StopPaper(object? sender, RoutedEventArgs e)
    {
        // A failure is shown through _error rather than thrown, and the window is refreshed either
        // way.
        try { if (_controller is not null) await _controller.StopPaperAsync(); }
        catch (Exception error) { _error = error.Message; }
        Refresh();
    }

    private async void PrepareProposal(object? sender, RoutedEventArgs e)
    {
        // The displayed frame index is captured before any await, so the proposal is prepared for
        // the frame on screen when the button was pressed.
        long displayed = _displayedFrameIndex;
        await Perform(async () =>
        {
            OrderIntent intent = await _controller!.PrepareLatestAsync(displayed, _lifetime.Token);
            // The review callback runs only when one is set, and it receives the new intent's id.
            if (_reviewPrepared is not null) await _reviewPrepared(intent.Id);
        });
    }

    private void Disable(object? sender, RoutedEventArgs e)
    {
        // Any earlier error is cleared before new proposals are stopped, so the refresh shows the
        // current state.
        _error = null;
        _controller?.StopNewProposals();
        Refresh();
    }

    private async void End(object? sender, RoutedEventArgs e)
    {
        _error = null;
        // As with StopPaper, a failure is stored in _error and the refresh still runs.
        try { if (_controller is not null) await _controller.StopAsync(); }
        catch (Exception error) { _error = error.Message; }
        Refresh();
    }

    private void CancelWork(object? sender, RoutedEventArgs e) => _controller?.CancelWork();

    private async void RefreshRecordings(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        IReadOnlyList<ObservationRecording> recordings = await _controller!.ListAsync(_lifetime.Token);
        RecordingInput.ItemsSource = recordings.Select(r => new RecordingChoice(r)).ToArray();
        // The newest listing's first entry is selected, or nothing (-1) when the list is empty.
        RecordingInput.SelectedIndex = recordings.Count > 0 ? 0 : -1;
    });

    private async void VerifyCurrent(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        // The recorded sessions tab is shown first, so the verification result appears there. The
        // controller's RecordingPath must not be null.
        ResultTabs.SelectedItem = RecordedSessionsTab;
        await _controller!.VerifyAsync(_controller.RecordingPath!, _lifetime.Token);
    });

    /// <summary>
    /// Verification runs only when a recording is selected in the list; with no selection it
    /// throws.
    /// </summary>
    private async void VerifySelected(object? sender, RoutedEventArgs e) => await Perform(() =>
        _controller!.VerifyAsync((RecordingInput.SelectedItem as RecordingChoice)?.Recording.Path
        ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Select_a_recording_first_2d5e93")), _lifetime.Token));

    private async void OpenRecording(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = Loc.Text("Trade_CS_Open_strategy_observation_recording_0bd1e3"),
            AllowMultiple = false,
            FileTypeFilter = [new FilePickerFileType(Loc.Text("Trade_Readout_SQLite_observation_a85dd1c6")) { Patterns = ["*.sqlite"] }]
        });
        // A cancelled picker returns quietly. A non-file location, such as a remote URI, is
        // refused.
        if (files.Count == 0) return;
        if (files[0].Path is not { IsFile: true } path) throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_local_SQLite_recording_62e11b"));
        await _controller!.VerifyAsync(path.LocalPath, _lifetime.Token);
    });

    private async void ExportReport(object? sender, RoutedEventArgs e) => await ExportDecisions(false);
    private async void ExportCsv(object? sender, RoutedEventArgs e) => await ExportDecisions(true);

    private async void ExportAutoTradeEvidenceCsv(object? sender, RoutedEventArgs e) => await Perform(async () =>
    {
        IStorageFile? file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = Loc.Text("Trade_CS_Export_complete_AutoTrade_candidate_and_group__4edae3"),
            SuggestedFileName = "dornera-observation-autotrade-evidence.csv",
            DefaultExtension = "csv"
        });
        // A cancelled save dialog does nothing. A destination without a local path is refused
        // before the export starts.
        if (file is null) return;
        string path = file.TryGetLocalPath() ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_local_destination_to_publish_a_comple_396377"));
        await _controller!.ExportAutoTradeEvidenceCsvAsync(path, true, _lifetime.Token);
    });

    /// <summary>
    /// The csv flag chooses the dialog title, suggested file name and extension, and is passed to
    /// the controller so the export matches the file type.
    /// </summary>
    private async Task ExportDecisions(bool csv) => await Perform(async () =>
    {
        IStorageFile? file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = csv ? Loc.Text("Trade_CS_Export_all_decision_rows_5d2433") : Loc.Text("Trade_CS_Export_all_observed_decisions_a14c38"),
            SuggestedFileName = csv ? "dornera-observation-decisions.csv" : "dornera-observation-report.json",
            DefaultExtension = csv ? "csv" : "json"
        });
        // As with the evidence export, cancelling does nothing and a destination without a local
        // path throws.
        if (file is null) return;
        string path = file.TryGetLocalPath() ?? throw new InvalidOperationException(Loc.Text("Trade_CS_Choose_a_local_destination_to_publish_a_comple_396377"));
        await _controller!.ExportReportAsync(path, csv, true, _lifetime.Token);
    });
}
