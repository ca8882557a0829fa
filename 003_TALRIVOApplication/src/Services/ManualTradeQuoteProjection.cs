/*
 * Turns an instrument's runtime state into the view behind a manual paper-trade ticket, showing
 * prices only when the feeds behind them are live and fresh. A last price may be up to 30 seconds
 * old, while the top of book and the depth ladder must be within 10 seconds. Buy and sell prices
 * come only from a subscribed, unhalted, uncrossed book with size on both sides. A null state
 * yields the default view, whose status reads instrument unavailable.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed record ManualTradeDepthRow(decimal Price, decimal BidSize, decimal AskSize);

public sealed record ManualTradeQuoteView
{
    public string InstrumentKey { get; init; } = "";
    public string Symbol { get; init; } = "";
    public string Currency { get; init; } = "";
    public decimal? Last { get; init; }
    public decimal? VariationPercent { get; init; }
    public decimal? BuyAtAsk { get; init; }
    public decimal? SellAtBid { get; init; }
    public int BookBlockThreshold { get; init; }
    public IReadOnlyList<ManualTradeDepthRow> Depth { get; init; } = Array.Empty<ManualTradeDepthRow>();
    public string Status { get; init; } = "Instrument unavailable";
}

public static class ManualTradeQuoteProjection
{
    private static readonly TimeSpan BookMaximumAge = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan LastMaximumAge = TimeSpan.FromSeconds(30);

    public static ManualTradeQuoteView Build(InstrumentRuntimeState? state, DateTimeOffset nowUtc)
    {
        if(state is null)return new ManualTradeQuoteView();
        var quote = state.Quote;
        // A last price must be positive and fresh, otherwise both Last and the variation stay
        // null.
        var last = quote is not null && quote.Last > 0 && QuoteFreshness.Last(quote, nowUtc, LastMaximumAge)
            ? quote.Last : (decimal?)null;
        // An ask equal to the bid is allowed; a crossed book, a halt, a zero size or a non-live
        // feed clears both ticket prices.
        var bookLive = state.IsSubscribed && !state.IsStale && state.QuoteStatus.State == InstrumentFeedStateKind.Live &&
            quote is not null && QuoteFreshness.Book(quote, nowUtc, BookMaximumAge, true) && quote.HaltState == TradingHaltState.NotHalted &&
            quote.Bid > 0 && quote.Ask >= quote.Bid && quote.BidSize > 0 && quote.AskSize > 0;
        // Depth uses its own feed status and timestamp, so the ladder can appear while the top of
        // book is rejected, and the reverse.
        var depth = state.IsSubscribed && !state.IsStale && state.DepthStatus.State == InstrumentFeedStateKind.Live &&
            state.MarketDepth is { TimestampUtc: var timestampUtc } marketDepth &&
            QuoteFreshness.Fresh(timestampUtc, nowUtc, BookMaximumAge)
            ? BuildDepthLadder(marketDepth.Levels)
            : Array.Empty<ManualTradeDepthRow>();
        // Variation is measured from the previous close: a last of 105 against a close of 100
        // gives (105/100 − 1) × 100 = 5 percent. The status separates a live book from a
        // subscribed but unusable one and from an inactive subscription.
        return new ManualTradeQuoteView
        {
            InstrumentKey = state.Instrument.StableKey,
            Symbol = state.Instrument.DisplaySymbol,
            Currency = state.Instrument.Currency,
            Last = last,
            VariationPercent = last is { } currentLast && quote?.PreviousClose is { } previousClose && previousClose > 0
                ? (currentLast / previousClose - 1m) * 100m : null,
            BuyAtAsk = bookLive ? quote!.Ask : null,
            SellAtBid = bookLive ? quote!.Bid : null,
            BookBlockThreshold = state.Preferences.Triggers.BookBlockEventValue,
            Depth = depth,
            Status = bookLive ? "Live quote · choose a side to fill the paper ticket"
                : state.IsSubscribed ? "Quote unavailable, stale or halted" : "Live subscription inactive"
        };
    }

    /// <summary>
    /// Takes the 12 lowest positions, splits each level into a bid row and an ask row, and drops
    /// unpriced or sizeless rows. It then merges rows that share a price, so bid size 3 and ask
    /// size 2 at 10.00 become one row (10.00, 3, 2). Rows are ordered highest price first.
    /// </summary>
    private static IReadOnlyList<ManualTradeDepthRow> BuildDepthLadder(IReadOnlyList<MarketDepthLevel> levels) =>
        levels.OrderBy(level => level.Position).Take(12)
            .SelectMany<MarketDepthLevel, ManualTradeDepthRow>(level => [
                new ManualTradeDepthRow(level.BidPrice, level.BidSize, 0m),
                new ManualTradeDepthRow(level.AskPrice, 0m, level.AskSize)
            ])
            .Where(row => row.Price > 0 && (row.BidSize > 0 || row.AskSize > 0))
            .GroupBy(row => row.Price).Select(group => new ManualTradeDepthRow(
                group.Key, group.Sum(row => row.BidSize), group.Sum(row => row.AskSize)))
            .OrderByDescending(row => row.Price).ToArray();
}
