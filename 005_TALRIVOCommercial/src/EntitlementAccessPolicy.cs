/*
 * Decides whether an entitlement snapshot grants access now and returns a decision carrying
 * status, source, cutoff and features. Evaluate takes the later of the clock and a caller-supplied
 * trusted time, denies terminal statuses outright, then allows access only while that time is
 * before the earliest applicable cutoff. The only instance state is the time provider, so separate
 * calls do not affect each other.
 */
using TALRIVO.Application.Commercial;

namespace TALRIVO.Commercial;

/// <summary>Pure fail-closed evaluator for a trial or a server-signed subscription.</summary>
public sealed class EntitlementAccessPolicy(TimeProvider? timeProvider = null)
{
    /// <summary>
    /// Falls back to the system clock when no provider is injected, so tests can pin the current
    /// time.
    /// </summary>
    private readonly TimeProvider _timeProvider = timeProvider ?? TimeProvider.System;

    public EntitlementAccessDecision Evaluate(
        EntitlementSnapshot entitlement,
        EntitlementAccessSource source,
        DateTimeOffset highestTrustedTimeUtc)
    {
        ArgumentNullException.ThrowIfNull(entitlement);

        // Never allow the local clock to rewind a previously accepted trusted time.
        var now = Max(_timeProvider.GetUtcNow().ToUniversalTime(), highestTrustedTimeUtc.ToUniversalTime());

        // These statuses deny before any date is checked, so even a future expiry grants nothing,
        // and AccessUntilUtc stays null.
        if (entitlement.Status is EntitlementAccessStatus.TrialExpired or EntitlementAccessStatus.Revoked or EntitlementAccessStatus.Denied or EntitlementAccessStatus.Blocked)
        {
            return Denied(entitlement.Status, source, "The server entitlement status denies access.");
        }

        // Access ends at the earlier of the two limits; for example, an expiry 30 days out and an
        // offline limit 3 days out gives a 3-day cutoff.
        var accessUntil = Min(entitlement.ExpiresAtUtc, entitlement.OfflineUntilUtc);
        // Only a PastDue (grace) status is capped by PaidThroughUtc; a missing paid-through date leaves the
        // earlier limit in place.
        if (entitlement.Status == EntitlementAccessStatus.PastDue && entitlement.PaidThroughUtc is { } paidThrough)
        {
            accessUntil = Min(accessUntil, paidThrough);
        }

        // The cutoff is exclusive: when now equals accessUntil, access is already denied.
        if (now >= accessUntil)
        {
            var reason = entitlement.Status == EntitlementAccessStatus.TrialActive
                ? "The seven-day trial has expired; trials have no offline grace."
                : "The signed offline-access window has expired.";
            return Denied(entitlement.Status, source, reason, accessUntil);
        }

        // Features are copied through only on an allowed decision; denials leave them unset.
        return new()
        {
            IsAllowed = true,
            Status = entitlement.Status,
            Source = source,
            AccessUntilUtc = accessUntil,
            Features = entitlement.Features,
            Reason = source == EntitlementAccessSource.Server
                ? "Access confirmed by dornera.com."
                : "Access confirmed from the bounded, signed secure cache.",
        };
    }

    /// <summary>
    /// Denies access when no entitlement exists, reporting it as Denied with no source.
    /// </summary>
    public static EntitlementAccessDecision NoCredential(string reason)
        => new()
        {
            IsAllowed = false,
            Status = EntitlementAccessStatus.Denied,
            Source = EntitlementAccessSource.None,
            Reason = reason,
        };

    private static EntitlementAccessDecision Denied(EntitlementAccessStatus status, EntitlementAccessSource source, string reason, DateTimeOffset? accessUntil = null)
        => new() { IsAllowed = false, Status = status, Source = source, AccessUntilUtc = accessUntil, Reason = reason };

    private static DateTimeOffset Min(DateTimeOffset left, DateTimeOffset right) => left <= right ? left : right;
    private static DateTimeOffset Max(DateTimeOffset left, DateTimeOffset right) => left >= right ? left : right;
}
