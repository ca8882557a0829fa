/*
 * Holds the main window's command handlers and the background listeners that read the workspace
 * service's runtime, session, diagnostic and operation streams. Runtime states arrive on a
 * background loop and are coalesced per instrument key in _pendingRuntimeStates under
 * _runtimeUiGate. At most one flush is scheduled at a time, is posted to the UI dispatcher, and is
 * throttled by RuntimeUiFlushMinimumInterval. A flush drops its batch while
 * _synchronizingWorkspace is set or a rollover is running or not yet applied, which is why
 * disconnect and instrument removal set that flag around their work. UpsertCard is shared by the
 * flush and by search-add materialization.
 */
using System.Diagnostics;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using TALRIVO.Domain;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// Sends the inverse of the reviewed session's write flag for the same broker identity and
    /// accounts. Session details are refreshed once while the request is pending and again in
    /// finally, even when the request fails.
    /// </summary>
    private async Task ToggleRealAccountApiWritesAsync()
    {
        // Captured before the request so the catch block can tell whether the session it failed
        // for is still the current one.
        var session = _serverSession.ReviewedSession;
        try
        {
            _serverSession.ClearPermissionFailure();
            var pending = _workspaceService.SetApiWritesEnabledAsync(
                BrokerConnectionIdentity.From(session),
                session.ManagedAccounts,
                !session.ApiWriteRequestsAllowed);
            RefreshSessionDetails();
            await pending;
        }
        catch (Exception exception)
        {
            StatusMessage = exception.Message;
            var current = _workspaceService.Session;
            // A failure is only recorded as a permission failure when the connection time and
            // managed accounts still match; if the session reconnected or its accounts changed
            // meanwhile, only the status message is set.
            var unchanged = current.ConnectedAtUtc == session.ConnectedAtUtc &&
                current.ManagedAccounts == session.ManagedAccounts;
            // When the service's own access check reports restricted, unknown or failed, its
            // message is preferred over the exception text.
            if (unchanged)
                _serverSession.SetPermissionFailure(
                    current.ApiWriteAccessCheck is ApiWriteAccessCheck.RestrictedOrUnknown or
                        ApiWriteAccessCheck.RequestFailed
                        ? current.ApiWriteAccessMessage
                        : exception.Message);
        }
        finally
        {
            RefreshSessionDetails();
            // RealAccountApiWritesEnabled is raised explicitly because the write flag changes
            // through the session rather than through a setter.
            OnPropertyChanged(nameof(RealAccountApiWritesEnabled));
        }
    }

    /// <summary>
    /// CloseAwayAsync runs before the synchronizing flag is set. While the flag is set, runtime
    /// flushes discard their states.
    /// </summary>
    /// <summary>
    /// The workspace listeners keep running across the disconnect (their lifecycle ends with the
    /// view model), so the disconnected UI keeps receiving updates.
    /// </summary>
    private async Task DisconnectAsync()
    {
        // The flag is set before analyses are cleared and the service disconnects, so any runtime
        // flush that runs meanwhile discards pending states instead of recreating cards. It is
        // cleared only after the final refresh.
        _synchronizingWorkspace = true;
        try
        {
            MarketAnalyses.Clear();
            // The session command receives the service's disconnect method and a getter for the
            // current session; its result supplies the status text.
            var result = await _sessionCommands.DisconnectAsync(
                _workspaceService.DisconnectAsync,
                () => _workspaceService.Session);
            StatusMessage = result.StatusMessage;
        }
        catch (Exception exception)
        {
            StatusMessage = $"TALRIVO App API connection failed: {exception.Message}";
        }
        finally
        {
            RefreshSessionDetails();
            _synchronizingWorkspace = false;
        }
    }

    /// <summary>
    /// Faulted appears in both CanConnect and CanDisconnect, so a faulted session can be either
    /// retried or torn down.
    /// </summary>
    private bool CanConnect() => _workspaceService.Session.State is
        BrokerConnectionState.Disconnected or BrokerConnectionState.Faulted;

    private bool CanDisconnect() => _workspaceService.Session.State is
        BrokerConnectionState.Connecting or BrokerConnectionState.Connected or
        BrokerConnectionState.Reconnecting or BrokerConnectionState.Faulted;

    private async Task SearchAsync()
    {
        StatusMessage = await _searchCommand.SearchAsync(_search, _workspaceService.SearchAsync);
    }

    /// <summary>
    /// Resolves the selected search result and adds it through _workspaceAdd, which is given the
    /// current cards, the session state and the watchlist-save and subscribe methods. A result
    /// without a status message ends here silently.
    /// </summary>
    private async Task AddSelectedSearchResultAsync()
    {
        var result = await _workspaceAddSelected.AddSelectedAsync(
            SelectedSearchResult,
            () => _search.ResolveSelectedAsync(_workspaceService.ResolveAsync),
            resolved => _workspaceAdd.AddResolvedAsync(
                resolved,
                Instruments,
                _instrumentCards.Cards,
                _workspaceService.Session.State,
                _workspaceService.SaveWatchlistAsync,
                _workspaceService.SubscribeAsync));
        if (!result.HasStatusMessage)
            return;

        // No add result means the add did not produce cards, so only its status message is shown.
        if (result.AddResult is null)
        {
            StatusMessage = result.StatusMessage;
            return;
        }

        // The materializer creates or updates cards through UpsertCard and can look up existing
        // ones, so the added instrument gets a card before the runtime flush delivers it.
        var materialization = _workspaceAddMaterializer.Materialize(
            result.AddResult,
            _instrumentCards.Contains,
            state => UpsertCard(state),
            FindInstrumentCard);
        var selectedInstrument = materialization.SelectedInstrument;
        if (selectedInstrument is not null)
            SelectedInstrument = selectedInstrument;

        // The layout is saved without an audio report, and only when the materializer says the
        // layout changed.
        if (materialization.ShouldPersistLayout)
            await PersistLayoutOnlyAsync(reportAudio: false);
        StatusMessage = materialization.StatusMessage;
    }

    private async Task RemoveSelectedInstrumentAsync()
    {
        var card = SelectedInstrument;
        if (card is null)
            return;

        // The key is read before removal because the card is then dropped from the collection and
        // the layout by that key.
        var key = card.Instrument.StableKey;
        // Without this flag, a flush running during the unsubscribe could upsert the removed
        // instrument's card again. The flag is cleared in finally; if RemoveAsync throws, the card
        // and layout entry stay and the exception propagates.
        _synchronizingWorkspace = true;
        try
        {
            await _workspaceRemove.RemoveAsync(
                card,
                Instruments,
                _workspaceService.Session.State,
                _workspaceService.UnsubscribeAsync,
                _workspaceService.SaveWatchlistAsync);
            _instrumentCards.Remove(card);
            _layout = WorkspaceLayouts.RemoveCard(_layout, key);
            await PersistLayoutOnlyAsync();
        }
        finally
        {
            _synchronizingWorkspace = false;
        }
        // Selects the first remaining card, or null when the workspace is empty.
        SelectedInstrument = _instrumentCards.FirstOrDefault();
        RefreshWorkspaceSummary();
        StatusMessage = $"{card.Instrument.DisplaySymbol} stream unsubscribed and card removed from the workspace.";
    }

    /// <summary>
    /// Hides a market pulse item by setting Enabled to false on its definition rather than deleting
    /// it, then applies the layout to the pulse and the header and saves it.
    /// </summary>
    private async Task RemoveMarketPulseItemAsync(MarketPulseItemViewModel? item)
    {
        if (item is null)
            return;

        var existing = _layout.MarketPulse.Normalize();
        // Every definition with the item's role is disabled; the role must be present in the
        // normalized list, since First throws otherwise.
        var disabledItems = existing.Items.Select(
                definition => definition.Role == item.Role
                    ? definition with { Enabled = false }
                    : definition)
            .ToList();
        var disabled = disabledItems.First(definition => definition.Role == item.Role);
        _layout = _layout with { MarketPulse = existing with { Items = disabledItems } };
        _marketPulse.ApplyLayout(_layout.MarketPulse);
        RefreshHeaderLayout();
        await PersistLayoutOnlyAsync(reportAudio: false);

        // An empty or whitespace resolved key skips the lookup; otherwise the runtime snapshot is
        // searched with a case-insensitive key match.
        var removedState = string.IsNullOrWhiteSpace(disabled.ResolvedInstrumentKey) ? null
            : _workspaceService.GetRuntimeSnapshot().FirstOrDefault(state =>
                state.Instrument.StableKey.Equals(
                    disabled.ResolvedInstrumentKey,
                    StringComparison.OrdinalIgnoreCase));
        // Only a system instrument is unsubscribed; a key that is also a regular workspace
        // instrument keeps its subscription for its card.
        if (removedState is { IsSystemInstrument: true })
        {
            await _workspaceService.UnsubscribeAsync(
                disabled.ResolvedInstrumentKey!);
        }
        StatusMessage = $"{item.Label} removed from market pulse.";
    }

    private bool CanAddSelectedSearchResult() => _search.CanAddSelectedSearchResult;

    private bool CanRemoveSelectedInstrument()
    {
        return _selection.CanRemove(SelectedInstrument);
    }

    private void SelectInstrument(InstrumentCardViewModel card)
    {
        var selection = _selection.Select(card);
        if (!selection.ShouldSelect)
            return;
        SelectedInstrument = selection.SelectedInstrument;
    }

    private InstrumentCardViewModel? FindInstrumentCard(string instrumentKey) =>
        _instrumentCards.TryGet(instrumentKey, out var card) ? card : null;

    private void SelectToolTab(string tab)
    {
        _toolPane.SelectToolTab(tab);
    }

    private void SelectSettingsTab(string tab)
    {
        _toolPane.SelectSettingsTab(tab);
    }

    private void ToggleToolPane() => _toolPane.Toggle();

    private void ZoomInWorkspace()
    {
        WorkspaceZoom = _zoomCommand.ZoomIn(WorkspaceZoom);
    }

    private void ZoomOutWorkspace()
    {
        WorkspaceZoom = _zoomCommand.ZoomOut(WorkspaceZoom);
    }

    private void ResetWorkspaceZoom()
    {
        WorkspaceZoom = _zoomCommand.ResetZoom();
    }

    private void OpenNewServerConnection() => _serverSession.OpenNewProfileEditor();

    private void OpenEditServerConnection() => _serverSession.OpenEditProfileEditor();

    private async Task SaveServerConnectionAsync()
    {
        string message;
        _applyingConnectionCatalog = true;
        bool saved;
        // _applyingConnectionCatalog is set only around the editor save and is reset in finally
        // even if the save throws.
        try { saved = _serverSession.SaveProfileEditor(out message); }
        finally { _applyingConnectionCatalog = false; }
        if (!saved) { StatusMessage = message; return; }
        // Edit and delete availability depends on the selected profile and profile count, both of
        // which a save can change.
        EditServerConnectionCommand.NotifyCanExecuteChanged();
        DeleteServerConnectionCommand.NotifyCanExecuteChanged();
        RefreshLayoutConfiguration();
        var persisted = await PersistConnectionCatalogAsync();
        // The success message is shown only when the catalog was persisted.
        if (persisted) StatusMessage = message;
    }

    private void CancelServerConnection() => _serverSession.CancelProfileEditor();

    private async Task DeleteServerConnectionAsync()
    {
        string message;
        _applyingConnectionCatalog = true;
        bool deleted;
        try { deleted = _serverSession.DeleteSelectedProfile(out message); }
        finally { _applyingConnectionCatalog = false; }
        if (!deleted) { StatusMessage = message; return; }
        EditServerConnectionCommand.NotifyCanExecuteChanged();
        DeleteServerConnectionCommand.NotifyCanExecuteChanged();
        RefreshLayoutConfiguration();
        var persisted = await PersistConnectionCatalogAsync();
        if (persisted) StatusMessage = message;
    }

    private bool CanEditServerConnection() => SelectedServerProfile is not null;

    /// <summary>
    /// Deletion needs at least two profiles, so the last profile can never be deleted.
    /// </summary>
    private bool CanDeleteServerConnection() =>
        SelectedServerProfile is not null && ServerProfiles.Count > 1;

    private async Task ResetPanelPositionsAsync()
    {
        // Does nothing while the layout is locked.
        if (LayoutLocked)
            return;
        var result = _zoomCommand.ResetPositions();
        // Maps card keys to display symbols case-insensitively; keys in Instruments must be unique
        // ignoring case, or ToDictionary throws.
        var contentOrder = Instruments.ToDictionary(
            card => card.Instrument.StableKey,
            card => card.Instrument.DisplaySymbol,
            StringComparer.OrdinalIgnoreCase);
        // The sort on a boolean puts every frame except "panel:events" first and that panel last.
        // The remaining frames then sort by display symbol, and frames without a card sort by
        // their own key. For example, frames keyed MSFT, panel:events and AAPL pack as AAPL, MSFT,
        // panel:events within the placement scan width.
        await ChangeLayoutsAsync(document => TALRIVO.Domain.WorkspaceLayouts.Arrange(
            document,
            _activeDisplayProfileId,
            layout => TALRIVO.Domain.WorkspaceCardLayout.Pack(
                layout.Frames.OrderBy(frame => frame.Key.Equals(
                        "panel:events",
                        StringComparison.OrdinalIgnoreCase))
                    .ThenBy(frame => contentOrder.GetValueOrDefault(frame.Key, frame.Key), StringComparer.OrdinalIgnoreCase),
                GetPlacementScanWidth())));
        StatusMessage = result.StatusMessage;
    }

    /// <summary>
    /// Selects the card through the selection rules, then switches the tool pane to the Selection
    /// tab.
    /// </summary>
    public void OpenSelectionDrawerForInstrument(InstrumentCardViewModel card)
    {
        SelectInstrument(card);
        _toolPane.SelectToolTab("Selection");
    }

    /// <summary>
    /// Runs on a background loop. Market analysis and audio cues see only non-system instruments
    /// still in the runtime set, and both share one timestamp. New analyses are appended on the UI
    /// thread and awaited, so they keep stream order. Every state, including system and removed
    /// ones, is then queued; the flush filters them.
    /// </summary>
    private async Task ListenRuntimeAsync(CancellationToken cancellationToken)
    {
        await foreach (var state in _workspaceService.ReadRuntimeUpdatesAsync(cancellationToken))
        {
            if (!state.IsSystemInstrument &&
                _workspaceService.ContainsRuntimeInstrument(state.Instrument.StableKey))
            {
                var observedAt = DateTimeOffset.UtcNow;
                var analyses = _marketAnalysisObserver.Observe(state, observedAt);
                PlayAudioCues(_audioCues.Observe(state, observedAt));
                if (analyses.Count > 0)
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                        _marketAnalyses.Append(analyses, ResolveDisplayTimeZone()));
                }
            }
            EnqueueRuntimeStateForUi(state, cancellationToken);
        }
    }

    /// <summary>
    /// Counts each received update. A newer state for the same key overwrites the pending one, so a
    /// burst for one symbol collapses to its latest state. Only the first enqueue after a flush
    /// schedules one; later ones join that pending flush.
    /// </summary>
    private void EnqueueRuntimeStateForUi(
        InstrumentRuntimeState state,
        CancellationToken cancellationToken)
    {
        Interlocked.Increment(ref _runtimeUpdatesReceived);
        var shouldSchedule = false;
        lock (_runtimeUiGate)
        {
            _pendingRuntimeStates[state.Instrument.StableKey] = state;
            if (!_runtimeUiFlushScheduled)
            {
                _runtimeUiFlushScheduled = true;
                _runtimeUiFlushScheduledUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
                shouldSchedule = true;
            }
        }

        // Scheduling happens outside the lock so no dispatcher call runs while the gate is held.
        if (!shouldSchedule)
            return;

        ScheduleRuntimeUiFlush(cancellationToken);
    }

    /// <summary>
    /// A zero delay posts the flush directly; otherwise a fire-and-forget task waits out the
    /// remaining interval first.
    /// </summary>
    private void ScheduleRuntimeUiFlush(CancellationToken cancellationToken)
    {
        var delay = ResolveRuntimeUiFlushDelay();
        if (delay <= TimeSpan.Zero)
        {
            Dispatcher.UIThread.Post(
                () => FlushRuntimeStatesToUi(cancellationToken),
                RuntimeUiFlushPriority);
            return;
        }

        _ = DelayRuntimeUiFlushAsync(delay, cancellationToken);
    }

    /// <summary>
    /// Returns zero before the first flush, when the stored ticks are still zero. Otherwise it
    /// returns the rest of the minimum interval; with a 100 ms interval and the last flush 30 ms
    /// ago, it returns 70 ms, and after 150 ms it returns zero.
    /// </summary>
    private TimeSpan ResolveRuntimeUiFlushDelay()
    {
        var previous = Interlocked.Read(ref _lastRuntimeUiFlushUtcTicks);
        if (previous <= 0)
            return TimeSpan.Zero;

        var elapsed = DateTimeOffset.UtcNow - new DateTimeOffset(previous, TimeSpan.Zero);
        var remaining = RuntimeUiFlushMinimumInterval - elapsed;
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }

    private async Task DelayRuntimeUiFlushAsync(
        TimeSpan delay,
        CancellationToken cancellationToken)
    {
        try
        {
            // ConfigureAwait(false) is enough here because the flush itself is marshalled back
            // through Dispatcher.UIThread.Post.
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        Dispatcher.UIThread.Post(
            () => FlushRuntimeStatesToUi(cancellationToken),
            RuntimeUiFlushPriority);
    }

    /// <summary>
    /// Runs on the UI thread. Cancellation, workspace synchronization, a running rollover, or a
    /// rollover revision not yet applied to the view model all discard the pending states. Clearing
    /// also resets the scheduled flag, so the next enqueue schedules a fresh flush.
    /// </summary>
    private void FlushRuntimeStatesToUi(CancellationToken cancellationToken)
    {
        var flushStopwatch = Stopwatch.StartNew();
        var rolloverState = _workspaceService.RolloverState;
        if (cancellationToken.IsCancellationRequested ||
            _synchronizingWorkspace ||
            rolloverState.IsRunning ||
            rolloverState.Revision != _appliedRolloverRevision)
        {
            ClearPendingRuntimeStates();
            return;
        }

        // FIFO batches alone can permanently starve one symbol's pending
        // market data when another symbol keeps appearing first. Drain
        // every pending card in stable symbol order at a bounded cadence.
        InstrumentRuntimeState[] batch;
        var scheduledAtUtcTicks = 0L;
        lock (_runtimeUiGate)
        {
            // Takes and empties the pending set under the lock and resets the scheduled flag, so
            // states arriving during this flush are kept for the next one.
            batch = _pendingRuntimeStates.Values.ToArray();
            _pendingRuntimeStates.Clear();
            _runtimeUiFlushScheduled = false;
            scheduledAtUtcTicks = _runtimeUiFlushScheduledUtcTicks;
            _runtimeUiFlushScheduledUtcTicks = 0;
        }

        if (batch.Length == 0)
            return;
        var containerLayoutChanged = false;
        // After initialization, batch states are kept only while their instrument is still in the
        // runtime set. Before it, the service's current snapshot is used for the batch keys, so
        // cards get the snapshot's state rather than the queued one. Both paths sort by display
        // symbol, ignoring case.
        var orderedBatch = (_initialized
            ? batch.Where(state => _workspaceService.ContainsRuntimeInstrument(
                state.Instrument.StableKey))
            : _workspaceService.GetRuntimeSnapshot().Where(state =>
                batch.Any(pending => pending.Instrument.StableKey.Equals(
                    state.Instrument.StableKey,
                    StringComparison.OrdinalIgnoreCase))))
            .OrderBy(
                state => state.Instrument.DisplaySymbol,
                StringComparer.OrdinalIgnoreCase)
            .ToArray();
        foreach (var state in orderedBatch)
        {
            // Market Pulse is a shell-header service surface, not a tile in
            // the instrument workspace. Update both the pulse items and the
            // header from every runtime update.
            _marketPulse.ApplyRuntime(state);
            // System instruments update only the pulse and the header and get no workspace card.
            ApplyHeaderRuntime(state);

            if (state.IsSystemInstrument)
                continue;

            var cardStopwatch = Stopwatch.StartNew();
            // Aggregate refresh is suppressed per card so canvas bounds and the summary are
            // recomputed once for the whole batch.
            containerLayoutChanged |= UpsertCard(state, refreshAggregateUi: false);
            cardStopwatch.Stop();
            TraceRuntimeCardUpsert(state, cardStopwatch.Elapsed);
        }
        if (containerLayoutChanged)
            UpdateWorkspaceCanvasBounds();
        RefreshWorkspaceSummary();
        flushStopwatch.Stop();
        // This timestamp feeds ResolveRuntimeUiFlushDelay, so the next flush waits out the minimum
        // interval from here.
        Interlocked.Exchange(
            ref _lastRuntimeUiFlushUtcTicks,
            DateTimeOffset.UtcNow.UtcTicks);
        // Queue delay runs from when the first state of the batch scheduled the flush to the end
        // of the flush.
        var queueDelay = scheduledAtUtcTicks > 0
            ? DateTimeOffset.UtcNow - new DateTimeOffset(scheduledAtUtcTicks, TimeSpan.Zero)
            : TimeSpan.Zero;
        TraceRuntimeFlush(
            batch.Length,
            flushStopwatch.Elapsed,
            queueDelay);

        // If states arrived during the flush without a flush being scheduled, one is scheduled
        // now; an already scheduled flush needs no second one.
        lock (_runtimeUiGate)
        {
            if (_pendingRuntimeStates.Count == 0 || _runtimeUiFlushScheduled)
                return;
            _runtimeUiFlushScheduled = true;
            _runtimeUiFlushScheduledUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        }

        ScheduleRuntimeUiFlush(cancellationToken);
    }

    /// <summary>
    /// Empties the pending set and resets the scheduling fields together under the gate, so enqueue
    /// sees a consistent "not scheduled" state.
    /// </summary>
    private void ClearPendingRuntimeStates()
    {
        lock (_runtimeUiGate)
        {
            _pendingRuntimeStates.Clear();
            _runtimeUiFlushScheduled = false;
            _runtimeUiFlushScheduledUtcTicks = 0;
        }
    }

    private void TraceRuntimeCardUpsert(
        InstrumentRuntimeState state,
        TimeSpan elapsed)
    {
        // Only upserts at or above RuntimeCardUpsertTraceThreshold are traced, as warnings with
        // the card's visibility flags and series sizes.
        if (elapsed < RuntimeCardUpsertTraceThreshold)
            return;

        TraceRuntime(
            "ui-runtime",
            "card-upsert",
            nameof(BrokerDiagnosticSeverity.Warning),
            $"{state.Instrument.DisplaySymbol}: runtime card upsert took {elapsed.TotalMilliseconds:0.#} ms.",
            new
            {
                key = state.Instrument.StableKey,
                symbol = state.Instrument.DisplaySymbol,
                elapsedMs = elapsed.TotalMilliseconds,
                tapeVisible = state.Preferences.Tape.Visible,
                trendVisible = state.Preferences.Trend.Visible,
                chartVisible = state.Preferences.Chart.Visible,
                tapeCount = state.Tape.Count,
                barCount = state.Bars.Count,
                rsPoints = state.Indicators.RelativeStrengthPoints.Count,
                barInterval = state.Preferences.Chart.BarInterval.ToString()
            });
    }

    /// <summary>
    /// Each session snapshot refreshes details and the summary on the UI thread at Background
    /// priority. It is awaited, so snapshots apply in stream order, and the status message changes
    /// only when the promotion rule accepts the snapshot.
    /// </summary>
    private async Task ListenSessionAsync(CancellationToken cancellationToken)
    {
        await foreach (var snapshot in _workspaceService.ReadSessionUpdatesAsync(cancellationToken))
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                RefreshSessionDetails();
                if (_statusPromotion.ShouldPromoteSession(snapshot))
                    StatusMessage = snapshot.StatusMessage;
                RefreshWorkspaceSummary();
            }, DispatcherPriority.Background, cancellationToken);
        }
    }

    private async Task ListenDiagnosticsAsync(CancellationToken cancellationToken)
    {
        await foreach (var entry in _workspaceService.ReadDiagnosticsAsync(cancellationToken))
        {
            await Dispatcher.UIThread.InvokeAsync(() =>
            {
                InsertDiagnosticEntry(entry);
                // A tape warning that carries an error code always sets the precision-unavailable
                // message and refreshes the selected instrument's precision properties. Other
                // entries reach the status bar only through the promotion rule.
                if (entry.Source == "tape" && entry.Severity == BrokerDiagnosticSeverity.Warning)
                {
                    if (entry.ErrorCode.HasValue)
                    {
                        StatusMessage = $"Precision unavailable · {entry.Message} IB filtered reconstruction remains active.";
                        OnPropertyChanged(nameof(SelectedInstrumentAcquisitionHours));
                        OnPropertyChanged(nameof(SelectedInstrumentPrecisionEnabled));
                        OnPropertyChanged(nameof(SelectedInstrumentPrecisionDescription));
                    }
                    else if (_statusPromotion.ShouldPromoteDiagnostic(entry))
                        StatusMessage = entry.Message;
                }
                else if (_statusPromotion.ShouldPromoteDiagnostic(entry))
                    StatusMessage = entry.Message;
                RefreshWorkspaceSummary();
            }, DispatcherPriority.Background, cancellationToken);
        }
    }

    private async Task ListenOperationsAsync(CancellationToken cancellationToken)
    {
        await foreach (var operation in _workspaceService.ReadOperationsAsync(cancellationToken))
        {
            // Awaited per operation so entries are upserted in the order the service reports them.
            await Dispatcher.UIThread.InvokeAsync(() => UpsertOperationEntry(operation),
                DispatcherPriority.Background, cancellationToken);
        }
    }

    /// <summary>
    /// Creates or updates an instrument's card from a runtime state and returns whether a card
    /// layout was created; system instruments return false without touching cards. Pending
    /// presentation changes are overlaid on the state's preferences first, so a queued update does
    /// not undo a change the user just made.
    /// </summary>
    private bool UpsertCard(InstrumentRuntimeState state, bool refreshAggregateUi = true)
    {
        if (state.IsSystemInstrument)
            return false;

        if (_pendingInstrumentPresentation.Count > 0)
            state = state with
            {
                Preferences = WithPendingInstrumentPresentation(state.Preferences)
            };

        var result = _instrumentCards.Upsert(
            state,
            SelectedAppearanceTheme,
            _appearance.CardHeaderColor,
            _appearance.CardHeaderContent,
            QuoteLegendVisible,
            _appearance.HighlightMode,
            QuoteHighlightDurationMs,
            SelectedInstrument,
            QuoteBidAskPriceHighlightEnabled,
            QuoteBidAskSizeHighlightEnabled,
            QuoteLastPriceHighlightEnabled);
        var card = result.Card;
        // Channel visibility comes from the layout's key lists, matched ignoring case; a missing
        // list means hidden.
        card.TrendChannelVisible =
            _layout.Window.TrendChannelInstrumentKeys?.Contains(
                state.Instrument.StableKey,
                StringComparer.OrdinalIgnoreCase) == true;
        card.PriceChannelVisible =
            _layout.Window.PriceChannelInstrumentKeys?.Contains(
                state.Instrument.StableKey,
                StringComparer.OrdinalIgnoreCase) == true;
        // Plot width scales with zoom; at WorkspaceZoom 1.5 it is 456 × 1.5 = 684.
        card.SetNativeChartPlotWidth(456d * WorkspaceZoom);
        card.RefreshPrecisionSession(_workspaceService.Session);
        var layoutCreated = ApplyCardLayout(card);
        var autoHideChanged = card.ObserveAutoHideLast(
            state,
            DateTimeOffset.UtcNow,
            AutoHideMinutes);
        // _runtimeCards decides, from the upsert result, whether bounds, summary or selection must
        // change.
        var cardResult = _runtimeCards.ApplyUpsert(result, SelectedInstrument is not null, layoutCreated);

        // Aggregate UI is refreshed here only for single upserts; batch flushes pass false and
        // refresh once afterwards.
        if (refreshAggregateUi && (cardResult.ShouldUpdateCanvasBounds || autoHideChanged))
            UpdateWorkspaceCanvasBounds();
        if (refreshAggregateUi && cardResult.ShouldRefreshSummary)
            RefreshWorkspaceSummary();
        if (cardResult.SelectedInstrument is not null)
            SelectedInstrument = cardResult.SelectedInstrument;
        if (cardResult.SelectedDetailCard is { } selectedCard)
            UpdateSelectedInstrument(selectedCard);
        // Records the first-live-quote startup milestone once. This needs a visible, subscribed
        // card whose feed is live, using the quote's own feed state or else the quote status, and
        // whose last, bid or ask is above zero. The flag is cleared before posting, so later
        // quotes cannot record it again.
        if (_awaitingFirstStartupLiveQuote &&
            card.IsCardVisible &&
            state.IsSubscribed &&
            state.Quote is { } quote)
        {
            var feedState = quote.FeedState ?? state.QuoteStatus.State;
            var hasMutualPrice = quote.Last > 0m || quote.Bid > 0m || quote.Ask > 0m;
            if (feedState == InstrumentFeedStateKind.Live &&
                hasMutualPrice)
            {
                _awaitingFirstStartupLiveQuote = false;
                Dispatcher.UIThread.Post(() =>
                    RecordStartupMilestone("first-live-quote"),
                    DispatcherPriority.Background);
            }
        }
        return cardResult.LayoutCreated;
    }

    /// <summary>
    /// Makes sure the card's voice is among the voice choices, applies the card to the selected
    /// detail, then raises change notifications for the properties derived from the selected
    /// instrument.
    /// </summary>
    internal void UpdateSelectedInstrument(InstrumentCardViewModel card)
    {
        if (card is not null)
            EnsureVoiceChoice(card.LatestState.Preferences.Audio.Voice.VoiceId);
        _selectedDetail.Apply(card, FormatDisplayTime);
        NotifySelectedChartPresentation();
        RefreshSelectedPriceDisplay();
        OnPropertyChanged(nameof(SelectedInstrumentDepthToggleEnabled));
        OnPropertyChanged(nameof(SelectedInstrumentAcquisitionHours));
        OnPropertyChanged(nameof(SelectedInstrumentPrecisionEnabled));
        OnPropertyChanged(nameof(SelectedInstrumentPrecisionDescription));
        OnPropertyChanged(nameof(CanSelectInstrumentChartBarInterval));
        OnPropertyChanged(nameof(SelectedInstrumentChartBarInterval));
        OnPropertyChanged(nameof(SelectedInstrumentVoiceText));
    }

    /// <summary>
    /// Lists the audio service's speech voices and applies them to the voice choices.
    /// </summary>
    private async Task LoadSpeechVoicesAsync(CancellationToken cancellationToken = default)
    {
        var voices = await _audioService.ListVoicesAsync(cancellationToken);
        ApplySpeechVoices(voices);
    }
}
