using Avalonia.Headless.XUnit;
using DorneRa.Desktop;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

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
        Assert.Equal(2, window.OpportunityList.ItemCount);

        window.StateFilter.SelectedItem = "Signals";
        var row = Assert.Single(window.OpportunityList.Items.OfType<object>());
        Assert.Equal("AAA", ((TradingDeskWindow.Row)row).Opportunity.Symbol);
    }
}
