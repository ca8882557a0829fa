using TALRIVO.Application.Coordinators;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// The trading desk's live scan. Runtime updates are fed, as replay events, to the same AutoTrade
/// selection the backtests use and to the FCE/YM 13-bar block rule; the snapshot turns the
/// latest decisions into one row per stock and one futures panel.
/// </summary>
public sealed class MarketOpportunityService : IAsyncDisposable
{
    private readonly InstrumentRuntimeCoordinator _runtime;
    private readonly Func<BrokerSessionSnapshot> _session;
    private readonly Func<CancellationToken, Task<MarketOpportunitySettings>>? _loadSettings;
    private readonly TimeProvider _time;
    /// <summary>
    /// Guards every mutable field below. Apply, Observe, Feed and Build all run under it.
    /// </summary>
    private readonly object _gate = new();
    private readonly CancellationTokenSource _stop = new();
    private readonly Dictionary<string, DateTimeOffset> _lastBar = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, DateTimeOffset> _lastQuote = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Trigger> _triggers = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _defined = new(StringComparer.OrdinalIgnoreCase);
    private MarketOpportunitySettings _settings = new();
    private BacktestConfiguration _configuration = new();
    private AutoTradeReplaySignals _signals;
    private FutureTrendBlockSignals? _futures;
    private AutoTradeDecision? _decision;
    private FutureTrendDecision? _futureDecision;
    private string _futureMessage = "";
    private string _lastNotification = "";
    private int _readyTransitions;
    private long _sequence;
    private Task? _loop;

    public MarketOpportunityService(
        InstrumentRuntimeCoordinator runtime,
        Func<BrokerSessionSnapshot> session,
        Func<CancellationToken, Task<MarketOpportunitySettings>>? loadSettings = null,
        TimeProvider? time = null)
    {
        _runtime = runtime;
        _session = session;
        _loadSettings = loadSettings;
        _time = time ?? TimeProvider.System;
        _signals = new AutoTradeReplaySignals(_configuration);
        // Applying the default settings resolves the futures keys from whatever the runtime holds
        // now.
        Apply(_settings);
    }

    public MarketOpportunitySnapshot Snapshot
    {
        get
        {
            Start();
            // Build writes triggers, counters and the last notification through Row, so it needs
            // the lock even though it is only a read. Reading the snapshot also starts the scan.
            lock (_gate) return Build(_time.GetUtcNow());
        }
    }

    /// <summary>Loads the saved scan settings, then starts scanning.</summary>
    public async Task StartAsync(CancellationToken cancellationToken = default)
    {
        if (_loadSettings is not null)
        {
            try
            {
                // A load failure is shown on the futures panel and scanning starts with the
                // settings already in place. A cancellation propagates instead, and then the scan
                // is not started.
                Apply(await _loadSettings(cancellationToken));
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                lock (_gate) _futureMessage = "Saved desk settings could not be loaded: " + exception.Message;
            }
        }

        Start();
    }

    /// <summary>
    /// Replaces the settings and restarts the scan from the bars and quotes that arrive next.
    /// </summary>
    public Task ConfigureAsync(MarketOpportunitySettings settings, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Both checks run before Apply, so rejected settings leave the running scan untouched.
        if (!string.IsNullOrWhiteSpace(settings.SourceKey) &&
            settings.SourceKey.Equals(settings.BenchmarkKey, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Choose two different contracts for FCE and YM.");
        }

        if (settings.LiquidityNotional <= 0m || settings.MaximumQuoteAgeSeconds <= 0)
        {
            throw new ArgumentException("The liquidity notional and the quote age must be positive.");
        }

        Apply(settings);
        Start();
        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        // The loop is cancelled first and then awaited. Its cancellation exception is expected and
        // dropped.
        await _stop.CancelAsync();
        if (_loop is not null)
        {
            try { await _loop; } catch (OperationCanceledException) { }
        }

        _stop.Dispose();
    }

    private void Start()
    {
        lock (_gate)
        {
            // Only one loop ever runs. Once started it is never replaced, and nothing starts after
            // disposal.
            if (_loop is not null || _stop.IsCancellationRequested) return;
            _loop = Task.Run(() => RunAsync(_stop.Token));
        }
    }

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        // The current states are observed before any update. The timestamp checks in Observe keep
        // a state seen both ways from being fed twice.
        lock (_gate)
            foreach (var state in _runtime.Snapshot()) Observe(state);
        await foreach (var state in _runtime.ReadUpdatesAsync(cancellationToken))
        {
            lock (_gate) Observe(state);
        }
    }

    private void Apply(MarketOpportunitySettings settings)
    {
        lock (_gate)
        {
            _settings = settings;
            // Every tracker is cleared below, so the next state of each instrument is defined
            // again and its whole held bar list is fed again.
            var states = _runtime.Snapshot();
            _configuration = new BacktestConfiguration
            {
                SourceKey = ResolveKey(settings.SourceKey, states),
                BenchmarkKey = ResolveKey(settings.BenchmarkKey, states, benchmark: true),
                MaxQuoteAge = TimeSpan.FromSeconds(settings.MaximumQuoteAgeSeconds),
                AutoTrade = new AutoTradeConfiguration { NativePositionNotional = settings.LiquidityNotional }
            };
            _signals = new AutoTradeReplaySignals(_configuration);
            _futures = null;
            _futureMessage = "";
            try
            {
                // Futures signals exist only when both keys resolved. A constructor rejection is
                // shown on the panel, and the panel then reads Suspended.
                if (_configuration.SourceKey.Length > 0 && _configuration.BenchmarkKey.Length > 0)
                    _futures = new FutureTrendBlockSignals(_configuration.SourceKey, _configuration.BenchmarkKey,
                        _configuration.TradingTimeZoneId, _configuration.TradingStart, _configuration.TradingEnd);
            }
            catch (ArgumentException exception)
            {
                _futureMessage = exception.Message;
            }

            _decision = null;
            _futureDecision = null;
            _defined.Clear();
            _lastBar.Clear();
            _lastQuote.Clear();
            _triggers.Clear();
        }
    }

    /// <summary>
    /// An empty key picks the only future of the family the runtime holds: a EUR future for the
    /// source, a USD future for the benchmark.
    /// </summary>
    private static string ResolveKey(string key, IReadOnlyList<InstrumentRuntimeState> states, bool benchmark = false)
    {
        // An explicit key is only trimmed. No matching future, or more than one, gives an empty
        // key.
        if (!string.IsNullOrWhiteSpace(key)) return key.Trim();
        var futures = states.Where(state => state.Instrument.SecurityType == "FUT" &&
            state.Instrument.Currency.Equals(benchmark ? "USD" : "EUR", StringComparison.OrdinalIgnoreCase)).ToArray();
        return futures.Length == 1 ? futures[0].Instrument.StableKey : string.Empty;
    }

    private void Observe(InstrumentRuntimeState state)
    {
        var key = state.Instrument.StableKey;
        var now = _time.GetUtcNow();
        var states = _runtime.Snapshot();
        if (_defined.Add(key))
        {
            Feed(new ReplayEvent
            {
                Kind = ReplayEventKind.Instrument,
                InstrumentKey = key,
                AvailableAtUtc = now,
                // Each definition carries every relation, because the selection replaces its whole
                // benchmark map with the latest definition's list.
                Definition = new ReplayInstrument(state.Instrument, state.Preferences,
                    [.. _defined.Select(item => new BenchmarkRelation
                    {
                        SourceInstrumentKey = item,
                        BenchmarkInstrumentKey = Relation(item, states)
                    })])
            }, states);
        }

        // The runtime keeps bars newest first, so only the head before the last fed bar is new.
        var last = _lastBar.GetValueOrDefault(key);
        // TakeWhile stops at the first bar that is not newer, and Reverse feeds the oldest first.
        // The unset timestamp is the minimum value, so the first pass feeds every held bar.
        var fresh = state.Bars.TakeWhile(bar => bar.TimestampUtc > last).Reverse().ToArray();
        foreach (var bar in fresh)
        {
            _lastBar[key] = bar.TimestampUtc;
            Feed(new ReplayEvent
            {
                Kind = ReplayEventKind.RealtimeBar,
                InstrumentKey = key,
                AvailableAtUtc = bar.TimestampUtc.AddSeconds(5),
                Bar = bar
            }, states);
        }

        // A quote is fed only when its timestamp advances, so a repeated quote is skipped.
        if (state.Quote is { } quote && quote.TimestampUtc > _lastQuote.GetValueOrDefault(key))
        {
            _lastQuote[key] = quote.TimestampUtc;
            Feed(new ReplayEvent
            {
                Kind = ReplayEventKind.Quote,
                InstrumentKey = key,
                AvailableAtUtc = now,
                Quote = quote
            }, states);
        }
    }

    /// <summary>
    /// The selection measures EUR stocks against the source future and every other instrument
    /// against the benchmark future.
    /// </summary>
    private string Relation(string key, IReadOnlyList<InstrumentRuntimeState> states)
    {
        var instrument = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase))?.Instrument;
        return instrument is { SecurityType: "STK" } && instrument.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase)
            ? _configuration.SourceKey
            : _configuration.BenchmarkKey;
    }

    private void Feed(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states)
    {
        // The sequence is never reset, even by Apply, so event order stays strictly increasing
        // across reconfigurations.
        item = item with { Sequence = ++_sequence };
        var stocks = states.Where(state => state.Instrument.SecurityType == "STK").Select(state => state.Instrument.StableKey).ToArray();
        // A stock the selection does not yet enable rebuilds it with exactly the stocks now held,
        // dropping any that are gone. Clearing the definitions makes every instrument define
        // itself again on its next state. The event at hand still goes to the new selection.
        if (stocks.Except(_configuration.AutoTrade.EnabledInstrumentKeys, StringComparer.OrdinalIgnoreCase).Any())
        {
            // Every stock the runtime holds is scanned; the desk itself never places an order.
            _configuration = _configuration with { AutoTrade = _configuration.AutoTrade with { EnabledInstrumentKeys = stocks } };
            _signals = new AutoTradeReplaySignals(_configuration);
            _defined.Clear();
        }

        // A fresh gate and a position check that always says no mean the scan never sees itself as
        // holding anything.
        if (_signals.OnEvent(item, states, new AutoTradeGate(), _ => false) is { } decision)
        {
            _decision = decision;
        }

        // The feed counts as alive only for the event's own instrument, and only while it is
        // subscribed and not stale.
        var feedAlive = states.Any(state => state.Instrument.StableKey.Equals(item.InstrumentKey, StringComparison.OrdinalIgnoreCase)
            && state.IsSubscribed && !state.IsStale);
        if (_futures?.OnEvent(item, new FutureTrendEntryGate { FeedAlive = feedAlive }) is { } future)
        {
            _futureDecision = future;
            // Every futures decision that names a candidate counts as a transition, even one that
            // repeats the previous signal.
            if (future.CandidateKey is not null)
            {
                _readyTransitions++;
                _lastNotification = $"{(future.Direction > 0 ? "BUY" : "SELL")} {future.CandidateKey}";
            }
        }
    }

    private MarketOpportunitySnapshot Build(DateTimeOffset now)
    {
        var states = _runtime.Snapshot();
        var session = _session();
        var decision = _decision;
        var rows = new List<MarketOpportunity>();
        // System instruments get no row.
        foreach (var state in states.Where(state => state.Instrument.SecurityType == "STK" && !state.IsSystemInstrument))
        {
            rows.Add(Row(state, decision, now));
        }

        var source = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(_configuration.SourceKey, StringComparison.OrdinalIgnoreCase))?.Instrument;
        var benchmark = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(_configuration.BenchmarkKey, StringComparison.OrdinalIgnoreCase))?.Instrument;
        var blockers = new List<MarketOpportunityBlocker>();
        if (session.State != BrokerConnectionState.Connected)
            blockers.Add(new("Disconnected", "Broker disconnected: quotes are not live."));
        if (source is null || benchmark is null)
            blockers.Add(new("Contracts", "Choose the FCE and YM contracts in the market scan settings."));
        return new MarketOpportunitySnapshot
        {
            AsOfUtc = now,
            Connected = session.State == BrokerConnectionState.Connected,
            Settings = _settings,
            Instruments = states,
            Opportunities = rows,
            Futures = Futures(source, benchmark, now),
            Trend = decision?.MarketRelativeStrength is { } relative
                ? $"{(decision.Direction > 0 ? "Up" : "Down")} ({relative:+0.00;-0.00;0.00})"
                : "Unavailable",
            Market = decision?.Currency is { Length: > 0 } currency ? currency : "—",
            LastNotification = _lastNotification,
            ReadyTransitions = _readyTransitions,
            Blockers = blockers,
            Message = decision is null ? "Collecting market context…" : $"{rows.Count} stocks scanned · {decision.Reason}"
        };
    }

    private MarketOpportunity Row(InstrumentRuntimeState state, AutoTradeDecision? decision, DateTimeOffset now)
    {
        var key = state.Instrument.StableKey;
        var session = MarketSessionResolver.Resolve(state.Instrument, now);
        var candidate = decision?.Candidates.FirstOrDefault(item => item.Input.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase));
        var input = candidate?.Input;
        // Disabled and Occupied are dropped because every stock is enabled and nothing is held.
        // RecentPriceLevel stays an exclusion but not a reason, so a row blocked only by it falls
        // to the last branch instead of Rejected.
        var exclusions = candidate?.Exclusions.Where(item => item is not (AutoTradeExclusion.Disabled or AutoTradeExclusion.Occupied)).ToArray() ?? [];
        var reasons = exclusions.Where(item => item != AutoTradeExclusion.RecentPriceLevel).Select(Reason).ToList();
        var halted = state.Quote?.HaltState is TradingHaltState.GeneralHalt or TradingHaltState.VolatilityHalt;
        if (session != MarketSessionState.Open && session != MarketSessionState.Unknown)
            reasons.Insert(0, "Market gate: OutsideTradingHours");
        var trigger = _triggers.GetValueOrDefault(key);
        MarketOpportunityState opportunity;
        // Any session other than Open suspends the row, Unknown included, though Unknown adds no
        // reason.
        if (session != MarketSessionState.Open || halted)
            opportunity = MarketOpportunityState.Suspended;
        else if (candidate is null)
            opportunity = MarketOpportunityState.WaitingForTrigger;
        else if (reasons.Count > 0)
            opportunity = MarketOpportunityState.Rejected;
        else if (exclusions.Length == 0)
            opportunity = decision!.Reason == AutoTradeDecisionReason.Admitted && key.Equals(decision.CandidateKey, StringComparison.OrdinalIgnoreCase)
                ? MarketOpportunityState.TriggeredPendingAuthorization
                : MarketOpportunityState.Candidate;
        else
            opportunity = trigger is not null ? MarketOpportunityState.Triggered : MarketOpportunityState.WaitingForTrigger;

        var lifetime = _configuration.AutoTrade.ExtremeLifetime;
        if (opportunity is MarketOpportunityState.Candidate or MarketOpportunityState.TriggeredPendingAuthorization)
        {
            // A trigger is renewed only when absent or expired, so a lasting candidate counts once
            // per lifetime. For example, a trigger at 10:00 with a 3-minute lifetime is renewed no
            // earlier than 10:03.
            if (trigger is null || trigger.At + lifetime <= now)
            {
                _triggers[key] = trigger = new(now, input);
                _readyTransitions++;
                _lastNotification = $"{(decision!.Direction > 0 ? "BUY" : "SELL")} {state.Instrument.DisplaySymbol}";
            }
        }

        // The new-high and new-low windows run from the trigger time, or from now when there is no
        // trigger, plus the lifetime.
        var high = input?.RecentHigh == true ? (trigger?.At ?? now) + lifetime : (DateTimeOffset?)null;
        var low = input?.RecentLow == true ? (trigger?.At ?? now) + lifetime : (DateTimeOffset?)null;
        return new MarketOpportunity
        {
            InstrumentKey = key,
            Symbol = string.IsNullOrWhiteSpace(state.Instrument.DisplaySymbol) ? state.Instrument.Symbol : state.Instrument.DisplaySymbol,
            Currency = state.Instrument.Currency,
            SessionState = session,
            State = opportunity,
            Direction = decision?.Direction ?? 0,
            Strength = input?.RelativeStrength,
            Preselected = candidate is not null && reasons.Count == 0,
            Reasons = reasons,
            TriggerUtc = trigger?.At,
            ValidUntilUtc = trigger is null ? null : trigger.At + lifetime,
            NewHighUntilUtc = high,
            NewLowUntilUtc = low,
            TrendEvidence = input?.RelativeStrength is { } strength ? $"{strength:+0.00;-0.00;0.00} base-100 points" : "",
            CurrentInput = input,
            CapturedInput = trigger?.Input
        };
    }

    private MarketOpportunityFutures Futures(ResolvedInstrument? source, ResolvedInstrument? benchmark, DateTimeOffset now)
    {
        var decision = _futureDecision;
        var reasons = new List<string>();
        MarketOpportunityState state;
        if (source is null || benchmark is null || _futures is null)
        {
            state = MarketOpportunityState.Suspended;
            reasons.Add("Contracts not chosen");
        }
        else if (decision is null)
            state = MarketOpportunityState.WaitingForTrigger;
        else if (decision.CandidateKey is null)
        {
            state = MarketOpportunityState.Rejected;
            reasons.Add(decision.Reason.ToString());
        }
        else
            // A block signal stays open for the operator's ticket for two minutes after it is
            // available, then it has expired.
            state = now < decision.AvailableAtUtc.AddMinutes(2)
                ? MarketOpportunityState.TriggeredPendingAuthorization
                : MarketOpportunityState.Triggered;

        return new MarketOpportunityFutures
        {
            Source = source,
            Benchmark = benchmark,
            PendingBars = _futures?.PendingBars ?? 0,
            State = state,
            LastDecision = decision,
            Reasons = reasons,
            Message = _futureMessage.Length > 0 ? _futureMessage
                : decision is null ? "Waiting for a complete live block." : decision.Reason.ToString()
        };
    }

    /// <summary>
    /// Exclusions not listed here show their enum name.
    /// </summary>
    private static string Reason(AutoTradeExclusion exclusion) => exclusion switch
    {
        AutoTradeExclusion.Quote => "StaleQuote",
        AutoTradeExclusion.Currency => "WrongMarket",
        AutoTradeExclusion.MissingLiquidity => "Liquidity unavailable",
        AutoTradeExclusion.BarInterval => "Positive bars too infrequent",
        AutoTradeExclusion.MinuteAverage => "Insufficient completed-minute volume",
        AutoTradeExclusion.MeanNotional => "Insufficient mean positive-bar volume",
        AutoTradeExclusion.RelativeStrength => "MissingRelativeStrength",
        AutoTradeExclusion.RelativeDirection => "WrongRelativeDirection",
        AutoTradeExclusion.Shortable => "ShortUnavailable",
        _ => exclusion.ToString()
    };

    /// <summary>
    /// Keeps the input seen at trigger time, so the row can show it beside the current one.
    /// </summary>
    private sealed record Trigger(DateTimeOffset At, AutoTradeCandidateInput? Input);
}

/// <summary>What keeps the desk from showing live opportunities.</summary>
public sealed record MarketOpportunityBlocker(string Code, string Message);

/// <summary>The FCE/YM panel: the chosen contracts, the block being filled and its last decision.</summary>
public sealed record MarketOpportunityFutures
{
    public ResolvedInstrument? Source { get; init; }
    public ResolvedInstrument? Benchmark { get; init; }
    /// <summary>Positive-volume bars counted in the block being filled, out of 13.</summary>
    public int PendingBars { get; init; }
    public MarketOpportunityState State { get; init; }
    public FutureTrendDecision? LastDecision { get; init; }
    public IReadOnlyList<string> Reasons { get; init; } = [];
    public string Message { get; init; } = string.Empty;
}

/// <summary>One reading of the trading desk's scan.</summary>
public sealed record MarketOpportunitySnapshot
{
    public static MarketOpportunitySnapshot Empty { get; } = new();

    public DateTimeOffset AsOfUtc { get; init; }
    public bool Connected { get; init; }
    public MarketOpportunitySettings Settings { get; init; } = new();
    public IReadOnlyList<InstrumentRuntimeState> Instruments { get; init; } = [];
    public IReadOnlyList<MarketOpportunity> Opportunities { get; init; } = [];
    public MarketOpportunityFutures Futures { get; init; } = new();
    /// <summary>The market direction the selection reads from the futures pair.</summary>
    public string Trend { get; init; } = string.Empty;
    /// <summary>The currency lane the market direction selects ("EUR" or "USD").</summary>
    public string Market { get; init; } = string.Empty;
    public string LastNotification { get; init; } = string.Empty;
    /// <summary>How many times a row or the futures block became a signal.</summary>
    public int ReadyTransitions { get; init; }
    public IReadOnlyList<MarketOpportunityBlocker> Blockers { get; init; } = [];
    public string Message { get; init; } = string.Empty;
}
