/*
 * A lock-guarded pacing queue for Base100 anchor backfill requests. Callers add work with
 * TryEnqueue, a dispatcher pulls it with TryDequeueReady, and a Mark method closes each run, which
 * frees its active slot and stamps its completion time. Requests are de-duplicated by RequestKey
 * across pending and running work, and a key is refused again for a while after it completes.
 * Dispatch is held back by a concurrency cap, a per-key spacing and a sliding-window count. A
 * latest status per key is kept for snapshots.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TALRIVO.Application.Services;

public sealed class Base100AnchorBackfillQueue
{
    private readonly object _sync = new();
    private readonly Queue<Base100AnchorBackfillRequest> _pending = new();
    /// <summary>
    /// Mirrors _pending for constant-time duplicate checks and backs PendingCount. Both collections
    /// change together on enqueue and dequeue, and keys compare case-insensitively.
    /// </summary>
    private readonly Dictionary<string, Base100AnchorBackfillRequest> _pendingByKey = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _activeKeys = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Dispatch times inside the current RequestWindow, oldest first. TrimDispatchWindow drops
    /// expired entries, and the remaining count is compared with MaxRequestsPerWindow.
    /// </summary>
    private readonly Queue<DateTimeOffset> _dispatchedAtUtc = new();
    private readonly Dictionary<string, DateTimeOffset> _lastDispatchByKey = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Feeds the CompletedRequestSpacing check in TryEnqueue. Entries are overwritten per key and
    /// not removed here.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _lastCompletionByKey = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds one entry per key, where the most recent state replaces the earlier one, terminal
    /// states included.
    /// </summary>
    private readonly Dictionary<string, Base100AnchorBackfillStatus> _statuses = new(StringComparer.OrdinalIgnoreCase);

    public Base100AnchorBackfillQueue(Base100AnchorBackfillOptions? options = null)
    {
        // A null argument falls back to the defaults, and either way Normalize is applied before
        // the options are stored.
        Options = (options ?? Base100AnchorBackfillOptions.Default).Normalize();
    }

    public Base100AnchorBackfillOptions Options { get; }

    public int PendingCount
    {
        get
        {
            lock (_sync)
            {
                return _pendingByKey.Count;
            }
        }
    }

    public int ActiveCount
    {
        get
        {
            lock (_sync)
            {
                return _activeKeys.Count;
            }
        }
    }

    public IReadOnlyList<Base100AnchorBackfillRequest> SnapshotPending()
    {
        lock (_sync)
        {
            return _pending.ToArray();
        }
    }

    public IReadOnlyList<Base100AnchorBackfillStatus> SnapshotStatuses()
    {
        lock (_sync)
        {
            // The array is built under the lock, ordered newest LastUpdatedUtc first.
            return _statuses.Values
                .OrderByDescending(status => status.LastUpdatedUtc)
                .ToArray();
        }
    }

    public bool TryEnqueue(Base100AnchorBackfillRequest request)
    {
        lock (_sync)
        {
            // Blank instrument keys and anchors without an id are refused without touching any
            // state.
            if (string.IsNullOrWhiteSpace(request.InstrumentKey) ||
                string.IsNullOrWhiteSpace(request.Anchor?.Id))
            {
                return false;
            }

            var normalized = request with
            {
                InstrumentKey = Base100AnchorBackfillRequest.NormalizeInstrumentKey(request.InstrumentKey)
            };
            // A key that is already pending or running is refused, so at most one copy of a key is
            // queued or active.
            if (_pendingByKey.ContainsKey(normalized.RequestKey) ||
                _activeKeys.Contains(normalized.RequestKey))
            {
                return false;
            }

            // Measured from the request's own EnqueuedAtUtc. For example, with 10 minutes of
            // spacing and a completion at 12:00, a request stamped 12:05 is refused (5 < 10) and
            // one stamped 12:10 is accepted.
            if (Options.CompletedRequestSpacing > TimeSpan.Zero &&
                _lastCompletionByKey.TryGetValue(normalized.RequestKey, out var lastCompletedAtUtc) &&
                normalized.EnqueuedAtUtc.ToUniversalTime() - lastCompletedAtUtc < Options.CompletedRequestSpacing)
            {
                return false;
            }

            _pending.Enqueue(normalized);
            _pendingByKey[normalized.RequestKey] = normalized;
            SetStatus(
                normalized,
                Base100AnchorBackfillState.Pending,
                $"Base100 {normalized.Anchor.Id} pending archive/runtime repair.");
            return true;
        }
    }

    public bool TryDequeueReady(
        DateTimeOffset nowUtc,
        out Base100AnchorBackfillRequest? request,
        out string waitReason)
    {
        lock (_sync)
        {
            nowUtc = nowUtc.ToUniversalTime();
            TrimDispatchWindow(nowUtc);
            request = null;
            waitReason = string.Empty;

            if (_pending.Count == 0)
            {
                waitReason = "No Base100 anchor backfill request is pending.";
                return false;
            }

            if (_activeKeys.Count >= Options.MaxConcurrentRequests)
            {
                waitReason = $"Base100 anchor backfill concurrency limit reached ({Options.MaxConcurrentRequests}).";
                return false;
            }

            // Only the head of the queue is examined. While it waits out its spacing, the requests
            // behind it wait too.
            var next = _pending.Peek();
            if (_lastDispatchByKey.TryGetValue(next.RequestKey, out var lastDispatchedAtUtc) &&
                nowUtc - lastDispatchedAtUtc < Options.IdenticalRequestSpacing)
            {
                waitReason =
                    $"Identical Base100 anchor backfill request must wait {Options.IdenticalRequestSpacing.TotalSeconds:0} seconds.";
                return false;
            }

            // Example: with a limit of 3 per 60 s and dispatches at 0 s, 10 s and 20 s, a call at
            // 50 s is refused. A call at 60 s first trims the 0 s entry (60 ≥ 60), leaving 2, so
            // it dispatches.
            if (_dispatchedAtUtc.Count >= Options.MaxRequestsPerWindow)
            {
                waitReason =
                    $"Base100 anchor backfill pacing window is full ({Options.MaxRequestsPerWindow} per {Options.RequestWindow}).";
                return false;
            }

            // Moves the key from pending to active and records the dispatch for both the window
            // and the per-key spacing.
            request = _pending.Dequeue();
            _pendingByKey.Remove(request.RequestKey);
            _activeKeys.Add(request.RequestKey);
            _dispatchedAtUtc.Enqueue(nowUtc);
            _lastDispatchByKey[request.RequestKey] = nowUtc;
            SetStatus(
                request,
                Base100AnchorBackfillState.Running,
                $"Base100 {request.Anchor.Id} repair running.");
            return true;
        }
    }

    public void MarkLoadedFromArchive(
        Base100AnchorBackfillRequest request,
        int barCount,
        DateTimeOffset? completedAtUtc = null)
    {
        MarkTerminal(
            request,
            Base100AnchorBackfillState.LoadedFromArchive,
            $"Base100 {request.Anchor.Id} loaded {barCount} archived bars.",
            completedAtUtc);
    }

    public void MarkCompleted(
        Base100AnchorBackfillRequest request,
        DateTimeOffset? completedAtUtc = null)
    {
        MarkTerminal(
            request,
            Base100AnchorBackfillState.Backfilled,
            $"Base100 {request.Anchor.Id} backfilled from broker.",
            completedAtUtc);
    }

    public void MarkFailed(
        Base100AnchorBackfillRequest request,
        string message,
        DateTimeOffset? completedAtUtc = null)
    {
        // A blank message is replaced with a default that names the anchor.
        MarkTerminal(
            request,
            Base100AnchorBackfillState.Failed,
            string.IsNullOrWhiteSpace(message) ? $"Base100 {request.Anchor.Id} failed." : message,
            completedAtUtc);
    }

    public void MarkSkipped(
        Base100AnchorBackfillRequest request,
        string message,
        DateTimeOffset? completedAtUtc = null)
    {
        MarkTerminal(
            request,
            Base100AnchorBackfillState.Skipped,
            string.IsNullOrWhiteSpace(message) ? $"Base100 {request.Anchor.Id} skipped." : message,
            completedAtUtc);
    }

    /// <summary>
    /// Shared by all four Mark methods. It removes the key from the active set and stamps its
    /// completion, which later restricts re-enqueueing. A blank RequestKey is ignored, and a
    /// request that was never dispatched still gets a completion time.
    /// </summary>
    private void MarkTerminal(
        Base100AnchorBackfillRequest request,
        Base100AnchorBackfillState state,
        string message,
        DateTimeOffset? completedAtUtc = null)
    {
        lock (_sync)
        {
            if (string.IsNullOrWhiteSpace(request.RequestKey))
            {
                return;
            }

            // Uses the current time when the caller gives none, so a missing timestamp starts the
            // spacing now.
            var timestampUtc = (completedAtUtc ?? DateTimeOffset.UtcNow).ToUniversalTime();
            _activeKeys.Remove(request.RequestKey);
            _lastCompletionByKey[request.RequestKey] = timestampUtc;
            SetStatus(request, state, message, timestampUtc);
        }
    }

    private void SetStatus(
        Base100AnchorBackfillRequest request,
        Base100AnchorBackfillState state,
        string message,
        DateTimeOffset? timestampUtc = null)
    {
        // Replaces any earlier status for the key, so SnapshotStatuses shows only the latest
        // state.
        _statuses[request.RequestKey] = new Base100AnchorBackfillStatus
        {
            RequestKey = request.RequestKey,
            InstrumentKey = request.InstrumentKey,
            AnchorId = request.Anchor.Id,
            MarketDate = request.MarketDate,
            State = state,
            LastUpdatedUtc = (timestampUtc ?? DateTimeOffset.UtcNow).ToUniversalTime(),
            Message = message
        };
    }

    private void TrimDispatchWindow(DateTimeOffset nowUtc)
    {
        // Pops from the front while the oldest dispatch is a full window old or older. This relies
        // on times being enqueued in order.
        while (_dispatchedAtUtc.TryPeek(out var oldest) &&
               nowUtc - oldest >= Options.RequestWindow)
        {
            _dispatchedAtUtc.Dequeue();
        }
    }
}
