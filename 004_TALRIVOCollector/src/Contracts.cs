/*
 * Immutable record types for collected market rows, batches of rows, per-contract capability
 * results and saved bar coverage ranges.
 */
namespace TALRIVO.Collector;
public sealed record CollectionRow
{
    public long Timestamp { get; init; }
    public int Ordinal { get; init; }
    /// <summary>
    /// Every string value field defaults to "0", and Exchange and Conditions default to "", so a
    /// row built without them holds no nulls.
    /// </summary>
    public string Price { get; init; } = "0";
    public string Size { get; init; } = "0";
    public string Bid { get; init; } = "0";
    public string Ask { get; init; } = "0";
    public string BidSize { get; init; } = "0";
    public string AskSize { get; init; } = "0";
    public string Open { get; init; } = "0";
    public string High { get; init; } = "0";
    public string Low { get; init; } = "0";
    public string Close { get; init; } = "0";
    public string Volume { get; init; } = "0";
    public string Wap { get; init; } = "0";
    public int TradeCount { get; init; }
    public string Exchange { get; init; } = "";
    public string Conditions { get; init; } = "";
    public int Flags { get; init; }
}
/// <summary>
/// BidAsk, Trades and Bars each start as "ERROR", so Complete is true only when all three are set
/// to exactly "AVAILABLE". JsonIgnore keeps this derived flag out of serialized output.
/// </summary>
public sealed record CapabilityReport
{ public int ConId { get; init; } public string Symbol { get; init; } = ""; public string Exchange { get; init; } = ""; public string BidAsk { get; init; } = "ERROR"; public string Trades { get; init; } = "ERROR"; public string Bars { get; init; } = "ERROR"; public string Reason { get; init; } = ""; [System.Text.Json.Serialization.JsonIgnore] public bool Complete => BidAsk == "AVAILABLE" && Trades == "AVAILABLE" && Bars == "AVAILABLE"; }
public sealed record CollectionBatch(string BatchKey, int ConId, string Stream, CollectionRow[] Rows);
public sealed record SavedBarCoverage(int ConId, DateTimeOffset From, DateTimeOffset To, bool Empty);
