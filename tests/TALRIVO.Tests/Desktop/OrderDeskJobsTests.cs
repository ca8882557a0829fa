using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using DorneRa.Desktop;
using IbGateway;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using static TALRIVO.Tests.Desktop.GatewayWorkspace;

namespace TALRIVO.Tests.Desktop;

/// <summary>
/// The trading jobs behind the gate, from the main window connected to the gateway stand-in: the
/// Accounts, Trading, order desk and equity windows, driven through their own handlers.
/// </summary>
public sealed class OrderDeskJobsTests
{
    private static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(target)!;

    /// <summary>Runs a button's handler; on windows that run one action at a time, waits until it is done.</summary>
    private static Task Click(object target, string handler)
    {
        target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(target, [target, new RoutedEventArgs()]);
        Dispatcher.UIThread.RunJobs();
        var busy = target.GetType().GetField("_busy", BindingFlags.Instance | BindingFlags.NonPublic);
        return Until(() => busy?.GetValue(target) is not true);
    }

    private static T Open<T>(Window owner, string handler) where T : Window
    {
        _ = Click(owner, handler);
        return owner.OwnedWindows.OfType<T>().Single();
    }

    /// <summary>As a user: Accounts, Load account; Trading, Refresh orders; both snapshots complete.</summary>
    private static async Task<OrderCommandService> LoadAccountAsync(GatewayWorkspace workspace)
    {
        var orders = Field<OrderCommandService>(workspace.Window, "_orderCommands");
        var portfolio = Open<PortfolioWindow>(workspace.Window, "OnOpenPortfolio");
        await Until(() => portfolio.AccountInput.SelectedItem is string);
        await Click(portfolio, "LoadAccount");
        var trading = Open<TradingWindow>(workspace.Window, "OnOpenTrading");
        await Until(() => trading.AccountInput.SelectedItem is string);
        await Click(trading, "Observe");
        await Until(() => orders.GetContext() is { Portfolio.State: PortfolioState.Ready, Ledger.State: TradingLedgerState.Ready });
        return orders;
    }

    /// <summary>A buy bracket from the order desk, its entry limit this far below the ask.</summary>
    private static async Task<(OrderDeskWindow Desk, OrderCommandService Orders, string Id)> SendBracketAsync(GatewayWorkspace workspace, decimal belowAsk)
    {
        var orders = await LoadAccountAsync(workspace);
        var desk = Open<OrderDeskWindow>(workspace.Window, "OnOpenOrderDesk");
        await Until(() => desk.InstrumentInput.SelectedItem is ResolvedInstrument && orders.GetContext().Market.Any(m => m.Quote?.Ask > 0));
        await Click(desk, "UseMarketPrice");
        var entry = desk.EntryInput.Value!.Value - belowAsk;
        (desk.EntryInput.Value, desk.QuantityInput.Value, desk.StopInput.Value, desk.TargetInput.Value) = (entry, 10, entry - 2, entry + 3);
        (desk.OrderNotionalInput.Value, desk.GrossInput.Value, desk.RiskInput.Value, desk.LossInput.Value, desk.FundsInput.Value, desk.SlotsInput.Value) = (10000, 50000, 100, 1000, 1000, 5);
        await Click(desk, "Prepare");
        await Until(() => desk.IntentInput.SelectedItem is not null);
        desk.TypedAccountInput.Text = PaperAccount.Id;
        desk.PaperConfirmation.IsChecked = true;
        await Click(desk, "ConfirmPaperSession");
        await Click(desk, "Send");
        await Until(() => orders.GetContext().Ledger.Intents.Count == 1);
        var id = orders.GetContext().Ledger.Intents[0].Id;
        await Until(() => Entry(orders, id) is not null);
        return (desk, orders, id);
    }

    /// <summary>Trading window: Refresh orders from IB, until the fresh snapshot is complete.</summary>
    private static async Task RefreshOrdersAsync(GatewayWorkspace workspace, OrderCommandService orders)
    {
        var started = orders.GetContext().Ledger.StartedAtUtc;
        await Click(workspace.Window.OwnedWindows.OfType<TradingWindow>().Single(), "Observe");
        await Until(() => orders.GetContext().Ledger is { State: TradingLedgerState.Ready } ledger && ledger.StartedAtUtc > started);
    }

    /// <summary>Cancellation tab: prepare, confirm and send the cancel of one bracket leg (0 entry, 1 target, 2 stop).</summary>
    private static async Task CancelLegAsync(OrderDeskWindow desk, OrderCommandService orders, int leg)
    {
        (desk.CancelLegInput.SelectedIndex, desk.CancelLinkedRisk.IsChecked) = (leg, true);
        await Click(desk, "OnPerformAction1Click");
        await Until(() => orders.GetContext().Ledger.Cancellations.Any(c => c.State == OrderCancellationState.Prepared));
        (desk.CancelTypedAccountInput.Text, desk.CancelPaperConfirmation.IsChecked) = (PaperAccount.Id, true);
        await Click(desk, "ConfirmCancelPaperSession");
        await Click(desk, "SendCancellation");
    }

    private static ObservedOrder? Entry(OrderCommandService orders, string id) =>
        orders.GetContext().Ledger.Orders.SingleOrDefault(o => o.Order.OrderReference == id && o.Order.ParentId == 0);

    /// <summary>The Accounts window loads the paper account, Ready, with its position and values.</summary>
    [AvaloniaFact]
    public async Task AccountsWindowLoadsTheAccountWithItsPositions()
    {
        using var workspace = await OpenAsync("AAPL");
        var listing = workspace.Gateway.Market.Find(1001)!;
        workspace.Gateway.Account.Fill(new PaperOrder { Listing = listing, Order = new IBApi.Order { Action = "BUY", TotalQuantity = 5 } }, 190, DateTimeOffset.UtcNow);
        var portfolio = Open<PortfolioWindow>(workspace.Window, "OnOpenPortfolio");
        await Until(() => portfolio.AccountInput.SelectedItem is string);
        await Click(portfolio, "LoadAccount");
        await Until(() => portfolio.Details.PositionsList.ItemCount == 1 && portfolio.Details.ValuesList.ItemCount > 0);
        Assert.Equal(5, Field<PortfolioService>(portfolio, "_service").Snapshot.Positions.Single().Quantity);
    }

    /// <summary>A bracket sent from the order desk fills its entry and leaves its target and stop working.</summary>
    [AvaloniaFact]
    public async Task OrderDeskSendsABracketThatFills()
    {
        using var workspace = await OpenAsync("AAPL");
        var (_, orders, id) = await SendBracketAsync(workspace, 0);
        await Until(() => Entry(orders, id)?.LastStatus?.Status == "Filled"
            && orders.GetContext().Ledger.Orders.Count(o => o.Order.ParentId > 0 && o.LastStatus?.Status == "Submitted") == 2);
    }

    /// <summary>A working entry is amended to a new limit at the broker, reconciled, then cancelled.</summary>
    [AvaloniaFact]
    public async Task WorkingEntryIsAmendedThenCancelled()
    {
        using var workspace = await OpenAsync("AAPL");
        var (desk, orders, id) = await SendBracketAsync(workspace, 1);
        await Until(() => Entry(orders, id)?.LastStatus?.Status == "Submitted");
        var limit = Entry(orders, id)!.Order.LimitPrice!.Value - 0.5m;
        (desk.AmendLegInput.SelectedIndex, desk.AmendLimitInput.Value, desk.AmendLinkedRisk.IsChecked) = (0, limit, true);
        await Click(desk, "PrepareAmendment");
        await Until(() => desk.AmendmentInput.SelectedItem is not null);
        (desk.AmendTypedAccountInput.Text, desk.AmendPaperConfirmation.IsChecked) = (PaperAccount.Id, true);
        await Click(desk, "ArmAmendment");
        await Click(desk, "SendAmendment");
        await Until(() => Entry(orders, id)?.Order.LimitPrice == limit);
        await RefreshOrdersAsync(workspace, orders);
        await Click(desk, "ReconcileAmendment");
        await Until(() => orders.GetContext().Ledger.Amendments.All(a => !a.IsPending));
        await CancelLegAsync(desk, orders, 0);
        await Until(() => Entry(orders, id)?.LastStatus?.Status == "Cancelled");
    }

    /// <summary>
    /// A filled bracket is liquidated from the desk as its rules ask: reconciled, its target then
    /// its stop cancelled and reconciled, then a market exit of the whole exposure; the account is flat.
    /// </summary>
    [AvaloniaFact]
    public async Task FilledBracketIsLiquidated()
    {
        using var workspace = await OpenAsync("AAPL");
        var (desk, orders, id) = await SendBracketAsync(workspace, 0);
        await Until(() => Entry(orders, id)?.LastStatus?.Status == "Filled");
        await RefreshOrdersAsync(workspace, orders);
        await Click(desk, "Reconcile");
        await Until(() => orders.GetContext().Ledger.Intents.Single().State == OrderIntentState.Reconciled);
        foreach (var leg in new[] { 1, 2 })
        {
            await CancelLegAsync(desk, orders, leg);
            await Until(() => orders.GetContext().Ledger.Orders.Count(o => o.LastStatus?.Status == "Cancelled") == leg);
            await RefreshOrdersAsync(workspace, orders);
            await Click(desk, "ReconcileCancellation");
            await Until(() => !orders.GetContext().Ledger.Cancellations.Any(c => c.IsPending));
        }
        await Click(desk, "UseFullLiquidationQuantity");
        desk.LiquidationRisk.IsChecked = true;
        await Click(desk, "OnPerformAction5Click");
        await Until(() => desk.LiquidationInput.SelectedItem is not null);
        (desk.LiquidationTypedAccount.Text, desk.LiquidationPaper.IsChecked) = (PaperAccount.Id, true);
        await Click(desk, "OnConfirmLiquidationPaperClick");
        await Click(desk, "SendLiquidation");
        await Until(() => orders.GetContext().Ledger.Orders.Any(o => o.Order.OrderType == "MKT" && o.LastStatus?.Status == "Filled")
            && orders.GetContext().Portfolio.Positions.All(p => p.Quantity == 0));
    }

    /// <summary>A ticket the risk limits refuse is journaled as a refusal; submissions stay possible.</summary>
    [AvaloniaFact]
    public async Task RefusedTicketIsJournaled()
    {
        using var workspace = await OpenAsync("AAPL");
        var orders = await LoadAccountAsync(workspace);
        var desk = Open<OrderDeskWindow>(workspace.Window, "OnOpenOrderDesk");
        await Until(() => desk.InstrumentInput.SelectedItem is ResolvedInstrument);
        await Click(desk, "Prepare");
        var trading = workspace.Window.OwnedWindows.OfType<TradingWindow>().Single();
        await Until(() => orders.GetContext().Ledger.RiskRejections.Count == 1 && trading.Details.RiskRefusalsList.ItemCount == 1);
        Assert.DoesNotContain("could not be recorded", desk.StatusLabel.Text);
    }

    /// <summary>Selecting an order in the Trading window shows its details (and no longer recurses).</summary>
    [AvaloniaFact]
    public async Task TradingWindowSelectsAnOrder()
    {
        using var workspace = await OpenAsync("AAPL");
        await SendBracketAsync(workspace, 0);
        var trading = workspace.Window.OwnedWindows.OfType<TradingWindow>().Single();
        await Until(() => trading.Details.OrdersList.ItemCount == 3);
        trading.Details.OrdersList.SelectedIndex = 0;
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("Trade_CS_Account_0_client_ID", trading.Details.OrderDetail.Text);
    }

    /// <summary>
    /// After a filled bracket, the Accounts window's equity history reconstructs the captured
    /// NetLiquidation observations, and the performance study estimates over them.
    /// </summary>
    [AvaloniaFact]
    public async Task EquityHistoryHasObservations()
    {
        using var workspace = await OpenAsync("AAPL");
        var (_, orders, id) = await SendBracketAsync(workspace, 0);
        await Until(() => Entry(orders, id)?.LastStatus?.Status == "Filled");
        var portfolio = workspace.Window.OwnedWindows.OfType<PortfolioWindow>().Single();
        await Until(() => portfolio.Details.EquityHistoryButton.IsEnabled);
        await Click(portfolio.Details, "OpenEquityHistory");
        await Until(() => portfolio.OwnedWindows.OfType<PortfolioEquityWindow>().Any());
        var equity = portfolio.OwnedWindows.OfType<PortfolioEquityWindow>().Single();
        await Click(equity, "Reconstruct");
        await Until(() => equity.JsonButton.IsEnabled);
        var report = Field<PortfolioEquityReport>(equity, "_report");
        Assert.True(report.Points.Count >= 2, report.Status);
        await Click(equity, "OpenPerformance");
        var performance = equity.OwnedWindows.OfType<PortfolioPerformanceWindow>().Single();
        (performance.EvidenceInput.Text, performance.CompleteInput.IsChecked) = ("Paper account: no deposits or withdrawals.", true);
        await Click(performance, "Calculate");
        await Until(() => performance.ExportButton.IsEnabled);
    }
}
