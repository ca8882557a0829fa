using Xunit;
using TALRIVO.Application.Commercial;
using TALRIVO.Commercial;

namespace TALRIVO.Tests.Commercial;

public sealed class EntitlementAccessPolicyTests
{
    private static readonly DateTimeOffset Now = new(2025, 3, 3, 10, 0, 0, TimeSpan.Zero);

    private sealed class FixedClock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    // Offsets are hours from the local clock; trusted is the highest time already trusted.
    [Theory]
    [InlineData(EntitlementAccessStatus.TrialActive, 24, 24, null, 0, true)]
    [InlineData(EntitlementAccessStatus.TrialActive, 0, 24, null, 0, false)]      // trial ends at its expiry instant
    [InlineData(EntitlementAccessStatus.Active, 720, -1, null, 0, false)]         // offline window over before expiry
    [InlineData(EntitlementAccessStatus.Revoked, 720, 720, null, 0, false)]       // revocation beats valid dates
    [InlineData(EntitlementAccessStatus.Blocked, 720, 720, null, 0, false)]
    [InlineData(EntitlementAccessStatus.Active, 720, 2, null, 3, false)]          // clock set back: trusted time still counts
    [InlineData(EntitlementAccessStatus.PastDue, 720, 720, -1, 0, false)]         // grace ends at paid-through
    [InlineData(EntitlementAccessStatus.PastDue, 720, 720, 5, 0, true)]
    public void AccessFollowsStatusDatesAndTrustedTime(EntitlementAccessStatus status, int expiresH, int offlineH, int? paidH, int trustedH, bool allowed)
    {
        var snapshot = new EntitlementSnapshot
        {
            EntitlementId = Guid.NewGuid(),
            InstallationId = Guid.NewGuid(),
            Status = status,
            IssuedAtUtc = Now.AddDays(-1),
            ExpiresAtUtc = Now.AddHours(expiresH),
            OfflineUntilUtc = Now.AddHours(offlineH),
            PaidThroughUtc = paidH is { } paid ? Now.AddHours(paid) : null,
        };
        var decision = new EntitlementAccessPolicy(new FixedClock(Now)).Evaluate(snapshot, EntitlementAccessSource.SecureCache, Now.AddHours(trustedH));
        Assert.Equal(allowed, decision.IsAllowed);
        Assert.Equal(status, decision.Status);
    }
}
