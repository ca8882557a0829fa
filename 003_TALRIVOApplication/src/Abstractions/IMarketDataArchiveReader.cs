/*
 * Reads archived market data back as async streams, with one method per record kind: quotes,
 * realtime bars, historical bars, daily bars, trade prints and market depth. Every read is scoped
 * to one market date and one instrument key. Each read can also take an optional UTC time range,
 * and both of its bounds are optional.
 */
using System.Collections.Generic;
using System.Threading;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

public interface IMarketDataArchiveReader
{
    IAsyncEnumerable<QuoteTick> ReadQuotesAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);
    IAsyncEnumerable<RealtimeBarSnapshot> ReadRealtimeBarsAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);
    /// <summary>
    /// Historical bars alone also take an optional bar size, passed before the optional time range.
    /// </summary>
    IAsyncEnumerable<HistoricalBarSnapshot> ReadHistoricalBarsAsync(
        DateOnly marketDate,
        string instrumentKey,
        string? barSize = null,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);
    IAsyncEnumerable<DailyBarSnapshot> ReadDailyBarsAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);
    IAsyncEnumerable<TradePrint> ReadTradePrintsAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);
    IAsyncEnumerable<MarketDepthSnapshot> ReadMarketDepthAsync(
        DateOnly marketDate,
        string instrumentKey,
        DateTimeOffset? fromUtc = null,
        DateTimeOffset? toUtc = null,
        CancellationToken cancellationToken = default);
}
