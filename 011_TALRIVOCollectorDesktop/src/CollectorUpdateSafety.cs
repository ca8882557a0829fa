/*
 * Keeps the latest server configuration together with a monotonic timestamp of its arrival, and
 * uses the server's own clock facts to judge whether the next collection window opens later than a
 * given reserve.
 */
namespace TALRIVO.Collector.Desktop;

/// <summary>
/// Computes safety from same-response server facts.
/// </summary>
public sealed class CollectorUpdateSafety(TimeProvider? timeProvider = null)
{
    readonly TimeProvider _time = timeProvider ?? TimeProvider.System;
    CollectorConfiguration? _configuration;
    long _received;

    public void Update(CollectorConfiguration configuration)
    {
        _configuration = configuration;
        _received = _time.GetTimestamp();
    }

    public bool Unrestricted => _configuration is { CollectionWindow: null };

    public bool OutsideCollectionWindow(TimeSpan reserve)
    {
        var configuration = _configuration;
        // No configuration yet means no claim of being outside.
        if (configuration == null) return false;
        if (!configuration.Enabled) return true;
        // Returns false when there is no window, when the window is open, or when no reopening
        // time is given.
        if (configuration.CollectionWindow == null ||
            configuration.WindowStatus is not { Allowed: false, NextOpenAt: { } next })
            return false;

        // Example: server time 10:00:00, a 2 s request and 30 s elapsed give 10:00:32, so a
        // 5-minute reserve needs the window to open after 10:05:32.
        var safeServerTime = configuration.ServerTime + configuration.RequestDuration +
            _time.GetElapsedTime(_received);
        return next > safeServerTime + reserve;
    }
}
