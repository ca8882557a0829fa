/*
 * Reads the window's form controls into a validated strategy profile, reshapes the form when the
 * chosen strategy changes, and routes button clicks to the observation controller. Most async
 * handlers run through Perform, which ignores clicks while another action is busy or the window is
 * closing. It clears the previous error and shows any exception message through _error, refreshing
 * the view before and after. Form reading reports each missing or malformed input by throwing
 * InvalidOperationException with a user-facing message. Closing goes through one shared close
 * task, so resources are released once before the window is allowed to close.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.Desktop.ViewModels;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.Interactivity;

namespace TALRIVO.Desktop;

public partial class StrategyObservationWindow : Window
{
    /// <summary>
    /// Builds the profile in this order: contract pairing is checked first, then required
    /// selections, then strategy-specific rules. Values the current strategy does not edit come
    /// from _profileTemplate, or from defaults when there is no template.
    /// </summary>
    StrategyProfileSettings ReadProfileSettings()
    {
        var strategy = (StrategyInput.SelectedItem as StrategyChoice
            ?? throw new InvalidOperationException("Choose a strategy.")).Value;
        // Uses the live instrument list when the _instruments delegate is set, otherwise the
        // cached _contractDefinitions.
        var contractDefinitions = _instruments?.Invoke()
                                      .Select(item => item.Instrument)
                                      .ToArray()
                                  ?? _contractDefinitions;
        var contractSelection = StrategyContractSelection.Project(
            contractDefinitions, strategy,
            (SourceInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey,
            (BenchmarkInput.SelectedItem as InstrumentChoice)?.Instrument.StableKey, false);
        if (!contractSelection.IsReady)
        {
            // The message is stored in the field as well as thrown, so it stays available after
            // the exception is handled.
            _contractErrorMessage = contractSelection.Message;
            throw new InvalidOperationException(contractSelection.Message);
        }
        var source = (SourceInput.SelectedItem as InstrumentChoice
            ?? throw new InvalidOperationException("Choose the market source instrument."))
            .Instrument;
        var benchmark = (BenchmarkInput.SelectedItem as InstrumentChoice
            ?? throw new InvalidOperationException("Choose the benchmark instrument."))
            .Instrument;
        var protectionUnit = (ProtectionInput.SelectedItem as ProtectionChoice
            ?? throw new InvalidOperationException("Choose a protection unit.")).Value;
        var selectedChoices = (IList?)StocksInput.SelectedItems;
        var stocks = selectedChoices?.Cast<InstrumentChoice>()
                          .Select(c => c.Instrument.StableKey)
                          .ToArray()
                      ?? [];
        // The `or` pattern binds inside the `is` test, so this reads as (AutoTrade or combined)
        // and no stocks; both strategies need at least one stock.
        if (strategy is BacktestStrategy.AutoTrade or BacktestStrategy.FtfAndAuto && stocks.Length == 0)
            throw new InvalidOperationException("Choose at least one allowed stock for AutoTrade.");
        if (strategy is BacktestStrategy.AutoTrade or BacktestStrategy.FtfAndAuto)
        {
            // Property patterns require the source to be a FUT priced in EUR and the benchmark a
            // FUT in USD; any other security type or currency fails.
            if (source is not { SecurityType: "FUT", Currency: "EUR" }
                || benchmark is not { SecurityType: "FUT", Currency: "USD" })
                throw new InvalidOperationException("AutoTrade requires an EUR future as market source and a USD future as benchmark.");
        }
        // For AutoTrade and the combined strategy, form values override the template's AutoTrade
        // block; otherwise that block is kept unchanged. StrategyEnabled is tri-state: unchecked
        // gives false, and checked gives true only if the template already had true. Example:
        // template false and box checked gives null.
        var autoTrade = strategy is BacktestStrategy.AutoTrade or BacktestStrategy.FtfAndAuto
            ? (_profileTemplate?.Signals.AutoTrade ?? new()) with
            {
                StrategyEnabled = AutoTradeStrategyEnabledInput.IsChecked is true
                    ? _profileTemplate?.Signals.AutoTrade.StrategyEnabled is true ? true : (bool?)null
                    : false,
                EnabledInstrumentKeys = stocks, NativePositionNotional = Number(NotionalInput),
                MinimumEntryInterval = TimeSpan.FromSeconds((double)Number(PaceInput)),
                ExtremeLifetime = TimeSpan.FromSeconds((double)Number(ExtremeInput)),
                MaximumTrendAge = TimeSpan.FromSeconds((double)Number(TrendAgeInput)),
                EuroEntryStart = Time(EuroStartInput), EuroEntryEnd = Time(EuroEndInput),
                DollarEntryStart = Time(DollarStartInput), DollarEntryEnd = Time(DollarEndInput)
            }
            : _profileTemplate?.Signals.AutoTrade ?? new();

        // Pure AutoTrade ignores QuantityInput and keeps the template quantity, or 1. FTF and the
        // combined strategy read the field.
        var quantity = strategy == BacktestStrategy.AutoTrade
            ? _profileTemplate?.Signals.Quantity ?? 1m
            : Number(QuantityInput);
        // Fractional quantities are rejected, so 3 passes and 2.5 throws.
        if (quantity != decimal.Truncate(quantity))
            throw new InvalidOperationException("Use a whole number of shares or contracts for FTF quantity.");

        // The stop and target inputs fill only the fields of the chosen protection unit; the other
        // unit's fields keep the template value, falling back to the same input when there is no
        // template. Example: unit Points, StopInput 20, template StopAmount 150 gives StopPoints
        // 20 and StopAmount 150. AutoTrade trading hours come from the template or 08:00–21:50,
        // and the account stop budget is null when its checkbox is off.
        var profile = StrategyProfileContract.Capture(new()
        {
            StrategyLabel = StrategyLabelInput.Text?.Trim() ?? "",
            CombinedLabels = strategy == BacktestStrategy.FtfAndAuto
                ? new(FutureTrendLabelInput.Text?.Trim() ?? "", AutoTradeLabelInput.Text?.Trim() ?? "")
                : null,
            Signals = (_profileTemplate?.Signals ?? new()) with
            {
                Strategy = strategy,
                StrategyPriority = strategy == BacktestStrategy.FtfAndAuto
                    ? (PriorityInput.SelectedItem as PriorityChoice)?.Value : null,
                SourceKey = source.StableKey, BenchmarkKey = benchmark.StableKey, Quantity = quantity,
                EntryTimeout = TimeSpan.FromMinutes((double)Number(ExpiryInput)),
                ProtectionUnit = protectionUnit,
                StopAmount = protectionUnit == BacktestProtectionUnit.Currency
                    ? Number(StopInput) : _profileTemplate?.Signals.StopAmount ?? Number(StopInput), StopPoints = protectionUnit == BacktestProtectionUnit.Points
                    ? Number(StopInput) : _profileTemplate?.Signals.StopPoints ?? Number(StopInput), TargetAmount = protectionUnit == BacktestProtectionUnit.Currency
                    ? Number(TargetInput) : _profileTemplate?.Signals.TargetAmount ?? Number(TargetInput), TargetPoints = protectionUnit == BacktestProtectionUnit.Points
                    ? Number(TargetInput) : _profileTemplate?.Signals.TargetPoints ?? Number(TargetInput),
                TrailingStop = TrailingInput.IsChecked == true,
                TradingTimeZoneId = ZoneInput.Text?.Trim() ?? "",
                TradingStart = strategy == BacktestStrategy.AutoTrade
                    ? _profileTemplate?.Signals.TradingStart ?? new(08, 0) : Time(StartTimeInput),
                TradingEnd = strategy == BacktestStrategy.AutoTrade
                    ? _profileTemplate?.Signals.TradingEnd ?? new(21, 50) : Time(EndTimeInput),
                MaxQuoteAge = TimeSpan.FromSeconds((double)Number(SignalAgeInput)), AutoTrade = autoTrade,
            },
            Risk = new()
            {
                Currency = CurrencyInput.Text?.Trim().ToUpperInvariant() ?? "",
                MaxOrderNotional = Number(OrderNotionalInput),
                MaxAccountGrossNotional = Number(GrossInput),
                MaxAccountStopRisk = AccountStopBudgetEnabledInput.IsChecked == true
                    ? Number(AccountStopBudgetInput) : null,
                MaxStopRisk = Number(StopRiskInput), MaxDailyLoss = Number(LossInput),
                MinimumAvailableFunds = Number(FundsInput), MaxPositionSlots = WholeSlots(),
                EstimatedFeePerUnitPerSide = Number(FeeInput), MaxEntryDistancePercent = Number(DistanceInput),
                MaxQuoteAge = TimeSpan.FromSeconds((double)Number(QuoteAgeInput)),
                MaxAccountAge = TimeSpan.FromSeconds((double)Number(AccountAgeInput))
            }
        });
        // Any validation failure propagates as an exception, so no profile is returned.
        StrategyProfileContract.Validate(profile);
        return profile;
    }
    /// <summary>
    /// Checks for a whole number before the int cast, so 3.0 becomes 3 and 3.5 throws instead of
    /// being truncated.
    /// </summary>
    int WholeSlots() { var value = Number(SlotsInput); if (value != decimal.Truncate(value)) throw new InvalidOperationException("Use a whole number of position slots."); return (int)value; }
    /// <summary>
    /// An empty NumericUpDown has a null Value, which becomes a user-facing error.
    /// </summary>
    static decimal Number(NumericUpDown input) => input.Value ?? throw new InvalidOperationException("Enter all numeric settings before starting.");
    /// <summary>
    /// Parses an exact 24-hour "HH:mm" with the invariant culture; "08:30" parses, while "8:30" and
    /// "8:30 PM" throw.
    /// </summary>
    static TimeOnly Time(TextBox input) => TimeOnly.TryParseExact(input.Text, "HH:mm", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var value) ? value : throw new InvalidOperationException("Use HH:mm for entry hours.");
    /// <summary>
    /// _ready suppresses selection events raised while the window is still being set up.
    /// </summary>
    void StrategyChanged(object? sender, SelectionChangedEventArgs e) { if (_ready) UpdateStrategy(); }
    void UpdateStrategy()
    {
        var automatic = StrategyInput.SelectedItem is StrategyChoice { Value: BacktestStrategy.AutoTrade };
        var combined = StrategyInput.SelectedItem is StrategyChoice { Value: BacktestStrategy.FtfAndAuto };
        // The label is replaced only while it still holds one of the three default names and no
        // profile is being applied, so a custom label survives a strategy switch.
        if (!_applyingProfile && StrategyLabelInput.Text is "Future Trend Following" or "Auto Trade" or "FTF + AutoTrade")
            StrategyLabelInput.Text = combined ? "FTF + AutoTrade" : automatic ? "Auto Trade" : "Future Trend Following";
        CombinedSettings.IsVisible = combined;
        ObservationTitle.Text = combined ? "FTF + AutoTrade" : automatic ? "AutoTrade" : "Future Trend Following";
        Title = "DorneRa · " + ObservationTitle.Text;
        ContractPairTitle.Text = automatic ? "AutoTrade · market direction" : "FTF · FCE / YM";
        SourceRoleLabel.Text = automatic ? "Market source · EUR future" : "FCE / CAC40 contract";
        BenchmarkRoleLabel.Text = automatic ? "Benchmark · USD future" : "YM contract";
        ObservationSubtitle.Text = combined
            ? "Observe both strategies against one account, with an explicit priority and a recorded admission trace. A separate paper mandate can coordinate sequential entries with refreshed account checks."
            : automatic
            ? "Observe stock candidates and account admission. Choose the market pair and allowed stocks before starting observation."
            : "FCE / CAC40 and YM · successive blocks of 13 positive-volume bars. "
              + "Configure contracts, quantity and protections, then start observation.";
        // The combined strategy shows the AutoTrade settings but, unlike pure AutoTrade, keeps the
        // FTF quantity panel and the trading-hour inputs enabled.
        AutoSettings.IsVisible = automatic || combined;
        AutoSettings.IsExpanded = automatic || combined;
        FtfQuantityPanel.IsVisible = !automatic;
        StartTimeInput.IsEnabled = EndTimeInput.IsEnabled = !automatic;
        QuantityInput.IsEnabled = !automatic;
        // With no snapshot yet, the decision panel is reset so it does not show text for the
        // previous strategy.
        if (_controller?.Snapshot is null) RenderDecision(null, null);
        // Instruments are reloaded for the new strategy unless a profile is being applied or there
        // is no instrument source; in those cases only the contract selection is refreshed.
        if (!_applyingProfile && _instruments is not null) LoadInstruments();
        else RefreshContractSelection();
    }
    /// <summary>
    /// Selects every listed stock, replacing the current selection; ItemsSource is assumed to be
    /// set.
    /// </summary>
    void SelectStocks(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        StocksInput.SelectedItems.Clear();
        foreach (var item in StocksInput.ItemsSource!) StocksInput.SelectedItems.Add(item);
    }
    void ReloadInstruments(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => LoadInstruments();

    /// <summary>
    /// The chosen date is taken as a UTC day and must not be later than today's UTC date. The
    /// controller starts with the window's lifetime token, so closing cancels it.
    /// </summary>
    async void Start(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await Perform(async () =>
    {
        var profile = ReadConfiguration();
        var day = HistoryInput.SelectedDate
                  ?? throw new InvalidOperationException("Choose the first recorded UTC day.");
        var first = DateOnly.FromDateTime(day.Date);
        if (first > DateOnly.FromDateTime(DateTime.UtcNow))
            throw new InvalidOperationException("Choose today or an earlier UTC day for recorded history.");
        await _controller!.StartAsync(profile, first, _lifetime.Token);
    });
    async void Enable(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await Perform(() => { _controller!.EnableProposals(); return Task.CompletedTask; });
    /// <summary>
    /// The typed account and confirmation are cleared only after activation succeeds, because an
    /// exception skips those two lines.
    /// </summary>
    async void ArmPaper(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await Perform(async () =>
        {
            var attempts = Number(PaperAttemptsInput);
            if (attempts != decimal.Truncate(attempts))
                throw new InvalidOperationException("Use a whole number of attempts.");
            await _controller!.ActivatePaperAsync(PaperTypedAccountInput.Text ?? "",
                PaperConfirmedInput.IsChecked == true, (int)attempts, TimeSpan.FromMinutes((double)Number(PaperDurationInput)), _lifetime.Token);
            PaperTypedAccountInput.Text = "";
            PaperConfirmedInput.IsChecked = false;
        });
    /// <summary>
    /// Bypasses Perform, so stopping paper trading works even while another action holds the busy
    /// flag.
    /// </summary>
    async void StopPaper(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        try { if (_controller is not null) await _controller.StopPaperAsync(); }
        catch (Exception exception) { _error = exception.Message; }
        Refresh();
    }
    /// <summary>
    /// The frame index is read before Perform refreshes the view, so the proposal targets the frame
    /// shown at click time. The optional _reviewPrepared callback then receives the new intent's
    /// id.
    /// </summary>
    async void PrepareProposal(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        var displayed = _displayedFrameIndex;
        await Perform(async () =>
        {
            var intent = await _controller!.PrepareLatestAsync(displayed, _lifetime.Token);
            if (_reviewPrepared is not null) await _reviewPrepared(intent.Id);
        });
    }
    /// <summary>
    /// Synchronous and outside Perform, so it also runs while another action is busy.
    /// </summary>
    void Disable(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _error = null;
        _controller?.StopNewProposals();
        Refresh();
    }
    /// <summary>
    /// Like StopPaper, bypasses the busy guard; an error from StopAsync is shown instead of thrown.
    /// </summary>
    async void End(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        _error = null;
        try { if (_controller is not null) await _controller.StopAsync(); }
        catch (Exception exception) { _error = exception.Message; }
        Refresh();
    }
    /// <summary>
    /// Bypasses Perform so it can cancel work that currently holds the busy flag.
    /// </summary>
    void CancelWork(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => _controller?.CancelWork();
    /// <summary>
    /// Selects the first recording, or clears the selection (-1) when the list is empty.
    /// </summary>
    async void RefreshRecordings(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await Perform(async () =>
        {
            var recordings = await _controller!.ListAsync(_lifetime.Token);
            RecordingInput.ItemsSource = recordings.Select(r => new RecordingChoice(r)).ToArray();
            RecordingInput.SelectedIndex = recordings.Count > 0 ? 0 : -1;
        });
    /// <summary>
    /// Switches to the recorded-sessions tab first so the verification result is visible.
    /// </summary>
    async void VerifyCurrent(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await Perform(async () =>
        {
            ResultTabs.SelectedItem = RecordedSessionsTab;
            await _controller!.VerifyAsync(_controller.RecordingPath, _lifetime.Token);
        });
    async void VerifySelected(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await Perform(() => _controller!.VerifyAsync(
            ((RecordingInput.SelectedItem as RecordingChoice)?.Recording.Path
             ?? throw new InvalidOperationException("Select a recording first.")), _lifetime.Token));
    /// <summary>
    /// Cancelling the picker returns quietly. Non-file URIs, such as storage-provider items, are
    /// rejected because verification needs a local path.
    /// </summary>
    async void OpenRecording(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await Perform(async () =>
        {
            var picked = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Open strategy observation recording", AllowMultiple = false,
                FileTypeFilter = [new FilePickerFileType("SQLite observation") { Patterns = ["*.sqlite"] }]
            });
            if (picked.Count == 0) return;
            if (!picked[0].Path.IsFile)
                throw new InvalidOperationException("Choose a local SQLite recording.");
            await _controller!.VerifyAsync(picked[0].Path.LocalPath, _lifetime.Token);
        });
    async void ExportReport(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await ExportDecisions(false);
    async void ExportCsv(object? sender, Avalonia.Interactivity.RoutedEventArgs e) => await ExportDecisions(true);
    /// <summary>
    /// TryGetLocalPath returns null for destinations without a file-system path, which becomes a
    /// user-facing error.
    /// </summary>
    async void ExportAutoTradeEvidenceCsv(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        => await Perform(async () =>
        {
            var destination = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export complete AutoTrade candidate and group evidence",
                SuggestedFileName = "dornera-observation-autotrade-evidence.csv",
                DefaultExtension = "csv"
            });
            if (destination is null) return;
            var local = destination.TryGetLocalPath()
                        ?? throw new InvalidOperationException("Choose a local destination to publish a complete export.");
            await _controller!.ExportAutoTradeEvidenceCsvAsync(local, true, _lifetime.Token);
        });
    /// <summary>
    /// The csv flag chooses between a CSV of decision rows and a JSON report, changing the picker
    /// title, file name and extension together.
    /// </summary>
    async Task ExportDecisions(bool csv)
        => await Perform(async () =>
        {
            var destination = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = csv ? "Export all decision rows" : "Export all observed decisions",
                SuggestedFileName = csv ? "dornera-observation-decisions.csv" : "dornera-observation-report.json",
                DefaultExtension = csv ? "csv" : "json"
            });
            if (destination is null) return;
            var local = destination.TryGetLocalPath()
                        ?? throw new InvalidOperationException("Choose a local destination to publish a complete export.");
            await _controller!.ExportReportAsync(local, csv, true, _lifetime.Token);
        });

    /// <summary>
    /// True when any decision carries AutoTrade evidence; false for a report with no decisions.
    /// </summary>
    static bool ContainsAutoTradeDecision(StrategyObservationReport report)
        => report.Decisions.Any(item => item.AutoTradeEvidence is not null);
    async void ExportRecording(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        await Perform(async () =>
        {
            var destination = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Export complete portable observation recording",
                SuggestedFileName = "dornera-observation.sqlite", DefaultExtension = "sqlite"
            });
            if (destination is null) return;
            var local = destination.TryGetLocalPath()
                        ?? throw new InvalidOperationException("Choose a local destination to publish a complete recording.");
            await _controller!.ExportRecordingAsync(local, true, _lifetime.Token);
        });
    }

    /// <summary>
    /// Silently ignores the request when there is no controller, an action is already running, or
    /// the window is closing. Cancellation is shown as a fixed message, and the finally block
    /// always clears the busy flag and refreshes.
    /// </summary>
    async Task Perform(Func<Task> action)
    {
        if (_controller is null || _uiBusy || _closing) return;
        _uiBusy = true;
        _error = null;
        Refresh();
        try { await action(); }
        catch (OperationCanceledException) { _error = "Operation cancelled."; }
        catch (Exception exception)  { _error = exception.Message; }
        finally { _uiBusy = false; Refresh(); }
    }
    /// <summary>
    /// The `??=` keeps one close task, so repeated calls await the same cleanup. _allowClose is set
    /// before Close so ClosingWindow lets that close through. If cleanup throws, the flag stays
    /// unset and the window stays open.
    /// </summary>
    public async Task StopAndCloseAsync()
    {
        await (_closeTask ??= CloseResourcesAsync());
        _allowClose = true;
        if (IsVisible) Close();
    }
    /// <summary>
    /// _closing is set first so Perform rejects new actions, and the token is cancelled before the
    /// controller is disposed. The lifetime source is disposed even if DisposeAsync throws.
    /// </summary>
    async Task CloseResourcesAsync()
    {
        _closing = true;
        _timer?.Stop();
        _lifetime.Cancel();
        try { if (_controller is not null) await _controller.DisposeAsync(); }
        finally { _lifetime.Dispose(); }
    }
    /// <summary>
    /// The first close request is cancelled and redirected into cleanup; the Close call from
    /// StopAndCloseAsync raises this event again and passes the _allowClose check.
    /// </summary>
    async void ClosingWindow(object? sender, WindowClosingEventArgs e)
    {
        if (_allowClose) return;
        e.Cancel = true;
        try { await StopAndCloseAsync(); }
        catch (Exception exception) { StatusLabel.Text = "Closing stopped: " + exception.Message; }
    }

    /// <summary>
    /// Throws a user-facing error when no saved profile is selected.
    /// </summary>
    StrategyProfile SelectedProfile =>
        (ProfileInput.SelectedItem as ProfileChoice)?.Profile ??
        throw new InvalidOperationException("Select a saved profile first.");
}
