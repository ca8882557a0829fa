/*
 * Reads a stream of replay events once, groups them by instrument key into per-instrument
 * accumulators, and turns each accumulator into a coverage entry that says whether its five-second
 * bars fill the instrument's trading-session windows. Quotes, trade prints and bars are counted
 * separately for context (warm-up) and live events. Only live bars enter the gap, duplicate and
 * conflict checks, and only live trades and valid live bars widen the low/high range. Session
 * dates and windows come from MarketSessionResolver when a definition is known, either passed in
 * or carried by an event. An optional callback gets sorted running figures during the read and
 * once at the end.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class ReplayCoverageAnalyzer
{
    /// <summary>
    /// Grid step: session windows are cut into slots of this length, and an in-window bar whose
    /// offset from its window start is not a whole multiple of it counts as off-grid.
    /// </summary>
    private static readonly TimeSpan BarInterval = TimeSpan.FromSeconds(5);
    private const int ProgressInterval = 5000;

    /// <summary>
    /// Running figures of one instrument while a recording is read: its non-context trade prints
    /// and the lowest and highest price its bars and trades reached.
    /// </summary>
    public sealed record InstrumentProgress(string DisplaySymbol, long Trades, decimal? Low, decimal? High);

    /// <param name="progress">Receives every instrument's running figures every 5,000 events and
    /// once at the end.</param>
    public static async Task<ReplayCoverageReport> AnalyzeAsync(
        IAsyncEnumerable<ReplayEvent> events,
        IReadOnlyList<ReplayInstrument>? knownDefinitions = null,
        CancellationToken cancellationToken = default,
        Action<IReadOnlyList<InstrumentProgress>>? progress = null)
    {
        // Keys compare ignoring case, so "abc" and "ABC" from different events share one
        // accumulator.
        var accumulators = new Dictionary<string, InstrumentAccumulator>(StringComparer.OrdinalIgnoreCase);
        // Seeding gives instruments a definition before any event arrives; a seeded instrument
        // that never gets a counted event has no evidence and is left out of progress and the
        // report.
        if (knownDefinitions is not null)
            foreach (var definition in knownDefinitions)
            {
                var key = definition.Instrument.StableKey;
                if (!string.IsNullOrWhiteSpace(key)) Get(accumulators, key).Definition = definition;
            }

        long read = 0;
        await foreach (var item in events.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            // Also checked per item, because WithCancellation only hands the token to the source's
            // enumerator, which may ignore it.
            cancellationToken.ThrowIfCancellationRequested();
            // The callback fires before the current event is applied, so at the 5,000th event it
            // sees the first 4,999.
            if (progress is not null && ++read % ProgressInterval == 0) progress(Progress(accumulators));
            var instrumentKey = ResolveInstrumentKey(item);
            if (string.IsNullOrWhiteSpace(instrumentKey)) continue;
            // Any event with a resolvable key creates an accumulator, even one of a kind the
            // switch ignores; that accumulator stays unreported unless something countable
            // arrives.
            var accumulator = Get(accumulators, instrumentKey);
            // A definition carried by an event replaces any seeded or earlier one.
            if (item.Definition is not null) accumulator.Definition = item.Definition;
            switch (item.Kind)
            {
                case ReplayEventKind.Quote when item.Quote is not null:
                    if (item.IsContext) accumulator.ContextQuoteEvents++;
                    else accumulator.QuoteEvents++;
                    break;
                // A live trade's price is fed as both low and high into the running range; Observe
                // skips zero or negative prices.
                case ReplayEventKind.TradePrint when item.Trade is not null:
                    if (item.IsContext) accumulator.ContextTradePrints++;
                    else { accumulator.TradePrints++; accumulator.Observe(item.Trade.Price, item.Trade.Price); }
                    break;
                case ReplayEventKind.RealtimeBar when item.Bar is not null:
                    if (item.IsContext) accumulator.ContextBarEvents++;
                    else accumulator.AddBar(new BarSample(item.Bar.TimestampUtc.ToUniversalTime(), item.Bar.Open, item.Bar.High, item.Bar.Low, item.Bar.Close, item.Bar.Wap, item.Bar.Volume, item.Bar.TradeCount));
                    break;
                // Historical bars of other sizes are dropped entirely, not even counted as
                // context.
                case ReplayEventKind.HistoricalBar:
                    if (item.HistoricalBar is not null && IsFiveSecond(item.HistoricalBar.BarSize))
                    {
                        if (item.IsContext) accumulator.ContextBarEvents++;
                        else accumulator.AddBar(new BarSample(item.HistoricalBar.TimestampUtc.ToUniversalTime(), item.HistoricalBar.Open, item.HistoricalBar.High, item.HistoricalBar.Low, item.HistoricalBar.Close, item.HistoricalBar.Wap, item.HistoricalBar.Volume, item.HistoricalBar.TradeCount));
                    }
                    break;
            }
        }

        progress?.Invoke(Progress(accumulators));
        // Only accumulators with evidence are reported, sorted by display symbol ignoring case.
        var coverage = accumulators.Values
            .Where(item => item.HasEvidence)
            .Select(Finalize)
            .OrderBy(item => item.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
            .ToArray();
        // Totals are sums over the listed instruments, and MarketDates is the sorted union of
        // their dates without repeats.
        return new()
        {
            Instruments = coverage,
            MarketDates = coverage.SelectMany(item => item.MarketDates).Distinct().Order().ToArray(),
            BarEvents = coverage.Sum(item => item.BarEvents),
            ContextBarEvents = coverage.Sum(item => item.ContextBarEvents),
            UniqueBars = coverage.Sum(item => item.UniqueBars),
            DuplicateBars = coverage.Sum(item => item.DuplicateBars),
            ConflictingBars = coverage.Sum(item => item.ConflictingBars)
        };
    }

    /// <summary>
    /// The display symbol falls back to the instrument key when the definition is missing or its
    /// symbol is blank.
    /// </summary>
    private static IReadOnlyList<InstrumentProgress> Progress(Dictionary<string, InstrumentAccumulator> accumulators) =>
        accumulators.Values
            .Where(item => item.HasEvidence)
            .Select(item => new InstrumentProgress(
                string.IsNullOrWhiteSpace(item.Definition?.Instrument.DisplaySymbol) ? item.InstrumentKey : item.Definition!.Instrument.DisplaySymbol,
                item.TradePrints, item.Low, item.High))
            .OrderBy(item => item.DisplaySymbol, StringComparer.OrdinalIgnoreCase)
            .ToArray();

    private static ReplayInstrumentCoverage Finalize(InstrumentAccumulator accumulator)
    {
        var instrument = accumulator.Definition?.Instrument;
        var displaySymbol = string.IsNullOrWhiteSpace(instrument?.DisplaySymbol) ? accumulator.InstrumentKey : instrument!.DisplaySymbol;
        // The zone matters only without a definition; if the resolver returns null, UTC is used.
        var zone = MarketSessionResolver.ResolveTimeZone(instrument?.TimeZoneId ?? string.Empty) ?? TimeZoneInfo.Utc;
        // Only the last stored value per timestamp is checked; earlier duplicates survive only in
        // the duplicate and conflict counts.
        var bars = accumulator.Bars.Values.Select(bucket => bucket.Value);
        var barsByDate = bars
            .GroupBy(item => instrument is null
                ? DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(item.TimestampUtc, zone).DateTime)
                : MarketSessionResolver.ResolveTradingSessionDate(instrument, item.TimestampUtc))
            .ToDictionary(group => group.Key, group => group.OrderBy(item => item.TimestampUtc).ToArray());
        var marketDates = barsByDate.Keys.Order().ToArray();
        long expected = 0, present = 0, outside = 0, offGrid = 0, invalid = 0;
        var scheduledDay = false;
        foreach (var (marketDate, values) in barsByDate)
        {
            // Without a definition there are no windows, so every date is skipped and the entry
            // ends up Unknown unless an invalid bar or conflict makes it Incomplete.
            var windows = instrument is null
                ? Array.Empty<MarketSessionWindow>()
                : MarketSessionResolver.GetTradingSessionWindows(instrument, marketDate);
            // Dates without windows add nothing to expected and leave their bars unclassified.
            if (windows.Count == 0) continue;
            scheduledDay = true;
            // Example: one 09:30–16:00 window spans 23,400 seconds, so it expects 4,680 bars.
            expected += windows.Sum(CountExpectedBars);
            foreach (var bar in values)
            {
                // Windows are half-open: a bar stamped exactly at a window's end belongs to the
                // next window or to none.
                var window = windows.FirstOrDefault(candidate => bar.TimestampUtc >= candidate.StartUtc && bar.TimestampUtc < candidate.EndUtc);
                // Each bar lands in exactly one of outside, off-grid, invalid or present; a bar
                // three seconds past its window start is off-grid whatever its prices.
                if (window is null) outside++;
                else if ((bar.TimestampUtc - window.StartUtc).Ticks % BarInterval.Ticks != 0) offGrid++;
                else
                {
                    if (!bar.IsValid) invalid++;
                    else present++;
                }
            }
        }
        // With no scheduled date no bar went through the loop above, so validity is checked over
        // all stored bars here.
        if (!scheduledDay)
            foreach (var bar in accumulator.Bars.Values.Select(bucket => bucket.Value))
                if (!bar.IsValid) invalid++;
        // Surplus present bars cannot make missing negative; without a schedule missing stays 0.
        var missing = scheduledDay ? Math.Max(0, expected - present) : 0;
        var timestamps = accumulator.Bars.Keys.Order().ToArray();
        var cadence = ComputeCadence(timestamps);
        // Checks run in order: invalid bars or conflicting corrections give Incomplete even
        // without a schedule; otherwise no schedule gives Unknown; then outside, off-grid or
        // missing bars give Incomplete; duplicates alone give CompleteWithDuplicates.
        var status = invalid > 0 || accumulator.ConflictingBars > 0
            ? ReplayCoverageStatus.Incomplete
            : !scheduledDay ? ReplayCoverageStatus.Unknown
            : outside > 0 || offGrid > 0 ? ReplayCoverageStatus.Incomplete
            : missing > 0 ? ReplayCoverageStatus.Incomplete
            : accumulator.DuplicateBars > 0 ? ReplayCoverageStatus.CompleteWithDuplicates
            : ReplayCoverageStatus.Complete;
        // Example: 4,675 present of 4,680 expected gives "5 sec bars: 4,675/4,680; missing 5;
        // duplicates 0.", numbers formatted in the current culture.
        var detail = scheduledDay ? $"5 sec bars: {present:N0}/{expected:N0}; missing {missing:N0}; duplicates {accumulator.DuplicateBars:N0}." : $"No TradingHours schedule was available for the observed market date; {accumulator.BarEvents:N0} live bars and {accumulator.DuplicateBars:N0} duplicates were observed, so completeness is not verifiable.";
        if (outside > 0) detail += $" Outside session: {outside:N0}.";
        if (offGrid > 0) detail += $" Off-grid timestamps: {offGrid:N0}.";
        if (invalid > 0) detail += $" Invalid bars: {invalid:N0}.";
        if (accumulator.ConflictingBars > 0) detail += $" Conflicting corrections: {accumulator.ConflictingBars:N0}.";
        if (accumulator.ContextBarEvents > 0) detail += $" Warm-up bars ignored: {accumulator.ContextBarEvents:N0}.";
        return new()
        {
            InstrumentKey = accumulator.InstrumentKey,
            DisplaySymbol = displaySymbol,
            MarketDates = marketDates,
            BarEvents = accumulator.BarEvents,
            ContextBarEvents = accumulator.ContextBarEvents,
            ExpectedBars = scheduledDay ? expected : null,
            UniqueBars = accumulator.Bars.Count,
            DuplicateBars = accumulator.DuplicateBars,
            ConflictingBars = accumulator.ConflictingBars,
            MissingBars = missing,
            OutOfSessionBars = outside,
            OffGridBars = offGrid,
            InvalidBars = invalid,
            TradePrints = accumulator.TradePrints,
            ContextTradePrints = accumulator.ContextTradePrints,
            QuoteEvents = accumulator.QuoteEvents,
            ContextQuoteEvents = accumulator.ContextQuoteEvents,
            FirstBarUtc = timestamps.Length == 0 ? null : timestamps[0],
            LastBarUtc = timestamps.Length == 0 ? null : timestamps[^1],
            DominantIntervalSeconds = cadence.DominantIntervalSeconds,
            CadenceAnomalies = cadence.CadenceAnomalies,
            Status = status,
            Detail = detail
        };
    }

    /// <summary>
    /// Finds the most common positive gap between consecutive sorted timestamps and counts every
    /// gap that differs from it.
    /// </summary>
    private static (double? DominantIntervalSeconds, long CadenceAnomalies) ComputeCadence(IReadOnlyList<DateTimeOffset> timestamps)
    {
        if (timestamps.Count < 2) return (null, 0);
        var deltas = timestamps.Zip(timestamps.Skip(1))
            .Select(pair => (pair.Second - pair.First).TotalSeconds)
            .Where(seconds => seconds > 0)
            .ToArray();
        if (deltas.Length == 0) return (null, 0);
        // Ties go to the smaller gap. Example: instants at 0, 5, 10, 20 and 25 seconds give gaps
        // 5, 5, 10, 5, so the dominant gap is 5 with 1 anomaly.
        var dominant = deltas.GroupBy(value => value).OrderByDescending(group => group.Count()).ThenBy(group => group.Key).First().Key;
        return (dominant, deltas.LongCount(value => value != dominant));
    }

    /// <summary>
    /// Integer division drops a partial slot, so a 12-second window expects 2 bars; a window ending
    /// before it starts expects 0.
    /// </summary>
    private static long CountExpectedBars(MarketSessionWindow window) => Math.Max(0, (window.EndUtc - window.StartUtc).Ticks / BarInterval.Ticks);
    private static bool IsFiveSecond(string barSize)
    {
        var parts = barSize.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Needs exactly two tokens, the first "5" or "5.0" and the second starting with "sec" in
        // any case, so "5 secs" and "5 seconds" pass while "1 sec" does not.
        return parts.Length == 2 && parts[0] is "5" or "5.0" && parts[1].StartsWith("sec", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The event's own key wins unless blank; otherwise payload keys are tried in the order bar,
    /// historical bar, quote, trade, depth, moving on only past nulls, so an empty payload key ends
    /// the search and the event is skipped.
    /// </summary>
    private static string ResolveInstrumentKey(ReplayEvent item) =>
        !string.IsNullOrWhiteSpace(item.InstrumentKey) ? item.InstrumentKey!
        : item.Bar?.InstrumentKey ?? item.HistoricalBar?.InstrumentKey ?? item.Quote?.InstrumentKey ?? item.Trade?.InstrumentKey ?? item.Depth?.InstrumentKey ?? string.Empty;
    private static InstrumentAccumulator Get(Dictionary<string, InstrumentAccumulator> accumulators, string key)
    {
        if (!accumulators.TryGetValue(key, out var accumulator))
        {
            accumulator = new(key);
            accumulators[key] = accumulator;
        }
        return accumulator;
    }

    /// <summary>
    /// Only AddBar changes the bar counters and only Observe changes the price range.
    /// </summary>
    private sealed class InstrumentAccumulator(string instrumentKey)
    {
        public string InstrumentKey { get; } = instrumentKey;
        public ReplayInstrument? Definition { get; set; }
        public Dictionary<DateTimeOffset, BarBucket> Bars { get; } = [];
        public long BarEvents { get; private set; }
        public long ContextBarEvents { get; set; }
        public long DuplicateBars { get; private set; }
        public long ConflictingBars { get; private set; }
        public long QuoteEvents { get; set; }
        public long TradePrints { get; set; }
        public long ContextQuoteEvents { get; set; }
        public long ContextTradePrints { get; set; }
        public decimal? Low { get; private set; }
        public decimal? High { get; private set; }
        public void Observe(decimal low, decimal high)
        {
            if (low > 0 && (Low is null || low < Low)) Low = low;
            if (high > 0 && (High is null || high > High)) High = high;
        }
        public bool HasEvidence => BarEvents > 0 || ContextBarEvents > 0 || QuoteEvents > 0 || ContextQuoteEvents > 0 || TradePrints > 0 || ContextTradePrints > 0;
        /// <summary>
        /// Every live bar raises BarEvents, so BarEvents equals unique plus duplicate bars.
        /// </summary>
        public void AddBar(BarSample bar)
        {
            BarEvents++;
            if (bar.IsValid) Observe(bar.Low, bar.High);
            if (!Bars.TryGetValue(bar.TimestampUtc, out var existing))
            {
                Bars[bar.TimestampUtc] = new(bar);
                return;
            }
            DuplicateBars++;
            // Record equality compares every field, so a repeat differing in any price, volume or
            // count is a conflicting correction.
            if (!existing.Value.Equals(bar)) ConflictingBars++;
            // The newer sample replaces the stored one, so Finalize checks the last correction.
            Bars[bar.TimestampUtc] = existing with { Value = bar };
        }
    }

    private sealed record BarBucket(BarSample Value);
    private sealed record BarSample(DateTimeOffset TimestampUtc, decimal Open, decimal High, decimal Low, decimal Close, decimal Wap, long Volume, int TradeCount)
    {
        /// <summary>
        /// Valid means positive open, close and low, open and close within low..high, and
        /// non-negative volume and trade count; a zero-volume bar still passes.
        /// </summary>
        public bool IsValid => Open > 0 && Close > 0 && Low > 0 && High >= Low && Open >= Low && Open <= High && Close >= Low && Close <= High && Volume >= 0 && TradeCount >= 0;
    }
}
