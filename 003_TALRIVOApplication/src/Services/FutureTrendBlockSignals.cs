/*
 * Turns a replay stream into block decisions: benchmark closes are stored by bar timestamp, and
 * each run of 13 qualifying source bars becomes one FutureTrendDecision comparing the source's
 * percent move with the benchmark's between the block's first and last timestamps. Benchmark
 * prices go to the injected IBenchmarkPriceIndex when one is given and otherwise to the local
 * dictionary, and FindBenchmark reads from that same store. The decision's Reason records the
 * first check that stopped it, from missing prices through direction to the entry gate.
 */
using System;
using System.Collections.Generic;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// The historical 13-bar block rule comparing a source instrument with a benchmark.
/// </summary>
public sealed class FutureTrendBlockSignals
{
    public const string Version = "legacy-13-bar-blocks-v1";
    private readonly string _sourceKey, _benchmarkKey;
    private readonly TimeZoneInfo _zone;
    private readonly TimeOnly _start, _end;
    private readonly IBenchmarkPriceIndex? _benchmarkIndex;
    /// <summary>
    /// Holds the current partial block; it is cleared as soon as it reaches 13 bars, so blocks
    /// never overlap and the 14th qualifying bar starts the next block.
    /// </summary>
    private readonly List<RealtimeBarSnapshot> _block = new(13);
    /// <summary>
    /// Keyed by exact bar timestamp; TryAdd keeps the first close seen for a timestamp and ignores
    /// later ones.
    /// </summary>
    private readonly Dictionary<DateTimeOffset, decimal> _benchmark = new();

    public FutureTrendBlockSignals(string sourceKey, string benchmarkKey, string timeZoneId, TimeOnly start, TimeOnly end,
        IBenchmarkPriceIndex? benchmarkIndex = null)
    {
        if (string.IsNullOrWhiteSpace(sourceKey) || string.IsNullOrWhiteSpace(benchmarkKey) ||
            sourceKey.Equals(benchmarkKey, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Choose two different instruments.");
        _sourceKey = sourceKey;
        _benchmarkKey = benchmarkKey;
        _zone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneId);
        _start = start; _end = end;
        _benchmarkIndex = benchmarkIndex;
    }

    public int PendingBars => _block.Count;
    public void Reset() { _benchmarkIndex?.Reset(); _block.Clear(); _benchmark.Clear(); }

    public FutureTrendDecision? OnEvent(ReplayEvent item, FutureTrendEntryGate gate)
    {
        if (item.Kind is not ReplayEventKind.RealtimeBar || item.Bar is not { } bar || bar.TimestampUtc > item.AvailableAtUtc)
            return null;
        if (item.InstrumentKey.Equals(_benchmarkKey, StringComparison.OrdinalIgnoreCase))
        {
            // Benchmark bars are stored without the volume, context and feed checks applied to
            // source bars, so any realtime benchmark bar can later supply a price.
            if (_benchmarkIndex is null) _benchmark.TryAdd(bar.TimestampUtc, bar.Close);
            else _benchmarkIndex.AddFirst(bar.TimestampUtc, bar.Close);
            return null;
        }
        // Source bars count only when they are realtime bars, non-context, have positive volume and
        // the feed is alive, so skipped bars never fill a block.
        if (!item.InstrumentKey.Equals(_sourceKey, StringComparison.OrdinalIgnoreCase) || item.IsContext || item.Kind != ReplayEventKind.RealtimeBar || bar.Volume <= 0 || !gate.FeedAlive)
            return null;

        _block.Add(bar);
        if (_block.Count < 13) return null;
        var first = _block[0]; var last = _block[^1]; _block.Clear();
        // Lookups need an exact timestamp match; a missing benchmark price at either end returns
        // the decision with Reason Ignored and no relative value.
        var firstBenchmark = FindBenchmark(first.TimestampUtc); var lastBenchmark = FindBenchmark(last.TimestampUtc);
        var decision = new FutureTrendDecision(item.Sequence, item.AvailableAtUtc, first.TimestampUtc, last.TimestampUtc,
            first.Close, last.Close, firstBenchmark, lastBenchmark, null, null, 0, FutureTrendDecisionReason.Ignored, gate);
        if (firstBenchmark is null || lastBenchmark is null) return decision;
        if (first.Close <= 0m || last.Close <= 0m || firstBenchmark <= 0m || lastBenchmark <= 0m)
            return decision with { Reason = FutureTrendDecisionReason.InvalidBase };
        // Source return minus benchmark return in percentage points: source 100 to 102 (2%)
        // against benchmark 200 to 203 (1.5%) gives 0.5.
        var relative = 100m * last.Close / first.Close - 100m * lastBenchmark.Value / firstBenchmark.Value;
        decision = decision with { RelativePercent = relative };
        var sourceUp = last.Close >= first.Close;
        // An unchanged close counts as up on both sides; if one side rose and the other fell, no
        // candidate is chosen.
        if (sourceUp != (lastBenchmark.Value >= firstBenchmark.Value))
            return decision with { Reason = FutureTrendDecisionReason.Disagreement };
        if (relative == 0m) return decision with { Reason = FutureTrendDecisionReason.RelativeFlat };
        var direction = sourceUp ? 1 : -1;
        // The candidate is whichever instrument moved further in the shared direction: with source
        // 100 to 98 (-2%) and benchmark 200 to 197 (-1.5%), relative is -0.5 and direction -1,
        // giving 0.5 > 0, so the source is picked.
        decision = decision with { CandidateKey = relative * direction > 0 ? _sourceKey : _benchmarkKey, Direction = direction };
        var exchangeTime = TimeOnly.FromDateTime(TimeZoneInfo.ConvertTime(item.AvailableAtUtc, _zone).DateTime);
        // Both ends are inclusive; when start is after end the window wraps past midnight, so
        // 22:00 to 02:00 accepts 23:30 and 01:00 but not 12:00.
        var inWindow = _start <= _end ? exchangeTime >= _start && exchangeTime <= _end : exchangeTime >= _start || exchangeTime <= _end;
        // Gate checks run in this order, so only the first failing one is reported; Accepted
        // requires all of them to pass.
        return decision with { Reason =
            !gate.TradingEnabled ? FutureTrendDecisionReason.TradingDisabled :
            !gate.StrategyEnabled ? FutureTrendDecisionReason.StrategyDisabled :
            gate.DailyLossHit ? FutureTrendDecisionReason.DailyLossLimit :
            !gate.RiskValuationAvailable ? FutureTrendDecisionReason.RiskValuationMissing :
            !inWindow ? FutureTrendDecisionReason.OutsideWindow :
            gate.SourceSlotOccupied || gate.BenchmarkSlotOccupied ? FutureTrendDecisionReason.Occupied :
            FutureTrendDecisionReason.Accepted};
    }

    private decimal? FindBenchmark(DateTimeOffset timestamp) => _benchmarkIndex is null
        ? (_benchmark.TryGetValue(timestamp, out var price) ? price : null)
        : _benchmarkIndex.Find(timestamp);
}
