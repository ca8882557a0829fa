// Stand-in for Interactive Brokers TWS / IB Gateway, which can't be had here. It listens on
// loopback (port 7496 by default, the workstation's connection setting) and answers the stand-in
// IB API client (stubs/IBApi) in its line-delimited JSON: handshake and managed accounts, contract
// search and details, streaming quotes, sizes, tick-by-tick trades, depth and 5-second bars,
// historical bars, schedules and ticks, account values, positions, P&L, open and completed orders,
// executions, and order placement, modification and cancellation on a paper account. Start it with
// `dotnet run --project stubs/IbGateway -- --port 7496`, or in-process with Start/Stop.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using IBApi;

namespace IbGateway;

public sealed class GatewayServer : IDisposable
{
    public const int DefaultPort = 7496;
    public const int ServerVersion = 187;
    private readonly object _sync = new();
    private readonly List<Session> _sessions = [];
    private readonly CancellationTokenSource _stop = new();
    private TcpListener? _listener;
    private Timer? _timer;
    private long _lastSecond;
    private int _nextOrderId = 1;
    private readonly Dictionary<string, DateTimeOffset> _recentRequests = [];

    public SimulatedMarket Market { get; } = new(DateTimeOffset.UtcNow);
    public PaperAccount Account { get; } = new();
    public int Port { get; private set; }

    /// <summary>Listens on 127.0.0.1 at the port (0 picks a free one, read back from Port).</summary>
    public void Start(int port = DefaultPort)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _lastSecond = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        _ = AcceptAsync(_listener);
        _timer = new Timer(_ => Pump(), null, 250, 250);
    }

    public void Stop()
    {
        _stop.Cancel();
        _timer?.Dispose();
        _listener?.Stop();
        lock (_sync)
        {
            foreach (var session in _sessions) session.Close();
            _sessions.Clear();
        }
    }

    public void Dispose() => Stop();

    private async Task AcceptAsync(TcpListener listener)
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception) { return; }
            _ = ServeAsync(client);
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        var session = new Session(client);
        lock (_sync) _sessions.Add(session);
        try
        {
            using var reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            while (await reader.ReadLineAsync(_stop.Token) is { } line)
            {
                if (JsonNode.Parse(line) is not JsonObject message) continue;
                lock (_sync) Handle(session, message, DateTimeOffset.UtcNow);
            }
        }
        catch (Exception) { }
        finally
        {
            lock (_sync) _sessions.Remove(session);
            session.Close();
        }
    }

    private static JsonObject M(string name, int? id = null)
    {
        var message = new JsonObject { ["m"] = name };
        if (id is not null) message["id"] = id;
        return message;
    }

    private static void Error(Session s, int id, int code, string text) =>
        s.Send(new JsonObject { ["m"] = "error", ["id"] = id, ["time"] = Wire.NowMilliseconds, ["code"] = code, ["message"] = text });

    private static string Stamp(DateTimeOffset time) => time.UtcDateTime.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC";

    private Listing? Resolve(Contract contract, DateTimeOffset now) => Market.Match(contract, now) is [var single] ? single : null;

    private void Handle(Session s, JsonObject m, DateTimeOffset now)
    {
        var op = m["op"]?.GetValue<string>() ?? "";
        var id = m["id"]?.GetValue<int>() ?? -1;
        T Get<T>(string name) => Wire.Get<T>(m[name]);
        string Text(string name) => m[name]?.GetValue<string>() ?? "";
        var second = now.ToUnixTimeSeconds();
        Listing? Subscribed()
        {
            var listing = Resolve(Get<Contract>("contract"), now);
            if (listing is null) Error(s, id, 200, "No security definition has been found for the request");
            return listing;
        }
        switch (op)
        {
            case "hello":
                var clientId = m["clientId"]?.GetValue<int>() ?? 0;
                if (_sessions.Any(other => other != s && other.ClientId == clientId))
                {
                    Error(s, -1, 326, "Unable to connect as the client id is already in use. Retry with a unique client id.");
                    s.Close();
                    return;
                }
                s.ClientId = clientId;
                s.Send(new JsonObject { ["m"] = "serverVersion", ["version"] = ServerVersion, ["time"] = Stamp(now) });
                break;
            case "startApi":
                s.Send(new JsonObject { ["m"] = "nextValidId", ["orderId"] = _nextOrderId });
                s.Send(new JsonObject { ["m"] = "managedAccounts", ["accounts"] = PaperAccount.Id });
                break;
            case "reqIds":
                s.Send(new JsonObject { ["m"] = "nextValidId", ["orderId"] = _nextOrderId });
                break;
            case "reqCurrentTime":
                s.Send(new JsonObject { ["m"] = "currentTime", ["time"] = second });
                break;
            case "reqContractDetails":
                var matches = Market.Match(Get<Contract>("contract"), now);
                if (matches.Count == 0) { Error(s, id, 200, "No security definition has been found for the request"); break; }
                foreach (var listing in matches) s.Send(new JsonObject { ["m"] = "contractDetails", ["id"] = id, ["details"] = Wire.Node(listing.ToDetails()) });
                s.Send(M("contractDetailsEnd", id));
                break;
            case "reqMatchingSymbols":
                var found = Market.Search(Text("pattern"), now).Select(listing => new ContractDescription
                {
                    Contract = listing.ToContract(), DerivativeSecTypes = listing.SecType == "STK" ? ["OPT"] : []
                }).ToArray();
                s.Send(new JsonObject { ["m"] = "symbolSamples", ["id"] = id, ["descriptions"] = Wire.Node(found) });
                break;
            case "reqMarketDataType":
                s.DataType = m["type"]?.GetValue<int>() ?? 1;
                break;
            case "reqMktData":
                if (Subscribed() is { } quoted)
                {
                    s.Quotes[id] = new(quoted, Text("genericTicks"));
                    SendQuote(s, id, s.Quotes[id], second, full: true);
                }
                break;
            case "reqRealTimeBars":
                if (Subscribed() is { } barred) s.Bars[id] = new(barred);
                break;
            case "reqTickByTickData":
                if (Subscribed() is { } traded) s.Trades[id] = new(traded);
                break;
            case "reqMktDepth":
                if (Subscribed() is { } deep)
                {
                    var sub = new Sub(deep, Rows: Math.Clamp(m["rows"]?.GetValue<int>() ?? 5, 1, 10), Smart: m["smart"]?.GetValue<bool>() ?? false);
                    s.Depth[id] = sub;
                    SendDepth(s, id, sub, second, operation: 0);
                }
                break;
            case "cancelMktData": s.Quotes.Remove(id); break;
            case "cancelRealTimeBars": s.Bars.Remove(id); break;
            case "cancelTickByTickData": s.Trades.Remove(id); break;
            case "cancelMktDepth": s.Depth.Remove(id); break;
            // Ignored here, where TWS would stop the request. This stub sends every historical
            // reply in full while handling the request, so nothing is left to cancel.
            case "cancelHistoricalData": break;
            case "reqHistoricalData":
                if (Subscribed() is { } history) HistoricalData(s, id, history, m, now);
                break;
            case "reqHistoricalTicks":
                if (Subscribed() is { } ticked) HistoricalTicks(s, id, ticked, m, now);
                break;
            case "reqAccountUpdates":
                var account = Text("account");
                if (account.Length > 0 && account != PaperAccount.Id) { Error(s, -1, 321, "Error validating request: the account code is invalid."); break; }
                s.Account = m["subscribe"]?.GetValue<bool>() ?? false;
                if (!s.Account) break;
                SendAccount(s, second);
                foreach (var position in Account.Positions.Values) SendPortfolio(s, position, second);
                s.Send(new JsonObject { ["m"] = "accountDownloadEnd", ["account"] = PaperAccount.Id });
                break;
            case "reqPositions":
                s.Positions = true;
                foreach (var position in Account.Positions.Values) SendPosition(s, position);
                s.Send(M("positionEnd"));
                break;
            case "cancelPositions": s.Positions = false; break;
            case "reqPnL":
                if (Text("account") != PaperAccount.Id) { Error(s, id, 321, "Error validating request: the account code is invalid."); break; }
                s.Pnl.Add(id);
                SendPnl(s, id, second);
                break;
            case "cancelPnL": s.Pnl.Remove(id); break;
            case "reqAllOpenOrders":
                foreach (var order in Account.Orders.Values.Where(order => order.Transmitted && !order.Terminal)) SendOrder(s, order);
                s.Send(M("openOrderEnd"));
                break;
            case "reqCompletedOrders":
                foreach (var order in Account.Orders.Values.Where(order => order.Terminal))
                    s.Send(new JsonObject
                    {
                        ["m"] = "completedOrder", ["contract"] = Wire.Node(order.Listing.ToContract()), ["order"] = Wire.Node(order.Order),
                        ["state"] = Wire.Node(new OrderState { Status = order.Status })
                    });
                s.Send(M("completedOrdersEnd"));
                break;
            case "reqExecutions":
                var filter = Get<ExecutionFilter>("filter") ?? new();
                foreach (var fill in Account.Fills.Where(fill => (filter.AcctCode.Length == 0 || filter.AcctCode == PaperAccount.Id) &&
                             (filter.ClientId == 0 || filter.ClientId == fill.Execution.ClientId) &&
                             (filter.Symbol.Length == 0 || filter.Symbol == fill.Order.Listing.Symbol)))
                    SendFill(s, id, fill);
                s.Send(M("execDetailsEnd", id));
                break;
            case "placeOrder":
                PlaceOrder(s, id, Get<Contract>("contract"), Get<Order>("order"), now);
                break;
            case "cancelOrder":
                if (!Account.Orders.TryGetValue((s.ClientId, id), out var cancelled))
                    Error(s, id, 10147, $"OrderId {id} that needs to be cancelled is not found.");
                else if (cancelled.Terminal)
                    Error(s, id, 10148, $"OrderId {id} that needs to be cancelled cannot be cancelled, state: {cancelled.Status}.");
                else Cancel(cancelled);
                break;
        }
    }

    private void HistoricalData(Session s, int id, Listing listing, JsonObject m, DateTimeOffset now)
    {
        var end = SimulatedMarket.ParseTime(m["end"]?.GetValue<string>() ?? "", now);
        var duration = SimulatedMarket.DurationSeconds(m["duration"]?.GetValue<string>() ?? "");
        var barSeconds = SimulatedMarket.BarSeconds(m["barSize"]?.GetValue<string>() ?? "");
        if (end is null || duration == 0 || barSeconds == 0)
        {
            Error(s, id, 321, "Error validating request: invalid end date, duration or bar size.");
            return;
        }
        var last = Math.Min(end.Value.ToUnixTimeSeconds(), now.ToUnixTimeSeconds());
        var first = end.Value.ToUnixTimeSeconds() - duration;
        if ((m["whatToShow"]?.GetValue<string>() ?? "") == "SCHEDULE")
        {
            var zone = SimulatedMarket.Zone(listing.TimeZone);
            DateOnly Day(long unix) => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(unix), zone).DateTime);
            var days = SimulatedMarket.Schedule(listing, Day(first), Day(end.Value.ToUnixTimeSeconds()), m["useRth"]?.GetValue<bool>() ?? true);
            if (days.Length == 0) { Error(s, id, 162, "Historical Market Data Service error message:HMDS query returned no data"); return; }
            s.Send(new JsonObject
            {
                ["m"] = "historicalSchedule", ["id"] = id, ["start"] = days[0].StartDateTime, ["end"] = days[^1].EndDateTime,
                ["timeZone"] = listing.TimeZone, ["sessions"] = Wire.Node(days)
            });
            return;
        }
        if (Paced(s, id, m, now)) return;
        var regularHours = m["useRth"]?.GetValue<bool>() ?? false;
        var sessions = SimulatedMarket.SessionSeconds(listing, first, last, true);
        var start = (first + barSeconds - 1) / barSeconds * barSeconds;
        if ((last - start) / barSeconds > 100_000)
        {
            Error(s, id, 162, "Historical Market Data Service error message:Requested too many bars.");
            return;
        }
        var epoch = (m["formatDate"]?.GetValue<int>() ?? 1) == 2;
        var sent = 0;
        for (var bar = start; bar + barSeconds <= last || (bar < last && barSeconds >= 86400); bar += barSeconds)
        {
            if (regularHours && barSeconds < 86400 && !sessions.Any(session => bar >= session.Start && bar < session.End)) continue;
            var time = DateTimeOffset.FromUnixTimeSeconds(bar).UtcDateTime;
            var label = barSeconds >= 86400 ? time.ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                : epoch ? bar.ToString(CultureInfo.InvariantCulture) : time.ToString("yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC";
            s.Send(new JsonObject { ["m"] = "historicalData", ["id"] = id, ["bar"] = Wire.Node(SimulatedMarket.Bar(listing, bar, Math.Min(bar + barSeconds, last), label)) });
            sent++;
        }
        if (sent == 0) { Error(s, id, 162, "Historical Market Data Service error message:HMDS query returned no data"); return; }
        s.Send(new JsonObject
        {
            ["m"] = "historicalDataEnd", ["id"] = id, ["start"] = Stamp(DateTimeOffset.FromUnixTimeSeconds(first)), ["end"] = Stamp(end.Value)
        });
    }

    private void HistoricalTicks(Session s, int id, Listing listing, JsonObject m, DateTimeOffset now)
    {
        var startText = m["start"]?.GetValue<string>() ?? "";
        var anchor = SimulatedMarket.ParseTime(startText.Length > 0 ? startText : m["end"]?.GetValue<string>() ?? "", now);
        if (anchor is null) { Error(s, id, 321, "Error validating request: invalid start or end time."); return; }
        var count = Math.Clamp(m["count"]?.GetValue<int>() ?? 1000, 1, 1000);
        var forward = startText.Length > 0;
        var at = anchor.Value.ToUnixTimeSeconds();
        // Regular-hours requests take only the seconds inside sessions, searched over a week.
        var sessions = (m["useRth"]?.GetValue<bool>() ?? false)
            ? SimulatedMarket.SessionSeconds(listing, forward ? at : at - 7 * 86400, forward ? at + 7 * 86400 : at, true)
            : [(long.MinValue, long.MaxValue)];
        var seconds = new List<long>();
        for (var second = at; seconds.Count < count && (forward ? second <= now.ToUnixTimeSeconds() : second > at - 7 * 86400); second += forward ? 1 : -1)
            if (second <= now.ToUnixTimeSeconds() && sessions.Any(session => second >= session.Start && second < session.End)) seconds.Add(second);
        if (!forward) seconds.Reverse();
        if (Paced(s, id, m, now)) return;
        JsonObject Ticks(string name, object ticks) => new() { ["m"] = name, ["id"] = id, ["ticks"] = Wire.Node(ticks), ["done"] = true };
        switch (m["whatToShow"]?.GetValue<string>() ?? "")
        {
            case "TRADES":
                s.Send(Ticks("historicalTicksLast", seconds.Select(second => new HistoricalTickLast
                {
                    Time = second, Price = SimulatedMarket.Price(listing, second), Size = SimulatedMarket.Size(listing, second), Exchange = listing.PrimaryExch
                }).ToArray()));
                break;
            case "BID_ASK":
                s.Send(Ticks("historicalTicksBidAsk", seconds.Select(second => SimulatedMarket.Quote(listing, second)).Select((q, i) => new HistoricalTickBidAsk
                {
                    Time = seconds[i], PriceBid = q.Bid, PriceAsk = q.Ask, SizeBid = q.BidSize, SizeAsk = q.AskSize
                }).ToArray()));
                break;
            case "MIDPOINT":
                s.Send(Ticks("historicalTicks", seconds.Select(second => SimulatedMarket.Quote(listing, second)).Select((q, i) => new HistoricalTick
                {
                    Time = seconds[i], Price = (q.Bid + q.Ask) / 2
                }).ToArray()));
                break;
            default:
                Error(s, id, 321, "Error validating request: historical ticks need TRADES, BID_ASK or MIDPOINT.");
                break;
        }
    }

    /// <summary>IB's pacing rule for identical historical requests: the same one again within 15 seconds is refused.</summary>
    private bool Paced(Session s, int id, JsonObject m, DateTimeOffset now)
    {
        // This is the only pacing limit enforced here. TWS also refuses six requests for one
        // contract within two seconds and more than sixty within ten minutes, and this stub lets
        // both through.
        var request = (JsonObject)m.DeepClone();
        request.Remove("id");
        var key = Wire.Format(request);
        foreach (var old in _recentRequests.Where(pair => now - pair.Value > TimeSpan.FromSeconds(15)).Select(pair => pair.Key).ToArray())
            _recentRequests.Remove(old);
        if (_recentRequests.TryAdd(key, now)) return false;
        Error(s, id, 162, "Historical Market Data Service error message:Historical data request pacing violation");
        return true;
    }

    private void PlaceOrder(Session s, int id, Contract contract, Order order, DateTimeOffset now)
    {
        var listing = Resolve(contract, now);
        if (listing is null) { Error(s, id, 200, "No security definition has been found for the request"); return; }
        // TWS accepts many more order types than these five. Here any other type is refused with
        // code 321.
        var invalid = order.Action is not ("BUY" or "SELL") || order.TotalQuantity <= 0 ? "The order's action or quantity is invalid."
            : order.OrderType is not ("MKT" or "LMT" or "STP" or "STP LMT" or "TRAIL") ? "Unsupported order type."
            : order.OrderType == "TRAIL" && !(order.AuxPrice is > 0 and < double.MaxValue) ? "The trailing amount is missing."
            : order.Tif == "GTD" && SimulatedMarket.ParseTime(order.GoodTillDate, now) is null ? "The good-till date is invalid."
            : order.OrderType is "LMT" or "STP LMT" && !(order.LmtPrice is > 0 and < double.MaxValue) ? "The limit price is missing."
            : order.OrderType is "STP" or "STP LMT" && !(order.AuxPrice is > 0 and < double.MaxValue) ? "The stop price is missing."
            : order.Account.Length > 0 && order.Account != PaperAccount.Id ? "The account code is invalid."
            : order.ParentId != 0 && !Account.Orders.ContainsKey((s.ClientId, order.ParentId)) ? $"Can't find the parent order with id = {order.ParentId}."
            : null;
        if (invalid is not null) { Error(s, id, 321, "Error validating request: " + invalid); return; }
        order.OrderId = id;
        order.ClientId = s.ClientId;
        order.Account = PaperAccount.Id;
        if (Account.Orders.TryGetValue((s.ClientId, id), out var existing))
        {
            if (existing.Terminal) { Error(s, id, 104, $"Can't modify a {existing.Status.ToLowerInvariant()} order."); return; }
            order.PermId = existing.Order.PermId;
            existing.Order = order;
            existing.Triggered = false;
            if (existing.Transmitted) SendOrderToOwner(existing);
        }
        else
        {
            order.PermId = Account.NextPermId();
            Account.Orders[(s.ClientId, id)] = new PaperOrder { Listing = listing, Order = order };
            _nextOrderId = Math.Max(_nextOrderId, id + 1);
        }
        if (order.Transmit)
        {
            // A transmitted child sends its held parent and siblings too, as a bracket's last leg does.
            var placed = Account.Orders[(s.ClientId, id)];
            var root = Account.Parent(placed) ?? placed;
            foreach (var held in new[] { root }.Concat(Account.Children(root)).Where(o => !o.Transmitted && !o.Terminal))
            {
                held.Transmitted = true;
                held.Status = Account.Parent(held) is { Status: not "Filled" } ? "PreSubmitted" : "Submitted";
                SendOrderToOwner(held);
            }
        }
        Match(now);
    }

    private void Cancel(PaperOrder order)
    {
        order.Status = "Cancelled";
        SendOrderToOwner(order);
        foreach (var s in Owners(order)) Error(s, order.Order.OrderId, 202, "Order Canceled - reason:");
        foreach (var child in Account.Children(order).Where(child => !child.Terminal).ToArray()) Cancel(child);
    }

    /// <summary>Fills every working order that the market now reaches, then cancels what they cancel.</summary>
    private void Match(DateTimeOffset now)
    {
        var second = now.ToUnixTimeSeconds();
        for (var progress = true; progress;)
        {
            progress = false;
            foreach (var order in Account.Orders.Values.Where(o => o.Transmitted && !o.Terminal && Account.Parent(o) is null or { Status: "Filled" }).ToArray())
            {
                if (order.Terminal) continue;
                if (order.Expired(now)) { Cancel(order); continue; }
                if (order.Status == "PreSubmitted") { order.Status = "Submitted"; SendOrderToOwner(order); }
                if (PaperAccount.Marketable(order, SimulatedMarket.Quote(order.Listing, second)) is not { } price) continue;
                var fill = Account.Fill(order, price, now);
                SendOrderToOwner(order);
                foreach (var s in Owners(order)) SendFill(s, -1, fill);
                foreach (var linked in Account.Linked(order).ToArray()) Cancel(linked);
                var position = Account.Positions[order.Listing.ConId];
                foreach (var s in _sessions.Where(s => s.Positions)) SendPosition(s, position);
                foreach (var s in _sessions.Where(s => s.Account))
                {
                    SendAccount(s, second);
                    SendPortfolio(s, position, second);
                }
                progress = true;
            }
        }
    }

    private IEnumerable<Session> Owners(PaperOrder order) => _sessions.Where(s => s.ClientId == order.Order.ClientId || s.ClientId == 0).ToArray();

    private void SendOrderToOwner(PaperOrder order)
    {
        foreach (var s in Owners(order)) SendOrder(s, order);
    }

    private static void SendOrder(Session s, PaperOrder order)
    {
        s.Send(new JsonObject
        {
            ["m"] = "openOrder", ["orderId"] = order.Order.OrderId, ["contract"] = Wire.Node(order.Listing.ToContract()),
            ["order"] = Wire.Node(order.Order), ["state"] = Wire.Node(new OrderState { Status = order.Status })
        });
        s.Send(new JsonObject
        {
            ["m"] = "orderStatus", ["orderId"] = order.Order.OrderId, ["status"] = order.Status, ["filled"] = order.Filled,
            ["remaining"] = order.Order.TotalQuantity - order.Filled, ["avgFillPrice"] = order.AverageFillPrice, ["permId"] = order.Order.PermId,
            ["parentId"] = order.Order.ParentId, ["lastFillPrice"] = order.AverageFillPrice, ["clientId"] = order.Order.ClientId, ["whyHeld"] = ""
        });
    }

    private static void SendFill(Session s, int requestId, PaperFill fill)
    {
        s.Send(new JsonObject
        {
            ["m"] = "execDetails", ["id"] = requestId, ["contract"] = Wire.Node(fill.Order.Listing.ToContract()), ["execution"] = Wire.Node(fill.Execution)
        });
        s.Send(new JsonObject { ["m"] = "commissionAndFeesReport", ["report"] = Wire.Node(fill.Commission) });
    }

    private static void SendPosition(Session s, PaperPosition position) => s.Send(new JsonObject
    {
        ["m"] = "position", ["account"] = PaperAccount.Id, ["contract"] = Wire.Node(position.Listing.ToContract()),
        ["position"] = position.Quantity, ["averageCost"] = position.AveragePrice * position.Listing.PointValue
    });

    private void SendPortfolio(Session s, PaperPosition position, long second)
    {
        var price = SimulatedMarket.Price(position.Listing, second);
        s.Send(new JsonObject
        {
            ["m"] = "updatePortfolio", ["contract"] = Wire.Node(position.Listing.ToContract()), ["position"] = position.Quantity,
            ["marketPrice"] = price, ["marketValue"] = Account.MarketValue(position, second),
            ["averageCost"] = position.AveragePrice * position.Listing.PointValue,
            ["unrealizedPnl"] = (double)position.Quantity * (price - position.AveragePrice) * position.Listing.PointValue,
            ["realizedPnl"] = position.Realized, ["account"] = PaperAccount.Id
        });
    }

    private void SendAccount(Session s, long second)
    {
        foreach (var (key, value) in Account.Values(second))
            s.Send(new JsonObject { ["m"] = "updateAccountValue", ["key"] = key, ["value"] = value, ["currency"] = key.StartsWith("Account") ? "" : PaperAccount.Currency, ["account"] = PaperAccount.Id });
        s.Send(new JsonObject { ["m"] = "updateAccountTime", ["time"] = DateTimeOffset.FromUnixTimeSeconds(second).UtcDateTime.ToString("HH:mm", CultureInfo.InvariantCulture) });
    }

    private void SendPnl(Session s, int id, long second)
    {
        var unrealized = Math.Round(Account.Unrealized(second), 2);
        s.Send(new JsonObject { ["m"] = "pnl", ["id"] = id, ["daily"] = unrealized + Account.Realized, ["unrealized"] = unrealized, ["realized"] = Account.Realized });
    }

    private static void SendQuote(Session s, int id, Sub sub, long second, bool full)
    {
        var listing = sub.Listing;
        var quote = SimulatedMarket.Quote(listing, second);
        // Only types 3 and 4 change the field ids. Type 2 (frozen) streams live values here, while
        // TWS would repeat the last values recorded at the close.
        var delayed = s.DataType is 3 or 4;
        void Price(int live, int late, double value) => s.Send(new JsonObject { ["m"] = "tickPrice", ["id"] = id, ["field"] = delayed ? late : live, ["price"] = value });
        void Size(int live, int late, decimal value) => s.Send(new JsonObject { ["m"] = "tickSize", ["id"] = id, ["field"] = delayed ? late : live, ["size"] = value });
        var dayStart = second - second % 86400;
        var day = SimulatedMarket.Bar(listing, dayStart, second + 1, "");
        Price(1, 66, quote.Bid); Size(0, 69, quote.BidSize);
        Price(2, 67, quote.Ask); Size(3, 70, quote.AskSize);
        Price(4, 68, quote.Last); Size(5, 71, quote.LastSize);
        Size(8, 74, day.Volume);
        s.Send(new JsonObject { ["m"] = "tickString", ["id"] = id, ["field"] = 45, ["value"] = second.ToString(CultureInfo.InvariantCulture) });
        var generic = sub.Generic.Split(',', StringSplitOptions.TrimEntries);
        if (generic.Contains("233"))
            s.Send(new JsonObject
            {
                ["m"] = "tickString", ["id"] = id, ["field"] = 48,
                ["value"] = string.Create(CultureInfo.InvariantCulture, $"{quote.Last};{quote.LastSize};{second * 1000};{day.Volume};{day.WAP};false")
            });
        if (!full) return;
        Price(6, 72, day.High); Price(7, 73, day.Low); Price(14, 14, day.Open);
        Price(9, 75, SimulatedMarket.Price(listing, dayStart - 1));
        s.Send(new JsonObject { ["m"] = "tickGeneric", ["id"] = id, ["field"] = 49, ["value"] = 0 });
        if (generic.Contains("236"))
        {
            s.Send(new JsonObject { ["m"] = "tickGeneric", ["id"] = id, ["field"] = 46, ["value"] = 3 });
            Size(89, 89, 1_000_000);
        }
        if (generic.Contains("165"))
        {
            var year = SimulatedMarket.Bar(listing, dayStart - 365 * 86400L, dayStart, "");
            Price(19, 19, year.Low); Price(20, 20, year.High);
            Size(21, 21, year.Volume / 365 / 100);
        }
    }

    private static void SendDepth(Session s, int id, Sub sub, long second, int operation)
    {
        for (var side = 0; side <= 1; side++)
            for (var row = 0; row < sub.Rows; row++)
            {
                var (price, size) = SimulatedMarket.Depth(sub.Listing, second, side, row);
                var message = new JsonObject
                {
                    ["m"] = sub.Smart ? "updateMktDepthL2" : "updateMktDepth", ["id"] = id, ["position"] = row,
                    ["operation"] = operation, ["side"] = side, ["price"] = price, ["size"] = size
                };
                if (sub.Smart) { message["marketMaker"] = sub.Listing.PrimaryExch; message["smart"] = true; }
                s.Send(message);
            }
    }

    /// <summary>Runs four times a second: streams each new second's data and matches orders.</summary>
    private void Pump()
    {
        var now = DateTimeOffset.UtcNow;
        var second = now.ToUnixTimeSeconds();
        lock (_sync)
        {
            if (_stop.IsCancellationRequested || second == _lastSecond) return;
            var previous = Math.Max(_lastSecond, second - 5);
            _lastSecond = second;
            foreach (var s in _sessions.ToArray())
            {
                foreach (var (id, sub) in s.Quotes) SendQuote(s, id, sub, second, full: false);
                foreach (var (id, sub) in s.Depth) SendDepth(s, id, sub, second, operation: 1);
                foreach (var (id, sub) in s.Trades)
                    for (var t = previous + 1; t <= second; t++)
                        s.Send(new JsonObject
                        {
                            ["m"] = "tickByTickAllLast", ["id"] = id, ["tickType"] = 2, ["time"] = t, ["price"] = SimulatedMarket.Price(sub.Listing, t),
                            ["size"] = SimulatedMarket.Size(sub.Listing, t), ["exchange"] = sub.Listing.PrimaryExch, ["conditions"] = ""
                        });
                foreach (var (id, sub) in s.Bars)
                    for (var t = previous + 1; t <= second; t++)
                        if (t % 5 == 0)
                        {
                            var bar = SimulatedMarket.Bar(sub.Listing, t - 5, t, "");
                            s.Send(new JsonObject
                            {
                                ["m"] = "realtimeBar", ["id"] = id, ["time"] = t - 5, ["open"] = bar.Open, ["high"] = bar.High, ["low"] = bar.Low,
                                ["close"] = bar.Close, ["volume"] = bar.Volume, ["wap"] = bar.WAP, ["count"] = bar.Count
                            });
                        }
                foreach (var id in s.Pnl) SendPnl(s, id, second);
            }
            Match(now);
        }
    }

    private sealed record Sub(Listing Listing, string Generic = "", int Rows = 0, bool Smart = false);

    private sealed class Session(TcpClient client)
    {
        private readonly object _write = new();
        public int ClientId { get; set; } = -1;
        public int DataType { get; set; } = 1;
        public Dictionary<int, Sub> Quotes { get; } = [];
        public Dictionary<int, Sub> Bars { get; } = [];
        public Dictionary<int, Sub> Trades { get; } = [];
        public Dictionary<int, Sub> Depth { get; } = [];
        public HashSet<int> Pnl { get; } = [];
        public bool Account { get; set; }
        public bool Positions { get; set; }

        public void Send(JsonObject message)
        {
            var bytes = Encoding.UTF8.GetBytes(Wire.Format(message) + "\n");
            try
            {
                lock (_write) client.GetStream().Write(bytes);
            }
            catch (Exception) { Close(); }
        }

        public void Close()
        {
            try { client.Close(); } catch { }
        }
    }
}
