/*
 * Holds daily-bar backfill requests in first-in-first-out order and paces how they are released.
 * Each request key can be either pending or active, which rejects duplicates. Callers enqueue with
 * TryEnqueue, then poll TryDequeueReady with the current time, which either returns the head
 * request or a reason to wait. They must call MarkCompleted after the work finishes so that the
 * concurrency slot is freed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALRIVO.Application.Services;

public sealed class DailyBarBackfillQueue
{
    readonly Queue<DailyBarBackfillRequest> _pending = new();
    readonly Dictionary<string, DailyBarBackfillRequest> _pendingByKey = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys handed out by TryDequeueReady and not yet passed to MarkCompleted; its size is compared
    /// with MaxConcurrentRequests.
    /// </summary>
    readonly HashSet<string> _activeKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Dispatch times in ascending order, trimmed to the sliding RequestWindow so that its count is
    /// the number of dispatches in the window.
    /// </summary>
    readonly Queue<DateTimeOffset> _dispatchedAtUtc = new();
    readonly Dictionary<string, DateTimeOffset> _lastDispatchByKey = new(StringComparer.OrdinalIgnoreCase);

    public DailyBarBackfillQueue(Base100AnchorBackfillOptions? options = null)
    {
        Options = (options ?? Base100AnchorBackfillOptions.Default).Normalize();
    }

    public Base100AnchorBackfillOptions Options { get; }

    public IReadOnlyList<DailyBarBackfillRequest> SnapshotPending()
    {
        return _pending.ToArray();
    }

    public bool TryEnqueue(DailyBarBackfillRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.InstrumentKey))
        {
            return false;
        }

        // The stored copy carries the normalized instrument key, so every later key lookup uses
        // the normalized form.
        var normalized = request with { InstrumentKey = Base100AnchorBackfillRequest.NormalizeInstrumentKey(request.InstrumentKey) };
        // A key that is already queued or still running is refused. Keys compare without regard to
        // case.
        if (_pendingByKey.ContainsKey(normalized.RequestKey) || _activeKeys.Contains(normalized.RequestKey))
        {
            return false;
        }

        _pending.Enqueue(normalized);
        _pendingByKey.Add(normalized.RequestKey, normalized);
        return true;
    }

    public bool TryDequeueReady(DateTimeOffset nowUtc, out DailyBarBackfillRequest? request, out string waitReason)
    {
        nowUtc = nowUtc.ToUniversalTime();
        TrimDispatchWindow(nowUtc);
        request = null;
        waitReason = string.Empty;

        if (_pending.Count == 0)
        {
            waitReason = "No daily bar backfill request is pending.";
            return false;
        }

        // The checks run in a fixed order, and only the first failing check sets waitReason.
        if (_activeKeys.Count >= Options.MaxConcurrentRequests)
        {
            waitReason = $"Daily bar backfill concurrency limit reached ({Options.MaxConcurrentRequests}).";
            return false;
        }

        // Only the head request is tested, so a head that must wait for identical-request spacing
        // also holds back every request behind it.
        var candidate = _pending.Peek();
        if (_lastDispatchByKey.TryGetValue(candidate.RequestKey, out var lastDispatch)
            && nowUtc - lastDispatch < Options.IdenticalRequestSpacing)
        {
            waitReason = $"Identical daily bar backfill request must wait {Options.IdenticalRequestSpacing.TotalSeconds:0} seconds.";
            return false;
        }

        if (_dispatchedAtUtc.Count >= Options.MaxRequestsPerWindow)
        {
            waitReason = $"Daily bar backfill pacing window is full ({Options.MaxRequestsPerWindow} per {Options.RequestWindow}).";
            return false;
        }

        request = _pending.Dequeue();
        _pendingByKey.Remove(request.RequestKey);
        // The key moves from pending to active, and the dispatch time is recorded both for the
        // window count and for the spacing of that key.
        _activeKeys.Add(request.RequestKey);
        _dispatchedAtUtc.Enqueue(nowUtc);
        _lastDispatchByKey[request.RequestKey] = nowUtc;
        return true;
    }

    public void MarkCompleted(DailyBarBackfillRequest request)
    {
        if (!string.IsNullOrWhiteSpace(request.RequestKey))
        {
            // This frees only the concurrency slot; identical-request spacing is still measured
            // from the dispatch time.
            _activeKeys.Remove(request.RequestKey);
        }
    }

    void TrimDispatchWindow(DateTimeOffset nowUtc)
    {
        // With a 60 s window and dispatches at 0, 10 and 20 s, a call at 60 s drops the 0 s entry
        // (60 − 0 ≥ 60) and leaves two.
        while (_dispatchedAtUtc.TryPeek(out var dispatchedAt)
               && nowUtc - dispatchedAt >= Options.RequestWindow)
        {
            _dispatchedAtUtc.Dequeue();
        }
    }
}
