/*
 * Keeps per-instrument presentation preferences and workspace card layout in step with the
 * selected quote card, and also handles shared settings, operator settings, language and
 * trade-analysis events. A presentation change is applied to the card right away and recorded as
 * pending. It is then saved under a semaphore: the code reloads the stored preferences, applies
 * the same change function again and saves the result, and on failure it rolls back. Layout edits
 * replace the whole `_layout` document, then project the active profile's geometry onto every card
 * and the events panel. After that the canvas bounds are recomputed and the selection-related
 * properties are notified.
 */
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Services;
using TALRIVO.Commercial;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Updater;
using Avalonia;
using Avalonia.Media;
using Avalonia.Threading;
using DorneRa.Desktop.Localization;
using TALRIVO.Persistence;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel
{
    [ObservableProperty] private bool _exchangeHoursShown;
    [ObservableProperty] private MarketAnalysisEntryViewModel? _selectedMarketAnalysis;

    /// <summary>
    /// Price-channel visibility of the selected card, persisted with the window layout.
    /// </summary>
    public bool SelectedInstrumentPriceChannelVisible
    {
        // Reads false when no card is selected.
        get => SelectedInstrument?.PriceChannelVisible ?? false;
        set
        {
            var card = SelectedInstrument;
            // A missing selection or an unchanged value returns before the layout is touched, so a
            // no-op set neither notifies nor persists.
            if (card is null || card.PriceChannelVisible == value) return;
            // The layout is an immutable record tree, so the key list is replaced through nested
            // `with` copies rather than changed in place.
            _layout = _layout with { Window = _layout.Window with { PriceChannelInstrumentKeys = UpdateChannelKeys(
                _layout.Window.PriceChannelInstrumentKeys, card.Instrument.StableKey, value) } };
            card.PriceChannelVisible = value;
            OnPropertyChanged(nameof(SelectedInstrumentPriceChannelVisible));
            // The persist task is not awaited, so the setter returns before the layout save
            // finishes.
            PersistLayoutOnlyAsync(false);
        }
    }

    /// <summary>
    /// Removes every case-insensitive match of the key and then adds it once if visible, so
    /// duplicates never build up. Example: ["ES","nq"], "NQ", false gives ["ES"]; ["nq"], "NQ",
    /// true gives ["NQ"]; null, "NQ", false gives null, because an empty list is stored as null.
    /// </summary>
    private static List<string>? UpdateChannelKeys(List<string>? current, string key, bool visible)
    {
        var keys = (current ?? []).Where(item => !StringComparer.OrdinalIgnoreCase.Equals(item, key)).ToList();
        if (visible) keys.Add(key);
        return keys.Count > 0 ? keys : null;
    }

    /// <summary>
    /// The change function itself is passed on, not its result, so the save path can apply it again
    /// to freshly loaded preferences; a change that leaves the chart settings equal to the current
    /// ones starts no save.
    /// </summary>
    private void QueueChartPresentationChange(
        System.Func<QuoteChartPreferences, QuoteChartPreferences> change)
    {
        var card = SelectedInstrument; if (card is null) return;
        var current = card.LatestState.Preferences.Chart;
        var optimistic = change(current);
        if (optimistic == current) return;
        _ = SaveChartPresentationAsync(card, change);
    }

    /// <summary>
    /// Lifts a chart-only change into a whole-preferences change and supplies a default status
    /// naming the symbol.
    /// </summary>
    private Task SaveChartPresentationAsync(InstrumentCardViewModel card,
        System.Func<QuoteChartPreferences, QuoteChartPreferences> change,
        string? status = null) => SaveInstrumentPresentationAsync(card,
        current => current with { Chart = change(current.Chart) },
        status ?? card.Instrument.DisplaySymbol + ": chart settings saved.");

    /// <summary>
    /// Completed saves are pruned before the new one is added, so the list holds only this
    /// operation and saves still in flight.
    /// </summary>
    private Task SaveInstrumentPresentationAsync(InstrumentCardViewModel card,
        System.Func<QuotePreferences, QuotePreferences> change, string status)
    {
        var operation = SaveInstrumentPresentationCoreAsync(card, change, status);
        _instrumentPresentationSaves.RemoveAll(task => task.IsCompleted);
        _instrumentPresentationSaves.Add(operation);
        return operation;
    }

    private async Task SaveInstrumentPresentationCoreAsync(InstrumentCardViewModel card,
        System.Func<QuotePreferences, QuotePreferences> change, string status)
    {
        // The stable key identifies the instrument both in the pending map and in storage.
        var key = card.Instrument.StableKey;
        var prior = card.LatestState.Preferences;
        var optimistic = change(prior);
        // The optimistic value stays in the pending map so that
        // `WithPendingInstrumentPresentation` can lay it over preferences that arrive from
        // elsewhere before this save settles.
        _pendingInstrumentPresentation[key] = optimistic;
        // The card is updated before waiting on the semaphore, so the UI shows the change even
        // while earlier saves are still queued.
        card.Apply(card.LatestState with { Preferences = optimistic });
        // The market pulse is refreshed only when the price display changed, because chart-only
        // edits don't affect it.
        if (optimistic.Display.PriceDisplay != prior.Display.PriceDisplay) _marketPulse.ApplyRuntime(card.LatestState);
        if (ReferenceEquals(SelectedInstrument, card)) UpdateSelectedInstrument(card);
        // The semaphore lets one load-change-save cycle run at a time. Two quick edits to the same
        // instrument therefore compose rather than the later one overwriting the earlier.
        await _instrumentPresentationUpdates.WaitAsync();
        try
        {
            var persisted = await _workspaceService.LoadPreferencesAsync(key);
            // The change is applied to what storage holds now, not to the optimistic value, so
            // edits saved by an earlier queued operation are kept.
            var saved = change(persisted);
            await _workspaceService.SavePreferencesAsync(saved);
            ApplySavedInstrumentPresentation(saved, card, key, optimistic);
            StatusMessage = status;
        }
        catch (Exception error)
        {
            // Rolls back to the stored preferences as they are now. If that reload also throws,
            // the error is swallowed and `prior` keeps the snapshot taken before the change.
            try { prior = await _workspaceService.LoadPreferencesAsync(key); } catch { }
            ApplySavedInstrumentPresentation(prior, card, key, optimistic);
            StatusMessage = card.Instrument.DisplaySymbol + ": instrument settings failed: " + error.Message;
        }
        finally { _instrumentPresentationUpdates.Release(); }
    }

    /// <summary>
    /// Only the pending chart settings and price-display setting are laid over the incoming
    /// preferences; other display fields come from `current`. Without a pending entry for the key,
    /// `current` is returned unchanged.
    /// </summary>
    private QuotePreferences WithPendingInstrumentPresentation(QuotePreferences current) =>
        _pendingInstrumentPresentation.TryGetValue(current.InstrumentKey, out var pending)
            ? current with { Chart = pending.Chart, Display = current.Display with {
                PriceDisplay = pending.Display.PriceDisplay } } : current;

    /// <summary>
    /// Raises change notifications for every chart-related selected-card property, so each bound
    /// control re-reads after a card switch or a save.
    /// </summary>
    private void NotifySelectedChartPresentation()
    {
        OnPropertyChanged(nameof(SelectedInstrumentChartRenderMode));
        OnPropertyChanged(nameof(SelectedInstrumentChartHighVisible));
        OnPropertyChanged(nameof(SelectedInstrumentChartLowVisible));
        OnPropertyChanged(nameof(SelectedInstrumentChartPreviousCloseVisible));
        OnPropertyChanged(nameof(SelectedInstrumentChartCurrentPriceVisible));
        OnPropertyChanged(nameof(SelectedInstrumentTrendChannelVisible));
        OnPropertyChanged(nameof(SelectedInstrumentPriceChannelVisible));
    }

    public event System.Action<InstrumentCardViewModel>? WorkspaceCardRevealRequested;

    /// <summary>
    /// The geometry of the active display profile; the other profiles stay in `_layout` but are not
    /// projected.
    /// </summary>
    private WorkspaceCardLayout ActiveLayout => WorkspaceLayouts.Geometry(_layout, _activeDisplayProfileId);

    /// <summary>
    /// One chip per profile, each showing whether that profile contains the selected card and
    /// whether it is the active profile; empty when nothing is selected.
    /// </summary>
    public IReadOnlyList<CardLayoutChip> SelectedInstrumentLayouts => SelectedInstrument is { } card
        ? WorkspaceLayouts.Profiles(_layout).Profiles.Select(profile => new CardLayoutChip(profile.Id,
            profile.Name, profile.Icon, profile.Shows(card.Instrument.StableKey),
            profile.Id == _activeDisplayProfileId)).ToArray()
        : [];

    public bool SelectedInstrumentShownHere => SelectedInstrument is { } card
        && WorkspaceLayouts.Shows(_layout, _activeDisplayProfileId, card.Instrument.StableKey);

    /// <summary>
    /// The button text switches between locating a card already shown here and showing it here.
    /// </summary>
    public string SelectedInstrumentLocateText => Loc.Text(
        SelectedInstrumentShownHere ? "Shell_LocateCard" : "Shell_ShowCardHere");

    /// <summary>
    /// Positions are projected before the bounds are recomputed, because the bounds are read from
    /// each card's canvas position.
    /// </summary>
    private void ProjectActiveLayout()
    {
        var layout = ActiveLayout;
        foreach (var card in Instruments) ProjectCard(card, layout);
        ProjectEventsCard(layout);
        UpdateWorkspaceCanvasBounds(); NotifySelectedInstrumentLayouts();
    }

    /// <summary>
    /// Used while dragging: cards get only their preview positions, while visibility and z-order
    /// stay as they are. The card whose key matches `floatingKey` is skipped so it stays under the
    /// pointer, and cards missing from the layout are left where they are.
    /// </summary>
    private void ProjectPreview(WorkspaceCardLayout layout, string floatingKey = "")
    {
        foreach (var card in Instruments)
        {
            if (string.Equals(card.Instrument.StableKey, floatingKey, StringComparison.OrdinalIgnoreCase)
                || layout.Find(card.Instrument.StableKey) is not { } persisted) continue;
            card.SetCanvasPosition(persisted.X, persisted.Y);
        }
        // The events panel uses the fixed key "panel:events" and follows the same skip-if-floating
        // rule as the cards.
        if (!string.Equals("panel:events", floatingKey, StringComparison.OrdinalIgnoreCase)
            && layout.Find("panel:events") is { } events) EventsCard.SetFrame(events);
        UpdateWorkspaceCanvasBounds();
    }

    private void ProjectCard(InstrumentCardViewModel card, WorkspaceCardLayout layout)
    {
        var key = card.Instrument.StableKey;
        // A card is visible in the workspace only when the active geometry has an entry for it.
        // Its position and z-order are copied only in that case.
        if (layout.Find(key) is { } persisted)
        {
            card.SetCanvasPosition(persisted.X, persisted.Y);
            card.ZIndex = persisted.ZIndex;
            card.WorkspaceVisible = true;
        }
        else card.WorkspaceVisible = false;
        // Auto-hide is read from the card entry of the whole document, not the active geometry, so
        // it holds whichever profile is shown.
        card.AutoHideEnabled = WorkspaceLayouts.FindCard(_layout, key)?.AutoHideEnabled == true;
    }

    public void ApplySharedSettings(WorkspaceLayoutDocument portable)
    {
        // `_initialized` is false while the shared settings are applied and is put back to its
        // earlier value in `finally`, even when a step throws. Any code that checks it during this
        // time sees the model as uninitialized.
        var initialized = _initialized;
        _initialized = false;
        try
        {
            RefreshLayoutConfiguration();
            // A three-way merge of the last received settings (or the current layout on first
            // receipt), the local layout and the incoming document. The incoming document then
            // becomes the baseline for the next merge.
            _layout = WorkspaceLayouts.Normalize(CloudSynchronizedSettingsStore
                .ApplyReceivedSettings(_sharedBaseline ?? _layout, _layout, portable));
            _sharedBaseline = portable;
            NotifyOperatorWindowSettingsChanged();
            OnPropertyChanged(nameof(AutoHideMinutes));
            LoadDisplayProfiles();
            WorkspaceTitle = _initialization.ResolveWorkspaceTitle(_layout);
            SelectedAppearanceTheme = AppearanceThemeOption.Resolve(_layout.Theme);
            LoadCardHeaderAppearance();
            QuoteLegendVisible = _layout.QuoteLegendVisible;
            // The stored highlight mode is applied as received, not the effective runtime mode,
            // so the sender's choice is not overwritten by this machine's fallback.
            _appearance.HighlightMode = _layout.QuoteHighlightMode;
            QuoteHighlightDurationMs = _layout.QuoteHighlightDurationMs;
            QuoteBidAskPriceHighlightEnabled = _layout.QuoteBidAskPriceHighlightEnabled;
            QuoteBidAskSizeHighlightEnabled = _layout.QuoteBidAskSizeHighlightEnabled;
            QuoteLastPriceHighlightEnabled = _layout.QuoteLastPriceHighlightEnabled;
            ApplyAudioSettings(_layout.Audio, persist: false);
            _marketPulse.ApplyLayout(_layout.MarketPulse);
            RefreshHeaderLayout();
            WorkspaceZoom = _layout.Window.WorkspaceZoom;
            _toolPane.ApplyWindowLayout(_layout.Window);
            ApplyOperationSettingsToUi(_layout.Operations);
            SelectedTimeZone = TimeZoneOptionViewModel.Resolve(AvailableTimeZones,
                _layout.Window.DisplayTimeZoneId);
            // Projection runs last, after the profiles and settings it depends on are loaded.
            ProjectActiveLayout();
        }
        finally { _initialized = initialized; }
    }

    /// <summary>
    /// Replaces the document and reprojects without persisting; the async variant below also saves
    /// the layout.
    /// </summary>
    private void ChangeLayouts(System.Func<WorkspaceLayoutDocument, WorkspaceLayoutDocument> change)
    {
        _layout = change(_layout);
        ProjectActiveLayout();
    }

    private async Task ChangeLayoutsAsync(System.Func<WorkspaceLayoutDocument, WorkspaceLayoutDocument> change)
    { ChangeLayouts(change); await PersistLayoutOnlyAsync(false); }

    /// <summary>
    /// Adds the card to the layout or resizes it there. Returns true when the layout changed.
    /// </summary>
    private bool ApplyCardLayout(InstrumentCardViewModel card)
    {
        var key = card.Instrument.StableKey;
        var before = _layout;
        // A card not yet in the layout is added at a free place found using the placement scan
        // width; a card already there is only resized.
        _layout = WorkspaceLayouts.FindCard(_layout, key) is null
            ? WorkspaceLayouts.AddCard(_layout, key, card.CardWidth, _activeDisplayProfileId,
                GetPlacementScanWidth())
            : WorkspaceLayouts.ResizeCard(_layout, key, card.CardWidth);
        // When the helpers return the same document instance, the layout counts as unchanged: only
        // this card is reprojected and false is returned.
        if (ReferenceEquals(before, _layout)) { ProjectCard(card, ActiveLayout); return false; }
        ProjectActiveLayout();
        return true;
    }

    private void UpdateWorkspaceCanvasBounds()
    {
        var layout = ActiveLayout;
        // Card frames use a fixed height of 184, while the events panel uses its real height.
        // During a drag, 184 extra is passed to the canvas.
        var frames = Instruments.Where(card => layout.Contains(card.Instrument.StableKey))
            .Select(card => new CardFrame(card.Instrument.StableKey, card.CanvasLeft, card.CanvasTop, card.CardWidth, 184, 0))
            .AsEnumerable();
        if (EventsCard.Visible) frames = frames.Append(new CardFrame(
            "panel:events", EventsCard.CanvasLeft, EventsCard.CanvasTop, EventsCard.Width, EventsCard.Height, 0));
        _workspaceCanvas.UpdateBounds(frames, _layoutDrag is null ? 0 : 184);
    }

    /// <summary>
    /// A null card is ignored; otherwise the card's current visibility in the active profile is
    /// flipped.
    /// </summary>
    private async Task ToggleWorkspaceCardVisibilityAsync(InstrumentCardViewModel? card)
    {
        if (card is null) return;
        await SetCardShownAsync(card, _activeDisplayProfileId, !card.WorkspaceVisible);
    }

    /// <summary>Shows or hides the card in the given layout profile.</summary>
    public async Task SetCardShownAsync(InstrumentCardViewModel card, string profileId, bool shown)
    {
        // A locked layout blocks changes only to the active profile; other profiles can still be
        // edited.
        if (LayoutLocked && profileId == _activeDisplayProfileId) return;
        var key = card.Instrument.StableKey;
        await ChangeLayoutsAsync(layout => shown
            ? WorkspaceLayouts.Show(layout, profileId, key, GetPlacementScanWidth())
            : WorkspaceLayouts.Hide(layout, profileId, key));
        // A card is revealed only when it was shown in the profile on screen.
        if (shown && profileId == _activeDisplayProfileId) RevealWorkspaceCard(card);
    }

    /// <summary>
    /// Toggles the instrument's card in the active layout and returns the resulting
    /// visibility (null when the instrument is absent).
    /// </summary>
    public async Task<bool?> ToggleCardFromMarketsAsync(string instrumentKey)
    {
        // Instrument keys are matched case-insensitively.
        var card = Instruments.FirstOrDefault(item => item.Instrument.StableKey.Equals(
            instrumentKey, StringComparison.OrdinalIgnoreCase));
        if (card is null) return null;
        var shown = !card.WorkspaceVisible;
        await SetCardShownAsync(card, _activeDisplayProfileId, shown);
        // After showing, the selection drawer opens on the instrument.
        if (shown) OpenSelectionDrawerForInstrument(card);
        // Returns the card's real visibility after the call, not the requested one. With the
        // layout locked, `SetCardShownAsync` returns early, so a hidden card reports false.
        return card.WorkspaceVisible;
    }

    private void RevealWorkspaceCard(InstrumentCardViewModel card)
    {
        // Hidden cards are neither flashed nor scrolled to.
        if (!card.WorkspaceVisible) return;
        card.FlashReveal();
        WorkspaceCardRevealRequested?.Invoke(card);
    }

    /// <summary>
    /// Toggles the selected quote card's membership in a single named layout.
    /// </summary>
    [RelayCommand]
    private Task ToggleSelectedInstrumentLayoutAsync(string? profileId)
    {
        // A missing selection, a null id or an id with no matching profile does nothing.
        if (SelectedInstrument is not { } card || profileId is null
            || WorkspaceLayouts.Profiles(_layout).Find(profileId) is null) return Task.CompletedTask;
        return SetCardShownAsync(card, profileId,
            !WorkspaceLayouts.Shows(_layout, profileId, card.Instrument.StableKey));
    }

    /// <summary>Shows the selected instrument in the active layout, or reveals it when already shown.</summary>
    [RelayCommand]
    private async Task LocateSelectedInstrumentAsync()
    {
        if (SelectedInstrument is not { } card) return;
        if (!SelectedInstrumentShownHere) await SetCardShownAsync(card, _activeDisplayProfileId, true);
        else RevealWorkspaceCard(card);
    }

    /// <summary>
    /// These three properties all depend on the selection and the layout together, so they are
    /// raised as a group.
    /// </summary>
    private void NotifySelectedInstrumentLayouts()
    {
        OnPropertyChanged(nameof(SelectedInstrumentLayouts));
        OnPropertyChanged(nameof(SelectedInstrumentShownHere));
        OnPropertyChanged(nameof(SelectedInstrumentLocateText));
    }

    public IReadOnlyList<LanguageOption> InterfaceLanguages => LocalizationService.Current.Languages;

    public LanguageOption SelectedInterfaceLanguage
    {
        // `First` expects the current language code to be among the options.
        get => InterfaceLanguages.First(option => option.Code == LocalizationService.Current.Language);
        set
        {
            if (value is null || value.Code == LocalizationService.Current.Language) return;
            // Only IO and access errors are caught; the property change is raised again so the
            // selector moves back to the language still in effect. Other exceptions propagate.
            try { LocalizationService.Current.ChangeLanguage(value.Code, persist: true); }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                StatusMessage = Loc.Format("Core_LanguageSaveFailed", error.Message);
                OnPropertyChanged(nameof(SelectedInterfaceLanguage));
            }
        }
    }

    private void OnInterfaceLanguageChanged(object? sender, EventArgs e)
    {
        foreach (var entry in MarketAnalyses) entry.RefreshLanguage();
        // PropertyChanged with an empty name deliberately invalidates source-generated
        // bindings whose outcomes are translation-table lookups.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Each section is notified only when its settings differ from the last value seen, and that
    /// value is cached for the next comparison.
    /// </summary>
    private void NotifyOperatorWindowSettingsChanged()
    {
        if (_lastEventsSettings != _layout.Window.EventsSettings)
        {
            _lastEventsSettings = _layout.Window.EventsSettings;
            OnPropertyChanged(nameof(EventsSettings));
        }
        if (_lastDebugSettings != _layout.Window.DebugSettings)
        {
            _lastDebugSettings = _layout.Window.DebugSettings;
            OnPropertyChanged(nameof(DebugSettings));
        }
    }

    public void RecordTradingAnalysis(TALRIVO.Domain.TradingJournalEntry entry,
        TALRIVO.Domain.TradingLedgerSnapshot ledger)
    {
        // Executions that don't project to an analysis are ignored. The key is built from
        // connection, account and execution id.
        var projected = TALRIVO.Application.Services.TradingAnalysisProjection.FromExecution(entry, ledger);
        if (projected is not null) AddTradeAnalysis(
            $"execution/{entry.Event.Connection}/{entry.Event.Account}/{entry.Event.Execution.ExecutionId}",
            projected);
    }
    /// <summary>
    /// Ordinal, case-sensitive keys.
    /// </summary>
    private readonly HashSet<string> _marketAnalysisKeys = new(StringComparer.Ordinal);

    private void AddTradeAnalysis(string key, TALRIVO.Domain.MarketAnalysisEvent entry)
    {
        void operation()
        {
            // Host and floating workspaces receive terminal events on their own UI threads,
            // so collection changes are queued to the Avalonia owner.
            // The list is cleared before adding, so it only ever holds the latest analysis.
            MarketAnalyses.Clear();
            _marketAnalysisKeys.Clear();
            _marketAnalysisKeys.Add(key);
            MarketAnalyses.Add(new MarketAnalysisEntryViewModel(entry, ResolveDisplayTimeZone()));
        }

        // Runs inline on the UI thread; from any other thread it is posted and runs later.
        if (Dispatcher.UIThread.CheckAccess()) operation();
        else Dispatcher.UIThread.Post(operation);
    }
    /// <summary>
    /// A missing settings object is replaced with defaults and normalized on every read.
    /// </summary>
    public TALRIVO.Domain.EventsWindowSettings EventsSettings => (_layout.Window.EventsSettings ?? new()).Normalize();
    public TALRIVO.Domain.DebugWindowSettings DebugSettings => (_layout.Window.DebugSettings ?? new()).Normalize();

    public IReadOnlyList<InstrumentRuntimeState> OtherOperationsSnapshot() =>
        _workspaceService.GetRuntimeSnapshot();

    /// <summary>Time zone used to present operation timestamps.</summary>
    public TimeZoneInfo OtherOperationsTimeZone => ResolveDisplayTimeZone();

    /// <summary>Imports downloaded trade evidence.</summary>
    public Task ImportTradeEvidenceAsync(IReadOnlyList<TradeEvidenceImport> evidence) =>
        _workspaceService.ImportTradeEvidenceAsync(evidence);

    public Task<string> LoadOtherOperationsAsync(string key, DateOnly date) =>
        _workspaceService.LoadOtherOperationsAsync(key, date);

    public IReadOnlyList<MarketCaptureQueueSnapshot> CaptureHealth => _workspaceService.GetCaptureHealth();

    public async Task SaveOperatorSettingsAsync(
        TALRIVO.Domain.EventsWindowSettings? events = null,
        TALRIVO.Domain.DebugWindowSettings? debug = null,
        bool? runtimeTrace = null)
    {
        // Each null argument leaves its section unchanged, so callers can save one section alone.
        if (events is not null) _layout = _layout with{Window=_layout.Window with{EventsSettings=events.Normalize()}};
        if (debug is not null) _layout = _layout with{Window=_layout.Window with{DebugSettings=debug.Normalize()}};
        if (runtimeTrace is { } enabled)
        {
            _layout = _layout with{PerformanceRuntimeLoggingEnabled=enabled};
            OnPropertyChanged(nameof(PerformanceRuntimeLoggingEnabled));
        }
        // Diagnostic recording is set up from the normalized debug settings before persisting, so
        // it takes effect even if the save fails.
        _workspaceService.ConfigureDiagnosticRecording(DebugSettings);
        RefreshLayoutConfiguration();
        // The in-memory layout is already updated, so a failed save still leaves the settings
        // active for this session, as the status text says.
        var persisted = await _persistence.PersistLayoutAsync(_layout,
            layout => _workspaceService.SaveLayoutAtRolloverRevisionAsync(layout, _appliedRolloverRevision));
        OperatorSettingsStatus = persisted.HasStatusMessage
            ? "Settings could not be saved; they apply to this session. " + persisted.StatusMessage
            : "Window settings saved.";
        NotifyOperatorWindowSettingsChanged();
        OnPropertyChanged(nameof(OperatorSettingsStatus));
    }

    /// <summary>
    /// Rows are sorted by name with ordinal comparison. The runtime snapshot is fetched once for
    /// each of the two counts.
    /// </summary>
    public IReadOnlyList<OperatorVariable> ReadOperatorVariables() =>
        new OperatorVariable[]
        {
            new("Session.State", _workspaceService.Session.State.ToString()),
            new("Session.Status", SessionStatusMessage),
            new("Session.ServerTime", SessionServerTimeText),
            new("Workspace.Name", _layout.WorkspaceName),
            new("Workspace.DisplayMode", DisplayMode.ToString()),
            new("Workspace.TimeZone", _layout.Window.DisplayTimeZoneId),
            new("Workspace.Instruments", Instruments.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)),
            new("Workspace.SelectedInstrument", SelectedInstrument?.Instrument.StableKey ?? "—"),
            new("Runtime.Subscribed", _workspaceService.GetRuntimeSnapshot().Count(s => s.IsSubscribed)
                .ToString(System.Globalization.CultureInfo.InvariantCulture)),
            new("Runtime.Stale", _workspaceService.GetRuntimeSnapshot().Count(s => s.IsStale)
                .ToString(System.Globalization.CultureInfo.InvariantCulture)),
            new("Journal.RecentDiagnostics", Diagnostics.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)),
            new("Events.RecentAnalyses", MarketAnalyses.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)),
            new("Operations.Recent", Operations.Count.ToString(System.Globalization.CultureInfo.InvariantCulture)),
            new("Audio.Enabled", AudioEnabled.ToString()),
            new("Audio.Volume", AudioVolumeLabel),
            new("Recording.RuntimeTrace", PerformanceRuntimeLoggingEnabled.ToString())
        }.OrderBy(row => row.Name, StringComparer.Ordinal).ToArray();

    public IReadOnlyList<int> InstrumentPriceDecimalOptions => _instrumentPriceDecimalOptions;

    public PriceDisplayModeOption SelectedInstrumentPriceDisplayMode
    {
        // Falls back to the first mode when nothing is selected or the stored mode matches no
        // option.
        get => InstrumentPriceDisplayModes.FirstOrDefault(option =>
            option.Mode == SelectedInstrument?.LatestState.Preferences.Display.PriceDisplay?.Mode)
            ?? InstrumentPriceDisplayModes[0];
        set
        {
            if (value is null || SelectedInstrument is not { } card
                || value == SelectedInstrumentPriceDisplayMode) return;
            var current = card.LatestState.Preferences.Display.PriceDisplay;
            // Decimals come from the stored setting, else the format's decimals, else
            // `ManualPriceLimit`, and are clamped to [0, limit]. Example: with limit 4, a stored 6
            // gives 4; with nothing stored or formatted, the result is 4.
            var decimals = Math.Clamp(current?.Decimals ?? card.PriceDisplayFormat.Decimals ??
                card.ManualPriceLimit, 0, card.ManualPriceLimit);
            SavePriceDisplay(card, new(value.Mode, decimals));
        }
    }

    public bool IsSelectedInstrumentPriceManual =>
        SelectedInstrumentPriceDisplayMode.Mode == QuotePriceDisplayMode.Manual;

    public int? SelectedInstrumentPriceDecimals
    {
        // A missing setting reads as 0; with no selection the value is null.
        get => SelectedInstrument is { } card
            ? Math.Clamp(card.LatestState.Preferences.Display.PriceDisplay?.Decimals ?? 0, 0,
                card.ManualPriceLimit) : null;
        set
        {
            // Only accepted in manual mode and within 0 to `ManualPriceLimit`. Any other value, or
            // the same value, is ignored without saving.
            if (value is not { } decimals || SelectedInstrument is not { } card
                || !IsSelectedInstrumentPriceManual || decimals < 0
                || decimals > card.ManualPriceLimit || decimals == SelectedInstrumentPriceDecimals) return;
            SavePriceDisplay(card, new(QuotePriceDisplayMode.Manual, decimals));
        }
    }

    public string SelectedInstrumentPriceExample
    {
        get
        {
            // With no selection the example is empty. Missing or non-positive bid and ask values
            // are shown as "—".
            if (SelectedInstrument is not { } card) return string.Empty;
            return Loc.Format("Shell_PriceDisplayExample",
                card.PriceDisplayFormat.Format(Positive(card.LatestState.Quote?.Bid), "—"),
                card.PriceDisplayFormat.Format(Positive(card.LatestState.Quote?.Ask), "—"));
        }
    }

    /// <summary>
    /// Maps zero and negative prices to null, so they use the placeholder text.
    /// </summary>
    private static decimal? Positive(decimal? value) => value is > 0 ? value : null;

    /// <summary>
    /// The returned task is dropped, so the save runs in the background and reports its result
    /// through `StatusMessage`.
    /// </summary>
    private void SavePriceDisplay(InstrumentCardViewModel card, QuotePriceDisplayPreferences setting)
        => SaveInstrumentPresentationAsync(card, current => current with{Display=
            current.Display with{PriceDisplay=setting}},
            Loc.Format("Shell_PriceDisplaySaved", card.Instrument.DisplaySymbol));
}
