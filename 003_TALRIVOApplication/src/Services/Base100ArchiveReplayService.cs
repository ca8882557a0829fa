/*
 * Replays one market day of archived bars for an instrument and turns them into a base-100 series,
 * or into a relative-strength series against a benchmark read from the same day. Each replay first
 * buffers the whole day's bars from the archive reader into a list. It then hands them to the
 * calculator with the chosen anchor. Only the computed points are cut to the optional UTC output
 * window. The instance holds no state between calls beyond the reader and calculator it was built
 * with.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class Base100ArchiveReplayService
{
    readonly IMarketDataArchiveReader _archiveReader;
    readonly Base100RelativeStrengthCalculator _calculator;

    public Base100ArchiveReplayService(
        IMarketDataArchiveReader archiveReader,
        Base100RelativeStrengthCalculator? calculator = null)
    {
        _archiveReader = archiveReader;
        // With no calculator supplied, the service builds its own default instance.
        _calculator = calculator ?? new Base100RelativeStrengthCalculator();
    }

    public async ValueTask<Base100Series> ReplayBase100SeriesAsync(
        DateOnly marketDate,
        string instrumentKey,
        Base100Anchor anchor,
        DateTimeOffset? outputFromUtc = null,
        DateTimeOffset? outputToUtc = null,
        CancellationToken cancellationToken = default)
    {
        // The calculator always receives the full day's bars, so the anchor is found from the
        // whole day. The output window only trims the points returned afterwards.
        var bars = await ReadDailyBarsAsync(marketDate, instrumentKey, cancellationToken);
        var series = _calculator.ComputeBase100Series(bars, anchor);
        return FilterSeries(series, outputFromUtc, outputToUtc);
    }

    public async ValueTask<RelativeStrengthSeries> ReplayRelativeStrengthAsync(
        DateOnly marketDate,
        string sourceInstrumentKey,
        string benchmarkInstrumentKey,
        Base100Anchor anchor,
        DateTimeOffset? outputFromUtc = null,
        DateTimeOffset? outputToUtc = null,
        CancellationToken cancellationToken = default)
    {
        var sourceBars = await ReadDailyBarsAsync(marketDate, sourceInstrumentKey, cancellationToken);
        // The benchmark is read only after the source read has finished, so the two archive reads
        // run one after the other.
        var benchmarkBars = await ReadDailyBarsAsync(marketDate, benchmarkInstrumentKey, cancellationToken);
        var series = _calculator.ComputeRelativeStrength(sourceBars, benchmarkBars, anchor);
        return FilterSeries(series, outputFromUtc, outputToUtc);
    }

    async ValueTask<IReadOnlyList<RealtimeBarSnapshot>> ReadDailyBarsAsync(
        DateOnly marketDate,
        string instrumentKey,
        CancellationToken cancellationToken)
    {
        // The async stream is drained into a list because the calculator takes a complete
        // IReadOnlyList rather than a stream.
        var values = new List<RealtimeBarSnapshot>();
        await foreach (var bar in _archiveReader.ReadRealtimeBarsAsync(
                           marketDate,
                           instrumentKey,
                           null,
                           null,
                           cancellationToken))
        {
            values.Add(bar);
        }

        return values;
    }

    static Base100Series FilterSeries(
        Base100Series series,
        DateTimeOffset? outputFromUtc,
        DateTimeOffset? outputToUtc)
    {
        // With neither bound set, the calculator's series instance is returned as is, without a
        // copy.
        if (!outputFromUtc.HasValue && !outputToUtc.HasValue)
        {
            return series;
        }

        var points = series.Points
            .Where(point => IsInRange(point.TimestampUtc, outputFromUtc, outputToUtc))
            .ToArray();
        // The non-destructive `with` copy keeps every other property of the series and swaps in
        // only the filtered point array.
        return series with { Points = points };
    }

    static RelativeStrengthSeries FilterSeries(
        RelativeStrengthSeries series,
        DateTimeOffset? outputFromUtc,
        DateTimeOffset? outputToUtc)
    {
        if (!outputFromUtc.HasValue && !outputToUtc.HasValue)
        {
            return series;
        }

        var points = series.Points
            .Where(point => IsInRange(point.TimestampUtc, outputFromUtc, outputToUtc))
            .ToArray();
        return series with { Points = points };
    }

    static bool IsInRange(
        DateTimeOffset timestampUtc,
        DateTimeOffset? outputFromUtc,
        DateTimeOffset? outputToUtc)
    {
        // Both bounds are inclusive and each is optional. For example, with from 14:30 and to
        // 15:00, a point at 15:00 is kept and one at 15:00:01 is dropped.
        return (!outputFromUtc.HasValue || timestampUtc >= outputFromUtc.Value)
            && (!outputToUtc.HasValue || timestampUtc <= outputToUtc.Value);
    }
}
