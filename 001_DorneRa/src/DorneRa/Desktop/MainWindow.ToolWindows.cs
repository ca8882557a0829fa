/*
 * Holds the main window's handling of its tool windows and lifecycle overlay. It finishes or
 * cancels the events card's drag and resize gestures, and it opens the secondary windows. Most of
 * these are single-instance: a field holds the open window, its Closed handler clears the field,
 * and asking again only activates it. Session tapes are kept one per instrument in a dictionary.
 * Callbacks handed to child windows route back through the main window's own open handlers, so one
 * window can bring up another. It also drives the startup and shutdown progress overlay and
 * forwards trading journal events to the view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using TALRIVO.Application.Updates;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using DorneRa.Desktop.Controls;
using DorneRa.Desktop.ViewModels;
using TALRIVO.Domain;
using TALRIVO.Persistence;
using TALRIVO.Updater;
using DorneRa.Desktop.Localization;
using Velopack;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Velopack.Locators;

namespace DorneRa.Desktop;

public partial class MainWindow : Window
{
    /// <summary>
    /// Ends a move or resize. A press that never started a gesture only releases capture. A started
    /// one reports the card's current width and height for a resize, or its canvas position for a
    /// move, so the view model can persist it.
    /// </summary>
    async void OnEventsCardPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel viewModel || _eventsCardGesture == EventsCardGesture.None) return;
        // The gesture state is copied first because ReleaseEventsCardCapture resets both fields to
        // None and false.
        EventsCardGesture gesture = _eventsCardGesture;
        bool started = _eventsCardGestureStarted;
        ReleaseEventsCardCapture(e.Pointer);
        EventsCardView.ClearValue(TransitionsProperty);
        e.Handled = true;
        if (!started)
            return;
        if (gesture == EventsCardGesture.Resize)
            await viewModel.CompleteEventsCardResizeAsync(viewModel.EventsCard.Width, viewModel.EventsCard.Height);
        else
            await viewModel.CompleteEventsCardMoveAsync(viewModel.EventsCard.CanvasLeft, viewModel.EventsCard.CanvasTop);
    }
    /// <summary>
    /// Treats losing capture from outside as an abandoned gesture and asks the view model to revert
    /// a started edit. Loss caused by this code's own release is skipped through the
    /// _releasingEventsCardCapture flag.
    /// </summary>
    void OnEventsCardPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
    {
        if (_releasingEventsCardCapture || _eventsCardGesture == EventsCardGesture.None) return;
        EventsCardView.ClearValue(TransitionsProperty);
        if (_eventsCardGestureStarted && DataContext is MainWindowViewModel viewModel)
            viewModel.CancelEventsCardEdit();
        _eventsCardGesture = EventsCardGesture.None;
        _eventsCardGestureStarted = false;
    }
    void ReleaseEventsCardCapture(IPointer pointer)
    {
        // The flag stays raised only while capture is dropped, so the capture-lost handler that
        // this release may trigger returns early. The finally block clears it even if Capture
        // throws.
        _releasingEventsCardCapture = true;
        try { pointer.Capture(null); }
        finally { _releasingEventsCardCapture = false; }
        _eventsCardGesture = EventsCardGesture.None;
        _eventsCardGestureStarted = false;
    }
    void OnCustomizeHeader(object? sender, RoutedEventArgs e) => OpenHeaderSettings();
    /// <summary>
    /// The owner defaults to the main window. The Parameters window passes itself so the settings
    /// window sits above it.
    /// </summary>
    void OpenHeaderSettings(Window? owner = null)
    {
        if (DataContext is not MainWindowViewModel viewModel) return;
        if (_headerSettings is not null)
        {
            _headerSettings.Activate();
            return;
        }
        _headerSettings = new HeaderSettingsWindow(viewModel);
        _headerSettings.Closed += (_, _) => _headerSettings = null;
        _headerSettings.Show(owner ?? this);
    }
    /// <summary>
    /// Builds the snapshot used by the legacy exchange window. It throws when no session desk
    /// exists. Cancellation is checked only after the preset capture completes. Portfolio
    /// collections and each instrument's daily bars are put into new arrays with ToArray.
    /// Accounting is null unless the trading window exists.
    /// </summary>
    async Task<LegacyCurrentSnapshot> CaptureLegacyCurrentAsync(CancellationToken token)
    {
        SessionDeskController desk = _sessionDesk ?? throw new InvalidOperationException(Loc.Text("Core_CurrentWorkstationIsUnavailable_ef44b2"));
        WorkspacePreset preset = await desk.CapturePresetAsync(Loc.Text("Core_LegacyExportCapture_7b9578"));
        token.ThrowIfCancellationRequested();
        PortfolioSnapshot? portfolio = _portfolioService?.Snapshot;
        if (portfolio is not null)
            portfolio = portfolio with { Values = portfolio.Values.ToArray(), Positions = portfolio.Positions.ToArray(), PositionPnls = portfolio.PositionPnls.ToArray() };
        TradingLedgerSnapshot? ledger = _tradingService?.Snapshot;
        TradeAccountingReport? accounting = _tradingWindow?.CaptureAccountingReport(ledger);
        return new LegacyCurrentSnapshot(
            DateTimeOffset.UtcNow,
            preset,
            desk.Instruments.Select(state => state with { DailyBars = state.DailyBars.ToArray() }).ToArray(),
            portfolio,
            accounting,
            ledger);
    }
    /// <summary>
    /// Runs the refresh on the UI thread, posting it when raised elsewhere. The returned task is
    /// not awaited, so failures are caught inside the refresh itself.
    /// </summary>
    void OnUiLanguageChanged(object? sender, EventArgs e)
    {
        if (Dispatcher.UIThread.CheckAccess()) RefreshUiLanguageAsync();
        else Dispatcher.UIThread.Post(() => RefreshUiLanguageAsync());
    }
    async Task RefreshUiLanguageAsync()
    {
        try
        {
            // Nothing is re-localized once shutdown has begun.
            if (_shutdownStarted || _shutdownCompleted)
                return;
            // A presented update is shown again so its texts pick up the new language; otherwise
            // only the update card's tooltip is cleared.
            if (_presentedUpdateSnapshot is { } update)
                PresentUpdate(update);
            else
                RefreshUpdateCardToolTip(null);
            if (_sessionRecovery is not null && DataContext is MainWindowViewModel workspace)
                workspace.RecoveryControlText = _sessionRecovery.IsPaused ? Loc.Text("Core_Resume_d640c7") : Loc.Text("Core_Pause_858e4b");
            // Labels are pushed to the chart only after its document has loaded, since messages
            // sent earlier would have no page to receive them.
            if (_chartDocumentLoaded)
                await SendChartMessageAsync(new ChartBridgeMessage("setLabels", null, null, null, null, 0L, "", ChartEngineDocumentBuilder.Labels(), LocalizationService.Current.ResolvedLanguage, null, false));
        }
        catch (Exception ex) { Trace.WriteLine($"Language refresh failed: {ex.Message}"); }
    }
    /// <summary>
    /// Needs a non-blank workstation root. Each callback opens its target window through the usual
    /// handler, then throws if that window still does not exist, for example when its prerequisites
    /// are missing.
    /// </summary>
    void OpenLegacyExchange()
    {
        string? root = _sessionDesk?.WorkstationRoot;
        if (_shutdownStarted || string.IsNullOrWhiteSpace(root)) return;
        if (_legacyExchangeWindow is not null) { _legacyExchangeWindow.Activate(); return; }
        _legacyExchangeWindow = new LegacyExchangeWindow(
            root,
            controller: _sessionDesk,
            openPreset: async preset =>
            {
                OnOpenSessionDesk(this, new RoutedEventArgs());
                if (_sessionDeskWindow is not null) await _sessionDeskWindow.ShowPresetAsync(preset.Id);
            },
            openDaily: async copyId =>
            {
                OnOpenMarkets(this, new RoutedEventArgs());
                if (_marketsWindow is null) throw new InvalidOperationException(Loc.Text("Core_MarketsIsUnavailable_4fd9d6"));
                await _marketsWindow.ShowLegacyHistoryAsync(copyId);
            },
            openAccounts: async copyId =>
            {
                OnOpenPortfolio(this, new RoutedEventArgs());
                if (_portfolioWindow is null) throw new InvalidOperationException(Loc.Text("Core_AccountsIsUnavailable_da7daa"));
                await _portfolioWindow.ShowLegacyAccountHistoryAsync(copyId);
            },
            openTrades: async copyId =>
            {
                OnOpenTrading(this, new RoutedEventArgs());
                if (_tradingWindow is null) throw new InvalidOperationException(Loc.Text("Core_TradingIsUnavailable_aa58ce"));
                await _tradingWindow.ShowLegacyTradeHistoryAsync(copyId);
            },
            captureCurrent: CaptureLegacyCurrentAsync);
        _legacyExchangeWindow.Closed += (_, _) => _legacyExchangeWindow = null;
        _legacyExchangeWindow.Show(this);
    }
    /// <summary>
    /// Also needs a workstation root. Reviewing a legacy source opens or activates the legacy
    /// exchange window first and throws if it could not be created.
    /// </summary>
    void OpenWorkspaceBackups()
    {
        string? root = _sessionDesk?.WorkstationRoot;
        if (_shutdownStarted || string.IsNullOrWhiteSpace(root)) return;
        if (_workspaceBackupsWindow is not null) { _workspaceBackupsWindow.Activate(); return; }
        _workspaceBackupsWindow = new WorkstationBackupWindow(
            root,
            _sessionDesk,
            openLegacySource: async id =>
            {
                OpenLegacyExchange();
                if (_legacyExchangeWindow is null) throw new InvalidOperationException(Loc.Text("Core_LegacySourceReviewIsUnavailable_469105"));
                await _legacyExchangeWindow.ShowSourceCopyAsync(id);
            });
        _workspaceBackupsWindow.Closed += (_, _) => _workspaceBackupsWindow = null;
        _workspaceBackupsWindow.Show(this);
    }
    void OnOpenParameters(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        if (_parametersWindow is not null) { _parametersWindow.Activate(); return; }
        // Callbacks passed as null tell the Parameters window that a feature is unavailable:
        // presets without a session desk, and backups and legacy exchange without a workstation
        // root.
        _parametersWindow = new ParametersWindow(
            workspace,
            async () =>
            {
                // The tool pane height and desk window layouts are captured before persisting, so
                // the saved state reflects the current arrangement. The status then prefers the
                // cloud synchronization message and falls back to a locally saved notice.
                CaptureToolPaneHeight(workspace);
                CaptureDeskWindowLayouts();
                await workspace.PersistWindowStateAsync(this);
                workspace.StatusMessage = _cloudSettings?.SynchronizationState.Message ?? Loc.Text("Core_WorkspaceSavedLocally_221a4a");
            },
            () => OnOpenAudio(this, new RoutedEventArgs()),
            _sessionDesk is null ? null : () =>
            {
                OnOpenSessionDesk(this, new RoutedEventArgs());
                _sessionDeskWindow?.ShowPresets();
            },
            string.IsNullOrWhiteSpace(_sessionDesk?.WorkstationRoot) ? null : OpenWorkspaceBackups,
            string.IsNullOrWhiteSpace(_sessionDesk?.WorkstationRoot) ? null : OpenLegacyExchange,
            () => OnOpenStorage(this, new RoutedEventArgs()),
            () => OpenHeaderSettings(_parametersWindow));
        _parametersWindow.Closed += (_, _) => _parametersWindow = null;
        // Registration under "Parameters" lets this window take part in desk window layout capture
        // alongside the others.
        RegisterDeskWindow(_parametersWindow, "Parameters");
        _parametersWindow.Show(this);
    }
    internal void ConfigureSessionTape(DailySqliteMarketDataArchiveStore archive) => _sessionTapeHistory = new SessionTapeHistory(archive);
    /// <summary>
    /// Only a menu item whose CommandParameter is an instrument card opens a tape, and only after
    /// ConfigureSessionTape has supplied an archive. Windows are keyed by the instrument's stable
    /// key, so a second request for the same instrument activates the existing one.
    /// </summary>
    void OnOpenSessionTape(object? sender, RoutedEventArgs e)
    {
        if (_sessionTapeHistory is null || sender is not MenuItem { CommandParameter: InstrumentCardViewModel card }) return;
        string key = card.Instrument.StableKey;
        if (_sessionTapeWindows.TryGetValue(key, out SessionTapeWindow? existing)) { existing.Activate(); return; }
        var window = new SessionTapeWindow(card, _sessionTapeHistory);
        _sessionTapeWindows.Add(key, window);
        // Removing the entry on close lets the next request for this key create a fresh window.
        window.Closed += (_, _) => _sessionTapeWindows.Remove(key);
        window.Show(this);
    }
    /// <summary>
    /// Step 0 decides once whether cloud steps are shown, from whether any cloud service is
    /// configured, and later steps reuse that value. The mode is Restart when an update restart was
    /// requested, otherwise Shutdown.
    /// </summary>
    async Task ShowShutdownStepAsync(int step, string? detailKey = null)
    {
        if (!IsVisible) return;
        if (step == 0)
            _shutdownIncludesCloud = _marketCloud is not null || _tradeSync is not null || _cloudSettings is not null;
        LifecycleOverlay.ShowClosingStep(step, _updateRestartRequested ? LifecycleProgressMode.Restart : LifecycleProgressMode.Shutdown, _shutdownIncludesCloud, detailKey);
        await PresentLifecycleProgressAsync();
    }
    async Task ShowStartupStepAsync(
        StartupProgressStep step,
        bool includeTws,
        string? detailKey = null,
        params object[] detailArgs)
    {
        // Startup progress is dropped once shutdown has begun so it cannot overwrite the closing
        // steps.
        if (_shutdownStarted || !IsVisible) return;
        LifecycleOverlay.ShowStartupStep(step, includeTws, detailKey, detailArgs);
        await PresentLifecycleProgressAsync();
    }
    void ResetLifecycleProgress()
    {
        LifecycleOverlay.IsVisible = false;
        RootLayoutGrid.IsEnabled = true;
        FloatingDrawerHandle.IsEnabled = true;
    }
    /// <summary>
    /// The remote client is optional and is passed through to the storage window as given.
    /// </summary>
    public void ConfigureStorage(LocalMarketStorage storage, MarketCloudSync cloud, ICloudStorageClient? remote = null)
    {
        _storage = storage;
        _storageCloud = cloud;
        _remoteStorage = remote;
    }
    void OnOpenStorage(object? sender, RoutedEventArgs e)
    {
        if (_storage is null) return;
        // The existing storage window is shown before it is activated, which brings it back if it
        // was hidden rather than closed.
        if (_storageWindow is not null) { _storageWindow.Show(); _storageWindow.Activate(); return; }
        // Opening a cloud recording routes through the replay window and only proceeds when that
        // window is a ReplayRecordsWindow.
        _storageWindow = new StorageWindow(_storage, _storageCloud, _remoteStorage, async entry =>
        {
            OnOpenReplay(this, new RoutedEventArgs());
            if (_replayWindow is ReplayRecordsWindow replayWindow)
                await replayWindow.ShowCloudRecordingAsync(entry);
        });
        _storageWindow.Closed += (_, _) => _storageWindow = null;
        RegisterDeskWindow(_storageWindow, "Storage");
        _storageWindow.Show(this);
    }
    /// <summary>
    /// Detaches any earlier handler from the current trading service before subscribing the new
    /// one. Each event is posted to the UI thread, and it is ignored if the trading service has
    /// since changed or the handler was detached.
    /// </summary>
    void ConfigureTradingAnalyses(TradingObservationService service)
    {
        if (_onTradingAnalysis is not null && _tradingService is not null)
            _tradingService.LiveJournalCommitted -= _onTradingAnalysis;
        _onTradingAnalysis = (entry, snapshot) => Dispatcher.UIThread.Post(() =>
        {
            if (_tradingService != service || _onTradingAnalysis is null)
                return;
            if (DataContext is MainWindowViewModel workspace)
                workspace.RecordTradingAnalysis(entry, snapshot);
        });
        service.LiveJournalCommitted += _onTradingAnalysis;
        // Removing before adding keeps a single DetachTradingAnalyses subscription when this is
        // configured more than once.
        Closed -= DetachTradingAnalyses;
        Closed += DetachTradingAnalyses;
    }
    void DetachTradingAnalyses(object? sender, EventArgs e)
    {
        if (_onTradingAnalysis is not null && _tradingService is not null)
            _tradingService.LiveJournalCommitted -= _onTradingAnalysis;
        _onTradingAnalysis = null;
    }
    /// <summary>
    /// Stores a factory instead of a window, so the trading desk is built on first open. The order
    /// context is read at that moment and is null if no order commands exist.
    /// </summary>
    public void ConfigureTradingDesk(MarketOpportunityService scan, ITradingDeskStore settings, Func<BrokerSessionSnapshot> session)
    {
        _createTradingDesk = () => new TradingDeskWindow(scan, settings, session,
            _orderCommands is { } orders ? orders.GetContext : null,
            OpenTradingInstrument,
            (key, direction) =>
            {
                OnOpenOrderDesk(this, new RoutedEventArgs());
                // Seeding reports false when the order desk did not open or rejected the quote.
                return _orderDeskWindow?.SeedManualQuote(key, direction) == true;
            },
            () => OnOpenTrading(this, new RoutedEventArgs()));
        // Closing the main window also closes an open trading desk.
        Closed += (_, _) => _tradingDeskWindow?.Close();
    }
    void OnOpenTradingDesk(object? sender, RoutedEventArgs args)
    {
        if (_createTradingDesk is null) return;
        if (_tradingDeskWindow is not null) { _tradingDeskWindow.Show(); _tradingDeskWindow.Activate(); return; }
        _tradingDeskWindow = _createTradingDesk();
        _tradingDeskWindow.Closed += (_, _) => _tradingDeskWindow = null;
        _tradingDeskWindow.Show(this);
    }
    /// <summary>
    /// Matches the key against each card's stable key, ignoring case, and does nothing for an
    /// unknown key. A match opens the selection drawer and the lightweight chart for that card,
    /// then brings the main window forward.
    /// </summary>
    void OpenTradingInstrument(string key)
    {
        if (DataContext is not MainWindowViewModel workspace) return;
        InstrumentCardViewModel? card = workspace.Instruments
            .FirstOrDefault(card => card.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase));
        if (card is null) return;
        workspace.OpenSelectionDrawerForInstrument(card);
        workspace.ShowChart(card, "lightweight");
        Activate();
    }
}
