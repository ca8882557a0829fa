using System.Diagnostics;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// The desktop's session members: rollover revisions, startup card loading, session-bar
/// recovery and cloud restore hooks, header and depth subscriptions.
/// </summary>
public sealed partial class QuoteWorkspaceService
{
    private const int SessionBarsMaxBars = 30000;
    private readonly object _sessionGate = new();
    private readonly HashSet<string> _tradeDepthKeys = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<MarketCoverage>> _verifiedEmptySessionBars = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<ResolvedInstrument> _deferredRecoveries = [];
    private readonly SemaphoreSlim _startupReadGate = new(1, 1);
    private WorkspaceLayoutDocument _layout = new();
    private WorkspaceRolloverState _rolloverState = WorkspaceRolloverState.Initial;
    private SessionRecoveryService? _sessionRecovery;
    private int _recoveryDeferrals;
    private StartupCardLoadingRun? _startupRun;
    private StartupCardLoading _lastStartupCardLoading = StartupCardLoading.Empty;
    private bool _startupPrepared;

    /// <summary>Scans the runtime for market opportunities with the trading desk's settings.</summary>
    public MarketOpportunityService Opportunities { get; }

    /// <summary>The cloud copy of session bars, when the product's cloud is configured.</summary>
    public ISessionMarketCloud? SessionBarCache { get; set; }

    /// <summary>
    /// Setting it mirrors the recovery's progress into each instrument's "session-bars" history
    /// activity.
    /// </summary>
    public SessionRecoveryService? SessionRecovery
    {
        get => _sessionRecovery;
        set
        {
            // The handler is detached from the old recovery first, so progress is never mirrored
            // twice. Setting the same instance leaves exactly one handler.
            if (_sessionRecovery is not null) _sessionRecovery.Progress -= ShowSessionRecovery;
            _sessionRecovery = value;
            if (value is not null) value.Progress += ShowSessionRecovery;
        }
    }

    /// <summary>
    /// These settings come from the layout captured at the first startup card load. Before that
    /// load they hold the defaults of a new layout.
    /// </summary>
    public int MarketSyncIntervalSeconds => _layout.MarketSyncIntervalSeconds;
    public bool KeepLocalMarketArchives => _layout.KeepLocalMarketArchives;
    public int LocalMarketRetentionDays => _layout.LocalMarketRetentionDays;

    public WorkspaceRolloverState RolloverState
    {
        get { lock (_sessionGate) return _rolloverState; }
    }

    public StartupCardLoading LastStartupCardLoading
    {
        // While a lease is held this returns live timings, with TotalMs still growing. Otherwise
        // it returns the last finished run.
        get { lock (_sessionGate) return _startupRun?.Build() ?? _lastStartupCardLoading; }
    }

    public bool ContainsRuntimeInstrument(string instrumentKey) => _runtime.GetState(instrumentKey) is not null;

    public Task<IReadOnlyList<ResolvedInstrument>> FindFutureChainAsync(ResolvedInstrument seed, CancellationToken cancellationToken = default)
        => _broker.FindFutureChainAsync(seed, cancellationToken);

    public Task SaveLayoutAtRolloverRevisionAsync(WorkspaceLayoutDocument document, long revision, CancellationToken cancellationToken = default)
    {
        // The revision is checked before anything is loaded or written. Unlike SaveDashboardAsync,
        // this does not move the revision.
        RolloverState.RequireRevision(revision);
        return SaveLayoutAsync(document, cancellationToken);
    }

    public Task SaveWatchlistAtRolloverRevisionAsync(IReadOnlyList<ResolvedInstrument> instruments, long revision, CancellationToken cancellationToken = default)
    {
        RolloverState.RequireRevision(revision);
        return SaveWatchlistAsync(instruments, cancellationToken);
    }

    public async Task<DashboardLayoutDocument> SaveDashboardAsync(DashboardLayoutDocument dashboard, long revision, CancellationToken cancellationToken = default)
    {
        RolloverState.RequireRevision(revision);
        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        // The revision is checked here and again inside the save. After MoveRolloverRevision the
        // revision the caller passed no longer matches, so the next save needs the new
        // RolloverState.Revision.
        await SaveLayoutAtRolloverRevisionAsync(layout with { Dashboard = dashboard }, revision, cancellationToken);
        MoveRolloverRevision();
        return dashboard;
    }

    public async Task SetIntradayBenchmarkAsync(string instrumentKey, string benchmarkKey, long revision, CancellationToken cancellationToken = default)
    {
        RolloverState.RequireRevision(revision);
        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        // Any existing relation for the source is dropped by a case-insensitive key match, so an
        // instrument keeps at most one benchmark. A blank benchmarkKey only clears it. The display
        // symbol is empty when the benchmark is not in the runtime.
        var benchmarks = layout.Benchmarks
            .Where(relation => !relation.SourceInstrumentKey.Equals(instrumentKey, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (!string.IsNullOrWhiteSpace(benchmarkKey))
        {
            benchmarks.Add(new BenchmarkRelation
            {
                SourceInstrumentKey = instrumentKey,
                BenchmarkInstrumentKey = benchmarkKey,
                BenchmarkDisplaySymbol = _runtime.GetState(benchmarkKey)?.Instrument.DisplaySymbol ?? string.Empty
            });
        }

        await SaveLayoutAtRolloverRevisionAsync(layout with { Benchmarks = benchmarks }, revision, cancellationToken);
        MoveRolloverRevision();
    }

    /// <summary>
    /// Stores the preset's preferences, watchlist and layout. While connected, instruments the
    /// preset drops are unsubscribed and the ones it adds are subscribed.
    /// </summary>
    public async Task ApplyPresetAsync(WorkspacePreset preset, CancellationToken cancellationToken = default)
    {
        // The old watchlist must be read before the preset is saved, because the subscription diff
        // below needs it.
        var previous = (await _workspace.LoadWatchlistAsync(cancellationToken)).Select(item => item.StableKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var preferences in preset.Preferences.Values)
        {
            await _workspace.SavePreferencesAsync(preferences, cancellationToken);
        }

        await SaveWatchlistAsync(preset.Instruments, cancellationToken);
        await SaveLayoutAsync(preset.Layout, cancellationToken);
        MoveRolloverRevision();
        // When not connected, the preset is stored but subscriptions are left unchanged.
        if (Session.State != BrokerConnectionState.Connected)
        {
            return;
        }

        var next = preset.Instruments.Select(item => item.StableKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Dropped instruments are unsubscribed before added ones are subscribed.
        foreach (var key in previous.Where(key => !next.Contains(key)))
        {
            await _broker.UnsubscribeAsync(key, cancellationToken);
        }

        foreach (var instrument in preset.Instruments.Where(item => !previous.Contains(item.StableKey)))
        {
            await SubscribeAsync(instrument, cancellationToken);
        }
    }

    public IDisposable HoldStartupReads()
    {
        // A new hold starts a fresh run. The timings of a run still in progress are dropped
        // without being built.
        lock (_sessionGate)
            _startupRun = new StartupCardLoadingRun();
        return new Lease(() =>
        {
            lock (_sessionGate)
            {
                if (_startupRun is null) return;
                _lastStartupCardLoading = _startupRun.Build();
                _startupRun = null;
            }
        });
    }

    public IDisposable DeferSessionRecovery()
    {
        lock (_sessionGate) _recoveryDeferrals++;
        return new Lease(() =>
        {
            ResolvedInstrument[] deferred;
            lock (_sessionGate)
            {
                // Only the release that brings the count to zero drains the queue. The queue is
                // copied and cleared under the gate, and Schedule runs outside it, so recovery
                // callbacks never run while _sessionGate is held.
                if (--_recoveryDeferrals > 0) return;
                deferred = [.. _deferredRecoveries];
                _deferredRecoveries.Clear();
            }

            foreach (var instrument in deferred)
            {
                SessionRecovery?.Schedule(instrument);
            }
        });
    }

    /// <summary>
    /// Loads the watchlist instruments the card keys name into the runtime, as InitializeAsync does
    /// for the whole watchlist, and times each step while a startup read lease is held. Keys that
    /// match no watchlist instrument are skipped.
    /// </summary>
    public async Task LoadStartupCardsAsync(IReadOnlyList<string> cardKeys, CancellationToken cancellationToken = default)
    {
        StartupCardLoadingRun? run;
        // The run is captured once. Timings added after the lease is released change only this
        // captured run, not the already built _lastStartupCardLoading, so they are not kept.
        lock (_sessionGate) run = _startupRun;
        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        // Preparation runs on the first call only. Later calls reload the layout for cards and
        // benchmarks but leave _layout and the operation settings as they were first applied.
        if (!_startupPrepared)
        {
            await _diagnostics.PrimeAsync(cancellationToken);
            _layout = layout;
            ApplyOperationSettings(layout.Operations);
            // The watch starts before the store check, so with no archive store the flush time
            // added is close to zero.
            var flush = Stopwatch.StartNew();
            if (_marketDataArchiveReader is IMarketDataArchiveStore store)
            {
                await store.FlushAsync(cancellationToken);
            }

            run?.Add(loading => loading with { CaptureFlushMs = loading.CaptureFlushMs + flush.Elapsed.TotalMilliseconds });
            await Opportunities.StartAsync(cancellationToken);
            _startupPrepared = true;
        }

        var watchlist = await _workspace.LoadWatchlistAsync(cancellationToken);
        foreach (var key in cardKeys)
        {
            if (FindCardInstrument(watchlist, key) is not { } instrument)
            {
                continue;
            }

            var entry = await LoadStartupCardAsync(instrument, cancellationToken);
            // Connection is sampled after the card has loaded. AfterConnectionMs sums only the
            // cards that finished while connected.
            var connected = Session.State == BrokerConnectionState.Connected;
            run?.Add(loading => loading with
            {
                Cards = [.. loading.Cards, entry],
                DailyBarsReadMs = loading.DailyBarsReadMs + entry.DailyBarsMs,
                AfterConnectionMs = loading.AfterConnectionMs + (connected ? entry.TotalMs : 0d)
            });
        }

        var benchmarks = Stopwatch.StartNew();
        await ApplyBenchmarkRelationsAsync(layout, watchlist, cancellationToken);
        run?.Add(loading => loading with { BenchmarksMs = loading.BenchmarksMs + benchmarks.Elapsed.TotalMilliseconds });
    }

    private async Task<StartupCardLoadingEntry> LoadStartupCardAsync(ResolvedInstrument instrument, CancellationToken cancellationToken)
    {
        var total = Stopwatch.StartNew();
        var step = Stopwatch.StartNew();
        var preferences = await _workspace.LoadPreferencesAsync(instrument.StableKey, cancellationToken);
        _runtime.EnsureInstrument(instrument, preferences, selected: false, subscribed: false);
        var runtimeContextMs = Lap(step);
        var capabilities = await _workspace.LoadBrokerCapabilitiesAsync(instrument.StableKey, cancellationToken);
        foreach (var capability in capabilities)
        {
            _runtime.ApplyBrokerCapability(capability);
        }

        var capabilitiesMs = Lap(step);
        // The gate lets only one card at a time read the session-bar archive, and the same goes
        // for the trade archive below. Time spent waiting is recorded separately from read time.
        // Release sits in finally so a failed or cancelled read does not block the other cards; a
        // cancelled WaitAsync never acquires the gate, so it has nothing to release.
        await _startupReadGate.WaitAsync(cancellationToken);
        var sessionBarsLockWaitMs = Lap(step);
        IReadOnlyList<RealtimeBarSnapshot> sessionBars;
        try { sessionBars = await LoadRecentArchiveForStartupAsync(instrument, cancellationToken); }
        finally { _startupReadGate.Release(); }
        var sessionBarsMs = Lap(step);
        var historicalBars = await LoadRecentHistoricalBarsForStartupAsync(instrument, cancellationToken);
        var historyMs = Lap(step);
        var dailyBars = await LoadRecentDailyBarsForStartupAsync(instrument, cancellationToken);
        var dailyBarsMs = Lap(step);
        await _startupReadGate.WaitAsync(cancellationToken);
        var tradesLockWaitMs = Lap(step);
        IReadOnlyList<TradePrint> trades;
        try { trades = await LoadRecentArchivedTradesForStartupAsync(instrument, cancellationToken); }
        finally { _startupReadGate.Release(); }
        var tradesMs = Lap(step);
        // All reads finish before the runtime is touched, so a failure part-way leaves the runtime
        // without a partial card. The time these apply calls take is what ScreenUpdateMs reports.
        _runtime.ApplyHistoricalRealtimeBars(sessionBars);
        _runtime.ApplyHistoricalBars(historicalBars);
        foreach (var dailyBar in dailyBars)
        {
            _runtime.ApplyDailyBar(dailyBar);
        }

        _runtime.ApplyHistoricalTradePrints(trades);
        return new StartupCardLoadingEntry
        {
            Symbol = instrument.DisplaySymbol,
            InstrumentKey = instrument.StableKey,
            RuntimeContextMs = runtimeContextMs,
            CapabilitiesMs = capabilitiesMs,
            SessionBarsLockWaitMs = sessionBarsLockWaitMs,
            SessionBarsMs = sessionBarsMs,
            HistoryMs = historyMs,
            DailyBarsMs = dailyBarsMs,
            TradesLockWaitMs = tradesLockWaitMs,
            TradesMs = tradesMs,
            TradesRead = trades.Count,
            ScreenUpdateMs = Lap(step),
            TotalMs = total.Elapsed.TotalMilliseconds
        };
    }

    /// <summary>
    /// Returns the time since the last restart and restarts the watch, so successive laps split one
    /// run into steps. For example, laps taken at 12 ms and then 30 ms after start give 12 and 18.
    /// </summary>
    private static double Lap(Stopwatch stopwatch)
    {
        var elapsed = stopwatch.Elapsed.TotalMilliseconds;
        stopwatch.Restart();
        return elapsed;
    }

    /// <summary>
    /// A card key names a contract by id when it has one, otherwise by symbol, security type,
    /// currency and primary exchange.
    /// </summary>
    private static ResolvedInstrument? FindCardInstrument(IReadOnlyList<ResolvedInstrument> watchlist, string cardKey)
    {
        // A key needs at least seven NUL-separated fields. Field 0 is the contract id; fields 1,
        // 3, 5 and 6 are primary exchange, currency, symbol and security type; fields 2 and 4 are
        // not read. An id of 0, a negative id or a non-numeric id falls through to the descriptive
        // match. The first watchlist match wins.
        var parts = cardKey.Split('\0');
        if (parts.Length < 7)
        {
            return null;
        }

        if (int.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var conId) && conId > 0)
        {
            return watchlist.FirstOrDefault(item => item.ConId == conId);
        }

        return watchlist.FirstOrDefault(item =>
            item.Symbol.Equals(parts[5], StringComparison.OrdinalIgnoreCase) &&
            item.SecurityType.Equals(parts[6], StringComparison.OrdinalIgnoreCase) &&
            item.Currency.Equals(parts[3], StringComparison.OrdinalIgnoreCase) &&
            item.PrimaryExchange.Equals(parts[1], StringComparison.OrdinalIgnoreCase));
    }

    public async Task<IReadOnlyList<RealtimeBarSnapshot>> LoadSessionBarsAsync(
        ResolvedInstrument instrument,
        DateTimeOffset fromUtc,
        DateTimeOffset toUtc,
        int maxBars,
        CancellationToken cancellationToken = default)
    {
        // The archive is preferred, and runtime bars are used only when the archive returns none.
        // TakeLast keeps the newest bars: with 50 held bars and maxBars 30, the last 30 are
        // returned. A negative maxBars gives an empty result. Bar! holds because every event built
        // below sets Bar.
        var archived = await LoadArchivedRealtimeBarsAsync(instrument, fromUtc, toUtc, maxBars, cancellationToken);
        if (archived.Count > 0)
        {
            return archived;
        }

        return (TryReadLoadedSessionBars(instrument, fromUtc, toUtc) ?? [])
            .Select(item => item.Bar!)
            .TakeLast(Math.Max(0, maxBars))
            .ToArray();
    }

    /// <summary>
    /// The five-second bars the runtime holds for the instrument between fromUtc (inclusive) and
    /// toUtc (exclusive), as replay events; null when the instrument is not in the runtime.
    /// </summary>
    public IReadOnlyList<ReplayEvent>? TryReadLoadedSessionBars(ResolvedInstrument instrument, DateTimeOffset fromUtc, DateTimeOffset toUtc)
    {
        var state = _runtime.GetState(instrument.StableKey);
        // For a range of 09:30 to 09:31, a bar stamped 09:30:00 is included and one stamped
        // 09:31:00 is not.
        return state?.Bars
            .Where(bar => bar.TimestampUtc >= fromUtc && bar.TimestampUtc < toUtc)
            .OrderBy(bar => bar.TimestampUtc)
            .Select(bar => new ReplayEvent
            {
                Kind = ReplayEventKind.RealtimeBar,
                InstrumentKey = instrument.StableKey,
                AvailableAtUtc = bar.TimestampUtc,
                Bar = bar,
                IsContext = true
            })
            .ToArray();
    }

    /// <summary>
    /// Loads the archived bars of the instrument's recovery windows into the runtime, so a
    /// recovery sees what the session already holds.
    /// </summary>
    public async Task EnsureSessionBarsAsync(ResolvedInstrument instrument, CancellationToken cancellationToken)
    {
        var windows = IntradayRealtimeBarBackfillPlanner.RecoveryWindows(instrument, _timeProvider.GetUtcNow());
        if (windows.Count == 0)
        {
            return;
        }

        // One read spans from the earliest window start to the latest window end, so any gaps
        // between windows are read too. The read is capped at SessionBarsMaxBars.
        var bars = await LoadArchivedRealtimeBarsAsync(
            instrument,
            windows.Min(window => window.From),
            windows.Max(window => window.To),
            SessionBarsMaxBars,
            cancellationToken);
        _runtime.ApplyHistoricalRealtimeBars(bars);
    }

    /// <summary>
    /// Writes restored events to the archive and shows their bars and trades in the runtime.
    /// </summary>
    public async Task RestoreSessionEventsAsync(IReadOnlyList<ReplayEvent> events, CancellationToken cancellationToken)
    {
        // Without an archive store, events still reach the runtime. Each event counts as its first
        // non-null kind, in the order bar, historical bar, daily bar, trade, quote. Daily bars are
        // applied one by one; bars and trades are applied together after the loop. Quotes are only
        // archived.
        var archive = _marketDataArchiveReader as IMarketDataArchiveStore;
        var bars = new List<RealtimeBarSnapshot>();
        var historicalBars = new List<HistoricalBarSnapshot>();
        var trades = new List<TradePrint>();
        foreach (var item in events)
        {
            if (item.Bar is { } bar)
            {
                bars.Add(bar);
                if (archive is not null) await archive.AppendRealtimeBarAsync(bar, cancellationToken);
            }
            else if (item.HistoricalBar is { } historicalBar)
            {
                historicalBars.Add(historicalBar);
                if (archive is not null) await archive.AppendHistoricalBarAsync(historicalBar, cancellationToken);
            }
            else if (item.DailyBar is { } dailyBar)
            {
                _runtime.ApplyDailyBar(dailyBar);
                if (archive is not null) await archive.AppendDailyBarAsync(dailyBar, cancellationToken);
            }
            else if (item.Trade is { } trade)
            {
                trades.Add(trade);
                if (archive is not null) await archive.AppendTradePrintAsync(trade, cancellationToken);
            }
            else if (item.Quote is { } quote && archive is not null)
            {
                await archive.AppendQuoteAsync(quote, cancellationToken);
            }
        }

        _runtime.ApplyHistoricalRealtimeBars(bars);
        _runtime.ApplyHistoricalBars(historicalBars);
        _runtime.ApplyHistoricalTradePrints(trades);
    }

    /// <summary>Remembers a range the broker verified to hold no bars.</summary>
    public void ApplySessionEmptyCoverage(ResolvedInstrument instrument, MarketCoverage coverage)
    {
        lock (_sessionGate)
        {
            // Ranges accumulate per instrument. Repeated or overlapping ranges are kept as given.
            if (!_verifiedEmptySessionBars.TryGetValue(instrument.StableKey, out var ranges))
                _verifiedEmptySessionBars[instrument.StableKey] = ranges = [];
            ranges.Add(coverage);
        }
    }

    /// <summary>
    /// True when a recovery is scheduled (or deferred until startup releases it), or when every
    /// recovery window is already verified empty; false without a session recovery.
    /// </summary>
    public bool ScheduleSessionBarRecovery(ResolvedInstrument instrument)
    {
        var recovery = SessionRecovery;
        if (recovery is null)
        {
            return false;
        }

        lock (_sessionGate)
        {
            var windows = IntradayRealtimeBarBackfillPlanner.RecoveryWindows(instrument, _timeProvider.GetUtcNow());
            // The Count check is needed because All over no windows is true. With it, an
            // instrument without recovery windows is scheduled instead of being reported as
            // verified empty. A window is settled only when Missing finds no gap left in it after
            // the verified-empty ranges are taken out.
            if (windows.Count > 0 &&
                _verifiedEmptySessionBars.TryGetValue(instrument.StableKey, out var empty) &&
                windows.All(window => SessionRecoveryPlanner.Missing(window.From, window.To, empty).Count == 0))
            {
                return true;
            }

            if (_recoveryDeferrals > 0)
            {
                // While startup defers recovery, an instrument is queued once no matter how often
                // it is asked for. The call still reports true because it will be scheduled on
                // release.
                if (_deferredRecoveries.All(item => item.StableKey != instrument.StableKey)) _deferredRecoveries.Add(instrument);
                return true;
            }
        }

        // Schedule runs after the gate is left, so any Progress handler it raises does not run
        // under _sessionGate.
        recovery.Schedule(instrument);
        return true;
    }

    public async Task<string> RecoverTransactionsAsync(string instrumentKey, IProgress<string>? progress = null, CancellationToken cancellationToken = default)
    {
        var recovery = SessionRecovery ?? throw new InvalidOperationException("Session recovery is not configured.");
        var state = _runtime.GetState(instrumentKey) ?? throw new InvalidOperationException("The instrument is not in the workspace.");
        var last = "Session recovery finished.";
        // Progress reports every instrument, so only this instrument's statuses are forwarded,
        // matched case-insensitively. The default message is returned when none arrive.
        void Report(SessionRecoveryStatus status)
        {
            if (!status.InstrumentKey.Equals(state.Instrument.StableKey, StringComparison.OrdinalIgnoreCase)) return;
            last = status.Message;
            progress?.Report(status.Message);
        }

        recovery.Progress += Report;
        try
        {
            await recovery.RecoverAsync(state.Instrument, cancellationToken);
        }
        finally
        {
            // Removed in finally so the handler does not outlive this call, even when recovery
            // throws.
            recovery.Progress -= Report;
        }

        return last;
    }

    private void ShowSessionRecovery(SessionRecoveryStatus status)
    {
        // "BARS" and "Cloud pending" both show as "Broker". Any other stage yields null, which
        // clears the activity.
        var activity = status.Stage switch
        {
            "Queued" or "Cache" => new HistoryRetrievalActivity { Stage = status.Stage, Completed = status.CompletedWindows, Total = status.TotalWindows },
            "BARS" or "Cloud pending" => new HistoryRetrievalActivity { Stage = "Broker", Completed = status.CompletedWindows, Total = status.TotalWindows },
            _ => null
        };
        _runtime.SetHistoryRetrieval(status.InstrumentKey, "session-bars", activity);
    }

    /// <summary>
    /// While connected, subscribes the market pulse and the header's market blocks that name an
    /// instrument the runtime does not hold subscribed.
    /// </summary>
    public async Task RefreshHeaderSubscriptionsAsync(CancellationToken cancellationToken = default)
    {
        if (Session.State != BrokerConnectionState.Connected)
        {
            return;
        }

        var layout = await _workspace.LoadLayoutAsync(cancellationToken);
        await SubscribeMarketPulseAsync(layout.MarketPulse, cancellationToken);
        var watchlist = (await _workspace.LoadWatchlistAsync(cancellationToken)).Select(item => item.StableKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var block in layout.Header?.Blocks ?? [])
        {
            // A block whose instrument has no runtime state is subscribed too, because the check
            // compares with true.
            if (block.Kind != "Market" || block.Instrument is not { } instrument ||
                _runtime.GetState(instrument.StableKey)?.IsSubscribed == true)
            {
                continue;
            }

            await SubscribeAsync(instrument, cancellationToken);
            if (!watchlist.Contains(instrument.StableKey))
            {
                // Header instruments not on the watchlist are marked with the role flag.
                _runtime.SetInstrumentRole(instrument.StableKey, true);
            }
        }
    }

    public async Task RetryMarketDepthAsync(string instrumentKey, CancellationToken cancellationToken = default)
    {
        if (Session.State != BrokerConnectionState.Connected || _runtime.GetState(instrumentKey) is not { } state)
        {
            return;
        }

        // Resubscribing is how a changed depth setting reaches the broker. It happens only while
        // connected and only for an instrument in the runtime.
        await UnsubscribeAsync(instrumentKey, cancellationToken);
        await SubscribeAsync(state.Instrument, cancellationToken);
    }

    public async Task SetTradeDepthVisibleAsync(string instrumentKey, bool visible, CancellationToken cancellationToken = default)
    {
        bool changed;
        lock (_sessionGate)
            changed = visible ? _tradeDepthKeys.Add(instrumentKey) : _tradeDepthKeys.Remove(instrumentKey);
        // Nothing is resubscribed when the key's visibility did not change, or when preferences
        // already enable depth, because the feed already carries depth then.
        if (!changed || _runtime.GetState(instrumentKey) is not { } state || state.Preferences.Feeds.DepthEnabled)
        {
            return;
        }

        await RetryMarketDepthAsync(instrumentKey, cancellationToken);
    }

    /// <summary>
    /// A key held visible for trade depth gets depth whatever its stored preference says.
    /// </summary>
    private QuotePreferences WithTradeDepth(QuotePreferences preferences, string instrumentKey)
    {
        lock (_sessionGate)
            return _tradeDepthKeys.Contains(instrumentKey)
                ? preferences with { Feeds = preferences.Feeds with { DepthEnabled = true } }
                : preferences;
    }

    public Task SetApiWritesEnabledAsync(BrokerConnectionIdentity connection, string managedAccounts, bool enabled, CancellationToken cancellationToken = default)
        => _broker.SetApiWritesEnabledAsync(connection, managedAccounts, enabled, cancellationToken);

    public void ConfigureDiagnosticRecording(DebugWindowSettings settings) => _diagnostics.ConfigureRecording(settings);

    public IReadOnlyList<MarketCaptureQueueSnapshot> GetCaptureHealth()
        => (_marketDataArchiveReader as IMarketCaptureHealthProvider)?.GetMarketCaptureHealth() ?? [];

    public async Task ImportTradeEvidenceAsync(IReadOnlyList<TradeEvidenceImport> evidence, CancellationToken cancellationToken = default)
    {
        var verifier = _tradeEvidenceVerifier ?? throw new InvalidOperationException("No trade-evidence verifier is configured.");
        // Every entry is verified before any is applied. A missing observation or a failed
        // verification throws, and then nothing is applied.
        var verified = new List<(TradePrint Observation, TradeQualificationEvidence Evidence)>();
        foreach (var entry in evidence)
        {
            var observation = _runtime.FindTradePrint(entry.Observation)
                ?? throw new InvalidDataException($"No IB observation {entry.Observation} is held.");
            verified.Add((observation, await verifier.VerifyAsync(entry, observation, cancellationToken)));
        }
        foreach (var (observation, qualification) in verified) _runtime.ApplyTradeEvidence(observation, qualification);
    }

    public async Task<string> LoadOtherOperationsAsync(string instrumentKey, DateOnly marketDate, CancellationToken cancellationToken = default)
    {
        if (_marketDataArchiveReader is null) return "No local market archive.";
        var read = 0;
        var other = new List<TradePrint>();
        await foreach (var trade in _marketDataArchiveReader.ReadTradePrintsAsync(marketDate, instrumentKey, cancellationToken: cancellationToken))
        {
            read++;
            // Only trades the price policy rejects are collected and applied. Eligible ones are
            // counted but not re-applied.
            if (!TradePricePolicy.IsEligible(trade)) other.Add(trade);
        }
        _runtime.ApplyHistoricalTradePrints(other);
        return $"{other.Count:N0} other operation(s) among {read:N0} archived trade(s) of {instrumentKey} on {marketDate:yyyy-MM-dd}.";
    }

    private void SetRolloverRunning(bool running, bool changed = false)
    {
        // The revision moves only when changed is true.
        lock (_sessionGate)
            _rolloverState = new WorkspaceRolloverState(_rolloverState.Revision + (changed ? 1 : 0), running);
    }

    // A save made for another window moves the revision: both windows reload, a stale copy is refused.
    private void MoveRolloverRevision()
    {
        lock (_sessionGate) _rolloverState = _rolloverState with { Revision = _rolloverState.Revision + 1 };
    }

    private sealed class Lease(Action release) : IDisposable
    {
        private Action? _release = release;

        /// <summary>
        /// Exchange hands the action to one caller only, so disposing a lease twice or from two
        /// threads releases it once. This matters for DeferSessionRecovery, where a second release
        /// would decrement the deferral count again.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
    }

    /// <summary>The timings gathered under one startup read lease.</summary>
    private sealed class StartupCardLoadingRun
    {
        private readonly Stopwatch _elapsed = Stopwatch.StartNew();
        private StartupCardLoading _loading = StartupCardLoading.Empty;

        public void Add(Func<StartupCardLoading, StartupCardLoading> change)
        {
            // Card loads may add concurrently. The change is applied to the current value inside
            // the lock so no sum is lost.
            lock (this) _loading = change(_loading);
        }

        public StartupCardLoading Build()
        {
            lock (this) return _loading with { TotalMs = _elapsed.Elapsed.TotalMilliseconds };
        }
    }
}
