/*
 * Turns a stream of replayed events into auto-trade decisions. OnEvent is called once per event
 * with the current instrument states. It keeps benchmark relations and contract identity from
 * instrument definitions, and passes every event to the recorded liquidity and trend trackers. It
 * also tracks each instrument's daily high and low of its relative-strength delta. For live quote
 * events it builds one candidate per stock row and asks the selection to evaluate them. Reset
 * clears the relation, contract, tracker, extreme, day and dedup state between runs; the selection
 * and enabled set are left as built.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class AutoTradeReplaySignals(BacktestConfiguration config)
{
    private readonly BacktestConfiguration _config = config;
    private readonly AutoTradeSelection _selection = new(config.AutoTrade, config.TradingTimeZoneId);
    private readonly AutoTradeRecordedLiquidity _liquidity = new(
        config.TradingTimeZoneId);
    private readonly AutoTradeRecordedTrends _trends = new(
        config.TradingTimeZoneId);
    private readonly HashSet<string> _enabled = new(
        config.AutoTrade.EnabledInstrumentKeys,
        StringComparer.OrdinalIgnoreCase);
    private readonly TimeZoneInfo _zone =
        TimeZoneInfo.FindSystemTimeZoneById(config.TradingTimeZoneId);
    /// <summary>
    /// Per-instrument daily high/low of the trend delta, keyed by stable key; it is cleared
    /// whenever the trading day changes.
    /// </summary>
    private readonly Dictionary<string, Extreme> _extremes = new(
        StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps a source instrument key to its benchmark key; each definition that carries a benchmark
    /// list replaces the whole map.
    /// </summary>
    private readonly Dictionary<string, string> _benchmarks = new(
        StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Last contract seen for each instrument key, compared with each new definition to detect a
    /// changed contract.
    /// </summary>
    private readonly Dictionary<string, ResolvedInstrument> _contracts = new(
        StringComparer.OrdinalIgnoreCase);
    private DateOnly? _day;
    /// <summary>
    /// Last source trend point that produced an evaluation, so an unchanged point is not evaluated
    /// twice.
    /// </summary>
    private (DateTimeOffset Time, decimal Value, string Anchor)? _lastMarketPoint;

    public void Reset()
    {
        _benchmarks.Clear();
        _contracts.Clear();
        _trends.Reset();
        _liquidity.Reset();
        _extremes.Clear();
        _lastMarketPoint = null;
        _day = null;
    }

    /// <summary>
    /// Returns null for context events, for non-quote events, and for quotes with no new source
    /// point.
    /// </summary>
    public AutoTradeDecision? OnEvent(
        ReplayEvent item,
        IReadOnlyList<InstrumentRuntimeState> states,
        AutoTradeGate gate,
        Func<string, bool> occupied)
    {
        // A null StrategyEnabled in the configuration counts as enabled; only an explicit false
        // turns the gate off.
        gate = gate with
        {
            StrategyEnabled = gate.StrategyEnabled
                && _config.AutoTrade.StrategyEnabled != false,
        };
        if (item.Kind == ReplayEventKind.Instrument
            && item.Definition is { } definition)
        {
            // Any key whose benchmark was added, removed or changed loses its extremes, because
            // its recorded high/low was measured against the old benchmark.
            if (definition.Benchmarks is { } requested)
            {
                var next = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var relation in requested)
                {
                    // If a key appears more than once, the last relation wins.
                    next[relation.SourceInstrumentKey] = relation.BenchmarkInstrumentKey;
                }
                // Example: before {A→X} and next {A→Y, B→X}: A changed and B was added, so both
                // lose their extremes.
                foreach (var key in _benchmarks.Keys.Union(next.Keys, StringComparer.OrdinalIgnoreCase))
                {
                    _benchmarks.TryGetValue(key, out var before);
                    next.TryGetValue(key, out var after);
                    if (!string.Equals(before, after, StringComparison.OrdinalIgnoreCase))
                    {
                        _extremes.Remove(key);
                        if (key.Equals(_config.SourceKey, StringComparison.OrdinalIgnoreCase))
                        {
                            _lastMarketPoint = null;
                        }
                    }
                }
                _benchmarks.Clear();
                foreach (var pair in next)
                {
                    _benchmarks[pair.Key] = pair.Value;
                }
            }

            var instrument = definition.Instrument;
            // Because && binds tighter than ||, the reset runs when the instrument is marked not
            // present, or when an earlier contract for this key differs in any identity field. The
            // first definition for a key never triggers it.
            if (definition.RuntimeStatus?.IsPresent == false
                || _contracts.TryGetValue(item.InstrumentKey, out var previous)
                && (previous.ConId != instrument.ConId
                    || previous.SecurityType != instrument.SecurityType
                    || previous.Currency != instrument.Currency
                    || previous.Symbol != instrument.Symbol
                    || previous.LastTradeDateOrContractMonth
                    != instrument.LastTradeDateOrContractMonth))
            {
                // Instruments benchmarked against this one also lose their extremes, since their
                // delta depended on it.
                foreach (var pair in _benchmarks.Where(pair => pair.Value.Equals(
                    item.InstrumentKey,
                    StringComparison.OrdinalIgnoreCase)))
                {
                    _extremes.Remove(pair.Key);
                }
                _liquidity.Remove(item.InstrumentKey);
                _trends.Remove(item.InstrumentKey);
                _extremes.Remove(item.InstrumentKey);
                if (item.InstrumentKey.Equals(_config.SourceKey, StringComparison.OrdinalIgnoreCase)
                    || item.InstrumentKey.Equals(_config.BenchmarkKey, StringComparison.OrdinalIgnoreCase))
                {
                    _lastMarketPoint = null;
                }
            }
            // Recorded even when the instrument is not present, so the next definition is compared
            // with this one.
            _contracts[item.InstrumentKey] = instrument;
        }
        // The trackers see every event, context ones included, before the extremes are updated, so
        // Trend below reads post-event snapshots.
        _liquidity.OnEvent(item);
        _trends.OnEvent(item);

        // The day is taken in the trading time zone. Crossing its midnight clears the extremes and
        // the dedup point.
        var worldTime = TimeZoneInfo.ConvertTime(item.AvailableAtUtc, _zone);
        var day = DateOnly.FromDateTime(worldTime.DateTime);
        if (_day != day)
        {
            _extremes.Clear();
            _lastMarketPoint = null;
            _day = day;
        }

        foreach (var state in states)
        {
            if (Trend(state, item.AvailableAtUtc) is not { } trend)
            {
                continue;
            }
            // A new anchor id starts a fresh extreme, discarding the high/low gathered under the
            // old anchor.
            if (!_extremes.TryGetValue(state.Instrument.StableKey, out var extreme)
                || extreme.Anchor != trend.AnchorId)
            {
                extreme = _extremes[state.Instrument.StableKey] = new()
                {
                    Anchor = trend.AnchorId,
                };
            }
            // Only a point that differs in time or delta from the last one is applied.
            if (extreme.LastPoint is not (var lastTime, var lastValue)
                || lastTime != trend.TimestampUtc
                || lastValue != trend.Delta)
            {
                extreme.LastPoint = (trend.TimestampUtc, trend.Delta);
                if (!extreme.HighInitialized || trend.Delta > extreme.High)
                {
                    // The first value only initializes High and leaves HighAt unset. Later higher
                    // values stamp HighAt, but only on non-context events. Example: deltas 0.5
                    // then 0.8 give High 0.8, with HighAt set to the second event's time.
                    if (extreme.HighInitialized && !item.IsContext)
                    {
                        extreme.HighAt = item.AvailableAtUtc;
                    }
                    extreme.High = trend.Delta;
                    extreme.HighInitialized = true;
                }
                if (!extreme.LowInitialized || trend.Delta < extreme.Low)
                {
                    if (extreme.LowInitialized && !item.IsContext)
                    {
                        extreme.LowAt = item.AvailableAtUtc;
                    }
                    extreme.Low = trend.Delta;
                    extreme.LowInitialized = true;
                }
            }
        }

        if (item.IsContext || item.Kind != ReplayEventKind.Quote)
        {
            return null;
        }

        var source = states.FirstOrDefault(state => state.Instrument.StableKey
            .Equals(_config.SourceKey, StringComparison.OrdinalIgnoreCase));
        var benchmark = states.FirstOrDefault(state => state.Instrument.StableKey
            .Equals(_config.BenchmarkKey, StringComparison.OrdinalIgnoreCase));
        var point = source is null
            ? null
            : Trend(source, item.AvailableAtUtc);
        // With no source point, evaluation still goes on for a source-key event (compared with ==)
        // whose bar timestamp has second 55.
        if (point is null
            && !(item.InstrumentKey == _config.SourceKey
                && item.Bar?.TimestampUtc.Second == 55))
        {
            return null;
        }
        if (point is not null)
        {
            // The dedup key includes the anchor, so the same time and delta under a new anchor is
            // evaluated again.
            var key = (point.TimestampUtc, point.Delta, point.AnchorId);
            if (_lastMarketPoint == key)
            {
                return null;
            }
            _lastMarketPoint = key;
        }

        var rows = new MarketAnalysisService().Build(
            states,
            item.AvailableAtUtc,
            new()
            {
                MaximumQuoteAge = _config.MaxQuoteAge,
            }).Rows;
        IReadOnlyList<AutoTradeGroupRank> groups = AutoTradeGroupRanking.Build(rows);
        // Candidates are built only for rows whose security type is STK.
        var candidates = rows
            .Where(row => row.State.Instrument.SecurityType == "STK")
            .Select(row =>
            {
                var state = row.State;
                var quote = state.Quote;
                var pair = Trend(state, item.AvailableAtUtc);
                // Looks up the state of the instrument this stock is mapped to. If that state is
                // missing or not fresh, the stock's delta is dropped.
                var sourceTrend = states.FirstOrDefault(other => other.Instrument
                    .StableKey.Equals(_benchmarks.GetValueOrDefault(state.Instrument.StableKey), StringComparison.OrdinalIgnoreCase));
                if (sourceTrend is null || !Fresh(sourceTrend, item.AvailableAtUtc))
                {
                    pair = null;
                }
                _extremes.TryGetValue(state.Instrument.StableKey, out var bar);
                // GroupFor(false) matches the group with an empty activity (industry level) and
                // GroupFor(true) matches the row's activity; no match gives None.
                AutoTradeGroupDirection GroupFor(bool activity) => groups.FirstOrDefault(group =>
                    group.Currency.Equals(state.Instrument.Currency, StringComparison.OrdinalIgnoreCase)
                    && group.Industry == row.Classification.Industry.Trim()
                    && group.Activity == (activity ? row.Classification.Activity.Trim() : ""))?.Direction
                    ?? AutoTradeGroupDirection.None;
                // A high or low stamp is active if it is not in the future and is younger than
                // ExtremeLifetime. Example: with a 5-minute lifetime and HighAt 10:00, it is
                // active at 10:04 but not at 10:05.
                bool Active(DateTimeOffset? time) => time is { } value
                    && value <= item.AvailableAtUtc
                    && item.AvailableAtUtc - value < _config.AutoTrade.ExtremeLifetime;
                // When there is no quote, last, bid and ask are passed as 0.
                return new AutoTradeCandidateInput(
                    state.Instrument,
                    _enabled.Contains(state.Instrument.StableKey),
                    Fresh(state, item.AvailableAtUtc),
                    quote?.HaltState == TradingHaltState.NotHalted,
                    occupied(state.Instrument.StableKey),
                    quote?.Last ?? 0,
                    quote?.Bid ?? 0,
                    quote?.Ask ?? 0,
                    pair?.Delta,
                    Active(bar?.HighAt),
                    Active(bar?.LowAt),
                    quote?.Shortable,
                    quote?.ShortableShares,
                    _liquidity.Snapshot(
                        state.Instrument.StableKey,
                        item.AvailableAtUtc,
                        _config.AutoTrade.MaximumTrendAge),
                    GroupFor(false),
                    GroupFor(true));
            })
            .ToArray();
        // The future inputs are passed only for a EUR future source against a USD future
        // benchmark. The source must be mapped to the configured benchmark, and both legs must be
        // fresh and not halted; otherwise delta, last and open go in as null.
        var futureReady = source?.Instrument.SecurityType == "FUT"
            && source.Instrument.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase)
            && benchmark?.Instrument.SecurityType == "FUT"
            && benchmark.Instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase)
            && string.Equals(
                _benchmarks.GetValueOrDefault(source.Instrument.StableKey),
                _config.BenchmarkKey,
                StringComparison.OrdinalIgnoreCase)
            && Fresh(source, item.AvailableAtUtc)
            && Fresh(benchmark, item.AvailableAtUtc)
            && source.Quote?.HaltState == TradingHaltState.NotHalted
            && benchmark.Quote?.HaltState == TradingHaltState.NotHalted;
        return _selection.Evaluate(
            item.Sequence,
            item.AvailableAtUtc,
            futureReady ? point?.Delta : null,
            futureReady ? source!.Quote!.Last : null,
            futureReady ? source.Quote!.Open : null,
            candidates,
            gate) with { Groups = groups };
    }

    /// <summary>
    /// Fresh requires the instrument to be subscribed and not stale, live bars, a last price above
    /// 0, and a live quote feed (the quote's own state, else the status). Both last and book must
    /// be within MaxQuoteAge.
    /// </summary>
    private bool Fresh(InstrumentRuntimeState state, DateTimeOffset now)
    {
        return state.IsSubscribed && !state.IsStale
            && state.BarsStatus.State == InstrumentFeedStateKind.Live
            && state.Quote is { Last: > 0 } quote
            && (quote.FeedState
                ?? state.QuoteStatus.State) == InstrumentFeedStateKind.Live
            && QuoteFreshness.Last(quote, now, _config.MaxQuoteAge)
            && QuoteFreshness.Book(quote, now, _config.MaxQuoteAge);
    }

    /// <summary>
    /// EUR stocks are measured against the source key and everything else against the benchmark
    /// key. A null is returned unless the relation map agrees; for example, a EUR stock mapped to
    /// the benchmark key gives null.
    /// </summary>
    private RelativeStrengthPoint? Trend(InstrumentRuntimeState state, DateTimeOffset now)
    {
        var benchmark = state.Instrument.SecurityType == "STK"
            && state.Instrument.Currency.Equals("EUR", StringComparison.OrdinalIgnoreCase)
            ? _config.SourceKey
            : _config.BenchmarkKey;
        if (!string.Equals(
            _benchmarks.GetValueOrDefault(state.Instrument.StableKey),
            benchmark,
            StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        return _trends.Snapshot(
            state.Instrument,
            benchmark,
            now,
            _config.AutoTrade.MaximumTrendAge);
    }

    /// <summary>
    /// The flags mark whether High and Low hold real values, because decimal's default 0 could
    /// otherwise pass for a real high or low. LastPoint drives the skip in OnEvent.
    /// </summary>
    private sealed class Extreme
    {
        public decimal High;
        public decimal Low;
        public bool HighInitialized;
        public bool LowInitialized;
        public DateTimeOffset? HighAt;
        public DateTimeOffset? LowAt;
        public (DateTimeOffset Time, decimal Value)? LastPoint;
        public string Anchor = "";
    }
}
