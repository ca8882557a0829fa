using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.IB.Transport.Official;
using Xunit;

namespace TALRIVO.Tests.IB;

public sealed class OfficialFeedProjectionTests
{
    private static readonly DateTimeOffset At = new(2024, 1, 2, 15, 0, 0, TimeSpan.Zero);

    [Fact]
    public void QuoteKeepsFieldsThatAPartialRtVolumeOrAnUnknownHaltLeaves()
    {
        var quotes = new OfficialQuoteAccumulator();
        quotes.Apply("IB:1", new OfficialIbSizeTick(1, 5, 3, At));
        quotes.Apply("IB:1", new OfficialIbGenericTick(1, 49, 0, At));
        quotes.Apply("IB:1", new OfficialIbPriceTick(1, 67, 12.75m, At));
        var tick = quotes.Apply("IB:1", new OfficialIbStringTick(1, 48, "12.5;;;900", At));
        Assert.Equal((12.5m, 3m, 900L, 12.75m, TradingHaltState.NotHalted), (tick.Last, tick.LastSize, tick.Volume, tick.Ask, tick.HaltState));
        Assert.Equal(TradingHaltState.Unknown, quotes.Apply("IB:1", new OfficialIbGenericTick(1, 49, 7, At)).HaltState);
    }

    [Fact]
    public void DepthBookDeletesRowsAndReportsAOneSidedLevelWithZeros()
    {
        var book = new OfficialMarketDepthBook();
        book.Apply("IB:1", new OfficialIbDepthTick(1, 0, 0, 1, 10.00m, 5, At));
        book.Apply("IB:1", new OfficialIbDepthTick(1, 0, 0, 0, 10.01m, 6, At));
        book.Apply("IB:1", new OfficialIbDepthTick(1, 1, 0, 0, 10.02m, 7, At));
        var snapshot = book.Apply("IB:1", new OfficialIbDepthTick(1, 0, 2, 0, 0, 0, At));
        Assert.Collection(snapshot.Levels,
            level => Assert.Equal((0, 10.00m, 5m, 0m, 0m), (level.Position, level.BidPrice, level.BidSize, level.AskPrice, level.AskSize)),
            level => Assert.Equal((1, 0m, 0m, 10.02m, 7m), (level.Position, level.BidPrice, level.BidSize, level.AskPrice, level.AskSize)));
    }
}
