/*
 * Records broker trading events into an append-only journal store, then replays the committed
 * journal into one ledger per connection and account, and publishes the selected ledger's
 * snapshot. An observe request closes the previous capture and starts a new generation id. It
 * records a SnapshotStarted event and then asks the source to stream. A background pump tags each
 * streamed event with the connection of its generation before appending it. A once-a-second
 * monitor handles load timeouts, disconnection, automatic account selection and reconciliation.
 * Journal appends and replays here run while _gate is held, and _shutdownGate lets only one of the
 * two shutdown paths run at a time.
 */
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;
using System.IO;

namespace TALRIVO.Application.Services;

public sealed class TradingObservationService : IAsyncDisposable
{
    private readonly IBrokerTradingClient source;
    private readonly ITradingStore store;
    private readonly TimeProvider _time;
    /// <summary>
    /// _gate serializes journal appends, replay and changes to the selected account or generation;
    /// SemaphoreSlim is not reentrant, so code holding it must not call ObserveAsync.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1), _shutdownGate = new(1, 1);
    /// <summary>
    /// Separate sources let DisposeAsync stop the monitor first, drain the source, and only then
    /// cancel the pump.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new(), _monitorLifetime = new();
    /// <summary>
    /// Replay applies every entry to the ledger for its key, not only the selected one, so
    /// switching back to a key reuses a ledger that is already current.
    /// </summary>
    private readonly Dictionary<(string Connection, string Account), TradingLedger> _ledgers = [];
    /// <summary>
    /// Pump events carry only account and generation, so this map is how each one gets its
    /// Connection before it is appended.
    /// </summary>
    private readonly Dictionary<(string Account, string Generation), string> _captureConnections = [];
    private TradingLedger? _ledger;
    private TradingLedgerSnapshot _snapshot = new();
    /// <summary>
    /// An empty _generation means no active capture; FailAsync clears it, and the guarded
    /// RecordAsync calls are skipped while it is empty.
    /// </summary>
    private string _generation = "", _account = "", _connection = "";
    private DateTimeOffset _requestedAt;
    private DateTimeOffset? _connectedAt;
    private bool _loaded;
    /// <summary>
    /// Set to nonzero by either shutdown path; it blocks Start and new observe requests and makes
    /// Snapshot report recorded values as historical.
    /// </summary>
    private int _stopping;
    private Exception? _shutdownError;
    /// <summary>
    /// Highest journal sequence already applied; ReadAfterAsync resumes after it, so each entry is
    /// applied at most once.
    /// </summary>
    private long _lastJournalSequence;
    private Task? _pump, _monitor;
    private int _disposed;
    private Func<CancellationToken, Task<int>>? _reconcile;
    public TradingObservationService(IBrokerTradingClient source, ITradingStore store, TimeProvider? timeProvider = null)
    {
        this.source = source;
        this.store = store;
        _time = timeProvider ?? TimeProvider.System;
    }

    public bool CaptureDrainCompleted { get; private set; }
    public Exception? ShutdownError => Volatile.Read(ref _shutdownError);
    /// <summary>
    /// Owner of the latest observe request; it is null for ObserveAsync, including the monitor's
    /// automatic calls, and the monitor only auto-selects while it is null.
    /// </summary>
    private object? _requestOwner;
    /// <summary>
    /// Incremented on every observe request that passes validation, so a caller can tell that a
    /// newer request replaced its own.
    /// </summary>
    private long _requestRevision;
    public long RequestRevision => Interlocked.Read(ref _requestRevision);
    public bool IsRequestOwnedBy(object owner) => Volatile.Read(ref _requestOwner) == owner;
    public bool AutoObserveSingleRealAccount { get; init; }
    private DateTimeOffset _autoObservationAttempt;
    public bool AutomaticReconciliationEnabled => _reconcile is not null;
    /// <summary>
    /// The monitor calls the delegate on each tick while the snapshot is Ready and no error is set,
    /// and a throw from it faults the capture.
    /// </summary>
    public void ConfigureReconciliation(Func<CancellationToken, Task<int>> reconcile)
    {
        if (_pump is not null) throw new InvalidOperationException("Configure reconciliation before observing the broker.");
        _reconcile = reconcile;
    }
    public ITradingStore Store => store;
    public event Action<TradingJournalEntry, TradingLedgerSnapshot>? LiveJournalCommitted;
    public Exception? LastError { get; private set; }
    /// <summary>
    /// Trims the comma list and drops empty items, so " A1, ,A2" gives ["A1","A2"]; the result is
    /// empty unless the source reports Connected.
    /// </summary>
    public string[] Accounts => source.Snapshot.State == BrokerConnectionState.Connected
        ? source.Snapshot.ManagedAccounts.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries) : [];
    public TradingLedgerSnapshot Snapshot
    {
        get
        {
            var value = Volatile.Read(ref _snapshot);
            // Shutdown overrides everything, and the state is Faulted only when a shutdown error
            // was stored.
            if (Volatile.Read(ref _stopping) != 0) return value with { State = ShutdownError is null ? TradingLedgerState.Unavailable : TradingLedgerState.Faulted, Message = ShutdownError is null ? "Capture is stopping; recorded values are historical." : "Capture shutdown failed: " + ShutdownError.Message };
            // A Ready ledger becomes Unavailable once the live connection no longer matches the
            // one captured at the observe request.
            return value.State is TradingLedgerState.Ready && !ConnectionMatches()
                ? value with { State = TradingLedgerState.Unavailable, Message = "IB connection unavailable. Refresh after reconnecting." }
                : value;
        }
    }

    public void Start() { ObjectDisposedException.ThrowIf(Volatile.Read(ref _stopping) != 0, this); StartCore(); }
    private void StartCore()
    {
        // Starts a new pump only if none is running, so a pump that ended after a failure is
        // restarted on the next observe request; the monitor is started only once.
        if (_pump is { IsCompleted: false }) return;
        _pump = Task.Run(() => PumpAsync(_lifetime.Token));
        _monitor ??= Task.Run(() => MonitorAsync(_monitorLifetime.Token));
    }

    public Task ObserveAsync(string account, CancellationToken cancellationToken = default)
        => ObserveCoreAsync(account, null, cancellationToken);

    public Task ObserveOwnedAsync(string account, object owner, CancellationToken cancellationToken = default)
        => ObserveCoreAsync(account, owner ?? throw new ArgumentNullException(nameof(owner)), cancellationToken);

    private async Task ObserveCoreAsync(string account, object? owner, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        // These checks run before the try block, so they release the gate themselves.
        if (Volatile.Read(ref _stopping) != 0) { _gate.Release(); throw new ObjectDisposedException(nameof(TradingObservationService)); }
        if (!Accounts.Contains(account)) { _gate.Release(); throw new InvalidOperationException("Select an account reported by the connected broker."); }
        try
        {
            Volatile.Write(ref _requestOwner, owner);
            Interlocked.Increment(ref _requestRevision);
            // Closes the previous generation while the fields still hold its account, connection
            // and generation, because RecordAsync stamps events with those fields.
            if (_ledger is not null && _generation.Length > 0) await RecordAsync(new TradingEvent { Kind = TradingEventKind.Invalidated, ReceivedAtUtc = _time.GetUtcNow(), Message = "Refreshing or changing the selected trading account." }, cancellationToken);
            await source.StopObservingTradingAsync(cancellationToken);
            // The first call replays the whole journal from sequence 0. Setting _loaded afterwards
            // enables live notifications and monitor polling.
            await ReadCommittedAsync(cancellationToken);
            _loaded = true;
            var s = source.Snapshot;
            // The connection key has the form "h:1/client:2" for host h, port 1 and client id 2.
            _account = account; _connection = $"{s.Host}:{s.Port}/client:{s.ClientId}"; _generation = Guid.NewGuid().ToString("N");
            _captureConnections[(_account, _generation)] = _connection;
            _connectedAt = s.ConnectedAtUtc;
            // TryGetValue leaves _ledger null on a miss, so the new ledger is assigned to both the
            // map and the field.
            if (!_ledgers.TryGetValue((_connection, _account), out _ledger)) _ledgers[(_connection, _account)] = _ledger = new();
            _requestedAt = _time.GetUtcNow(); LastError = null;
            // _requestedAt starts the 30-second window that the monitor allows the snapshot to
            // stay Loading.
            await RecordAsync(new TradingEvent { Kind = TradingEventKind.SnapshotStarted, ReceivedAtUtc = _requestedAt }, cancellationToken);
            // The pump must be reading before the source is told to stream, so early events are
            // not missed.
            StartCore();
            await source.ObserveTradingAsync(account, _generation, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested) { await FailAsync(ex); throw; }
        finally { _gate.Release(); }
    }

    private async Task RecordAsync(TradingEvent item, CancellationToken token)
    {
        // Stamps the event with the current selection, then replays it so the ledger and snapshot
        // reflect it before returning.
        item = item with { Account = _account, Connection = _connection, Generation = _generation };
        await store.AppendAsync(item, token);
        await ReadCommittedAsync(token);
    }

    private async Task ReadCommittedAsync(CancellationToken token)
    {
        var selectedChanged = false;
        await foreach (var entry in store.ReadAfterAsync(_lastJournalSequence, token))
        {
            // ReadAfterAsync must yield strictly increasing sequences; a repeated or lower
            // sequence fails the capture instead of being applied twice.
            if (entry.Sequence <= _lastJournalSequence) throw new InvalidDataException("Trading journal entries are not in ascending sequence order.");
            var key = (entry.Event.Connection, entry.Event.Account);
            if (!_ledgers.TryGetValue(key, out var ledger)) _ledgers[key] = ledger = new();
            // Notifies only for executions of the current generation on the selected ledger while
            // the snapshot is Ready and loading has finished, so historical replay and stale
            // generations never notify.
            var live = entry.Event.Kind == TradingEventKind.Execution && _loaded && (object)ledger == _ledger && Volatile.Read(ref _snapshot).State == TradingLedgerState.Ready &&
                entry.Event.Generation == _generation && entry.Event.Account == _account && entry.Event.Connection == _connection;
            ledger.Apply(entry.Event, entry.Sequence);
            _lastJournalSequence = entry.Sequence;
            selectedChanged |= (object)ledger == _ledger;
            // Each subscriber is invoked separately and its exceptions are swallowed, so one
            // failing handler cannot stop replay or skip the others.
            if (live && LiveJournalCommitted is { } observers)
                foreach (Action<TradingJournalEntry, TradingLedgerSnapshot> notify in observers.GetInvocationList())
                    try { notify(entry, ledger.Snapshot()); }
                    catch { }
        }
        // The published snapshot changes only when an entry touched the selected ledger.
        if (selectedChanged && _ledger is not null) Volatile.Write(ref _snapshot, _ledger.Snapshot());
    }

    private async Task PumpAsync(CancellationToken token)
    {
        try
        {
            await foreach (var item in source.ReadTradingEventsAsync(token))
            {
                // The gate is taken per event, so an observe request can interleave between
                // events.
                await _gate.WaitAsync(token);
                try
                {
                    if (!_captureConnections.TryGetValue((item.Account, item.Generation), out var connection))
                    {
                        // An event from an unknown generation is an error when the source supports
                        // draining; otherwise it is dropped.
                        if (source.SupportsTradingDrain) throw new InvalidDataException("Trading callback has no known capture generation.");
                        continue;
                    }
                    await store.AppendAsync(item with { Connection = connection }, token);
                    await ReadCommittedAsync(token);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
                finally { _gate.Release(); }
            }
            // A stream that ends without cancellation is treated as a failure, not a normal end.
            if (!token.IsCancellationRequested) throw new IOException("The trading event stream ended.");
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex) { await _gate.WaitAsync(); try { await FailAsync(ex); } finally { _gate.Release(); } }
    }

    /// <summary>
    /// Callers hold _gate. The Error event is recorded before Faulted is written, because the
    /// replay inside RecordAsync would otherwise overwrite the Faulted snapshot.
    /// </summary>
    private async Task FailAsync(Exception exception)
    {
        LastError = exception;
        try { if (_ledger is not null && _generation.Length > 0) await RecordAsync(new TradingEvent { Kind = TradingEventKind.Error, ReceivedAtUtc = _time.GetUtcNow(), Message = exception.Message }, CancellationToken.None); } catch { }
        Volatile.Write(ref _snapshot, _snapshot with { State = TradingLedgerState.Faulted, Message = exception.Message });
        _generation = "";
        try { await source.StopObservingTradingAsync(); } catch { }
    }

    private async Task MonitorAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // Passing _time to Task.Delay lets a test TimeProvider drive the one-second tick.
                await Task.Delay(TimeSpan.FromSeconds(1), _time, token);
                await _gate.WaitAsync(token);
                try
                {
                    if (_loaded && LastError is null) await ReadCommittedAsync(token);
                    // Fails when the snapshot is still Loading more than 30 seconds after the
                    // request, for example 31 seconds after it.
                    if (_snapshot.State == TradingLedgerState.Loading && _time.GetUtcNow() - _requestedAt > TimeSpan.FromSeconds(30))
                    { await FailAsync(new TimeoutException("Trading snapshot incomplete after 30 seconds. Reconnect before refreshing untagged order requests.")); }
                    else if (_snapshot.State is TradingLedgerState.Loading or TradingLedgerState.Ready && !ConnectionMatches())
                        await RecordAsync(new TradingEvent { Kind = TradingEventKind.Invalidated, ReceivedAtUtc = _time.GetUtcNow(), Message = "IB disconnected; refresh the trading snapshot after reconnecting." }, token);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
                catch (Exception ex) { await FailAsync(ex); }
                finally { _gate.Release(); }
                // Runs outside the gate because ObserveAsync acquires it; an attempt is made at
                // most once every 30 seconds.
                if (AutoObserveSingleRealAccount && _requestOwner is null && source.Snapshot.State == BrokerConnectionState.Connected &&
                    (Snapshot.State is TradingLedgerState.Empty || !ConnectionMatches()) && _time.GetUtcNow() - _autoObservationAttempt >= TimeSpan.FromSeconds(30))
                {
                    // Picks accounts whose ids do not start with "DU", ignoring case, and proceeds
                    // only if exactly one remains: ["DU1","U2"] picks U2, while ["U1","U2"] picks
                    // none.
                    var real = Accounts.Where(a => !a.StartsWith("DU", StringComparison.OrdinalIgnoreCase)).ToArray();
                    if (real.Length == 1)
                    {
                        _autoObservationAttempt = _time.GetUtcNow();
                        try { await ObserveAsync(real[0], token); }
                        catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
                        catch { }
                    }
                }
                // The reconcile delegate runs outside the gate; only its failure takes the gate in
                // order to fault the capture.
                if (_reconcile is not null && Snapshot.State == TradingLedgerState.Ready && LastError is null)
                    try { await _reconcile(token); }
                    catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
                    catch (Exception exception) { await _gate.WaitAsync(token); try { await FailAsync(exception); } finally { _gate.Release(); } }
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
    }
    /// <summary>
    /// Requires the same connect time, host, port and client id as at the observe request, and the
    /// selected account must still be listed.
    /// </summary>
    private bool ConnectionMatches()
        => source.Snapshot is { State: BrokerConnectionState.Connected } s && s.ConnectedAtUtc == _connectedAt && $"{s.Host}:{s.Port}/client:{s.ClientId}" == _connection && Accounts.Contains(_account);
    private readonly object _recoverySync = new();
    private Task? _recoveryTask;
    private int _recoveryRequested;
    public bool CaptureAbandoned { get; private set; }
    /// <summary>
    /// Sets the recovery flag first so that a later DisposeAsync refuses; callers share one task,
    /// retried only if it faulted, and each caller waits up to 10 seconds without cancelling that
    /// task.
    /// </summary>
    public Task AbandonCaptureAsync(CancellationToken token = default)
    {
        Volatile.Write(ref _recoveryRequested, 1);
        lock (_recoverySync)
        {
            if (_recoveryTask is null || _recoveryTask.IsFaulted)
                _recoveryTask = AbandonCaptureCoreAsync();
            return _recoveryTask.WaitAsync(TimeSpan.FromSeconds(10), token);
        }
    }
    private async Task AbandonCaptureCoreAsync()
    {
        // Returns at once if a shutdown already finished; otherwise it marks the capture stopping
        // and stores an incomplete-prefix error unless one is already set.
        await _shutdownGate.WaitAsync();
        try
        {
            if (Volatile.Read(ref _disposed) != 0) return;
            Volatile.Write(ref _stopping, 1);
            CaptureDrainCompleted = false;
            Volatile.Write(ref _shutdownError, ShutdownError ?? new IOException("Capture stopped with an incomplete recorded prefix."));
            await Task.WhenAll(_monitorLifetime.CancelAsync(), _lifetime.CancelAsync());
            await source.StopObservingTradingAsync();
            // After both loops end, taking the gate ensures no append is still in flight before
            // the source is stopped again.
            await Task.WhenAll(_monitor ?? Task.CompletedTask, _pump ?? Task.CompletedTask);
            await _gate.WaitAsync();
            try { await source.StopObservingTradingAsync(); }
            finally { _gate.Release(); }
            CaptureAbandoned = true;
            Volatile.Write(ref _disposed, 1);
            _monitorLifetime.Dispose(); _lifetime.Dispose();
        }
        catch (Exception exception)
        {
            Volatile.Write(ref _shutdownError, exception);
            throw;
        }
        finally { _shutdownGate.Release(); }
    }
    /// <summary>
    /// Graceful shutdown stops the monitor, stops observing and waits for the monitor. On a
    /// draining source it waits for in-flight processing, drains, and records a closing Invalidated
    /// event. It cancels the pump last.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _shutdownGate.WaitAsync();
        try
        {
            if (Volatile.Read(ref _disposed) != 0) return;
            // After an abandonment request only AbandonCaptureAsync can finish stopping, so this
            // path refuses.
            if (Volatile.Read(ref _recoveryRequested) != 0) throw new IOException("Incomplete capture recovery was requested; retry that recovery to finish stopping the reader.");
            Volatile.Write(ref _stopping, 1);
            await _monitorLifetime.CancelAsync();
            await source.StopObservingTradingAsync().WaitAsync(TimeSpan.FromSeconds(10));
            if (_monitor is not null) await _monitor.WaitAsync(TimeSpan.FromSeconds(10));
            if (source.SupportsTradingDrain)
            {
                // Acquiring and releasing the gate only confirms that in-flight event processing
                // finished within 10 seconds.
                if (!await _gate.WaitAsync(TimeSpan.FromSeconds(10)))
                    throw new TimeoutException("Business capture processing did not finish before shutdown.");
                _gate.Release();
                await source.StopAndDrainTradingAsync();
                // A capture error raised during the drain aborts shutdown before the closing event
                // is recorded.
                if (LastError is not null) throw new IOException("Trading capture failed before shutdown: " + LastError.Message);
                await _gate.WaitAsync();
                try
                {
                    if (_ledger is not null && _generation.Length > 0)
                        await RecordAsync(new TradingEvent { Kind = TradingEventKind.Invalidated, ReceivedAtUtc = _time.GetUtcNow(), Message = "Trading capture stopped after draining accepted events." }, CancellationToken.None);
                }
                finally { _gate.Release(); }
                CaptureDrainCompleted = true;
            }
            await _lifetime.CancelAsync();
            if (_pump is not null) await _pump.WaitAsync(TimeSpan.FromSeconds(10));
            // A successful shutdown clears any stored error, so Snapshot reports Unavailable
            // rather than Faulted.
            Volatile.Write(ref _shutdownError, null);
            Volatile.Write(ref _disposed, 1);
            _monitorLifetime.Dispose(); _lifetime.Dispose();
        }
        catch (Exception exception)
        {
            CaptureDrainCompleted = false;
            Volatile.Write(ref _shutdownError, exception);
            throw;
        }
        finally { _shutdownGate.Release(); }
    }
}
