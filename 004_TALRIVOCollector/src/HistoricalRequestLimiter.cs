/*
 * Throttles historical data requests using a ten-minute log of reservations, each holding a time,
 * weight and fingerprint. ReserveAsync lets one caller in at a time through a one-slot semaphore
 * and asks RequiredDelay how long to wait. It then waits, optionally reserves against a shared
 * budget, and appends and saves the reservation. NotifyPacingViolationAsync adds a cooldown
 * marker, which RequiredDelay honours for ten minutes. When a path is given, the log is loaded at
 * construction and rewritten after each change.
 */
using System.Collections.Concurrent;
using System.Text.Json;

namespace TALRIVO.Collector;

public sealed record HistoricalReservation(DateTimeOffset At, int Weight, string Fingerprint);
public sealed record HistoricalWait(DateTimeOffset Until, string Reason);

public sealed class HistoricalRequestLimiter
{
    /// <summary>
    /// The reservation log is only read or changed while _gate is held, and each reservation prunes
    /// it to the last ten minutes.
    /// </summary>
    private readonly List<HistoricalReservation> _requests;
    private readonly SemaphoreSlim _gate = new(1);
    private readonly string? _path;
    private readonly TimeProvider _time;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;
    private readonly int _budget;
    private readonly double _interval;
    private readonly Action<HistoricalWait?>? _progress;
    private readonly Action? _beforeRequest;
    private readonly SharedHistoricalRequestBudget? _shared;

    public HistoricalRequestLimiter(string? path = null,
        TimeProvider? time = null,
        Func<TimeSpan, CancellationToken, Task>? delay = null,
        int budget = 45,
        double interval = 2.1,
        Action<HistoricalWait?>? progress = null,
        Action? beforeRequest = null,
        string? sharedBudgetPath = null)
    {
        // The budget must be 2 to 45 weight units, and the interval must be a finite number of
        // seconds of at least 2.1; any other value throws.
        if (budget is < 2 or > 45 || !double.IsFinite(interval) || interval < 2.1)
            throw new ArgumentOutOfRangeException(nameof(budget));
        _budget = budget;
        _interval = interval;
        _progress = progress;
        _beforeRequest = beforeRequest;
        _shared = sharedBudgetPath is null ? null : new SharedHistoricalRequestBudget(sharedBudgetPath, time);
        _path = path;
        _time = time ?? TimeProvider.System;
        _delay = delay ?? ((duration, token) => Task.Delay(duration, _time, token));
        // A missing file, or one that deserializes to null, starts an empty log.
        _requests = path is not null && File.Exists(path)
            ? JsonSerializer.Deserialize<List<HistoricalReservation>>(File.ReadAllText(path), CollectorApiClient.JsonOptions) ?? []
            : [];
    }

    /// <summary>
    /// The earliest start is the latest of these times: now, the last request plus the interval,
    /// the last identical fingerprint plus 15 seconds, and the last cooldown marker plus 10
    /// minutes. Only entries newer than ten minutes count.
    /// </summary>
    public static TimeSpan RequiredDelay(IReadOnlyList<HistoricalReservation> requests, DateTimeOffset now, int weight, string fingerprint, int budget = 45, double interval = 2.1)
    {
        if (weight is < 1 or > 2 || budget is < 1 or > 45 || weight > budget)
            throw new ArgumentOutOfRangeException(nameof(weight));
        var recent = requests.Where(r => r.At > now.AddMinutes(-10)).OrderBy(r => r.At).ToArray();
        var earliest = now;
        if (recent.Length > 0) earliest = Max(earliest, recent[^1].At.AddSeconds(interval));
        var identical = recent.LastOrDefault(r => r.Fingerprint == fingerprint);
        if (identical is not null) earliest = Max(earliest, identical.At.AddSeconds(15));
        var cooldown = recent.LastOrDefault(r => r.Fingerprint == "ib:pacing-cooldown");
        if (cooldown is not null) earliest = Max(earliest, cooldown.At.AddMinutes(10));
        // For example, with a budget of 45, small-bar weights summing to 45 plus a new weight of 1
        // give 46. The oldest small entry must then age out, so the start becomes its time plus 10
        // minutes and 20 ms, and the sum drops to 45, which ends the loop.
        if (UsesSmallBarBudget(fingerprint))
        {
            var small = recent.Where(r => UsesSmallBarBudget(r.Fingerprint)).ToArray();
            var weighted = small.Sum(r => r.Weight) + weight;
            foreach (var request in small)
            {
                if (weighted <= budget) break;
                earliest = Max(earliest, request.At.AddMinutes(10).AddMilliseconds(20));
                weighted -= request.Weight;
            }
        }
        return earliest > now ? earliest - now : TimeSpan.Zero;
    }

    public async Task ReserveAsync(string fingerprint, int weight, CancellationToken ct)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // _beforeRequest runs before the delay is computed and again after any wait, ahead of
            // the shared reservation.
            _beforeRequest?.Invoke();
            var wait = RequiredDelay(_requests, _time.GetUtcNow(), weight, fingerprint, _budget, _interval);
            if (wait > TimeSpan.Zero)
            {
                // Waits over 15 seconds are labelled as a cooldown when an unexpired marker exists
                // and as a budget wait otherwise; shorter waits are labelled as spacing.
                _progress?.Invoke(new HistoricalWait(_time.GetUtcNow() + wait,
                    wait.TotalSeconds > 15
                        ? _requests.Any(r => r.Fingerprint == "ib:pacing-cooldown" && r.At.AddMinutes(10) > _time.GetUtcNow())
                            ? "IB requested a cooldown after a pacing response. Progress is saved."
                            : "Waiting for our conservative small-bar allowance. Progress is saved."
                        : "Spacing sequential historical requests."));
                // A null progress value is sent even when the wait is cancelled, which clears the
                // reported wait.
                try { await _delay(wait, ct); } finally { _progress?.Invoke(null); }
            }
            _beforeRequest?.Invoke();
            if (_shared is not null)
                await _shared.ReserveAsync(fingerprint, weight, ct, until => _progress?.Invoke(until is null ? null : new HistoricalWait(until.Value, "Sharing request pacing with DorneRa. Progress is saved.")), _beforeRequest);
            // The entry is stamped after all waits, so later spacing is measured from the actual
            // request time.
            _requests.RemoveAll(r => r.At <= _time.GetUtcNow().AddMinutes(-10));
            _requests.Add(new(_time.GetUtcNow(), weight, fingerprint));
            if (_path is not null) await CollectorFiles.WriteAtomicAsync(_path, _requests, ct);
        }
        finally { _gate.Release(); }
    }

    /// <summary>
    /// Tick requests, schedule requests and the cooldown marker fall outside the small-bar budget;
    /// every other fingerprint counts toward it.
    /// </summary>
    public static bool UsesSmallBarBudget(string fingerprint) =>
        !fingerprint.StartsWith("ticks:", StringComparison.Ordinal)
        && !fingerprint.StartsWith("schedule:", StringComparison.Ordinal)
        && fingerprint != "ib:pacing-cooldown";

    public async Task NotifyPacingViolationAsync(CancellationToken ct)
    {
        await _gate.WaitAsync(ct);
        try
        {
            // The marker has a weight of 1, but RequiredDelay leaves it out of the small-bar sum.
            _requests.Add(new(_time.GetUtcNow(), 1, "ib:pacing-cooldown"));
            if (_path is not null) await CollectorFiles.WriteAtomicAsync(_path, _requests, ct);
            if (_shared is not null) await _shared.RecordCooldownAsync(ct);
        }
        finally { _gate.Release(); }
    }

    private static DateTimeOffset Max(DateTimeOffset a, DateTimeOffset b) => a > b ? a : b;
}
