using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Xunit;

namespace TALRIVO.Tests.Application;

/// <summary>
/// The AutoTrade selection that the backtests and the strategy observation admit their entries from.
/// </summary>
public sealed class AutoTradeSelectionTests
{
    private static AutoTradeCandidateInput Stock(int conId, decimal relativeStrength) => new(
        new ResolvedInstrument { ConId = conId, Symbol = "S" + conId, SecurityType = "STK", Exchange = "SMART", Currency = "EUR" },
        Enabled: true, Fresh: true, HaltAllowed: true, Occupied: false, LastPrice: 100m, Bid: 99.9m, Ask: 100.1m,
        relativeStrength, RecentHigh: false, RecentLow: true, Shortable: 3m, ShortableShares: 100_000,
        new AutoTradeLiquidity(100, 10_000m, 5m, 10_000m, null, null), AutoTradeGroupDirection.Down, AutoTradeGroupDirection.Down);

    [Fact]
    public void A_falling_market_admits_the_strongest_downward_mover()
    {
        var selection = new AutoTradeSelection(new AutoTradeConfiguration(), "Europe/Paris");
        var now = new DateTimeOffset(2025, 1, 6, 10, 0, 0, TimeSpan.Zero);

        // The market trades below its open, so both stocks are short candidates.
        var decision = selection.Evaluate(1, now, -0.4m, 7400m, 7500m, [Stock(1, -0.5m), Stock(2, -3m)], new AutoTradeGate());

        Assert.Equal(AutoTradeDecisionReason.Admitted, decision.Reason);
        Assert.Equal("IB:2", decision.CandidateKey);
    }
}
