/*
 * Keeps the main window's server clock, session-driven refreshes, display-profile switching,
 * layout saving and runtime tracing in step. A 500 ms loop runs RefreshServerClockDisplay on the
 * UI thread. That method projects server time forward from an anchor set by
 * UpdateServerClockAnchor, pushes it into the session panels and cards, and can request a
 * display-mode change. ApplyDisplayModeAsync then coalesces such requests, waits for preset and
 * window-recovery work to finish, and saves the layout. Trace calls go through TraceRuntime, which
 * filters them, serializes the payload and appends without blocking, while the probe loops measure
 * UI dispatcher delay.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using DorneRa.Desktop.Controls;
using TALRIVO.Domain;
using TALRIVO.Updater;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace DorneRa.Desktop.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IAsyncDisposable
{
    /// <summary>
    /// Routes the preset through the command object, then applies the result with the async variant
    /// so the layout save is awaited and the summary can be refreshed.
    /// </summary>
    private async Task ApplyAppearancePresetAsync(AppearanceThemeOption theme)
    {
        var result = _appearanceCommand.ApplyPreset(theme, _appearance.SelectTheme);
        await ApplyAppearanceCommandResultAsync(result);
    }

    /// <summary>
    /// Starts the layout save without awaiting it, and unlike the async variant it does not check
    /// ShouldRefreshSummary. A failed save can therefore overwrite the status message set here.
    /// </summary>
    private void ApplyAppearanceCommandResult(WorkspaceAppearanceCommandResult result)
    {
        if (result.ShouldApplyCards)
        {
            ApplyAppearanceToCards();
        }

        if (result.ShouldPersistLayout)
        {
            RefreshLayoutConfiguration();
            _ = PersistLayoutOnlyAsync();
        }

        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }
    }

    private async Task ApplyAppearanceCommandResultAsync(WorkspaceAppearanceCommandResult result)
    {
        if (result.ShouldApplyCards)
        {
            ApplyAppearanceToCards();
        }

        if (result.ShouldPersistLayout)
        {
            RefreshLayoutConfiguration();
            await PersistLayoutOnlyAsync();
        }

        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }

        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    /// <summary>
    /// Does nothing when the result says not to apply or no card is given. The card is re-projected
    /// from the stored layout before canvas bounds are recomputed, so the bounds see the card's
    /// final position.
    /// </summary>
    private void ApplyPanelDragResult(
        InstrumentCardViewModel card,
        WorkspacePanelDragResult result)
    {
        if (!result.ShouldApply || card is null)
        {
            return;
        }

        if (result.ZIndex is { } zIndex)
        {
            card.ZIndex = zIndex;
        }

        if (result.ShouldApplyStoredLayout)
        {
            ProjectCard(card, ActiveLayout);
        }

        if (result.ShouldUpdateCanvasBounds)
        {
            UpdateWorkspaceCanvasBounds();
        }

        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }

        if (result.ShouldRefreshSummary)
        {
            RefreshWorkspaceSummary();
        }
    }

    /// <summary>
    /// Re-anchors the clock to the session's reported server time before redrawing, so the display
    /// projects forward from the newest value. It then re-evaluates whether Connect and Disconnect
    /// can run.
    /// </summary>
    private void RefreshSessionDetails()
    {
        UpdateServerClockAnchor(_workspaceService.Session.ServerTime);
        RefreshServerClockDisplay();
        ConnectCommand.NotifyCanExecuteChanged();
        DisconnectCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Runs on every clock tick and after session changes, updating session panels, the market
    /// pulse, each card and the selected detail from one formatted server time.
    /// </summary>
    private void RefreshServerClockDisplay()
    {
        NotifyMarketUsage();
        var session = _workspaceService.Session;
        var serverTime = ResolveCurrentServerTimeText();
        _serverSession.ApplySession(_workspaceService.Session, serverTime);
        _marketPulse.ApplySession(serverTime);
        var hiddenCardChanged = false;
        // Every card in this pass checks auto-hide expiry and appearance against this one instant
        // rather than each reading the clock on its own.
        var hiddenAt = DateTimeOffset.UtcNow;
        foreach (var instrument in Instruments)
        {
            instrument.RefreshPrecisionSession(session);
            // Changes from all cards are combined with OR so the canvas bounds are recomputed at
            // most once after the loop, not once per card.
            hiddenCardChanged |= instrument.ExpireAutoHide(hiddenAt);
            instrument.RefreshSessionAppearance(hiddenAt);
        }

        _selectedDetail.RefreshSession(SelectedInstrument);
        if (hiddenCardChanged)
        {
            UpdateWorkspaceCanvasBounds();
        }
        // Only after initialization and in automatic mode. If a display-mode change is already
        // running, the request is dropped, but that running loop re-checks the resolved profile
        // before it exits.
        if (_initialized && AutomaticDisplayProfile && ResolveDisplayProfileId() != _activeDisplayProfileId)
        {
            RequestDisplayModeChange();
        }
    }

    private void RefreshWorkspaceSummary()
    {
        _workspaceSummary.Refresh(
            Instruments,
            SelectedInstrument,
            _workspaceService.Session,
            SessionText,
            UseDelayedData);
    }

    /// <summary>
    /// Throttles summary refreshes caused by streaming updates. A stored value of zero means no
    /// earlier refresh, so the first call always refreshes. Interlocked reads and writes keep the
    /// 64-bit tick value whole. The timestamp is taken before the refresh, so the interval counts
    /// from when the previous refresh started.
    /// </summary>
    private void RefreshWorkspaceSummaryForRuntimeFlush()
    {
        var now = DateTimeOffset.UtcNow;
        var previousTicks = Interlocked.Read(ref _lastRuntimeWorkspaceSummaryRefreshUtcTicks);
        if (previousTicks > 0 && now - new DateTimeOffset(previousTicks, TimeSpan.Zero) < RuntimeWorkspaceSummaryMinimumInterval)
        {
            // Real-time tick volume can make a full subscriber-summary projection
            // the dominant UI-thread cost. Keep the ticker/selected-symbol deltas live;
            // the next user, selection or session refresh publishes an exact summary.
            return;
        }

        RefreshWorkspaceSummary();
        Interlocked.Exchange(ref _lastRuntimeWorkspaceSummaryRefreshUtcTicks, now.UtcTicks);
    }

    private void InsertDiagnosticEntry(IBrokerDiagnosticsEvent entry)
    {
        _diagnostics.Insert(entry, ResolveDisplayTimeZone());
    }

    private void UpsertOperationEntry(BrokerOperationSnapshot operation)
    {
        _operations.Upsert(operation, ResolveDisplayTimeZone());
    }

    /// <summary>
    /// Returns true only when it rewrote _layout. It skips profiles without a region, and manual
    /// mode on the US region. When either the Markets page or the heat map differs from the region
    /// name, both are set to that name.
    /// </summary>
    private bool AlignDisplayMarketsAfterLoad()
    {
        if (ActiveDisplayProfile.Region is not { } region ||
            (!AutomaticDisplayProfile && region == WorkspaceDisplayMode.US))
        {
            return false;
        }

        var market = region.ToString();
        if (_layout.Window.Markets.Page == market &&
            _layout.Window.HeatMap.Market == market)
        {
            return false;
        }

        _layout = _layout with
        {
            Window = _layout.Window with
            {
                Markets = _layout.Window.Markets with { Page = market },
                HeatMap = _layout.Window.HeatMap with { Market = market }
            }
        };
        return true;
    }

    /// <summary>
    /// Coalesces requests. While a change is still running it returns, and ApplyDisplayModeAsync's
    /// closing loop condition picks up any pending request or profile mismatch.
    /// </summary>
    private void RequestDisplayModeChange()
    {
        var pending = _displayModeChangeTask;
        if (pending is not null && !pending.IsCompleted)
        {
            return;
        }

        _displayModeChangeTask = ApplyDisplayModeAsync();
    }

    /// <summary>
    /// Returns only when one pass sees both the preset-application and window-recovery completion
    /// sources unset. After waiting on a preset, it starts over, so recovery work that began
    /// meanwhile is also waited for, and the reverse.
    /// </summary>
    private async Task WaitForDeskLayoutOperationsAsync()
    {
        while (true)
        {
            if (_presetApplicationFinished is { } presetFinished)
            {
                await presetFinished.Task;
                continue;
            }

            while (_windowRecoveryFinished is { } recoveryFinished)
            {
                await recoveryFinished.Task;
            }

            if (_presetApplicationFinished is null && _windowRecoveryFinished is null)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Each pass waits for desk layout operations, applies any pending explicit request,
    /// re-projects the layout if the resolved profile changed, then saves. It repeats while a new
    /// request arrived or the resolved profile still differs, so requests made during the awaits
    /// are not lost.
    /// </summary>
    private async Task ApplyDisplayModeAsync()
    {
        do
        {
            await WaitForDeskLayoutOperationsAsync();
            if (_disposing)
            {
                return;
            }

            var profiles = WorkspaceLayouts.Profiles(_layout);
            var requested = _requestedDisplayProfileId;
            // Cleared before use so a request that arrives during the awaits below leaves a
            // non-null value for the loop condition to see. An unknown profile id is cleared here
            // and then ignored.
            _requestedDisplayProfileId = null;
            if (requested is not null &&
                (requested == "auto" || profiles.Find(requested) is not null))
            {
                // "auto" maps to FR. A named profile uses its region, or keeps the current mode
                // when its Region is null.
                var mode = requested == "auto"
                    ? WorkspaceDisplayMode.FR
                    : profiles.Find(requested)!.Region ?? _activeDisplayMode;
                SetLegacyDisplayMode(mode);
                _layout = _layout with
                {
                    Window = _layout.Window with
                    {
                        DisplayMode = mode,
                        DisplayProfileSelection = requested
                    }
                };
            }

            var resolvedProfileId = ResolveDisplayProfileId();
            if (resolvedProfileId != _activeDisplayProfileId)
            {
                // Taken before _activeDisplayMode is overwritten so DisplayProfileChanged receives
                // the mode being left.
                var previousMode = _activeDisplayMode;
                _activeDisplayProfileId = resolvedProfileId;
                foreach (var card in Instruments)
                {
                    // Auto-hide visibility is reset on every card before the new profile's layout
                    // is projected onto them.
                    card.ResetAutoHideVisibility();
                }
                ProjectActiveLayout();
                if (ActiveDisplayProfile.Region is { } region)
                {
                    _activeDisplayMode = region;
                    var market = region.ToString();
                    _layout = _layout with
                    {
                        Window = _layout.Window with
                        {
                            Markets = _layout.Window.Markets with { Page = market },
                            HeatMap = _layout.Window.HeatMap with { Market = market }
                        }
                    };
                    // The change event and the Markets and HeatMap notifications fire only when
                    // the new profile has a region. Profiles without one still get the arrangement
                    // notification below.
                    DisplayProfileChanged?.Invoke(previousMode, true);
                    OnPropertyChanged(nameof(MarketsLayout));
                    OnPropertyChanged(nameof(HeatMapLayout));
                }
                OnWorkspaceArrangementProfileChanged();
            }

            NotifyDisplayProfiles();
            // Saves on every pass, even when only the profile list notifications changed.
            await PersistLayoutOnlyAsync();
        }
        while (!_disposing &&
            (_requestedDisplayProfileId is not null || ResolveDisplayProfileId() != _activeDisplayProfileId));
    }

    private async Task ToggleCardAutoHideAsync(InstrumentCardViewModel card)
    {
        if (card is null)
        {
            return;
        }
        // Stores the opposite of the card's current auto-hide flag, keyed by the instrument's
        // StableKey rather than the card object.
        await ChangeLayoutsAsync(
            layout => WorkspaceLayouts.SetAutoHide(layout, card.Instrument.StableKey, !card.AutoHideEnabled));
    }

    /// <summary>
    /// Rebuilds _layout from the current view-model state. The saving code calls this first so that
    /// what is written matches what is on screen. The band flag is derived from the current header
    /// colour mode.
    /// </summary>
    private void RefreshLayoutConfiguration()
    {
        _layout = _layoutConfiguration.Build(
            _layout,
            _layout.Items,
            SelectedAppearanceTheme,
            _appearance.CardHeaderColor == CardHeaderColorMode.Band,
            CreateOptions(),
            _serverSession.SnapshotProfiles(),
            WorkspaceZoom,
            ToolPaneHeight,
            ToolPaneCollapsed,
            SelectedToolTab,
            SelectedSettingsTab,
            SelectedTimeZone,
            ResolveOperationSettingsOrDefault(),
            QuoteLegendVisible,
            _appearance.HighlightMode,
            QuoteHighlightDurationMs,
            QuoteBidAskPriceHighlightEnabled,
            QuoteBidAskSizeHighlightEnabled,
            QuoteLastPriceHighlightEnabled,
            ToolBarHidden,
            _appearance.CardHeaderColor,
            _appearance.CardHeaderContent);
    }

    /// <summary>
    /// A stored enum value is used only if it is a defined member. Otherwise the header colour
    /// falls back to Band when DynamicAppearance is set and None when it is not, and the header
    /// content falls back to Code. An out-of-range integer read from storage takes these fallbacks.
    /// </summary>
    private void LoadCardHeaderAppearance()
    {
        _appearance.CardHeaderColor =
            _layout.Window.CardHeaderColor is { } headerColor &&
            Enum.IsDefined(headerColor)
            ? headerColor
            : _layout.DynamicAppearance
                ? CardHeaderColorMode.Band
                : CardHeaderColorMode.None;
        _appearance.CardHeaderContent =
            _layout.Window.CardHeaderContent is { } headerContent &&
            Enum.IsDefined(headerContent)
            ? headerContent
            : CardHeaderContent.Code;
    }

    /// <summary>
    /// Tags the watchlist save with the rollover revision currently applied in this view model.
    /// </summary>
    private Task SaveCurrentWatchlistAsync(
        IReadOnlyList<ResolvedInstrument> instruments,
        CancellationToken cancellationToken = default)
        => _workspaceService.SaveWatchlistAtRolloverRevisionAsync(
            instruments,
            _appliedRolloverRevision,
            cancellationToken);

    /// <summary>
    /// Returns true when the save produced no status message. The revision is captured before the
    /// await so the save uses the revision from when it started, even if a rollover is applied
    /// meanwhile.
    /// </summary>
    private async Task<bool> PersistLayoutOnlyAsync(bool reportAudio = false)
    {
        RefreshLayoutConfiguration();
        var capturedAudio = _layout.Audio;
        var revision = _appliedRolloverRevision;
        var result = await _persistence.PersistLayoutAsync(
            _layout,
            layout => _workspaceService.SaveLayoutAtRolloverRevisionAsync(layout, revision));
        if (result.HasStatusMessage)
        {
            StatusMessage = result.StatusMessage!;
        }

        // The audio status is reported only if _layout.Audio still equals the captured value. A
        // newer audio edit made during the save then is not labelled with this save's outcome.
        if (reportAudio && _layout.Audio == capturedAudio)
        {
            AudioSaveStatusMessage = result.HasStatusMessage
                ? "Audio settings could not be saved; changes apply only to this session. " +
                    result.StatusMessage
                : "Audio settings saved.";
        }

        return !result.HasStatusMessage;
    }

    /// <summary>
    /// Combines the user's selected zone with the zone id stored in the layout window settings.
    /// </summary>
    private TimeZoneInfo ResolveDisplayTimeZone()
    {
        return _timeFormatter.ResolveDisplayTimeZone(
            SelectedTimeZone,
            _layout.Window.DisplayTimeZoneId);
    }

    private DateTimeOffset FormatDisplayTime(DateTimeOffset timestampUtc)
    {
        return _timeFormatter.FormatDisplayTime(timestampUtc, ResolveDisplayTimeZone());
    }

    private string FormatSessionServerTime(string? value)
    {
        return _timeFormatter.FormatSessionServerTime(value, ResolveDisplayTimeZone());
    }

    /// <summary>
    /// Prefers the projected live server time. When no anchor exists or the session is disconnected
    /// or faulted, it formats the raw session string instead.
    /// </summary>
    private string ResolveCurrentServerTimeText()
    {
        return TryResolveCurrentServerTimeUtc(out var currentServerTime)
            ? _timeFormatter.FormatSessionServerTime(currentServerTime, ResolveDisplayTimeZone())
            : FormatSessionServerTime(_workspaceService.Session.ServerTime);
    }

    /// <summary>
    /// Projects forward from the last anchor using elapsed machine time. For example, with an
    /// anchor of 10:00:00 taken at machine time 12:00:00, a machine time of 12:00:07.5 yields
    /// 10:00:07.5.
    /// </summary>
    private bool TryResolveCurrentServerTimeUtc(out DateTimeOffset timestampUtc)
    {
        timestampUtc = default;
        if (_serverClockAnchorUtc is not { } anchorUtc || _workspaceService.Session.State is
            BrokerConnectionState.Disconnected or BrokerConnectionState.Faulted)
        {
            return false;
        }

        timestampUtc = anchorUtc + (DateTimeOffset.UtcNow - _serverClockMachineAnchorUtc);
        return true;
    }

    private void UpdateServerClockAnchor(string? serverTime)
    {
        // A failed parse keeps the previous anchor. Both anchor fields are set together so their
        // offset stays consistent.
        if (!_timeFormatter.TryParseSessionServerTimeUtc(
            serverTime,
            ResolveDisplayTimeZone(),
            out var parsed))
        {
            return;
        }

        _serverClockAnchorUtc = parsed;
        _serverClockMachineAnchorUtc = DateTimeOffset.UtcNow;
    }

    /// <summary>
    /// Ticks every 500 ms, and each tick's work is awaited before the next wait, so refreshes never
    /// overlap. Cancellation ends the loop quietly.
    /// </summary>
    private async Task RunServerClockAsync(CancellationToken cancellationToken)
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(500));
            while (await timer.WaitForNextTickAsync(cancellationToken))
            {
                var clockTimer = Stopwatch.StartNew();
                // Background priority lets input and rendering work ahead of the clock refresh.
                await Dispatcher.UIThread.InvokeAsync(
                    RefreshServerClockDisplay,
                    DispatcherPriority.Background,
                    cancellationToken);
                // The outer await only returns the rollover task started on the UI thread. The
                // next await waits for that task to finish, so the measured latency includes it.
                var rolloverRefresh = await Dispatcher.UIThread.InvokeAsync(
                    RefreshWorkspaceAfterRolloverAsync,
                    DispatcherPriority.Background,
                    cancellationToken);
                await rolloverRefresh;
                clockTimer.Stop();
                // Slow ticks of 250 ms or more are traced, and ticks of one second or more are
                // traced as warnings.
                if (clockTimer.Elapsed >= TimeSpan.FromMilliseconds(250))
                {
                    TraceRuntime(
                        "ui-clock",
                        "refresh-latency",
                        clockTimer.Elapsed >= TimeSpan.FromSeconds(1) ? "Warning" : "Info",
                        $"Server clock UI refresh took {clockTimer.Elapsed.TotalMilliseconds:0.#} ms.",
                        new { durationMs = clockTimer.Elapsed.TotalMilliseconds });
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Runs only when tracing is configured. It posts a timestamped no-op to the UI thread each
    /// second to measure how long queued Background work waits.
    /// </summary>
    private async Task RunUiDispatcherProbeAsync(CancellationToken cancellationToken)
    {
        if (_runtimeTrace is null)
        {
            return;
        }
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                // The flag allows only one probe in flight. If the UI thread is stalled, later
                // ticks skip posting instead of piling up probes.
                if (Interlocked.CompareExchange(ref _uiDispatcherProbeScheduled, 1, 0) == 0)
                {
                    var sequence = Interlocked.Increment(ref _uiDispatcherProbePostedCount);
                    var postedUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
                    Interlocked.Exchange(ref _uiDispatcherProbePostedUtcTicks, postedUtcTicks);
                    Dispatcher.UIThread.Post(() => CompleteUiDispatcherProbe(sequence, postedUtcTicks), DispatcherPriority.Background);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Measures queue delay in whole milliseconds, clamped at zero in case the wall clock moved
    /// backwards. It clears the in-flight flag so the next tick can post again.
    /// </summary>
    private void CompleteUiDispatcherProbe(long sequence, long postedUtcTicks)
    {
        var nowUtcTicks = DateTimeOffset.UtcNow.UtcTicks;
        var delayMs = Math.Max(0, (nowUtcTicks - postedUtcTicks) / TimeSpan.TicksPerMillisecond);
        Interlocked.Exchange(ref _uiDispatcherProbeLastDelayMs, delayMs);
        Interlocked.Exchange(ref _uiDispatcherProbeLastCompletedUtcTicks, nowUtcTicks);
        Interlocked.Increment(ref _uiDispatcherProbeCompletedCount);
        Interlocked.Exchange(ref _uiDispatcherProbeScheduled, 0);

        // Fast probes are traced only on every 15th sequence. For example, sequence 30 at 12 ms is
        // traced as Info, sequence 31 at 12 ms is skipped, and any probe at 1200 ms is traced as
        // Warning.
        if (delayMs < 250 && sequence % 15 != 0)
        {
            return;
        }

        TraceRuntime(
            "ui-dispatcher",
            "probe",
            delayMs >= 1_000 ? "Warning" : "Info",
            $"UI dispatcher probe completed after {delayMs} ms.",
            new
            {
                sequence,
                delayMs,
                posted = Interlocked.Read(ref _uiDispatcherProbePostedCount),
                completed = Interlocked.Read(ref _uiDispatcherProbeCompletedCount)
            });
    }

    /// <summary>
    /// Every five seconds, when tracing is configured, records uptime since the startup origin, the
    /// thread count and the build version.
    /// </summary>
    private async Task RunRuntimeTraceHeartbeatAsync(CancellationToken cancellationToken)
    {
        if (_runtimeTrace is null)
        {
            return;
        }

        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(5));
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false))
            {
                var process = Process.GetCurrentProcess();
                var payload = new
                {
                    uptimeSeconds = Stopwatch.GetElapsedTime(_startupTimingOrigin).TotalSeconds,
                    threads = process.Threads.Count,
                    version = BuildIdentity.Version
                };
                TraceRuntime("process", "heartbeat", "Info", "Desktop process heartbeat.", payload);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Drops the entry when no trace sink exists, or when it is a performance component and
    /// performance logging is off. The append is not awaited, so callers on hot paths never wait on
    /// trace I/O.
    /// </summary>
    private void TraceRuntime(
        string component,
        string eventName,
        string severity,
        string message,
        object? payload = null)
    {
        if (_runtimeTrace is null)
        {
            return;
        }
        // Keep hot-path timing measurement and quality/buffer trace state
        // independent. The setting still suppresses high-volume performance
        // diagnostics without changing stream authority, gaps, or backfill.
        if (!PerformanceRuntimeLoggingEnabled && IsPerformanceRuntimeTrace(component))
        {
            return;
        }

        string? payloadJson = null;
        if (payload is not null)
        {
            // If serialization throws, the payload's ToString is stored instead, so one odd
            // payload never loses the whole entry.
            try { payloadJson = JsonSerializer.Serialize(payload, RuntimeTraceJsonOptions); }
            catch { payloadJson = payload.ToString(); }
        }
        _ = AppendRuntimeTraceAsync(new RuntimeTraceEntry
        {
            TimestampUtc = DateTimeOffset.UtcNow,
            Component = component,
            EventName = eventName,
            Severity = severity,
            Message = message,
            Payload = payloadJson
        });
    }

    /// <summary>
    /// Counts every flush and traces one whose queue wait passed the threshold, with the process
    /// CPU share since the previous traced flush.
    /// </summary>
    private void TraceRuntimeFlush(int batchCount, TimeSpan elapsed, TimeSpan queueDelay)
    {
        var flushes = Interlocked.Increment(ref _runtimeFlushCount);
        if (queueDelay < RuntimeUiFlushWaitTraceThreshold)
            return;

        var now = DateTimeOffset.UtcNow;
        var processorTime = Process.GetCurrentProcess().TotalProcessorTime;
        var wallMs = (now - _lastRuntimeTraceTimestampUtc).TotalMilliseconds;
        // CPU share over the window since the last traced flush, spread across all cores. For
        // example, 2000 ms of CPU over 1000 ms of wall time on 8 processors gives 2000 × 100 /
        // 1000 / 8 = 25%.
        var cpuPercent = wallMs > 0
            ? (processorTime - _lastRuntimeTraceProcessorTime).TotalMilliseconds * 100 / wallMs / Environment.ProcessorCount
            : 0;
        // The baseline advances only on traced flushes, because untraced flushes return earlier.
        _lastRuntimeTraceTimestampUtc = now;
        _lastRuntimeTraceProcessorTime = processorTime;
        TraceRuntime(
            "ui-runtime",
            "flush",
            nameof(BrokerDiagnosticSeverity.Warning),
            $"Runtime flush of {batchCount} updates waited {queueDelay.TotalMilliseconds:0.#} ms.",
            new
            {
                batchCount,
                elapsedMs = Round(elapsed.TotalMilliseconds),
                queueDelayMs = Round(queueDelay.TotalMilliseconds),
                flushes,
                updatesReceived = Interlocked.Read(ref _runtimeUpdatesReceived),
                cpuPercent = Round(cpuPercent)
            });
    }

    /// <summary>
    /// Rounds to one decimal place to keep trace payloads compact.
    /// </summary>
    private static double Round(double value) => Math.Round(value, 1);

    /// <summary>
    /// These four components are the ones muted by the performance logging setting. Startup traces
    /// pass this filter, and shutdown timing is appended directly without going through it.
    /// </summary>
    private static bool IsPerformanceRuntimeTrace(string component)
        => component is "process" or "ui-runtime" or "ui-dispatcher" or "ui-clock";

    /// <summary>
    /// Skipped while disposing or when tracing is off. It records elapsed time since the startup
    /// timing origin.
    /// </summary>
    internal void RecordStartupMilestone(string milestone)
    {
        if (_disposing || _runtimeTrace is null)
        {
            return;
        }

        TraceRuntime(
            "startup",
            milestone,
            "Info",
            "Desktop startup milestone.",
            new
            {
                elapsedMs = Stopwatch.GetElapsedTime(_startupTimingOrigin).TotalMilliseconds,
                version = BuildIdentity.Version
            });
    }

    /// <summary>
    /// Writes card-by-card startup timings plus totals summed across all cards. Several payload
    /// keys differ from the property names they read, for example historyMs comes from
    /// CaptureFlushMs, so keep the mapping when editing either side.
    /// </summary>
    private void RecordStartupCardLoading(StartupCardLoading loading)
    {
        if (_disposing || _runtimeTrace is null || loading is null)
        {
            return;
        }

        TraceRuntime(
            "startup",
            "card-loading",
            "Info",
            $"{loading.Cards.Count} cards loaded in {loading.TotalMs:N0} ms.",
            new
            {
                version = BuildIdentity.Version,
                totalMs = Round(loading.TotalMs),
                historyMs = Round(loading.CaptureFlushMs),
                sessionBarsMs = Round(loading.DailyBarsReadMs),
                afterConnectionMs = Round(loading.AfterConnectionMs),
                benchmarkBarsMs = Round(loading.BenchmarksMs),
                cardTotals = new
                {
                    capabilitiesMs = Round(loading.Cards.Sum(c => c.CapabilitiesMs)),
                    snapshotSummaryMs = Round(loading.Cards.Sum(c => c.SessionBarsMs)),
                    snapshotSummaryShadowMs = Round(loading.Cards.Sum(c => c.SessionBarsLockWaitMs)),
                    historyExactMs = Round(loading.Cards.Sum(c => c.HistoryMs)),
                    historyExactShadowMs = Round(loading.Cards.Sum(c => c.DailyBarsMs)),
                    tradesMs = Round(loading.Cards.Sum(c => c.TradesMs)),
                    tradesLockWaitMs = Round(loading.Cards.Sum(c => c.TradesLockWaitMs)),
                    screenUpdateMs = Round(loading.Cards.Sum(c => c.ScreenUpdateMs)),
                    runtimeContextMs = Round(loading.Cards.Sum(c => c.RuntimeContextMs))
                },
                cards = loading.Cards.Select(c => new
                {
                    symbol = c.Symbol,
                    instrument = c.InstrumentKey,
                    totalMs = Round(c.TotalMs),
                    capabilitiesMs = Round(c.CapabilitiesMs),
                    snapshotSummaryMs = Round(c.SessionBarsMs),
                    snapshotSummaryShadowMs = Round(c.SessionBarsLockWaitMs),
                    historyExactMs = Round(c.HistoryMs),
                    historyExactShadowMs = Round(c.DailyBarsMs),
                    tradesMs = Round(c.TradesMs),
                    tradesLockWaitMs = Round(c.TradesLockWaitMs),
                    tradesRead = c.TradesRead,
                    screenUpdateMs = Round(c.ScreenUpdateMs),
                    runtimeContextMs = Round(c.RuntimeContextMs)
                })
            });
    }

    /// <summary>
    /// The severity is Warning if any stage reported "failed". This bypasses TraceRuntime, so the
    /// performance filter does not apply, and the returned task lets the caller wait for the write
    /// during shutdown.
    /// </summary>
    internal Task RecordShutdownTimingAsync(
        IReadOnlyList<(string Stage, string Status, double ElapsedMs)> timings)
    {
        if (_runtimeTrace is null)
        {
            return Task.CompletedTask;
        }

        var severity = timings.Any(t => t.Status == "failed") ? "Warning" : "Info";
        return AppendRuntimeTraceAsync(new RuntimeTraceEntry
        {
            TimestampUtc = DateTimeOffset.UtcNow,
            Component = "app",
            EventName = "shutdown",
            Severity = severity,
            Message = "Main window shutdown stages.",
            Payload = JsonSerializer.Serialize(
                timings.Select(t => new { t.Stage, t.Status, elapsedMs = t.ElapsedMs }),
                RuntimeTraceJsonOptions)
        });
    }

    /// <summary>
    /// Every caller checks _runtimeTrace for null first. All exceptions are swallowed.
    /// </summary>
    private async Task AppendRuntimeTraceAsync(RuntimeTraceEntry entry)
    {
        try
        {
            await _runtimeTrace!.AppendAsync(entry, CancellationToken.None).ConfigureAwait(false);
        }
        catch
        {
            // Diagnostics must never interrupt market data, persistence, or UI work.
        }
    }

    /// <summary>
    /// Normalizes once, updates the UI controls without saving, then hands the same normalized
    /// settings to the workspace service.
    /// </summary>
    private void ApplyOperationSettingsToUi(BrokerOperationSettings settings)
    {
        var normalized = settings.Normalize();
        ApplyIbRequestInterval(normalized.Base100BackfillQueueIntervalSeconds, persist: false);
        _workspaceService.ApplyOperationSettings(normalized);
    }

    private BrokerOperationSettings ResolveOperationSettingsOrDefault()
    {
        return TryResolveOperationSettings(out var settings)
            ? settings
            : _layout.Operations.Normalize();
    }

    /// <summary>
    /// Builds the settings from the current rate slider, converted to an interval in seconds and
    /// normalized.
    /// </summary>
    private bool TryResolveOperationSettings(out BrokerOperationSettings settings)
    {
        settings = new BrokerOperationSettings
        {
            Base100BackfillQueueIntervalSeconds = ConvertRateToInterval(IbRequestRateSeconds),
        }.Normalize();
        return true;
    }

    private void ApplyIbRequestRate(double requestsPerSecond, bool persist)
        => ApplyIbRequestInterval(ConvertRateToInterval(requestsPerSecond), persist);

    /// <summary>
    /// Normalizes the interval, then writes back both the rate and the text, which keeps up to two
    /// decimals in invariant format. For example, 0.4 s becomes rate 2.5 and text "0.4". The 0.0001
    /// tolerance avoids rewriting the rate over floating-point noise.
    /// </summary>
    private void ApplyIbRequestInterval(double intervalSeconds, bool persist)
    {
        var normalized = new BrokerOperationSettings
        {
            Base100BackfillQueueIntervalSeconds = intervalSeconds
        }.Normalize();
        var normalizedIntervalSeconds = normalized.Base100BackfillQueueIntervalSeconds;
        var intervalText = normalizedIntervalSeconds.ToString(
            "0.##",
            CultureInfo.InvariantCulture);
        var normalizedRate = ConvertIntervalToRate(normalizedIntervalSeconds);
        // The flag stays raised while both properties are written and is cleared in finally, even
        // if a setter throws.
        _syncingOperationSettings = true;
        try
        {
            if (Math.Abs(IbRequestRateSeconds - normalizedRate) > 0.0001)
            {
                IbRequestRateSeconds = normalizedRate;
            }

            if (!string.Equals(
                Base100BackfillQueueIntervalSecondsText,
                intervalText,
                StringComparison.Ordinal))
            {
                Base100BackfillQueueIntervalSecondsText = intervalText;
            }
        }
        finally
        {
            _syncingOperationSettings = false;
        }

        OnPropertyChanged(nameof(IbRequestRateLabel));
        // Without persist, only the UI is synchronized. With it, the settings also reach the
        // service, the layout is rebuilt and the save starts without being awaited.
        if (!persist)
        {
            return;
        }

        _workspaceService.ApplyOperationSettings(normalized);
        RefreshLayoutConfiguration();
        _ = PersistLayoutOnlyAsync();
    }

    /// <summary>
    /// Clamps the rate to 0.1–2.5 requests per second, so intervals range from 0.4 s to 10 s. For
    /// example, 5 gives 0.4 s and 0.05 gives 10 s.
    /// </summary>
    private static double ConvertRateToInterval(double requestsPerSecond)
    {
        var rate = Math.Clamp(requestsPerSecond, 0.1, 2.5);
        return 1d / rate;
    }

    /// <summary>
    /// The inverse conversion with the same clamp. An interval of 0 gives infinity, which clamps to
    /// 2.5.
    /// </summary>
    private static double ConvertIntervalToRate(double intervalSeconds)
        => Math.Clamp(1d / intervalSeconds, 0.1, 2.5);

    /// <summary>
    /// Tries the invariant culture first, then the current culture. Because NumberStyles.Float has
    /// no thousands separator, "1,5" fails the invariant parse and can then parse as 1.5 in a
    /// comma-decimal culture. Zero or negative values return false but leave the parsed number in
    /// result.
    /// </summary>
    private static bool TryParsePositiveDouble(string? value, out double result)
    {
        if (double.TryParse(
                value,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out result) ||
            double.TryParse(
                value,
                NumberStyles.Float,
                CultureInfo.CurrentCulture,
                out result))
        {
            return result > 0;
        }

        result = 0;
        return false;
    }
}
