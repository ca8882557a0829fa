/*
 * Builds a dashboard snapshot from instrument runtime states by turning each visible indicator, in
 * row-then-column order, into a metric. A metric is one of three things: a percentage of
 * instruments with fresh quotes, one source-versus-benchmark Base100 delta or velocity, or the
 * strongest or weakest stock in a basket against a benchmark. Raw bars are folded per instrument
 * and trading date into one-minute bars by MinutesCache, and relative-strength series are cached
 * per (source, benchmark, anchor). Both caches persist between Build calls, and entries not
 * touched during a call are evicted at its end.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Joins current runtime state with configured relative-strength indicators. It does not own the feed;
/// minute bars and computed series are cached between polls while their inputs stay unchanged.
/// </summary>
public sealed class MarketDashboardService
{
    /// <summary>
    /// Paris local time decides both the trading date and the one-minute buckets that bars fall
    /// into.
    /// </summary>
    private static readonly TimeZoneInfo Zone = WorkspaceTimeZone.Resolve("Europe/Paris");
    /// <summary>
    /// Upper bound on quote age in Fresh.
    /// </summary>
    private static readonly TimeSpan MaxQuoteAge = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Upper bound on how far the last common minute may lag the displayed time.
    /// </summary>
    private static readonly TimeSpan MaxBarAge = TimeSpan.FromSeconds(90);

    private readonly Base100RelativeStrengthCalculator _calculator = new();
    private readonly Dictionary<string, MinutesCache> _minutes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Tuple keys compare the strings ordinally and case-sensitively, unlike the minute cache.
    /// </summary>
    private readonly Dictionary<(string Source, string Benchmark, string Anchor), SeriesCache> _series = [];
    /// <summary>
    /// Starts at DateTimeOffset's default, so the first Build never clears the caches.
    /// </summary>
    private DateTimeOffset _lastPosition;

    public MarketDashboardSnapshot Build(
        DashboardLayoutDocument layout,
        IReadOnlyList<InstrumentRuntimeState> states,
        DateTimeOffset positionUtc,
        CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        var now = positionUtc.ToUniversalTime();
        // Moving the position backwards clears both caches, since cached minutes may hold bars
        // that lie in the future at the earlier time.
        if (now < _lastPosition) { _minutes.Clear(); _series.Clear(); }
        _lastPosition = now;
        // For example, 23:30 UTC on a summer day is 01:30 the next day in Paris, so the date
        // advances.
        var date = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, Zone).DateTime);
        // ToDictionary throws on two states whose stable keys differ only by case or are equal.
        var byKey = states.ToDictionary(state => state.Instrument.StableKey, StringComparer.OrdinalIgnoreCase);
        // These sets record which cache entries this call touched, which drives the eviction after
        // the metrics are built.
        var usedMinutes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var usedSeries = new HashSet<(string Source, string Benchmark, string Anchor)>();

        // ToArray forces every metric to run before eviction, so the used-key sets are complete
        // when the caches are pruned.
        var metrics = layout.Indicators.Where(definition => definition.IsVisible)
            .OrderBy(definition => definition.Row).ThenBy(definition => definition.Column)
            .Select(definition =>
            {
                token.ThrowIfCancellationRequested();
                return Metric(definition);
            }).ToArray();
        // Keys are copied with ToArray because removing while enumerating the dictionary's keys
        // would throw.
        foreach (var key in _minutes.Keys.Where(key => !usedMinutes.Contains(key)).ToArray()) _minutes.Remove(key);
        foreach (var key in _series.Keys.Where(key => !usedSeries.Contains(key)).ToArray()) _series.Remove(key);
        return new MarketDashboardSnapshot(now, metrics);

        MarketDashboardMetric Metric(DashboardIndicatorDefinition definition)
        {
            // This kind needs no benchmark and is handled before validation; for example, 3 fresh
            // out of 4 tradable instruments gives 75.
            if (definition.MetricKind == DashboardIndicatorMetricKind.StockFceLiquidityPressurePercent)
            {
                var tradable = states.Where(state => !state.IsSystemInstrument).ToArray();
                var readyStocks = tradable.Count(state => Fresh(state, now));
                // With no tradable instruments the percentage is null and the status is
                // NoCandidates, which avoids dividing by zero.
                var status = tradable.Length == 0 ? MarketDashboardStatus.NoCandidates : MarketDashboardStatus.Ready;
                return new MarketDashboardMetric(definition, status,
                    $"{readyStocks}/{tradable.Length} visible instruments have a live last price no older than {MaxQuoteAge.TotalSeconds:0} s; unknown, delayed, stale and future prices are excluded.",
                    "", "", "", tradable.Length == 0 ? null : 100m * readyStocks / tradable.Length, null, null, now, readyStocks, tradable.Length);
            }
            // Rejects numeric values cast into the enum that match no named member.
            if (!Enum.IsDefined(definition.MetricKind))
                return Unavailable(definition, MarketDashboardStatus.InvalidConfiguration, "Unknown metric.");
            // Only an explicit anchor is validated here; a blank one is defaulted per source in
            // Anchor.
            if (!string.IsNullOrWhiteSpace(definition.AnchorId)
                && !(definition.AnchorId.Trim().ToLowerInvariant() is "fce-ym-0800" or "sbf-fce-0900" or "usd-ym-1530"))
                return Unavailable(definition, MarketDashboardStatus.InvalidConfiguration, "Unknown Base100 anchor.");

            // issue comes back as MissingInstrument, or AmbiguousInstrument when an alias matches
            // several futures.
            var benchmark = Resolve(definition.BenchmarkInstrumentKey, out var issue);
            if (benchmark is null)
                return Unavailable(definition, issue, $"Benchmark '{definition.BenchmarkInstrumentKey}' is missing or ambiguous. Select an exact contract key when several expiries are present.");

            if (definition.MetricKind is DashboardIndicatorMetricKind.StrongestRelativeStrength
                or DashboardIndicatorMetricKind.WeakestRelativeStrength)
            {
                var anchorId = definition.AnchorId.Trim().ToLowerInvariant();
                // The basket holds non-system stocks other than the benchmark: USD stocks only for
                // usd-ym-1530, non-USD stocks only for sbf-fce-0900, and every stock for other
                // anchors.
                var candidateStates = states.Where(state => !state.IsSystemInstrument
                    && state.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
                    && state.Instrument.StableKey != benchmark.Instrument.StableKey
                    && (anchorId == "usd-ym-1530"
                        ? state.Instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase)
                        : anchorId != "sbf-fce-0900" || !state.Instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase)))
                    .ToArray();
                var stockMetrics = candidateStates.Select(state => PairMetric(definition, state, benchmark)).ToArray();
                var eligible = stockMetrics.Where(item => item.Status == MarketDashboardStatus.Ready).ToArray();
                // Ties on value fall back to ordinal source key so the same inputs always pick the
                // same stock.
                var ranked = definition.MetricKind == DashboardIndicatorMetricKind.StrongestRelativeStrength
                    ? eligible.OrderByDescending(item => item.Value).ThenBy(item => item.SourceKey, StringComparer.Ordinal).FirstOrDefault()
                    : eligible.OrderBy(item => item.Value).ThenBy(item => item.SourceKey, StringComparer.Ordinal).FirstOrDefault();
                // Summarises failures by status, e.g. "2 StaleData, 1 MissingAnchor".
                var nonReady = string.Join(", ", stockMetrics.Where(item => item.Status != MarketDashboardStatus.Ready)
                    .GroupBy(item => item.Status).Select(group => $"{group.Count()} {group.Key}"));
                var basket = anchorId == "sbf-fce-0900" ? "non-USD stocks" : anchorId == "usd-ym-1530" ? "USD stocks" : "stocks";
                // The with-expression stamps the basket counts and combined detail onto either the
                // winning pair metric or the NoCandidates fallback.
                return (ranked ?? Unavailable(definition, MarketDashboardStatus.NoCandidates, "No comparable observations.")) with
                {
                    EligibleCount = eligible.Length,
                    CandidateCount = candidateStates.Length,
                    Detail = $"{eligible.Length}/{candidateStates.Length} {basket} eligible. {ranked?.Detail} {nonReady}".Trim()
                };
            }

            var source = Resolve(definition.SourceInstrumentKey, out issue);
            return source is null
                ? Unavailable(definition, issue, $"Source '{definition.SourceInstrumentKey}' is missing or ambiguous. Select an exact contract key.")
                : PairMetric(definition, source, benchmark);
        }

        MarketDashboardMetric PairMetric(DashboardIndicatorDefinition definition, InstrumentRuntimeState source, InstrumentRuntimeState benchmark)
        {
            token.ThrowIfCancellationRequested();
            // The anchor is resolved before any check so Failed can report its id.
            var anchor = Anchor(definition.AnchorId, source.Instrument);
            if (source.Instrument.StableKey == benchmark.Instrument.StableKey)
                return Failed(MarketDashboardStatus.InvalidConfiguration, "Source and benchmark are the same contract.");
            if (anchor is null)
                return Failed(MarketDashboardStatus.InvalidConfiguration, "Unknown Base100 anchor.");
            // Freshness is checked before Minutes, so a stale pair never marks its instruments'
            // minute caches as used and they may be evicted this call.
            if (!Fresh(source, now) || !Fresh(benchmark, now))
                return Failed(MarketDashboardStatus.StaleData, $"Both instruments require live last prices no older than {MaxQuoteAge.TotalSeconds:0} s at the displayed time.");

            var sourceBars = Minutes(source);
            var benchmarkBars = Minutes(benchmark);
            var key = (source.Instrument.StableKey, benchmark.Instrument.StableKey, anchor.Id);
            // Marked used whether the series is reused or recomputed.
            usedSeries.Add(key);
            // Minutes returns the same list instance until a completed minute changes, so
            // reference comparison is enough to detect new inputs.
            if (!_series.TryGetValue(key, out var cached) || cached.Date != date || !ReferenceEquals(cached.Source, sourceBars) || !ReferenceEquals(cached.Benchmark, benchmarkBars))
            {
                // Revalidation uses the same immutable UTC bar references that were just selected, so the hot str
                // path allocates no container while the source/benchmark cache remains valid.
                cached = new SeriesCache(date, sourceBars, benchmarkBars,
                    _calculator.ComputeRelativeStrengthFromMinuteBars(sourceBars, benchmarkBars, anchor, date));
                _series[key] = cached;
            }
            var series = cached.Series;
            if (!series.IsReady) return Failed(MarketDashboardStatus.MissingAnchor, series.MissingDataMessage);
            if (series.Points.Count == 0) return Failed(MarketDashboardStatus.NoAlignedBars, "No common completed minute after the anchor.");

            var point = series.Points[^1];
            // For example, now 10:05:00 and last common minute 10:03:20 is 100 s apart, over 90 s,
            // so StaleData.
            if (now - point.TimestampUtc > MaxBarAge)
                return Failed(MarketDashboardStatus.StaleData, $"Last common minute {point.TimestampUtc:HH:mm:ss} UTC is older than {MaxBarAge.TotalSeconds:0} s.");

            decimal? value = point.Delta;
            if (definition.MetricKind == DashboardIndicatorMetricKind.RelativeStrengthVelocity)
            {
                if (series.Points.Count < 2)
                    return Failed(MarketDashboardStatus.InsufficientHistory, "Velocity requires two common minutes.");
                var previous = series.Points[^2];
                // Divides by fractional elapsed minutes; deltas 1.2 and 0.6 two minutes apart give
                // (1.2 - 0.6) / 2 = 0.3 per minute.
                value = (point.Delta - previous.Delta) / ((decimal)(point.TimestampUtc - previous.TimestampUtc).Ticks / TimeSpan.TicksPerMinute);
            }
            // A pair metric counts itself as one eligible candidate out of one.
            return new MarketDashboardMetric(definition, MarketDashboardStatus.Ready,
                $"{source.Instrument.DisplaySymbol} vs {benchmark.Instrument.DisplaySymbol} · {date:yyyy-MM-dd} · {anchor.LocalTime:HH:mm} Europe/Paris · {series.Points.Count} common minutes. " +
                (definition.MetricKind == DashboardIndicatorMetricKind.RelativeStrengthVelocity
                    ? "Change in delta per elapsed minute between the last two common observations."
                    : "Native-price Base100 difference; no FX or total-return adjustment."),
                source.Instrument.StableKey, benchmark.Instrument.StableKey, anchor.Id, value, series.LowDelta, series.HighDelta,
                point.TimestampUtc, 1, 1);

            // Keeps both keys for display, and falls back to the definition's raw anchor text when
            // no anchor resolved.
            MarketDashboardMetric Failed(MarketDashboardStatus status, string detail)
                => new(definition, status, detail, source.Instrument.StableKey, benchmark.Instrument.StableKey,
                    anchor?.Id ?? definition.AnchorId, null, null, null, null, 0, 0);
        }

        // Returns the cached minute list when the date and bar list reference match and no
        // earlier-skipped future bar has come due; otherwise it diffs the new bars into the cache.
        IReadOnlyList<Base100OneMinuteBar> Minutes(InstrumentRuntimeState state)
        {
            var key = state.Instrument.StableKey;
            usedMinutes.Add(key);
            // NextFutureUtc is the earliest bar timestamp still ahead of the position; once now
            // reaches it, Update must run so that bar is included.
            if (_minutes.TryGetValue(key, out var cached) && cached.Date == date && ReferenceEquals(cached.Bars, state.Bars) && (cached.NextFutureUtc is null || now < cached.NextFutureUtc)) return cached.Minutes;
            // A new date starts an empty cache, because its UTC window and buckets are fixed at
            // construction.
            if (cached is null || cached.Date != date) _minutes[key] = cached = new MinutesCache(date);
            cached.Update(state.Bars, key, now, _calculator);
            return cached.Minutes;
        }

        // An exact stable key wins; otherwise only the FUT:CAC40 and FUT:YM aliases are tried,
        // matching futures by symbol or trading class, and exactly one match is required.
        InstrumentRuntimeState? Resolve(string keyText, out MarketDashboardStatus issue)
        {
            var key = keyText.Trim().ToUpperInvariant();
            issue = MarketDashboardStatus.MissingInstrument;
            if (byKey.TryGetValue(key, out var exact)) return exact;
            if (key is not ("FUT:CAC40" or "FUT:YM")) return null;
            var matches = states.Where(state => state.Instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) && (key == "FUT:CAC40"
                ? state.Instrument.Symbol.Equals("CAC40", StringComparison.OrdinalIgnoreCase) || state.Instrument.TradingClass.Equals("FCE", StringComparison.OrdinalIgnoreCase)
                : state.Instrument.Symbol.Equals("YM", StringComparison.OrdinalIgnoreCase) || state.Instrument.TradingClass.Equals("YM", StringComparison.OrdinalIgnoreCase))).ToArray();
            // The default MissingInstrument is kept for zero matches.
            if (matches.Length > 1) issue = MarketDashboardStatus.AmbiguousInstrument;
            return matches.Length == 1 ? matches[0] : null;
        }
    }

    /// <summary>
    /// A quote counts only if the instrument is subscribed and not stale, has a positive last
    /// price, passes QuoteFreshness within MaxQuoteAge, and reports a Live feed state.
    /// </summary>
    private static bool Fresh(InstrumentRuntimeState state, DateTimeOffset now)
    {
        if (!state.IsSubscribed || state.IsStale || state.Quote is not { Last: > 0m } quote || !QuoteFreshness.Last(quote, now, MaxQuoteAge)) return false;
        // Prefer the quote's own feed state; the instrument's quote status is the fallback.
        return (quote.FeedState ?? state.QuoteStatus.State) == InstrumentFeedStateKind.Live;
    }

    /// <summary>
    /// Used where no pair exists, so keys are empty and counts zero.
    /// </summary>
    private static MarketDashboardMetric Unavailable(DashboardIndicatorDefinition definition, MarketDashboardStatus status, string detail)
        => new(definition, status, detail, "", "", "", null, null, null, null, 0, 0);

    /// <summary>
    /// A blank id defaults by source: USD stocks use usd-ym-1530, other stocks sbf-fce-0900, and
    /// non-stocks fce-ym-0800; unknown ids yield null.
    /// </summary>
    private static Base100Anchor? Anchor(string? id, ResolvedInstrument source)
    {
        id = string.IsNullOrWhiteSpace(id)
            ? source.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
                ? source.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase) ? "usd-ym-1530" : "sbf-fce-0900"
                : "fce-ym-0800"
            : id;
        return id.Trim().ToLowerInvariant() switch
        {
            "fce-ym-0800" => new() { Id = "fce-ym-0800", LocalTime = new TimeOnly(8, 0, 55), TimeZoneId = "Europe/Paris" },
            "sbf-fce-0900" => new() { Id = "sbf-fce-0900", LocalTime = new TimeOnly(9, 0, 55), TimeZoneId = "Europe/Paris" },
            "usd-ym-1530" => new() { Id = "usd-ym-1530", LocalTime = new TimeOnly(15, 30, 55), TimeZoneId = "Europe/Paris" },
            _ => null
        };
    }

    /// <summary>
    /// Holds one instrument's bars for one Paris trading date, indexed by raw timestamp and by
    /// local-minute bucket, plus the completed minute bar per bucket.
    /// </summary>
    private sealed class MinutesCache(DateOnly date)
    {
        /// <summary>
        /// The window runs from Paris midnight to the next Paris midnight in UTC, e.g. 22:00 UTC to
        /// 22:00 UTC on a summer date.
        /// </summary>
        private readonly DateTimeOffset _start = new(TimeZoneInfo.ConvertTimeToUtc(date.ToDateTime(TimeOnly.MinValue), Zone));
        private readonly DateTimeOffset _end = new(TimeZoneInfo.ConvertTimeToUtc(date.AddDays(1).ToDateTime(TimeOnly.MinValue), Zone));
        /// <summary>
        /// Each raw timestamp remembers its bucket so a removed bar can be taken out of the right
        /// bucket.
        /// </summary>
        private readonly Dictionary<DateTimeOffset, (RealtimeBarSnapshot Bar, DateTime Bucket)> _raw = [];
        private readonly Dictionary<DateTime, Dictionary<DateTimeOffset, RealtimeBarSnapshot>> _buckets = [];
        private readonly Dictionary<DateTime, Base100OneMinuteBar> _completed = [];
        private IReadOnlyList<Base100OneMinuteBar>? _minutes;
        public DateOnly Date { get; } = date;
        /// <summary>
        /// Keeps the last input list reference for the fast path in Minutes.
        /// </summary>
        public IReadOnlyList<RealtimeBarSnapshot> Bars { get; private set; } = Array.Empty<RealtimeBarSnapshot>();
        public DateTimeOffset? NextFutureUtc { get; private set; }

        // Diffing the immutable rows avoids rebuilding unchanged minutes on every dashboard poll.
        public IReadOnlyList<Base100OneMinuteBar> Minutes => _minutes ??= _completed.Values.OrderBy(bar => bar.TimestampUtc).ToArray();

        /// <summary>
        /// Three passes: add or replace bars dated at or before now, drop timestamps absent from
        /// this input, then rebuild the completed bar of each bucket that changed.
        /// </summary>
        public void Update(IReadOnlyList<RealtimeBarSnapshot> bars, string key, DateTimeOffset now, Base100RelativeStrengthCalculator calculator)
        {
            var seen = new HashSet<DateTimeOffset>();
            var changedBuckets = new HashSet<DateTime>();
            // Recomputed from scratch each call, so it ends as the minimum future timestamp seen
            // or null.
            NextFutureUtc = null;
            foreach (var bar in bars)
            {
                var at = bar.TimestampUtc;
                // Bars outside the trading date or belonging to another instrument are ignored.
                if (at < _start || at >= _end || !bar.InstrumentKey.Equals(key, StringComparison.OrdinalIgnoreCase)) continue;
                // Future bars are never stored; they only move NextFutureUtc to the earliest such
                // timestamp.
                if (at > now) NextFutureUtc = NextFutureUtc is { } next && at >= next ? next : at;
                else
                {
                    seen.Add(at);
                    // Only new or differing bars are rebucketed; a changed bar replaces its entry
                    // in the same bucket because the timestamp is unchanged.
                    if (!_raw.TryGetValue(at, out var cached) || cached.Bar != bar)
                    {
                        var local = TimeZoneInfo.ConvertTime(at, Zone).DateTime;
                        // Truncates Paris local time to the minute, e.g. 09:00:55 goes to the
                        // 09:00 bucket.
                        var bucket = new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, 0);
                        _raw[at] = (bar, bucket);
                        if (!_buckets.TryGetValue(bucket, out var series)) _buckets[bucket] = series = [];
                        series[at] = bar;
                        changedBuckets.Add(bucket);
                    }
                }
            }

            // Timestamps missing from this input, including bars that vanished from the feed, are
            // removed and their buckets marked for rebuild.
            foreach (var at in _raw.Keys.Where(timestamp => !seen.Contains(timestamp)).ToArray())
            {
                var bucket = _raw[at].Bucket;
                _raw.Remove(at); _buckets[bucket].Remove(at); changedBuckets.Add(bucket);
            }

            foreach (var bucket in changedBuckets)
            {
                var series = _buckets[bucket];
                // SingleOrDefault gives null when the bucket yields no completed minute and throws
                // if it yields more than one.
                var completed = calculator.BuildOneMinuteBars(series.Values, "Europe/Paris").SingleOrDefault();
                _completed.TryGetValue(bucket, out var old);
                // _minutes is reset only on a real change, which keeps the list reference stable
                // for SeriesCache.
                if (completed != old)
                {
                    if (completed is null) _completed.Remove(bucket);
                    else _completed[bucket] = completed;
                    _minutes = null;
                }
                // Empty buckets are dropped only after their completed bar has been cleared.
                if (series.Count == 0) _buckets.Remove(bucket);
            }
            // Assigned last so the reference fast path matches only fully processed input.
            Bars = bars;
        }
    }

    /// <summary>
    /// Stores the minute list references the series was computed from, for the identity check in
    /// PairMetric.
    /// </summary>
    private sealed record SeriesCache(
        DateOnly Date,
        IReadOnlyList<Base100OneMinuteBar> Source,
        IReadOnlyList<Base100OneMinuteBar> Benchmark,
        RelativeStrengthSeries Series);
}
