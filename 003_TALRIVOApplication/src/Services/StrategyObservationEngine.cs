/*
 * Replays committed market events through a single strategy signal source, FutureTrend or
 * AutoTrade, or hands every event to a combined engine. Each signal becomes a frame holding the
 * captured broker inputs, a draft bracket, a risk report, a disposition and deduplicated reasons.
 * State carried across calls includes a clock set to each event's availability time, the runtime
 * coordinator, the removed-instrument set, a running index and the last dispatch time, so events
 * must be fed in order. Any exception leaves the engine permanently failed. Verify re-runs a
 * recorded frame and compares serialized JSON.
 */
using System.Text.Json;
using TALRIVO.Domain;
using TALRIVO.Application.Coordinators;
using TALRIVO.Application.Abstractions;

namespace TALRIVO.Application.Services;

public sealed class StrategyObservationEngine
{
    /// <summary>
    /// The time is set per event, so the runtime judges staleness against recorded time rather than
    /// the wall clock.
    /// </summary>
    private sealed class Clock : TimeProvider { public DateTimeOffset UtcNow; public override DateTimeOffset GetUtcNow() => UtcNow; }
    private readonly StrategyObservationConfiguration _config;
    private readonly string _method;
    private readonly InstrumentRuntimeCoordinator? _runtime;
    private readonly CombinedStrategyObservationEngine? _combined;
    private readonly FutureTrendBlockSignals? _ftf;
    private readonly AutoTradeReplaySignals? _auto;
    private readonly Clock _clock = new();
    /// <summary>
    /// Keys of removed instruments are kept case-insensitively and shared with
    /// RecordedMarketProjection.Apply across events.
    /// </summary>
    private readonly HashSet<string> _removed = new(StringComparer.OrdinalIgnoreCase);
    private readonly CommittedMarketSequence _sourceSequence = new();
    private string _path = "";
    /// <summary>
    /// A 1-based count of processed events. It also replaces the event Sequence handed to the
    /// signal sources.
    /// </summary>
    private long _index;
    /// <summary>
    /// Each new dispatch time must not precede this value.
    /// </summary>
    private DateTimeOffset? _lastDispatch;
    private bool _failed;

    public StrategyObservationEngine(StrategyObservationConfiguration configuration, string method = StrategyObservationMethods.Legacy, IBenchmarkPriceIndex? benchmarkIndex = null)
    {
        if (!StrategyObservationMethods.Supported(method)) throw new ArgumentException("Unsupported observation method.", nameof(method));
        _method = method;
        // The JSON round trip gives the engine its own configuration object, so later edits to the
        // caller's instance do not reach it.
        _config = JsonSerializer.Deserialize<StrategyObservationConfiguration>(JsonSerializer.Serialize(configuration))!;
        var strategy = _config.Signals;
        // The combined path returns early, skips the checks below, and leaves _runtime, _ftf and
        // _auto null.
        if (strategy.Strategy == BacktestStrategy.CombinedAccountPriority && method == StrategyObservationMethods.CombinedAccountPriority)
        {
            _combined = new(_config, benchmarkIndex);
            return;
        }
        if (method == StrategyObservationMethods.CombinedAccountPriority || _config.CombinedLabels is not null) throw new ArgumentException("Combined observation metadata requires the combined strategy and method.");
        // Examples of what these checks reject: a quantity of 2.5 (not whole), a label of 81
        // characters, an entry timeout of zero or over one day, any rule set other than
        // V7AggressiveDataOnly, and any study window.
        if (string.IsNullOrWhiteSpace(_config.Account) || _config.Connection is null ||
            string.IsNullOrWhiteSpace(_config.Connection.Host) || _config.Connection.Port <= 0 || _config.Connection.ClientId < 0 ||
            _config.Connection.ConnectedAtUtc == default || string.IsNullOrWhiteSpace(_config.StrategyLabel) || _config.StrategyLabel.Length > 80 ||
            strategy.Strategy is not BacktestStrategy.FutureTrendBlock and not BacktestStrategy.AutoTrade ||
            strategy.StrategyPriority.HasValue || strategy.AutoTradeAdmission.HasValue ||
            strategy.RuleSet != FutureTrendRuleSet.V7AggressiveDataOnly || strategy.ExecutionModel != BacktestExecutionModel.RiskSupervised ||
            strategy.StudyStartUtc.HasValue || strategy.StudyEndUtc.HasValue ||
            !Enum.IsDefined(strategy.ProtectionUnit) || strategy.Quantity <= 0 || strategy.Quantity != decimal.Truncate(strategy.Quantity) ||
            strategy.StopAmount <= 0m || strategy.TargetAmount <= 0m || strategy.StopPoints <= 0m || strategy.TargetPoints <= 0m ||
            strategy.EntryTimeout <= TimeSpan.Zero || strategy.EntryTimeout > TimeSpan.FromDays(1) || strategy.MaxQuoteAge <= TimeSpan.Zero)
            throw new ArgumentException("Invalid observation account, connection, strategy or bracket configuration.");
        _runtime = new(_clock, false);
        if (strategy.Strategy == BacktestStrategy.FutureTrendBlock)
            _ftf = new(strategy.SourceKey, strategy.BenchmarkKey, strategy.TradingTimeZoneId, strategy.TradingStart, strategy.TradingEnd, benchmarkIndex);
        else _auto = new(strategy);
    }

    public StrategyObservationFrame Process(CommittedMarketEvent source, bool proposalsEnabled, Func<OrderRiskContext> capture) => ProcessReserved(source, proposalsEnabled, capture, []);

    internal StrategyObservationFrame ProcessReserved(CommittedMarketEvent source, bool proposalsEnabled, Func<OrderRiskContext> capture, IReadOnlyList<BracketDraft> reservations)
    {
        // Once any call has thrown, every later call is refused.
        if (_failed) throw new InvalidOperationException("A failed observation engine cannot resume.");
        try
        {
            return _combined is not null ? _combined.Process(source, proposalsEnabled, capture) : ProcessCore(source, proposalsEnabled, capture, reservations);
        }
        catch
        {
            // The engine is marked failed and the original exception is rethrown unchanged.
            _failed = true;
            throw;
        }
    }

    private StrategyObservationFrame ProcessCore(CommittedMarketEvent source, bool enabled, Func<OrderRiskContext> capture, IReadOnlyList<BracketDraft> reservations)
    {
        var evt = source.Event;
        _sourceSequence.Observe(source);
        _path = source.RecordingPath;
        // The clock is set before Apply and MarkStale, so the 30-second staleness window is
        // measured from this event's availability time.
        _clock.UtcNow = evt.AvailableAtUtc; _index++;
        RecordedMarketProjection.Apply(_runtime!, _removed, evt);
        _runtime!.MarkStale(TimeSpan.FromSeconds(30), true);
        var runtime = _runtime.Snapshot();
        var ordered = evt with { Sequence = _index };
        var ftf = _ftf?.OnEvent(ordered, new());
        var auto = _auto?.OnEvent(ordered, runtime, new(), _ => false);
        // With no signal the broker context is never captured, and the frame carries no inputs or
        // decision.
        if (ftf is null && auto is null) return new(_index, _path, evt, enabled, null, null);
        var context = capture();
        // The dispatch time may equal the signal time or the previous dispatch time, but may not
        // precede either.
        if (context.NowUtc < evt.AvailableAtUtc || (_lastDispatch is { } last && context.NowUtc < last)) throw new InvalidDataException("Dispatch clock precedes the signal or an earlier assessment.");
        _lastDispatch = context.NowUtc;
        // The context's market is replaced by the replayed snapshot, so risk checks see the
        // reconstructed market.
        var inputs = OrderRiskInputs.Capture(context with { Market = runtime });
        var brokerReasons = new List<string>();
        // A session without ConnectedAtUtc has no identity, so it never matches the configured
        // connection.
        var bound = inputs.Session.ConnectedAtUtc is null ? null : BrokerConnectionIdentity.From(inputs.Session);
        if (inputs.Session.State != BrokerConnectionState.Connected || bound != _config.Connection) brokerReasons.Add("The bound broker connection epoch is no longer connected.");
        if (inputs.Session.ConnectedAtUtc > inputs.NowUtc || inputs.Portfolio.StartedAtUtc > inputs.NowUtc || inputs.Ledger.StartedAtUtc > inputs.NowUtc || inputs.Ledger.LastReceivedAtUtc > inputs.NowUtc || inputs.Portfolio.CompletedAtUtc > inputs.NowUtc) brokerReasons.Add("Broker snapshot contains future-dated boundaries.");
        // Account-aware methods let AutoTradeAccountRiskSelection pick the candidate. Dispositions
        // rank NoSignal, then Disabled, then Rejected, then Eligible.
        if (auto is not null && StrategyObservationMethods.SelectsUsingAccount(_method))
        {
            var selection = AutoTradeAccountRiskSelection.Evaluate(auto, _config, inputs, brokerReasons, reservations);
            var selected = selection.EvaluatedCandidates.FirstOrDefault(c => c.InstrumentKey == selection.SelectedCandidateKey);
            var marketEligible = auto.Reason == AutoTradeDecisionReason.SignalAccepted;
            if (!marketEligible) brokerReasons.Add($"Market signal: {auto.Reason}");
            else if (selected is null) { brokerReasons.Add("No market-eligible candidate passed the captured account risk checks."); brokerReasons.AddRange(selection.EvaluatedCandidates.SelectMany(c => c.Reasons)); }
            if (!enabled) brokerReasons.Add("New proposals are disabled for this observation session.");
            // Unlike the path below, broker reasons alone do not reject here; only a missing
            // selected candidate does.
            var accountDisposition = !marketEligible ? StrategyObservationDisposition.NoSignal : !enabled ? StrategyObservationDisposition.Disabled : selected is null ? StrategyObservationDisposition.Rejected : StrategyObservationDisposition.Eligible;
            return new(_index, _path, evt, enabled, inputs, new(ftf, auto, selected?.Draft, selected?.Risk, accountDisposition, [.. brokerReasons.Distinct()]) { AccountSelection = selection });
        }
        if (!enabled) brokerReasons.Add("New proposals are disabled for this observation session.");
        var historicalEligible = ftf?.Reason == FutureTrendDecisionReason.SeedRequested || auto?.Reason == AutoTradeDecisionReason.SignalAccepted;
        // At least one of ftf and auto is non-null here because of the early return. The
        // FutureTrend reason is preferred.
        if (!historicalEligible) brokerReasons.Add($"Market signal: {ftf?.Reason.ToString() ?? auto!.Reason.ToString()}");
        BracketDraft? draft = null;
        OrderRiskReport? risk = null;
        if (historicalEligible)
        {
            var key = ftf?.CandidateKey ?? auto!.CandidateKey;
            var direction = ftf?.Direction ?? auto!.Direction;
            // FutureTrend uses the configured quantity, while AutoTrade supplies its own.
            var quantity = ftf is null ? auto!.Quantity : _config.Signals.Quantity;
            try
            {
                // The instrument snapshot is matched by stable key, ignoring case. If no snapshot
                // matches, null is passed to the builder.
                draft = ObservedBracketBuilder.Build(_config, runtime.FirstOrDefault(s => s.Instrument.StableKey.Equals(key, StringComparison.OrdinalIgnoreCase)), direction, quantity, evt.AvailableAtUtc);
                risk = OrderRiskValidator.EvaluateReserved(draft, _config.Risk, inputs, reservations);
                brokerReasons.AddRange(risk.Reasons);
            }
            catch (Exception ex) when (ex is InvalidOperationException or OverflowException or ArgumentOutOfRangeException) { brokerReasons.Add($"Cannot construct the observed bracket: {ex.Message}"); }
            if (auto is not null)
            {
                // The latest claim time across ledger intents. Max over nullable values gives null
                // when no intent has a claim.
                var lastClaim = inputs.Ledger.Intents.Where(i => i.TransmissionClaimedAtUtc is not null).Select(i => i.TransmissionClaimedAtUtc).Max();
                // With a 5-minute minimum interval, a claim at 10:00 and a current time of 10:03,
                // a 3-minute gap rejects the entry. A claim dated in the future also rejects it.
                if (lastClaim is { } claimed && (claimed > inputs.NowUtc || inputs.NowUtc - claimed < _config.Signals.AutoTrade.MinimumEntryInterval)) brokerReasons.Add("AutoTrade is paced by a recorded transmission claim for this account and strategy.");
            }
        }
        // Any collected reason, including broker connection or future-date reasons, turns an
        // eligible signal into Rejected.
        var disposition = !historicalEligible ? StrategyObservationDisposition.NoSignal : !enabled ? StrategyObservationDisposition.Disabled : brokerReasons.Count > 0 ? StrategyObservationDisposition.Rejected : StrategyObservationDisposition.Eligible;
        TALRIVO.Domain.ReplayEvent recordedEvent = evt;
        return new(_index, _path, recordedEvent, enabled, inputs, new(ftf, auto, draft, risk, disposition, [.. brokerReasons.Distinct()]));
    }

    public StrategyObservationFrame Verify(StrategyObservationFrame recorded)
    {
        // The recorded context is replayed as the capture. If it is missing and a signal fires,
        // the resulting throw also fails the engine.
        var rebuilt = Process(new(recorded.RecordingPath, recorded.MarketEvent), recorded.ProposalsEnabled, () => recorded.Context ?? throw new InvalidDataException("Missing broker decision inputs."));
        // Equality is judged on the whole serialized frame, and any difference permanently fails
        // the engine.
        if (JsonSerializer.Serialize(rebuilt) != JsonSerializer.Serialize(recorded)) { _failed = true; throw new InvalidDataException("Observation decision differs from reconstruction."); }
        return rebuilt;
    }
}
