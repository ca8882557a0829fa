using System.Threading;
using System.Threading.Tasks;
using TALRIVO.Domain;

namespace TALRIVO.Application.Abstractions;

/// <summary>
/// Write side of the archive, with one append call per kind of market data record.
/// </summary>
public interface IMarketDataArchiveStore
{
    ValueTask AppendQuoteAsync(QuoteTick quote, CancellationToken cancellationToken = default);
    ValueTask AppendRealtimeBarAsync(RealtimeBarSnapshot bar, CancellationToken cancellationToken = default);
    ValueTask AppendHistoricalBarAsync(HistoricalBarSnapshot bar, CancellationToken cancellationToken = default);
    ValueTask AppendDailyBarAsync(DailyBarSnapshot bar, CancellationToken cancellationToken = default);
    ValueTask AppendTradePrintAsync(TradePrint trade, CancellationToken cancellationToken = default);
    ValueTask AppendMarketDepthAsync(MarketDepthSnapshot depth, CancellationToken cancellationToken = default);
    /// <summary>
    /// Completes once every record appended before the call is stored. A store that writes each
    /// record before its append completes has nothing to wait for.
    /// </summary>
    ValueTask FlushAsync(CancellationToken cancellationToken = default) => ValueTask.CompletedTask;
}
