/*
 * Builds a live portfolio snapshot for one selected broker account from a stream of broker events,
 * journals every accepted event to a store, and handles reconnects, timeouts and shutdown.
 * Selecting an account starts the pump and monitor loops, then SubscribeCoreAsync opens a new
 * capture generation: it resets the snapshot to Loading, loads the last saved snapshot, journals
 * SnapshotStarted and subscribes. PumpAsync appends each event to the store and folds events of
 * the current generation into the snapshot, saving Ready results and reconciling them once against
 * the loaded snapshot. MonitorAsync runs CheckConnectionAsync every second. Every write to
 * _snapshot happens while _gate is held, and _shutdownGate serializes the two shutdown paths,
 * which both set _stopping.
 */
using System.IO;

namespace TALRIVO.Application.Services;

public sealed class PortfolioService(
    Abstractions.IBrokerPortfolioClient source,
    Abstractions.IPortfolioStore store,
    TimeProvider? clock = null) : IAsyncDisposable
{
    /// <summary>
    /// Defaults to the system clock; every timestamp and the 30-second loading timeout read from
    /// it.
    /// </summary>
    private readonly TimeProvider _clock = clock ?? TimeProvider.System;
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Stops the pump's read loop and its store writes; DisposeAsync cancels it last so the pump
    /// can still process drained events.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();
    /// <summary>
    /// Kept separate from _lifetime so the monitor can be stopped before the pump during graceful
    /// shutdown.
    /// </summary>
    private readonly CancellationTokenSource _monitorLifetime = new();
    private readonly SemaphoreSlim _shutdownGate = new(1, 1);
    /// <summary>
    /// Set to 1 by either shutdown path and never reset; it blocks Start, selection and pump
    /// resubscribes and makes Snapshot report historical values.
    /// </summary>
    private int _stopping;
    private Exception? _shutdownError;
    /// <summary>
    /// Maps each (account, generation) opened by SubscribeCoreAsync to its connection string, so
    /// late events from older generations are still journaled with the right connection; entries
    /// are never removed.
    /// </summary>
    private readonly Dictionary<(string Account, string Generation), string> _captureConnections = [];
    private Domain.PortfolioSnapshot _snapshot = new();
    /// <summary>
    /// Last saved snapshot for the selected account and connection, used by the first
    /// reconciliation of a generation and then cleared.
    /// </summary>
    private Domain.PortfolioSnapshot? _previous;
    /// <summary>
    /// _epoch identifies the broker session; clearing it after a disconnect makes the next
    /// connected check resubscribe.
    /// </summary>
    private string _selected = "", _epoch = "";
    private Task? _pump, _monitor;
    private int _disposed;
    private bool _streamFailed;
    /// <summary>
    /// Each subscribe records its owner (null for refreshes and automatic resubscribes) and bumps
    /// the revision, so a caller can tell whether the latest request is still its own.
    /// </summary>
    private object? _requestOwner;
    private long _requestRevision;
    private readonly object _recoverySync = new();
    private Task? _recoveryTask;
    /// <summary>
    /// Once set, DisposeAsync refuses the graceful path and only AbandonCaptureAsync can finish
    /// stopping.
    /// </summary>
    private int _recoveryRequested;

    public bool CaptureDrainCompleted { get; private set; }
    public Exception? ShutdownError => Volatile.Read(ref _shutdownError);
    public long RequestRevision => Interlocked.Read(ref _requestRevision);
    public bool IsRequestOwnedBy(object owner) => Volatile.Read(ref _requestOwner) == owner;

    public Domain.PortfolioSnapshot Snapshot
    {
        // Adjusts the published state on read only; the stored snapshot is left as is.
        get
        {
            var snapshot = Volatile.Read(ref _snapshot);
            // During shutdown any stored state is replaced: Faulted if a shutdown error was
            // recorded, otherwise Unavailable.
            if (Volatile.Read(ref _stopping) != 0)
            {
                return snapshot with
                {
                    State = ShutdownError is null ? Domain.PortfolioState.Unavailable : Domain.PortfolioState.Faulted,
                    Message = ShutdownError is { } error ? $"Capture shutdown failed: {error.Message}" : "Capture is stopping; recorded values are historical."
                };
            }
            // Parsed as (State is Ready or Loading) && not connected, so Faulted or Unavailable
            // snapshots pass through unchanged, while a Ready snapshot during a broker disconnect
            // is shown as Unavailable.
            return snapshot.State is Domain.PortfolioState.Ready or Domain.PortfolioState.Loading && source.Snapshot.State != Domain.BrokerConnectionState.Connected
                ? snapshot with { State = Domain.PortfolioState.Unavailable, Message = "IB connection unavailable. Displayed rows are last known values." }
                : snapshot;
        }
    }

    /// <summary>
    /// Splits the broker's comma list, trims, drops empties, removes duplicates and sorts; for
    /// example " U2,U1,,U1" yields U1, U2.
    /// </summary>
    public IReadOnlyList<string> Accounts =>
        [.. source.Snapshot.ManagedAccounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Distinct().Order()];

    public Abstractions.IPortfolioStore Store => store;
    public string LastError { get; private set; } = "";

    public void Start()
    {
        // The ??= keeps repeated calls from starting extra loops; a finished pump is not restarted
        // here.
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _stopping) != 0, this);
        _pump ??= PumpAsync();
        _monitor ??= MonitorAsync();
    }

    public Task SelectAsync(string account, CancellationToken cancellationToken = default)
        => SelectCoreAsync(account, owner: null, cancellationToken);

    public Task SelectOwnedAsync(string account, object owner, CancellationToken cancellationToken = default)
        => SelectCoreAsync(account, owner ?? throw new ArgumentNullException(nameof(owner)), cancellationToken);

    /// <summary>
    /// _gate is held across the whole subscribe, so the pump cannot apply events until the new
    /// generation's snapshot is in place.
    /// </summary>
    private async Task SelectCoreAsync(string account, object? owner, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            ObjectDisposedException.ThrowIf(Volatile.Read(ref _stopping) != 0, this);
            // Exact ordinal match against the current list; since empty entries are removed,
            // RefreshAsync before any selection throws here.
            if (!Accounts.Contains(account, StringComparer.Ordinal)) throw new InvalidOperationException("Select an account reported by IB.");
            _selected = account;
            // A faulted or finished pump is never restarted by itself; selecting an account is the
            // point where a failed stream gets a fresh reader. The pump runs before the broker is
            // asked for the portfolio, so no early event is missed.
            if (_streamFailed || _pump is not { IsCompleted: false })
            {
                _streamFailed = false;
                _pump = PumpAsync();
            }
            _monitor ??= MonitorAsync();
            await SubscribeCoreAsync(cancellationToken, owner);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Reuses the selected account and opens a new generation with no owner.
    /// </summary>
    public async Task RefreshAsync(CancellationToken cancellationToken = default) => await SelectAsync(_selected, cancellationToken);

    /// <summary>
    /// Callers must hold _gate. Each call issues a new Generation, so events of older generations
    /// are still journaled but no longer applied to the snapshot.
    /// </summary>
    private async Task SubscribeCoreAsync(CancellationToken token, object? owner = null)
    {
        var session = source.Snapshot;
        if (session.State != Domain.BrokerConnectionState.Connected) throw new InvalidOperationException("IB is not connected.");
        Volatile.Write(ref _requestOwner, owner);
        Interlocked.Increment(ref _requestRevision);
        // For example host gw, port 4002, client 7 gives "gw:4002/client:7".
        var connection = $"{session.Host}:{session.Port}/client:{session.ClientId}";
        // Includes ConnectedAtUtc, so a reconnect to the same endpoint still produces a different
        // epoch.
        _epoch = Epoch(session);
        _snapshot = new()
        {
            Account = _selected,
            Generation = Guid.NewGuid().ToString("N"),
            Connection = connection,
            State = Domain.PortfolioState.Loading,
            StartedAtUtc = _clock.GetUtcNow(),
            Message = "Requesting complete account and position snapshots."
        };
        // Registered before subscribing so the pump accepts the first event of this generation.
        _captureConnections[(_snapshot.Account, _snapshot.Generation)] = connection;
        try
        {
            // The SnapshotStarted entry is journaled before subscribing, and the pump waits on
            // _gate, so the journal shows a generation start before any of its events.
            await source.UnsubscribePortfolioAsync(token);
            _previous = await store.LoadSnapshotAsync(_selected, connection, token);
            await store.AppendAsync(new() { Account = _selected, Generation = _snapshot.Generation, Connection = connection, Kind = Domain.PortfolioEventKind.SnapshotStarted, ReceivedAtUtc = _clock.GetUtcNow() }, token);
            await source.SubscribePortfolioAsync(_selected, _snapshot.Generation, token);
            LastError = "";
        }
        catch (Exception error)
        {
            // Journals with CancellationToken.None so a cancelled caller still leaves an Error
            // record, then rethrows; LastError is not set on this path.
            await InvalidateCoreAsync(Domain.PortfolioEventKind.Error, error.Message, CancellationToken.None);
            throw;
        }
    }

    private async Task PumpAsync()
    {
        try
        {
            await foreach (var item in source.ReadPortfolioEventsAsync(_lifetime.Token))
            {
                await _gate.WaitAsync(_lifetime.Token);
                try
                {
                    // An unknown generation is treated as corrupt data only when the source
                    // supports draining; otherwise the event is dropped without journaling.
                    if (_captureConnections.TryGetValue((item.Account, item.Generation), out var connection))
                        await store.AppendAsync(item with { Connection = connection }, _lifetime.Token);
                    else if (source.SupportsPortfolioDrain)
                        throw new InvalidDataException("Portfolio callback has no known capture generation.");
                    else continue;
                    if (item.Account != _snapshot.Account || item.Generation != _snapshot.Generation) continue;
                    // An invalidation of the current generation opens a fresh generation unless
                    // shutdown has begun.
                    if (item.Kind == Domain.PortfolioEventKind.Invalidated)
                    {
                        if (Volatile.Read(ref _stopping) == 0)
                            await SubscribeCoreAsync(_lifetime.Token);
                        continue;
                    }
                    var before = _snapshot;
                    var candidate = PortfolioProjection.Apply(before, item);
                    // Every Ready result is saved, but reconciliation runs only on the transition
                    // into Ready and only while a loaded previous snapshot remains.
                    if (candidate.State == Domain.PortfolioState.Ready)
                    {
                        await store.SaveSnapshotAsync(candidate, _lifetime.Token);
                        if (before.State != Domain.PortfolioState.Ready && _previous is { } previous)
                        {
                            var reconciliation = Reconcile(previous, candidate);
                            candidate = candidate with { Message = candidate.Message + " " + reconciliation };
                            await store.AppendAsync(new() { Account = candidate.Account, Connection = candidate.Connection, Generation = candidate.Generation, Kind = Domain.PortfolioEventKind.Reconciliation, ReceivedAtUtc = _clock.GetUtcNow(), Message = reconciliation }, _lifetime.Token);
                            _previous = null;
                        }
                    }
                    // Published with Volatile.Write so the Snapshot getter sees a complete record
                    // without taking _gate.
                    Volatile.Write(ref _snapshot, candidate);
                }
                finally { _gate.Release(); }
            }
        }
        catch (OperationCanceledException) when (_lifetime.IsCancellationRequested) { }
        catch (Exception error)
        {
            // Waits without a token so the failure is recorded even after _lifetime is cancelled.
            await _gate.WaitAsync();
            try
            {
                _streamFailed = true;
                LastError = error.Message;
                Volatile.Write(ref _snapshot, Snapshot with { State = Domain.PortfolioState.Faulted, Message = "Portfolio journal/stream failed: " + error.Message });
                try
                {
                    // Applies an Error event to the faulted snapshot and journals it; a failure
                    // here is swallowed so the stream error stays in LastError.
                    await InvalidateCoreAsync(Domain.PortfolioEventKind.Error, "Portfolio journal/stream failed: " + error.Message, CancellationToken.None);
                }
                catch
                {
                    // The public snapshot is already fail-closed. Keep the original failure visible.
                }
                // Best-effort unsubscribe; a failure here is ignored.
                try { await source.UnsubscribePortfolioAsync(); } catch { }
            }
            finally { _gate.Release(); }
        }
    }

    /// <summary>
    /// Compares quantities by StableKey; duplicate keys within one snapshot make ToDictionary
    /// throw. Example: previous A=10, current A=12 and B=5 gives "Reconciled quantity changes: A:
    /// 10 → 12; B: 0 → 5". A side without the key compares as null, so a zero-quantity position
    /// that appears is still listed as 0 → 0.
    /// </summary>
    private static string Reconcile(Domain.PortfolioSnapshot previous, Domain.PortfolioSnapshot current)
    {
        var old = previous.Positions.ToDictionary(position => position.Instrument.StableKey);
        var next = current.Positions.ToDictionary(position => position.Instrument.StableKey);
        var changes = old.Keys
            .Union(next.Keys)
            .Where(key => old.GetValueOrDefault(key)?.Quantity != next.GetValueOrDefault(key)?.Quantity)
            .Select(key => $"{key}: {old.GetValueOrDefault(key)?.Quantity ?? 0m} → {next.GetValueOrDefault(key)?.Quantity ?? 0m}")
            .ToArray();
        return changes.Length == 0 ? "Reconciled: position quantities match the last recorded snapshot." : "Reconciled quantity changes: " + string.Join("; ", changes);
    }

    /// <summary>
    /// Non-cancellation errors are handled inside CheckConnectionAsync, so the loop ends only when
    /// _monitorLifetime is cancelled.
    /// </summary>
    private async Task MonitorAsync()
    {
        try
        {
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
            while (await timer.WaitForNextTickAsync(_monitorLifetime.Token))
            {
                await CheckConnectionAsync(_monitorLifetime.Token);
            }
        }
        catch (OperationCanceledException) when (_monitorLifetime.IsCancellationRequested) { }
    }

    public async Task CheckConnectionAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            // Once LastError is set, checks do nothing until a successful subscribe clears it.
            if (Volatile.Read(ref _stopping) != 0 || _selected.Length == 0 || _pump?.IsFaulted == true || LastError.Length > 0) return;
            var session = source.Snapshot;
            if (session.State != Domain.BrokerConnectionState.Connected || !Accounts.Contains(_selected))
            {
                // Only Loading or Ready snapshots are invalidated, so repeated ticks while
                // disconnected journal a single invalidation.
                if (_snapshot.State is Domain.PortfolioState.Loading or Domain.PortfolioState.Ready)
                    await InvalidateCoreAsync(Domain.PortfolioEventKind.Invalidated, "IB connection/account unavailable. Displayed rows are last known values.", cancellationToken);
                _epoch = "";
                return;
            }
            if (_epoch != Epoch(session))
            {
                await SubscribeCoreAsync(cancellationToken);
                return;
            }
            // For example, a snapshot started at t and checked at t+31s is past 30 seconds and is
            // invalidated with an Error.
            if (_snapshot.State == Domain.PortfolioState.Loading && _clock.GetUtcNow() - _snapshot.StartedAtUtc > TimeSpan.FromSeconds(30))
            {
                await InvalidateCoreAsync(Domain.PortfolioEventKind.Error, "Snapshot incomplete after 30 seconds. Refresh to retry; no empty portfolio is inferred.", cancellationToken);
                await source.UnsubscribePortfolioAsync(cancellationToken);
            }
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            LastError = error.Message;
            _snapshot = _snapshot with { State = Domain.PortfolioState.Faulted, Message = error.Message };
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Callers must hold _gate. The in-memory snapshot is invalidated before the store append, so a
    /// failing append still leaves the snapshot invalidated.
    /// </summary>
    private async Task InvalidateCoreAsync(Domain.PortfolioEventKind kind, string message, CancellationToken token)
    {
        var evidence = new Domain.PortfolioEvent { Account = _snapshot.Account, Connection = _snapshot.Connection, Generation = _snapshot.Generation, Kind = kind, Message = message, ReceivedAtUtc = _clock.GetUtcNow() };
        _snapshot = PortfolioProjection.Apply(_snapshot, evidence);
        await store.AppendAsync(evidence, token);
    }

    /// <summary>
    /// Round-trip "O" formatting keeps the full connect time, so two sessions differ even within
    /// the same second.
    /// </summary>
    private static string Epoch(Domain.BrokerSessionSnapshot session) => $"{session.Host}:{session.Port}:{session.ClientId}:{session.ConnectedAtUtc:O}";
    public bool CaptureAbandoned { get; private set; }

    public Task AbandonCaptureAsync(CancellationToken token = default)
    {
        // Set before taking the lock so a DisposeAsync that has not yet started refuses the
        // graceful path.
        Volatile.Write(ref _recoveryRequested, 1);
        lock (_recoverySync)
        {
            // All callers share one recovery task, and it is restarted only after a fault; each
            // caller waits at most 10 seconds with its own token.
            if (_recoveryTask is null || _recoveryTask.IsFaulted)
                _recoveryTask = AbandonCaptureCoreAsync();
            return _recoveryTask.WaitAsync(TimeSpan.FromSeconds(10), token);
        }
    }

    /// <summary>
    /// Stops without draining: it keeps any earlier shutdown error, cancels both loops,
    /// unsubscribes, waits for the loops to end, then unsubscribes again under _gate.
    /// </summary>
    private async Task AbandonCaptureCoreAsync()
    {
        await _shutdownGate.WaitAsync();
        try
        {
            // A completed shutdown by either path makes this a no-op.
            if (Volatile.Read(ref _disposed) != 0) return;
            Volatile.Write(ref _stopping, 1);
            CaptureDrainCompleted = false;
            Volatile.Write(ref _shutdownError, ShutdownError ?? new IOException("Capture stopped with an incomplete recorded prefix."));
            await Task.WhenAll(_monitorLifetime.CancelAsync(), _lifetime.CancelAsync());
            await source.UnsubscribePortfolioAsync();
            await Task.WhenAll(_monitor ?? Task.CompletedTask, _pump ?? Task.CompletedTask);
            await _gate.WaitAsync(); try { await source.UnsubscribePortfolioAsync(); } finally { _gate.Release(); }
            CaptureAbandoned = true;
            Volatile.Write(ref _disposed, 1);
            _monitorLifetime.Dispose(); _lifetime.Dispose();
        }
        catch (Exception error) { Volatile.Write(ref _shutdownError, error); throw; }
        finally { _shutdownGate.Release(); }
    }

    /// <summary>
    /// Graceful shutdown stops the monitor first, then drains the source while the pump still runs,
    /// journals a final invalidation, and only then stops the pump. On failure _disposed stays 0,
    /// so the call can be retried.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _shutdownGate.WaitAsync();
        try
        {
            if (Volatile.Read(ref _disposed) != 0) return;
            if (Volatile.Read(ref _recoveryRequested) != 0)
                throw new IOException("Incomplete capture recovery was requested; retry that recovery to finish stopping the reader.");
            Volatile.Write(ref _stopping, 1);
            await _monitorLifetime.CancelAsync();
            await source.UnsubscribePortfolioAsync().WaitAsync(TimeSpan.FromSeconds(10));
            if (_monitor is not null) await _monitor.WaitAsync(TimeSpan.FromSeconds(10));
            if (source.SupportsPortfolioDrain)
            {
                // Taking and then releasing _gate waits for in-progress event handling, then frees
                // it so the pump can process drained events.
                if (!await _gate.WaitAsync(TimeSpan.FromSeconds(10))) throw new TimeoutException("Business capture processing did not finish before shutdown.");
                _gate.Release();
                await source.StopAndDrainPortfolioAsync();
                if (LastError.Length > 0) throw new IOException("Portfolio capture failed before shutdown: " + LastError);
                await _gate.WaitAsync();
                // Skipped when the snapshot has no generation.
                try { if (_snapshot.Generation.Length > 0) await InvalidateCoreAsync(Domain.PortfolioEventKind.Invalidated, "Portfolio capture stopped after draining accepted events.", CancellationToken.None); }
                finally { _gate.Release(); }
                CaptureDrainCompleted = true;
            }
            await _lifetime.CancelAsync();
            if (_pump is not null) await _pump.WaitAsync(TimeSpan.FromSeconds(10));
            // Clearing the error makes Snapshot report Unavailable rather than Faulted after a
            // clean stop.
            Volatile.Write(ref _shutdownError, null);
            Volatile.Write(ref _disposed, 1);
            _monitorLifetime.Dispose(); _lifetime.Dispose();
        }
        catch (Exception error)
        {
            CaptureDrainCompleted = false;
            Volatile.Write(ref _shutdownError, error);
            throw;
        }
        finally { _shutdownGate.Release(); }
    }
}
