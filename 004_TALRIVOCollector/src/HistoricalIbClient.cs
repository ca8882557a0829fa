/*
 * Connects to an IB Gateway through the IBApi socket client and turns its callback replies into
 * awaitable results for contract resolution, session schedules, historical ticks and five-second
 * bars. ConnectAsync starts one long-running pump task that reads and dispatches messages, and the
 * nested Wrapper receives each callback on that task and completes the Pending entry registered
 * under the callback's request id. RequestAsync is the single path for outgoing queries: a
 * one-slot gate keeps one request in flight, and each entry is registered before sending and
 * awaited for at most 90 seconds. The schedule, tick and bar methods first reserve capacity from
 * the shared HistoricalRequestLimiter. Connection loss or disposal fails the ready signal and
 * every outstanding request through FailAll.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.Sockets;
using IBApi;

namespace TALRIVO.Collector;

/// <summary>
/// The optional beforeRequest action runs at the start of ConnectAsync and again just before every
/// request is sent.
/// </summary>
public sealed class HistoricalIbClient(HistoricalRequestLimiter limiter, Action? beforeRequest = null) : IHistoricalCollectionBroker, IAsyncDisposable
{
    private HistoricalRequestLimiter limiter = limiter;
    private Action? beforeHistoricalRequest = beforeRequest;
    /// <summary>
    /// Outstanding requests keyed by request id; an entry lives only for the duration of one
    /// RequestAsync call, so callbacks for removed ids are ignored.
    /// </summary>
    private readonly ConcurrentDictionary<int, Pending> _pending = new();
    /// <summary>
    /// One permit, so requests are sent and answered strictly one after another.
    /// </summary>
    private readonly SemaphoreSlim _requestGate = new(1);
    /// <summary>
    /// Completed by the nextValidId callback; ConnectAsync awaits it as the sign that the API
    /// handshake has finished.
    /// </summary>
    private readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private EClientSocket? _client;
    private Task? _pump;
    /// <summary>
    /// Set by DisposeAsync so the pump loop exits and its finally block does not report an
    /// unexpected close.
    /// </summary>
    private volatile bool _stopping;
    /// <summary>
    /// Incremented before each use, so the first request id is 7001.
    /// </summary>
    private int _requestId = 7000;

    /// <summary>
    /// The connection attempt as a whole, including the handshake, must finish within 20 seconds or
    /// the caller's token; otherwise the wait on _ready throws OperationCanceledException.
    /// </summary>
    public async Task ConnectAsync(GatewayProfile profile, CancellationToken ct)
    {
        beforeHistoricalRequest?.Invoke();
        if (profile.ClientId <= 0 || profile.Port is < 1 or > 65535 || string.IsNullOrWhiteSpace(profile.Host))
            throw new InvalidDataException("Invalid Gateway profile.");
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(ct);
        cancel.CancelAfter(TimeSpan.FromSeconds(20));
        // A plain TCP connect is made and dropped first, so an unreachable host or port fails here
        // before any API client is built.
        using (var probe = new TcpClient())
        {
            await probe.ConnectAsync(profile.Host, profile.Port, cancel.Token);
        }
        // This unused signal prevents the API's EClientSocket from spawning a blocking
        // C# reader thread.  We provide the single controlled reader loop below.
        var signal = new EReaderMonitorSignal();
        var client = new EClientSocket(new Wrapper(this), signal) { AsyncEConnect = true };
        _client = client;
        // If the timeout or caller cancels during connection, the API client is disconnected so
        // the pump loop can end.
        using var abort = cancel.Token.Register(() => client.eDisconnect());
        client.eConnect(profile.Host, profile.Port, profile.ClientId);
        var reader = new EReader(client, signal);
        // The pump runs on its own long-running thread under the invariant culture, so numbers in
        // callbacks are parsed independently of the machine's locale.
        _pump = Task.Factory.StartNew(() =>
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var started = false;
            try
            {
                // ServerVersion is still 0 before the handshake completes, which keeps the loop
                // running while IsConnected may not yet report true.
                while (!_stopping && (client.IsConnected() || client.ServerVersion == 0))
                {
                    // A false return means the socket read failed; the loop ends and the finally
                    // block fails all pending work.
                    if (!reader.putMessageToQueue()) break;
                    reader.processMsgs();
                    // Complete the binary version/client-id handshake before any API request.
                    if (!started && client.ServerVersion > 0) { client.startApi(); started = true; }
                }
            }
            catch (Exception e) { FailAll(new IOException("The IB connection failed.", e)); }
            finally { if (!_stopping) FailAll(new IOException("The IB connection closed.")); }
        }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        // Completes once nextValidId arrives; a connection error fails _ready through FailAll and
        // rethrows here.
        await _ready.Task.WaitAsync(cancel.Token);
    }

    public async Task<CollectionContract[]> ResolveAsync(CollectionDefinition definition, string sessionDate, CancellationToken ct)
    {
        // Futures are found by querying the whole series, including expired contracts, then
        // choosing the nearest contracts that expire on or after the session day.
        if (definition.Kind == "futures")
        {
            // The expiry is compared ordinally as an eight-digit string against the session date
            // with dashes removed, and contracts with a month-only expiry (shorter than eight
            // characters) are dropped. With ContractCount 2, the two earliest qualifying expiries
            // are kept, ties broken by conId.
            var date = sessionDate.Replace("-", "");
            var details = (await ContractsAsync(new Contract {
                Symbol = definition.Symbol, SecType = "FUT", Exchange = definition.Exchange,
                Currency = definition.Currency, TradingClass = definition.TradingClass,
                Multiplier = definition.Multiplier, IncludeExpired = true }, ct))
                .Where(d => d.Contract.SecType == "FUT" &&
                    d.Contract.LastTradeDateOrContractMonth.Length >= 8 &&
                    string.CompareOrdinal(d.Contract.LastTradeDateOrContractMonth[..8], date) >= 0)
                .OrderBy(d => d.Contract.LastTradeDateOrContractMonth).ThenBy(d => d.Contract.ConId)
                .Take(definition.ContractCount).ToArray();
            if (details.Length == 0)
                throw new InvalidDataException($"No dated futures contracts found for {definition.Symbol}.");
            // The contract keeps the routing exchange from the definition, not the exchange IB
            // reports.
            return details.Select(d => MapContract(d, definition.Exchange, definition.TimeZoneId)).DistinctBy(c => c.ConId).ToArray();
        }
        if (definition.Kind != "members") throw new InvalidDataException("Unsupported collection group.");
        // Never substitute today's index composition into an older or non-trading session.
        if (definition.MembershipDate != null && string.CompareOrdinal(definition.MembershipDate, sessionDate) > 0)
            throw new InvalidDataException("The index composition is newer than the requested session.");
        // Members are resolved one at a time, each lookup waiting through ContractsAsync's delay
        // and the request gate.
        var rows = new List<CollectionContract>();
        foreach (var member in definition.Members)
        {
            // When an ISIN is given, the symbol is blanked and the lookup goes by ISIN; a missing
            // conId is sent as 0.
            var details = await ContractsAsync(new Contract {
                Symbol = string.IsNullOrEmpty(member.Isin) ? member.Symbol : "", SecType = "STK",
                ConId = member.ConId ?? 0, SecIdType = string.IsNullOrEmpty(member.Isin) ? "" : "ISIN",
                SecId = member.Isin ?? "",
                Exchange = member.Exchange, PrimaryExch = member.PrimaryExchange, Currency = member.Currency }, ct);
            // Zero matches and several matches are both rejected, so each member maps to exactly
            // one contract.
            if (details.Length != 1) throw new InvalidDataException($"{member.Symbol}: specify a primary exchange or conId to resolve this ambiguous contract.");
            rows.Add(MapContract(details[0], member.Exchange, definition.TimeZoneId));
        }
        return rows.DistinctBy(c => c.ConId).ToArray();
    }

    public async Task<CollectionSchedule> ScheduleAsync(CollectionContract contract, string sessionDate, bool regularHours, CancellationToken ct)
    {
        var day = DateOnly.ParseExact(sessionDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
        // The request ends at midnight UTC two days after the session day, or now if that is still
        // in the future; the "4 D" window then covers the session day, and only sessions whose
        // RefDate matches that day are kept below.
        var end = new DateTimeOffset(day.AddDays(2).ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
        if (end > DateTimeOffset.UtcNow) end = DateTimeOffset.UtcNow;
        // Reserves one limiter unit under a key built from the contract, session day and hours
        // flag before the request is sent.
        await limiter.ReserveAsync($"schedule:{contract.ConId}:{sessionDate}:{regularHours}", 1, ct);
        ScheduleResponse response;
        try
        {
            response = await RequestAsync<ScheduleResponse>("schedule", id => Client.reqHistoricalData(id,
                NativeContract(contract), FormatEnd(end), "4 D", "1 day", "SCHEDULE", regularHours ? 1 : 0, 2,
                false, []), ct);
        }
        catch (HistoricalIbException e) when (e.NoData)
        {
            // If the exchange's clock is still on the requested day, its schedule may not
            // be published yet; the request can be completed later.
            var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, ExchangeZone(contract.TimeZoneId)).DateTime);
            if (day == today) throw new HistoricalSchedulePendingException(e);
            throw new InvalidDataException("IB could not provide the historical session schedule; collection cannot infer a closed market.", e);
        }
        // Session start and end strings are read in the schedule's own time zone and converted to
        // UTC, then ordered by start.
        var windows = response.Sessions.Where(s => s.RefDate == day.ToString("yyyyMMdd", CultureInfo.InvariantCulture))
            .Select(s => new CollectionWindow(ParseScheduleTime(s.StartDateTime, response.TimeZone), ParseScheduleTime(s.EndDateTime, response.TimeZone)))
            .OrderBy(w => w.Start).ToArray();
        return new CollectionSchedule(response.TimeZone, windows);
    }

    public async Task<CollectionRow[]> TicksAsync(CollectionContract contract, DateTimeOffset end, string stream, bool regularHours, CancellationToken ct)
    {
        // Only these two streams have callbacks that complete a tick request; any other name is
        // rejected before the limiter is touched.
        if (stream is not ("BID_ASK" or "TRADES")) throw new InvalidDataException("Only historical bid/ask and trades are permitted.");
        await limiter.ReserveAsync($"ticks:{contract.ConId}:{contract.Exchange}:{stream}:{end.ToUnixTimeSeconds()}:{regularHours}", 1, ct);
        try
        {
            // At most 1000 ticks are requested, ending at the given time; rows arrive through
            // historicalTicksBidAsk or historicalTicksLast depending on the stream.
            return await RequestAsync<CollectionRow[]>(stream, id => Client.reqHistoricalTicks(id,
                NativeContract(contract), "", FormatEnd(end), 1000, stream, regularHours ? 1 : 0, false, []), ct);
        }
        // A no-data page is treated as no rows; other errors remain exceptional.
        catch (HistoricalIbException e) when (e.NoData) { return []; }
    }

    public async Task<CollectionRow[]> BarsAsync(CollectionContract contract, DateTimeOffset start, DateTimeOffset end, bool regularHours, CancellationToken ct)
    {
        // The span is rounded up to whole seconds: a span of 90.2 seconds becomes 91 and is sent
        // as "91 S". Zero or negative spans and anything over 3600 seconds are rejected.
        var seconds = (int)Math.Ceiling((end - start).TotalSeconds);
        if (seconds is < 1 or > 3600) throw new InvalidDataException("Bar requests must be bounded to one hour.");
        await limiter.ReserveAsync($"bars:{contract.ConId}:{contract.Exchange}:{end.ToUnixTimeSeconds()}:{seconds}:{regularHours}", 1, ct);
        try
        {
            return await RequestAsync<CollectionRow[]>("bars", id => Client.reqHistoricalData(id,
                NativeContract(contract), FormatEnd(end), $"{seconds} S", "5 secs", "TRADES", regularHours ? 1 : 0, 2, false, []), ct);
        }
        // A no-data answer means the period has no five-second trade bars.
        catch (HistoricalIbException e) when (e.NoData) { return []; }
    }

    private async Task<ContractDetails[]> ContractsAsync(Contract contract, CancellationToken ct)
    {
        // Every contract lookup is preceded by a 210 ms pause, taken before waiting on the request
        // gate.
        await Task.Delay(210, ct);
        return await RequestAsync<ContractDetails[]>("contracts", id => Client.reqContractDetails(id, contract), ct);
    }

    /// <summary>
    /// Every send goes through this property, so a request on a dropped or never-opened connection
    /// fails with IOException instead of reaching the socket.
    /// </summary>
    private EClientSocket Client => _client?.IsConnected() == true ? _client : throw new IOException("The Gateway is disconnected.");

    /// <summary>
    /// The cast to T relies on the kind of callback that completes the entry: contract lookups
    /// yield ContractDetails[], bars and ticks CollectionRow[], schedules ScheduleResponse.
    /// </summary>
    private async Task<T> RequestAsync<T>(string kind, Action<int> send, CancellationToken ct)
    {
        await _requestGate.WaitAsync(ct);
        var id = Interlocked.Increment(ref _requestId);
        var pending = new Pending(kind);
        // The entry is registered before sending, so a fast reply on the pump thread always finds
        // it.
        _pending[id] = pending;
        try
        {
            beforeHistoricalRequest?.Invoke();
            send(id);
            // A reply slower than 90 seconds throws TimeoutException; the finally block still
            // removes the entry and cancels the query.
            return (T)await pending.Done.Task.WaitAsync(TimeSpan.FromSeconds(90), ct);
        }
        catch (HistoricalIbException e) when (e.PacingViolation)
        {
            // The limiter is told about the pacing violation before the exception reaches the
            // caller.
            await limiter.NotifyPacingViolationAsync(ct);
            throw;
        }
        finally
        {
            // Removing the entry first makes any late callbacks for this id find nothing and do
            // nothing.
            _pending.TryRemove(id, out _);
            // Long historical queries must be explicitly cancelled if the bounded
            // collector times out or is interrupted.
            if (kind is "bars" or "schedule" && _client?.IsConnected() == true)
                _client.cancelHistoricalData(id);
            _requestGate.Release();
        }
    }

    /// <summary>
    /// LocalSymbol falls back to Symbol and the time zone to the definition's zone when IB leaves
    /// them blank; nullable text fields become empty strings.
    /// </summary>
    private static CollectionContract MapContract(ContractDetails d, string routing, string fallbackZone) => new()
    {
        ConId = d.Contract.ConId, Symbol = d.Contract.Symbol,
        LocalSymbol = string.IsNullOrWhiteSpace(d.Contract.LocalSymbol) ? d.Contract.Symbol : d.Contract.LocalSymbol,
        Exchange = routing, PrimaryExchange = d.Contract.PrimaryExch ?? "",
        Currency = d.Contract.Currency, Expiry = d.Contract.LastTradeDateOrContractMonth ?? "",
        TimeZoneId = string.IsNullOrWhiteSpace(d.TimeZoneId) ? fallbackZone : d.TimeZoneId,
        SecurityType = d.Contract.SecType, Multiplier = d.Contract.Multiplier ?? "",
        TradingClass = d.Contract.TradingClass ?? ""
    };
    /// <summary>
    /// Requests identify the contract mainly by conId; IncludeExpired is set for futures so expired
    /// contracts can still be queried.
    /// </summary>
    private static Contract NativeContract(CollectionContract contract) => new() {
        ConId = contract.ConId, SecType = contract.SecurityType, Exchange = contract.Exchange,
        PrimaryExch = contract.PrimaryExchange, IncludeExpired = contract.SecurityType == "FUT" };

    /// <summary>
    /// The end time is always sent in UTC with an explicit "UTC" suffix, whatever the offset of the
    /// input.
    /// </summary>
    private static string FormatEnd(DateTimeOffset time) => time.UtcDateTime.ToString("yyyyMMdd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture);
    /// <summary>
    /// Accepts a date and time separated by a dash or a space, interpreted as wall-clock time in
    /// the given exchange zone.
    /// </summary>
    public static DateTimeOffset ParseScheduleTime(string value, string timeZone)
    {
        var zone = ExchangeZone(timeZone);
        var local = DateTime.SpecifyKind(DateTime.ParseExact(
            value.Trim(), ["yyyyMMdd-HH:mm:ss", "yyyyMMdd HH:mm:ss"],
            CultureInfo.InvariantCulture, DateTimeStyles.None), DateTimeKind.Unspecified);
        // Local times skipped or repeated by a daylight-saving change have no single UTC instant,
        // so they are rejected rather than guessed.
        if (zone.IsInvalidTime(local) || zone.IsAmbiguousTime(local))
            throw new InvalidDataException("An ambiguous exchange session timestamp requires review.");
        return new DateTimeOffset(TimeZoneInfo.ConvertTimeToUtc(local, zone), TimeSpan.Zero);
    }
    /// <summary>
    /// A few zone aliases are mapped to IANA ids, an empty id means UTC, and any other id is passed
    /// through; FindSystemTimeZoneById throws if the system does not know it.
    /// </summary>
    public static TimeZoneInfo ExchangeZone(string id) =>
        TimeZoneInfo.FindSystemTimeZoneById(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["MET"] = "Europe/Paris", ["CET"] = "Europe/Paris", ["US/Central"] = "America/Chicago",
            ["US/Eastern"] = "America/New_York", ["GB-Eire"] = "Europe/London"
        }.GetValueOrDefault(id, string.IsNullOrEmpty(id) ? "UTC" : id));
    /// <summary>
    /// Flags pack the tick attributes as bits: 1 for BidPastLow, 2 for AskPastHigh, so both set
    /// gives 3.
    /// </summary>
    public static CollectionRow MapBidAsk(HistoricalTickBidAsk tick, int ordinal) => new() {
        Timestamp = tick.Time, Ordinal = ordinal, Bid = Price(tick.PriceBid), Ask = Price(tick.PriceAsk),
        BidSize = Size(tick.SizeBid), AskSize = Size(tick.SizeAsk), Flags = (tick.TickAttribBidAsk.BidPastLow ? 1 : 0) | (tick.TickAttribBidAsk.AskPastHigh ? 2 : 0)
    };
    /// <summary>
    /// Flags use bit 1 for PastLimit and bit 2 for Unreported.
    /// </summary>
    public static CollectionRow MapTrade(HistoricalTickLast tick, int ordinal) => new() {
        Timestamp = tick.Time, Ordinal = ordinal, Price = Price(tick.Price), Size = Size(tick.Size),
        Exchange = tick.Exchange ?? "", Conditions = tick.SpecialConditions ?? "",
        Flags = (tick.TickAttribLast.PastLimit ? 1 : 0) | (tick.TickAttribLast.Unreported ? 2 : 0)
    };
    private static string Price(double value)
    {
        if (!double.IsFinite(value)) throw new InvalidDataException("IB returned a non-finite price.");
        // Written with invariant culture, no exponent and no trailing zeros, so 101.50 becomes
        // "101.5".
        return value.ToString("0.##################", CultureInfo.InvariantCulture);
    }
    private static string Size(decimal value) => value.ToString("0.##################", CultureInfo.InvariantCulture);

    /// <summary>
    /// TrySet calls make repeated failures harmless: whichever result or exception arrives first
    /// wins.
    /// </summary>
    private void FailAll(Exception e)
    {
        _ready.TrySetException(e);
        foreach (var value in _pending.Values) value.Done.TrySetException(e);
    }

    public async ValueTask DisposeAsync()
    {
        // Stopping is flagged before disconnecting so the pump's finally block does not add its
        // own close error.
        _stopping = true;
        _client?.eDisconnect();
        FailAll(new IOException("The collector disconnected."));
        // Waits up to five seconds for the pump to exit; a longer wait throws TimeoutException.
        if (_pump != null) await _pump.WaitAsync(TimeSpan.FromSeconds(5));
    }

    /// <summary>
    /// Accumulates one request's callbacks: contract details in Contracts, bars or ticks in Rows,
    /// until an end callback completes Done.
    /// </summary>
    private sealed class Pending(string kind)
    {
        public string Kind { get; } = kind;
        public TaskCompletionSource<object> Done { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public List<ContractDetails> Contracts { get; } = [];
        public List<CollectionRow> Rows { get; } = [];
        public void Add(CollectionRow row)
        {
            // This client materializes only one bounded request at a time.
            if (Rows.Count >= 100000) { Done.TrySetException(new InvalidDataException("IB returned an oversized page.")); return; }
            Rows.Add(row);
        }
    }

    private sealed record ScheduleResponse(string TimeZone, HistoricalSession[] Sessions);

    /// <summary>
    /// Callbacks run on the pump thread and look up the pending entry by request id.
    /// </summary>
    private sealed class Wrapper(HistoricalIbClient owner) : DefaultEWrapper
    {
        public override void nextValidId(int orderId) => owner._ready.TrySetResult();
        public override void connectionClosed() => owner.FailAll(new IOException("The IB socket closed."));
        public override void contractDetails(int reqId, ContractDetails details)
        {
            if (owner._pending.TryGetValue(reqId, out var p)) p.Contracts.Add(details);
        }
        public override void contractDetailsEnd(int reqId) { if (owner._pending.TryGetValue(reqId, out var p)) p.Done.TrySetResult(p.Contracts.ToArray()); }
        public override void historicalSchedule(int reqId, string start, string end, string zone, HistoricalSession[] sessions)
        {
            if (owner._pending.TryGetValue(reqId, out var p)) p.Done.TrySetResult(new ScheduleResponse(zone, sessions));
        }
        public override void historicalData(int reqId, Bar bar)
        {
            if (!owner._pending.TryGetValue(reqId, out var p)) return;
            p.Add(new CollectionRow {
                Timestamp = long.Parse(bar.Time, CultureInfo.InvariantCulture), Ordinal = p.Rows.Count,
                Open = Price(bar.Open), High = Price(bar.High), Low = Price(bar.Low), Close = Price(bar.Close),
                Volume = Size(bar.Volume), Wap = Size(bar.WAP), TradeCount = Math.Max(0, bar.Count)
            });
        }
        public override void historicalDataEnd(int reqId, string start, string end) { if (owner._pending.TryGetValue(reqId, out var p)) p.Done.TrySetResult(p.Rows.ToArray()); }
        public override void historicalTicksBidAsk(int reqId, HistoricalTickBidAsk[] ticks, bool done)
        {
            if (!owner._pending.TryGetValue(reqId, out var p)) return;
            // Ordinals continue across batches because they come from the running row count; the
            // done flag completes the request.
            foreach (var t in ticks) p.Add(MapBidAsk(t, p.Rows.Count));
            if (done) p.Done.TrySetResult(p.Rows.ToArray());
        }
        public override void historicalTicksLast(int reqId, HistoricalTickLast[] ticks, bool done)
        {
            if (!owner._pending.TryGetValue(reqId, out var p)) return;
            foreach (var t in ticks) p.Add(MapTrade(t, p.Rows.Count));
            if (done) p.Done.TrySetResult(p.Rows.ToArray());
        }
        public override void error(int id, long errorTime, int code, string message, string advancedOrderRejectJson)
        {
            // Codes in this first set are ignored entirely; codes in the second set below also
            // fail the connection and every outstanding request, not just the one with the
            // matching id.
            if (code is 2104 or 2106 or 2107 or 2108 or 2158 or 2176) return;
            var e = new HistoricalIbException(code, message);
            if (owner._pending.TryGetValue(id, out var p)) p.Done.TrySetException(e);
            if (code is 326 or 502 or 503 or 504 or 1100 or 1300) owner.FailAll(e);
        }
    }
}
