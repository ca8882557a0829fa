/*
 * Exposes the selected instrument card's display values, panel toggles, chart interval, feed
 * precision, acquisition hours and voice and sound settings as bindable properties, most of them
 * read from the _selectedDetail snapshot. Setters skip unchanged values and otherwise start an
 * asynchronous apply method without awaiting it, so a getter returns the new value only once that
 * method has updated the detail. Connection logins are saved outside the workspace through a chain
 * of save tasks, so each save runs after the one before it. Startup loads voices and the
 * watchlist, in batches of six cards, optionally connects at the same time, then attaches
 * listeners and background loops and makes a final auto-connect check.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Commercial;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.IB.Session;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// These hold no state of their own; every read goes straight to _selectedDetail.
    /// </summary>
    public string SelectedInstrumentBidPriceText => _selectedDetail.BidPriceText;
    public string SelectedInstrumentAskPriceText => _selectedDetail.AskPriceText;
    public string SelectedInstrumentAskSizeText => _selectedDetail.AskSizeText;
    public string SelectedInstrumentFiveSecondBars => _selectedDetail.FiveSecondBars;
    public string SelectedInstrumentLowText => _selectedDetail.LowText;
    public string SelectedInstrumentHighText => _selectedDetail.HighText;
    public string SelectedInstrumentRangeStripText => _selectedDetail.RangeStripText;
    public string SelectedInstrumentBrokerMessage => _selectedDetail.BrokerMessage;
    public string SelectedInstrumentTrades => _selectedDetail.Trades;
    public string SelectedInstrumentDepth => _selectedDetail.Depth;
    /// <summary>
    /// The sound-test options are taken by fixed position: index 0 is price move, 1 is quantity
    /// move, 2 is new high and 3 is new low. A collection shorter than four entries throws on read.
    /// </summary>
    public AudioSoundOptionViewModel PriceMoveSoundTestOption => SelectedInstrumentSoundTestOptions[0];
    public AudioSoundOptionViewModel QuantityMoveSoundTestOption => SelectedInstrumentSoundTestOptions[1];
    public AudioSoundOptionViewModel NewHighSoundTestOption => SelectedInstrumentSoundTestOptions[2];
    public AudioSoundOptionViewModel NewLowSoundTestOption => SelectedInstrumentSoundTestOptions[3];
    /// <summary>
    /// Positions 0 to 2 of WorkspaceAudioSoundOptions back the event, alert and bell options, so
    /// that collection needs at least three entries.
    /// </summary>
    public WorkspaceAudioSoundOptionViewModel MarketEventSoundOption => WorkspaceAudioSoundOptions[0];
    public WorkspaceAudioSoundOptionViewModel MarketAlertSoundOption => WorkspaceAudioSoundOptions[1];
    public WorkspaceAudioSoundOptionViewModel MarketBellSoundOption => WorkspaceAudioSoundOptions[2];
    public bool SelectedInstrumentTapeEnabled
    {
        get => _selectedDetail.TapeEnabled;
        set
        {
            // While _syncingSelectedTapeEnabled is set, a value pushed from the model into the
            // view does not come back as a user change. An equal value is ignored as well.
            if (_syncingSelectedTapeEnabled || _selectedDetail.TapeEnabled == value)
            {
                return;
            }

            // The apply task is discarded, so the setter does not observe its outcome, and the
            // getter keeps the old value until that task updates _selectedDetail.
            _ = ApplySelectedInstrumentTapeEnabledAsync(value);
        }
    }

    public bool SelectedInstrumentTrendPanelEnabled
    {
        get => _selectedDetail.TrendPanelEnabled;
        set
        {
            // Same guard pattern as the tape toggle, with its own syncing flag.
            if (_syncingSelectedTrendPanelEnabled || _selectedDetail.TrendPanelEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentTrendPanelEnabledAsync(value);
        }
    }

    public bool SelectedInstrumentChartPanelEnabled
    {
        get => _selectedDetail.ChartPanelEnabled;
        set
        {
            if (_syncingSelectedChartPanelEnabled || _selectedDetail.ChartPanelEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentChartPanelEnabledAsync(value);
        }
    }

    public TapeDisplayModeOptionViewModel SelectedInstrumentTapeDisplayMode
    {
        // Returns null when no option carries the detail's current mode.
        get => SelectedInstrumentTapeDisplayModeOptions.FirstOrDefault(option => option.Mode == _selectedDetail.TapeDisplayMode);
        set
        {
            // A null selection, for example from a list being rebuilt, is ignored rather than
            // applied.
            if (value is null || _syncingSelectedTapeDisplayMode || _selectedDetail.TapeDisplayMode == value.Mode)
            {
                return;
            }

            _ = ApplySelectedInstrumentTapeDisplayModeAsync(value.Mode);
        }
    }

    /// <summary>
    /// False when nothing is selected, because the null-conditional result is compared with true.
    /// </summary>
    public bool CanSelectInstrumentChartBarInterval =>
        SelectedInstrument?.CanSelectChartBarInterval == true;

    public ChartBarIntervalOptionViewModel SelectedInstrumentChartBarInterval
    {
        // In IbLiveBar1Min render mode the fixed five-second option is always reported, and First
        // throws if the options lack it. Otherwise the auto option is chosen when
        // NativeAutoInterval is true or nothing is selected, and in any other case the non-auto
        // option whose Interval equals _selectedDetail.ChartBarInterval. Example: with
        // NativeAutoInterval false and an interval of FiveSeconds, the chosen option has IsAuto
        // false and Interval FiveSeconds.
        get => SelectedInstrument?.ChartRenderMode != QuoteChartRenderMode.IbLiveBar1Min
            ? SelectedInstrumentChartBarIntervalOptions.FirstOrDefault(option =>
                option.IsAuto == (SelectedInstrument?.LatestState.Preferences.Chart.NativeAutoInterval ?? true) &&
                (option.IsAuto || option.Interval == _selectedDetail.ChartBarInterval))
            : SelectedInstrumentChartBarIntervalOptions.First(option => !option.IsAuto && option.Interval == QuoteChartBarInterval.FiveSeconds);
        set
        {
            // Comparing against the current getter stops a round-trip set of the same option from
            // starting another save.
            if (!CanSelectInstrumentChartBarInterval || value is null || SelectedInstrumentChartBarInterval == value)
            {
                return;
            }

            if (SelectedInstrument is { } card)
            {
                // The auto option is passed on as a null interval, and any other option as its
                // concrete Interval.
                _ = SetNativeChartIntervalAsync(card, value.IsAuto ? null : value.Interval);
            }
        }
    }

    public bool SelectedInstrumentChartVolumeEnabled
    {
        get => _selectedDetail.ChartVolumeEnabled;
        set
        {
            // Only equal values are filtered here; no syncing flag is checked for volume.
            if (_selectedDetail.ChartVolumeEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentChartVolumeEnabledAsync(value);
        }
    }

    /// <summary>
    /// With IncludeCancelCommand, the toolkit generates a recover command and a matching cancel
    /// command, and the cancel command trips the token that this method passes to
    /// RecoverTransactionsAsync.
    /// </summary>
    [RelayCommand(IncludeCancelCommand = true)]
    private async Task RecoverSelectedTransactionsAsync(CancellationToken cancellationToken)
    {
        if (SelectedInstrument is not { } card)
        {
            return;
        }

        // The status shows this fixed text first, then each progress report, then the final
        // message that the service returns.
        StatusMessage = "Recovering the full session…";
        try
        {
            StatusMessage = await _workspaceService.RecoverTransactionsAsync(
                card.Instrument.StableKey,
                new Progress<string>(message => StatusMessage = message),
                cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as a pause rather than a failure; any other exception shows
            // its own message.
            StatusMessage = "Recovery paused · received pages retained · run again to resume.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"Transaction recovery incomplete: {exception.Message}";
        }
    }

    public string SelectedInstrumentAcquisitionHours
    {
        // With no selection, or with the extended session off, the getter reports "LiquidHours".
        get => SelectedInstrument?.ExtendedSessionEnabled == true ? "TradingHours" : "LiquidHours";
        set
        {
            // Only strings listed in AcquisitionHoursOptions are accepted; anything else is
            // dropped silently.
            if (SelectedInstrument is { } card && AcquisitionHoursOptions.Contains(value))
            {
                // An unchanged value still starts an update when _acquisitionHoursUpdates reports
                // a CurrentCount of 0. Example: selecting "LiquidHours" while it is already
                // current starts an update only in that state.
                if (value != SelectedInstrumentAcquisitionHours ||
                    _acquisitionHoursUpdates.CurrentCount == 0)
                {
                    _ = SetInstrumentAcquisitionHoursAsync(card, value == "TradingHours");
                }
            }
        }
    }

    public bool SelectedInstrumentPrecisionEnabled
    {
        // Precision is read from the card's LatestState preferences, not from _selectedDetail, and
        // is false with no selection.
        get => SelectedInstrument?.LatestState.Preferences.Feeds.TransactionPrecisionEnabled == true;
        set
        {
            if (SelectedInstrument is not null && value != SelectedInstrumentPrecisionEnabled)
            {
                _ = ApplyPrecisionAsync(value);
            }
        }
    }

    public string SelectedInstrumentPrecisionDescription =>
        SelectedInstrumentPrecisionEnabled
            ? "Last · individual transactions · uses a tick-by-tick subscription"
            : "IB filtered transactions · transaction detail may be incomplete";

    /// <summary>
    /// Flips the given card's own flag and targets that card instead of the current selection.
    /// </summary>
    public Task ToggleInstrumentPrecisionAsync(InstrumentCardViewModel card)
        => ApplyPrecisionAsync(!card.TransactionPrecisionEnabled, card);

    /// <summary>
    /// The preferences record is copied with only Feeds.TransactionPrecisionEnabled changed and
    /// saved, then reloaded and applied to the card. The card therefore shows the stored value
    /// rather than the requested one.
    /// </summary>
    private async Task ApplyPrecisionAsync(
        bool enabled,
        InstrumentCardViewModel? card = null)
    {
        var selected = card ?? SelectedInstrument;
        if (selected is null)
        {
            return;
        }

        try
        {
            var preferences = selected.LatestState.Preferences;
            await _workspaceService.SavePreferencesAsync(
                preferences with
                {
                    Feeds = preferences.Feeds with
                    {
                        TransactionPrecisionEnabled = enabled
                    }
                });
            var confirmed = await _workspaceService
                .LoadPreferencesAsync(selected.Instrument.StableKey);
            selected.Apply(selected.LatestState with { Preferences = confirmed });
            // Example: with enabled true and confirmed false, the refusal text is shown; with both
            // true, "requested" is shown; when disabling, the filtered text is shown whatever was
            // confirmed.
            StatusMessage = enabled && !confirmed.Feeds.TransactionPrecisionEnabled
                ? "IB refused transaction precision; IB filtered reconstruction remains active."
                : enabled
                    ? "Transaction precision requested."
                    : "IB filtered reconstruction enabled.";
        }
        catch (Exception exception)
        {
            StatusMessage = $"Precision unavailable: {exception.Message}";
        }

        // These notifications run after both success and failure, because the catch does not
        // return. They fire even when a card other than the selected one was changed.
        OnPropertyChanged(nameof(SelectedInstrumentAcquisitionHours));
        OnPropertyChanged(nameof(SelectedInstrumentPrecisionEnabled));
        OnPropertyChanged(nameof(SelectedInstrumentPrecisionDescription));
        NotifyMarketUsage();
    }

    public bool SelectedInstrumentDepthEnabled
    {
        get => _selectedDetail.DepthEnabled;
        set
        {
            // Same syncing-flag and equality guard as the other panel toggles.
            if (_syncingSelectedDepthEnabled || _selectedDetail.DepthEnabled == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentDepthEnabledAsync(value);
        }
    }

    public bool SelectedInstrumentDepthToggleEnabled =>
        HasSelectedInstrument && _selectedDetail.DepthToggleEnabled && !_depthRetryInProgress;

    public SpeechVoiceViewModel? DefaultSpeechVoice
    {
        // Reads the workspace-wide layout audio settings, not the selected card.
        get => ResolveVoice(_layout.Audio.DefaultVoiceId);
        set
        {
            // A null voice never clears the default; only a real selection changes it.
            if (value is null)
            {
                return;
            }

            var voiceId = value?.Id ?? string.Empty;
            // Voice ids are compared ordinally, so ids that differ only in case count as different
            // voices.
            if (string.Equals(_layout.Audio.DefaultVoiceId, voiceId, StringComparison.Ordinal))
            {
                return;
            }

            // Unlike the per-card settings, this calls ApplyAudioSettings directly with persist
            // set to true instead of starting a discarded task.
            ApplyAudioSettings(
                _layout.Audio with { DefaultVoiceId = voiceId },
                persist: true);
        }
    }

    public VoiceModeOptionViewModel SelectedInstrumentVoiceMode
    {
        // Returns null when no option matches the detail's voice mode.
        get => SelectedInstrumentVoiceModeOptions.FirstOrDefault(option => option.Mode == _selectedDetail.VoiceMode);
        set
        {
            if (value is null || _selectedDetail.VoiceMode == value.Mode)
            {
                return;
            }

            _ = ApplySelectedInstrumentVoiceModeAsync(value.Mode);
        }
    }

    public VoiceValueModeOptionViewModel SelectedInstrumentVoiceValueMode
    {
        get => SelectedInstrumentVoiceValueModeOptions.FirstOrDefault(option => option.Mode == _selectedDetail.VoiceValueMode);
        set
        {
            if (value is null || _selectedDetail.VoiceValueMode == value.Mode)
            {
                return;
            }

            // Each per-card audio change is passed as a function over the audio record together
            // with a status label, so ApplySelectedInstrumentAudioAsync can build the new settings
            // from its own current copy.
            _ = ApplySelectedInstrumentAudioAsync(
                audio => audio with
                {
                    Voice = audio.Voice with { ValueMode = value.Mode }
                },
                "voice value updated");
        }
    }

    public SpeechVoiceViewModel? SelectedInstrumentVoice
    {
        // The match is ordinal and case-sensitive; an id that appears in no list entry yields
        // null.
        get => InstrumentSpeechVoices.FirstOrDefault(voice =>
            voice.Id.Equals(_selectedDetail.VoiceId, StringComparison.Ordinal));
        set
        {
            if (value is null)
            {
                return;
            }

            var voiceId = value?.Id ?? string.Empty;
            if (string.Equals(_selectedDetail.VoiceId, voiceId, StringComparison.Ordinal))
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(
                audio => audio with
                {
                    Voice = audio.Voice with { VoiceId = voiceId }
                },
                "voice updated");
        }
    }

    public int SelectedInstrumentVoiceTimerSeconds
    {
        get => _selectedDetail.VoiceTimerSeconds;
        set
        {
            // Clamped before comparing. Example: 0 becomes 1 and 5000 becomes 3600, and if the
            // stored value is already 3600 nothing is saved.
            var normalized = Math.Clamp(value, 1, 3_600);
            if (_selectedDetail.VoiceTimerSeconds == normalized)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(
                audio => audio with
                {
                    Voice = audio.Voice with { TimerSeconds = normalized }
                },
                "voice timer updated");
        }
    }

    public bool SelectedInstrumentVoiceIncludeInstrumentName
    {
        get => _selectedDetail.VoiceIncludeInstrumentName;
        set
        {
            if (_selectedDetail.VoiceIncludeInstrumentName == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(
                audio => audio with
                {
                    Voice = audio.Voice with { IncludeInstrumentName = value }
                },
                "voice option updated");
        }
    }

    public bool SelectedInstrumentVoiceIncludeUnit
    {
        get => _selectedDetail.VoiceIncludeUnit;
        set
        {
            if (_selectedDetail.VoiceIncludeUnit == value)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(
                audio => audio with
                {
                    Voice = audio.Voice with { IncludeUnit = value }
                },
                "voice option updated");
        }
    }

    public int SelectedInstrumentVoiceIntegerDigitsToDrop
    {
        get => _selectedDetail.VoiceIntegerDigitsToDrop;
        set
        {
            // Clamped to 0 through 5. Example: 7 is stored as 5.
            var normalized = Math.Clamp(value, 0, 5);
            if (_selectedDetail.VoiceIntegerDigitsToDrop == normalized)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(
                audio => audio with
                {
                    Voice = audio.Voice with { IntegerDigitsToDrop = normalized }
                },
                "voice format updated");
        }
    }

    public int SelectedInstrumentVoiceFractionDigitsToSpeak
    {
        get => _selectedDetail.VoiceFractionDigitsToSpeak;
        set
        {
            // Clamped to 0 through 3 before comparing.
            var normalized = Math.Clamp(value, 0, 3);
            if (_selectedDetail.VoiceFractionDigitsToSpeak == normalized)
            {
                return;
            }

            _ = ApplySelectedInstrumentAudioAsync(
                audio => audio with
                {
                    Voice = audio.Voice with { FractionDigitsToSpeak = normalized }
                },
                "voice format updated");
        }
    }

    public bool SelectedInstrumentPriceMoveSoundEnabled
    {
        get => _selectedDetail.PriceMoveSoundEnabled;
        // The sound setters have no equality check, so every set, even one with the current value,
        // starts a save.
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { PriceMoveEnabled = value } },
            "price sound updated");
    }

    public string SelectedInstrumentPriceMoveSoundPath
    {
        get => _selectedDetail.PriceMoveSoundPath;
        // A null path is stored as an empty string; the other path setters do the same.
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { PriceMovePath = value ?? string.Empty } },
            "price sound updated");
    }

    public bool SelectedInstrumentQuantityMoveSoundEnabled
    {
        get => _selectedDetail.QuantityMoveSoundEnabled;
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { QuantityMoveEnabled = value } },
            "quantity sound updated");
    }

    public string SelectedInstrumentQuantityMoveSoundPath
    {
        get => _selectedDetail.QuantityMoveSoundPath;
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { QuantityMovePath = value ?? string.Empty } },
            "quantity sound updated");
    }

    public bool SelectedInstrumentNewHighSoundEnabled
    {
        get => _selectedDetail.NewHighSoundEnabled;
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { NewHighEnabled = value } },
            "high sound updated");
    }

    public string SelectedInstrumentNewHighSoundPath
    {
        get => _selectedDetail.NewHighSoundPath;
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { NewHighPath = value ?? string.Empty } },
            "high sound updated");
    }

    public bool SelectedInstrumentNewLowSoundEnabled
    {
        get => _selectedDetail.NewLowSoundEnabled;
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { NewLowEnabled = value } },
            "low sound updated");
    }

    public string SelectedInstrumentNewLowSoundPath
    {
        get => _selectedDetail.NewLowSoundPath;
        set => _ = ApplySelectedInstrumentAudioAsync(
            audio => audio with { Sounds = audio.Sounds with { NewLowPath = value ?? string.Empty } },
            "low sound updated");
    }
    public bool HasSelectedInstrument => SelectedInstrument is not null;
    /// <summary>
    /// Optional. When it is null, a refresh does nothing and a save counts as successful.
    /// </summary>
    public IConnectionCatalog? ConnectionCatalog { get; set; }

    public async Task RefreshConnectionCatalogAsync(
        CancellationToken cancellationToken = default)
    {
        if (ConnectionCatalog is null)
        {
            return;
        }

        // Any catalog save already queued finishes first, so the load sees its result.
        await _catalogSaveTask;
        var catalog = await ConnectionCatalog.LoadLocalAsync(
            _serverSession.SnapshotProfiles(),
            cancellationToken);
        // The flag is true only while ApplyCatalog runs, and the finally block clears it even if
        // ApplyCatalog throws.
        _applyingConnectionCatalog = true;
        try
        {
            _serverSession.ApplyCatalog(catalog);
        }
        finally
        {
            _applyingConnectionCatalog = false;
        }

        // After the catalog is applied, the layout configuration is refreshed and only the layout
        // is persisted.
        RefreshLayoutConfiguration();
        await PersistLayoutOnlyAsync(reportAudio: false);
    }

    /// <summary>
    /// The profiles are captured when this is called. Each new save awaits the previous one, and
    /// _catalogSaveTask always holds the newest. Example: calls A and B in quick succession make B
    /// wait for A, so B's snapshot is written last.
    /// </summary>
    private Task<bool> PersistConnectionCatalogAsync()
    {
        var profiles = _serverSession.SnapshotProfiles();
        var previous = _catalogSaveTask;
        var task = PersistAsync();
        _catalogSaveTask = task;
        return task;

        async Task<bool> PersistAsync()
        {
            try
            {
                if (previous is not null)
                {
                    await previous;
                }

                // The || short-circuits, so a null catalog returns true without saving.
                return ConnectionCatalog is null ||
                    await ConnectionCatalog.SaveAsync(profiles);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                StatusMessage = "Logins could not be saved outside the workspace.";
                return false;
            }
        }
    }

    /// <summary>
    /// Passing no progress callback selects the sequential path, where voices and the workspace
    /// load fully before any card is built.
    /// </summary>
    public Task InitializeAsync(
        CancellationToken cancellationToken = default) =>
        InitializeAsync(
            cancellationToken,
            onCardsProgress: null,
            onAutoConnect: null,
            onCardsShown: null,
            onStartupTwsFinished: null);

    /// <summary>
    /// Asks _initialization with the attempted flag, the AutoConnect setting and the current
    /// session state.
    /// </summary>
    internal bool StartupAutoConnectPlanned =>
        _initialization.EvaluateAutoConnect(
            _autoConnectAttempted,
            AutoConnect,
            _workspaceService.Session.State).ShouldConnect;

    internal async Task InitializeAsync(
        CancellationToken cancellationToken,
        Func<int, int, Task>? onCardsProgress,
        Func<Task>? onAutoConnect = null,
        Func<Task>? onCardsShown = null,
        Action? onStartupTwsFinished = null)
    {
        // Returns at once when _initialization decides that initialization should not run, given
        // _initialized.
        if (!_initialization.ShouldInitialize(_initialized))
        {
            return;
        }

        await PreparePresentationAsync(cancellationToken);
        cancellationToken.ThrowIfCancellationRequested();
        var layoutChanged = false;
        var startupConnectionFailed = false;
        if (onCardsProgress is null)
        {
            await LoadSpeechVoicesAsync(cancellationToken);
            await _workspaceService.InitializeAsync(cancellationToken);
        }
        else
        {
            // Batched path: the voice list starts empty and voices load in the background as
            // _startupVoicesTask. The using declarations are disposed in reverse order when this
            // block ends, which is after loading and after any startup connection has been
            // awaited.
            ApplySpeechVoices([]);
            _startupVoicesTask = LoadStartupVoicesAsync(cancellationToken);
            using var opening = CancellationTokenSource
                .CreateLinkedTokenSource(cancellationToken);
            using var startupRecoveryDeferral =
                _workspaceService.DeferSessionRecovery();
            using var startupReadLease = _workspaceService.HoldStartupReads();
            var startupAutoConnect = StartupAutoConnectPlanned;
            Task<WorkspaceSessionCommandResult>? connection = null;
            if (startupAutoConnect)
            {
                // Marked before connecting, so the final EvaluateAutoConnect call receives true.
                _autoConnectAttempted = true;
                if (onAutoConnect is not null)
                {
                    await onAutoConnect();
                }

                opening.Token.ThrowIfCancellationRequested();
                // Set only when a runtime trace exists.
                _awaitingFirstStartupLiveQuote = _runtimeTrace is not null;
                // The connection runs on the thread pool, alongside card loading. If options
                // cannot be created, a completed failure result carries the message, so the later
                // await still reports it.
                connection = _serverSession.TryCreateOptions(
                    out var options,
                    out var message)
                    ? Task.Run(() => _sessionCommands.ConnectAsync(
                        options!,
                        _workspaceService.ConnectAsync,
                        () => _workspaceService.Session,
                        opening.Token))
                    : Task.FromResult(WorkspaceSessionCommandResult.Failure(message));
            }

            // Each watchlist instrument is keyed by its contract fields joined with \0. The set
            // drops duplicate keys, ignoring case, so the same card is not loaded twice.
            var startupLoaded = new HashSet<string>(
                StringComparer.OrdinalIgnoreCase);
            try
            {
                var watchlist = await _workspaceService.LoadWatchlistAsync(opening.Token);
                // The same function keys watchlist entries and loaded runtime instruments, so the
                // batch filter depends on both giving identical text. The slot between Currency
                // and Symbol is always empty.
                static string CardKey(ResolvedInstrument item) =>
                    $"{item.ConId}\0{item.PrimaryExchange}\0{item.Exchange}\0{item.Currency}\0\0{item.Symbol}\0{item.SecurityType}";
                // The batch loop runs off the UI thread. Where(startupLoaded.Add) both drops
                // duplicates and records new keys, and Chunk(6) groups what is left. Example: 14
                // unique entries give batches of 6, 6 and 2.
                await Task.Run(async () =>
                {
                    // An empty watchlist still makes one empty load, which prepares the workspace service.
                    foreach (var batch in watchlist
                        .Select(CardKey)
                        .Where(startupLoaded.Add)
                        .Chunk(6)
                        .DefaultIfEmpty([]))
                    {
                        await _workspaceService
                            .LoadStartupCardsAsync(batch, opening.Token);
                        // The runtime states the batch loaded become cards on the UI thread. The
                        // cards are not saved here; the layout is persisted once, later.
                        await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            foreach (var runtime in _workspaceService.GetRuntimeSnapshot())
                            {
                                // Only runtimes whose key is in the current batch are upserted, so
                                // cards from earlier batches are not touched again. The |= keeps
                                // layoutChanged true once any upsert reports a change.
                                if (batch.Contains(CardKey(runtime.Instrument), StringComparer.OrdinalIgnoreCase))
                                {
                                    layoutChanged |= UpsertCard(runtime, refreshAggregateUi: false);
                                }
                            }
                        });

                        // Progress counts cards shown so far against all watchlist entries,
                        // duplicates included. The total can therefore exceed the cards that end
                        // up shown.
                        await (onCardsProgress?.Invoke(
                            Instruments.Count,
                            watchlist.Count) ?? Task.CompletedTask);
                    }

                    // After the last batch, the active layout is projected once on the UI thread.
                    // The Task that onCardsShown returns is not awaited here.
                    await Dispatcher.UIThread.InvokeAsync(ProjectActiveLayout);
                    onCardsShown?.Invoke();
                    onStartupTwsFinished?.Invoke();
                }, opening.Token);

                // Recorded only after every batch has finished.
                RecordStartupMilestone("cards-loaded");
                RecordStartupCardLoading(
                    _workspaceService.LastStartupCardLoading);
                // The startup connection's outcome is shown as a manual connect shows it.
                if (connection is not null)
                {
                    var connected = await connection;
                    StatusMessage = connected.StatusMessage;
                    // A failed startup connection keeps its status visible, because the ready
                    // message is then skipped.
                    startupConnectionFailed = !connected.Succeeded;
                }
            }
            finally
            {
                // If loading fails while the connection is still running, it is cancelled and
                // awaited. Nothing is left running unobserved.
                if (connection is not null && !connection.IsCompleted)
                {
                    // If the first service-owned read fails before this
                    // call is reached, the restore loop must not keep
                    // awaiting a gateway preflight that nobody observes.
                    await opening.CancelAsync();
                    await connection;
                }
            }
        }

        // Both paths continue here.
        cancellationToken.ThrowIfCancellationRequested();
        // Every runtime feeds the market pulse and the header. System instruments stop there and
        // get no analysis and no card. The others are analysed at the current UTC time and
        // upserted with the aggregate refresh on, including cards already built in batches.
        foreach (var runtime in _workspaceService.GetRuntimeSnapshot())
        {
            _marketPulse.ApplyRuntime(runtime);
            ApplyHeaderRuntime(runtime);
            if (runtime.IsSystemInstrument)
            {
                continue;
            }

            _marketAnalyses.Append(
                _marketAnalysisObserver.Observe(runtime, DateTimeOffset.UtcNow),
                ResolveDisplayTimeZone());
            layoutChanged |= UpsertCard(runtime, refreshAggregateUi: true);
        }

        // Entries already listed are skipped. The snapshot is read from its end, so new entries
        // are inserted in reverse snapshot order.
        var existingDiagnostics = Diagnostics
            .Select(diagnostic => diagnostic.Entry)
            .ToHashSet();
        foreach (var diagnostic in _workspaceService
            .GetDiagnosticsSnapshot()
            .Reverse())
        {
            if (!existingDiagnostics.Contains(diagnostic))
            {
                InsertDiagnosticEntry(diagnostic);
            }
        }

        foreach (var operation in _workspaceService.GetOperationsSnapshot())
        {
            UpsertOperationEntry(operation);
        }

        ProjectActiveLayout();
        // Listeners start after all snapshots are applied. The four loops are started without
        // being awaited; three of them share _clockCancellation, while the audio timer has its own
        // token.
        StartWorkspaceListeners();
        _ = RunAudioTimerAsync(_audioTimerCancellation.Token);
        _ = RunServerClockAsync(_clockCancellation.Token);
        _ = RunUiDispatcherProbeAsync(_clockCancellation.Token);
        _ = RunRuntimeTraceHeartbeatAsync(_clockCancellation.Token);
        RefreshSessionDetails();
        if (!startupConnectionFailed)
        {
            StatusMessage = _initialization.ReadyStatusMessage;
        }

        RefreshWorkspaceSummary();
        UpdateWorkspaceCanvasBounds();
        // Set only after every step above, so an exception before this point leaves it false.
        _initialized = true;
        TraceRuntime(
            "app",
            "initialized",
            "Info",
            "Main window initialized.",
            new { Instruments = Instruments.Count, Diagnostics = Diagnostics.Count, Operations = Operations.Count });
        // True when LocalClientId is not the automatic value. Together with card or display-market
        // changes, it asks _initialization whether the layout should be saved.
        var generatedSession =
            !TALRIVO.Domain.BrokerClientIds.IsAutomatic(
                _layout.Connection.LocalClientId);
        if (_initialization.ShouldPersistLayoutAfterSnapshot(
            (layoutChanged || _startupDisplayMarketsChanged) || generatedSession))
        {
            await PersistLayoutOnlyAsync(reportAudio: false);
        }

        cancellationToken.ThrowIfCancellationRequested();
        // On the batched path, a startup connection has already set the attempted flag. Marking
        // the attempt and connecting are separate decisions, and the connection is awaited.
        var autoConnect = _initialization.EvaluateAutoConnect(
            _autoConnectAttempted,
            AutoConnect,
            _workspaceService.Session.State);
        if (autoConnect.ShouldMarkAttempted)
        {
            _autoConnectAttempted = true;
        }

        if (autoConnect.ShouldConnect)
        {
            await ConnectCoreAsync(cancellationToken);
        }
    }
}
