/*
 * Recovers five-second trade bars for an instrument's recent trading windows and feeds them to the
 * session through the restore callback. Schedule starts at most one background recovery per stable
 * key, and the semaphore lets scheduled recoveries run one at a time. Each recovery first gathers
 * what is already covered (bars the session holds, cloud restore, cloud local coverage). It then
 * asks the broker only for the missing ranges, hour chunk by hour chunk, with pacing. Each result
 * is committed before its range counts as covered. Progress reports every stage, Pause holds the
 * next broker request until Resume, and StopAsync cancels and awaits all tasks.
 */
using System.Runtime.CompilerServices;
using TALRIVO.Application.Abstractions;
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public sealed class SessionRecoveryService(
    IBrokerSessionClient broker,
    IMarketDataArchiveStore archive,
    Func<IReadOnlyList<ReplayEvent>, CancellationToken, Task> restore,
    ISessionMarketCloud? cloud = null,
    TimeProvider? time = null,
    Action<ResolvedInstrument, MarketCoverage>? onVerifiedEmptyBars = null,
    Func<ResolvedInstrument, CancellationToken, Task>? sessionBarHydrator = null,
    Func<ResolvedInstrument, DateTimeOffset, DateTimeOffset, IReadOnlyList<ReplayEvent>?>? readLoadedSessionBars = null
) : IAsyncDisposable
{
    private IBrokerSessionClient broker = broker;
    private IMarketDataArchiveStore archive = archive;
    private Func<IReadOnlyList<ReplayEvent>, CancellationToken, Task> restore = restore;
    private ISessionMarketCloud? cloud = cloud;
    private readonly TimeProvider _time = time ?? TimeProvider.System;
    private readonly CancellationTokenSource _stop = new();
    /// <summary>
    /// Because scheduled runs go through this one-slot semaphore, they never touch the shared
    /// coverage, cloud mark and request queue at the same time.
    /// </summary>
    private readonly SemaphoreSlim _serial = new(1, 1);
    private readonly object _taskGate = new();
    /// <summary>
    /// Finished tasks stay in the map until the same key is scheduled again; keys compare
    /// case-insensitively.
    /// </summary>
    private readonly Dictionary<string, Task> _tasks = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Known coverage per ConId outlives a single recovery, so a later run for the same contract
    /// skips ranges earlier runs committed.
    /// </summary>
    private readonly Dictionary<int, List<MarketCoverage>> _coverage = [];
    /// <summary>
    /// End of the last window whose cloud restore succeeded; the next cloud restore for that ConId
    /// starts there.
    /// </summary>
    private readonly Dictionary<int, DateTimeOffset> _cloudRestoredUntil = [];
    /// <summary>
    /// Broker requests from roughly the last ten minutes, used by Reserve for spacing and the
    /// weight budget.
    /// </summary>
    private readonly Queue<(DateTimeOffset At, int Weight, string Key)> _requests = [];

    private readonly object _pauseGate = new();
    /// <summary>
    /// Non-null exactly while paused; its task completes when Resume runs.
    /// </summary>
    private TaskCompletionSource? _resumed;

    public event Action<SessionRecoveryStatus>? Progress;

    /// <summary>While paused, recoveries wait before their next broker request.</summary>
    public bool IsPaused
    {
        get { lock (_pauseGate) return _resumed is not null; }
    }

    public void Pause()
    {
        // The ??= keeps an existing pause, so repeated Pause calls share one waiter. Asynchronous
        // continuations stop waiters from running inline inside Resume.
        lock (_pauseGate) _resumed ??= new(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public void Resume()
    {
        TaskCompletionSource? resumed;
        // The swap happens under the lock, but completion happens outside it, so released waiters
        // never run while the lock is held.
        lock (_pauseGate) { resumed = _resumed; _resumed = null; }
        resumed?.TrySetResult();
    }

    private Task WhileResumedAsync(CancellationToken token)
    {
        // WaitAsync lets cancellation end a wait that Resume would otherwise have to release.
        lock (_pauseGate) return _resumed is null ? Task.CompletedTask : _resumed.Task.WaitAsync(token);
    }

    public void Schedule(ResolvedInstrument instrument)
    {
        if (_stop.IsCancellationRequested) return;
        var stableKey = instrument.StableKey;
        lock (_taskGate)
        {
            // The check runs again under the lock because StopAsync may have cancelled in between.
            // A key whose earlier task has finished may run again, while a call for a key still
            // running is ignored.
            if (_stop.IsCancellationRequested || _tasks.TryGetValue(stableKey, out var running) && !running.IsCompleted) return;
            Publish(new(instrument.StableKey, instrument.DisplaySymbol, "Queued", "Waiting to recover session bars.", 0, 0, 0, null));
            _tasks[stableKey] = Task.Run(() => RecoverSafe(instrument, _stop.Token));
        }
    }

    private void Publish(SessionRecoveryStatus status)
    {
        var callbacks = Progress;
        if (callbacks is null) return;
        // Each handler is called on its own, so one that throws neither stops the others nor
        // breaks the recovery.
        foreach (Action<SessionRecoveryStatus> callback in callbacks.GetInvocationList())
            try { callback(status); } catch { }
    }

    private async Task RecoverSafe(ResolvedInstrument instrument, CancellationToken token)
    {
        // Cancellation is swallowed only when the stop token caused it; any other failure is
        // reported as "Incomplete".
        try { await _serial.WaitAsync(token); try { await RecoverAsync(instrument, token); } finally { _serial.Release(); } }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception exception)
        {
            Publish(new(instrument.StableKey, instrument.DisplaySymbol, "Incomplete", exception.Message, 0, 0, 0, null));
        }
    }

    public async Task RecoverAsync(ResolvedInstrument instrument, CancellationToken token)
    {
        var windows = IntradayRealtimeBarBackfillPlanner.RecoveryWindows(instrument, _time.GetUtcNow());
        if (windows.Count == 0)
        {
            Publish(new(instrument.StableKey, instrument.DisplaySymbol, "Waiting", "No completed trading interval is available in the IB schedule.", 0, 0, 0, null));
            return;
        }
        Publish(new(instrument.StableKey, instrument.DisplaySymbol, "Cache", "Loading the session cache and ClickHouse history…", 0, 0, 0, null));
        if (sessionBarHydrator is not null) await sessionBarHydrator(instrument, token);
        // The coverage list is created once per ConId and then reused across runs.
        if (!_coverage.TryGetValue(instrument.ConId, out var known)) _coverage[instrument.ConId] = known = [];
        // Bars the session already holds count as covered, so they are not requested again.
        if (readLoadedSessionBars is not null)
            foreach (var window in windows)
                foreach (var loaded in LoadedCoverage(instrument.ConId, readLoadedSessionBars(instrument, window.From, window.To)))
                    if (!known.Contains(loaded)) known.Add(loaded);
        var cloudRestored = false;
        if (cloud is not null)
        {
            // The cloud range spans all windows. For example, windows 13:00–15:00 and 15:00–17:00
            // with a mark of 16:00 request only 16:00–17:00.
            var low = windows.Min(static w => w.From);
            var high = windows.Max(static w => w.To);
            if (_cloudRestoredUntil.TryGetValue(instrument.ConId, out var restoredUntil) && restoredUntil > low)
                low = restoredUntil;
            // cloudRestored also becomes true when low >= high and nothing was requested. A
            // non-cancellation failure is reported and leaves the broker to fill the gaps.
            try { if (low < high) known.AddRange(await cloud.RestoreAsync(instrument, low, high, token)); cloudRestored = true; }
            catch (OperationCanceledException) when (token.IsCancellationRequested) { throw; }
            catch (Exception exception) { Publish(new(instrument.StableKey, instrument.DisplaySymbol, "Cloud pending", exception.Message + " Recovering missing history directly from IB.", 0, 0, 0, null)); }
            // Local cloud coverage is added whether or not the restore succeeded.
            known.AddRange(cloud.LocalCoverage(instrument.ConId));
        }
        var chunks = windows.SelectMany(static w => SessionRecoveryPlanner.HourChunks(w.From, w.To)).ToArray();
        long count = 0; var completed = 0;
        foreach (var (from, to) in chunks)
        {
            // Missing sees coverage that Commit adds inside this loop, so later chunks never
            // re-request ranges just recovered.
            foreach (var missing in SessionRecoveryPlanner.Missing(from, to, known.Where(static c => c.Stream == "BARS")))
            {
                Publish(new(instrument.StableKey, instrument.DisplaySymbol, "BARS", $"Recovering 5-second bars: {missing.From:HH:mm}–{missing.To:HH:mm} UTC…", completed, chunks.Length, count, missing.From));
                // Each broker request waits first for Resume, then for a pacing slot.
                await WhileResumedAsync(token);
                await Reserve($"{instrument.ConId}:BARS:{missing.From:O}:{missing.To:O}", 1, token);
                var bars = await broker.BackfillHistoricalRealtimeBarsAsync(instrument, new HistoricalRealtimeBarBackfillRequest
                {
                    InstrumentKey = instrument.StableKey, EndTimestampUtc = missing.To, Duration = missing.To - missing.From,
                    BarSize = "5 secs", WhatToShow = "TRADES", UseRegularTradingHours = false, TimeZoneId = "UTC", Reason = "session-recovery"
                }, token);
                // Bars outside [From, To) are dropped, and every kept bar is stamped as available
                // now.
                var events = bars
                    .Where(b => b.TimestampUtc >= missing.From && b.TimestampUtc < missing.To)
                    .Select(b => new ReplayEvent { Kind = ReplayEventKind.RealtimeBar, InstrumentKey = instrument.StableKey, AvailableAtUtc = _time.GetUtcNow(), Bar = b, IsContext = true })
                    .ToArray();
                // An empty answer is still recorded as coverage, flagged Empty, and the callback
                // is told after it is committed.
                var coverage = new MarketCoverage(instrument.ConId, "BARS", missing.From, missing.To, events.Length == 0);
                await Commit(instrument, events, coverage, known, token);
                if (coverage.Empty) onVerifiedEmptyBars?.Invoke(instrument, coverage);
                count += events.Length;
            }
            completed++;
        }
        // Coverage from cloud, session or earlier runs counts too, so "Complete" can be reported
        // even when the broker returned nothing this time.
        var restored = known.Any(c => c.Stream == "BARS" && !c.Empty && windows.Any(w => c.From < w.To && c.To > w.From));
        // The mark advances only after a cloud restore without error.
        if (cloudRestored)
            _cloudRestoredUntil[instrument.ConId] = windows.Max(static window => window.To);
        Publish(new(instrument.StableKey, instrument.DisplaySymbol, restored ? "Complete" : "Empty",
            restored ? "Session chart and base-100 bars recovered. Historical bid/ask and transactions are handled by the overnight collector." :
                "IB returned no bars for this session. No prices were fabricated; the chart has no historical context yet.", completed, chunks.Length, count, null));
    }

    /// <summary>
    /// Runs of five-second bars with no missing bar between them, each as one non-empty coverage
    /// range ending five seconds after its last bar.
    /// </summary>
    private static IEnumerable<MarketCoverage> LoadedCoverage(int conId, IReadOnlyList<ReplayEvent>? events)
    {
        // Events without a bar are skipped, and duplicate times are removed before sorting.
        var times = (events ?? []).Select(static e => e.Bar?.TimestampUtc).OfType<DateTimeOffset>().Distinct().Order().ToArray();
        for (var start = 0; start < times.Length;)
        {
            var end = start;
            while (end + 1 < times.Length && times[end + 1] - times[end] <= TimeSpan.FromSeconds(5)) end++;
            yield return new MarketCoverage(conId, "BARS", times[start], times[end].AddSeconds(5), false);
            start = end + 1;
        }
    }

    private async Task Commit(ResolvedInstrument instrument, IReadOnlyList<ReplayEvent> events, MarketCoverage coverage, List<MarketCoverage> known, CancellationToken token)
    {
        // The order is restore, flush, queue to cloud, then record coverage. If any step throws,
        // the range is not recorded and stays missing.
        await restore(events, token); await archive.FlushAsync(token);
        if (cloud is not null) await cloud.QueueRecoveryAsync(instrument, events, coverage, token);
        known.Add(coverage);
    }

    /// <summary>
    /// Works out when the next broker request may start, waits until then, and records it.
    /// </summary>
    private async Task Reserve(string key, int weight, CancellationToken token)
    {
        var now = _time.GetUtcNow();
        while (_requests.TryPeek(out var old) && old.At <= now.AddMinutes(-10)) _requests.Dequeue();
        // Requests are spaced at least 2.1 seconds after the newest queued request.
        var dueAt = _requests.Count == 0 ? now : _requests.Last().At.AddSeconds(2.1);
        var last = _requests.LastOrDefault(r => r.Key == key);
        // The same key may not repeat within 15 seconds.
        if (last.Key is not null && last.At.AddSeconds(15) > dueAt) dueAt = last.At.AddSeconds(15);
        var used = _requests.Sum(r => r.Weight) + weight;
        // Oldest entries are walked while the ten-minute weight total would exceed 45, and the
        // start moves to just after each one expires. With 45 entries of weight 1 and the oldest
        // at T, a new request waits until T+10 min+20 ms.
        foreach (var r in _requests)
        {
            if (used <= 45) break;
            if (r.At.AddMinutes(10).AddMilliseconds(20) > dueAt) dueAt = r.At.AddMinutes(10).AddMilliseconds(20);
            used -= r.Weight;
        }
        if (dueAt > now) await Task.Delay(dueAt - now, _time, token);
        // The entry is stamped after the delay, so spacing counts from the real start time.
        _requests.Enqueue((_time.GetUtcNow(), weight, key));
    }

    /// <summary>Cancels the running recoveries and waits for them; nothing is scheduled afterwards.</summary>
    public async Task StopAsync()
    {
        // Cancel before snapshotting so no new task can be added after the snapshot.
        await _stop.CancelAsync(); Task[] running; lock (_taskGate) running = _tasks.Values.ToArray(); await Task.WhenAll(running);
    }

    public async ValueTask DisposeAsync()
    {
        // The running tasks are awaited before disposing the token source they still read.
        await StopAsync();
        _stop.Dispose();
    }
}
