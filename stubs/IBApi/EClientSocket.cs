// Stand-in for the official IB API client library: the client socket, the reader and its signal.
// Requests go to the stand-in gateway (stubs/IbGateway) as one JSON object per line ("op" names
// the request); its answers come back the same way ("m" names the callback) and the reader hands
// them to the EWrapper.
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace IBApi;

public interface EReaderSignal
{
    void issueSignal();
    void waitForSignal();
}

public class EReaderMonitorSignal : EReaderSignal
{
    private readonly SemaphoreSlim _signal = new(0);
    public void issueSignal() => _signal.Release();
    public void waitForSignal() => _signal.Wait();
}

/// <summary>The line protocol shared by this client and the stand-in gateway.</summary>
public static class Wire
{
    public static readonly JsonSerializerOptions Options = new()
    {
        NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals
    };
    public static JsonNode? Node<T>(T value) => JsonSerializer.SerializeToNode(value, Options);
    public static T Get<T>(JsonNode? node) => node is null ? default! : node.Deserialize<T>(Options)!;
    public static string Format(JsonObject message) => message.ToJsonString(Options);
    public static long NowMilliseconds => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
}

public class EClientSocket
{
    private readonly EWrapper _wrapper;
    private readonly object _sendLock = new();
    private TcpClient? _tcp;
    private StreamReader? _in;
    private Stream? _out;
    private volatile bool _connected;

    public EClientSocket(EWrapper wrapper, EReaderSignal signal)
    {
        _wrapper = wrapper;
    }

    public bool AsyncEConnect { get; set; }
    public int ServerVersion { get; private set; }
    public bool IsConnected() => _connected;

    public void eConnect(string host, int port, int clientId)
    {
        try
        {
            _tcp = new TcpClient { NoDelay = true };
            _tcp.Connect(host, port);
            var stream = _tcp.GetStream();
            _in = new StreamReader(stream, new UTF8Encoding(false));
            _out = stream;
            _connected = true;
            Send(new JsonObject { ["op"] = "hello", ["clientId"] = clientId });
            // Without AsyncEConnect the server version is read here, as the official client does.
            if (!AsyncEConnect && ReadMessage() is { } first) Dispatch(first);
        }
        catch (Exception e) when (e is SocketException or IOException)
        {
            _connected = false;
            _tcp?.Dispose();
            _tcp = null;
            _wrapper.error(-1, Wire.NowMilliseconds, 502, "Couldn't connect to TWS: " + e.Message, "");
        }
    }

    public void eDisconnect()
    {
        var wasOpen = _tcp is not null;
        _connected = false;
        ServerVersion = 0;
        try { _tcp?.Close(); } catch { }
        _tcp = null;
        if (wasOpen) _wrapper.connectionClosed();
    }

    public void startApi() => Send(new JsonObject { ["op"] = "startApi" });
    public void reqIds(int numIds) => Send(new JsonObject { ["op"] = "reqIds" });
    public void reqCurrentTime() => Send(new JsonObject { ["op"] = "reqCurrentTime" });
    public void reqContractDetails(int reqId, Contract contract) =>
        Send(new JsonObject { ["op"] = "reqContractDetails", ["id"] = reqId, ["contract"] = Wire.Node(contract) });
    public void reqMatchingSymbols(int reqId, string pattern) =>
        Send(new JsonObject { ["op"] = "reqMatchingSymbols", ["id"] = reqId, ["pattern"] = pattern });
    public void reqMarketDataType(int marketDataType) =>
        Send(new JsonObject { ["op"] = "reqMarketDataType", ["type"] = marketDataType });
    /// <summary>
    /// The regulatorySnapshot flag and the options list are not sent in this stub, unlike the IB
    /// API client, which sends both.
    /// </summary>
    public void reqMktData(int tickerId, Contract contract, string genericTickList, bool snapshot, bool regulatorySnapshot, List<TagValue> mktDataOptions) =>
        Send(new JsonObject { ["op"] = "reqMktData", ["id"] = tickerId, ["contract"] = Wire.Node(contract), ["genericTicks"] = genericTickList, ["snapshot"] = snapshot });
    public void cancelMktData(int tickerId) => Cancel("cancelMktData", tickerId);
    public void reqRealTimeBars(int tickerId, Contract contract, int barSize, string whatToShow, bool useRTH, List<TagValue> realTimeBarsOptions) =>
        Send(new JsonObject { ["op"] = "reqRealTimeBars", ["id"] = tickerId, ["contract"] = Wire.Node(contract), ["barSize"] = barSize, ["whatToShow"] = whatToShow, ["useRth"] = useRTH });
    public void cancelRealTimeBars(int tickerId) => Cancel("cancelRealTimeBars", tickerId);
    /// <summary>
    /// This stub drops numberOfTicks and ignoreSize; the IB API client sends both.
    /// </summary>
    public void reqTickByTickData(int requestId, Contract contract, string tickType, int numberOfTicks, bool ignoreSize) =>
        Send(new JsonObject { ["op"] = "reqTickByTickData", ["id"] = requestId, ["contract"] = Wire.Node(contract), ["tickType"] = tickType });
    public void cancelTickByTickData(int requestId) => Cancel("cancelTickByTickData", requestId);
    public void reqMarketDepth(int tickerId, Contract contract, int numRows, bool isSmartDepth, List<TagValue> mktDepthOptions) =>
        Send(new JsonObject { ["op"] = "reqMktDepth", ["id"] = tickerId, ["contract"] = Wire.Node(contract), ["rows"] = numRows, ["smart"] = isSmartDepth });
    /// <summary>
    /// This stub sends no smart-depth flag with the cancel, unlike the IB API client.
    /// </summary>
    public void cancelMktDepth(int tickerId, bool isSmartDepth) => Cancel("cancelMktDepth", tickerId);
    /// <summary>
    /// This stub does not send keepUpToDate or the chart options; the IB API client sends both.
    /// </summary>
    public void reqHistoricalData(int tickerId, Contract contract, string endDateTime, string durationStr, string barSizeSetting, string whatToShow, int useRTH, int formatDate, bool keepUpToDate, List<TagValue> chartOptions) =>
        Send(new JsonObject
        {
            ["op"] = "reqHistoricalData", ["id"] = tickerId, ["contract"] = Wire.Node(contract), ["end"] = endDateTime,
            ["duration"] = durationStr, ["barSize"] = barSizeSetting, ["whatToShow"] = whatToShow, ["useRth"] = useRTH != 0, ["formatDate"] = formatDate
        });
    public void cancelHistoricalData(int reqId) => Cancel("cancelHistoricalData", reqId);
    /// <summary>
    /// This stub does not send ignoreSize or the misc options, unlike the IB API client.
    /// </summary>
    public void reqHistoricalTicks(int reqId, Contract contract, string startDateTime, string endDateTime, int numberOfTicks, string whatToShow, int useRth, bool ignoreSize, List<TagValue> miscOptions) =>
        Send(new JsonObject
        {
            ["op"] = "reqHistoricalTicks", ["id"] = reqId, ["contract"] = Wire.Node(contract), ["start"] = startDateTime,
            ["end"] = endDateTime, ["count"] = numberOfTicks, ["whatToShow"] = whatToShow, ["useRth"] = useRth != 0
        });
    public void reqAccountUpdates(bool subscribe, string acctCode) =>
        Send(new JsonObject { ["op"] = "reqAccountUpdates", ["subscribe"] = subscribe, ["account"] = acctCode });
    public void reqPositions() => Send(new JsonObject { ["op"] = "reqPositions" });
    public void cancelPositions() => Send(new JsonObject { ["op"] = "cancelPositions" });
    /// <summary>
    /// This stub does not send the model code; the IB API client does.
    /// </summary>
    public void reqPnL(int reqId, string account, string modelCode) =>
        Send(new JsonObject { ["op"] = "reqPnL", ["id"] = reqId, ["account"] = account });
    public void cancelPnL(int reqId) => Cancel("cancelPnL", reqId);
    public void reqAllOpenOrders() => Send(new JsonObject { ["op"] = "reqAllOpenOrders" });
    /// <summary>
    /// This stub does not send the apiOnly flag; the IB API client does.
    /// </summary>
    public void reqCompletedOrders(bool apiOnly) => Send(new JsonObject { ["op"] = "reqCompletedOrders" });
    public void reqExecutions(int reqId, ExecutionFilter filter) =>
        Send(new JsonObject { ["op"] = "reqExecutions", ["id"] = reqId, ["filter"] = Wire.Node(filter) });
    public void placeOrder(int id, Contract contract, Order order) =>
        Send(new JsonObject { ["op"] = "placeOrder", ["id"] = id, ["contract"] = Wire.Node(contract), ["order"] = Wire.Node(order) });
    /// <summary>
    /// This stub does not send the OrderCancel argument; the IB API client does.
    /// </summary>
    public void cancelOrder(int orderId, OrderCancel orderCancel) => Cancel("cancelOrder", orderId);

    private void Cancel(string op, int id) => Send(new JsonObject { ["op"] = op, ["id"] = id });

    private void Send(JsonObject message)
    {
        var id = message["id"]?.GetValue<int>() ?? -1;
        var stream = _out;
        if (!_connected || stream is null)
        {
            _wrapper.error(id, Wire.NowMilliseconds, 504, "Not connected", "");
            return;
        }
        var bytes = Encoding.UTF8.GetBytes(Wire.Format(message) + "\n");
        try
        {
            lock (_sendLock) stream.Write(bytes);
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException)
        {
            _wrapper.error(id, Wire.NowMilliseconds, 509, "Exception caught while sending: " + e.Message, "");
        }
    }

    internal JsonObject? ReadMessage()
    {
        try
        {
            var line = _in?.ReadLine();
            return line is null ? null : JsonNode.Parse(line) as JsonObject;
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException)
        {
            return null;
        }
    }

    internal void Dispatch(JsonObject m)
    {
        int I(string name) => m[name]?.GetValue<int>() ?? 0;
        long L(string name) => m[name]?.GetValue<long>() ?? 0;
        double D(string name) => Wire.Get<double>(m[name]);
        decimal M(string name) => m[name]?.GetValue<decimal>() ?? 0;
        string S(string name) => m[name]?.GetValue<string>() ?? "";
        bool B(string name) => m[name]?.GetValue<bool>() ?? false;
        T O<T>(string name) => Wire.Get<T>(m[name]);
        var w = _wrapper;
        switch (S("m"))
        {
            case "serverVersion": ServerVersion = I("version"); w.connectAck(); break;
            case "error": w.error(I("id"), L("time"), I("code"), S("message"), S("json")); break;
            case "nextValidId": w.nextValidId(I("orderId")); break;
            case "managedAccounts": w.managedAccounts(S("accounts")); break;
            case "currentTime": w.currentTime(L("time")); break;
            case "contractDetails": w.contractDetails(I("id"), O<ContractDetails>("details")); break;
            case "contractDetailsEnd": w.contractDetailsEnd(I("id")); break;
            case "symbolSamples": w.symbolSamples(I("id"), O<ContractDescription[]>("descriptions")); break;
            // Tick attributes are always defaults in this stub, unlike the IB API client, which
            // decodes them from the message.
            case "tickPrice": w.tickPrice(I("id"), I("field"), D("price"), new TickAttrib()); break;
            case "tickSize": w.tickSize(I("id"), I("field"), M("size")); break;
            case "tickString": w.tickString(I("id"), I("field"), S("value")); break;
            case "tickGeneric": w.tickGeneric(I("id"), I("field"), D("value")); break;
            case "updateMktDepth": w.updateMktDepth(I("id"), I("position"), I("operation"), I("side"), D("price"), M("size")); break;
            case "updateMktDepthL2":
                w.updateMktDepthL2(I("id"), I("position"), S("marketMaker"), I("operation"), I("side"), D("price"), M("size"), B("smart")); break;
            case "tickByTickAllLast":
                w.tickByTickAllLast(I("id"), I("tickType"), L("time"), D("price"), M("size"), new TickAttribLast(), S("exchange"), S("conditions")); break;
            case "realtimeBar":
                w.realtimeBar(I("id"), L("time"), D("open"), D("high"), D("low"), D("close"), M("volume"), M("wap"), I("count")); break;
            case "historicalData": w.historicalData(I("id"), O<Bar>("bar")); break;
            case "historicalDataEnd": w.historicalDataEnd(I("id"), S("start"), S("end")); break;
            case "historicalSchedule":
                w.historicalSchedule(I("id"), S("start"), S("end"), S("timeZone"), O<HistoricalSession[]>("sessions")); break;
            case "historicalTicks": w.historicalTicks(I("id"), O<HistoricalTick[]>("ticks"), B("done")); break;
            case "historicalTicksBidAsk": w.historicalTicksBidAsk(I("id"), O<HistoricalTickBidAsk[]>("ticks"), B("done")); break;
            case "historicalTicksLast": w.historicalTicksLast(I("id"), O<HistoricalTickLast[]>("ticks"), B("done")); break;
            case "updateAccountValue": w.updateAccountValue(S("key"), S("value"), S("currency"), S("account")); break;
            case "updatePortfolio":
                w.updatePortfolio(O<Contract>("contract"), M("position"), D("marketPrice"), D("marketValue"), D("averageCost"),
                    D("unrealizedPnl"), D("realizedPnl"), S("account")); break;
            case "updateAccountTime": w.updateAccountTime(S("time")); break;
            case "accountDownloadEnd": w.accountDownloadEnd(S("account")); break;
            case "position": w.position(S("account"), O<Contract>("contract"), M("position"), D("averageCost")); break;
            case "positionEnd": w.positionEnd(); break;
            case "pnl": w.pnl(I("id"), D("daily"), D("unrealized"), D("realized")); break;
            case "openOrder": w.openOrder(I("orderId"), O<Contract>("contract"), O<Order>("order"), O<OrderState>("state")); break;
            case "openOrderEnd": w.openOrderEnd(); break;
            case "completedOrder": w.completedOrder(O<Contract>("contract"), O<Order>("order"), O<OrderState>("state")); break;
            case "completedOrdersEnd": w.completedOrdersEnd(); break;
            case "orderStatus":
                // The last argument, the market cap price, is always 0 in this stub.
                w.orderStatus(I("orderId"), S("status"), M("filled"), M("remaining"), D("avgFillPrice"), L("permId"), I("parentId"),
                    D("lastFillPrice"), I("clientId"), S("whyHeld"), 0); break;
            case "execDetails": w.execDetails(I("id"), O<Contract>("contract"), O<Execution>("execution")); break;
            case "execDetailsEnd": w.execDetailsEnd(I("id")); break;
            case "commissionAndFeesReport": w.commissionAndFeesReport(O<CommissionAndFeesReport>("report")); break;
        }
    }
}

/// <summary>
/// Reads the gateway's messages: putMessageToQueue takes one from the socket (false once the
/// connection has ended) and processMsgs hands every queued one to the wrapper.
/// </summary>
public class EReader
{
    private readonly EClientSocket _client;
    private readonly EReaderSignal _signal;
    private readonly System.Collections.Concurrent.ConcurrentQueue<JsonObject> _queue = new();

    public EReader(EClientSocket clientSocket, EReaderSignal signal)
    {
        _client = clientSocket;
        _signal = signal;
    }

    public bool putMessageToQueue()
    {
        var message = _client.ReadMessage();
        if (message is null) return false;
        _queue.Enqueue(message);
        _signal.issueSignal();
        return true;
    }

    public void processMsgs()
    {
        while (_queue.TryDequeue(out var message)) _client.Dispatch(message);
    }
}
