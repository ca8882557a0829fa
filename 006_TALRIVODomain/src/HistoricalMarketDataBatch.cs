/*
 * Pairs trade and quote lists in one record, and each list defaults to an empty array.
 */
namespace TALRIVO.Domain;

public sealed record HistoricalMarketDataBatch
{
    public IReadOnlyList<TradePrint> Trades { get; init; } = Array.Empty<TradePrint>();

    public IReadOnlyList<QuoteTick> Quotes { get; init; } = Array.Empty<QuoteTick>();
}
