/*
 * Keeps a per-position book of bid and ask depth rows and rebuilds a full ladder after each
 * incoming tick. Each Apply call first updates one side's row, then merges both sides by position
 * into a fresh snapshot. The two dictionaries persist between calls, so a snapshot reflects every
 * tick applied so far.
 */
using TALRIVO.Domain;
using TALRIVO.IB.Transport.Official;

namespace TALRIVO.IB.Session;

/// <summary>
/// Maintains a native IB Level II book without pretending it is a complete exchange L2 feed.
/// </summary>
public sealed class OfficialMarketDepthBook
{
    private readonly SortedDictionary<int, DepthRow> _bids = [];
    private readonly SortedDictionary<int, DepthRow> _asks = [];

    public MarketDepthSnapshot Apply(string instrumentKey, OfficialIbDepthTick tick)
    {
        // Side 1 selects bids and any other value selects asks.
        var book = tick.Side == 1 ? _bids : _asks;
        // Operation 2 deletes the row, and any other operation inserts or overwrites it; deleting
        // does not renumber the remaining positions.
        if (tick.Operation == 2)
            book.Remove(tick.Position);
        else
            book[tick.Position] = new DepthRow(tick.Price, tick.Size);

        // A position held by only one side still gets a level, with the missing side's price and
        // size set to 0; with bids at 0 and 1 and an ask at 0, position 1 shows ask 0/0.
        var positions = _bids.Keys.Concat(_asks.Keys).Distinct().OrderBy(position => position);
        var levels = new List<MarketDepthLevel>();
        foreach (var position in positions)
        {
            _bids.TryGetValue(position, out var bid);
            _asks.TryGetValue(position, out var ask);
            levels.Add(new MarketDepthLevel
            {
                Position = position,
                BidPrice = bid?.Price ?? 0,
                BidSize = bid?.Size ?? 0,
                AskPrice = ask?.Price ?? 0,
                AskSize = ask?.Size ?? 0
            });
        }

        return new MarketDepthSnapshot
        {
            InstrumentKey = instrumentKey,
            TimestampUtc = tick.TimestampUtc,
            Levels = levels
        };
    }

    private sealed record DepthRow(decimal Price, decimal Size);
}
