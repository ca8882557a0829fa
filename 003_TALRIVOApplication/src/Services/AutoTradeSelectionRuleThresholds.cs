using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

/// <summary>
/// Numeric limits applied by selection rules; the shortable ratio bound is exclusive, so a ratio
/// equal to it fails.
/// </summary>
public sealed record AutoTradeSelectionRuleThresholds(
    decimal MaximumMeanPositiveBarIntervalSeconds,
    decimal LastCompletedMinuteVolumeMultiplier,
    decimal MinimumMeanPositiveBarNotionalMultiplier,
    decimal MinimumShortableRatioExclusive);
