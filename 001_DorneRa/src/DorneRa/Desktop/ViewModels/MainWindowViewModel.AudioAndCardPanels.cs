/*
 * Connects the main window's audio settings and per-card panel settings to the workspace and audio
 * services. At startup, speech voices are listed on the thread pool and header subscriptions are
 * refreshed; failures there are traced as warnings instead of thrown. Workspace audio settings are
 * normalized into the layout, passed to the cue factory and mirrored into bound properties, while
 * a one-second timer collects due cues plus the market bell and plays them. Per-card changes share
 * one sequence: build new preferences with `with`, update the selected detail under a sync flag,
 * save through the workspace service, then apply to the card and refresh the selection, reporting
 * the outcome as a status message. The token from `_audioTimerCancellation` bounds voice loading,
 * playback and file picking, and two semaphores serialize audio-preference and acquisition-hours
 * writes.
 */
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Avalonia.Threading;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// Either the startup token or the audio timer's cancellation stops the voice listing, because
    /// both feed one linked token. Cancellation is swallowed only when that linked token is
    /// cancelled. Any other exception, including a cancellation raised from elsewhere, is traced as
    /// a warning and leaves the voice list as it was.
    /// </summary>
    private async Task LoadStartupVoicesAsync(CancellationToken startupToken)
    {
        // The linked source is disposed when the method returns, after the awaited listing has
        // finished.
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(startupToken, _audioTimerCancellation.Token);
        var token = lifetime.Token;
        try
        {
            // The listing runs on the thread pool so a slow voice enumeration does not block the
            // caller.
            IReadOnlyList<SpeechVoice> voices = await Task.Run(
                async () => await _audioService.ListVoicesAsync(token),
                token
            );
            // Checked again after the await, so a cancellation that arrives while the list is in
            // flight does not repopulate the collection.
            token.ThrowIfCancellationRequested();
            ApplySpeechVoices(voices);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            TraceRuntime("startup", "voices-failed", "Warning", exception.Message);
        }
    }

    /// <summary>
    /// Rebuilds the voice list with a "System default" entry first, whose id is empty, followed by
    /// the service voices in their given order. Three service voices therefore yield four entries.
    /// </summary>
    private void ApplySpeechVoices(IReadOnlyList<SpeechVoice> voices)
    {
        AvailableSpeechVoices.Clear();
        AvailableSpeechVoices.Add(new SpeechVoiceViewModel(string.Empty, "System default", string.Empty, IsDefault: true));
        foreach (SpeechVoice voice in voices)
            AvailableSpeechVoices.Add(SpeechVoiceViewModel.FromVoice(voice));

        // Runs only after the rebuild, so both the workspace default voice id and the selected
        // card's voice id are checked against the new list.
        EnsureVoiceChoice(_layout.Audio.DefaultVoiceId);
        InstrumentCardViewModel? selected = SelectedInstrument;
        if (selected is not null)
            EnsureVoiceChoice(selected.LatestState.Preferences.Audio.Voice.VoiceId);
        // Notifications are raised only once the collection is final, so bindings read the rebuilt
        // list rather than a partial one.
        OnPropertyChanged(nameof(DefaultSpeechVoice));
        OnPropertyChanged(nameof(SelectedInstrumentVoice));
        OnPropertyChanged(nameof(InstrumentSpeechVoices));
        NotifyInstrumentVoicePresentation();
    }

    /// <summary>
    /// Follows the same error policy as voice loading: cancellation from the given token is silent,
    /// and any other failure is traced as a warning instead of failing startup.
    /// </summary>
    internal async Task LoadStartupHeaderAsync(CancellationToken token)
    {
        try
        {
            await _workspaceService.RefreshHeaderSubscriptionsAsync(token);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception exception)
        {
            TraceRuntime("startup", "header-failed", "Warning", exception.Message);
        }
    }

    /// <summary>
    /// Playback is enabled only when `Enabled` is true and `Volume` is above zero. For example,
    /// Enabled with Volume 0 disables the service and stops whatever is playing. This gate uses the
    /// raw settings; the normalized copy is what gets stored in the layout and passed to the cue
    /// factory.
    /// </summary>
    private void ApplyAudioSettings(WorkspaceAudioSettings settings, bool persist)
    {
        _audioService.SetEnabled(settings.Enabled && settings.Volume > 0);
        // The stop task is started and not awaited.
        if (!settings.Enabled || settings.Volume <= 0) _ = _audioService.StopAsync();

        WorkspaceAudioSettings normalized = settings.Normalize();
        _layout = _layout with { Audio = normalized };
        _audioCues.ApplySettings(normalized);
        // Set while `AudioEnabled` and `AudioVolume` are written from settings; the finally clears
        // it even if a setter throws.
        _syncingAudioSettings = true;
        try
        {
            if (AudioEnabled != normalized.Enabled)
                AudioEnabled = normalized.Enabled;
            // Volumes are compared with a 0.001 tolerance, so a bound 0.5004 against a normalized
            // 0.5 leaves `AudioVolume` untouched and raises no change.
            if (Math.Abs(AudioVolume - normalized.Volume) > 0.001)
                AudioVolume = normalized.Volume;
        }
        finally
        {
            _syncingAudioSettings = false;
        }
        // Raised unconditionally because `_layout.Audio` has been replaced, and every one of these
        // labels and paths may read from it.
        OnPropertyChanged(nameof(AudioVolumeLabel));
        OnPropertyChanged(nameof(AudioStateText));
        OnPropertyChanged(nameof(AudioDefaultVoiceText));
        OnPropertyChanged(nameof(SelectedInstrumentVoiceText));
        OnPropertyChanged(nameof(DefaultSpeechVoice));
        OnPropertyChanged(nameof(AudioMarketEventsEnabled));
        OnPropertyChanged(nameof(AudioMarketEventSoundPath));
        OnPropertyChanged(nameof(AudioMarketAlertsEnabled));
        OnPropertyChanged(nameof(AudioMarketAlertSoundPath));
        OnPropertyChanged(nameof(AudioMarketBellEnabled));
        OnPropertyChanged(nameof(AudioMarketBellSoundPath));
        OnPropertyChanged(nameof(AudioTradeSoundsEnabled));
        OnPropertyChanged(nameof(AudioTradeEntrySoundPath));
        OnPropertyChanged(nameof(AudioTradeExitWinSoundPath));
        OnPropertyChanged(nameof(AudioTradeExitLossSoundPath));
        // Saves only when requested and after initialization. The status text is set before the
        // save starts, and the save itself is not awaited.
        if (persist && _initialized) { AudioSaveStatusMessage = "Saving audio settings…"; _ = PersistLayoutOnlyAsync(true); }
    }

    /// <summary>
    /// Starts each cue in order without awaiting it. All cues share the audio timer token, so
    /// cancelling that token affects every playback still in flight.
    /// </summary>
    private void PlayAudioCues(IEnumerable<AudioCue> cues)
    {
        foreach (AudioCue cue in cues)
            _ = _audioService.PlayAsync(cue, _audioTimerCancellation.Token);
    }

    /// <summary>
    /// Acts only on intents in the `Reconciled` state. It first records a submission analysis keyed
    /// by connection key, account and intent id, then plays an entry cue if the factory produces
    /// one.
    /// </summary>
    public void PlayTradeEntrySound(OrderIntent intent)
    {
        if (intent.State != OrderIntentState.Reconciled) return;
        BracketDraft draft = intent.Plan.Draft;
        // The message is built with `FormattableString.Invariant`, so quantity and entry limit are
        // formatted the same whatever the UI culture.
        AddTradeAnalysis(
            $"submission/{intent.Plan.Connection.Key}/{draft.Account}/{intent.Id}",
            new MarketAnalysisEvent
            {
                Kind = MarketAnalysisKind.TradeSubmission, InstrumentKey = draft.Instrument.StableKey,
                DisplaySymbol = draft.Instrument.DisplaySymbol, TimestampUtc = intent.UpdatedAtUtc,
                ObservedUtc = DateTimeOffset.UtcNow,
                Message = FormattableString.Invariant($"Bracket sent · {draft.Strategy} · {draft.Direction} {draft.Quantity} × {draft.EntryLimit} · account {draft.Account} · awaiting broker execution"),
            });
        // A null cue from the factory means nothing is played; the analysis entry above is still
        // recorded.
        AudioCue? cue = _audioCues.CreateTradeEntryCue(intent.Plan.Draft.Instrument, DateTimeOffset.UtcNow);
        if (cue is not null) PlayAudioCues([cue]);
    }

    /// <summary>
    /// Unlike the entry path, there is no state check here. Every closure adds an analysis entry
    /// keyed by connection, account and parent intent id before its exit cue is considered.
    /// </summary>
    public void PlayTradeExitSound(CompletedTradeClosure closure)
    {
        AddTradeAnalysis(
            $"closure/{closure.Connection}/{closure.Account}/{closure.ParentIntentId}",
            TradingAnalysisProjection.FromClosure(closure));
        AudioCue? cue = _audioCues.CreateTradeExitCue(closure, DateTimeOffset.UtcNow);
        if (cue is not null) PlayAudioCues([cue]);
    }

    /// <summary>
    /// Ticks once per second until the token is cancelled; cancellation ends the loop silently.
    /// `ConfigureAwait(false)` lets the loop body run off the UI thread, which is why the error
    /// report is posted through the dispatcher.
    /// </summary>
    private async Task RunAudioTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                DateTimeOffset now = DateTimeOffset.UtcNow;
                // System instruments are filtered out before the cue factory sees the snapshot, so
                // they never produce timer cues.
                List<AudioCue> cues = _audioCues.GetDueTimerCues(
                    _workspaceService.GetRuntimeSnapshot()
                        .Where(state => !state.IsSystemInstrument)
                        .ToArray(), now).ToList();
                AudioCue? marketBell = TryCreateMarketBellCue(now);
                if (marketBell is not null) cues.Add(marketBell);
                PlayAudioCues(cues);
                // Each error object is reported once. The same exception instance seen on later
                // ticks is compared by reference and skipped, while a new instance is posted
                // again.
                System.Exception? audioError = _audioService.LastError;
                if (audioError is not null && !ReferenceEquals(audioError, _lastReportedAudioError))
                {
                    _lastReportedAudioError = audioError;
                    Dispatcher.UIThread.Post(() => ReportAudioStatus("Audio: " + audioError.Message));
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Returns null unless both master audio and the market bell are enabled. The broker clock is
    /// used when it can be resolved, otherwise local UTC. The schedule yields a due key for the
    /// Paris time zone, and `HashSet.Add` returns false for a key already played, so each key rings
    /// at most once while the set holds it. The cue itself is stamped with local `nowUtc`, not the
    /// broker time.
    /// </summary>
    private AudioCue? TryCreateMarketBellCue(DateTimeOffset nowUtc)
    {
        if (!_layout.Audio.Enabled || !_layout.Audio.MarketBellEnabled) return null;
        DateTimeOffset brokerUtc = BrokerClockProjection.TryResolve(_workspaceService.Session, nowUtc, out BrokerClockReading reading)
            ? reading.TimeUtc
            : nowUtc;
        string? bellKey = MarketBellSchedule.GetDueKey(brokerUtc, ParisTimeZone.Value);
        if (bellKey is null || !_playedMarketBellKeys.Add(bellKey)) return null;
        return _audioCues.CreateMarketBellCue(nowUtc);
    }

    private bool CanUseSelectedInstrumentAudio()
        => SelectedInstrument is not null;

    /// <summary>
    /// Builds a test speech cue from the card's latest state and routes it through the shared
    /// preview path, labelled with the symbol.
    /// </summary>
    private async Task TestSelectedInstrumentVoiceAsync()
    {
        if (SelectedInstrument is null) return;
        AudioCue cue = _audioCues.CreateTestSpeechCue(SelectedInstrument.LatestState, DateTimeOffset.UtcNow);
        await PreviewAudioAsync(cue, $"{SelectedInstrument.Instrument.DisplaySymbol} voice");
    }

    /// <summary>
    /// Replaces only the voice mode inside the audio preferences; the nested `with` keeps every
    /// other voice and sound field.
    /// </summary>
    private async Task ApplySelectedInstrumentVoiceModeAsync(QuoteVoiceMode mode)
    {
        await ApplySelectedInstrumentAudioAsync(
            audio => audio with { Voice = audio.Voice with { Mode = mode } },
            "voice mode updated; master audio unchanged");
    }

    /// <summary>
    /// The card is captured before the file dialog opens, so changing the selection while the
    /// dialog is up does not redirect the save. A null or whitespace path is treated as a cancelled
    /// pick.
    /// </summary>
    private async Task ChooseSelectedInstrumentSoundAsync(AudioSoundOptionViewModel? option)
    {
        if (SelectedInstrument is null || option is null) return;
        InstrumentCardViewModel instrument = SelectedInstrument;
        // The dialog starts from the sound path currently set for that kind.
        string? selectedPath = await _audioFilePicker.PickWaveFileAsync(GetSelectedInstrumentSoundPath(option.Kind), _audioTimerCancellation.Token);
        if (string.IsNullOrWhiteSpace(selectedPath)) return;

        await ApplySelectedInstrumentAudioAsync(
            audio => option.Kind switch
            {
                AudioCueKind.PriceMove => audio with { Sounds = audio.Sounds with { PriceMovePath = selectedPath } },
                AudioCueKind.QuantityMove => audio with { Sounds = audio.Sounds with { QuantityMovePath = selectedPath } },
                AudioCueKind.NewHigh => audio with { Sounds = audio.Sounds with { NewHighPath = selectedPath } },
                AudioCueKind.NewLow => audio with { Sounds = audio.Sounds with { NewLowPath = selectedPath } },
                _ => audio
            },
            option.Label.ToLowerInvariant() + " sound selected",
            instrument);
    }

    /// <summary>
    /// Maps the option kind to its current workspace path for the dialog. Unknown kinds start from
    /// an empty path and leave the settings unchanged, but are still reported and applied.
    /// </summary>
    private async Task ChooseWorkspaceAudioSoundAsync(WorkspaceAudioSoundOptionViewModel? option)
    {
        if (option is null) return;
        string currentPath = option.Kind switch
        {
            AudioCueKind.MarketEvent => AudioMarketEventSoundPath,
            AudioCueKind.MarketAlert => AudioMarketAlertSoundPath,
            AudioCueKind.MarketBell => AudioMarketBellSoundPath,
            AudioCueKind.TradeEntry => AudioTradeEntrySoundPath,
            AudioCueKind.TradeExitWin => AudioTradeExitWinSoundPath,
            AudioCueKind.TradeExitLoss => AudioTradeExitLossSoundPath,
            _ => string.Empty
        };
        string? selectedPath = await _audioFilePicker.PickWaveFileAsync(currentPath, _audioTimerCancellation.Token);
        if (string.IsNullOrWhiteSpace(selectedPath)) return;

        WorkspaceAudioSettings audio = option.Kind switch
        {
            AudioCueKind.MarketEvent => _layout.Audio with { MarketEventSoundPath = selectedPath },
            AudioCueKind.MarketAlert => _layout.Audio with { MarketAlertSoundPath = selectedPath },
            AudioCueKind.MarketBell => _layout.Audio with { MarketBellSoundPath = selectedPath },
            AudioCueKind.TradeEntry => _layout.Audio with { TradeEntrySoundPath = selectedPath },
            AudioCueKind.TradeExitWin => _layout.Audio with { TradeExitWinSoundPath = selectedPath },
            AudioCueKind.TradeExitLoss => _layout.Audio with { TradeExitLossSoundPath = selectedPath },
            _ => _layout.Audio
        };
        ReportAudioStatus("Audio " + option.Label.ToLowerInvariant() + " sound selected.");
        // Persistence is requested only after initialization; `ApplyAudioSettings` repeats that
        // check before saving.
        ApplyAudioSettings(audio, persist: _initialized);
    }

    /// <summary>
    /// When the factory returns no cue for the kind, a "no sound file configured" status is shown
    /// and nothing is previewed.
    /// </summary>
    private async Task TestSelectedInstrumentSoundAsync(AudioSoundOptionViewModel? option)
    {
        if (SelectedInstrument is null || option is null) return;
        AudioCue? cue = _audioCues.CreateTestSoundCue(SelectedInstrument.LatestState, option.Kind, DateTimeOffset.UtcNow);
        if (cue is null)
        {
            ReportAudioStatus(SelectedInstrument.Instrument.DisplaySymbol + ": no sound file configured.");
            return;
        }
        await PreviewAudioAsync(cue, $"{SelectedInstrument.Instrument.DisplaySymbol} sound");
    }

    /// <summary>
    /// Only the four card sound kinds have paths; any other kind maps to an empty string.
    /// </summary>
    private string GetSelectedInstrumentSoundPath(AudioCueKind kind) => kind switch
    {
        AudioCueKind.PriceMove => SelectedInstrumentPriceMoveSoundPath,
        AudioCueKind.QuantityMove => SelectedInstrumentQuantityMoveSoundPath,
        AudioCueKind.NewHigh => SelectedInstrumentNewHighSoundPath,
        AudioCueKind.NewLow => SelectedInstrumentNewLowSoundPath,
        _ => string.Empty
    };

    /// <summary>
    /// `target` defaults to the current selection. The gate serializes updates, so each one reads
    /// `LatestState` after the previous one has been applied. `_disposing` is checked inside the
    /// gate, and an early return there still releases it through the finally.
    /// </summary>
    private async Task ApplySelectedInstrumentAudioAsync(
        Func<QuoteAudioPreferences, QuoteAudioPreferences> update,
        string status,
        InstrumentCardViewModel? target = null)
    {
        InstrumentCardViewModel? selected = target ?? SelectedInstrument;
        if (selected is null) return;
        // Waits without a token, so a pending update queues behind the current one until that one
        // finishes.
        await _audioPreferencesGate.WaitAsync();
        try
        {
            if (_disposing) return;
            QuotePreferences preferences = selected.LatestState.Preferences with { Audio = update(selected.LatestState.Preferences.Audio) };
            // The detail panel is updated before the save, and only when the target is still the
            // selected card.
            if (ReferenceEquals(SelectedInstrument, selected)) _selectedDetail.ApplyAudio(preferences.Audio);
            await _workspaceService.SavePreferencesAsync(preferences);
            // The card adopts the new preferences only after the save succeeds. A failed save
            // leaves `LatestState` as it was, and the catch re-syncs the panel from it.
            selected.Apply(selected.LatestState with { Preferences = preferences });
            if (ReferenceEquals(SelectedInstrument, selected)) UpdateSelectedInstrument(selected);
            ReportAudioStatus(selected.Instrument.DisplaySymbol + ": " + status + ".");
        }
        catch (Exception exception)
        {
            // Yields once so that restoring the bindings runs in a later continuation instead of
            // inline in the failing call.
            await Task.Yield();
            if (ReferenceEquals(SelectedInstrument, selected))
            {
                UpdateSelectedInstrument(selected);
                RefreshSelectedAudioBindings();
            }
            ReportAudioStatus(selected.Instrument.DisplaySymbol + ": audio preference failed: " + exception.Message);
        }
        finally
        {
            _audioPreferencesGate.Release();
        }
    }

    /// <summary>
    /// An exact ordinal id match is tried first; an empty id matches the "System default" entry,
    /// whose id is empty. Otherwise, for a non-empty id, voices whose name equals it are ranked
    /// fr-FR first, then any culture starting with "fr", keeping list order among ties. For
    /// example, "Anna" with de-DE, fr-CA and fr-FR entries resolves to fr-FR.
    /// </summary>
    private SpeechVoiceViewModel? ResolveVoice(string voiceId)
        => AvailableSpeechVoices.FirstOrDefault(voice => voice.Id.Equals(voiceId, StringComparison.Ordinal))
            ?? AvailableSpeechVoices.Where(voice => voiceId.Length > 0 && voice.Name.Equals(voiceId, StringComparison.Ordinal))
                .OrderByDescending(voice => voice.Culture.Equals("fr-FR", StringComparison.OrdinalIgnoreCase))
                .ThenByDescending(voice => voice.Culture.StartsWith("fr", StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault();

    /// <summary>
    /// The detail toggle is updated first, under a sync flag, and then saved. If the save fails,
    /// `UpdateSelectedInstrument` restores the panel from the card's unchanged state.
    /// </summary>
    private async Task ApplySelectedInstrumentTapeEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null) return;
        InstrumentCardViewModel selected = SelectedInstrument;
        var preferences = selected.LatestState.Preferences with
        {
            Tape = selected.LatestState.Preferences.Tape with { Visible = enabled }
        };
        _syncingSelectedTapeEnabled = true;
        try
        {
            _selectedDetail.TapeEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentTapeEnabled));
        }
        finally
        {
            _syncingSelectedTapeEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with { Preferences = preferences });
            // When `ApplyCardLayout` reports a change, the canvas bounds are recomputed and the
            // layout is persisted. This is awaited here, unlike the audio persistence path.
            if (ApplyCardLayout(selected))
            {
                UpdateWorkspaceCanvasBounds();
                await PersistLayoutOnlyAsync(false);
            }
            UpdateSelectedInstrument(selected);
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: tape display enabled."
                : $"{selected.Instrument.DisplaySymbol}: tape display disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: tape preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    /// <summary>
    /// Follows the same optimistic update and restore-on-failure pattern as the tape toggle, but
    /// does not touch the card layout.
    /// </summary>
    private async Task ApplySelectedInstrumentTapeDisplayModeAsync(QuoteTapeDisplayMode mode)
    {
        if (SelectedInstrument is null) return;
        InstrumentCardViewModel selected = SelectedInstrument;
        var preferences = selected.LatestState.Preferences with
        {
            Tape = selected.LatestState.Preferences.Tape with { DisplayMode = mode }
        };
        _syncingSelectedTapeDisplayMode = true;
        try
        {
            _selectedDetail.TapeDisplayMode = mode;
            OnPropertyChanged(nameof(SelectedInstrumentTapeDisplayMode));
        }
        finally
        {
            _syncingSelectedTapeDisplayMode = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with { Preferences = preferences });
            UpdateSelectedInstrument(selected);
            // The status label comes from the option list entry whose mode matches the one just
            // saved.
            string modeLabel = SelectedInstrumentTapeDisplayModeOptions
                .First(option => option.Mode == mode).Label;
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: tape display mode set to {modeLabel}.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: tape display mode failed: " + exception.Message;
            UpdateSelectedInstrument(selected);
        }
    }

    /// <summary>
    /// Does nothing when the card cannot pick a bar interval. A null interval means automatic bars
    /// and is labelled "Auto"; otherwise the label comes from the matching option.
    /// </summary>
    public Task SetNativeChartIntervalAsync(InstrumentCardViewModel selected, QuoteChartBarInterval? interval)
    {
        if (!selected.CanSelectChartBarInterval) return Task.CompletedTask;
        string label = interval is null
            ? "Auto"
            : SelectedInstrumentChartBarIntervalOptions
                .First(option => option.Interval == interval).Label;
        return SaveChartPresentationAsync(
            selected,
            chart => chart with { BarIntervalOverride = interval },
            selected.Instrument.DisplaySymbol + ": chart bars set to " + label + ".");
    }

    /// <summary>
    /// Shows or hides chart volume for the selected card through the shared chart presentation
    /// save; with no selection it returns a completed task.
    /// </summary>
    private Task ApplySelectedInstrumentChartVolumeEnabledAsync(bool enabled)
    {
        InstrumentCardViewModel? selected = SelectedInstrument;
        if (selected is null) return Task.CompletedTask;
        return SaveChartPresentationAsync(
            selected,
            chart => chart with { ShowVolume = enabled },
            enabled
                ? selected.Instrument.DisplaySymbol + ": chart volume shown."
                : selected.Instrument.DisplaySymbol + ": chart volume hidden.");
    }

    /// <summary>
    /// Uses the same sequence as the tape toggle. Panel visibility can change the card's layout, so
    /// a layout change is persisted before the selection is refreshed.
    /// </summary>
    private async Task ApplySelectedInstrumentTrendPanelEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null) return;
        InstrumentCardViewModel selected = SelectedInstrument;
        var preferences = selected.LatestState.Preferences with
        {
            Trend = selected.LatestState.Preferences.Trend with { Visible = enabled }
        };
        _syncingSelectedTrendPanelEnabled = true;
        try
        {
            _selectedDetail.TrendPanelEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentTrendPanelEnabled));
        }
        finally
        {
            _syncingSelectedTrendPanelEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with { Preferences = preferences });
            if (ApplyCardLayout(selected))
            {
                UpdateWorkspaceCanvasBounds();
                await PersistLayoutOnlyAsync(false);
            }
            UpdateSelectedInstrument(selected);
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: relative trend panel enabled."
                : $"{selected.Instrument.DisplaySymbol}: relative trend panel disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: trend panel preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    /// <summary>
    /// Uses the same sequence as the trend panel, applied to the price chart's `Visible` flag.
    /// </summary>
    private async Task ApplySelectedInstrumentChartPanelEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null) return;
        InstrumentCardViewModel selected = SelectedInstrument;
        var preferences = selected.LatestState.Preferences with
        {
            Chart = selected.LatestState.Preferences.Chart with { Visible = enabled }
        };
        _syncingSelectedChartPanelEnabled = true;
        try
        {
            _selectedDetail.ChartPanelEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentChartPanelEnabled));
        }
        finally
        {
            _syncingSelectedChartPanelEnabled = false;
        }

        try
        {
            await _workspaceService.SavePreferencesAsync(preferences);
            selected.Apply(selected.LatestState with { Preferences = preferences });
            if (ApplyCardLayout(selected))
            {
                UpdateWorkspaceCanvasBounds();
                await PersistLayoutOnlyAsync(false);
            }
            UpdateSelectedInstrument(selected);
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: price chart panel enabled."
                : $"{selected.Instrument.DisplaySymbol}: price chart panel disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: price chart preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
    }

    /// <summary>
    /// Refused while the depth toggle is disabled. `_depthRetryInProgress` keeps it disabled for
    /// the whole operation and is cleared in the finally, so a second toggle cannot start
    /// mid-flight.
    /// </summary>
    private async Task ApplySelectedInstrumentDepthEnabledAsync(bool enabled)
    {
        if (SelectedInstrument is null) return;
        if (!SelectedInstrumentDepthToggleEnabled) return;
        InstrumentCardViewModel selected = SelectedInstrument;
        var preferences = selected.LatestState.Preferences with
        {
            Feeds = selected.LatestState.Preferences.Feeds with { DepthEnabled = enabled }
        };
        _syncingSelectedDepthEnabled = true;
        try
        {
            _selectedDetail.DepthEnabled = enabled;
            OnPropertyChanged(nameof(SelectedInstrumentDepthEnabled));
        }
        finally
        {
            _syncingSelectedDepthEnabled = false;
        }

        _depthRetryInProgress = true;
        OnPropertyChanged(nameof(SelectedInstrumentDepthToggleEnabled));
        try
        {
            // Enabling depth when preferences already have it on and the feed is Inactive or
            // Unsupported only retries the open subscription, without saving. For example, a
            // stalled feed with depth already enabled triggers a retry rather than a resubscribe.
            bool refreshOpenSubscription =
                enabled
                && selected.LatestState.Preferences.Feeds.DepthEnabled
                && selected.LatestState.DepthStatus.State is InstrumentFeedStateKind.Inactive
                    or InstrumentFeedStateKind.Unsupported;

            if (refreshOpenSubscription)
                await _workspaceService.RetryMarketDepthAsync(selected.Instrument.StableKey);
            else
            {
                await _workspaceService.SavePreferencesAsync(preferences);
                selected.Apply(selected.LatestState with { Preferences = preferences });
                // When connected, the instrument is unsubscribed and then subscribed again so the
                // feed picks up the new depth setting; when offline, only the preferences change.
                if (_workspaceService.Session.State == BrokerConnectionState.Connected)
                {
                    await _workspaceService.UnsubscribeAsync(selected.Instrument.StableKey);
                    await _workspaceService.SubscribeAsync(selected.Instrument);
                }
            }
            StatusMessage = enabled
                ? $"{selected.Instrument.DisplaySymbol}: depth enabled."
                : $"{selected.Instrument.DisplaySymbol}: depth disabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"{selected.Instrument.DisplaySymbol}: depth preference failed: {exception.Message}";
            UpdateSelectedInstrument(selected);
        }
        finally
        {
            _depthRetryInProgress = false;
            OnPropertyChanged(nameof(SelectedInstrumentDepthToggleEnabled));
        }
    }

    /// <summary>
    /// Ignores cards no longer listed or without an extended session. The stored preferences are
    /// reloaded rather than taken from `LatestState`, and the toggle is saved into them. The result
    /// is read back and applied only if the card is still present with the same key.
    /// </summary>
    public async Task SetInstrumentAcquisitionHoursAsync(InstrumentCardViewModel card, bool extended)
    {
        if (!Instruments.Contains(card) || !card.ExtendedSessionAvailable) return;
        string stableKey = card.Instrument.StableKey;
        await _acquisitionHoursUpdates.WaitAsync();
        try
        {
            QuotePreferences owned = await _workspaceService.LoadPreferencesAsync(stableKey);
            await _workspaceService.SavePreferencesAsync(owned with
            {
                Feeds = owned.Feeds with { ExtendedSessionEnabled = extended }
            });
            QuotePreferences current = await _workspaceService.LoadPreferencesAsync(stableKey);
            if (Instruments.Contains(card) && card.Instrument.StableKey == stableKey)
            {
                card.Apply(card.LatestState with { Preferences = current });
                if (ReferenceEquals(SelectedInstrument, card)) UpdateSelectedInstrument(card);
            }
            StatusMessage = card.Instrument.DisplaySymbol + ": " + (extended ? "TradingHours" : "LiquidHours") + ".";
        }
        catch (Exception exception)
        {
            StatusMessage = card.Instrument.DisplaySymbol + ": acquisition hours preference failed: " + exception.Message;
        }
        finally
        {
            // Raised on both success and failure, so the binding re-reads the actual value after a
            // failed save.
            OnPropertyChanged(nameof(SelectedInstrumentAcquisitionHours));
            _acquisitionHoursUpdates.Release();
        }
    }

    private BrokerSessionOptions CreateOptions() => _serverSession.CreateOptions();

    /// <summary>
    /// Pushes the current theme, header colour and content, legend visibility and highlight
    /// settings to every card in a single call.
    /// </summary>
    private void ApplyAppearanceToCards()
    {
        _instrumentCards.ApplyAppearance(
            SelectedAppearanceTheme,
            _appearance.CardHeaderColor,
            _appearance.CardHeaderContent,
            QuoteLegendVisible,
            _appearance.HighlightMode,
            QuoteHighlightDurationMs,
            QuoteBidAskPriceHighlightEnabled,
            QuoteBidAskSizeHighlightEnabled,
            QuoteLastPriceHighlightEnabled);
    }
}
