/*
 * Simulates a portfolio of bracket orders over a replayed event stream, one bracket per instrument
 * key, each with a limit entry and a stop and target that cover whatever has filled.
 * SubmitEvaluated checks a signal against quote, tick, FX, equity, session and portfolio limits,
 * and if all pass it stores a plan and its mutable ActiveBracket state. OnEvent must then see
 * every replay event in order: it updates FX rates, contract definitions and quotes, enforces
 * deadlines, and then tries an exit before an entry for the bracket on that instrument. Fills go
 * to the currency ledger, and every leg change is appended to the order event log.
 */
using System.Globalization;

using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class BracketBacktestExecution {
    public const string Version = "portfolio-bracket-v1";
    public const string FxVersion = "portfolio-bracket-fx-v1";
    public const string CapacityVersion = "portfolio-bracket-capacity-v1";
    public const string CapacityFxVersion = "portfolio-bracket-capacity-fx-v1";

    /// <summary>
    /// Latest non-context quote event per instrument key, executable or not. Admission and mark
    /// freshness read it, and it is dropped when the contract definition changes or the runtime
    /// status turns unhealthy.
    /// </summary>
    private readonly Dictionary<string, ReplayEvent> _quotes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Last executable quote per key, used to value positions and to mark portfolio risk. It is not
    /// cleared on a contract change, so FreshMark, which reads _quotes, is what stops stale marks
    /// from counting.
    /// </summary>
    private readonly Dictionary<string, ReplayEvent> _marks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys whose runtime status reported the instrument as not present. OnEvent ignores their
    /// quotes, and FreshMark treats their positions as unmarked.
    /// </summary>
    private readonly HashSet<string> _removed = new(StringComparer.OrdinalIgnoreCase);
    private readonly SimulatedDisplayedLiquidity _liquidity;
    /// <summary>
    /// Latest recorded definition per key. ContractMatches compares each plan against it, and a key
    /// with no entry counts as matching.
    /// </summary>
    private readonly Dictionary<string, ResolvedInstrument> _contracts = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<SimulatedBracketPlan> _plans = [];
    private readonly List<SimulatedOrderEvent> _events = [];
    private readonly List<SimulatedFill> _fills = [];
    private readonly List<SimulatedClosedTrade> _trades = [];
    /// <summary>
    /// At most one bracket per instrument key. A bracket stays here until both its filled quantity
    /// and its unfilled entry are zero.
    /// </summary>
    private readonly Dictionary<string, ActiveBracket> _active = new(StringComparer.OrdinalIgnoreCase);
    private readonly BacktestConfiguration _config;
    private readonly TimeZoneInfo _zone;
    private readonly RecordedFxRates _rates;
    private readonly SimulatedCurrencyLedger _ledger;
    /// <summary>
    /// Replay clock, moved by SubmitEvaluated and OnEvent. It is the instant used for every FX
    /// conversion, valuation and freshness check.
    /// </summary>
    private DateTimeOffset _now;

    public string Status { get; private set; } = "Waiting for a signal and a fresh entry quote.";
    public SimulatedLiquidityStatistics LiquidityStatistics => _liquidity.Statistics;

    public BracketBacktestExecution(BacktestConfiguration config) {
        // EntryTimeout must exceed ExecutionLatency; otherwise the entry would expire before it
        // could first become active. Quantity must be a positive whole number.
        bool invalid = !Enum.IsDefined(config.ProtectionUnit) || !Enum.IsDefined(config.FxPolicy) ||
            config.MaxFxQuoteAge <= TimeSpan.Zero ||
            config.Quantity <= 0m || config.Quantity != decimal.Truncate(config.Quantity) ||
            config.MaximumConcurrentPositions is < 1 or > 1000 ||
            config.MaximumPortfolioStopRisk <= 0m || config.MaximumGrossExposure <= 0m ||
            config.StopAmount <= 0m || config.TargetAmount <= 0m || config.StopPoints <= 0m ||
            config.TargetPoints <= 0m || config.InitialCash <= 0m || config.FeePerUnit < 0m ||
            config.SlippageTicks < 0 || config.ExecutionLatency < TimeSpan.Zero ||
            config.EntryTimeout <= config.ExecutionLatency || config.MaxQuoteAge <= TimeSpan.Zero;
        if (invalid) throw new ArgumentException("Invalid bracket sizing, protection, latency or lifetime.", nameof(config));
        _liquidity = new(config.LiquidityPolicy);
        // Keeps the configuration's liquidity policy equal to the one the liquidity model holds,
        // so later copies of the configuration agree with it.
        config = config with { LiquidityPolicy = _liquidity.Policy };
        _config = config;
        // Throws if the trading time-zone id is unknown to the system, so a bad id fails at
        // construction rather than at the first signal.
        _zone = TimeZoneInfo.FindSystemTimeZoneById(config.TradingTimeZoneId);
        _rates = new(config.MaxFxQuoteAge);
        _ledger = new(config.AccountCurrency, config.InitialCash, _rates);
    }

    /// <summary>
    /// Under VerifiedSameCurrencyOnly every position is passed to the ledger with MarkFresh forced
    /// true. Under any other policy the snapshot's own freshness is used.
    /// </summary>
    public SimulatedAccountValuation Account => _ledger.Value(
        _now,
        [.. Positions.Select(position => _config.FxPolicy != BacktestFxPolicy.VerifiedSameCurrencyOnly
            ? position : position with { MarkFresh = true })]);
    public IReadOnlyDictionary<string, decimal> CaptureRealizedNet() => _ledger.CaptureRealizedNet();
    public decimal? RealizedNetSince(IReadOnlyDictionary<string, decimal> baseline) =>
        _ledger.NetSince(baseline, _now);
    /// <summary>
    /// Returns 0 with no open position and the signed quantity with exactly one. With several
    /// positions a single number would be ambiguous, so it returns null.
    /// </summary>
    public decimal? OpenQuantity => Positions.Count switch { 0 => 0m, 1 => Positions[0].SignedQuantity, _ => null };
    public bool Occupied => _active.Count > 0;
    public bool Occupies(string key) => _active.ContainsKey(key);
    public IReadOnlyList<SimulatedBracketPlan> Plans => _plans;
    public IReadOnlyList<SimulatedOrderEvent> Events => _events;
    public IReadOnlyList<SimulatedFill> Fills => _fills;
    public IReadOnlyList<SimulatedClosedTrade> Trades => _trades;
    /// <summary>
    /// Earliest mark timestamp across open positions, so one stale instrument shows up even when
    /// the others are current.
    /// </summary>
    public DateTimeOffset? LastPositionMarkUtc =>
        Positions.Select(position => position.MarkTimeUtc).Min();
    /// <summary>
    /// All() is true on an empty sequence, so with no filled position this reports fresh.
    /// </summary>
    public bool PositionMarkFresh(DateTimeOffset now) => _active.Values
        .Where(static state => state.Quantity > 0m)
        .All(state => FreshMark(state, now));

    /// <summary>
    /// Only filled brackets appear, sorted ordinally by key so that snapshots are stable between
    /// calls.
    /// </summary>
    public IReadOnlyList<SimulatedPositionSnapshot> Positions => _active.Values
        .Where(static state => state.Quantity > 0m)
        .OrderBy(static state => state.Plan.InstrumentKey, StringComparer.Ordinal)
        .Select(state => {
            SimulatedBracketPlan plan = state.Plan;
            QuoteTick? quote = _marks.GetValueOrDefault(plan.InstrumentKey)?.Quote;
            // A long is valued at the bid and a short at the ask, the prices at which it could be
            // closed. Without a mark, unrealized is 0 and liquidation is null.
            decimal? liquidation = quote is null ? null :
                plan.Direction > 0 ? quote.Bid : quote.Ask;
            // Example: long 2 at an average of 100, bid 101, multiplier 50 gives (101 − 100) × 2 ×
            // 1 × 50 = 100.
            decimal unrealized = liquidation is null ? 0m :
                (liquidation.Value - state.AverageEntry) * state.Quantity * plan.Direction * plan.Multiplier;
            // Stocks carry full signed position value as market value. Futures carry only the
            // unrealized P&L, matching how Enter and Exit book stock cash but not futures
            // notional.
            decimal marketValue = plan.SecurityType == "STK" && liquidation is not null
                ? liquidation.Value * state.Quantity * plan.Direction * plan.Multiplier : unrealized;
            bool fresh = FreshMark(state, _now);
            return new SimulatedPositionSnapshot(plan.Id, plan.InstrumentKey,
                plan.Currency, plan.SecurityType, state.Quantity * plan.Direction,
                state.AverageEntry, state.Stop, plan.TargetPrice, unrealized, marketValue,
                liquidation, quote?.TimestampUtc, fresh) { Strategy = plan.Strategy };
        }).ToArray();

    /// <summary>
    /// A mark is fresh only when the contract still matches the plan, the instrument is present,
    /// and the latest quote is executable both at its own arrival time and when re-aged to the
    /// given instant.
    /// </summary>
    private bool FreshMark(ActiveBracket state, DateTimeOffset now) =>
        ContractMatches(state) && !_removed.Contains(state.Plan.InstrumentKey) &&
        _quotes.TryGetValue(state.Plan.InstrumentKey, out var quote) && ExecutableQuote(quote, _config.MaxQuoteAge) &&
            ExecutableQuote(quote with { AvailableAtUtc = now }, _config.MaxQuoteAge);

    /// <summary>
    /// The &amp;&amp; chain binds before ||. A missing definition therefore passes, and a recorded
    /// one must agree on ConId (when the plan has one), currency, security type, tick and parsed
    /// multiplier.
    /// </summary>
    private bool ContractMatches(ActiveBracket state) =>
        !_contracts.TryGetValue(state.Plan.InstrumentKey, out ResolvedInstrument? contract) ||
        (state.Plan.ConId <= 0 || contract.ConId == state.Plan.ConId) &&
        contract.Currency.Equals(state.Plan.Currency, StringComparison.OrdinalIgnoreCase) &&
        contract.SecurityType.Equals(state.Plan.SecurityType, StringComparison.OrdinalIgnoreCase) &&
        contract.MinTick == state.Plan.Tick &&
        TryMultiplier(contract, out decimal multiplier) && multiplier == state.Plan.Multiplier;

    /// <summary>
    /// Lists orders in signal order, then by key. An unfilled entry appears as a LMT. A filled
    /// quantity appears either as the pending market exit alone, or as a stop (TRAIL when trailing)
    /// plus a target limit.
    /// </summary>
    public IReadOnlyList<SimulatedWorkingOrder> WorkingOrders {
        get {
            var result = new List<SimulatedWorkingOrder>();
            foreach (ActiveBracket state in _active.Values.OrderBy(static state => state.Plan.SignalSequence)
                .ThenBy(static state => state.Plan.InstrumentKey, StringComparer.Ordinal)) {
                SimulatedBracketPlan plan = state.Plan;
                if (state.EntryRemaining > 0m)
                    result.Add(new(plan.Id, plan.InstrumentKey, "Entry", "LMT",
                        plan.Direction > 0 ? "BUY" : "SELL", state.EntryRemaining, plan.EntryLimit, plan.ExpiresAtUtc));
                if (state.Quantity <= 0m) continue;
                string protectiveSide = plan.Direction > 0 ? "SELL" : "BUY";
                if (state.MarketExit is not null) {
                    result.Add(new(plan.Id, plan.InstrumentKey, state.MarketExit, "MKT", protectiveSide, state.Quantity, null, null));
                    continue;
                }
                result.Add(new(plan.Id, plan.InstrumentKey, "Stop",
                    plan.TrailingDistance > 0m ? "TRAIL" : "STP",
                    protectiveSide, state.Quantity, state.Stop, null));
                result.Add(new(plan.Id, plan.InstrumentKey, "Target", "LMT", protectiveSide, state.Quantity, plan.TargetPrice, null));
            }
            return result;
        }
    }

    public SimulatedPortfolioRisk PortfolioRisk => PortfolioRiskWith(null);

    /// <summary>
    /// Sums risk for every active bracket plus an optional candidate that has not yet been added,
    /// which lets admission test the portfolio as it would be after the new bracket.
    /// </summary>
    private SimulatedPortfolioRisk PortfolioRiskWith(ActiveBracket? additional) {
        decimal? reserved = 0m, gross = 0m;
        List<string> blockers = [];
        ActiveBracket[] candidates = additional is null ? [.. _active.Values]
            : [.. _active.Values, additional];
        foreach (ActiveBracket state in candidates) {
            SimulatedBracketPlan plan = state.Plan;
            // Brackets without an executable quote yet are marked at their entry limit.
            decimal mark = _marks.TryGetValue(plan.InstrumentKey, out ReplayEvent? current)
                ? plan.Direction > 0 ? current.Quote.Bid : current.Quote.Ask : plan.EntryLimit;
            // Once either total becomes null it stays null, because lifted decimal arithmetic
            // propagates null. The later limit comparisons with null are then false, so only this
            // blocker reports the problem.
            if (state.Quantity > 0m && !FreshMark(state, _now)) {
                reserved = gross = null;
                blockers.Add("Position mark unavailable for risk: " + plan.InstrumentKey + ".");
                continue;
            }
            // Loss to the stop on the unfilled entry if it fills at its limit. Example: long,
            // limit 5000, stop 4990, 1 remaining, multiplier 50 gives 10 × 1 × 50 = 500.
            decimal entryRisk = Math.Max(0m, (plan.EntryLimit - state.Stop) * plan.Direction) * state.EntryRemaining * plan.Multiplier;
            // Filled risk is measured from the current mark to the stop. It drops to zero once a
            // market exit is triggered, because the stop no longer applies.
            decimal openRisk = state.MarketExit is null ? Math.Max(0m, (mark - state.Stop) * plan.Direction) * state.Quantity * plan.Multiplier : 0m;
            decimal exitCost = plan.Tick * _config.SlippageTicks * (state.EntryRemaining + state.Quantity) * plan.Multiplier;
            // Unfilled units still owe an entry and an exit fee; filled units owe only the exit
            // fee.
            decimal fees = _config.FeePerUnit * (2m * state.EntryRemaining + state.Quantity);
            // Pending quantity uses the higher of the limit and the mark, so exposure is not
            // understated.
            decimal adverse = (Math.Max(plan.EntryLimit, mark) * state.EntryRemaining + mark * state.Quantity) * plan.Multiplier;
            // Costs are converted as negative amounts, and the sign is flipped back when
            // accumulating into the positive reserved and gross totals.
            if (!_rates.TryConvert(-(entryRisk + openRisk + exitCost + fees), plan.Currency,
                    _config.AccountCurrency, _now, out decimal risk, out _) ||
                !_rates.TryConvert(-adverse, plan.Currency, _config.AccountCurrency, _now,
                    out decimal notional, out _)) {
                reserved = gross = null;
                blockers.Add("FX unavailable for risk: " + plan.Currency + ".");
                continue;
            }
            reserved -= risk; gross -= notional;
        }
        decimal? equity = Account.Equity;
        if (equity is null) blockers.Add("Account equity is unavailable.");
        if (reserved > equity) blockers.Add("Reserved stop risk exceeds equity.");
        if (reserved > _config.MaximumPortfolioStopRisk) blockers.Add("Portfolio stop-risk limit exceeded.");
        if (gross > _config.MaximumGrossExposure) blockers.Add("Portfolio gross-exposure limit exceeded.");
        return new(candidates.Length, _config.MaximumConcurrentPositions, reserved, gross,
            equity, [.. blockers.Distinct()]);
    }

    /// <summary>
    /// A null from any source, a stale mark included, maps to FxUnavailable. Otherwise the checks
    /// run in order: equity, then stop-risk limit, then gross-exposure limit.
    /// </summary>
    private FutureTrendDecisionReason AdmissionFailure(SimulatedPortfolioRisk risk) {
        if (risk.Equity is null || risk.ReservedStopRisk is null || risk.GrossExposure is null)
            return FutureTrendDecisionReason.FxUnavailable;
        if (risk.ReservedStopRisk > risk.Equity) return FutureTrendDecisionReason.InsufficientMargin;
        if (risk.ReservedStopRisk > _config.MaximumPortfolioStopRisk)
            return FutureTrendDecisionReason.PortfolioStopRiskExceeded;
        if (risk.GrossExposure > _config.MaximumGrossExposure)
            return FutureTrendDecisionReason.PortfolioGrossExposureExceeded;
        return FutureTrendDecisionReason.Submitted;
    }

    /// <summary>
    /// Returns every collection, the liquidity model, the FX rates, the ledger and the clock to
    /// their state at construction.
    /// </summary>
    public void Reset() {
        _quotes.Clear(); _marks.Clear(); _removed.Clear(); _plans.Clear();
        _events.Clear(); _fills.Clear(); _trades.Clear(); _active.Clear();
        _liquidity.Reset();
        _rates.Reset(); _ledger.Reset(); _contracts.Clear();
        _now = default; Status = "Waiting for a signal and a fresh entry quote.";
    }

    public FutureTrendDecisionReason Submit(ReplayEvent signal, ResolvedInstrument instrument,
        int direction, decimal? requestedQuantity = null, string strategy = "Future Trend Following",
        BacktestEntrySchedule? schedule = null) =>
        SubmitEvaluated(signal, instrument, direction, requestedQuantity, strategy, schedule).Reason;

    public SimulatedEntryAdmission SubmitEvaluated(ReplayEvent signal,
        ResolvedInstrument instrument, int direction, decimal? requestedQuantity = null,
        string strategy = "Future Trend Following",
        BacktestEntrySchedule? schedule = null) {
        // Moves the clock to the signal so that FX, freshness and session checks use the signal's
        // instant.
        _now = signal.AvailableAtUtc;
        SimulatedPortfolioRisk before = PortfolioRisk;
        SimulatedBracketPlan? proposed = null;
        // The local function reports the risk at the moment it is called. On success that risk
        // already includes the new bracket. proposed stays null until the plan has been built.
        SimulatedEntryAdmission Refuse(FutureTrendDecisionReason reason) =>
            new(reason, proposed, before, PortfolioRisk);
        decimal quantity = requestedQuantity ?? _config.Quantity;
        if (quantity <= 0m || quantity != decimal.Truncate(quantity) || string.IsNullOrWhiteSpace(strategy))
            return Refuse(FutureTrendDecisionReason.InvalidQuoteTick);
        // A second bracket is refused for the same key and also for the same positive ConId under
        // another key.
        if (Occupies(instrument.StableKey) || (instrument.ConId > 0 && _active.Values.Any(state => state.Plan.ConId == instrument.ConId)))
            return Refuse(FutureTrendDecisionReason.ExistingPosition);
        if (_active.Count >= _config.MaximumConcurrentPositions)
            return Refuse(FutureTrendDecisionReason.PortfolioPositionLimit);
        if (direction is not (-1 or 1) ||
            instrument.SecurityType is not ("FUT" or "STK") ||
            instrument.MinTick <= 0m || !TryMultiplier(instrument, out var multiplier))
            return Refuse(FutureTrendDecisionReason.UnsupportedInstrument);
        if (_config.FxPolicy == BacktestFxPolicy.VerifiedSameCurrencyOnly &&
            !instrument.Currency.Equals(_config.AccountCurrency, StringComparison.OrdinalIgnoreCase))
            return Refuse(FutureTrendDecisionReason.MultiCurrencyUnsupported);
        // Converting −1 and +1 gives per-unit rates for losses and gains. stopFx is negative,
        // hence the −stopFx in the sizing below.
        if (!_rates.TryConvert(-1m, instrument.Currency, _config.AccountCurrency, _now,
                out decimal stopFx, out FxConversionEvidence? riskConversion) ||
            !_rates.TryConvert(1m, instrument.Currency, _config.AccountCurrency, _now,
                out decimal targetFx, out _))
            return Refuse(FutureTrendDecisionReason.FxRateUnavailable);
        // The entry quote must already be known at the signal, by both sequence and time, and must
        // still be executable when aged to the signal's instant.
        if (!_quotes.TryGetValue(instrument.StableKey, out ReplayEvent? quote) ||
            quote.Sequence > signal.Sequence || quote.AvailableAtUtc > signal.AvailableAtUtc ||
            !ExecutableQuote(quote, _config.MaxQuoteAge) ||
            !ExecutableQuote(quote with { AvailableAtUtc = signal.AvailableAtUtc }, _config.MaxQuoteAge))
            return Refuse(FutureTrendDecisionReason.MissingQuote);

        // A long enters at the ask and a short at the bid.
        decimal entry = direction > 0 ? quote.Quote.Ask : quote.Quote.Bid;
        decimal tick = instrument.MinTick;
        if (entry % tick != 0m)
            return Refuse(FutureTrendDecisionReason.InvalidQuoteTick);
        // In amount mode the account-currency stop amount is turned into price points. Example:
        // StopAmount 500, stopFx −1, quantity 1, multiplier 50 gives 500 / 50 = 10 points.
        decimal distance = _config.ProtectionUnit == BacktestProtectionUnit.Points
            ? _config.StopPoints
            : _config.StopAmount / (-stopFx * quantity * multiplier);
        decimal gain = _config.ProtectionUnit == BacktestProtectionUnit.Points
            ? _config.TargetPoints
            : _config.TargetAmount / (targetFx * quantity * multiplier);
        // Rounding moves the stop toward the entry and the target away from it, so the loss at the
        // stop does not exceed the requested distance. Example: long entry 5000.25, distance 10.1,
        // tick 0.25: 4990.15 / 0.25 = 19960.6, ceiling 19961, stop 4990.25.
        decimal stop = direction > 0 ? decimal.Ceiling((entry - distance) / tick) * tick : decimal.Floor((entry + distance) / tick) * tick;
        decimal target = direction > 0 ? decimal.Ceiling((entry + gain) / tick) * tick : decimal.Floor((entry - gain) / tick) * tick;
        // Rounding or a large distance can leave the stop or target at or past the entry, or at
        // zero or below. Such plans are refused.
        if (stop <= 0m || target <= 0m || (entry - stop) * direction <= 0m || (target - entry) * direction <= 0m)
            return Refuse(FutureTrendDecisionReason.InvalidQuoteTick);
        decimal? equity = Account.Equity;
        if (equity is null)
            return Refuse(FutureTrendDecisionReason.FxUnavailable);
        // Loss at the stop plus the entry and exit fees, converted to account currency.
        decimal plannedRisk = (Math.Abs(entry - stop) * multiplier * quantity + 2m * _config.FeePerUnit * quantity) * -stopFx;
        if (plannedRisk > equity.Value) return Refuse(FutureTrendDecisionReason.InsufficientMargin);
        DateTimeOffset? deadline = _config.LiquidateAtSessionEnd
            ? SessionDeadline(signal.AvailableAtUtc, schedule) : null;
        // A null deadline (no session liquidation) makes this lifted comparison false, so the
        // check passes.
        if (deadline <= signal.AvailableAtUtc)
            return Refuse(FutureTrendDecisionReason.SessionEnded);
        DateTime local = TimeZoneInfo.ConvertTime(signal.AvailableAtUtc, _zone).DateTime;
        TimeOnly localTime = TimeOnly.FromDateTime(local);
        TimeOnly start = schedule?.Start ?? _config.TradingStart;
        TimeOnly end = schedule?.End ?? _config.TradingEnd;
        // When start is after end the window crosses midnight. Example: start 18:00, end 16:00
        // allows 20:00 and 09:00 but not 17:00. Both ends are inclusive.
        bool allowed = start <= end ? localTime >= start && localTime <= end : localTime >= start || localTime <= end;
        if (!allowed)
            return Refuse(FutureTrendDecisionReason.OutsideTradingHours);

        // The id joins the signal sequence and the key. The entry becomes fillable after the
        // execution latency and expires after the entry timeout, and a trailing stop keeps the
        // initial stop distance.
        var plan = new SimulatedBracketPlan($"{signal.Sequence}:{instrument.StableKey}",
            instrument.StableKey, direction, quantity, entry, stop, target, multiplier, tick,
            signal.Sequence, signal.AvailableAtUtc, signal.AvailableAtUtc + _config.ExecutionLatency,
            signal.AvailableAtUtc + _config.EntryTimeout, deadline,
            _config.TrailingStop ? Math.Abs(entry - stop) : 0m) {
            EntryQuoteSequence = quote.Sequence, EntryQuoteTimestampUtc = quote.Quote.TimestampUtc,
            Currency = instrument.Currency, SecurityType = instrument.SecurityType,
            ConId = instrument.ConId, Strategy = strategy.Trim(), RiskConversion = riskConversion
        };
        var state = new ActiveBracket(plan);
        // Capacity is tested with the candidate included, and the resulting risk is stored on the
        // plan that is finally kept.
        SimulatedPortfolioRisk admission = PortfolioRiskWith(state);
        proposed = plan with { AdmissionRisk = admission };
        FutureTrendDecisionReason capacity = AdmissionFailure(admission);
        if (capacity != FutureTrendDecisionReason.Submitted) return Refuse(capacity);
        _liquidity.Bind(instrument);
        plan = proposed; state = new(plan);
        _active.Add(plan.InstrumentKey, state);
        _plans.Add(plan);
        Record(signal, state, "Entry", SimulatedOrderAction.Accepted, state.EntryRemaining, state.EntryRemaining, entry, "Limit fixed at signal quote; waiting for a subsequent executable quote.");
        Status = "Entry limit pending.";
        // Success also goes through Refuse, which builds the admission with the Submitted reason
        // and the post-admission risk.
        return Refuse(FutureTrendDecisionReason.Submitted);
    }

    public void OnEvent(ReplayEvent item) {
        _now = item.AvailableAtUtc;
        // Every event, whatever its instrument, is given to the FX rates first, so conversions
        // later in this call see it.
        _rates.OnEvent(item);
        if (item.Kind == ReplayEventKind.Capture) {
            ReplayInstrument? definition = item.Definition;
            if (definition is not null) {
                    // A changed contract identity invalidates the stored quote, which was recorded
                    // under the old terms.
                    if (_contracts.TryGetValue(item.InstrumentKey, out ResolvedInstrument? previous) &&
                        (previous.ConId != definition.Instrument.ConId ||
                         previous.Currency != definition.Instrument.Currency ||
                         previous.SecurityType != definition.Instrument.SecurityType ||
                         previous.Multiplier != definition.Instrument.Multiplier ||
                         previous.MinTick != definition.Instrument.MinTick))
                        _quotes.Remove(item.InstrumentKey);
                    _contracts[item.InstrumentKey] = definition.Instrument;
                    _liquidity.Bind(definition.Instrument);
            }
            ReplayRuntimeStatus? runtime = item.Definition?.RuntimeStatus;
            // A capture that has no runtime status clears the removed flag, as does one whose
            // instrument is present.
            if (runtime is not null && !runtime.IsPresent) _removed.Add(item.InstrumentKey);
            else _removed.Remove(item.InstrumentKey);
        }
        if (item.Kind == ReplayEventKind.Capture) {
            ReplayRuntimeStatus? runtime = item.Definition?.RuntimeStatus;
            // Any unhealthy runtime state drops the stored quote, so admission and freshness wait
            // for a new live quote.
            if (runtime is not null && (!runtime.IsPresent || !runtime.IsSubscribed ||
                runtime.IsStale || runtime.QuoteStatus.State != InstrumentFeedStateKind.Live)) _quotes.Remove(item.InstrumentKey);
        }
        // Deadlines run on any event's clock, not only on quotes for the instrument. ToArray takes
        // a snapshot because brackets are removed inside the loop.
        foreach (ActiveBracket state in _active.Values.OrderBy(static state => state.Plan.SignalSequence)
            .ThenBy(static state => state.Plan.InstrumentKey, StringComparer.Ordinal).ToArray()) {
            SimulatedBracketPlan plan = state.Plan;
            // Session liquidation takes precedence over GTD expiry. It cancels the unfilled entry
            // and marks any filled quantity for a market exit, which fills on a later executable
            // quote.
            if (plan.LiquidateAtUtc <= item.AvailableAtUtc) {
                CancelEntry(item, state, SimulatedOrderAction.Cancelled, "Session deadline reached.");
                if (state.Quantity > 0m && state.MarketExit is null)
                    TriggerMarketExit(item, state, "Session liquidation");
            } else if (state.EntryRemaining > 0m && item.AvailableAtUtc >= plan.ExpiresAtUtc)
                CancelEntry(item, state, SimulatedOrderAction.Expired, "GTD reached; filled quantity keeps its protection.");
            // For example, an entry that expired with nothing filled leaves an empty bracket,
            // which is discarded here.
            if (state.Quantity == 0m && state.EntryRemaining == 0m) _active.Remove(state.Plan.InstrumentKey);
        }
        if (_removed.Contains(item.InstrumentKey)) return;
        if (!item.IsContext && item.Kind == ReplayEventKind.Quote) _quotes[item.InstrumentKey] = item;
        if (!ExecutableQuote(item, _config.MaxQuoteAge)) return;
        // A bracket whose contract no longer matches gets no liquidity, mark or fill updates from
        // this quote.
        if (_active.TryGetValue(item.InstrumentKey, out ActiveBracket? bound) && !ContractMatches(bound)) return;
        _liquidity.Observe(item);
        _marks[item.InstrumentKey] = item;
        // Only quotes after the signal that arrive once the latency has passed can fill, so the
        // signal's own quote never does.
        if (!_active.TryGetValue(item.InstrumentKey, out ActiveBracket? active) || item.Sequence <= active.Plan.SignalSequence ||
            item.AvailableAtUtc < active.Plan.ActiveAtUtc) return;
        // Exit returns true when it acted or is waiting for size. In that case no entry is tried
        // on the same event.
        if (active.Quantity > 0m && Exit(item, active)) return;
        if (active.EntryRemaining > 0m) Enter(item, active);
    }

    private void Enter(ReplayEvent item, ActiveBracket state) {
        SimulatedBracketPlan plan = state.Plan;
        QuoteTick quote = item.Quote;
        // Portfolio limits are checked again at fill time. Missing FX only delays the entry, while
        // any other breach cancels the remainder and drops the bracket if nothing had filled.
        FutureTrendDecisionReason capacity = AdmissionFailure(PortfolioRisk);
        if (capacity == FutureTrendDecisionReason.FxUnavailable) {
            Status = "Entry waiting for complete recorded FX/account valuation."; return;
        }
        if (capacity != FutureTrendDecisionReason.Submitted) {
            CancelEntry(item, state, SimulatedOrderAction.Cancelled,
                "Shared FX/stop risk blocked entry: " + capacity + ".");
            if (state.Quantity == 0m) _active.Remove(state.Plan.InstrumentKey);
            return;
        }
        decimal protectedEntry = plan.Direction > 0 ? quote.Ask : quote.Bid;
        // The limit must be marketable: a long needs ask ≤ limit and a short needs bid ≥ limit.
        if ((protectedEntry - plan.EntryLimit) * plan.Direction > 0m) return;
        decimal available = _liquidity.Limit(item, plan.Direction > 0, state.EntryRemaining);
        if (available <= 0m) {
            Status = "Entry waiting for unconsumed displayed liquidity."; return;
        }
        // Slippage moves the fill against the position but never past the limit. Example: long
        // limit 100, ask 99.5, tick 0.25, slippage 4 gives 100.5, capped to 100.
        decimal adverseFill = protectedEntry + plan.Direction * plan.Tick * _config.SlippageTicks;
        decimal fill = plan.Direction > 0 ? Math.Min(plan.EntryLimit, adverseFill) : Math.Max(plan.EntryLimit, adverseFill);
        if (fill <= 0m) return;
        SimulatedLiquidityConsumption liquidity = _liquidity.Consume(item, plan.Direction > 0, available);
        if (state.Quantity == 0m) state.EntryTime = item.AvailableAtUtc;
        // Volume-weighted average over partial fills. Example: 1 at 100 then 2 at 101 gives (100 +
        // 202) / 3 ≈ 100.67.
        state.AverageEntry = (state.AverageEntry * state.Quantity + fill * available) / (state.Quantity + available);
        state.Quantity += available; state.EntryRemaining -= available;
        decimal fee = available * _config.FeePerUnit; state.EntryFees += fee;
        // Stock fills move cash by their notional value. Futures book no cash at entry, only the
        // fee.
        _ledger.Book(plan.Currency, plan.SecurityType == "STK" ? -plan.Direction * fill * available * plan.Multiplier : 0m, 0m, fee);
        _fills.Add(new SimulatedFill(item.Sequence, item.AvailableAtUtc, plan.InstrumentKey,
            plan.Direction > 0 ? "BUY" : "SELL", available, fill, fee, "Limit entry") {
            Liquidity = liquidity, BracketId = plan.Id, Strategy = plan.Strategy, Currency = plan.Currency,
            FeeInAccountAtEvent = FeeInAccount(fee, plan.Currency, out FxConversionEvidence? feeConversion),
            FeeConversion = feeConversion });
        Record(item, state, "Entry", state.EntryRemaining == 0m ? SimulatedOrderAction.Filled : SimulatedOrderAction.PartiallyFilled,
            available, state.EntryRemaining, fill, "Marketable limit; displayed opposite size.");
        // Stop and target are recorded as activated again at each fill, with the new total filled
        // quantity.
        Record(item, state, "Stop", SimulatedOrderAction.Activated, state.Quantity, state.Quantity, state.Stop, "Protection covers filled quantity.");
        Record(item, state, "Target", SimulatedOrderAction.Activated, state.Quantity, state.Quantity, plan.TargetPrice, "Protection covers filled quantity.");
        Status = state.EntryRemaining == 0m ? "Position open; bracket active." : "Partial entry; filled quantity protected.";
    }

    private bool Exit(ReplayEvent item, ActiveBracket state) {
        SimulatedBracketPlan plan = state.Plan;
        QuoteTick quote = item.Quote;
        // Exit triggers and prices use the bid for a long and the ask for a short.
        decimal current = plan.Direction > 0 ? quote.Bid : quote.Ask;
        if (state.MarketExit is null && plan.TrailingDistance > 0m) {
            // The trail is rounded away from the price so the distance is at least
            // TrailingDistance. Example: long, distance 10, bid 5015.1, tick 0.25: 5005.1 floors
            // to 5005, which replaces a stop at 4990.
            decimal trail = current - plan.Direction * plan.TrailingDistance;
            trail = plan.Direction > 0 ? decimal.Floor(trail / plan.Tick) * plan.Tick
                : decimal.Ceiling(trail / plan.Tick) * plan.Tick;
            if ((trail - state.Stop) * plan.Direction > 0m) {
                state.Stop = trail;
                Record(item, state, "Stop", SimulatedOrderAction.Adjusted, state.Quantity, state.Quantity, state.Stop, "Trailing stop only tightens.");
            }
        }
        // A touch of the stop starts a market exit that stays in force until the position is
        // closed. It is checked before the target, so the stop wins if both are reached.
        if (state.MarketExit is null && (current - state.Stop) * plan.Direction <= 0m) TriggerMarketExit(item, state, "Stop");
        bool target = state.MarketExit is null &&
            (current - plan.TargetPrice) * plan.Direction >= 0m;
        // Returning false when nothing triggered lets OnEvent try the entry on this quote.
        if (state.MarketExit is null && !target) return false;
        // Exit size comes from the opposite side of the book: a long sells into bids and a short
        // buys from asks.
        decimal available = _liquidity.Limit(item, plan.Direction < 0, state.Quantity);
        if (available <= 0m) {
            Status = (state.MarketExit ?? "Target") + " waiting for unconsumed displayed liquidity.";
            return true;
        }
        // Exits slip against the position. A target fill is never worse than its limit. Example:
        // long target 5020, bid 5020, slippage 2 ticks of 0.25 gives 5019.5, lifted to 5020.
        decimal applied = current - plan.Direction * plan.Tick * _config.SlippageTicks;
        if (target)
            applied = plan.Direction > 0 ? Math.Max(plan.TargetPrice, applied) : Math.Min(plan.TargetPrice, applied);
        if (applied <= 0m) return true;
        SimulatedLiquidityConsumption liquidity = _liquidity.Consume(item, plan.Direction < 0, available);
        CancelEntry(item, state, SimulatedOrderAction.Cancelled, "Exit began; cancel unfilled entry remainder.");
        string reason = state.MarketExit ?? "Target";
        // Entry fees are released in proportion to the quantity closed. Example: fees 6 on 3
        // units, closing 1 releases 2.
        decimal closedEntryFees = state.EntryFees * available / state.Quantity;
        decimal exitFee = available * _config.FeePerUnit;
        decimal gross = (applied - state.AverageEntry) * plan.Direction * available * plan.Multiplier;
        // Stocks book sale proceeds as cash. Futures book the gross P&L as cash. Both record gross
        // as realized.
        _ledger.Book(plan.Currency, plan.SecurityType == "STK" ? plan.Direction * applied * available * plan.Multiplier : gross, gross, exitFee);
        _fills.Add(new SimulatedFill(item.Sequence, item.AvailableAtUtc, plan.InstrumentKey, plan.Direction > 0 ? "SELL" : "BUY",
            available, applied, exitFee, reason) {
            Liquidity = liquidity, BracketId = plan.Id, Strategy = plan.Strategy, Currency = plan.Currency,
            FeeInAccountAtEvent = FeeInAccount(exitFee, plan.Currency, out FxConversionEvidence? exitFeeConversion),
            FeeConversion = exitFeeConversion });
        // Trade net in the instrument currency. The account-currency figure is null when no rate
        // is available at exit.
        decimal tradeFx = gross - closedEntryFees - exitFee;
        decimal? net = _rates.TryConvert(tradeFx, plan.Currency, _config.AccountCurrency, _now,
            out decimal accountNet, out FxConversionEvidence? tradeConversion) ? accountNet : null;
        _trades.Add(new SimulatedClosedTrade(plan.InstrumentKey, state.EntryTime, item.AvailableAtUtc,
            available * plan.Direction, state.AverageEntry, applied, gross, closedEntryFees + exitFee, tradeFx) {
            BracketId = plan.Id, Strategy = plan.Strategy, Currency = plan.Currency,
            NetInAccountAtExit = net, NetConversion = tradeConversion });
        state.Quantity -= available; state.EntryFees -= closedEntryFees;
        Record(item, state, reason, state.Quantity == 0m ? SimulatedOrderAction.Filled : SimulatedOrderAction.PartiallyFilled,
            available, state.Quantity, applied, target ? "Target remains a limit through partial fills." : "Market exit remains triggered through partial fills.");
        // A target fill shrinks or cancels the paired stop, so the protection never exceeds the
        // position and cannot reverse it.
        if (target) Record(item, state, "Stop", state.Quantity == 0m ? SimulatedOrderAction.Cancelled : SimulatedOrderAction.QuantityReduced,
            0m, state.Quantity, null, "OCA protection reconciliation; never reverse the position.");
        Status = state.Quantity == 0m ? "Position closed." : "Partial exit; remainder protected.";
        if (state.Quantity == 0m) {
            _active.Remove(state.Plan.InstrumentKey);
            // Clearing the market exit only matters for the detached state, since the bracket is
            // already out of the active map.
            state.MarketExit = null;
        }
        return true;
    }

    /// <summary>
    /// Fixes the exit reason on the state. The fill itself waits for an executable quote and
    /// available size in Exit.
    /// </summary>
    private void TriggerMarketExit(ReplayEvent item, ActiveBracket state, string reason) {
        state.MarketExit = reason;
        CancelEntry(item, state, SimulatedOrderAction.Cancelled, "Market exit triggered.");
        Record(item, state, reason, SimulatedOrderAction.Triggered, state.Quantity, state.Quantity,
            reason == "Stop" ? state.Stop : null, "Awaiting executable quote/size; no fill is inferred from the clock.");
        Record(item, state, "Target", SimulatedOrderAction.Cancelled, 0m, 0m, null, "Market exit supersedes the target.");
        // Session liquidation replaces the stop. A stop-triggered exit has already recorded its
        // stop leg as triggered.
        if (reason != "Stop") Record(item, state, "Stop", SimulatedOrderAction.Cancelled, 0m, 0m, null, "Session liquidation supersedes the stop.");
        Status = reason + " pending.";
    }

    private void CancelEntry(ReplayEvent item, ActiveBracket state, SimulatedOrderAction action, string reason) {
        // Does nothing when no entry remains, so repeated cancellations produce no duplicate
        // events.
        if (state.EntryRemaining <= 0m) return;
        Record(item, state, "Entry", action, state.EntryRemaining, 0m, state.Plan.EntryLimit, reason);
        state.EntryRemaining = 0m; Status = reason;
    }

    /// <summary>
    /// Each event is stamped with the sequence and time of the replay item that caused it.
    /// </summary>
    private void Record(ReplayEvent item, ActiveBracket state, string leg,
        SimulatedOrderAction action, decimal quantity, decimal remaining, decimal? price, string reason) =>
        _events.Add(new SimulatedOrderEvent(item.Sequence, item.AvailableAtUtc, state.Plan.Id,
            leg, action, quantity, remaining, price, reason));

    /// <summary>
    /// The fee is converted as a negative cost and negated back. It is null when no rate is
    /// available at the current instant.
    /// </summary>
    private decimal? FeeInAccount(decimal fee, string currency, out FxConversionEvidence? conversion) =>
        _rates.TryConvert(-fee, currency, _config.AccountCurrency, _now, out decimal converted,
            out conversion) ? -converted : null;

    private DateTimeOffset SessionDeadline(DateTimeOffset now, BacktestEntrySchedule? schedule) {
        DateTime local = TimeZoneInfo.ConvertTime(now, _zone).DateTime;
        DateOnly date = DateOnly.FromDateTime(local);
        TimeOnly start = schedule?.Start ?? _config.TradingStart;
        TimeOnly end = schedule?.End ?? _config.TradingEnd;
        TimeOnly liquidation = schedule?.Liquidation ?? _config.LiquidationTime;
        // In a session crossing midnight, a signal after the start whose liquidation time lies
        // before the start liquidates the next day. Example: start 18:00, liquidation 15:55,
        // signal 20:00 Monday gives Tuesday 15:55.
        if (start > end && TimeOnly.FromDateTime(local) >= start && liquidation < start)
            date = date.AddDays(1);
        var target = date.ToDateTime(liquidation, DateTimeKind.Unspecified);
        while (_zone.IsInvalidTime(target)) target = target.AddMinutes(1);
        // For an ambiguous local time the smallest offset is chosen, which gives the later of the
        // two UTC instants.
        TimeSpan offset = _zone.IsAmbiguousTime(target)
            ? _zone.GetAmbiguousTimeOffsets(target).Min() : _zone.GetUtcOffset(target);
        return new DateTimeOffset(target, offset).ToUniversalTime();
    }

    /// <summary>
    /// A quote is executable when it is non-context, live or has no feed state, not halted, fresh
    /// with sizes under QuoteFreshness.Book, and has a positive, uncrossed bid and ask.
    /// </summary>
    internal static bool ExecutableQuote(ReplayEvent item, TimeSpan maxAge) =>
        !item.IsContext && item.Kind == ReplayEventKind.Quote &&
        item.Quote is { } quote && quote.FeedState is null or InstrumentFeedStateKind.Live &&
        quote.HaltState == TradingHaltState.NotHalted &&
        QuoteFreshness.Book(quote, item.AvailableAtUtc, maxAge, requireSizes: true) &&
        quote.Bid > 0m && quote.Ask >= quote.Bid;

    /// <summary>
    /// A stock with a blank multiplier counts as 1. Any other multiplier must parse under the
    /// invariant culture and be positive.
    /// </summary>
    private static bool TryMultiplier(ResolvedInstrument instrument, out decimal value) {
        if (instrument.SecurityType == "STK" && string.IsNullOrWhiteSpace(instrument.Multiplier)) {
            value = 1m;
            return true;
        }
        return decimal.TryParse(instrument.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture, out value)
            && value > 0m;
    }

    /// <summary>
    /// Mutable per-bracket state. Quantity is the unsigned filled amount, EntryFees holds fees not
    /// yet released to closed trades, Stop starts at the plan's stop and only tightens, and
    /// MarketExit holds the pending market-exit reason.
    /// </summary>
    private sealed class ActiveBracket(SimulatedBracketPlan plan) {
        public SimulatedBracketPlan Plan { get; } = plan;
        public decimal EntryRemaining = plan.Quantity;
        public decimal Quantity;
        public decimal AverageEntry;
        public decimal EntryFees;
        public decimal Stop = plan.StopPrice;
        public DateTimeOffset EntryTime;
        public string? MarketExit;
    }
}
