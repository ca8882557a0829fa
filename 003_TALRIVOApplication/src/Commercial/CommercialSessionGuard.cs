/*
 * Keeps checking access after startup. It sleeps until the current decision's AccessUntilUtc,
 * capped at MaximumRefreshInterval, then refreshes and repeats with each new allowed decision. The
 * first denial, whether local or from the service, is passed once to onAccessDenied and ends the
 * loop. Cancellation ends the loop without a callback, or with the usual cancellation exception if
 * it arrives during a wait or refresh.
 */
namespace TALRIVO.Application.Commercial;

/// <summary>
/// Enforces server-issued expiry while the process is running.
/// </summary>
public sealed class CommercialSessionGuard
{
    public static readonly TimeSpan MaximumRefreshInterval = TimeSpan.FromHours(24);

    private readonly IEntitlementService _service;
    private readonly string _appVersion;
    private readonly TimeProvider _timeProvider;
    private readonly Func<TimeSpan, CancellationToken, Task> _delay;

    public CommercialSessionGuard(
        IEntitlementService service,
        string appVersion,
        TimeProvider? timeProvider = null,
        Func<TimeSpan, CancellationToken, Task>? delay = null)
    {
        _service = service;
        _appVersion = appVersion;
        _timeProvider = timeProvider ?? TimeProvider.System;
        _delay = delay ?? ((duration, cancellationToken) => Task.Delay(duration, _timeProvider, cancellationToken));
    }

    public async Task RunAsync(
        EntitlementAccessDecision initialAccess,
        Func<EntitlementRefreshResult, Task> onAccessDenied,
        CancellationToken cancellationToken = default)
    {
        var access = initialAccess;
        while (!cancellationToken.IsCancellationRequested)
        {
            // A decision without an expiry is treated as denied. It is reported with ServerReached
            // false because no call was made.
            if (!access.IsAllowed || access.AccessUntilUtc is not { } expiresAt)
            {
                await onAccessDenied(new EntitlementRefreshResult { Access = access, ServerReached = false });
                return;
            }

            var untilExpiry = expiresAt - _timeProvider.GetUtcNow();
            // Example: an expiry 3 hours away waits 3 hours, one 30 hours away waits 24 hours and
            // refreshes early, and one already past refreshes at once.
            var interval = untilExpiry <= TimeSpan.Zero
                ? TimeSpan.Zero
                : untilExpiry < MaximumRefreshInterval ? untilExpiry : MaximumRefreshInterval;
            if (interval > TimeSpan.Zero)
            {
                await _delay(interval, cancellationToken);
            }

            var result = await _service.RefreshAsync(_appVersion, cancellationToken);
            if (!result.Access.IsAllowed)
            {
                await onAccessDenied(result);
                return;
            }

            access = result.Access;
        }
    }
}
