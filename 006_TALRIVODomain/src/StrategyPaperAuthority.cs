using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace TALRIVO.Domain;

/// <summary>
/// The explicit consequences attached to one ephemeral, account-bound paper
/// activation. Raising the upper limit or increasing refresh frequency is a
/// contract change, not an invisible implementation detail.
/// </summary>
public static class StrategyPaperAuthorityContract
{
    public const int MinimumAttempts = 1;
    public const int MaximumAttempts = 100;

    /// <summary>One day is a deliberately supervised session, not a persistent credential.</summary>
    public static readonly TimeSpan MaximumDuration = TimeSpan.FromHours(24);
    public static readonly TimeSpan DefaultDuration = TimeSpan.FromHours(24);

    /// <summary>
    /// A usable maximum account age must permit at least two requests at the
    /// minimum request interval.
    /// </summary>
    public static readonly TimeSpan MinimumPeriodicAccountAge = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan MinimumRefreshInterval = TimeSpan.FromSeconds(5);
    public static readonly TimeSpan MaximumRefreshInterval = TimeSpan.FromSeconds(30);

    /// <summary>A bounded wait for an owned account snapshot.</summary>
    public static readonly TimeSpan OwnedSnapshotTimeout = TimeSpan.FromSeconds(20);

    public static void ValidateActivation(int maximumAttempts, TimeSpan duration)
    {
        // Duration must be strictly positive, so a zero duration is rejected, while exactly 24
        // hours is accepted.
        if (maximumAttempts is < MinimumAttempts or > MaximumAttempts ||
            duration <= TimeSpan.Zero || duration > MaximumDuration)
        {
            throw new ArgumentException(
                $"Choose {MinimumAttempts}–{MaximumAttempts} attempts and a duration up to {MaximumDuration.TotalHours:N0} hours.");
        }
    }

    public static void ValidatePeriodicSnapshots(TimeSpan maximumAccountAge)
    {
        // Below 10 seconds, half the age would fall under the 5 second minimum request interval.
        if (maximumAccountAge < MinimumPeriodicAccountAge)
        {
            throw new ArgumentException(
                $"Periodic account snapshots require a maximum account age of at least {MinimumPeriodicAccountAge.TotalSeconds:N0} seconds; the minimum request interval is {MinimumRefreshInterval.TotalSeconds:N0} seconds.");
        }
    }

    public static TimeSpan PeriodicRefreshInterval(TimeSpan maximumAccountAge)
    {
        ValidatePeriodicSnapshots(maximumAccountAge);
        // Refresh at half the allowed account age, capped at 30 seconds, so two refreshes fit
        // inside one age window; a 10 second age gives 5 seconds, a 90 second age gives 30.
        return TimeSpan.FromTicks(Math.Min(MaximumRefreshInterval.Ticks, maximumAccountAge.Ticks / 2));
    }

    public static DateTimeOffset EffectiveExpiry(
        DateTimeOffset activatedAtUtc,
        TimeSpan requestedDuration,
        DateTimeOffset consentExpiresAtUtc)
    {
        // Only the duration matters here; the minimum attempt count is passed so the attempt check
        // always passes.
        ValidateActivation(MinimumAttempts, requestedDuration);
        var requestedExpiry = activatedAtUtc + requestedDuration;
        // The earlier of the requested end and the consent expiry wins, so a session never
        // outlives its consent.
        return consentExpiresAtUtc < requestedExpiry ? consentExpiresAtUtc : requestedExpiry;
    }
}

public sealed record StrategyPaperMandate(
    string Id,
    StrategyObservationHeader Observation,
    DateTimeOffset ActivatedAtUtc,
    DateTimeOffset ExpiresAtUtc,
    long AfterFrameIndex,
    int MaximumAttempts,
    PaperSessionConsent Confirmation)
{
    /// <summary>Set only once periodic snapshots are enabled.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public StrategyPaperRefreshMode? RefreshMode { get; init; }

    /// <summary>
    /// Left out of the serialized JSON while null, so mandates without periodic snapshots keep
    /// their shape.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public TimeSpan? RefreshInterval { get; init; }
}

public sealed record StrategyPaperRefreshEvidence(
    DateTimeOffset RequestedAtUtc,
    OrderRiskContext Context,
    OrderIntent ReconciledIntent);
