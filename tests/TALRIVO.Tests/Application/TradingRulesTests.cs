/*
 * Exercises the trading rule services against hand-built broker, portfolio and ledger snapshots
 * that all share one fixed clock, one account and one connection. The static helpers build a
 * bracket draft, the intent that sent it, the observed order legs and the risk context. Each test
 * then passes these to a validator, evaluator or calculator and checks the reasons, states or
 * amounts it returns. The last test drives the trading observation service through two in-memory
 * fakes: a broker that reports its snapshot complete at once, and a journal that numbers the
 * events appended to it.
 */
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using Xunit;

namespace TALRIVO.Tests.Application;

/// <summary>
/// The account, bracket and order rules the order desk and the strategy paper runs rest on.
/// </summary>
public sealed class TradingRulesTests
{
    /// <summary>
    /// A fixed instant, so expiry, portfolio age and liquid-hours checks give the same result on
    /// every run.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2025, 1, 6, 15, 0, 0, TimeSpan.Zero);
    private const string Account = "DU1";
    private const string Connection = "127.0.0.1:7496/client:1";

    /// <summary>
    /// Each contract id gets its own symbol, so instruments built with different ids stay distinct
    /// across positions, drafts and legs.
    /// </summary>
    private static ResolvedInstrument Stock(int conId) => new()
    {
        ConId = conId, Symbol = "S" + conId, DisplaySymbol = "S" + conId, SecurityType = "STK",
        Exchange = "SMART", Currency = "USD", MinTick = 0.01m
    };

    /// <summary>
    /// By default this is a long of 10 at 100 with stop 95 and target 110, good for one hour; tests
    /// override single values by name.
    /// </summary>
    private static BracketDraft Draft(OrderDirection direction = OrderDirection.Buy, decimal stop = 95m, decimal target = 110m,
        int conId = 1, decimal quantity = 10m, decimal entry = 100m) => new()
    {
        Account = Account, Instrument = Stock(conId), Direction = direction, Quantity = quantity,
        EntryLimit = entry, StopPrice = stop, TargetPrice = target, GoodTillUtc = Now.AddHours(1)
    };

    /// <summary>
    /// A fee of 0.5 per unit on each side adds 1 per unit for a round trip; that is the "+ 1" in
    /// the worked risk sums below.
    /// </summary>
    private static TradingRiskPolicy Policy => new() { MaxAccountStopRisk = 1000m, EstimatedFeePerUnitPerSide = 0.5m };

    /// <summary>
    /// The ledger's last update is always one second old, while portfolioAge can make only the
    /// portfolio look older; with no arguments, every collection is empty.
    /// </summary>
    private static OrderRiskContext Context(IReadOnlyList<ObservedOrder>? orders = null, IReadOnlyList<OrderIntent>? intents = null,
        IReadOnlyList<AccountPosition>? positions = null, TimeSpan? portfolioAge = null) => new(
        new BrokerSessionSnapshot
        {
            State = BrokerConnectionState.Connected, Host = "127.0.0.1", Port = 7496, ClientId = 1,
            ConnectedAtUtc = Now.AddHours(-1), ManagedAccounts = Account
        },
        new PortfolioSnapshot
        {
            Account = Account, Connection = Connection, State = PortfolioState.Ready, ValuesComplete = true,
            PositionsComplete = true, StartedAtUtc = Now.AddMinutes(-30), LastReceivedAtUtc = Now - (portfolioAge ?? TimeSpan.FromSeconds(1)),
            Positions = positions ?? []
        },
        new TradingLedgerSnapshot
        {
            Account = Account, Connection = Connection, State = TradingLedgerState.Ready, OpenOrdersComplete = true,
            CompletedOrdersComplete = true, ExecutionsComplete = true, StartedAtUtc = Now.AddMinutes(-30),
            LastReceivedAtUtc = Now.AddSeconds(-1), Orders = orders ?? [], Intents = intents ?? []
        },
        [], Now);

    /// <summary>
    /// The intent is in the sent-awaiting-broker state and carries the draft as its plan, so the
    /// evaluators can match it to legs tagged with the same id.
    /// </summary>
    private static OrderIntent Intent(BracketDraft draft) => new()
    {
        Id = "IBI-1",
        State = OrderIntentState.SentAwaitingBroker,
        Plan = new PreparedBracket("IBI-1", draft, new BrokerConnectionIdentity("127.0.0.1", 7496, 1, Now.AddHours(-1)),
            new OrderIdReservation("t", "e", 100, 3, 1)),
        Policy = Policy
    };

    /// <summary>
    /// Order 100 is the entry and has no OCA group, while every other id points at 100 and shares
    /// OCA group IBI-1 with type 2. Total quantity is filled plus remaining, and remaining defaults
    /// to 10 minus filled. A leg with fills reports its limit price, or failing that its stop
    /// price, as the fill price.
    /// </summary>
    private static ObservedOrder Leg(int orderId, string side, string type, decimal? limit, decimal? stop, string status, decimal filled,
        decimal? remaining = null) =>
        new(new BrokerOrder(orderId, 1, 1000 + orderId, orderId == 100 ? 0 : 100, Account, Stock(1), side, type, "GTC",
                filled + (remaining ?? 10m - filled),
                limit, stop, null, "", "IBI-1", status)
            { OcaGroup = orderId == 100 ? "" : "IBI-1", OcaType = orderId == 100 ? 0 : 2, Transmit = true },
            new BrokerOrderStatus(orderId, 1, 1000 + orderId, orderId == 100 ? 0 : 100, status, filled, remaining ?? 10m - filled, null, null, ""),
            true, filled, filled > 0 ? limit ?? stop : null, "");

    /// <summary>
    /// A buy at 100 is refused when the stop sits above the entry or the target equals it; a sell
    /// is refused when the stop sits below the entry.
    /// </summary>
    [Theory]
    [InlineData(OrderDirection.Buy, 95, 110, false)]
    [InlineData(OrderDirection.Buy, 101, 110, true)]
    [InlineData(OrderDirection.Buy, 95, 100, true)]
    [InlineData(OrderDirection.Sell, 105, 90, false)]
    [InlineData(OrderDirection.Sell, 95, 90, true)]
    public void Entry_risk_requires_the_stop_and_target_to_bracket_the_entry(OrderDirection direction, double stop, double target, bool refused)
    {
        var report = OrderRiskValidator.Evaluate(Draft(direction, (decimal)stop, (decimal)target), Policy, Context());

        Assert.Equal(refused, report.Reasons.Contains("The stop and target must bracket the entry in the chosen direction."));
    }

    [Fact]
    public void Entry_risk_refuses_an_expiry_beyond_one_day()
    {
        // Twenty-five hours is past the 24-hour window, while the default of one hour passes.
        var report = OrderRiskValidator.Evaluate(Draft() with { GoodTillUtc = Now.AddHours(25) }, Policy, Context());

        Assert.Contains("Entry expiry must be in the next 24 hours.", report.Reasons);
    }

    [Fact]
    public void Amendment_refuses_a_quantity_repair_mixed_with_a_price_change()
    {
        // The change carries both a new limit price and a new total quantity, so it is rejected
        // before any risk is worked out.
        var change = new OrderAmendmentChange(LimitPrice: 111m, TotalQuantity: 5m);

        var error = Assert.Throws<InvalidOperationException>(() =>
            OrderAmendmentRiskValidator.Validate(Intent(Draft()), 1, change, Context()));
        Assert.Equal("Review price changes separately from exit quantity repair.", error.Message);
    }

    [Fact]
    public void Amendment_admits_a_tighter_stop_on_a_filled_protected_bracket()
    {
        // The liquid-hours window on the test day, read in UTC, contains the 15:00 clock, so the
        // amendment is judged during trading hours.
        var draft = Draft() with { Instrument = Stock(1) with { TimeZoneId = "UTC", LiquidHours = "20250106:1430-20250106:2100" } };
        var stop = Leg(102, "SELL", "STP", null, 95m, "Submitted", 0m);
        ObservedOrder[] legs =
        [
            Leg(100, "BUY", "LMT", 100m, null, "Filled", 10m),
            Leg(101, "SELL", "LMT", 110m, null, "Submitted", 0m),
            stop with { Order = stop.Order with { NativeParametersFingerprint = "native-v1:" + new string('0', 64) } }
        ];
        // A live, unhalted quote with a one-cent spread around the entry gives the validator
        // current market evidence.
        var quote = new QuoteTick { TimestampUtc = Now, Bid = 99.9m, Ask = 100.1m, BidSize = 100m, AskSize = 100m, HaltState = TradingHaltState.NotHalted };
        var market = new InstrumentRuntimeState
        {
            Instrument = draft.Instrument, IsSubscribed = true, Quote = quote, QuoteStatus = new() { State = InstrumentFeedStateKind.Live }
        };
        // The position of 10 at 100 matches the filled entry, so the open exposure is explained by
        // this bracket.
        var context = Context(legs, [Intent(draft)], [new AccountPosition(Stock(1), 10m, 100m, Now)]) with { Market = [market] };

        // Open 10 filled at 100 with the stop moved up to 96: 10 × (4 + 1) = 50.
        Assert.Equal(50m, OrderAmendmentRiskValidator.Validate(Intent(draft), 2, new OrderAmendmentChange(StopPrice: 96m), context));
    }

    [Theory]
    [InlineData(0, "Submitted", BracketProtectionState.Protected, 10)]
    [InlineData(4, "Submitted", BracketProtectionState.Protected, 6)]
    [InlineData(0, "Cancelled", BracketProtectionState.NotProtected, 10)]
    public void Bracket_protection_follows_the_net_fills_and_the_working_stop(int targetFilled, string stopStatus,
        BracketProtectionState expected, int open)
    {
        // The entry filled 10; each case varies how much of the target has filled and whether the
        // stop is still working.
        ObservedOrder[] legs =
        [
            Leg(100, "BUY", "LMT", 100m, null, "Filled", 10m),
            Leg(101, "SELL", "LMT", 110m, null, "Submitted", targetFilled),
            // An OCA fill of the target reduces the working stop to the remaining exposure.
            Leg(102, "SELL", "STP", null, 95m, stopStatus, 0m, 10m - targetFilled)
        ];

        // With no target fill, 10 stays open; after 4 fill on the target, 6 stay open; a cancelled
        // stop leaves all 10 unprotected.
        var assessment = BracketProtectionEvaluator.Evaluate(Intent(Draft()), Context(legs).Ledger);

        Assert.Equal(expected, assessment.State);
        Assert.Equal(open, assessment.OpenQuantity);
    }

    [Fact]
    public void Bracket_protection_never_reads_a_missing_leg_as_cancelled()
    {
        // Only the entry and target legs are present, so the stop's state is unknown rather than
        // cancelled.
        ObservedOrder[] legs = [Leg(100, "BUY", "LMT", 100m, null, "Filled", 10m), Leg(101, "SELL", "LMT", 110m, null, "Submitted", 0m)];

        var assessment = BracketProtectionEvaluator.Evaluate(Intent(Draft()), Context(legs).Ledger);

        Assert.Equal(BracketProtectionState.Indeterminate, assessment.State);
        Assert.Null(assessment.OpenQuantity);
    }

    [Fact]
    public void Account_stop_risk_adds_open_brackets_earlier_proposals_and_the_new_entry()
    {
        ObservedOrder[] legs =
        [
            Leg(100, "BUY", "LMT", 100m, null, "Filled", 10m),
            Leg(101, "SELL", "LMT", 110m, null, "Submitted", 0m),
            Leg(102, "SELL", "STP", null, 96m, "Submitted", 0m)
        ];
        // The open bracket's stop is at 96 rather than the draft's 95, so its existing risk comes
        // from the working leg.
        var context = Context(legs, [Intent(Draft())], [new AccountPosition(Stock(1), 10m, 100m, Now)]);
        // This earlier proposal is counted as reserved risk next to the open bracket.
        var earlier = Draft(conId: 3, quantity: 5m, entry: 50m, stop: 48m, target: 55m);

        // The new entry is 10 at 100 with stop 95, so its risk is 10 × (5 + 1) = 60, and the total
        // is 50 + 15 + 60 = 125.
        var evidence = AccountStopRiskCalculator.Evaluate(Draft(conId: 2), Policy, context, 60m, [earlier]);

        // Open 10 at 100 with its working stop at 96: 10 × (4 + 1) = 50. Earlier 5 at 50, stop 48: 5 × (2 + 1) = 15.
        Assert.True(evidence.Complete, string.Join(" ", evidence.Reasons));
        Assert.Equal((50m, 15m, 125m), (evidence.ExistingRisk!.Value, evidence.ReservedRisk!.Value, evidence.TotalRisk!.Value));
        // The contract is also expected to accept complete evidence that has these amounts.
        AccountStopRiskContract.Validate(evidence);
    }

    [Fact]
    public void Account_stop_risk_is_unknown_for_a_position_no_bracket_explains()
    {
        // A position in instrument 7 matches no order or intent, so its stop risk cannot be known.
        var context = Context(positions: [new AccountPosition(Stock(7), 3m, 20m, Now)]);

        var evidence = AccountStopRiskCalculator.Evaluate(Draft(), Policy, context, 60m);

        Assert.False(evidence.Complete);
        Assert.Null(evidence.TotalRisk);
        // Incomplete evidence with a null total must still pass the contract check.
        AccountStopRiskContract.Validate(evidence);
    }

    [Fact]
    public void Captured_risk_inputs_keep_each_quote_update_time()
    {
        // The state's last update is five minutes older than the clock, so a copy that took the
        // current time would fail.
        var state = new InstrumentRuntimeState { Instrument = Stock(1), LastUpdatedUtc = Now.AddMinutes(-5) };

        var captured = OrderRiskInputs.Capture(Context() with { Market = [state] });

        Assert.Equal(Now.AddMinutes(-5), Assert.Single(captured.Market).LastUpdatedUtc);
    }

    [Fact]
    public async Task Trading_capture_keeps_streaming_when_an_unreported_account_is_requested()
    {
        // The wait loop below has no timeout of its own and ends only through this test's
        // cancellation token.
        var token = TestContext.Current.CancellationToken;
        await using var service = new TradingObservationService(new TradingBroker(), new TradingJournal());
        await service.ObserveAsync(Account, token);
        while (service.Snapshot.State != TradingLedgerState.Ready) await Task.Delay(10, token);

        // DU9 is not among the broker's managed accounts, so the request is refused.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.ObserveAsync("DU9", token));

        // The refused request must leave the DU1 stream ready and record no error.
        Assert.Equal(TradingLedgerState.Ready, service.Snapshot.State);
        Assert.Null(service.LastError);
    }

    [Fact]
    public void Trade_accounting_matches_closing_fills_first_in_first_out()
    {
        // Each fill is first seen one minute after its execution time, and it gets an ordinal that
        // gives the order in which it was observed.
        ObservedExecution Fill(string id, string side, decimal quantity, decimal price, int minute, int ordinal) =>
            new(new BrokerExecution(id, 1, 1, 1, Account, Stock(1), side, quantity, price,
                Now.AddMinutes(minute).ToString("yyyy-MM-ddTHH:mm:ssK"), "SMART", ""), null, false)
            { FirstReceivedAtUtc = Now.AddMinutes(minute + 1), FirstObservationOrdinal = ordinal };
        var ledger = Context().Ledger with
        {
            Executions = [Fill("E1", "BOT", 4m, 100m, -30, 1), Fill("E2", "BOT", 2m, 101m, -20, 2), Fill("E3", "SLD", 5m, 105m, -10, 3)]
        };

        // The ledger is taken to be flat before E1, so the two buys open lots and the sale closes
        // them.
        var report = TradeAccounting.Build(ledger, new TradeAccountingConfiguration { AssumeFlatBeforeFirstExecution = true }, "test");

        // The sale of 5 first closes all 4 from E1 for (105 − 100) × 4 = 20, then 1 of E2's 2 for
        // (105 − 101) × 1 = 4.
        Assert.Equal([("E1", 4m, 20m), ("E2", 1m, 4m)],
            report.ClosedLots.Select(lot => (lot.OpeningExecutionId, lot.SignedQuantity, lot.GrossProfit)));
        var remaining = Assert.Single(report.OpenLots);
        // One unit of E2 at 101 is left open.
        Assert.Equal(("E2", 1m, 101m), (remaining.ExecutionId, remaining.SignedQuantity, remaining.Price));
    }

    /// <summary>A connected broker reporting DU1 whose trading snapshot completes at once.</summary>
    private sealed class TradingBroker : IBrokerTradingClient
    {
        /// <summary>
        /// The channel is unbounded, so TryWrite always succeeds and the three completion events
        /// queue up before anyone reads them.
        /// </summary>
        private readonly Channel<TradingEvent> _events = Channel.CreateUnbounded<TradingEvent>();
        public BrokerSessionSnapshot Snapshot { get; } = new()
        {
            State = BrokerConnectionState.Connected, Host = "127.0.0.1", Port = 7496, ClientId = 1, ConnectedAtUtc = Now, ManagedAccounts = Account
        };
        public IAsyncEnumerable<TradingEvent> ReadTradingEventsAsync(CancellationToken cancellationToken = default) => _events.Reader.ReadAllAsync(cancellationToken);
        public Task StopObservingTradingAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        /// <summary>
        /// All three completion kinds are written at once with the caller's account and generation,
        /// so the service can reach Ready without any order data.
        /// </summary>
        public Task ObserveTradingAsync(string account, string generation, CancellationToken cancellationToken = default)
        {
            foreach (var kind in new[] { TradingEventKind.OpenOrdersComplete, TradingEventKind.ExecutionsComplete, TradingEventKind.CompletedOrdersComplete })
                _events.Writer.TryWrite(new TradingEvent { Kind = kind, Account = account, Generation = generation });
            return Task.CompletedTask;
        }
    }

    private sealed class TradingJournal : ITradingStore
    {
        /// <summary>
        /// The list serves as its own lock for both appends and reads.
        /// </summary>
        private readonly List<TradingJournalEntry> _entries = [];
        public Task AppendAsync(TradingEvent item, CancellationToken cancellationToken = default)
        {
            // Entries are numbered from 1 in the order they are appended, with the count taken
            // under the lock.
            lock (_entries) _entries.Add(new(_entries.Count + 1, item));
            return Task.CompletedTask;
        }
        public async IAsyncEnumerable<TradingJournalEntry> ReadAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            TradingJournalEntry[] entries;
            // Reading copies the list under the lock and yields outside it, so entries appended
            // during enumeration are not seen.
            lock (_entries) entries = [.. _entries];
            foreach (var entry in entries) yield return entry;
            // This gives the async iterator an await.
            await Task.CompletedTask;
        }
    }
}
