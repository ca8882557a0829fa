/*
 * Keeps per-instrument realtime bars, derived one-minute bars, registered instruments and
 * source-to-benchmark links, and turns them into a base-100 relative-strength snapshot for a
 * source against its benchmark. Callers register instruments with EnsureInstrument, set links with
 * SetBenchmarks and feed bars through ApplyRealtimeBar or ApplyRealtimeBars; Compute then reads
 * the cached minute bars and hands them to the calculator with a fixed daily anchor chosen by
 * instrument type. When bars or an anchor are missing, Compute returns a Missing snapshot and may
 * queue a backfill request for the anchor's market date. All state lives in unsynchronized
 * dictionaries that compare keys case-insensitively.
 */
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Application.Coordinators;

public sealed class RelativeStrengthCoordinator
{
    /// <summary>
    /// Per-instrument cap on stored bars; once it is exceeded, the oldest bars are dropped first.
    /// </summary>
    private const int MaxRealtimeBarsPerInstrument = 12000;

    /// <summary>
    /// Time zone used for every anchor and for grouping bars into minutes.
    /// </summary>
    private const string LegacyTimeZoneId = "Europe/Paris";

    private readonly Base100RelativeStrengthCalculator _calculator;
    /// <summary>
    /// Clock used to pick the market date and to decide whether a backfill window has closed; it is
    /// injectable so time can be fixed.
    /// </summary>
    private readonly Func<DateTimeOffset> _utcNow;
    /// <summary>
    /// Keyed by StableKey exactly as given; Compute only finds a benchmark here if it was
    /// registered through EnsureInstrument.
    /// </summary>
    private readonly Dictionary<string, ResolvedInstrument> _instruments = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, BenchmarkRelation> _benchmarks = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, List<RealtimeBarSnapshot>> _bars = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Cache of one-minute bars built from _bars; it is refreshed only on a :55-second bar, a batch
    /// apply, or a cache miss in GetMinuteBars.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<Base100OneMinuteBar>> _minuteBars = new(StringComparer.OrdinalIgnoreCase);

    public RelativeStrengthCoordinator(
        Base100RelativeStrengthCalculator? calculator = null,
        Base100AnchorBackfillQueue? anchorBackfillQueue = null,
        Func<DateTimeOffset>? utcNow = null)
    {
        // Every dependency is optional, so the coordinator can be built with no arguments.
        _calculator = calculator ?? new Base100RelativeStrengthCalculator();
        AnchorBackfillQueue = anchorBackfillQueue ?? new Base100AnchorBackfillQueue(null);
        _utcNow = utcNow ?? (() => DateTimeOffset.UtcNow);
    }

    public Base100AnchorBackfillQueue AnchorBackfillQueue { get; }

    public void EnsureInstrument(ResolvedInstrument instrument)
    {
        _instruments[instrument.StableKey] = instrument;
    }

    public void RemoveMissing(IEnumerable<string> keys)
    {
        // Wanted keys are trimmed and upper-cased; together with the case-insensitive set, " es "
        // and "ES" count as the same key.
        var desired = new HashSet<string>(keys.Select(key => key.Trim().ToUpperInvariant()), StringComparer.OrdinalIgnoreCase);
        // ToArray takes a copy of the keys, so removing entries inside the loop doesn't change the
        // collection being enumerated.
        foreach (var key in _instruments.Keys.Where(key => !desired.Contains(key)).ToArray())
        {
            _instruments.Remove(key);
            _bars.Remove(key);
            _minuteBars.Remove(key);
        }

        // Benchmark links are pruned by their source key only; a kept source whose benchmark was
        // removed keeps its link, and Compute then returns Unavailable for it.
        foreach (var key in _benchmarks.Keys.Where(key => !desired.Contains(key)).ToArray())
        {
            _benchmarks.Remove(key);
        }
    }

    public void SetBenchmarks(IEnumerable<BenchmarkRelation> relations)
    {
        // Replaces all links. If two relations share a source key, the later one wins.
        _benchmarks.Clear();
        foreach (var relation in relations.Where(relation => !string.IsNullOrWhiteSpace(relation.SourceInstrumentKey)))
        {
            _benchmarks[NormalizeKey(relation.SourceInstrumentKey)] = relation with
            {
                SourceInstrumentKey = NormalizeKey(relation.SourceInstrumentKey),
                BenchmarkInstrumentKey = NormalizeKey(relation.BenchmarkInstrumentKey)
            };
        }
    }

    public void ApplyRealtimeBar(RealtimeBarSnapshot bar)
    {
        // Blank or whitespace keys normalize to empty and the bar is ignored.
        var key = NormalizeKey(bar.InstrumentKey);
        if (string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        if (!_bars.TryGetValue(key, out var bars))
        {
            bars = [];
            _bars[key] = bars;
        }

        var normalizedBar = bar with { InstrumentKey = key };
        // A bar with a timestamp already stored replaces the stored one, so repeated updates for
        // the same second don't pile up.
        var existingIndex = bars.FindIndex(existing => existing.TimestampUtc == normalizedBar.TimestampUtc);
        if (existingIndex >= 0)
        {
            bars[existingIndex] = normalizedBar;
        }
        else if (bars.Count == 0 || bars[^1].TimestampUtc <= normalizedBar.TimestampUtc)
        {
            bars.Add(normalizedBar);
        }
        else
        {
            bars.Add(normalizedBar);
            bars.Sort((left, right) => left.TimestampUtc.CompareTo(right.TimestampUtc));
        }

        if (bars.Count > MaxRealtimeBarsPerInstrument)
        {
            // Example: with 12000 stored, adding one more makes 12001, so RemoveRange(0, 1) drops
            // the oldest.
            bars.RemoveRange(0, bars.Count - MaxRealtimeBarsPerInstrument);
        }

        var timestampUtc = normalizedBar.TimestampUtc.ToUniversalTime();
        // Minute bars are rebuilt only when a bar's UTC second is 55, which matches the :55 second
        // of each anchor time. A bar at 14:03:55 triggers a rebuild, one at 14:03:50 does not, and
        // between rebuilds Compute reads the previous cache.
        if (timestampUtc.Second == 55)
        {
            RebuildMinuteBars(key, bars);
        }
    }

    public void ApplyRealtimeBars(IEnumerable<RealtimeBarSnapshot> incomingBars)
    {
        // Incoming bars are normalized and grouped by key, and bars with blank keys are dropped,
        // so each instrument is sorted, trimmed and rebuilt once per batch.
        var groupedBars = incomingBars
            .Select(bar => (Key: NormalizeKey(bar.InstrumentKey), Bar: bar))
            .Where(item => !string.IsNullOrWhiteSpace(item.Key))
            .GroupBy(item => item.Key, StringComparer.OrdinalIgnoreCase);

        foreach (var group in groupedBars)
        {
            if (!_bars.TryGetValue(group.Key, out var bars))
            {
                bars = [];
                _bars[group.Key] = bars;
            }

            // Bars are appended without being matched against stored timestamps, and one sort then
            // restores ascending order.
            bars.AddRange(group.Select(item => item.Bar with { InstrumentKey = item.Key }));
            bars.Sort((left, right) => left.TimestampUtc.CompareTo(right.TimestampUtc));
            if (bars.Count > MaxRealtimeBarsPerInstrument)
            {
                bars.RemoveRange(0, bars.Count - MaxRealtimeBarsPerInstrument);
            }

            // A batch rebuilds minute bars whatever the seconds of its bars are.
            RebuildMinuteBars(group.Key, bars);
        }
    }

    public RuntimeRelativeStrengthSnapshot Compute(InstrumentRuntimeState sourceState)
    {
        var sourceKey = sourceState.Instrument.StableKey;
        // Unavailable covers three cases: no link for the source, a link with a blank benchmark
        // key, or a benchmark that isn't registered.
        if (!_benchmarks.TryGetValue(sourceKey, out var relation) ||
            string.IsNullOrWhiteSpace(relation.BenchmarkInstrumentKey) ||
            !_instruments.TryGetValue(relation.BenchmarkInstrumentKey, out var benchmarkInstrument))
        {
            return RuntimeRelativeStrengthSnapshot.Unavailable;
        }

        if (!_bars.TryGetValue(sourceKey, out var sourceBars) ||
            !_bars.TryGetValue(relation.BenchmarkInstrumentKey, out var benchmarkBars))
        {
            // With no bars on either side, the request date comes from the clock rather than from
            // bar timestamps, and backfill is tried for both instruments.
            var missingAnchor = SelectAnchor(sourceState.Instrument, benchmarkInstrument);
            EnqueueMissingAnchors(missingAnchor, sourceKey, relation.BenchmarkInstrumentKey);
            return RuntimeRelativeStrengthSnapshot.Missing(
                relation.BenchmarkInstrumentKey,
                ResolveBenchmarkDisplaySymbol(relation, benchmarkInstrument),
                $"Awaiting archived/live realtime bars for Base100 anchor {missingAnchor.Id}.");
        }

        var anchor = SelectAnchor(sourceState.Instrument, benchmarkInstrument);
        var sourceMinuteBars = GetMinuteBars(sourceKey, sourceBars);
        var benchmarkMinuteBars = GetMinuteBars(relation.BenchmarkInstrumentKey, benchmarkBars);
        var series = _calculator.ComputeRelativeStrengthFromMinuteBars(sourceMinuteBars, benchmarkMinuteBars, anchor);
        // The calculator ran but found no usable points; only the side or sides whose anchor bar
        // wasn't found get a backfill request.
        if (!series.IsReady || series.Points.Count == 0)
        {
            EnqueueMissingAnchors(series, anchor, sourceKey, relation.BenchmarkInstrumentKey, sourceBars, benchmarkBars);
            return RuntimeRelativeStrengthSnapshot.Missing(
                relation.BenchmarkInstrumentKey,
                ResolveBenchmarkDisplaySymbol(relation, benchmarkInstrument),
                string.IsNullOrWhiteSpace(series.MissingDataMessage)
                    ? $"Awaiting Base100 anchor {anchor.Id}."
                    : series.MissingDataMessage);
        }

        // Points are read as ordered by time, so the last one is the current reading that fills
        // the top-level fields.
        var latest = series.Points[^1];
        return new RuntimeRelativeStrengthSnapshot
        {
            IsAvailable = true,
            BenchmarkInstrumentKey = relation.BenchmarkInstrumentKey,
            BenchmarkDisplaySymbol = ResolveBenchmarkDisplaySymbol(relation, benchmarkInstrument),
            Anchor = anchor,
            TimestampUtc = latest.TimestampUtc,
            MarketTimestamp = latest.MarketTimestamp,
            SourceBase100 = latest.SourceBase100,
            BenchmarkBase100 = latest.BenchmarkBase100,
            Delta = latest.Delta,
            IsDeltaHigh = latest.IsDeltaHigh,
            IsDeltaLow = latest.IsDeltaLow,
            Points = series.Points,
            Status = "Base100 " + anchor.Label
        };
    }

    /// <summary>
    /// Both lists are passed so each side's market date comes from its own latest bar.
    /// </summary>
    private void EnqueueMissingAnchors(
        RelativeStrengthSeries series,
        Base100Anchor anchor,
        string sourceKey,
        string benchmarkKey,
        IReadOnlyList<RealtimeBarSnapshot> sourceBars,
        IReadOnlyList<RealtimeBarSnapshot> benchmarkBars)
    {
        if (!series.SourceSeries.AnchorFound)
        {
            TryEnqueueMissingAnchor(sourceKey, anchor, sourceBars);
        }

        if (!series.BenchmarkSeries.AnchorFound)
        {
            TryEnqueueMissingAnchor(benchmarkKey, anchor, benchmarkBars);
        }
    }

    private void EnqueueMissingAnchors(Base100Anchor anchor, string sourceKey, string benchmarkKey)
    {
        TryEnqueueMissingAnchor(sourceKey, anchor);
        TryEnqueueMissingAnchor(benchmarkKey, anchor);
    }

    private void TryEnqueueMissingAnchor(string instrumentKey, Base100Anchor anchor, IReadOnlyList<RealtimeBarSnapshot> bars)
    {
        // With no bars there is no date to derive, so nothing is queued.
        if (string.IsNullOrWhiteSpace(instrumentKey) || bars.Count == 0)
        {
            return;
        }

        var marketTimezone = WorkspaceTimeZone.Resolve(anchor.TimeZoneId);
        // The latest bar is converted to the anchor's zone before the date is taken. For example,
        // 23:30 UTC is already the next day in Paris, so the next day's anchor is requested.
        var latestTimestampLocalTime = TimeZoneInfo.ConvertTime(bars.OrderBy(bar => bar.TimestampUtc).Last().TimestampUtc, marketTimezone);
        var marketDate = DateOnly.FromDateTime(latestTimestampLocalTime.DateTime);
        TryEnqueueMissingAnchor(instrumentKey, anchor, marketDate);
    }

    private IReadOnlyList<Base100OneMinuteBar> GetMinuteBars(string instrumentKey, IReadOnlyList<RealtimeBarSnapshot> bars)
    {
        // A cached entry is returned even when _bars has changed since it was built.
        if (_minuteBars.TryGetValue(instrumentKey, out var minuteBars))
        {
            return minuteBars;
        }

        RebuildMinuteBars(instrumentKey, bars);
        // The rebuild stores nothing for an empty bar list, so the lookup can still miss and an
        // empty array is returned.
        return _minuteBars.TryGetValue(instrumentKey, out minuteBars)
            ? minuteBars
            : Array.Empty<Base100OneMinuteBar>();
    }

    private void RebuildMinuteBars(string instrumentKey, IReadOnlyList<RealtimeBarSnapshot> bars)
    {
        if (string.IsNullOrWhiteSpace(instrumentKey) || bars.Count == 0)
        {
            return;
        }

        var normalizedKey = NormalizeKey(instrumentKey);
        // Minute grouping always uses the fixed zone, not the anchor's TimeZoneId.
        _minuteBars[normalizedKey] = _calculator.BuildOneMinuteBars(bars, LegacyTimeZoneId);
    }

    private void TryEnqueueMissingAnchor(string instrumentKey, Base100Anchor anchor)
    {
        if (string.IsNullOrWhiteSpace(instrumentKey))
        {
            return;
        }

        var marketTimezone = WorkspaceTimeZone.Resolve(anchor.TimeZoneId);
        // Used when no bars exist, so the market date is today in the anchor's zone.
        var currentLocalTime = TimeZoneInfo.ConvertTime(_utcNow().ToUniversalTime(), marketTimezone);
        var marketDate = DateOnly.FromDateTime(currentLocalTime.DateTime);
        TryEnqueueMissingAnchor(instrumentKey, anchor, marketDate);
    }

    private void TryEnqueueMissingAnchor(string instrumentKey, Base100Anchor anchor, DateOnly marketDate)
    {
        var marketTimezone = WorkspaceTimeZone.Resolve(anchor.TimeZoneId);
        // Combines the market date with the anchor's local time, for example 15:30:55 on that
        // date.
        var anchorLocal = marketDate.ToDateTime(anchor.LocalTime);
        // The offset is taken at that local time, so daylight-saving changes are respected. A
        // 15:30:55 Paris anchor becomes 13:30:55 UTC in summer and 14:30:55 UTC in winter.
        var anchorUtc = new DateTimeOffset(anchorLocal, marketTimezone.GetUtcOffset(anchorLocal)).ToUniversalTime();
        var nowUtc = _utcNow().ToUniversalTime();
        var request = Base100AnchorBackfillRequest.Create(instrumentKey, anchor, marketDate, anchorUtc, nowUtc, AnchorBackfillQueue.Options);
        // No request is queued until the clock passes the request's end timestamp, so a window
        // that is still open isn't backfilled.
        if (nowUtc < request.EndTimestampUtc)
        {
            return;
        }

        AnchorBackfillQueue.TryEnqueue(request);
    }

    private static Base100Anchor SelectAnchor(ResolvedInstrument source, ResolvedInstrument benchmark)
    {
        // USD stocks are checked first. Other stocks fall to the 09:00 anchor, and every other
        // type uses 08:00. The benchmark only changes the 08:00 label.
        if (IsStock(source) && source.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase))
        {
            return new Base100Anchor
            {
                Id = "usd-ym-1530",
                Label = "USD stock vs YM 15:30",
                LocalTime = new TimeOnly(15, 30, 55),
                TimeZoneId = LegacyTimeZoneId
            };
        }

        if (IsStock(source))
        {
            return new Base100Anchor
            {
                Id = "sbf-fce-0900",
                Label = "French stock vs FCE 09:00",
                LocalTime = new TimeOnly(9, 0, 55),
                TimeZoneId = LegacyTimeZoneId
            };
        }

        var futureBenchmark = IsFuture(source) || IsFuture(benchmark);
        return new Base100Anchor
        {
            Id = "fce-ym-0800",
            Label = futureBenchmark ? "FCE vs YM 08:00" : "Market benchmark 08:00",
            LocalTime = new TimeOnly(8, 0, 55),
            TimeZoneId = LegacyTimeZoneId
        };
    }

    private static bool IsStock(ResolvedInstrument instrument)
    {
        return instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsFuture(ResolvedInstrument instrument)
    {
        return instrument.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Throws on a null key, because Trim is called on it directly.
    /// </summary>
    private static string NormalizeKey(string instrumentKey)
    {
        return instrumentKey.Trim().ToUpperInvariant();
    }

    private static string ResolveBenchmarkDisplaySymbol(BenchmarkRelation relation, ResolvedInstrument benchmarkInstrument)
    {
        // A display symbol on the link overrides the benchmark instrument's own symbol.
        return string.IsNullOrWhiteSpace(relation.BenchmarkDisplaySymbol)
            ? benchmarkInstrument.DisplaySymbol
            : relation.BenchmarkDisplaySymbol;
    }
}

/// <summary>
/// The latest base-100 reading of a source against its benchmark; Status explains a missing one.
/// </summary>
public sealed record RuntimeRelativeStrengthSnapshot
{
    /// <summary>
    /// Returned when no usable benchmark link exists; IsAvailable stays false and every reading is
    /// null.
    /// </summary>
    public static RuntimeRelativeStrengthSnapshot Unavailable { get; } = new() { Status = "No benchmark." };

    /// <summary>
    /// Carries the benchmark identity and a reason in Status, but no readings, so IsAvailable stays
    /// false.
    /// </summary>
    public static RuntimeRelativeStrengthSnapshot Missing(
        string benchmarkInstrumentKey, string benchmarkDisplaySymbol, string status) => new()
        {
            BenchmarkInstrumentKey = benchmarkInstrumentKey,
            BenchmarkDisplaySymbol = benchmarkDisplaySymbol,
            Status = status
        };

    /// <summary>
    /// True only on the path where Compute fills every reading from the last series point.
    /// </summary>
    public bool IsAvailable { get; init; }
    public string BenchmarkInstrumentKey { get; init; } = string.Empty;
    public string BenchmarkDisplaySymbol { get; init; } = string.Empty;
    public Base100Anchor? Anchor { get; init; }
    public DateTimeOffset? TimestampUtc { get; init; }
    public DateTimeOffset? MarketTimestamp { get; init; }
    public decimal? SourceBase100 { get; init; }
    public decimal? BenchmarkBase100 { get; init; }
    public decimal? Delta { get; init; }
    public bool IsDeltaHigh { get; init; }
    public bool IsDeltaLow { get; init; }
    public IReadOnlyList<RelativeStrengthPoint> Points { get; init; } = Array.Empty<RelativeStrengthPoint>();
    public string Status { get; init; } = string.Empty;
}
