using Xunit;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using DorneRa.Desktop.Controls;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Tests.Desktop;

public sealed class ControlsTests
{
    /// <summary>
    /// A EUR stock; the fee currency is set per execution.
    /// </summary>
    private static readonly ResolvedInstrument Stock = new() { ConId = 11, Symbol = "AAA", DisplaySymbol = "AAA", SecurityType = "STK", Currency = "EUR" };

    /// <summary>
    /// Each execution buys 4 shares at 5; only the fee, its currency and whether it is superseded
    /// vary.
    /// </summary>
    private static ObservedExecution Execution(string id, string currency, decimal fee, bool superseded) => new(
        new BrokerExecution(id, 7, 1, 70, "DU1", Stock, "BOT", 4m, 5m, "20250102 10:00:00", "SMART", ""),
        new BrokerCommission(id, fee, currency, null), superseded);

    /// <summary>
    /// The trading view lists the ledger's orders and executions; its fees sum the current
    /// executions per currency (a superseded one adds no currency) and end with the pending line.
    /// </summary>
    [AvaloniaFact]
    public void TradingViewRendersLedgerOrdersExecutionsAndCurrentFees()
    {
        var order = new BrokerOrder(7, 1, 70, 0, "DU1", Stock, "BUY", "LMT", "DAY", 10m, 5m, null, null, "", "", "Submitted");
        var view = new TradingView();
        // Shown so the lists are attached and report item counts.
        new Window { Content = view }.Show();

        view.Render(new TradingLedgerSnapshot
        {
            Account = "DU1",
            Connection = "paper",
            Orders = [new ObservedOrder(order, new BrokerOrderStatus(7, 1, 70, 0, "Submitted", 4m, 6m, 5m, 5m, ""), true, 4m, 5m, "")],
            Executions = [Execution("E1", "EUR", 1.5m, false), Execution("E0", "USD", 9m, true)]
        });

        Assert.Equal(1, view.OrdersList.ItemCount);
        // Both executions are listed, superseded or not.
        Assert.Equal(2, view.ExecutionsList.ItemCount);
        // 2 fee lines: EUR 1.5 and the pending line; the superseded USD 9 adds none.
        Assert.Equal(2, view.FeesList.ItemCount);
    }

    /// <summary>The trade-accounting pane's JSON export is a reconstruction that verifies against its own inputs.</summary>
    [AvaloniaFact]
    public async Task TradeAccountingJsonExportVerifies()
    {
        var ledger = new TradingLedgerSnapshot { Account = "DU1", Connection = "paper", Executions = [Execution("E1", "EUR", 1.5m, false)] };
        // With one execution there is no earlier position, so it is assumed flat.
        var report = TradeAccounting.Build(ledger, new TradeAccountingConfiguration { AssumeFlatBeforeFirstExecution = true }, "test");
        var path = Path.Combine(Directory.CreateTempSubdirectory("talrivo-accounting-").FullName, "report.json");

        await new TradeAccountingView().PublishReportAsync(path, report, csv: false);

        await using var input = File.OpenRead(path);
        var read = await TradeAccountingExport.ReadVerifiedAsync(input);
        // The same input hash proves the file was read back from the same inputs.
        Assert.Equal(report.InputSha256, read.InputSha256);
    }

    /// <summary>The market analysis view (built by the older tree's code) projects the observed stocks into its table.</summary>
    [AvaloniaFact]
    public void MarketAnalysisProjectsObservedStocksIntoItsTable()
    {
        var view = new MarketAnalysisView();
        new Window { Content = view }.Show();
        var now = DateTimeOffset.UtcNow;
        InstrumentRuntimeState State(int conId, string symbol) => new()
        {
            Instrument = Stock with { ConId = conId, Symbol = symbol, DisplaySymbol = symbol },
            Quote = new QuoteTick { Last = 10m, Bid = 9.9m, Ask = 10.1m, PreviousClose = 9.5m, TimestampUtc = now }
        };

        view.Update([State(1, "AAA"), State(2, "BBB")], now);
        // The projection finishes asynchronously; up to 200 polls 10 ms apart, about 2 s, each
        // draining the UI dispatcher.
        for (var i = 0; i < 200 && !view.IsProjectionReady; i++)
        {
            Thread.Sleep(10);
            Dispatcher.UIThread.RunJobs();
        }

        // One row per observed stock: 2.
        Assert.Equal(2, view.CaptureTableExport().Rows);
    }
}
