using System.Net;
using System.Net.Sockets;
using IbGateway;
using TALRIVO.Domain;
using TALRIVO.IB.Session;
using TALRIVO.IB.Transport.Official;
using Xunit;

namespace TALRIVO.Tests.IB;

/// <summary>The stand-in gateway on a free loopback port, shared by the tests of this class.</summary>
public sealed class StandInGateway : IDisposable
{
    public GatewayServer Server { get; } = new();
    public StandInGateway() => Server.Start(0);
    public void Dispose() => Server.Stop();
}

/// <summary>
/// All tests share one gateway, so each connects with its own client id and order keys never
/// collide.
/// </summary>
public sealed class OfficialBrokerSessionClientTests(StandInGateway gateway) : IClassFixture<StandInGateway>
{
    private static CancellationToken Token => TestContext.Current.CancellationToken;

    private async Task<OfficialBrokerSessionClient> ConnectAsync(int clientId)
    {
        var client = new OfficialBrokerSessionClient();
        await client.ConnectAsync(new BrokerSessionOptions { Host = "127.0.0.1", Port = gateway.Server.Port, ClientId = clientId }, Token);
        return client;
    }

    private static async Task<T> FirstAsync<T>(IAsyncEnumerable<T> source, Func<T, bool> match)
    {
        // Linked to the test's token so cancelling the run still stops the read. The 20 s cap
        // fails a stream that never yields instead of hanging.
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(Token);
        timeout.CancelAfter(TimeSpan.FromSeconds(20));
        await foreach (var item in source.WithCancellation(timeout.Token))
            if (match(item)) return item;
        // The stream completed without a matching item.
        throw new InvalidOperationException("The stream ended.");
    }

    private static ResolvedInstrument Stock(string symbol) =>
        new() { Symbol = symbol, SecurityType = "STK", Exchange = "SMART", Currency = "USD" };

    [Fact]
    public async Task SessionFindsAnInstrumentAndStreamsItsQuotesDepthAndBars()
    {
        await using var client = await ConnectAsync(11);
        Assert.Equal(BrokerConnectionState.Connected, client.Snapshot.State);
        Assert.Equal(PaperAccount.Id, client.Snapshot.ManagedAccounts);

        var found = await client.SearchAsync("MSFT", Token);
        var instrument = await client.ResolveAsync(found.Single(item => item.Symbol == "MSFT"), Token);
        Assert.Equal("MICROSOFT CORP", instrument.LongName);
        Assert.True(instrument.ConId > 0);

        var subscription = await client.SubscribeAsync(instrument, Token);
        Assert.All(subscription.Feeds, feed => Assert.Equal(BrokerFeedSubscriptionState.Accepted, feed.State));
        // Early ticks may carry only one side, so the wait is for both a bid and an ask.
        var quote = await FirstAsync(client.ReadQuoteTicksAsync(Token), tick => tick.Bid > 0 && tick.Ask > 0);
        Assert.Equal(instrument.StableKey, quote.InstrumentKey);
        Assert.True(quote.Ask > quote.Bid);
        // Waits for a full ten-level book with size on both sides of every level.
        var book = await FirstAsync(client.ReadMarketDepthAsync(Token), depth => depth.Levels.Count == 10 && depth.Levels.All(level => level.BidSize > 0 && level.AskSize > 0));
        Assert.True(book.Levels[0].AskPrice > book.Levels[0].BidPrice);

        // The end is rounded down to a 5-second boundary and moved 10 s back, so every bar in the
        // minute is complete. For example 1 000 003 becomes 999 990.
        var end = DateTimeOffset.FromUnixTimeSeconds(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 5 * 5 - 10);
        var bars = await client.BackfillHistoricalRealtimeBarsAsync(instrument, new HistoricalRealtimeBarBackfillRequest
        {
            InstrumentKey = instrument.StableKey, EndTimestampUtc = end, Duration = TimeSpan.FromMinutes(1), BarSize = "5 secs", WhatToShow = "TRADES"
        }, Token);
        // One minute of 5-second bars is 12 bars, and the last one starts 5 s before the end.
        Assert.Equal(12, bars.Count);
        Assert.Equal(end.AddSeconds(-5), bars[^1].TimestampUtc);
        Assert.All(bars, bar => Assert.True(bar.High >= bar.Low && bar.Volume > 0));
    }

    [Fact]
    public async Task BracketOnThePaperAccountFillsItsEntryAndOpensThePosition()
    {
        await using var client = await ConnectAsync(12);
        var account = client.Snapshot.ManagedAccounts;
        await client.ObserveTradingAsync(account, "trading-1", Token);
        await client.SubscribePortfolioAsync(account, "portfolio-1", Token);
        var instrument = await client.ResolveAsync(Stock("NVDA"), Token);
        await client.SubscribeAsync(instrument, Token);
        var quote = await FirstAsync(client.ReadQuoteTicksAsync(Token), tick => tick.Ask > 0);

        var reservation = await client.ReserveBracketIdsAsync(Token);
        // An entry limit above the ask fills the buy at once, with the stop below and the target
        // above it.
        var plan = new PreparedBracket("IBD-test", new BracketDraft
        {
            Account = account, Instrument = instrument, Direction = OrderDirection.Buy, Quantity = 10,
            EntryLimit = quote.Ask + 1, StopPrice = quote.Ask - 5, TargetPrice = quote.Ask + 5, GoodTillUtc = DateTimeOffset.UtcNow.AddHours(1)
        }, BrokerConnectionIdentity.From(client.Snapshot), reservation);
        Assert.True(client.IsReservationCurrent(plan));
        await client.SendBracketAsync(plan, Token);
        // Sending consumes the reservation; the same plan can no longer be sent.
        Assert.False(client.IsReservationCurrent(plan));

        var fill = await FirstAsync(client.ReadTradingEventsAsync(Token), item => item.Kind == TradingEventKind.Execution);
        Assert.Equal((reservation.FirstOrderId, 10m, "BOT", "IBD-test"), (fill.Execution!.OrderId, fill.Execution.Quantity, fill.Execution.Side, fill.Execution.OrderReference));
        // The stop carries the third id of the reserved block and stays submitted while the entry
        // fills.
        var stop = await FirstAsync(client.ReadTradingEventsAsync(Token), item => item.Order is { Status: "Submitted" } order && order.OrderId == reservation.FirstOrderId + 2);
        // The stop hangs under the entry and shares the plan's reference as its OCA group. The
        // generation tag comes from ObserveTradingAsync.
        Assert.Equal(("STP", quote.Ask - 5, reservation.FirstOrderId, "IBD-test", "trading-1"),
            (stop.Order!.OrderType, stop.Order.StopPrice, stop.Order.ParentId, stop.Order.OcaGroup, stop.Generation));
        var position = await FirstAsync(client.ReadPortfolioEventsAsync(Token), item => item.Kind == PortfolioEventKind.Position && item.Position!.Instrument.ConId == instrument.ConId);
        // The position event carries the tag passed to SubscribePortfolioAsync.
        Assert.Equal((10m, "portfolio-1"), (position.Position!.Quantity, position.Generation));
    }

    [Fact]
    public async Task ReleasedReservationIsNotSent()
    {
        await using var client = await ConnectAsync(13);
        var instrument = await client.ResolveAsync(Stock("AMZN"), Token);
        var reservation = await client.ReserveBracketIdsAsync(Token);
        var plan = new PreparedBracket("IBD-released", new BracketDraft { Account = client.Snapshot.ManagedAccounts, Instrument = instrument, Quantity = 1 },
            BrokerConnectionIdentity.From(client.Snapshot), reservation);
        client.ReleaseReservation(reservation);
        // After release the send throws, and the gateway below holds no order under that id for
        // this client.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.SendBracketAsync(plan, Token));
        Assert.DoesNotContain(gateway.Server.Account.Orders.Keys, key => key.OrderId == reservation.FirstOrderId && key.ClientId == 13);
    }

    [Fact]
    public async Task TradingPermissionFollowsTheLivePaperConnectionOnly()
    {
        await using var client = await ConnectAsync(16);
        var session = client.Snapshot;
        Assert.Equal(BrokerAccountKind.Paper, session.AccountKind);
        // An identity naming another client id is refused, and writes stay off.
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.SetApiWritesEnabledAsync(
            BrokerConnectionIdentity.From(session) with { ClientId = 99 }, session.ManagedAccounts, true, Token));
        Assert.False(client.Snapshot.ApiWriteRequestsAllowed);
        await client.SetApiWritesEnabledAsync(BrokerConnectionIdentity.From(session), session.ManagedAccounts, true, Token);
        // Writes are allowed on the paper account while the real-account flag stays false.
        Assert.Equal((true, false, ApiWriteAccessCheck.Allowed), (client.Snapshot.ApiWriteRequestsAllowed, client.Snapshot.RealAccountApiWritesEnabled, client.Snapshot.ApiWriteAccessCheck));
        await client.DisconnectAsync(Token);
        // Disconnecting withdraws the permission.
        Assert.False(client.Snapshot.ApiWriteRequestsAllowed);
    }

    [Fact]
    public async Task RefusedConnectionAndUnknownContractEndInRequestErrors()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        await using var refused = new OfficialBrokerSessionClient();
        var connectError = await Assert.ThrowsAsync<OfficialIbRequestException>(() =>
            refused.ConnectAsync(new BrokerSessionOptions { Host = "127.0.0.1", Port = closedPort, ClientId = 14 }, Token));
        // The TWS API's code for a failed connect, and 200 below for an unknown security
        // definition.
        Assert.Equal(502, connectError.ErrorCode);
        Assert.Equal(BrokerConnectionState.Faulted, refused.Snapshot.State);

        await using var client = await ConnectAsync(15);
        var resolveError = await Assert.ThrowsAsync<OfficialIbRequestException>(() => client.ResolveAsync(Stock("NOSUCH"), Token));
        Assert.Equal(200, resolveError.ErrorCode);
    }
}
