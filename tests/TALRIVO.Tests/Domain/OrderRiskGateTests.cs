using Xunit;
using TALRIVO.Domain;

namespace TALRIVO.Tests.Domain;

public sealed class OrderRiskGateTests
{
    /// <summary>
    /// A fixed instant keeps the recorded times of every case identical between runs.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 3, 4, 14, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Buy 10 at 100, stop 98, multiplier 1, fee 0.5 a side. The risk is passed in so a case can
    /// claim a wrong figure.
    /// </summary>
    private static AccountStopRiskComponent Component(decimal risk) =>
        new("intent-1", 101, "IB:101", OrderDirection.Buy, 10m, 0m, 100m, 98m, 1m, 0.5m, risk);

    /// <summary>
    /// The total must equal the existing risk plus reserved risk plus the 5 carried alongside, e.g.
    /// 30 + 0 + 5 = 35. Without an existing risk its companion value is null as well.
    /// </summary>
    private static AccountStopRiskEvidence Evidence(decimal componentRisk, decimal? existing, decimal? total, params string[] reasons) =>
        new("USD", 100m, 0.5m, existing, existing is null ? null : 0m, 5m, total, [Component(componentRisk)], [], reasons);

    [Fact]
    public void AccountStopRiskReplaysEveryComponentExactly()
    {
        // Buy 10 at 100, stop 98, multiplier 1, fee 0.5 a side: 10 × (2 + 1) = 30.
        AccountStopRiskContract.Validate(Evidence(30m, 30m, 35m));
        // The claimed 29 differs from the replayed 30.
        Assert.Throws<InvalidDataException>(() => AccountStopRiskContract.Validate(Evidence(29m, 29m, 34m)));
        // 36 is not 30 + 5.
        Assert.Throws<InvalidDataException>(() => AccountStopRiskContract.Validate(Evidence(30m, 30m, 36m)));
        // A recorded reason makes the risk unknown: no total may then be claimed.
        AccountStopRiskContract.Validate(Evidence(30m, null, null, "Unpriced position."));
        Assert.Throws<InvalidDataException>(() => AccountStopRiskContract.Validate(Evidence(30m, 30m, 35m, "Unpriced position.")));
    }

    [Fact]
    public void ReservationsCountAtTheirStopDistanceWithAStockMultiplierOfOne()
    {
        var reservation = new BracketDraft
        {
            Instrument = new ResolvedInstrument { SecurityType = "STK", Currency = "USD" },
            Direction = OrderDirection.Sell, Quantity = 4m, EntryLimit = 50m, StopPrice = 51m
        };
        // Sell 4 at 50, stop 51: 4 × (1 + 1) = 8 reserved.
        AccountStopRiskContract.Validate(Evidence(30m, 30m, 30m + 8m + 5m) with { ReservedRisk = 8m, Reservations = [reservation] });
        // The same 4 × (1 + 1) reservation is refused once its currency differs from the
        // evidence's USD.
        Assert.Throws<InvalidDataException>(() => AccountStopRiskContract.Validate(
            Evidence(30m, 30m, 43m) with { ReservedRisk = 8m, Reservations = [reservation with { Instrument = reservation.Instrument with { Currency = "EUR" } }] }));
    }

    [Theory]
    [InlineData(OrderRiskCheckStage.Preparation, null, true)]
    [InlineData(OrderRiskCheckStage.Preparation, "intent-1", false)]  // no intention exists before preparation
    [InlineData(OrderRiskCheckStage.BeforeClaim, "intent-1", true)]
    [InlineData(OrderRiskCheckStage.BeforeTransport, null, false)]
    public void ARejectionCarriesAnIntentionExactlyAfterPreparation(OrderRiskCheckStage stage, string? intentId, bool valid)
    {
        var rejection = new OrderRiskRejection
        {
            Id = "IBR-1", ProductVersion = "1.0", Stage = stage, IntentId = intentId,
            Draft = new BracketDraft { Account = "DU123" }, Policy = new TradingRiskPolicy(),
            Report = new OrderRiskReport(["Quote is stale."], null, null, null),
            Context = new OrderRiskContext(new BrokerSessionSnapshot { Host = "127.0.0.1", Port = 7496, ClientId = 7 },
                new PortfolioSnapshot(), new TradingLedgerSnapshot { AmendmentRiskChecks = null }, [], Now)
        };
        var item = new TradingEvent
        {
            Id = rejection.Id, Kind = TradingEventKind.OrderRiskRejected, Account = rejection.LedgerAccount,
            Connection = rejection.Connection, Generation = "risk:" + rejection.Id, ReceivedAtUtc = Now, RiskRejection = rejection
        };
        // The connection text is built as host:port/client:id.
        Assert.Equal("127.0.0.1:7496/client:7", rejection.Connection);
        if (valid) OrderRiskRejectionContract.Validate(item);
        else Assert.Throws<InvalidDataException>(() => OrderRiskRejectionContract.Validate(item));
    }

    [Theory]
    [InlineData(OrderDirection.Buy, "98", null, "30")]     // 10 × (2 + 2 × 0.5)
    [InlineData(OrderDirection.Buy, "98", "3", "40")]      // a wider trailing amount is charged instead
    [InlineData(OrderDirection.Sell, "103", null, "40")]   // a short is at risk above its entry
    [InlineData(OrderDirection.Sell, "98", null, "10")]    // a stop on the profitable side leaves only the fees
    public void ProtectionRiskIsTheAdverseStopDistancePlusFees(OrderDirection direction, string stop, string? trailing, string risk)
    {
        var draft = new BracketDraft
        {
            Account = "DU123", Direction = direction, Quantity = 10m,
            Instrument = new ResolvedInstrument { ConId = 101, SecurityType = "STK", Currency = "USD" }
        };
        var connection = new BrokerConnectionIdentity("127.0.0.1", 7496, 7, Now);
        var parent = new OrderIntent
        {
            Id = "intent-1", Policy = new TradingRiskPolicy { EstimatedFeePerUnitPerSide = 0.5m },
            Plan = new PreparedBracket("ref", draft, connection, new OrderIdReservation("t", "e", 50, 3, 7))
        };
        var entry = new ObservedOrder(
            new BrokerOrder(50, 7, 9001, 0, "DU123", draft.Instrument, "BUY", "LMT", "GTC", 10m, 100m, null, null, "", "intent-1", "Filled"),
            new BrokerOrderStatus(50, 7, 9001, 0, "Filled", 10m, 0m, 100m, 100m, ""), true, 10m, 100m, "");
        // The position's sign follows the direction: +10 long, −10 short.
        var exposure = new OrderLiquidationPlan(parent, "liq-1", connection, "gen", new OrderIdReservation("t", "e", 60, 1, 7),
            10m, 10m, direction == OrderDirection.Buy ? 10m : -10m, [entry], Now, true);
        Assert.Equal(decimal.Parse(risk), OrderProtectionContract.NominalRisk(exposure, decimal.Parse(stop), trailing is null ? null : decimal.Parse(trailing)));
    }
}
