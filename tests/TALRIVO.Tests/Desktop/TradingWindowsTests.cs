using Xunit;
using Avalonia.Headless.XUnit;
using DorneRa.Desktop;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.Persistence;

namespace TALRIVO.Tests.Desktop;

public sealed class TradingWindowsTests
{
    private static InstrumentRuntimeState Stock(int conId, string symbol) => new()
    {
        Instrument = new ResolvedInstrument { ConId = conId, Symbol = symbol, DisplaySymbol = symbol, SecurityType = "STK", Currency = "EUR" }
    };

    private static MarketOpportunity Opportunity(InstrumentRuntimeState state, MarketOpportunityState kind, MarketSessionState session) => new()
    {
        InstrumentKey = state.Instrument.StableKey, Symbol = state.Instrument.Symbol, Currency = "EUR",
        SessionState = session, State = kind, Direction = 1
    };

    /// <summary>The desk lists the scan's open-market rows and narrows them to signals on the state filter.</summary>
    [AvaloniaFact]
    public void TradingDeskListsOpenMarketRowsAndFiltersSignals()
    {
        var window = new TradingDeskWindow();
        window.Show();
        InstrumentRuntimeState a = Stock(1, "AAA"), b = Stock(2, "BBB"), c = Stock(3, "CCC");
        window.RenderSnapshot(MarketOpportunitySnapshot.Empty with
        {
            Instruments = [a, b, c],
            Opportunities =
            [
                Opportunity(a, MarketOpportunityState.Candidate, MarketSessionState.Open),
                Opportunity(b, MarketOpportunityState.WaitingForTrigger, MarketSessionState.Open),
                Opportunity(c, MarketOpportunityState.Candidate, MarketSessionState.Closed)
            ]
        });
        // CCC is a candidate, but its session is closed, so only AAA and BBB are listed.
        Assert.Equal(2, window.OpportunityList.ItemCount);

        // Signals keeps the Candidate row and drops the one waiting for a trigger.
        window.StateFilter.SelectedItem = "Signals";
        var row = Assert.Single(window.OpportunityList.Items.OfType<object>());
        Assert.Equal("AAA", ((TradingDeskWindow.Row)row).Opportunity.Symbol);
    }

    /// <summary>A live quote seeds a paper ticket on the order desk: the connected account, the instrument, the side and the bid.</summary>
    [AvaloniaFact]
    public void OrderDeskSeedsPaperTicketFromLiveQuote()
    {
        var now = DateTimeOffset.UtcNow;
        var stock = Stock(1, "AAA") with
        {
            IsSubscribed = true,
            QuoteStatus = new InstrumentFeedStatus { State = InstrumentFeedStateKind.Live },
            Quote = new QuoteTick { TimestampUtc = now, Last = 10.01m, Bid = 10m, Ask = 10.02m, BidSize = 100, AskSize = 200, HaltState = TradingHaltState.NotHalted }
        };
        // The context uses the same now as the quote's timestamp, so the quote has no age at
        // evaluation. DU1 is the only managed account.
        var context = new OrderRiskContext(new BrokerSessionSnapshot { State = BrokerConnectionState.Connected, ManagedAccounts = "DU1" },
            new PortfolioSnapshot(), new TradingLedgerSnapshot(), [stock], now);
        var journal = Path.Combine(Directory.CreateTempSubdirectory("talrivo-orders-").FullName, "trading.sqlite");
        var desk = new OrderDeskWindow(new OrderCommandService(new OfficialBrokerSessionClient(), new SqliteOrderIntentStore(new SqliteTradingStore(journal)), () => context));
        desk.Show();

        // A sell seeds side index 1 and enters at the bid, 10, rather than the last price of 10.01
        // or the ask of 10.02.
        Assert.True(desk.SeedManualQuote(stock.Instrument.StableKey, OrderDirection.Sell));
        Assert.Equal("DU1", desk.AccountInput.SelectedItem);
        Assert.Same(stock.Instrument, desk.InstrumentInput.SelectedItem);
        Assert.Equal(1, desk.SideInput.SelectedIndex);
        Assert.Equal(10m, desk.EntryInput.Value);
    }
}
