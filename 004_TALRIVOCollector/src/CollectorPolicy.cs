/*
 * Describes backend request limits; Validate throws InvalidDataException unless the policy is
 * strictly historical-only with fixed streams and bounded request rate and spacing.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace TALRIVO.Collector;

public sealed record CollectorPolicy
{
    public bool HistoricalOnly { get; init; }
    public string[] RequiredStreams { get; init; } = [];
    public int WeightedRequestsPerTenMinutes { get; init; }
    public double MinimumRequestIntervalSeconds { get; init; }
    public bool RegulatorySnapshotsAllowed { get; init; }
    public bool SubscriptionChangesAllowed { get; init; }

    public void Validate()
    {
        // Either snapshots or subscription changes disqualify the policy despite HistoricalOnly.
        var historicalOnly = HistoricalOnly && !RegulatorySnapshotsAllowed && !SubscriptionChangesAllowed;
        // Sorting makes order irrelevant; exactly these three streams, no duplicates or extras,
        // must match.
        var hasRequiredStreams = historicalOnly && RequiredStreams.Order().SequenceEqual(["BARS", "BID_ASK", "TRADES"]);
        var hasAllowedLimit = WeightedRequestsPerTenMinutes is >= 2 and <= 45;
        // NaN and infinity fail; 2.0 fails, 2.1 passes.
        var hasAllowedInterval = double.IsFinite(MinimumRequestIntervalSeconds) &&
                                 MinimumRequestIntervalSeconds >= 2.1;
        var compatible = hasRequiredStreams && hasAllowedLimit && hasAllowedInterval;
        if (!compatible)
            throw new InvalidDataException("The backend policy is incompatible with historical-only collection.");
    }
}
