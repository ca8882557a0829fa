/*
 * Shows the replay snapshot's recorded trading ledgers and account portfolios in selector lists
 * and viewers, exports the selected entry as indented JSON, and keeps the backtest instrument and
 * contract selectors in step with the loaded data. Each selector's item list is rebuilt only when
 * the joined keys of its choices change, and the previous key is reselected when it still exists.
 * A flag is held while the list is swapped so selection handlers can ignore those programmatic
 * changes. A Failed playback state replaces the shown ledger or portfolio with a Failed message,
 * and it blocks exports and equity history. After SetChoices updates the contract lists,
 * RefreshBacktestReadiness decides whether a backtest can run.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Export;
using TALRIVO.Application.Replay;
using TALRIVO.Application.Services;
using TALRIVO.Application.Validation;
using TALRIVO.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Persistence.Security;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace TALRIVO.Desktop;

public partial class ReplayWindow : Window
{
    /// <summary>
    /// The choices are rebuilt on every render, but the combo box source is replaced only when the
    /// key signature changes; for example, going from keys "a|b" to "a|b|c" keeps "b" selected,
    /// while an empty list leaves nothing selected.
    /// </summary>
    void RenderRecordedTrading(ReplaySnapshot snapshot)
    {
        var choices = snapshot.TradingLedgers.Select(item => new TradingChoice(item)).ToArray();
        var signature = string.Join('|', choices.Select(item => item.Key));
        if (_tradingSignature != signature)
        {
            // The flag marks the swap as programmatic, and the finally block clears it even if an
            // assignment throws.
            _updatingTradingChoices = true;
            try
            {
                // The key is read before ItemsSource is replaced so the same key can be found and
                // reselected in the new array.
                var selected = (TradingLedgerInput.SelectedItem as TradingChoice)?.Key;
                _tradingSignature = signature;
                TradingLedgerInput.ItemsSource = choices;
                TradingLedgerInput.SelectedItem = choices.FirstOrDefault(item => item.Key == selected) ?? choices.FirstOrDefault();
            }
            finally
            {
                _updatingTradingChoices = false;
            }
        }
        // The ledger is looked up by key in the freshly built choices; when nothing matches, the
        // placeholder snapshot below is used instead.
        var selectedLedger = choices.FirstOrDefault(item => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key)?.Item.Ledger;
        var ledger = selectedLedger ?? new TradingLedgerSnapshot { Message = "No trading snapshot is recorded before this replay position." };
        // A failed replay overrides whatever ledger was found; the with-expression keeps its other
        // fields and changes only the state and message.
        if (snapshot.State == ReplayPlaybackState.Failed)
        {
            ledger = ledger with
            {
                State = TradingLedgerState.Failed,
                Message = "Recording validation failed. Reopen before using this state."
            };
        }
        var container = (TradingLedgerInput.SelectedItem as TradingChoice)?.Key;
        RecordedTrading.Render(ledger, container);
        // An empty string is passed as the key when no ledger is selected.
        RecordedTrading.UpdateAccountDashboard(
            AccountDashboardSource.Replay,
            snapshot.PositionUtc,
            (TradingLedgerInput.SelectedItem as TradingChoice)?.Key ?? "",
            ledger,
            snapshot.Portfolios,
            null,
            null);
    }

    /// <summary>
    /// The choice is resolved again from the current session snapshot rather than taken from the
    /// control, so a selected key that is no longer present is refused.
    /// </summary>
    async void ExportRecordedTrading(object? sender, RoutedEventArgs e) => await ExecuteAsync(async token =>
    {
        var snapshot = _session.Snapshot;
        var selected = snapshot.TradingLedgers
            .Select(item => new TradingChoice(item))
            .FirstOrDefault(item => item.Key == (TradingLedgerInput.SelectedItem as TradingChoice)?.Key);
        if (selected == null || snapshot.State == ReplayPlaybackState.Failed || _session.LastError != null)
            throw new InvalidOperationException("Select a verified recorded ledger first.");
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export recorded trading ledger",
            SuggestedFileName = "dornera-recorded-trading.json",
            DefaultExtension = "json"
        });
        // A cancelled save picker returns null, and nothing is written.
        if (file == null) return;
        // The final member takes its JSON name "Ledger" from the property it reads, because these
        // options set no naming policy.
        await PublishReplayJsonAsync(file, new
        {
            schemaVersion = 1,
            application = BuildIdentity.Version,
            source = _session.Archive,
            replayPositionUtc = snapshot.PositionUtc,
            eventsProcessed = snapshot.EventsProcessed,
            recordingId = selected.Item.SourceRecordingId,
            selected.Item.Ledger
        }, new JsonSerializerOptions { WriteIndented = true }, token);
    });

    void RecordedAccountChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Programmatic list swaps and calls made before a session exists are ignored.
        if (!_updatingPortfolioChoices && _session != null) RenderRecordedAccounts(_session.Snapshot);
    }

    void RenderRecordedAccounts(ReplaySnapshot snapshot)
    {
        // The refresh time is stored in milliseconds from Environment.TickCount64.
        _lastPortfolioRefresh = Environment.TickCount64;
        var choices = snapshot.Portfolios
            .Select(item => new RecordedAccountChoice(item.SourceRecordingId, item.Portfolio))
            .ToArray();
        var signature = string.Join("|", choices.Select(choice => choice.Key));
        if (_portfolioSignature != signature)
        {
            _updatingPortfolioChoices = true;
            try
            {
                var previous = (RecordedAccountInput.SelectedItem as RecordedAccountChoice)?.Key;
                _portfolioSignature = signature;
                RecordedAccountInput.ItemsSource = choices;
                RecordedAccountInput.SelectedItem = choices.FirstOrDefault(choice => choice.Key == previous) ?? choices.FirstOrDefault();
            }
            finally
            {
                _updatingPortfolioChoices = false;
            }
        }
        var selectedKey = (RecordedAccountInput.SelectedItem as RecordedAccountChoice)?.Key;
        var selected = choices.FirstOrDefault(choice => choice.Key == selectedKey);
        var portfolio = selected?.Portfolio ?? new PortfolioSnapshot { Message = "No account snapshot has been recorded before this replay position." };
        // With a failed replay no instrument runtime state is passed, so nothing is valued from
        // unverified data.
        var instruments = snapshot.State == ReplayPlaybackState.Failed ? Array.Empty<InstrumentRuntimeState>() : snapshot.Instruments;
        if (snapshot.State == ReplayPlaybackState.Failed)
            portfolio = portfolio with { State = PortfolioState.Failed, Message = "The recording could not be verified. Reopen it before using this state." };
        // Only journal entries from the same recording and the same account are kept. The same
        // account in another recording is excluded, and each entry is rewrapped with only its
        // sequence and event.
        var positionJournal = selected == null
            ? Array.Empty<PortfolioJournalEntry>()
            : snapshot.PortfolioJournal
                .Where(entry => entry.SourceRecordingId == selected.SourceId && entry.Event.Account == selected.Portfolio.Account)
                .Select(entry => new PortfolioJournalEntry(entry.Sequence, entry.Event))
                .ToArray();
        RecordedPortfolio.Render(portfolio, instruments, snapshot.PositionUtc, positionJournal);
        // These are the same conditions that OpenRecordedEquityHistory checks again before it
        // opens a window.
        RecordedPortfolio.EnableEquityHistory(selected != null && snapshot.State != ReplayPlaybackState.Failed && _session.LastError == null);
    }

    void OpenRecordedEquityHistory(object? sender, EventArgs e)
    {
        var snapshot = _session.Snapshot;
        // It also requires a loaded archive; when any condition fails, the handler does nothing.
        if (RecordedAccountInput.SelectedItem is not RecordedAccountChoice selected || _session.Archive is not { } archive || snapshot.State == ReplayPlaybackState.Failed || _session.LastError != null) return;
        // The history is built up to snapshot.EventsProcessed, so it covers only the replayed
        // prefix, and the title states that event count and position.
        new PortfolioEquityWindow($"{selected.Portfolio.Account} · {selected.Portfolio.Connection} · Replay prefix {snapshot.EventsProcessed} events · {snapshot.PositionUtc:u}", token => PortfolioEquityHistory.BuildAsync(_archive, archive, snapshot.EventsProcessed, selected.SourceId, selected.Portfolio.Account, selected.Portfolio.Connection, new PortfolioEquityConfiguration(), BuildIdentity.Version, token, snapshot.PositionUtc), GetReplayProtectedFiles(), _bundleLibrary?.BundleDirectory).Show(this);
    }

    async void ExportRecordedAccount(object? sender, RoutedEventArgs e) => await ExecuteAsync(async token =>
    {
        var snapshot = _session.Snapshot;
        var selected = snapshot.Portfolios.Select(item => new RecordedAccountChoice(item.SourceRecordingId, item.Portfolio))
            .FirstOrDefault(choice => choice.Key == (RecordedAccountInput.SelectedItem as RecordedAccountChoice)?.Key);
        if (selected == null || snapshot.State == ReplayPlaybackState.Failed || _session.LastError != null)
            throw new InvalidOperationException("Select a verified recorded account state first.");
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = "Export recorded account state",
            SuggestedFileName = "dornera-recorded-portfolio.json",
            DefaultExtension = "json"
        });
        if (file == null) return;
        // The status of each position uses the position P&L with the matching ConId; when no entry
        // matches, FirstOrDefault passes null.
        var accountStatus = PortfolioProjection.BrokerPnlStatus(selected.Portfolio, selected.Portfolio.AccountPnl, snapshot.PositionUtc);
        var positionStatuses = selected.Portfolio.Positions.Select(position => new
        {
            position.Instrument.ConId,
            status = PortfolioProjection.BrokerPnlStatus(selected.Portfolio, selected.Portfolio.PositionPnls.FirstOrDefault(pnl => pnl.ConId == position.Instrument.ConId), snapshot.PositionUtc)
        }).ToArray();
        // This export uses schema version 2 and adds the account and per-position P&L statuses and
        // estimates to the portfolio.
        await PublishReplayJsonAsync(file, new
        {
            schemaVersion = 2,
            application = BuildIdentity.Version,
            source = _session.Archive,
            replayPositionUtc = snapshot.PositionUtc,
            eventsProcessed = snapshot.EventsProcessed,
            recordingId = selected.SourceId,
            portfolio = selected.Portfolio,
            accountStatus,
            positionStatuses,
            pnlValuationContract = "Currency and valuation/reset timestamps are not supplied by the IB pnl/pnlSingle callbacks.",
            positionEstimates = selected.Portfolio.Positions.Select(position => PortfolioProjection.Estimate(position, selected.Portfolio.State == PortfolioState.Available ? snapshot.Instruments : Array.Empty<InstrumentRuntimeState>(), snapshot.PositionUtc)).ToArray()
        }, new JsonSerializerOptions { WriteIndented = true }, token);
    });

    void SetChoices(IReadOnlyList<ResolvedInstrument> instruments)
    {
        // This guard stops re-entry while the lists are being swapped.
        if (_updatingInstrumentChoices) return;
        // Backtest contracts fall back to the replay instruments when no separate backtest
        // instruments are set.
        var contracts = _backtestInstruments.Count == 0 ? instruments : _backtestInstruments;
        var sourceSignature = string.Join("|", instruments.Select(item => $"{item.StableKey}:{item.DisplaySymbol}:{item.Currency}:{item.SecurityType}:{item.ConId}"));
        var contractSignature = string.Join("|", contracts.Select(item => $"{item.StableKey}:{item.DisplaySymbol}:{item.LastTradeDateOrContractMonth}:{item.Multiplier}"));
        // The "#" joins the instrument and contract signatures. When nothing changed, the method
        // returns without refreshing readiness.
        var choiceSignature = sourceSignature + "#" + contractSignature;
        if (choiceSignature == _choiceSignature) return;
        _updatingInstrumentChoices = true;
        try
        {
            _choiceSignature = choiceSignature;
            var marketKey = (InstrumentInput.SelectedItem as ResolvedInstrument)?.StableKey;
            InstrumentInput.ItemsSource = instruments;
            InstrumentInput.SelectedItem = instruments.FirstOrDefault(item => item.StableKey == marketKey) ?? instruments.FirstOrDefault();
            // The current source and benchmark keys are captured before the lists change; when
            // nothing is selected, the previously remembered key is kept.
            _settingsSourceKey = (SourceInput.SelectedItem as ResolvedInstrument)?.StableKey ?? _settingsSourceKey;
            _settingsBenchmarkKey = (BenchmarkInput.SelectedItem as ResolvedInstrument)?.StableKey ?? _settingsBenchmarkKey;
            // Index 2 maps to GoldenPocketVariant and 1 to MaSlope, and any other index, including
            // -1, maps to BreakoutVariant.
            var strategy = StrategyInput.SelectedIndex == 2 ? BacktestStrategy.GoldenPocketVariant : StrategyInput.SelectedIndex == 1 ? BacktestStrategy.MaSlope : BacktestStrategy.BreakoutVariant;
            var projection = StrategyContractSelection.Project(
                contracts, strategy, _settingsSourceKey, _settingsBenchmarkKey,
                _settingsTemplate == null && _session?.Archive != null);
            SourceInput.ItemsSource = BenchmarkInput.ItemsSource = contracts;
            SourceInput.SelectedItem = projection.Source;
            BenchmarkInput.SelectedItem = projection.Benchmark;
            // Keys chosen by the projection are stored only when no key was remembered before.
            if (_settingsSourceKey == null) _settingsSourceKey = projection.Source?.StableKey;
            if (_settingsBenchmarkKey == null) _settingsBenchmarkKey = projection.Benchmark?.StableKey;
            var selectedStocks = AutoTradeStocksInput.SelectedItems.Cast<ResolvedInstrument>().Select(item => item.StableKey).ToArray();
            // With a template, order [A,B,C], missing [B] and selection [C,D], this yields
            // [B,C,D]: template keys that are still missing or still selected keep their order,
            // and other selected keys follow.
            if (_settingsTemplate != null && _missingSettingsStocks.Length > 0)
                selectedStocks = _settingsStockOrder
                    .Where(k => _missingSettingsStocks.Contains(k) || selectedStocks.Contains(k))
                    .Concat(selectedStocks.Where(k => !_settingsStockOrder.Contains(k)))
                    .ToArray();
            // Only STK contracts are offered; a selected key with no STK match in the new list is
            // dropped from the selection.
            AutoTradeStocksInput.ItemsSource = contracts.Where(item => item.SecurityType == "STK").ToArray();
            AutoTradeStocksInput.SelectedItems.Clear();
            foreach (var key in selectedStocks)
                if (AutoTradeStocksInput.ItemsSource.Cast<ResolvedInstrument>().FirstOrDefault(item => item.StableKey == key) is { } selectedStock)
                    AutoTradeStocksInput.SelectedItems.Add(selectedStock);
            if (_settingsTemplate != null)
            {
                _settingsStockOrder = selectedStocks;
                // Keys that match no STK contract are recorded as missing so they can be restored
                // when a later contract list contains them.
                _missingSettingsStocks = selectedStocks.Where(k => contracts.All(i => i.SecurityType != "STK" || i.StableKey != k)).ToArray();
                ShowMissingSettingsStocks();
            }
        }
        finally
        {
            _updatingInstrumentChoices = false;
        }
        // Readiness is refreshed after the flag is cleared, so it sees the final selections.
        RefreshBacktestReadiness();
    }

    void BacktestContractChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (_updatingInstrumentChoices) return;
        // Only user changes update the remembered keys, because SetChoices sets the flag while it
        // assigns selections.
        if (sender == SourceInput) _settingsSourceKey = (SourceInput.SelectedItem as ResolvedInstrument)?.StableKey;
        if (sender == BenchmarkInput) _settingsBenchmarkKey = (BenchmarkInput.SelectedItem as ResolvedInstrument)?.StableKey;
        RefreshBacktestReadiness();
    }

    void UpdateBacktestPresentation()
    {
        // Presentation changes only in focused backtest mode, where tab index 4 is the backtest
        // tab.
        if (!_focusedBacktest) return;
        var backtesting = MainTabs.SelectedIndex == 4;
        ReplayTransport.IsVisible = ReplaySeek.IsVisible = !backtesting;
        ReplayTitle.Text = backtesting ? BacktestTitle.Text + " · backtest" : "Replay & backtest";
        ReplaySubtitle.Text = backtesting
            ? "Configure the loaded recording, run its simulation and inspect signals, positions and results. No broker orders are sent."
            : "Inspect the recorded market and account state in this isolated replay.";
        Title = "DorneRa · " + ReplayTitle.Text + " · " + FileLabel.Text;
    }

    void RefreshBacktestReadiness()
    {
        // The method returns early while any of these controls is still null.
        if (RunBacktestButton == null || SourceInput == null || BenchmarkInput == null) return;
        var strategy = StrategyInput.SelectedIndex == 2 ? BacktestStrategy.GoldenPocketVariant : StrategyInput.SelectedIndex == 1 ? BacktestStrategy.MaSlope : BacktestStrategy.BreakoutVariant;
        // Readiness is projected from the items and selections currently in the source list, with
        // the final flag always false here.
        var projection = StrategyContractSelection.Project(
            SourceInput.Items.OfType<ResolvedInstrument>().ToArray(),
            strategy,
            (SourceInput.SelectedItem as ResolvedInstrument)?.StableKey,
            (BenchmarkInput.SelectedItem as ResolvedInstrument)?.StableKey,
            false);
        BacktestPairSummary.Text = projection.Message;
        // The run button is enabled only when no operation is busy, an archive is loaded and the
        // projection reports a ready pair.
        RunBacktestButton.IsEnabled = !_busy && _session?.Archive != null && projection.IsReady;
    }

    static string AdmissionAmount(decimal? value)
        => value?.ToString("N2", CultureInfo.CurrentCulture) ?? "Unavailable";
}
