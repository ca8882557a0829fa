/*
 * Builds a market scan snapshot from per-instrument runtime states. Build filters the non-system
 * instruments by market, classification and search text, and collects the reasons each one fails
 * the scan thresholds. It then sorts the rows and rolls stock rows up into industry and activity
 * averages, plus up/down/unchanged breadth counts. AnalyzeDaily supplies each row's daily view:
 * the previous close as reference, a range gap between the last completed session and today, and
 * one row per recent session plus a current-session row. Throughout, every quote, bar and session
 * value counts only if it was observed no later than nowUtc and on the same market date as nowUtc
 * in the instrument's own time zone.
 */
namespace TALRIVO.Application.Services;

using TALRIVO.Domain;

public sealed class MarketAnalysisService
{
    /// <summary>
    /// Cancellation is checked once up front and again for each instrument, so a cancelled scan
    /// throws instead of returning partial rows.
    /// </summary>
    public MarketAnalysisSnapshot Build(IReadOnlyList<InstrumentRuntimeState> states, DateTimeOffset nowUtc, MarketScanOptions? options = null, CancellationToken token = default)
    {
        token.ThrowIfCancellationRequested();
        options ??= new();
        if (options.MaximumQuoteAge <= TimeSpan.Zero ||
            options.MaximumSpreadPercent < 0m ||
            options.MinimumVolumePerMinute < 0m) throw new ArgumentException("Invalid scan thresholds.", nameof(options));
        // The lookup holds every state, system instruments included, so they can serve as
        // benchmarks. ToDictionary throws if two states share a StableKey under case-insensitive
        // comparison.
        var benchmarks = states.ToDictionary(state => state.Instrument.StableKey, StringComparer.OrdinalIgnoreCase);
        var rows = new List<MarketScanRow>();
        foreach (var state in states.Where(state => !state.IsSystemInstrument))
        {
            token.ThrowIfCancellationRequested();
            var market = MarketOf(state.Instrument);
            // The "All" sentinel is matched case-sensitively, while a real market name is matched
            // case-insensitively against the MarketOf label, for example "USD stocks".
            if (options.Market != "All" && !market.Equals(options.Market, StringComparison.OrdinalIgnoreCase)) continue;
            var classification = state.Preferences.Classification ?? new MarketClassification
            {
                Industry = state.Instrument.Industry,
                Activity = state.Instrument.Category,
                Subactivity = state.Instrument.Subcategory
            };
            // A blank classification normalizes to "Unclassified", so filtering on that text
            // selects unclassified instruments. The comparison is case-sensitive.
            if (options.Industry.Length > 0 && NormalizeGroup(classification.Industry) != options.Industry) continue;
            if (options.Activity.Length > 0 && NormalizeGroup(classification.Activity) != options.Activity) continue;
            if (!string.IsNullOrWhiteSpace(options.Search))
            {
                var text = $"{state.Instrument.DisplaySymbol} {state.Instrument.LongName} {classification.Industry} {classification.Activity}";
                if (!text.Contains(options.Search.Trim(), StringComparison.OrdinalIgnoreCase)) continue;
            }
            // A quote stamped after nowUtc is treated as absent, so replays cannot see future
            // data.
            var quote = state.Quote is { } candidate && candidate.TimestampUtc <= nowUtc ? candidate : null;
            var feedState = quote?.FeedState ?? state.QuoteStatus.State;
            var fresh = IsFresh(state, nowUtc, options.MaximumQuoteAge);
            var reasons = new List<string>();
            if (!fresh) reasons.Add(quote is null ? "No quote" : $"Quote unavailable, stale or {feedState}");
            if (quote is null || quote.HaltState != TradingHaltState.NotHalted) reasons.Add("Halt status unknown or halted");
            // The spread is a percent of the bid. For example, a bid of 100 and an ask of 100.5
            // give (0.5 / 100) × 100 = 0.5%. A crossed book, a non-positive bid or a book rejected
            // by QuoteFreshness.Book yields null.
            var spread = quote is { Bid: > 0m } && quote.Ask >= quote.Bid && QuoteFreshness.Book(quote, nowUtc, options.MaximumQuoteAge, requireSizes: false)
                ? (quote.Ask - quote.Bid) / quote.Bid * 100m
                : (decimal?)null;
            if (spread is null) reasons.Add("No valid bid/ask");
            else if (spread > options.MaximumSpreadPercent) reasons.Add("Spread exceeds threshold");
            // A bar counts when it is at least 5 seconds old and no more than one minute old. At
            // 10:00:00, a bar at 09:59:58 is skipped, while one at exactly 09:59:00 is included.
            // Bars with negative volume are dropped.
            var recent = state.Bars.Where(bar => bar.TimestampUtc.AddSeconds(5) <= nowUtc && bar.TimestampUtc >= nowUtc.AddMinutes(-1) && bar.Volume >= 0).ToArray();
            var volume = recent.Length == 0 ? (decimal?)null : recent.Sum(bar => (decimal)bar.Volume);
            // A minimum of zero turns this check off, even when no bars were observed.
            if (options.MinimumVolumePerMinute > 0m && (volume is null || volume < options.MinimumVolumePerMinute)) reasons.Add("Insufficient observed volume in last minute");
            // Relative strength is reported only when the main trend is built on Base100 and both
            // the source and benchmark Base100 series exist. Otherwise it stays null.
            var relative = state.Indicators.MainTrendUsesBase100 && state.Indicators.SourceBase100 is not null && state.Indicators.BenchmarkBase100 is not null
                ? state.Indicators.MainTrend
                : null;
            if (relative is null) reasons.Add("Relative strength unavailable");
            else if (options.ShortCandidates ? relative >= 0m : relative <= 0m) reasons.Add("Relative strength opposes selected direction");
            // Only stocks are checked. Availability counts as confirmed when ShortableShares is
            // positive, or when ShortableShares is null and Shortable is above 2.5. A null or
            // non-positive share count otherwise adds the reason.
            if (options.ShortCandidates && state.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase) &&
                quote?.ShortableShares is not > 0 &&
                !(quote?.ShortableShares is null &&
                quote?.Shortable is > 2.5m))
                reasons.Add("Short availability unconfirmed");
            benchmarks.TryGetValue(state.Indicators.BenchmarkInstrumentKey ?? string.Empty, out var benchmark);
            // Benchmark staleness only matters when a relative value exists. Otherwise "Relative
            // strength unavailable" already covers the row.
            if (relative is not null && (benchmark is null || !IsFresh(benchmark, nowUtc, options.MaximumQuoteAge))) reasons.Add("Benchmark quote unavailable or stale");
            benchmarks.TryGetValue(state.Preferences.DailyBenchmarkInstrumentKey ?? string.Empty, out var dailyBenchmark);
            // This uses the default five completed sessions, measured against the per-instrument
            // daily benchmark rather than the trend benchmark.
            var daily = AnalyzeDaily(state, nowUtc, dailyBenchmark, token: token);
            // The last price is used only when its trade time falls on today's market date. A last
            // price carried over from a prior session does not count as current.
            var current = quote is { Last: > 0m } && QuoteFreshness.LastAt(quote) is { } lastAt && lastAt <= nowUtc && MarketDate(state.Instrument, lastAt) == MarketDate(state.Instrument, nowUtc)
                ? quote.Last
                : (decimal?)null;
            var currentOpen = quote is null
                ? null
                : CurrentSessionValue(state.Instrument, nowUtc, quote.Open, QuoteFreshness.OpenAt(quote));
            // Both percent changes are null when the current price is missing. A row is eligible
            // only when no reasons were collected.
            rows.Add(new MarketScanRow(state, market, classification,
                Percent(current, daily.PreviousClose), Percent(current, currentOpen), relative, spread, volume, fresh, reasons.Count == 0, reasons, daily));
        }
        IEnumerable<MarketScanRow> ordered;
        // Sort keys are exact, case-sensitive strings. Any unrecognized key falls back to sorting
        // by change percent.
        if (options.SortBy == "Symbol")
            ordered = options.Descending
                ? rows.OrderByDescending(row => row.Symbol, StringComparer.OrdinalIgnoreCase)
                : rows.OrderBy(row => row.Symbol, StringComparer.OrdinalIgnoreCase);
        else
        {
            Func<MarketScanRow, decimal?> value = options.SortBy switch
            {
                "Relative strength" => row => row.RelativeStrength,
                "Spread" => row => row.SpreadPercent,
                "Volume/min" => row => row.VolumePerMinute,
                _ => row => row.ChangePercent
            };
            // Rows without a value for the sort key always go last in symbol order, whatever the
            // direction. Ties among valued rows are also broken by symbol.
            var available = rows.Where(row => value(row) is not null);
            var unavailable = rows.Where(row => value(row) is null);
            ordered = (options.Descending ? available.OrderByDescending(value) : available.OrderBy(value))
                .ThenBy(row => row.Symbol, StringComparer.OrdinalIgnoreCase)
                .Concat(unavailable.OrderBy(row => row.Symbol, StringComparer.OrdinalIgnoreCase));
        }
        // Sector and activity aggregates use the filtered rows of stock instruments only, not the
        // sorted sequence.
        var equities = rows.Where(row => row.State.Instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)).ToArray();
        // A sector with no known change has a null average, which descending order places after
        // all numeric averages.
        var sectors = equities.GroupBy(row => NormalizeGroup(row.Classification.Industry))
            .Select(group => Sector(group.Key, "", group))
            .OrderByDescending(item => item.ChangePercent)
            .ThenBy(item => item.Industry)
            .ToArray();
        var activities = equities.GroupBy(row => (Industry: NormalizeGroup(row.Classification.Industry), Activity: NormalizeGroup(row.Classification.Activity)))
            .Select(group => Sector(group.Key.Industry, group.Key.Activity, group))
            .OrderByDescending(item => item.ChangePercent)
            .ThenBy(item => item.Activity)
            .ToArray();
        // Breadth counts every filtered row, stocks and non-stocks alike.
        return new MarketAnalysisSnapshot(nowUtc, ordered.ToArray(), Breadth(rows), sectors, activities);
    }

    /// <summary>
    /// The range-gap part of AnalyzeDaily with the ranges it compared: the last completed
    /// session's low/high against today's session low/high.
    /// </summary>
    public static LegacyGapReadout ReadLegacyGap(InstrumentRuntimeState state, DateTimeOffset nowUtc)
    {
        // A single session is enough here, since only the range-gap fields and the last completed
        // bar are read back.
        var daily = AnalyzeDaily(state, nowUtc, sessions: 1);
        // This repeats the history lookup AnalyzeDaily used, so that bar's low and high are the
        // ones the gap was measured against.
        var previous = DailyHistory(state, daily.MarketDate, nowUtc).LastOrDefault();
        // The same quote rule as AnalyzeDaily applies: not stamped after nowUtc, and stamped on
        // the analysed market date.
        var quote = state.Quote is { } candidate && candidate.TimestampUtc <= nowUtc && MarketDate(state.Instrument, candidate.TimestampUtc) == daily.MarketDate ? candidate : null;
        return new LegacyGapReadout(
            daily.RangeGap,
            daily.RangeGapRemainingPoints,
            daily.PreviousSessionDate,
            previous?.Low,
            previous?.High,
            quote is null ? null : CurrentSessionValue(state.Instrument, nowUtc, quote.SessionLow, QuoteFreshness.SessionLowAt(quote)),
            quote is null ? null : CurrentSessionValue(state.Instrument, nowUtc, quote.SessionHigh, QuoteFreshness.SessionHighAt(quote)));
    }

    public static InstrumentDailyAnalysis AnalyzeDaily(InstrumentRuntimeState state, DateTimeOffset nowUtc, InstrumentRuntimeState? benchmark = null, int sessions = 5, CancellationToken token = default, MarketBase100Readout? base100 = null)
    {
        token.ThrowIfCancellationRequested();
        // Sessions must be between 1 and 260 inclusive.
        if (sessions is < 1 or > 260) throw new ArgumentOutOfRangeException(nameof(sessions));
        var currentDate = MarketDate(state.Instrument, nowUtc);
        var history = DailyHistory(state, currentDate, nowUtc);
        var lastCompleted = history.LastOrDefault();
        var quote = state.Quote is { } candidate && candidate.TimestampUtc <= nowUtc && MarketDate(state.Instrument, candidate.TimestampUtc) == currentDate ? candidate : null;
        // The reference is the quote's previous close when it is positive, otherwise the close of
        // the last completed daily bar.
        var reference = quote?.PreviousClose is > 0m ? quote.PreviousClose : lastCompleted?.Close;
        var open = quote is null ? null : CurrentSessionValue(state.Instrument, nowUtc, quote.Open, QuoteFreshness.OpenAt(quote));
        var high = quote is null ? null : CurrentSessionValue(state.Instrument, nowUtc, quote.SessionHigh, QuoteFreshness.SessionHighAt(quote));
        var low = quote is null ? null : CurrentSessionValue(state.Instrument, nowUtc, quote.SessionLow, QuoteFreshness.SessionLowAt(quote));
        // Unlike the percent, this gap is in price points. An open of 101 against a reference of
        // 100 gives 1, with a percent of 1%.
        var currentRange = open is > 0m && reference is > 0m ? open - reference : null;
        var rangeState = RangeGapState.Unknown;
        decimal? nonDailyGap = null;
        // A gap is read only when the last completed bar has positive, self-consistent OHLC values
        // (open and close inside low..high) and today's session low and high are both known.
        if (lastCompleted is not null &&
            lastCompleted.Open > 0m && lastCompleted.High > 0m && lastCompleted.Low > 0m && lastCompleted.Close > 0m &&
            lastCompleted.High >= lastCompleted.Low && lastCompleted.Open >= lastCompleted.Low && lastCompleted.Open <= lastCompleted.High && lastCompleted.Close >= lastCompleted.Low && lastCompleted.Close <= lastCompleted.High &&
            low is > 0m && high is > 0m)
        {
            // If today's high is below today's low, the state stays Unknown and the gap stays
            // null.
            if (high >= low)
            {
                // If the previous high is 50 and today's low is 52, the result is Bullish with 2
                // points. Any overlap between the two ranges counts as Filled with 0 points.
                if (low > lastCompleted.High)
                {
                    rangeState = RangeGapState.Bullish;
                    nonDailyGap = low - lastCompleted.High;
                }
                else if (high < lastCompleted.Low)
                {
                    rangeState = RangeGapState.Bearish;
                    nonDailyGap = lastCompleted.Low - high;
                }
                else
                {
                    rangeState = RangeGapState.Filled;
                    nonDailyGap = 0m;
                }
            }
        }
        var rows = DailyRows(state, benchmark, nowUtc, history, sessions, base100);
        return new InstrumentDailyAnalysis(currentDate, lastCompleted?.Date, reference, currentRange, Percent(open, reference),
            rangeState, nonDailyGap, rows)
        { OpeningGap = OpeningGapAnalyzer.Analyze(state, nowUtc, token) };
    }

    /// <summary>
    /// Converts the time to the instrument's time zone, falling back to UTC when the resolver
    /// returns null. For example, 03:00 UTC falls on the previous calendar date in a zone five
    /// hours behind UTC.
    /// </summary>
    public static DateOnly MarketDate(ResolvedInstrument instrument, DateTimeOffset time)
        => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(time, MarketSessionResolver.ResolveTimeZone(instrument.TimeZoneId) ?? TimeZoneInfo.Utc).Date);

    /// <summary>
    /// A quote is fresh when the instrument is subscribed and not stale, the last price is positive
    /// and passes QuoteFreshness.Last for the age, and the feed state is Live. The quote's feed
    /// state takes precedence over the status state.
    /// </summary>
    private static bool IsFresh(InstrumentRuntimeState state, DateTimeOffset now, TimeSpan maximumAge) =>
        state.IsSubscribed && !state.IsStale && state.Quote is { Last: > 0m } q && QuoteFreshness.Last(q, now, maximumAge) &&
        (q.FeedState ?? state.QuoteStatus.State) == InstrumentFeedStateKind.Live;

    /// <summary>
    /// A value of 105 against a reference of 100 gives (105 / 100 − 1) × 100 = 5. The result is
    /// null when either input is missing or the reference is not positive.
    /// </summary>
    private static decimal? Percent(decimal? value, decimal? reference) => value is null || reference is null or <= 0m ? null : (value.Value / reference.Value - 1m) * 100m;

    private static string MarketOf(ResolvedInstrument instrument) => instrument.SecurityType switch
    {
        _ when instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase) => "Futures",
        _ when instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase) => instrument.Currency.ToUpperInvariant() + " stocks",
        _ => "Other"
    };

    private static string NormalizeGroup(string? value) => string.IsNullOrWhiteSpace(value) ? "Unclassified" : value.Trim();

    /// <summary>
    /// Returns the total count, the count with a known change, the up, down and unchanged counts
    /// among those, and the count with no change.
    /// </summary>
    private static MarketBreadth Breadth(IEnumerable<MarketScanRow> source)
    {
        var all = source.ToArray();
        var known = all.Where(row => row.ChangePercent is not null).ToArray();
        return new(all.Length, known.Length, known.Count(row => row.ChangePercent > 0m), known.Count(row => row.ChangePercent < 0m),
            known.Count(row => row.ChangePercent == 0m), all.Length - known.Length);
    }

    /// <summary>
    /// The average covers only rows with a known change. Breadth still counts every row in the
    /// group.
    /// </summary>
    private static SectorAnalysis Sector(string industry, string activity, IEnumerable<MarketScanRow> source)
    {
        var rows = source.ToArray();
        var changeValues = rows.Where(row => row.ChangePercent is not null).Select(row => row.ChangePercent!.Value).ToArray();
        return new(industry, activity, changeValues.Length == 0 ? null : changeValues.Average(), Breadth(rows));
    }

    /// <summary>
    /// Keeps bars dated before the end date, not stamped after now, and belonging to this
    /// instrument. When several bars share a date, the one latest in source order wins. The result
    /// is in ascending date order.
    /// </summary>
    private static DailyBarSnapshot[] DailyHistory(InstrumentRuntimeState state, DateOnly end, DateTimeOffset now) =>
        state.DailyBars.Where(bar => bar.Date < end && bar.TimestampUtc <= now && bar.InstrumentKey.Equals(state.Instrument.StableKey, StringComparison.OrdinalIgnoreCase))
            .GroupBy(bar => bar.Date).Select(group => group.Last()).OrderBy(bar => bar.Date).ToArray();

    /// <summary>
    /// Returns the quote only if its last price is positive and both the quote and its last-trade
    /// time are no later than now, with the trade on today's market date.
    /// </summary>
    private static QuoteTick? CurrentDailyQuote(InstrumentRuntimeState state, DateTimeOffset now) =>
        state.Quote is { Last: > 0m, TimestampUtc: var quoteTime } quote && quoteTime <= now && QuoteFreshness.LastAt(quote) is { } lastAt && lastAt <= now && MarketDate(state.Instrument, lastAt) == MarketDate(state.Instrument, now) ? quote : null;

    /// <summary>
    /// A session value is accepted only if it is positive and was observed no later than now on
    /// today's market date. This keeps yesterday's open, high or low out of today's figures.
    /// </summary>
    private static decimal? CurrentSessionValue(ResolvedInstrument instrument, DateTimeOffset now, decimal? value, DateTimeOffset? observedAt) =>
        value is > 0m && observedAt is { } time && time <= now && MarketDate(instrument, time) == MarketDate(instrument, now) ? value : null;

    private static IReadOnlyList<DailyAnalysisRow> DailyRows(InstrumentRuntimeState state, InstrumentRuntimeState? benchmark, DateTimeOffset now, DailyBarSnapshot[] history, int sessions, MarketBase100Readout? base100)
    {
        var currentDate = MarketDate(state.Instrument, now);
        var benchmarkEnd = benchmark is null ? null : (DateOnly?)MarketDate(benchmark.Instrument, now);
        var benchmarkHistory = benchmark is null ? Array.Empty<DailyBarSnapshot>() : DailyHistory(benchmark, benchmarkEnd!.Value, now);
        var rows = new List<DailyAnalysisRow>();
        // Takes the last N completed bars. The first bar in that window still uses the bar just
        // before it as its reference, so its change is computed whenever an earlier bar exists.
        for (var index = Math.Max(0, history.Length - sessions); index < history.Length; index++)
        {
            var bar = history[index];
            var previous = index > 0 ? history[index - 1] : null;
            // Uses the latest benchmark bar on or before this bar's date. BuildDailyRow then
            // reports DateMismatch if the dates differ.
            var benchmarkBar = benchmarkHistory.LastOrDefault(item => item.Date <= bar.Date);
            var benchmarkPrevious = benchmarkBar is null ? null : benchmarkHistory.LastOrDefault(item => item.Date < benchmarkBar.Date);
            rows.Add(BuildDailyRow(bar.Date, bar.Open, bar.High, bar.Low, bar.Close, bar.Volume, previous, false, null,
                benchmark?.Instrument.StableKey, benchmarkBar?.Date, benchmarkBar?.Close, benchmarkPrevious, null)
                with { Trend = MarketBase100Readout.Historical(bar.Open, bar.Close) });
        }
        var quote = CurrentDailyQuote(state, now);
        var current = state.Quote is { } candidate && QuoteFreshness.HasMarketObservation(candidate) && candidate.TimestampUtc <= now && MarketDate(state.Instrument, candidate.TimestampUtc) == currentDate ? candidate : null;
        var open = current is null ? (decimal?)null : CurrentSessionValue(state.Instrument, now, current.Open, QuoteFreshness.OpenAt(current));
        var high = current is null ? (decimal?)null : CurrentSessionValue(state.Instrument, now, current.SessionHigh, QuoteFreshness.SessionHighAt(current));
        var low = current is null ? (decimal?)null : CurrentSessionValue(state.Instrument, now, current.SessionLow, QuoteFreshness.SessionLowAt(current));
        var observedAt = current is null ? null : QuoteFreshness.VolumeAt(current);
        var volume = current?.Volume is >= 0L && observedAt is { } volumeTime && volumeTime <= now && MarketDate(state.Instrument, volumeTime) == currentDate ? current.Volume : (long?)null;
        var benchmarkCurrent = benchmark is null ? null : CurrentDailyQuote(benchmark, now);
        // The current row uses a fixed 30-second freshness window. A stale instrument outranks a
        // stale benchmark, and null means inputs are fresh enough for BuildDailyRow to decide the
        // status.
        var currentUnavailable = IsFresh(state, now, TimeSpan.FromSeconds(30)) && quote is not null
            ? (benchmark is null || (IsFresh(benchmark, now, TimeSpan.FromSeconds(30)) && benchmarkCurrent is not null) ? null : (DailyRelativeStatus?)DailyRelativeStatus.StaleBenchmarkInput)
            : DailyRelativeStatus.StaleRealtimeInput;
        // The current row is compared against the last completed bar, so the result holds up to
        // sessions + 1 rows.
        rows.Add(BuildDailyRow(currentDate, open, high, low, quote?.Last, volume, history.LastOrDefault(), true, quote is null ? null : QuoteFreshness.LastAt(quote),
            benchmark?.Instrument.StableKey, benchmarkEnd, benchmarkCurrent?.Last, benchmarkHistory.LastOrDefault(), benchmarkCurrent is null ? null : QuoteFreshness.LastAt(benchmarkCurrent), currentUnavailable)
            with { Trend = base100?.CurrentTrend ?? new DailyTrendReading { Kind = DailyTrendKind.AllNotApplicable, Status = DailyTrendStatus.Unavailable, Description = "Current Trend requires the captured intraday benchmark and its common-minute Base100 observations." } });
        return rows;
    }

    private static DailyAnalysisRow BuildDailyRow(DateOnly date, decimal? open, decimal? high, decimal? low, decimal? close, long? volume,
        DailyBarSnapshot? previous, bool current, DateTimeOffset? observed, string? benchmarkKey, DateOnly? benchmarkDate,
        decimal? benchmarkClose, DailyBarSnapshot? benchmarkPrevious, DateTimeOffset? benchmarkObserved, DailyRelativeStatus? unavailable = null)
    {
        // The security change is computed even when the comparison status later blocks the
        // relative value.
        var security = close is > 0m ? Percent(close, previous?.Close) : null;
        var index = benchmarkClose is > 0m ? Percent(benchmarkClose, benchmarkPrevious?.Close) : null;
        // Checks run in a fixed order: no benchmark, then any status passed in, then a
        // non-positive close, then a date mismatch, invalid benchmark or reference closes, and
        // mismatched reference dates. Only Calculated yields a relative value, for example a 2%
        // security change minus a 1.5% benchmark change gives 0.5.
        var status = benchmarkKey is null ? DailyRelativeStatus.NotAssigned :
            unavailable ?? (close is > 0m ? benchmarkDate != date ? DailyRelativeStatus.DateMismatch :
            benchmarkClose is not > 0m ? DailyRelativeStatus.InvalidBenchmark : previous is not { Close: > 0m } ? DailyRelativeStatus.InvalidReference :
            benchmarkPrevious is not { Close: > 0m } ? DailyRelativeStatus.InvalidBenchmarkReference :
            previous.Date != benchmarkPrevious.Date ? DailyRelativeStatus.ReferenceCalendarMismatch :
            DailyRelativeStatus.Calculated : DailyRelativeStatus.InvalidPrice);
        return new(date, open, high, low, close is > 0m ? close : null, volume, security, status == DailyRelativeStatus.Calculated ? security - index : null, current)
        {
            ReferenceDate = previous?.Date,
            ReferenceClose = previous is { Close: > 0m } ? previous.Close : null,
            PriceObservedAtUtc = observed,
            Comparison = new()
            {
                Status = status,
                BenchmarkKey = benchmarkKey,
                BenchmarkDate = benchmarkDate,
                BenchmarkReferenceDate = benchmarkPrevious?.Date,
                BenchmarkReferenceClose = benchmarkPrevious is { Close: > 0m } ? benchmarkPrevious.Close : null,
                BenchmarkClose = benchmarkClose is > 0m ? benchmarkClose : null,
                BenchmarkChangePercent = index,
                BenchmarkPriceObservedAtUtc = benchmarkObserved
            }
        };
    }
}

/// <summary>A range gap with the previous session's and today's ranges it was read from.</summary>
public sealed record LegacyGapReadout(
    RangeGapState State,
    decimal? RemainingPoints,
    DateOnly? ReferenceDate,
    decimal? PreviousLow,
    decimal? PreviousHigh,
    decimal? SessionLow,
    decimal? SessionHigh);
