using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using IBApi;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;
using TALRIVO.IB.Transport.Official;

namespace TALRIVO.IB.Session;

/// <summary>
/// The workstation's broker session over the official IB transport: connection state, contract
/// lookup, market feeds per instrument, historical backfills, bracket orders, and the account and
/// order observations that the portfolio and trading services record.
/// </summary>
public sealed class OfficialBrokerSessionClient : IBrokerSessionClient, IBrokerOrderClient, IBrokerPortfolioClient, IBrokerTradingClient
{
    private readonly OfficialIbTransport _transport = new();
    private readonly CancellationTokenSource _lifetime = new();
    private readonly SemaphoreSlim _connection = new(1, 1);
    private readonly Channel<BrokerSessionSnapshot> _sessionUpdates = Channel.CreateUnbounded<BrokerSessionSnapshot>();
    private readonly Channel<IBrokerDiagnosticsEvent> _diagnostics = Channel.CreateUnbounded<IBrokerDiagnosticsEvent>();
    private readonly Channel<QuoteTick> _quotes = Channel.CreateUnbounded<QuoteTick>();
    private readonly Channel<RealtimeBarSnapshot> _bars = Channel.CreateUnbounded<RealtimeBarSnapshot>();
    private readonly Channel<TradePrint> _trades = Channel.CreateUnbounded<TradePrint>();
    private readonly Channel<MarketDepthSnapshot> _depth = Channel.CreateUnbounded<MarketDepthSnapshot>();
    private readonly Channel<TradingEvent> _tradingEvents = Channel.CreateUnbounded<TradingEvent>();
    private readonly Channel<PortfolioEvent> _portfolioEvents = Channel.CreateUnbounded<PortfolioEvent>();
    /// <summary>
    /// Instrument keys match regardless of case.
    /// </summary>
    private readonly ConcurrentDictionary<string, Subscription> _subscriptions = new(StringComparer.OrdinalIgnoreCase);
    private readonly ConcurrentDictionary<int, Subscription> _byRequest = new();
    private readonly ConcurrentDictionary<string, OrderIdReservation> _reservations = new();
    private BrokerSessionSnapshot _snapshot = new() { State = BrokerConnectionState.Disconnected, StatusMessage = "Disconnected" };
    private string _epoch = "";
    private volatile bool _disconnecting;
    private volatile Observation? _trading;
    private volatile Observation? _portfolio;

    public OfficialBrokerSessionClient()
    {
        var token = _lifetime.Token;
        // Each stream has its own pump task, so one stream's handler runs one item at a time while
        // different streams run concurrently.
        _ = Task.Run(() => PumpAsync(_transport.ReadSessionEventsAsync(token), OnSessionEvent));
        _ = Task.Run(() => PumpAsync(_transport.ReadDiagnosticsAsync(token), item => _diagnostics.Writer.TryWrite(item)));
        _ = Task.Run(() => PumpAsync(_transport.ReadPriceTicksAsync(token), tick => Quote(tick.RequestId, (s, key) => s.Quotes.Apply(key, tick))));
        _ = Task.Run(() => PumpAsync(_transport.ReadSizeTicksAsync(token), tick => Quote(tick.RequestId, (s, key) => s.Quotes.Apply(key, tick))));
        _ = Task.Run(() => PumpAsync(_transport.ReadStringTicksAsync(token), tick => Quote(tick.RequestId, (s, key) => s.Quotes.Apply(key, tick))));
        _ = Task.Run(() => PumpAsync(_transport.ReadGenericTicksAsync(token), tick => Quote(tick.RequestId, (s, key) => s.Quotes.Apply(key, tick))));
        _ = Task.Run(() => PumpAsync(_transport.ReadRealtimeBarsAsync(token), OnBar));
        _ = Task.Run(() => PumpAsync(_transport.ReadTradeTicksAsync(token), OnTrade));
        _ = Task.Run(() => PumpAsync(_transport.ReadDepthTicksAsync(token), OnDepth));
        _ = Task.Run(() => PumpAsync(_transport.ReadTradingEventsAsync(token), OnTradingEvent));
        _ = Task.Run(() => PumpAsync(_transport.ReadPortfolioEventsAsync(token), OnPortfolioEvent));
        // Each answer to the transport's time request republishes the connected session with it.
        _transport.ServerTimeReceived += time =>
        {
            // A time reply outside a connected session is dropped.
            if (Snapshot is { State: BrokerConnectionState.Connected } session)
                Publish(session with { ServerTime = time, ServerTimeReceivedAtUtc = DateTimeOffset.UtcNow });
        };
    }

    public BrokerSessionSnapshot Snapshot => Volatile.Read(ref _snapshot);

    public IAsyncEnumerable<BrokerSessionSnapshot> ReadSessionUpdatesAsync(CancellationToken cancellationToken = default) => Read(_sessionUpdates, cancellationToken);
    public IAsyncEnumerable<IBrokerDiagnosticsEvent> ReadDiagnosticsAsync(CancellationToken cancellationToken = default) => Read(_diagnostics, cancellationToken);
    public IAsyncEnumerable<QuoteTick> ReadQuoteTicksAsync(CancellationToken cancellationToken = default) => Read(_quotes, cancellationToken);
    public IAsyncEnumerable<RealtimeBarSnapshot> ReadRealtimeBarsAsync(CancellationToken cancellationToken = default) => Read(_bars, cancellationToken);
    public IAsyncEnumerable<TradePrint> ReadTradePrintsAsync(CancellationToken cancellationToken = default) => Read(_trades, cancellationToken);
    public IAsyncEnumerable<MarketDepthSnapshot> ReadMarketDepthAsync(CancellationToken cancellationToken = default) => Read(_depth, cancellationToken);
    public IAsyncEnumerable<TradingEvent> ReadTradingEventsAsync(CancellationToken cancellationToken = default) => Read(_tradingEvents, cancellationToken);
    public IAsyncEnumerable<PortfolioEvent> ReadPortfolioEventsAsync(CancellationToken cancellationToken = default) => Read(_portfolioEvents, cancellationToken);

    private static async IAsyncEnumerable<T> Read<T>(Channel<T> channel, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Each item goes to one reader only; two enumerations of the same stream split the items
        // between them. The channels are unbounded, so unread items accumulate.
        while (await channel.Reader.WaitToReadAsync(cancellationToken))
            while (channel.Reader.TryRead(out var item))
                yield return item;
    }

    private static async Task PumpAsync<T>(IAsyncEnumerable<T> source, Action<T> handle)
    {
        try
        {
            // Cancellation from _lifetime ends the pump without an error.
            await foreach (var item in source) handle(item);
        }
        catch (OperationCanceledException) { }
    }

    private void Publish(BrokerSessionSnapshot snapshot)
    {
        // The snapshot is stored before it is queued, so a reader of an update never sees Snapshot
        // older than that update.
        Volatile.Write(ref _snapshot, snapshot);
        _sessionUpdates.Writer.TryWrite(snapshot);
    }

    public async Task ConnectAsync(BrokerSessionOptions options, CancellationToken cancellationToken = default)
    {
        await _connection.WaitAsync(cancellationToken);
        try
        {
            if (_transport.IsConnected) throw new InvalidOperationException("The broker session is already connected.");
            var clientId = options.ClientId;
            // An automatic client id moves to the next one while TWS reports it in use (error 326).
            for (var attempt = 0; ; attempt++)
            {
                Publish(new BrokerSessionSnapshot
                {
                    State = BrokerConnectionState.Connecting, Host = options.Host, Port = options.Port, ClientId = clientId,
                    StatusMessage = $"Connecting to {options.Host}:{options.Port} as client {clientId}."
                });
                try
                {
                    // Reset before each attempt, so a drop of this connection reports as lost
                    // rather than as a requested disconnect.
                    _disconnecting = false;
                    await _transport.ConnectAsync(options with { ClientId = clientId }, cancellationToken);
                    break;
                }
                catch (OfficialIbRequestException error) when (error.ErrorCode == 326 && options.AutomaticClientId && attempt < 8)
                {
                    clientId++;
                }
                catch (Exception error)
                {
                    // The Connecting snapshot supplies host, port and the client id last tried.
                    Publish(Snapshot with { State = BrokerConnectionState.Faulted, StatusMessage = "Connection failed: " + error.Message });
                    throw;
                }
            }
            // A fresh epoch per connection; reservations stamped with an earlier epoch never pass
            // Current again.
            _epoch = Guid.NewGuid().ToString("N");
            var now = DateTimeOffset.UtcNow;
            // Built new rather than from the previous snapshot, so nothing from an earlier session
            // carries over into it.
            Publish(new BrokerSessionSnapshot
            {
                State = BrokerConnectionState.Connected, Host = options.Host, Port = options.Port, ClientId = clientId,
                ConnectedAtUtc = now, ServerVersion = _transport.ServerVersion, ServerTime = _transport.ServerTime,
                ServerTimeReceivedAtUtc = now, NextValidOrderId = _transport.NextValidOrderId,
                ManagedAccounts = _transport.ManagedAccounts, StatusMessage = "Connected",
                ConfirmedAccountNames = Accounts(_transport.ManagedAccounts), AccountKind = KindOf(Accounts(_transport.ManagedAccounts))
            });
        }
        finally { _connection.Release(); }
    }

    public async Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        await _connection.WaitAsync(cancellationToken);
        try
        {
            // Set before the transport closes, so the Disconnected event it raises reports
            // "Disconnected" and the state becomes Disconnected, not Faulted.
            _disconnecting = true;
            await _transport.DisconnectAsync(cancellationToken);
            // If OnSessionEvent closes first, this second call publishes the same state and
            // message, since _disconnecting is already set.
            Closed("Disconnected");
        }
        finally { _connection.Release(); }
    }

    private void OnSessionEvent(OfficialIbSessionEvent item)
    {
        // Only a connected session is closed here; a drop while connecting is reported by
        // ConnectAsync's own failure path.
        if (item.Kind != OfficialIbSessionEventKind.Disconnected || Snapshot.State != BrokerConnectionState.Connected) return;
        Closed(_disconnecting ? "Disconnected" : "IB connection lost: " + item.Message);
    }

    /// <summary>Every feed, reservation and observation belongs to the connection that ended.</summary>
    private void Closed(string message)
    {
        // Ticks still arriving for old request ids find no entry in _byRequest and are dropped.
        _subscriptions.Clear();
        _byRequest.Clear();
        _reservations.Clear();
        _trading = null;
        _portfolio = null;
        _epoch = "";
        var state = _disconnecting ? BrokerConnectionState.Disconnected : BrokerConnectionState.Faulted;
        Publish(Snapshot with
        {
            State = state, NextValidOrderId = null, StatusMessage = message,
            ApiWriteRequestsAllowed = false, RealAccountApiWritesEnabled = false, ApiWriteAccessCheck = ApiWriteAccessCheck.NotChecked, ApiWriteAccessMessage = ""
        });
    }

    /// <summary>
    /// Empty and blank entries are dropped, so a trailing comma or spaces after commas add no
    /// account.
    /// </summary>
    private static string[] Accounts(string managedAccounts) =>
        managedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>IB paper accounts start with "D"; a mixed or empty list is not identified.</summary>
    private static BrokerAccountKind KindOf(string[] accounts) =>
        accounts.Length == 0 ? BrokerAccountKind.Unknown
        : accounts.All(account => account.StartsWith('D')) ? BrokerAccountKind.Paper
        : accounts.Any(account => account.StartsWith('D')) ? BrokerAccountKind.Unknown
        : BrokerAccountKind.Real;

    /// <summary>
    /// Allows or withdraws order requests for the accounts of the live connection; a request made
    /// for another connection or account set, or for an unidentified account, is refused.
    /// </summary>
    public async Task SetApiWritesEnabledAsync(BrokerConnectionIdentity connection, string managedAccounts, bool enabled, CancellationToken cancellationToken = default)
    {
        await _connection.WaitAsync(cancellationToken);
        try
        {
            RequireConnected();
            var session = Snapshot;
            // The account list is compared as the exact string, so a reordered or respaced list
            // counts as a changed connection.
            if (BrokerConnectionIdentity.From(session) != connection || session.ManagedAccounts != managedAccounts)
                throw new InvalidOperationException("The broker connection changed. Review the session again before changing trading permission.");
            // Withdrawing is allowed for any account kind; only enabling needs an identified one.
            if (enabled && session.AccountKind == BrokerAccountKind.Unknown)
                throw new InvalidOperationException("Connect to an identified paper or real account to enable trading.");
            Publish(session with
            {
                ApiWriteRequestsAllowed = enabled,
                RealAccountApiWritesEnabled = enabled && session.AccountKind == BrokerAccountKind.Real,
                ApiWriteAccessCheck = enabled ? ApiWriteAccessCheck.Allowed : ApiWriteAccessCheck.NotChecked,
                ApiWriteAccessMessage = ""
            });
        }
        finally { _connection.Release(); }
    }

    private void RequireConnected()
    {
        // Both checks are needed because the snapshot can lag the transport, for instance while
        // still Connecting or before a drop event is handled.
        if (!_transport.IsConnected || Snapshot.State != BrokerConnectionState.Connected)
            throw new InvalidOperationException("IB is not connected.");
    }

    public async Task<IReadOnlyList<ResolvedInstrument>> SearchAsync(string query, CancellationToken cancellationToken = default)
    {
        // A blank query returns nothing without needing a connection.
        if (string.IsNullOrWhiteSpace(query)) return [];
        RequireConnected();
        return (await _transport.SearchAsync(query.Trim(), cancellationToken))
            .Select(description => OfficialIbContracts.ToInstrument(description.Contract)).ToArray();
    }

    public async Task<ResolvedInstrument> ResolveAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default)
    {
        RequireConnected();
        var details = await _transport.ResolveAsync(OfficialIbContracts.ToContract(instrument), cancellationToken);
        return OfficialIbContracts.ToInstrument(details.Contract, details);
    }

    public async Task<IReadOnlyList<ResolvedInstrument>> FindFutureChainAsync(ResolvedInstrument seed, CancellationToken cancellationToken = default)
    {
        RequireConnected();
        var details = await _transport.ResolveManyAsync(new Contract
        {
            Symbol = seed.Symbol, SecType = "FUT", Exchange = seed.Exchange, Currency = seed.Currency,
            TradingClass = seed.TradingClass, Multiplier = seed.Multiplier
        }, cancellationToken);
        // Ordinal order on the expiry strings, with ConId breaking ties so equal expiries always
        // come out in the same order.
        return details.Select(item => OfficialIbContracts.ToInstrument(item.Contract, item))
            .OrderBy(item => item.LastTradeDateOrContractMonth, StringComparer.Ordinal).ThenBy(item => item.ConId).ToArray();
    }

    public async Task<BrokerSubscriptionResult> SubscribeAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default, BrokerSubscriptionRequest? request = null)
    {
        RequireConnected();
        var key = instrument.StableKey;
        var disabled = request?.DisabledOptionalFeeds ?? [];
        var feeds = new List<BrokerFeedSubscriptionResult>();
        // A live subscription is reported as it stands; disabled feeds in a later request are not
        // applied to it.
        if (_subscriptions.TryGetValue(key, out var active))
        {
            foreach (var (feed, id) in active.Feeds)
                feeds.Add(new BrokerFeedSubscriptionResult { Feed = feed, State = BrokerFeedSubscriptionState.AlreadyActive, RequestId = id });
            return new BrokerSubscriptionResult { InstrumentKey = key, Feeds = feeds };
        }
        var subscription = new Subscription(key);
        // Registered before the first await, so a concurrent call for the same key reports the
        // feeds already accepted instead of subscribing again.
        _subscriptions[key] = subscription;
        var contract = OfficialIbContracts.ToContract(instrument);
        // The quote feed is always requested first and cannot be skipped.
        foreach (var feed in new[] { BrokerFeedKind.Quote, BrokerFeedKind.Bars, BrokerFeedKind.Tape, BrokerFeedKind.Depth })
        {
            // The quote feed is the subscription itself; the others may be left out.
            if (feed != BrokerFeedKind.Quote && disabled.Contains(feed))
            {
                feeds.Add(new BrokerFeedSubscriptionResult { Feed = feed, State = BrokerFeedSubscriptionState.Skipped, Message = $"{feed} feed disabled for {instrument.DisplayName}." });
                continue;
            }
            try
            {
                var id = feed switch
                {
                    BrokerFeedKind.Quote => await _transport.SubscribeMarketDataAsync(contract, cancellationToken),
                    BrokerFeedKind.Bars => await _transport.SubscribeRealtimeBarsAsync(contract, cancellationToken),
                    BrokerFeedKind.Tape => await _transport.SubscribeTickByTickTradesAsync(contract, cancellationToken),
                    _ => await _transport.SubscribeMarketDepthAsync(contract, cancellationToken)
                };
                subscription.Feeds[feed] = id;
                _byRequest[id] = subscription;
                feeds.Add(new BrokerFeedSubscriptionResult { Feed = feed, State = BrokerFeedSubscriptionState.Accepted, RequestId = id });
            }
            catch (Exception error) when (error is InvalidOperationException)
            {
                feeds.Add(new BrokerFeedSubscriptionResult { Feed = feed, State = BrokerFeedSubscriptionState.Failed, Message = error.Message });
            }
        }
        return new BrokerSubscriptionResult { InstrumentKey = key, Feeds = feeds };
    }

    public async Task UnsubscribeAsync(string instrumentKey, CancellationToken cancellationToken = default)
    {
        // An unknown key is a no-op. Removing the key and the request ids before each transport
        // call stops tick routing at once.
        if (!_subscriptions.TryRemove(instrumentKey, out var subscription)) return;
        foreach (var (feed, id) in subscription.Feeds)
        {
            _byRequest.TryRemove(id, out _);
            await (feed switch
            {
                BrokerFeedKind.Quote => _transport.UnsubscribeMarketDataAsync(id, cancellationToken),
                BrokerFeedKind.Bars => _transport.UnsubscribeRealtimeBarsAsync(id, cancellationToken),
                BrokerFeedKind.Tape => _transport.UnsubscribeTickByTickTradesAsync(id, cancellationToken),
                _ => _transport.UnsubscribeMarketDepthAsync(id, cancellationToken)
            });
        }
    }

    public Task<IReadOnlyList<RealtimeBarSnapshot>> BackfillHistoricalRealtimeBarsAsync(ResolvedInstrument instrument, Base100AnchorBackfillRequest request, CancellationToken cancellationToken = default) =>
        BackfillAsync(instrument, request.EndTimestampUtc, request.Duration, request.BarSize, request.WhatToShow, request.UseRegularTradingHours, cancellationToken);

    public Task<IReadOnlyList<RealtimeBarSnapshot>> BackfillHistoricalRealtimeBarsAsync(ResolvedInstrument instrument, HistoricalRealtimeBarBackfillRequest request, CancellationToken cancellationToken = default) =>
        BackfillAsync(instrument, request.EndTimestampUtc, request.Duration, request.BarSize, request.WhatToShow, request.UseRegularTradingHours, cancellationToken);

    private async Task<IReadOnlyList<RealtimeBarSnapshot>> BackfillAsync(ResolvedInstrument instrument, DateTimeOffset end, TimeSpan duration, string barSize,
        string whatToShow, bool regularHours, CancellationToken cancellationToken)
    {
        RequireConnected();
        // IB takes durations up to a day in seconds, longer ones in whole days.
        var seconds = (long)Math.Ceiling(duration.TotalSeconds);
        var bars = await _transport.RequestHistoricalDataAsync(OfficialIbContracts.ToContract(instrument), new OfficialIbHistoricalDataRequest
        {
            EndDateTime = end.UtcDateTime.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC",
            Duration = seconds <= 86400 ? $"{Math.Max(1, seconds)} S" : $"{(seconds + 86399) / 86400} D",
            BarSize = barSize, WhatToShow = whatToShow, UseRegularTradingHours = regularHours
        }, cancellationToken);
        return bars.Select(bar => new RealtimeBarSnapshot
        {
            InstrumentKey = instrument.StableKey, TimestampUtc = bar.TimestampUtc, Open = bar.Open, High = bar.High, Low = bar.Low,
            Close = bar.Close, Wap = bar.Wap, Volume = (long)bar.Volume, TradeCount = bar.Count
        }).ToArray();
    }

    private void Quote(int requestId, Func<Subscription, string, QuoteTick> apply)
    {
        if (!_byRequest.TryGetValue(requestId, out var subscription)) return;
        // The price, size, string and generic pumps run on separate tasks against one accumulator.
        // The lock keeps each apply and its queued tick together, so ticks leave in the order they
        // were applied.
        lock (subscription) _quotes.Writer.TryWrite(apply(subscription, subscription.Key));
    }

    private void OnBar(OfficialIbRealtimeBarTick tick)
    {
        if (!_byRequest.TryGetValue(tick.RequestId, out var subscription)) return;
        _bars.Writer.TryWrite(new RealtimeBarSnapshot
        {
            InstrumentKey = subscription.Key, TimestampUtc = tick.TimestampUtc, Open = tick.Open, High = tick.High, Low = tick.Low,
            Close = tick.Close, Wap = tick.Wap, Volume = (long)tick.Volume, TradeCount = tick.Count
        });
    }

    private void OnTrade(OfficialIbTradeTick tick)
    {
        if (!_byRequest.TryGetValue(tick.RequestId, out var subscription)) return;
        _trades.Writer.TryWrite(new TradePrint
        {
            InstrumentKey = subscription.Key, TimestampUtc = tick.TimestampUtc, Price = tick.Price, Size = tick.Size,
            Exchange = tick.Exchange, SpecialConditions = tick.SpecialConditions, Source = MarketTradeSource.IbTimeAndSales
        });
    }

    private void OnDepth(OfficialIbDepthTick tick)
    {
        if (!_byRequest.TryGetValue(tick.RequestId, out var subscription)) return;
        // This takes the same per-subscription lock as the quote pumps, so the book update and its
        // queued snapshot stay together.
        lock (subscription) _depth.Writer.TryWrite(subscription.Depth.Apply(subscription.Key, tick));
    }

    private Task<OrderIdReservation> ReserveAsync(int count)
    {
        RequireConnected();
        // The reservation records the epoch and client id at the time it is made; the reserved ids
        // are used as consecutive numbers from FirstOrderId.
        var reservation = new OrderIdReservation(Guid.NewGuid().ToString("N"), _epoch, _transport.ReserveOrderIds(count), count, Snapshot.ClientId);
        _reservations[reservation.Token] = reservation;
        return Task.FromResult(reservation);
    }

    public Task<OrderIdReservation> ReserveBracketIdsAsync(CancellationToken cancellationToken = default) => ReserveAsync(3);
    public Task<OrderIdReservation> ReserveProtectionIdAsync(CancellationToken cancellationToken = default) => ReserveAsync(1);
    public Task<OrderIdReservation> ReserveLiquidationIdAsync(CancellationToken cancellationToken = default) => ReserveAsync(1);

    /// <summary>A reservation holds only on the connection that made it, until it is sent or released.</summary>
    private bool Current(OrderIdReservation reservation, BrokerConnectionIdentity connection) =>
        _transport.IsConnected && Snapshot.State == BrokerConnectionState.Connected &&
        _reservations.TryGetValue(reservation.Token, out var held) && held == reservation &&
        held.TransportEpoch == _epoch && connection.Key == BrokerConnectionIdentity.From(Snapshot).Key;

    public bool IsReservationCurrent(PreparedBracket plan) => Current(plan.Reservation, plan.Connection);
    /// <summary>
    /// With an OCA target, both reservations must be current on the exposure's connection.
    /// </summary>
    public bool IsProtectionReservationCurrent(OrderProtectionPlan plan) =>
        Current(plan.Exposure.Reservation, plan.Exposure.Connection) && (plan.OcaTarget is null || Current(plan.OcaTarget.Reservation, plan.Exposure.Connection));
    public bool IsLiquidationReservationCurrent(OrderLiquidationPlan plan) => Current(plan.Reservation, plan.Connection);

    /// <summary>
    /// Releasing a token that was already sent or released does nothing.
    /// </summary>
    public void ReleaseReservation(OrderIdReservation reservation) => _reservations.TryRemove(reservation.Token, out _);

    /// <summary>
    /// Sends the parent entry (LMT, good till the draft's time) and its two exit legs, target LMT
    /// and protective STP or TRAIL, both GTC in one OCA group named after the intent. Only the last
    /// leg transmits, so IB receives the bracket whole.
    /// </summary>
    public Task SendBracketAsync(PreparedBracket plan, CancellationToken cancellationToken = default)
    {
        if (!IsReservationCurrent(plan)) throw new InvalidOperationException("The reserved order ids are no longer current; prepare the order again.");
        if (plan.Reservation.Count != 3) throw new InvalidOperationException("A bracket needs three reserved order ids.");
        // Cancellation is honoured only here, before the reservation is consumed and any order is
        // placed.
        cancellationToken.ThrowIfCancellationRequested();
        // Removed before anything is sent, so the same ids cannot be placed twice; after this
        // point the bracket has to be prepared again.
        _reservations.TryRemove(plan.Reservation.Token, out _);
        var draft = plan.Draft;
        var contract = OfficialIbContracts.ToContract(draft.Instrument);
        var entry = draft.Direction == OrderDirection.Buy ? "BUY" : "SELL";
        var exit = entry == "BUY" ? "SELL" : "BUY";
        // The parent takes the first reserved id, the target the next, and the stop the third; the
        // legs point at the parent through ParentId.
        var first = plan.Reservation.FirstOrderId;
        Order Leg(string action, string type) => new()
        {
            Action = action, OrderType = type, TotalQuantity = draft.Quantity, Account = draft.Account, OrderRef = plan.Reference,
            Tif = "GTC", Transmit = false
        };
        var parent = Leg(entry, "LMT");
        parent.LmtPrice = (double)draft.EntryLimit;
        // The entry alone overrides the legs' GTC with GTD. Its time is converted to UTC before
        // formatting, since the string carries no zone.
        parent.Tif = "GTD";
        parent.GoodTillDate = draft.GoodTillUtc.UtcDateTime.ToString("yyyyMMdd-HH:mm:ss", CultureInfo.InvariantCulture);
        var target = Leg(exit, "LMT");
        target.LmtPrice = (double)draft.TargetPrice;
        var stop = Leg(exit, draft.TrailingAmount is null ? "STP" : "TRAIL");
        if (draft.TrailingAmount is { } trail)
        {
            stop.AuxPrice = (double)trail;
            stop.TrailStopPrice = (double)draft.StopPrice;
        }
        else stop.AuxPrice = (double)draft.StopPrice;
        foreach (var leg in new[] { target, stop })
        {
            leg.ParentId = first;
            leg.OcaGroup = plan.Reference;
            // OCA type 2 shrinks the other exit leg in proportion to each fill, so the two exits
            // never cover more than the position.
            leg.OcaType = 2;
        }
        // Only this last leg transmits; the parent and target wait unsent at IB until it arrives,
        // so the stop must stay the third PlaceOrder call.
        stop.Transmit = true;
        _transport.PlaceOrder(first, contract, parent);
        _transport.PlaceOrder(first + 1, contract, target);
        _transport.PlaceOrder(first + 2, contract, stop);
        return Task.CompletedTask;
    }

    private static string ExitSide(BracketDraft draft) => draft.Direction == OrderDirection.Buy ? "SELL" : "BUY";

    /// <summary>
    /// A standalone GTC stop (or trail) for the whole exposure; with a target, a limit exit joins
    /// it in one proportional OCA group named after the protection.
    /// </summary>
    public Task SendProtectionAsync(OrderProtectionPlan plan, CancellationToken cancellationToken = default)
    {
        if (!IsProtectionReservationCurrent(plan)) throw new InvalidOperationException("The reserved order ids are no longer current; prepare the protection again.");
        cancellationToken.ThrowIfCancellationRequested();
        var exposure = plan.Exposure;
        var draft = exposure.Parent.Plan.Draft;
        var contract = OfficialIbContracts.ToContract(draft.Instrument);
        _reservations.TryRemove(exposure.Reservation.Token, out _);
        var stop = new Order
        {
            Action = ExitSide(draft), OrderType = plan.TrailingAmount is null ? "STP" : "TRAIL", TotalQuantity = exposure.Quantity,
            Account = draft.Account, OrderRef = exposure.Reference, Tif = "GTC"
        };
        if (plan.TrailingAmount is { } trail)
        {
            stop.AuxPrice = (double)trail;
            stop.TrailStopPrice = (double)plan.StopPrice;
        }
        else stop.AuxPrice = (double)plan.StopPrice;
        if (plan.OcaTarget is { } target)
        {
            // The target's reservation is consumed only when it is actually placed.
            _reservations.TryRemove(target.Reservation.Token, out _);
            stop.OcaGroup = exposure.Reference;
            stop.OcaType = 2;
            _transport.PlaceOrder(exposure.Reservation.FirstOrderId, contract, stop);
            _transport.PlaceOrder(target.Reservation.FirstOrderId, contract, new Order
            {
                Action = stop.Action, OrderType = "LMT", LmtPrice = (double)target.Price, TotalQuantity = exposure.Quantity,
                Account = draft.Account, OrderRef = exposure.Reference, Tif = "GTC", OcaGroup = exposure.Reference, OcaType = 2
            });
        }
        else _transport.PlaceOrder(exposure.Reservation.FirstOrderId, contract, stop);
        return Task.CompletedTask;
    }

    /// <summary>Closes the given quantity at market with one parentless order on the opposite side.</summary>
    public Task SendLiquidationAsync(OrderLiquidationPlan plan, CancellationToken cancellationToken = default)
    {
        if (!IsLiquidationReservationCurrent(plan)) throw new InvalidOperationException("The reserved order id is no longer current; prepare the liquidation again.");
        cancellationToken.ThrowIfCancellationRequested();
        _reservations.TryRemove(plan.Reservation.Token, out _);
        var draft = plan.Parent.Plan.Draft;
        _transport.PlaceOrder(plan.Reservation.FirstOrderId, OfficialIbContracts.ToContract(draft.Instrument), new Order
        {
            Action = ExitSide(draft), OrderType = "MKT", TotalQuantity = plan.Quantity, Account = draft.Account,
            OrderRef = plan.Reference, Tif = "DAY"
        });
        return Task.CompletedTask;
    }

    private static Action<Order> Apply(OrderAmendmentChange change) => order =>
    {
        if (change.LimitPrice is { } limit) order.LmtPrice = (double)limit;
        if (change.StopPrice is { } stop)
        {
            // A trailing stop keeps its stop level in TrailStopPrice and its trail in AuxPrice. If
            // both a stop price and a trailing amount are given for a non-trail order, the
            // trailing amount is written last and wins AuxPrice.
            if (order.OrderType == "TRAIL") order.TrailStopPrice = (double)stop;
            else order.AuxPrice = (double)stop;
        }
        if (change.TrailingAmount is { } trail) order.AuxPrice = (double)trail;
        if (change.TotalQuantity is { } quantity) order.TotalQuantity = quantity;
    };

    /// <summary>IB lets only the client that placed an order change or cancel it, on the connection it was reviewed on.</summary>
    private BrokerOrder Owned(BrokerConnectionIdentity connection, ObservedOrder target, string action)
    {
        RequireConnected();
        // Both the reviewed connection and the placing client id must match the live session.
        if (connection.Key != BrokerConnectionIdentity.From(Snapshot).Key || target.Order.ClientId != Snapshot.ClientId)
            throw new InvalidOperationException($"The order belongs to another connection or client; reconnect as its client to {action} it.");
        return target.Order;
    }

    private BrokerOrder Owned(OrderAmendmentPlan plan) => Owned(plan.Connection, plan.Target, "amend");

    public Task<string> ReviewAmendmentAsync(OrderAmendmentPlan plan, CancellationToken cancellationToken = default)
    {
        var order = Owned(plan);
        return Task.FromResult(_transport.ReviewAmendment(order.ClientId, order.OrderId, Apply(plan.Change)).Fingerprint);
    }

    public Task<OrderAmendmentNativeReview> ReviewAmendmentWithQuantityEvidenceAsync(OrderAmendmentPlan plan, CancellationToken cancellationToken = default)
    {
        var order = Owned(plan);
        // The fingerprint returned here is what AmendOrderAsync later passes back to the transport
        // as the expected value.
        var (fingerprint, quantityIndependent) = _transport.ReviewAmendment(order.ClientId, order.OrderId, Apply(plan.Change));
        return Task.FromResult(new OrderAmendmentNativeReview(fingerprint, quantityIndependent));
    }

    public Task AmendOrderAsync(string operationId, OrderAmendmentPlan plan, CancellationToken cancellationToken = default)
    {
        var order = Owned(plan);
        cancellationToken.ThrowIfCancellationRequested();
        _transport.Amend(order.ClientId, order.OrderId, Apply(plan.Change), plan.ExpectedNativeFingerprint);
        return Task.CompletedTask;
    }

    /// <summary>Cancels the plan's one order; as with amendments, only the client that placed it may.</summary>
    public Task CancelOrderAsync(string operationId, OrderCancellationPlan plan, CancellationToken cancellationToken = default)
    {
        var order = Owned(plan.Connection, plan.Target, "cancel");
        cancellationToken.ThrowIfCancellationRequested();
        // The order is cancelled by id alone once ownership has been checked.
        _transport.CancelOrder(order.OrderId);
        return Task.CompletedTask;
    }

    public Task ObserveTradingAsync(string account, string generation, CancellationToken cancellationToken = default)
    {
        RequireConnected();
        // The observation is set before the snapshot is requested, so the events it produces pass
        // OnTradingEvent's filter.
        _trading = new(account, generation);
        _tradingEvents.Writer.TryWrite(new TradingEvent { Kind = TradingEventKind.SnapshotStarted, Account = account, Generation = generation });
        _transport.RequestTradingSnapshot(account);
        return Task.CompletedTask;
    }

    public Task StopObservingTradingAsync(CancellationToken cancellationToken = default)
    {
        // This only clears the filter; nothing is sent to the transport.
        _trading = null;
        return Task.CompletedTask;
    }

    private void OnTradingEvent(TradingEvent item)
    {
        // Events for another account are dropped. Events with no account pass, and every event
        // passing is stamped with the observed account and generation.
        if (_trading is not { } observed || item.Account.Length > 0 && item.Account != observed.Account) return;
        _tradingEvents.Writer.TryWrite(item with { Account = observed.Account, Generation = observed.Generation });
    }

    public Task SubscribePortfolioAsync(string account, string generation, CancellationToken cancellationToken = default)
    {
        RequireConnected();
        _portfolio = new(account, generation);
        _transport.SubscribeAccount(account, true);
        return Task.CompletedTask;
    }

    public Task UnsubscribePortfolioAsync(CancellationToken cancellationToken = default)
    {
        // Exchange makes a single caller send the transport unsubscribe; a repeated call does
        // nothing.
        if (Interlocked.Exchange(ref _portfolio, null) is { } subscribed) _transport.SubscribeAccount(subscribed.Account, false);
        return Task.CompletedTask;
    }

    private void OnPortfolioEvent(PortfolioEvent item)
    {
        // The same filtering and stamping as for trading events, keyed to the portfolio
        // subscription.
        if (_portfolio is not { } subscribed || item.Account.Length > 0 && item.Account != subscribed.Account) return;
        _portfolioEvents.Writer.TryWrite(item with { Account = subscribed.Account, Generation = subscribed.Generation });
    }

    public async ValueTask DisposeAsync()
    {
        _disconnecting = true;
        await _transport.DisposeAsync();
        _lifetime.Cancel();
        _lifetime.Dispose();
    }

    private sealed record Observation(string Account, string Generation);

    /// <summary>
    /// Feeds is a plain dictionary, written only while SubscribeAsync builds the subscription.
    /// </summary>
    private sealed class Subscription(string key)
    {
        public string Key { get; } = key;
        public Dictionary<BrokerFeedKind, int> Feeds { get; } = [];
        public OfficialQuoteAccumulator Quotes { get; } = new();
        public OfficialMarketDepthBook Depth { get; } = new();
    }
}
