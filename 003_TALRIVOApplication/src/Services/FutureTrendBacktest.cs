/*
 * Replays recorded market events into a simulated account for one of several strategies: a block
 * signal source, an auto-trade selector, both sharing one bracket execution account, or a rolling
 * source-versus-benchmark comparison filled at the next quote. Each event goes through OnEvent
 * under one lock. Events after the study end are ignored, and events before the study start only
 * rebuild signal context. Study events roll the Eastern trading day, feed execution, update the
 * daily-loss latch, run the strategies and then call Publish to rebuild the headline result. When
 * a bracket execution exists it owns fills, trades, positions and account values; otherwise the
 * pending-entry, position and local list fields do. Result and Display read the same state under
 * the lock, and Display caches its snapshot until the next Publish.
 */
using System.Globalization;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class FutureTrendBacktest : IReplayObserver
{
    /// <summary>
    /// Reported as the signal rule version for Combined runs only when auto-trade admission is not
    /// Simulation; Publish chooses another string for Simulation.
    /// </summary>
    public const string CombinedVersion = "ftf-autotrade-shared-account-v1";
    private readonly BacktestConfiguration _configuration;
    private readonly FutureTrendBlockSignals? _blockSignals;
    private readonly AutoTradeReplaySignals? _autoTrade;
    /// <summary>
    /// Time of the last auto-trade entry whose execution reason was Accepted; handed to the gate as
    /// LastAcceptedEntryUtc.
    /// </summary>
    private DateTimeOffset? _lastAutoTradeEntry;
    /// <summary>
    /// Created only when at least one signal source exists. When present it supplies fills, trades,
    /// positions, account and liquidity statistics, and the local _fills, _trades, _pending and
    /// _position are not used for reporting.
    /// </summary>
    private readonly BracketBacktestExecution? _bracketExecution;
    /// <summary>
    /// Displayed-size model used by the next-quote path; with a bracket execution, Result reports
    /// that execution's liquidity statistics instead.
    /// </summary>
    private readonly SimulatedDisplayedLiquidity _liquidity;
    private readonly TimeZoneInfo _tradingZone;
    /// <summary>
    /// Eastern calendar day of the latest study event; a change starts a new loss budget.
    /// </summary>
    private DateOnly? _tradingDay;
    /// <summary>
    /// Realized minus fees at the first study event of the day; the next-quote daily net is
    /// measured from it.
    /// </summary>
    private decimal _dayOpeningNet;
    /// <summary>
    /// Both flags latch: _dailyLossHit until the next trading day, _valuationGap until Reset, and
    /// while it is set the result reports no drawdown.
    /// </summary>
    private bool _dailyLossHit, _valuationGap;
    /// <summary>
    /// Stop or Target once triggered. It is kept across partial exits so later quotes keep closing
    /// the remainder even if price returns inside the bracket, and it is cleared only when the
    /// position is flat.
    /// </summary>
    private string? _exitReason;
    private PendingEntry? _pending;
    private Position? _position;
    /// <summary>
    /// End timestamp of the newest source window already judged, so each window is evaluated once.
    /// </summary>
    private DateTimeOffset _lastSignalBar;
    /// <summary>
    /// Next-quote accounting: gross realized profit, cumulative fees, highest equity seen and
    /// largest drop from that peak.
    /// </summary>
    private decimal _realized, _fees, _peak, _drawdown;
    /// <summary>
    /// Latest event time seen; it never moves backwards and serves as the clock when Publish gets
    /// no time.
    /// </summary>
    private DateTimeOffset _lastAvailableAtUtc;
    /// <summary>
    /// Replaced whole by Publish; Result and Display add the lists on top of it.
    /// </summary>
    private BacktestResult _result;
    /// <summary>
    /// Cleared by every Publish so the next Display read rebuilds from current state.
    /// </summary>
    private BacktestDisplaySnapshot? _display;
    private int _eligibleFtfSignals;
    private int _acceptedAutoEntries;
    /// <summary>
    /// Sequence of the last event at or before StudyEndUtc, reported in the display snapshot.
    /// </summary>
    private long _computedThroughSequence;
    /// <summary>
    /// Filled only in Combined mode: one row per strategy decision with portfolio risk before and
    /// after.
    /// </summary>
    private readonly List<BacktestStrategyDispatch> _dispatches = [];
    /// <summary>
    /// Every public member locks on this; the private members assume it is already held.
    /// </summary>
    private readonly object _sync = new();
    private readonly BacktestCoverage _coverage;
    private BacktestStudyProgress _study = new();
    private readonly List<AutoTradeDecision> _autoTradeDecisions = [];
    private readonly List<FutureTrendDecision> _decisions = [];
    /// <summary>
    /// Realized-net snapshot from the bracket execution at the day's first study event;
    /// RealizedNetSince measures the day's net against it.
    /// </summary>
    private IReadOnlyDictionary<string, decimal> _dayNativeBaseline = new Dictionary<string, decimal>();
    /// <summary>
    /// False when the bracket execution cannot value the day's net; the gates then report risk
    /// valuation as unavailable.
    /// </summary>
    private bool _dayRiskKnown = true;
    private readonly List<SimulatedFill> _fills = [];
    private readonly List<SimulatedClosedTrade> _trades = [];
    private readonly List<BacktestEquityPoint> _equity = [];
    /// <summary>
    /// Last executable bid, ask and quote time per instrument key in next-quote mode, used to mark
    /// the open position.
    /// </summary>
    private readonly Dictionary<string, (decimal Bid, decimal Ask, DateTimeOffset MarkTimeUtc)> _marks = new();
    private string _status = "Arming from first recorded event.";
    private readonly BacktestExecutionQuery _executionQuery = new();

    /// <summary>
    /// Ftf builds the block signals, AutoTrade the replay selector and Combined both; any of these
    /// also gets a bracket execution. Any other strategy leaves all three null and falls back to
    /// EvaluateSignal with next-quote fills.
    /// </summary>
    public FutureTrendBacktest(BacktestConfiguration configuration, IBenchmarkPriceIndex? benchmarkIndex = null)
    {
        _configuration = configuration;
        if (configuration.Strategy is BacktestStrategy.Ftf or BacktestStrategy.Combined)
        {
            _blockSignals = new FutureTrendBlockSignals(configuration.SourceKey, configuration.BenchmarkKey,
                configuration.TradingTimeZoneId, configuration.TradingStart, configuration.TradingEnd, benchmarkIndex);
        }

        if (configuration.Strategy is BacktestStrategy.AutoTrade or BacktestStrategy.Combined)
        {
            _autoTrade = new AutoTradeReplaySignals(configuration);
        }

        if (_blockSignals is not null || _autoTrade is not null)
        {
            _bracketExecution = new BracketBacktestExecution(configuration);
        }

        _liquidity = new SimulatedDisplayedLiquidity(configuration.LiquidityPolicy);

        // Trading days are split at Eastern midnight whatever TradingTimeZoneId says; that setting
        // is only passed to the block signals.
        _tradingZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
        _coverage = new BacktestCoverage();
        // Coverage tracks the source, the benchmark and every enabled auto-trade instrument;
        // ResetCore repeats this with the same key list.
        _coverage.Reset([configuration.SourceKey, configuration.BenchmarkKey, .. configuration.AutoTrade.EnabledInstrumentKeys]);
        // Seed result so Result and Display have a value before Reset or the first event publishes
        // a real one.
        _result = new BacktestResult(
            configuration,
            configuration.InitialCash,
            0,
            configuration.InitialCash,
            0,
            0,
            "Arming from first recorded event.",
            [],
            [],
            [])
        {
            ExecutionModelVersion = BracketBacktestExecution.Version,
            Coverage = _coverage.Snapshot(),
            Study = _study
        };
    }

    /// <summary>
    /// Builds a full result under the lock. Every list is copied with ToArray, so callers hold
    /// snapshots that later events do not change. Dispatch rows appear only in Combined mode, and
    /// coverage is taken without a row limit, unlike Display.
    /// </summary>
    public BacktestResult Result
    {
        get
        {
            lock (_sync)
            {
                var result = _result with
                {
                    StrategyDispatches = _configuration.Strategy == BacktestStrategy.Combined
                        ? _dispatches.ToArray()
                        : null,
                    Study = _study,
                    Coverage = _coverage.Snapshot(int.MaxValue),
                    LiquidityStatistics = _bracketExecution?.LiquidityStatistics ?? _liquidity.Statistics,
                    Fills = (_bracketExecution?.Fills ?? _fills).ToArray(),
                    ClosedTrades = (_bracketExecution?.Trades ?? _trades).ToArray(),
                    AutoTradeDecisions = _autoTradeDecisions.ToArray(),
                    EquityCurve = _equity.ToArray(),
                    Decisions = _decisions.ToArray()
                };
                // Second pass adds the bracket-only members; without a bracket execution they are
                // empty or null and positions come from SimplePositions at the last event time.
                return result with
                {
                    Brackets = _bracketExecution?.Plans.ToArray() ?? [],
                    OrderEvents = _bracketExecution?.Events.ToArray() ?? [],
                    WorkingOrders = _bracketExecution?.WorkingOrders ?? [],
                    Positions = _bracketExecution?.Positions ?? SimplePositions(_lastAvailableAtUtc),
                    PortfolioRisk = _bracketExecution?.PortfolioRisk
                };
            }
        }
    }

    /// <summary>
    /// Run before replaying again; all strategy, execution and accounting state returns to its
    /// starting values.
    /// </summary>
    public void Reset()
    {
        lock (_sync)
        {
            ResetCore();
        }
    }

    /// <summary>
    /// All state is cleared before Publish so the published snapshot reflects an empty account, and
    /// _peak restarts at InitialCash so drawdown is measured from the starting cash.
    /// </summary>
    private void ResetCore()
    {
        _eligibleFtfSignals = 0;
        _acceptedAutoEntries = 0;
        _computedThroughSequence = 0;
        _executionQuery.Reset();
        _study = new BacktestStudyProgress();
        _dispatches.Clear();
        _coverage.Reset([_configuration.SourceKey, _configuration.BenchmarkKey,
            .. _configuration.AutoTrade.EnabledInstrumentKeys]);
        _fills.Clear();
        _trades.Clear();
        _equity.Clear();
        _marks.Clear();
        _autoTrade?.Reset();
        _autoTradeDecisions.Clear();
        _lastAutoTradeEntry = null;
        _decisions.Clear();
        _blockSignals?.Reset();
        _tradingDay = null;
        _dayOpeningNet = 0;
        _dailyLossHit = false;
        _bracketExecution?.Reset();
        _liquidity.Reset();
        _dayNativeBaseline = new Dictionary<string, decimal>();
        _valuationGap = false;
        _dayRiskKnown = true;
        _pending = null;
        _position = null;
        _exitReason = null;
        _lastSignalBar = default;
        _lastAvailableAtUtc = default;
        _realized = _fees = _drawdown = 0;
        _peak = _configuration.InitialCash;
        _status = "Waiting for aligned realtime bars.";
        // A default time adds no equity point and, with the clock also reset, marks positions as
        // of no time.
        Publish(default);
    }

    /// <summary>
    /// The sequence is recorded for warmup events too, but not for events past the study end, so
    /// ComputedThroughSequence stops at the last in-window event.
    /// </summary>
    public void OnEvent(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states)
    {
        lock (_sync)
        {
            OnEventCore(item, states);
            if (_configuration.StudyEndUtc is not { } end || item.AvailableAtUtc <= end)
            {
                _computedThroughSequence = item.Sequence;
            }
        }
    }

    private void OnEventCore(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states)
    {
        // Events after StudyEndUtc leave every field, the clock included, untouched.
        if (_configuration.StudyEndUtc is { } end && item.AvailableAtUtc > end)
        {
            return;
        }

        // An out-of-order event keeps the later time as the clock.
        if (item.AvailableAtUtc > _lastAvailableAtUtc)
        {
            _lastAvailableAtUtc = item.AvailableAtUtc;
        }

        // With no StudyStartUtc every event counts as a study event.
        var warmup = _configuration.StudyStartUtc is { } start &&
            item.AvailableAtUtc < start;
        _coverage.Observe(item, warmup);
        // Next-quote path only: binds the liquidity model to the event's instrument and feeds it
        // executable quotes, warmup quotes included, so displayed sizes are known when the study
        // starts. The out values are not used here.
        if (_bracketExecution is null)
        {
            var liquidityInstrument = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(
                item.InstrumentKey,
                StringComparison.OrdinalIgnoreCase))?.Instrument;
            if (liquidityInstrument is not null)
            {
                _liquidity.Bind(liquidityInstrument);
            }

            if (TryExecutableMarket(item, out var liquidityBid, out var liquidityAsk,
                out var liquidityBidSize, out var liquidityAskSize))
            {
                _liquidity.Observe(item);
            }
        }

        // During warmup the state builders see every event but nothing trades: block signals get
        // TradingEnabled false, auto trade gets the event marked as context with an empty gate and
        // an occupancy test that is always false, and its decision is dropped.
        if (warmup)
        {
            _study = _study with
            {
                Phase = BacktestStudyPhase.Warmup,
                WarmupEvents = _study.WarmupEvents + 1
            };
            _bracketExecution?.OnEvent(item);
            _autoTrade?.OnEvent(item with { IsContext = true }, states,
                new AutoTradeGate(), _ => false);
            if (_blockSignals is not null)
            {
                var source = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(
                    _configuration.SourceKey,
                    StringComparison.OrdinalIgnoreCase));
                var warmupDecision = _blockSignals.OnEvent(item, new FutureTrendEntryGate
                {
                    TradingEnabled = false,
                    FeedAlive = source?.IsSubscribed == true &&
                        source.BarsStatus?.State == InstrumentFeedStateKind.Live
                });
                // Counts blocks the signal source completed while warming up.
                if (warmupDecision is not null)
                {
                    _study = _study with
                    {
                        WarmupBlocksConsumed = _study.WarmupBlocksConsumed + 1
                    };
                }
            }

            _status = "Warmup: rebuilding recorded context; simulated entries disabled.";
            // A default time means warmup adds no equity point.
            Publish(default);
            return;
        }

        // The first study event fixes FirstStudyEventUtc; later ones only move LastStudyEventUtc.
        _study = _study with
        {
            Phase = BacktestStudyPhase.Study,
            StudyEvents = _study.StudyEvents + 1,
            FirstStudyEventUtc = _study.FirstStudyEventUtc ?? item.AvailableAtUtc,
            LastStudyEventUtc = item.AvailableAtUtc
        };

        // An event at 03:00 UTC falls on the previous Eastern calendar day, so it still counts
        // against that day's loss budget.
        var eastern = TimeZoneInfo.ConvertTime(item.AvailableAtUtc, _tradingZone);
        var day = DateOnly.FromDateTime(eastern.DateTime);
        if (_tradingDay != day)
        {
            // The baselines are captured before this event is executed, so fills it causes count
            // toward the new day.
            _tradingDay = day;
            _dayOpeningNet = _realized - _fees;
            _dailyLossHit = false;
            _dayNativeBaseline = _bracketExecution?.CaptureRealizedNet() ?? new Dictionary<string, decimal>();
        }

        // The status is overwritten only when the bracket execution logged a new order event or
        // changed its own status; otherwise the previous text stays.
        if (_bracketExecution is not null)
        {
            var beforeEvents = _bracketExecution.Events.Count;
            var beforeStatus = _bracketExecution.Status;
            _bracketExecution.OnEvent(item);
            if (beforeEvents != _bracketExecution.Events.Count ||
                beforeStatus != _bracketExecution.Status)
            {
                _status = _bracketExecution.Status;
            }
        }
        else
        {
            // The expiry check runs before the quote is used, so a timed-out entry cannot fill on
            // this event.
            if (_pending is not null &&
                item.AvailableAtUtc - _pending.CreatedAt > _configuration.EntryTimeout)
            {
                _pending = null;
                _status = "Unfilled entry remainder expired.";
            }

            var instrument = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(
                item.InstrumentKey,
                StringComparison.OrdinalIgnoreCase))?.Instrument;
            // The quote is stored as the mark first. An exit is tried before any entry, and an
            // entry is attempted only when no exit filled.
            if (instrument is not null &&
                TryExecutableMarket(item, out var bid, out var ask, out var bidSize,
                    out var askSize))
            {
                _marks[item.InstrumentKey] = (bid, ask, item.Quote!.TimestampUtc);
                if (!TryExit(item, bid, ask, bidSize, askSize))
                {
                    TryEntry(item, instrument, bid, ask, bidSize, askSize);
                }
            }
        }

        // Example: MaximumDailyLoss 500, day opened at net 1200, now at 650, so the net is -550
        // and the latch is set. A null value from the bracket execution compares false, so it
        // leaves the latch alone but clears _dayRiskKnown.
        var currentNet = _bracketExecution is null
            ? _realized - _fees - _dayOpeningNet
            : _bracketExecution.RealizedNetSince(_dayNativeBaseline);
        _dayRiskKnown = currentNet is not null;
        if (currentNet <= -_configuration.MaximumDailyLoss)
        {
            _dailyLossHit = true;
        }

        // Both strategies run on the same event in priority order, so the first can take a slot or
        // the source key before the second builds its gate.
        if (_configuration.Strategy == BacktestStrategy.Combined)
        {
            if (_configuration.StrategyPriority == BacktestStrategyPriority.Ftf)
            {
                Dispatch(item, states, BacktestStrategy.Ftf, 1);
                Dispatch(item, states, BacktestStrategy.AutoTrade, 2);
            }
            else
            {
                Dispatch(item, states, BacktestStrategy.AutoTrade, 1);
                Dispatch(item, states, BacktestStrategy.Ftf, 2);
            }
        }
        else if (_autoTrade is not null)
        {
            EvaluateAutoTrade(item, states);
        }
        else if (_blockSignals is not null)
        {
            EvaluateBlockSignal(item, states);
        }
        else if (!item.IsContext && item.Kind == ReplayEventKind.RealtimeBar &&
            _pending is null && _position is null &&
            _bracketExecution?.Occupied != true)
        {
            EvaluateSignal(item, states);
        }

        // Adds or replaces the equity point for this event's second.
        Publish(item.AvailableAtUtc);
    }

    /// <summary>
    /// Publishes at the last study event time, so the final point replaces that second's point;
    /// with no study events the default time adds no point.
    /// </summary>
    public void OnCompleted(DateTimeOffset positionUtc)
    {
        lock (_sync)
        {
            _study = _study with
            {
                Phase = BacktestStudyPhase.Completed
            };
            if (_study.StudyEvents == 0)
            {
                _status = "No recorded events in the selected study period; no performance sample.";
            }

            Publish(_study.LastStudyEventUtc ?? default);
        }
    }

    /// <summary>
    /// Counts taken before evaluation tell whether this strategy produced a decision; a dispatch
    /// row is written only then. Only Combined mode calls this, and that mode always has a bracket
    /// execution.
    /// </summary>
    private void Dispatch(
        ReplayEvent item,
        IReadOnlyList<InstrumentRuntimeState> states,
        BacktestStrategy strategy,
        int priority)
    {
        var portfolioBefore = _bracketExecution!.PortfolioRisk;
        var plansBefore = _bracketExecution.Plans.Count;
        var ftfBefore = _decisions.Count;
        var autoTradeBefore = _autoTradeDecisions.Count;
        if (strategy == BacktestStrategy.Ftf)
        {
            EvaluateBlockSignal(item, states);
        }
        else
        {
            EvaluateAutoTrade(item, states);
        }

        if (_decisions.Count == ftfBefore && _autoTradeDecisions.Count == autoTradeBefore)
        {
            return;
        }

        // Exactly one of the two is set, chosen by strategy, and the row's reason comes from that
        // one.
        var ftf = strategy == BacktestStrategy.Ftf
            ? _decisions[^1]
            : null;
        var autoTrade = strategy == BacktestStrategy.AutoTrade
            ? _autoTradeDecisions[^1]
            : null;
        _dispatches.Add(new BacktestStrategyDispatch(
            item.Sequence,
            item.AvailableAtUtc,
            priority,
            strategy,
            ftf?.Reason.ToString() ?? autoTrade!.Reason.ToString(),
            autoTrade?.ExecutionReason,
            ftf?.CandidateKey ?? (autoTrade?.ExecutionSelection is { } selection
                ? selection.SelectedKey
                : autoTrade?.CandidateKey),
            _bracketExecution.Plans.Count > plansBefore
                ? _bracketExecution.Plans[^1].Id
                : null,
            portfolioBefore,
            _bracketExecution.PortfolioRisk));
    }

    /// <summary>
    /// Free slots are the configured maximum minus the slots in use, for example 3 minus 2 leaves
    /// 1. In Simulation mode the occupancy test always returns false, because the simulated risk
    /// selection does the admission; otherwise the execution's own occupancy is used.
    /// </summary>
    private void EvaluateAutoTrade(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states)
    {
        var execution = _bracketExecution!;
        var decision = _autoTrade!.OnEvent(item, states,
            new AutoTradeGate
            {
                DailyLossHit = _dailyLossHit,
                RiskValuationAvailable = _dayRiskKnown && execution.Account.Equity is not null,
                FreeSlots = _configuration.MaximumConcurrentPositions -
                    execution.PortfolioRisk.UsedSlots,
                LastAcceptedEntryUtc = _lastAutoTradeEntry
            },
            _configuration.AutoTradeAdmission == AutoTradeAdmissionMode.Simulation
                ? _ => false
                : execution.Occupies);
        if (decision is null)
        {
            return;
        }

        // EUR decisions use the euro entry window and liquidation time; every other currency uses
        // the dollar settings.
        if (decision.Reason == AutoTradeDecisionReason.Accepted)
        {
            // Single needs exactly one candidate whose key equals the chosen key under ordinal
            // comparison.
            var candidate = decision.Candidates.Single(
                row => row.Input.Instrument.StableKey == decision.CandidateKey);
            var schedule = decision.Currency == "EUR"
                ? new BacktestEntrySchedule(
                    _configuration.AutoTrade.EuroEntryStart,
                    _configuration.AutoTrade.EuroEntryEnd,
                    _configuration.AutoTrade.EuroLiquidation)
                : new BacktestEntrySchedule(
                    _configuration.AutoTrade.DollarEntryStart,
                    _configuration.AutoTrade.DollarEntryEnd,
                    _configuration.AutoTrade.DollarLiquidation);
            if (_configuration.AutoTradeAdmission == AutoTradeAdmissionMode.Simulation)
            {
                // Simulation mode passes the whole decision to the simulated risk selection; the
                // execution reason is the last evaluated candidate's admission reason, or null if
                // none was evaluated.
                var selection = AutoTradeSimulatedRiskSelection.Submit(decision, item, execution, schedule);
                decision = decision with
                {
                    ExecutionSelection = selection,
                    ExecutionReason = selection.EvaluatedCandidates.LastOrDefault()?.Admission.Reason
                };
            }
            else
            {
                decision = decision with
                {
                    ExecutionReason = execution.Submit(item, candidate.Input.Instrument,
                        decision.Direction, decision.Quantity,
                        "Auto Trade", schedule)
                };
            }

            // Only an accepted execution moves the last-entry time that the next gate sees.
            if (decision.ExecutionReason == FutureTrendDecisionReason.Accepted)
            {
                _lastAutoTradeEntry = item.AvailableAtUtc;
            }
        }

        // In Simulation mode every logged decision carries a selection, an empty one when nothing
        // was submitted.
        if (_configuration.AutoTradeAdmission == AutoTradeAdmissionMode.Simulation &&
            decision.ExecutionSelection is null)
        {
            decision = decision with
            {
                ExecutionSelection = new AutoTradeSimulatedSelection(null, [])
            };
        }

        // Every decision is logged; the counter only counts executions that were accepted.
        _autoTradeDecisions.Add(decision);
        if (decision.ExecutionReason == FutureTrendDecisionReason.Accepted)
        {
            _acceptedAutoEntries++;
        }

        _status = $"AutoTrade {decision.Currency} {(decision.Direction > 0 ? "BUY" : "SELL")}: " +
            $"{decision.Reason} · {decision.CandidateKey} · {decision.ExecutionReason}";
    }

    /// <summary>
    /// The feed counts as alive only when the source is subscribed and its bar feed is Live. A slot
    /// counts as occupied when a pending entry, the next-quote position or the bracket execution
    /// holds that key.
    /// </summary>
    private void EvaluateBlockSignal(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states)
    {
        var source = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(
            _configuration.SourceKey,
            StringComparison.OrdinalIgnoreCase));
        var decision = _blockSignals!.OnEvent(item, new FutureTrendEntryGate
        {
            FeedAlive = source?.IsSubscribed == true &&
                source.BarsStatus?.State == InstrumentFeedStateKind.Live,
            DailyLossHit = _dailyLossHit,
            SourceSlotOccupied = _pending?.Key.Equals(
                _configuration.SourceKey,
                StringComparison.OrdinalIgnoreCase) == true ||
                _position?.Key.Equals(
                _configuration.SourceKey,
                StringComparison.OrdinalIgnoreCase) == true ||
                _bracketExecution?.Occupies(_configuration.SourceKey) == true,
            RiskValuationAvailable = _dayRiskKnown,
            BenchmarkSlotOccupied = _pending?.Key.Equals(
                _configuration.BenchmarkKey,
                StringComparison.OrdinalIgnoreCase) == true ||
                _position?.Key.Equals(
                _configuration.BenchmarkKey,
                StringComparison.OrdinalIgnoreCase) == true ||
                _bracketExecution?.Occupies(_configuration.BenchmarkKey) == true
        });
        if (decision is null)
        {
            return;
        }

        // A signal accepted by the block source is still checked for a resolvable instrument,
        // currency and tick or multiplier data, then submitted. The submission result replaces
        // Reason, so a refused submission is logged with its refusal reason.
        if (decision.Reason == FutureTrendDecisionReason.Accepted)
        {
            var instrument = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(
                decision.CandidateKey,
                StringComparison.OrdinalIgnoreCase))?.Instrument;
            if (instrument is null)
            {
                decision = decision with { Reason = FutureTrendDecisionReason.NoExecutableMarket };
            }
            else if (!instrument.Currency.Equals(_configuration.AccountCurrency, StringComparison.OrdinalIgnoreCase) &&
                (_bracketExecution is null ||
                 _configuration.FxPolicy == BacktestFxPolicy.AccountCurrencyOnly))
            {
                decision = decision with { Reason = FutureTrendDecisionReason.FxConversionMissing };
            }
            else if (instrument.MinTick <= 0 || !TryMultiplier(instrument, out _))
            {
                decision = decision with { Reason = FutureTrendDecisionReason.InvalidSpecification };
            }
            else if (_bracketExecution is not null)
            {
                decision = decision with
                {
                    Reason = _bracketExecution.Submit(item, instrument, decision.Direction,
                        null, "Future Trend Following")
                };
            }
            else
            {
                _pending = new PendingEntry(
                    instrument.StableKey,
                    decision.Direction,
                    _configuration.Quantity,
                    item.Sequence,
                    item.AvailableAtUtc);
            }
        }

        // The eligible counter counts decisions that are still Accepted after all checks and the
        // submission.
        _decisions.Add(decision);
        if (decision.Reason == FutureTrendDecisionReason.Accepted)
        {
            _eligibleFtfSignals++;
        }

        _status = decision.Reason == FutureTrendDecisionReason.Accepted
            ? $"FTF {(decision.Direction > 0 ? "BUY" : "SELL")} {decision.CandidateKey}: waiting for a subsequent executable quote."
            : $"FTF block: {decision.Reason}.";
    }

    /// <summary>
    /// Compares the return of the source over its last WindowBars usable bars with the benchmark
    /// over the same timestamps and trades the stronger mover in the shared direction.
    /// </summary>
    private void EvaluateSignal(ReplayEvent item, IReadOnlyList<InstrumentRuntimeState> states)
    {
        var source = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(_configuration.SourceKey, StringComparison.OrdinalIgnoreCase));
        var benchmark = states.FirstOrDefault(state => state.Instrument.StableKey.Equals(_configuration.BenchmarkKey, StringComparison.OrdinalIgnoreCase));
        if (source is null || benchmark is null)
        {
            return;
        }
        if (item.InstrumentKey != source.Instrument.StableKey && item.InstrumentKey != benchmark.Instrument.StableKey)
        {
            return;
        }

        // Uses the newest WindowBars source bars with positive volume and close at or before the
        // event time, sorted back into ascending time.
        var window = source.Bars
            .Where(bar => bar.Volume > 0 && bar.Close > 0 && bar.TimestampUtc <= item.AvailableAtUtc)
            .OrderByDescending(bar => bar.TimestampUtc)
            .Take(_configuration.WindowBars)
            .OrderBy(bar => bar.TimestampUtc)
            .ToArray();
        // The window must be full and must end after the last window already judged.
        if (window.Length != _configuration.WindowBars || window[^1].TimestampUtc <= _lastSignalBar)
        {
            return;
        }

        var benchmarkBase = benchmark.Bars.FirstOrDefault(bar => bar.TimestampUtc == window[0].TimestampUtc && bar.Close > 0);
        var benchmarkWindow = benchmark.Bars.FirstOrDefault(bar => bar.TimestampUtc == window[^1].TimestampUtc && bar.Close > 0);
        // Without benchmark bars at exactly the same first and last timestamps the window is
        // skipped without being marked, so a later event can retry it.
        if (benchmarkBase is null || benchmarkWindow is null)
        {
            return;
        }

        // The window is marked before the move checks, so a window that gives no signal is not
        // judged again.
        _lastSignalBar = window[^1].TimestampUtc;
        // Example: source close 100 to 102 gives 0.02, benchmark 50 to 50.5 gives 0.01.
        var sourceMove = window[^1].Close / window[0].Close - 1;
        var benchmarkMove = benchmarkWindow.Close / benchmarkBase.Close - 1;
        // A signal needs both moves nonzero, in the same direction and unequal.
        if (sourceMove == benchmarkMove ||
            sourceMove == 0 || benchmarkMove == 0 ||
            Math.Sign(sourceMove) != Math.Sign(benchmarkMove))
        {
            return;
        }

        var direction = Math.Sign(sourceMove);
        // With 0.02 against 0.01 the long goes to the source; with -0.03 against -0.01 the short
        // also goes to the source, as the larger fall.
        var selected = direction > 0
            ? (sourceMove > benchmarkMove ? source : benchmark)
            : (sourceMove < benchmarkMove ? source : benchmark);
        if (!selected.Instrument.Currency.Equals(_configuration.AccountCurrency, StringComparison.OrdinalIgnoreCase) &&
            (_bracketExecution is null ||
             _configuration.FxPolicy == BacktestFxPolicy.AccountCurrencyOnly))
        {
            _status = $"Signal excluded: {selected.Instrument.Currency} requires FX conversion to {_configuration.AccountCurrency}.";
            return;
        }

        if (selected.Instrument.MinTick <= 0 || !TryMultiplier(selected.Instrument, out _))
        {
            _status = "Signal excluded: instrument tick/multiplier metadata missing.";
            return;
        }

        if (_bracketExecution is not null)
        {
            var reason = _bracketExecution.Submit(item, selected.Instrument, direction, null, "Future Trend Following");
            _status = reason == FutureTrendDecisionReason.Accepted
                ? _bracketExecution.Status
                : $"Signal excluded: {reason}.";
        }
        else
        {
            // The full configured quantity waits for a quote from a later event than the signal.
            _pending = new PendingEntry(selected.Instrument.StableKey, direction, _configuration.Quantity, item.Sequence, item.AvailableAtUtc);
            _status = $"FTF {(direction > 0 ? "BUY" : "SELL")} {selected.Instrument.DisplaySymbol}: waiting for a subsequent executable quote.";
        }
    }

    /// <summary>
    /// Fills only on a quote for the pending instrument from a later sequence than the signal, so
    /// the signal's own event cannot fill it.
    /// </summary>
    private void TryEntry(ReplayEvent item, ResolvedInstrument instrument, decimal bid, decimal ask, decimal bidSize, decimal askSize)
    {
        var pending = _pending;
        if (pending is null || pending.Key != item.InstrumentKey || item.Sequence <= pending.SignalSequence ||
            !TryMultiplier(instrument, out var multiplier))
        {
            return;
        }
        if (instrument.MinTick <= 0)
        {
            return;
        }

        // The quantity is capped by displayed size not yet consumed, on the side given by the buy
        // flag.
        var tradableQuantity = _liquidity.Limit(item, pending.Direction > 0, pending.Remaining);
        if (tradableQuantity <= 0)
        {
            _status = "Entry waiting for unconsumed displayed liquidity.";
            return;
        }

        // Example: ask 100.25, tick 0.25 and SlippageTicks 2 give a buy at 100.75; a bid of 100
        // gives a sell at 99.50.
        var slipped = (pending.Direction > 0 ? ask : bid) +
            pending.Direction * instrument.MinTick * _configuration.SlippageTicks;
        if (slipped <= 0)
        {
            return;
        }
        // The stop loss on the combined position plus round-trip fees on the new units must fit in
        // current cash. Example: stop 10, multiplier 50, 2 new units, fee 2.5 each needs 1010. A
        // failure drops the whole pending entry.
        if (_configuration.StopPoints * multiplier *
            (tradableQuantity + (_position?.Quantity ?? 0)) +
            2 * _configuration.FeePerUnit * tradableQuantity >
            _configuration.InitialCash + _realized - _fees)
        {
            _status = "Entry rejected: stop risk exceeds remaining capital.";
            _pending = null;
            return;
        }

        var consumption = _liquidity.Consume(item, pending.Direction > 0, tradableQuantity);
        var fee = tradableQuantity * _configuration.FeePerUnit;
        _fees += fee;
        // The first fill opens the position; later partial fills average the price, so 1 at 100
        // then 2 at 103 gives 102.
        if (_position is null)
        {
            _position = new Position(item.InstrumentKey, pending.Direction, tradableQuantity, slipped, multiplier, instrument.MinTick, instrument.Currency, instrument.SecurityType, item.AvailableAtUtc, fee);
        }
        else
        {
            var quantity = _position.Quantity + tradableQuantity;
            _position = _position with
            {
                EntryPrice = (_position.EntryPrice * _position.Quantity + slipped * tradableQuantity) / quantity,
                Quantity = quantity,
                EntryFees = _position.EntryFees + fee
            };
        }
        _fills.Add(new SimulatedFill(item.Sequence, item.AvailableAtUtc, item.InstrumentKey, pending.Direction > 0 ? "BUY" : "SELL", tradableQuantity, slipped, fee, "FTF entry")
        {
            Liquidity = consumption,
            Strategy = "Future Trend Following",
            Currency = instrument.Currency
        });
        // The pending remainder shrinks by the filled quantity and is cleared when nothing is
        // left.
        _pending = pending.Remaining > tradableQuantity ? pending with { Remaining = pending.Remaining - tradableQuantity } : null;
        _status = _pending is null ? "Position open; stop and target active." : "Partial entry; remainder pending.";
    }

    /// <summary>
    /// Works in price points per unit: the bid for a long or the ask for a short, minus entry,
    /// times direction. With a long at 100, stop 5 and target 10, a bid of 95 triggers Stop and 110
    /// triggers Target, since touching a level counts.
    /// </summary>
    private bool TryExit(ReplayEvent item, decimal bid, decimal ask, decimal bidSize, decimal askSize)
    {
        var position = _position;
        if (position is null || position.Key != item.InstrumentKey)
        {
            return false;
        }

        var executable = position.Direction > 0 ? bid : ask;
        var unrealized = (executable - position.EntryPrice) * position.Direction;
        if (_exitReason is null && unrealized > -_configuration.StopPoints && unrealized < _configuration.TargetPoints)
        {
            return false;
        }

        _exitReason ??= unrealized <= -_configuration.StopPoints ? "Stop" : "Target";
        // A triggered exit also drops any unfilled entry remainder.
        _pending = null;
        // The exit trades the opposite side, so a short exits by buying.
        var tradableQuantity = _liquidity.Limit(item, position.Direction < 0, position.Quantity);
        if (tradableQuantity <= 0)
        {
            _status = _exitReason + " waiting for unconsumed displayed liquidity.";
            return false;
        }
        // Slippage always works against the exit: a long sells below the bid, a short buys above
        // the ask.
        var slipped = executable - position.Direction * position.Tick * _configuration.SlippageTicks;
        if (slipped <= 0)
        {
            return false;
        }

        var consumption = _liquidity.Consume(item, position.Direction < 0, tradableQuantity);
        var fee = tradableQuantity * _configuration.FeePerUnit;
        // Entry fees are charged pro rata, so closing 1 of 3 units with 6 in entry fees charges 2.
        var entryFee = position.EntryFees * tradableQuantity / position.Quantity;
        // Example: a long of 2 at 100 sold at 94.5 with multiplier 50 gives -550 gross.
        var gross = (slipped - position.EntryPrice) * position.Direction * tradableQuantity * position.Multiplier;
        _realized += gross;
        _fees += fee;
        _fills.Add(new SimulatedFill(item.Sequence, item.AvailableAtUtc, item.InstrumentKey, position.Direction > 0 ? "SELL" : "BUY", tradableQuantity, slipped, fee, _exitReason)
        {
            Liquidity = consumption,
            Strategy = "Future Trend Following",
            Currency = position.Currency
        });
        _trades.Add(new SimulatedClosedTrade(item.InstrumentKey, position.EntryUtc, item.AvailableAtUtc, tradableQuantity * position.Direction, position.EntryPrice, slipped, gross, entryFee + fee, gross - entryFee - fee)
        {
            Strategy = "Future Trend Following",
            Currency = position.Currency
        });
        // A partial exit keeps the entry price and moves the remaining unallocated entry fees to
        // the smaller position.
        _position = tradableQuantity == position.Quantity ? null : position with
        {
            Quantity = position.Quantity - tradableQuantity,
            EntryFees = position.EntryFees - entryFee
        };
        if (_position is null)
        {
            _exitReason = null;
        }
        _status = _position is null ? "Position closed." : "Partial exit; remaining position protected.";
        return true;
    }

    /// <summary>
    /// Accepts only non-context quote events with a live or unstated feed state, no trading halt, a
    /// book fresh within MaxQuoteAge, a positive bid and an ask not below the bid. On refusal all
    /// outputs are zero.
    /// </summary>
    private bool TryExecutableMarket(ReplayEvent item, out decimal bid, out decimal ask, out decimal bidSize, out decimal askSize)
    {
        bid = ask = bidSize = askSize = 0;
        if (item.IsContext || item.Kind != ReplayEventKind.Quote || item.Quote is not { } quote ||
            quote.FeedState is not (null or InstrumentFeedStateKind.Live) ||
            quote.HaltState != TradingHaltState.NotHalted ||
            !QuoteFreshness.Book(quote, item.AvailableAtUtc, _configuration.MaxQuoteAge, true) ||
            quote.Bid <= 0 || quote.Ask < quote.Bid)
        {
            return false;
        }

        bid = quote.Bid;
        ask = quote.Ask;
        bidSize = quote.BidSize;
        askSize = quote.AskSize;
        return true;
    }

    /// <summary>
    /// A stock with a blank multiplier uses 1, which the assignment expression sets and yields as
    /// true. Otherwise the text is parsed with the invariant culture and must be positive, so "50"
    /// gives 50 and "0" or a blank future multiplier fails.
    /// </summary>
    private static bool TryMultiplier(ResolvedInstrument instrument, out decimal multiplier) =>
        ((string.IsNullOrWhiteSpace(instrument.Multiplier) && instrument.SecurityType == "STK")
            ? (multiplier = 1) == 1
            : decimal.TryParse(instrument.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture, out multiplier)) && multiplier > 0;

    /// <summary>
    /// Recomputes equity, drawdown, the equity curve and the headline result. A default time or one
    /// older than the clock falls back to the latest event time for position marks.
    /// </summary>
    private void Publish(DateTimeOffset time)
    {
        _display = null;
        var account = _bracketExecution?.Account;
        var coverageTime = time == default || _lastAvailableAtUtc > time
            ? _lastAvailableAtUtc
            : time;
        var positions = _bracketExecution?.Positions ?? SimplePositions(coverageTime);
        // Next-quote unrealized profit uses the last stored bid for a long or ask for a short, and
        // 0 without a mark. A long of 2 at 100 with bid 101 and multiplier 50 gives 100.
        var unrealized = _bracketExecution is null
            ? _position is { } legacyPosition && _marks.TryGetValue(legacyPosition.Key, out var mark)
                ? ((legacyPosition.Direction > 0 ? mark.Bid : mark.Ask) - legacyPosition.EntryPrice) *
                    legacyPosition.Quantity * legacyPosition.Direction * legacyPosition.Multiplier
                : 0m
            : account!.Unrealized;
        var realizedNet = _bracketExecution is null
            ? _realized - _fees
            : account!.RealizedNet;
        decimal? equity = _bracketExecution is null
            ? (_configuration.InitialCash + realizedNet) + unrealized
            : account!.Equity;
        // A peak of 10500 and equity of 10200 raise drawdown to 300 if it was smaller. Null equity
        // sets the valuation gap instead.
        if (equity is { } currentEquity)
        {
            _peak = Math.Max(_peak, currentEquity);
            _drawdown = Math.Max(_drawdown, _peak - currentEquity);
        }
        else
        {
            _valuationGap = true;
        }
        // Points are keyed by whole second, so several events within one second leave a single
        // point carrying the last values.
        if (time != default)
        {
            var point = new BacktestEquityPoint(time, equity, realizedNet, unrealized);
            if (_equity.Count > 0 && _equity[^1].TimeUtc.ToUnixTimeSeconds() == time.ToUnixTimeSeconds())
            {
                _equity[^1] = point;
            }
            else
            {
                _equity.Add(point);
            }
        }

        // Lists are left empty here and are filled in by Result. Drawdown is null once a valuation
        // gap occurred, open quantity is signed, and the version strings name the strategy mix,
        // admission mode, liquidity policy and FX policy in use.
        Volatile.Write(ref _result, new BacktestResult(
            _configuration,
            equity,
            realizedNet,
            unrealized,
            _valuationGap ? null : _drawdown,
            _bracketExecution is null ? (_position?.Quantity ?? 0) * (_position?.Direction ?? 0) : _bracketExecution.OpenQuantity,
            _status,
            [],
            [],
            [])
        {
            SignalRuleVersion = _configuration.Strategy == BacktestStrategy.Combined
                ? _configuration.AutoTradeAdmission == AutoTradeAdmissionMode.Simulation
                    ? "ftf-autotrade-shared-account-v2"
                    : CombinedVersion
                : _autoTrade is not null
                    ? _configuration.AutoTradeAdmission == AutoTradeAdmissionMode.Simulation
                        ? "autotrade-simulated-account-selection-v2"
                        : "autotrade-selection-v1"
                : _blockSignals is null
                ? "rolling-study-v1"
                : "legacy-13-bar-blocks-v1",
            PendingSignalBars = _blockSignals?.PendingBars ?? 0,
            LastPositionMarkUtc = positions.Min(position => position.MarkTimeUtc),
            PositionMarkFresh = _bracketExecution is null
                ? positions.Count == 0 ? null : positions.All(position => position.MarkFresh)
                : _bracketExecution.PositionMarkFresh(time),
            Account = account,
            ObservedMaximumDrawdown = _drawdown,
            Positions = positions,
            ExecutionModelVersion = _configuration.LiquidityPolicy == BacktestLiquidityPolicy.NativeCapacity
                ? _bracketExecution is null ? "next-quote-capacity-v1" :
                _configuration.FxPolicy == BacktestFxPolicy.SameDayIntegrated
                    ? "portfolio-bracket-capacity-fx-v1"
                    : "portfolio-bracket-capacity-v1"
                : _bracketExecution is null ? "next-quote-size-v1" :
                _configuration.FxPolicy == BacktestFxPolicy.SameDayIntegrated
                    ? "portfolio-bracket-fx-v1"
                    : "portfolio-bracket-v1"
        });
    }

    /// <summary>
    /// A light view for frequent refreshes: full counts plus only the newest 100 fills, 30
    /// decisions, 60 auto-trade decisions, 60 dispatch rows, 50 order events and 60 coverage rows.
    /// Fees are grouped by currency ignoring case, with a blank currency reported as Unknown. The
    /// result is cached until the next Publish.
    /// </summary>
    public BacktestDisplaySnapshot Display
    {
        get
        {
            lock (_sync)
            {
                if (_display is not null)
                {
                    return _display;
                }

                var fills = _bracketExecution?.Fills ?? _fills;
                var display = new BacktestDisplaySnapshot(_result)
                {
                    ComputedThroughSequence = _computedThroughSequence,
                    Study = _study,
                    PortfolioRisk = _bracketExecution?.PortfolioRisk,
                    LiquidityStatistics = _bracketExecution?.LiquidityStatistics ?? _liquidity.Statistics,
                    Positions = _result.Positions,
                    WorkingOrders = _bracketExecution?.WorkingOrders ?? [],
                    FeesByCurrency = fills.GroupBy(fill => string.IsNullOrWhiteSpace(fill.Currency)
                            ? "Unknown"
                            : fill.Currency,
                            StringComparer.OrdinalIgnoreCase)
                        .OrderBy(group => group.Key, StringComparer.Ordinal)
                        .ToDictionary(group => group.Key, group => group.Sum(fill => fill.Fee),
                            StringComparer.OrdinalIgnoreCase),
                    FillCount = fills.Count,
                    ClosedTradeCount = (_bracketExecution?.Trades ?? _trades).Count,
                    EquityPointCount = _equity.Count,
                    DecisionCount = _decisions.Count,
                    AutoTradeDecisionCount = _autoTradeDecisions.Count,
                    DispatchCount = _dispatches.Count,
                    BracketCount = _bracketExecution?.Plans.Count ?? 0,
                    OrderEventCount = _bracketExecution?.Events.Count ?? 0,
                    CoverageCount = _coverage.Count,
                    EligibleFtfSignals = _eligibleFtfSignals,
                    AcceptedAutoEntries = _acceptedAutoEntries,
                    Fills = Tail(fills, 100),
                    Decisions = Tail(_decisions, 30),
                    AutoTradeDecisions = Tail(_autoTradeDecisions, 60),
                    StrategyDispatches = Tail(_dispatches, 60),
                    OrderEvents = Tail(_bracketExecution?.Events ?? [], 50),
                    Coverage = Array.AsReadOnly(_coverage.Snapshot(60).ToArray())
                };
                _display = display;
                return display;
            }
        }
    }

    /// <summary>
    /// Reads the annotations from whichever fill list is active, under the lock so fills cannot
    /// change mid-read.
    /// </summary>
    public IReadOnlyList<ReplayExecutionAnnotation> ReadExecutionAnnotations(
        ResolvedInstrument instrument,
        DateTimeOffset position,
        long maximumSequence = long.MaxValue)
    {
        lock (_sync)
        {
            return _executionQuery.Read(
                _bracketExecution?.Fills ?? _fills,
                _configuration,
                instrument,
                position,
                maximumSequence);
        }
    }

    /// <summary>
    /// Builds the single next-quote position snapshot, or an empty list when flat.
    /// </summary>
    private IReadOnlyList<SimulatedPositionSnapshot> SimplePositions(DateTimeOffset asOf)
    {
        if (_position is null || _position.Quantity <= 0)
        {
            return [];
        }

        var mark = _marks.GetValueOrDefault(_position.Key);
        // Without a stored mark the executable price and mark time are null and unrealized profit
        // is 0.
        var executable = mark.MarkTimeUtc == default
            ? (decimal?)null
            : _position.Direction > 0 ? mark.Bid : mark.Ask;
        var markTime = executable is null ? (DateTimeOffset?)null : mark.MarkTimeUtc;
        // The mark is fresh only when it exists, an as-of time is given and QuoteFreshness accepts
        // its age.
        var fresh = markTime is not null && asOf != default &&
            QuoteFreshness.Fresh(markTime.Value, asOf, _configuration.MaxQuoteAge);
        var unrealized = executable is null
            ? 0.0m
            : (executable.Value - _position.EntryPrice) *
                _position.Quantity * _position.Direction * _position.Multiplier;
        // A stock reports its full market value as current; other types report unrealized profit.
        var current = _position.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
            ? executable.GetValueOrDefault() * _position.Quantity * _position.Direction * _position.Multiplier
            : unrealized;
        // Stop and target prices are entry minus and plus the point distances times direction, so
        // a long at 100 with stop 5 and target 10 shows 95 and 110.
        return
        [
            new SimulatedPositionSnapshot(
                "next-quote:" + _position.Key,
                _position.Key,
                _position.Currency,
                _position.SecurityType,
                _position.Quantity * _position.Direction,
                _position.EntryPrice,
                _position.EntryPrice - _position.Direction * _configuration.StopPoints,
                _position.EntryPrice + _position.Direction * _configuration.TargetPoints,
                unrealized,
                current,
                executable,
                markTime,
                fresh)
            {
                Strategy = "Future Trend Following"
            }
        ];
    }

    /// <summary>
    /// Copies the newest min(count, limit) items in their original order, so 5 items with limit 3
    /// give the last three.
    /// </summary>
    private static IReadOnlyList<T> Tail<T>(IReadOnlyList<T> source, int limit)
    {
        var count = Math.Min(source.Count, limit);
        var result = new T[count];
        for (var index = 0; index < count; index++)
        {
            result[index] = source[source.Count - count + index];
        }

        return Array.AsReadOnly(result);
    }

    /// <summary>
    /// Remaining is the unfilled quantity, SignalSequence blocks fills on the signal's own event,
    /// and CreatedAt starts the entry timeout.
    /// </summary>
    private sealed record PendingEntry(string Key, int Direction, decimal Remaining, long SignalSequence, DateTimeOffset CreatedAt);

    /// <summary>
    /// Tick is the instrument's MinTick, used for exit slippage; EntryFees holds the entry fees not
    /// yet charged to closed trades.
    /// </summary>
    private sealed record Position(string Key, int Direction, decimal Quantity, decimal EntryPrice, decimal Multiplier, decimal Tick, string Currency, string SecurityType, DateTimeOffset EntryUtc, decimal EntryFees);
}
