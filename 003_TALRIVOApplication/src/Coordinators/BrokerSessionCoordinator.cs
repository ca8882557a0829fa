using System.Runtime.CompilerServices;
using System.Threading.Channels;
using TALRIVO.Application.Abstractions;
using TALRIVO.Application.Services;
using TALRIVO.Domain;

namespace TALRIVO.Application.Coordinators;

/// <summary>
/// Runs one broker session for the workspace: it routes the session's market data into the
/// runtime and the archive, its diagnostics into the diagnostics log and learned feed
/// capabilities, backfills missing Base100 anchor minutes, and reports each broker request as an
/// operation.
/// </summary>
public sealed class BrokerSessionCoordinator : IAsyncDisposable
{
    /// <summary>
    /// Past 200 entries the oldest operations are dropped from the snapshot list.
    /// </summary>
    private const int MaxOperations = 200;
    /// <summary>
    /// Feeds with no update for 30 seconds are marked stale, counting regular trading hours only.
    /// </summary>
    private static readonly TimeSpan StaleAge = TimeSpan.FromSeconds(30);

    private readonly IBrokerSessionClient _client;
    private readonly DiagnosticsCoordinator _diagnostics;
    private readonly InstrumentRuntimeCoordinator _runtime;
    private readonly IInstrumentStateStore _instrumentState;
    private readonly IMarketDataArchiveStore _archive;
    private readonly TimeProvider _time;
    /// <summary>
    /// Guards the settings, the operation list, both reader lists, _stop and _pumps.
    /// </summary>
    private readonly object _sync = new();
    private readonly List<BrokerOperationSnapshot> _operations = [];
    private readonly List<Channel<BrokerOperationSnapshot>> _operationReaders = [];
    private readonly List<Channel<BrokerSessionSnapshot>> _sessionReaders = [];
    /// <summary>
    /// Defaults go through Normalize too, so the backfill interval is always a normalized value.
    /// </summary>
    private BrokerOperationSettings _settings = new BrokerOperationSettings().Normalize();
    private CancellationTokenSource? _stop;
    private Task[] _pumps = [];

    public BrokerSessionCoordinator(
        IBrokerSessionClient client,
        DiagnosticsCoordinator diagnostics,
        InstrumentRuntimeCoordinator runtime,
        IInstrumentStateStore instrumentState,
        IMarketDataArchiveStore archive,
        TimeProvider? timeProvider = null)
    {
        _client = client;
        _diagnostics = diagnostics;
        _runtime = runtime;
        _instrumentState = instrumentState;
        _archive = archive;
        _time = timeProvider ?? TimeProvider.System;
    }

    public BrokerSessionSnapshot Snapshot => _client.Snapshot;

    /// <summary>
    /// The routing loops start with the first connection and run until disposal, so a reconnect
    /// keeps feeding the same runtime.
    /// </summary>
    public Task ConnectAsync(BrokerSessionOptions options, CancellationToken cancellationToken = default)
    {
        // Pumps start before the connect request, so no early update is missed. Any later call
        // finds _stop set and starts nothing.
        StartPumps();
        return Track("connect", null, $"{options.Host}:{options.Port} client {options.ClientId}",
            async () => { await _client.ConnectAsync(options, cancellationToken); return true; });
    }

    public Task DisconnectAsync(CancellationToken cancellationToken = default) =>
        Track("disconnect", null, string.Empty,
            async () => { await _client.DisconnectAsync(cancellationToken); return true; });

    public Task SetApiWritesEnabledAsync(BrokerConnectionIdentity connection, string managedAccounts, bool enabled,
        CancellationToken cancellationToken = default) =>
        Track("api-writes", null, enabled ? "enable" : "disable",
            async () => { await _client.SetApiWritesEnabledAsync(connection, managedAccounts, enabled, cancellationToken); return true; });

    public Task<IReadOnlyList<ResolvedInstrument>> SearchAsync(string query, CancellationToken cancellationToken = default) =>
        Track("contract-search", null, query, () => _client.SearchAsync(query, cancellationToken));

    public Task<ResolvedInstrument> ResolveAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default) =>
        Track("contract-details", instrument, string.Empty, () => _client.ResolveAsync(instrument, cancellationToken));

    public Task<IReadOnlyList<ResolvedInstrument>> FindFutureChainAsync(ResolvedInstrument seed, CancellationToken cancellationToken = default) =>
        Track("future-chain", seed, seed.Symbol, () => _client.FindFutureChainAsync(seed, cancellationToken));

    /// <summary>
    /// Every listing of the described contract: the future chain for a future, otherwise the
    /// search results for its symbol.
    /// </summary>
    public Task<IReadOnlyList<ResolvedInstrument>> DiscoverAsync(ResolvedInstrument description, CancellationToken cancellationToken = default) =>
        description.SecurityType.Equals("FUT", StringComparison.OrdinalIgnoreCase)
            ? FindFutureChainAsync(description, cancellationToken)
            : SearchAsync(description.Symbol, cancellationToken);

    public Task<BrokerSubscriptionResult> SubscribeAsync(ResolvedInstrument instrument, CancellationToken cancellationToken = default,
        BrokerSubscriptionRequest? request = null) =>
        Track("subscribe", instrument, string.Empty, () => _client.SubscribeAsync(instrument, cancellationToken, request));

    public Task UnsubscribeAsync(string instrumentKey, CancellationToken cancellationToken = default) =>
        Track("unsubscribe", null, instrumentKey,
            async () => { await _client.UnsubscribeAsync(instrumentKey, cancellationToken); return true; });

    /// <summary>
    /// Five-second and daily bars go into the runtime and the archive; bars of any other size are
    /// archived as historical bars (daily ones too) and left to the caller.
    /// </summary>
    public async Task<HistoricalRealtimeBarBackfillResult> BackfillHistoricalRealtimeBarsAsync(
        ResolvedInstrument instrument,
        HistoricalRealtimeBarBackfillRequest request,
        CancellationToken cancellationToken = default)
    {
        var bars = await Track("historical-bars", instrument,
            $"{request.EndTimestampUtc - request.Duration:HH:mm:ss}-{request.EndTimestampUtc:HH:mm:ss} UTC {request.BarSize} ({request.Reason})",
            () => _client.BackfillHistoricalRealtimeBarsAsync(instrument, request, cancellationToken));
        if (request.BarSize.Equals("5 secs", StringComparison.OrdinalIgnoreCase))
        {
            _runtime.ApplyHistoricalRealtimeBars(bars);
            // Bars are archived one at a time, in the order received.
            foreach (var bar in bars) await ArchiveAsync(() => _archive.AppendRealtimeBarAsync(bar, cancellationToken));
        }
        else
        {
            foreach (var bar in bars)
                await ArchiveAsync(() => _archive.AppendHistoricalBarAsync(new HistoricalBarSnapshot
                {
                    InstrumentKey = bar.InstrumentKey,
                    TimestampUtc = bar.TimestampUtc,
                    BarSize = request.BarSize,
                    WhatToShow = request.WhatToShow,
                    UseRegularTradingHours = request.UseRegularTradingHours,
                    Open = bar.Open,
                    High = bar.High,
                    Low = bar.Low,
                    Close = bar.Close,
                    Wap = bar.Wap,
                    Volume = bar.Volume,
                    TradeCount = bar.TradeCount
                }, cancellationToken));
        }
        // Daily bars (IB stamps them with their date) also become the instrument's daily bars.
        if (request.BarSize.Equals("1 day", StringComparison.OrdinalIgnoreCase))
        {
            foreach (var bar in bars)
            {
                var daily = new DailyBarSnapshot
                {
                    InstrumentKey = bar.InstrumentKey, Date = DateOnly.FromDateTime(bar.TimestampUtc.UtcDateTime), TimestampUtc = bar.TimestampUtc,
                    Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, Volume = bar.Volume
                };
                _runtime.ApplyDailyBar(daily);
                await ArchiveAsync(() => _archive.AppendDailyBarAsync(daily, cancellationToken));
            }
        }
        return new HistoricalRealtimeBarBackfillResult
        {
            InstrumentKey = instrument.StableKey,
            Bars = bars,
            Message = $"{instrument.DisplaySymbol}: {bars.Count} {request.BarSize} bars received from IB."
        };
    }

    public void ApplyOperationSettings(BrokerOperationSettings settings)
    {
        // The backfill loop reads the interval on every pass, so a new value applies from the next
        // wait.
        lock (_sync) _settings = settings.Normalize();
    }

    public IReadOnlyList<BrokerOperationSnapshot> GetOperationsSnapshot()
    {
        // A copy is returned so the caller can iterate without holding the lock.
        lock (_sync) return _operations.ToArray();
    }

    public IAsyncEnumerable<BrokerOperationSnapshot> ReadOperationsAsync(CancellationToken cancellationToken = default) =>
        Broadcast(_operationReaders, cancellationToken);

    public IAsyncEnumerable<BrokerSessionSnapshot> ReadSessionUpdatesAsync(CancellationToken cancellationToken = default) =>
        Broadcast(_sessionReaders, cancellationToken);

    public async ValueTask DisposeAsync()
    {
        CancellationTokenSource? stop;
        Task[] pumps;
        lock (_sync) { stop = _stop; pumps = _pumps; }
        if (stop is not null)
        {
            // Pumps are cancelled and awaited before the client is disposed, so none is still
            // reading from it.
            await stop.CancelAsync();
            try { await Task.WhenAll(pumps); }
            catch (OperationCanceledException) { }
            stop.Dispose();
        }
        await _client.DisposeAsync();
    }

    private void StartPumps()
    {
        lock (_sync)
        {
            if (_stop is not null) return;
            _stop = new CancellationTokenSource();
            var token = _stop.Token;
            _pumps =
            [
                Pump(_client.ReadSessionUpdatesAsync(token), session =>
                {
                    // The channels are unbounded, so TryWrite doesn't wait for slow readers.
                    lock (_sync) foreach (var reader in _sessionReaders) reader.Writer.TryWrite(session);
                    return Task.CompletedTask;
                }),
                Pump(_client.ReadDiagnosticsAsync(token), entry => RecordDiagnosticAsync(entry, token)),
                Pump(_client.ReadQuoteTicksAsync(token), quote =>
                {
                    _runtime.ApplyQuote(quote);
                    return ArchiveAsync(() => _archive.AppendQuoteAsync(quote, token));
                }),
                Pump(_client.ReadRealtimeBarsAsync(token), bar =>
                {
                    _runtime.ApplyRealtimeBar(bar);
                    return ArchiveAsync(() => _archive.AppendRealtimeBarAsync(bar, token));
                }),
                Pump(_client.ReadTradePrintsAsync(token), trade =>
                {
                    _runtime.ApplyTradePrint(trade);
                    return ArchiveAsync(() => _archive.AppendTradePrintAsync(trade, token));
                }),
                Pump(_client.ReadMarketDepthAsync(token), depth =>
                {
                    _runtime.ApplyMarketDepth(depth);
                    return ArchiveAsync(() => _archive.AppendMarketDepthAsync(depth, token));
                }),
                RunAnchorBackfillAsync(token)
            ];
        }
    }

    private static async Task Pump<T>(IAsyncEnumerable<T> source, Func<T, Task> apply)
    {
        // Each stream is applied one item at a time. A slow apply delays only its own stream.
        // Cancellation ends the pump quietly.
        try
        {
            await foreach (var item in source) await apply(item);
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// Each diagnostic is logged; one naming a feed of an instrument also updates that feed's
    /// learned capability.
    /// </summary>
    private async Task RecordDiagnosticAsync(IBrokerDiagnosticsEvent entry, CancellationToken token)
    {
        await _diagnostics.RecordAsync(entry, token);
        // Every diagnostic is logged first, even one that names no instrument or maps to no feed.
        if (string.IsNullOrWhiteSpace(entry.InstrumentKey)
            || !BrokerCapabilityClassifier.TryMapFeed(entry.Source, out var feed)
            || BrokerCapabilityClassifier.ClassifyDiagnostic(entry) is not { } state)
            return;
        var capability = new BrokerFeedCapability
        {
            InstrumentKey = entry.InstrumentKey,
            Feed = feed,
            State = state,
            RequestId = entry.RequestId,
            ErrorCode = entry.ErrorCode,
            Message = entry.Message,
            LastObservedUtc = entry.TimestampUtc
        };
        _runtime.ApplyBrokerCapability(capability);
        // The runtime sees the capability before it is saved.
        await _instrumentState.SaveBrokerCapabilityAsync(capability, token);
    }

    /// <summary>
    /// At the configured interval, marks stale feeds and, while connected, sends the next paced
    /// Base100 anchor backfill the runtime asked for.
    /// </summary>
    private async Task RunAnchorBackfillAsync(CancellationToken token)
    {
        var queue = _runtime.AnchorBackfillQueue;
        try
        {
            while (!token.IsCancellationRequested)
            {
                double seconds;
                lock (_sync) seconds = _settings.Base100BackfillQueueIntervalSeconds;
                // The delay runs on the injected TimeProvider, so a test clock drives the loop.
                await Task.Delay(TimeSpan.FromSeconds(seconds), _time, token);
                // Stale marking runs on every pass, even while disconnected.
                _runtime.MarkStale(StaleAge, requireRthForStale: true);
                if (_client.Snapshot.State != BrokerConnectionState.Connected
                    || !queue.TryDequeueReady(_time.GetUtcNow(), out var request, out _) || request is null)
                    continue;
                var instrument = _runtime.GetState(request.InstrumentKey)?.Instrument;
                if (instrument is null)
                {
                    // The request is marked skipped so the queue stops offering it.
                    queue.MarkSkipped(request, $"Base100 {request.Anchor.Id}: {request.InstrumentKey} is no longer in the workspace.", _time.GetUtcNow());
                    continue;
                }
                try
                {
                    var bars = await Track("base100-backfill", instrument, $"{request.Anchor.Id} {request.MarketDate:yyyy-MM-dd}",
                        () => _client.BackfillHistoricalRealtimeBarsAsync(instrument, request, token));
                    _runtime.ApplyHistoricalRealtimeBars(bars);
                    foreach (var bar in bars) await ArchiveAsync(() => _archive.AppendRealtimeBarAsync(bar, token));
                    queue.MarkCompleted(request, _time.GetUtcNow());
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    // A failure is marked on the request and the loop goes on. Only cancellation
                    // ends the loop.
                    queue.MarkFailed(request, exception.Message, _time.GetUtcNow());
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    /// <summary>
    /// A failed archive write is logged and never stops the market data routing.
    /// </summary>
    private async Task ArchiveAsync(Func<ValueTask> write)
    {
        try
        {
            // Cancellation passes through to the caller. Only other failures are logged here.
            await write();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // This write takes no token, so the warning is still recorded when the caller is
            // cancelling.
            await _diagnostics.RecordAsync(new IBrokerDiagnosticsEvent
            {
                Severity = BrokerDiagnosticSeverity.Warning,
                Kind = BrokerDiagnosticKind.MarketCapture,
                Source = "market-archive",
                Message = "Market data could not be archived: " + exception.Message
            });
        }
    }

    private async Task<T> Track<T>(string operation, ResolvedInstrument? instrument, string detail, Func<Task<T>> action)
    {
        var snapshot = new BrokerOperationSnapshot
        {
            OperationId = operation + ":" + Guid.NewGuid().ToString("N"),
            Operation = operation,
            InstrumentKey = instrument?.StableKey ?? string.Empty,
            InstrumentLabel = instrument?.DisplaySymbol ?? string.Empty,
            State = BrokerOperationState.Running,
            Message = "Running.",
            Detail = detail,
            LastUpdatedUtc = _time.GetUtcNow()
        };
        SetOperation(snapshot);
        try
        {
            var result = await action();
            // The with-copy keeps the OperationId, so this replaces the Running entry instead of
            // adding one.
            SetOperation(snapshot with { State = BrokerOperationState.Succeeded, Message = "Completed.", LastUpdatedUtc = _time.GetUtcNow() });
            return result;
        }
        catch (OperationCanceledException)
        {
            // A cancellation is recorded as Skipped, not Failed, and still rethrown.
            SetOperation(snapshot with { State = BrokerOperationState.Skipped, Message = "Cancelled.", LastUpdatedUtc = _time.GetUtcNow() });
            throw;
        }
        catch (Exception exception)
        {
            SetOperation(snapshot with { State = BrokerOperationState.Failed, Message = exception.Message, LastUpdatedUtc = _time.GetUtcNow() });
            throw;
        }
    }

    /// <summary>
    /// Operations are kept newest first, at most 200.
    /// </summary>
    private void SetOperation(BrokerOperationSnapshot snapshot)
    {
        lock (_sync)
        {
            // An update removes the old entry and reinserts it at the front, so the most recently
            // changed operation comes first.
            _operations.RemoveAll(item => item.OperationId == snapshot.OperationId);
            _operations.Insert(0, snapshot);
            if (_operations.Count > MaxOperations) _operations.RemoveRange(MaxOperations, _operations.Count - MaxOperations);
            // Readers get every update as it happens, whatever the trim above removed.
            foreach (var reader in _operationReaders) reader.Writer.TryWrite(snapshot);
        }
    }

    private async IAsyncEnumerable<T> Broadcast<T>(List<Channel<T>> readers,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // The iterator is lazy, so a reader registers when enumeration starts and sees only items
        // written after that.
        var channel = Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true });
        lock (_sync) readers.Add(channel);
        try
        {
            await foreach (var item in channel.Reader.ReadAllAsync(cancellationToken))
                yield return item;
        }
        finally
        {
            // Runs on cancellation and when the consumer stops enumerating, so an abandoned reader
            // stops receiving items.
            lock (_sync) readers.Remove(channel);
        }
    }
}
