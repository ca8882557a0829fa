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

/// <summary>
/// How far a stock's measured liquidity stands above the AutoTrade minimum: the smaller of the
/// two selection tests' measured/required ratios (completed-minute volume × multiplier × last
/// against the notional, and mean positive-bar volume × last against notional × multiplier).
/// 1 is exactly at the minimum, 0 is no volume, null is not measured yet.
/// </summary>
public sealed record MarketLiquidityReadout(decimal? MinimumMultiple, string Evidence)
{
    public static MarketLiquidityReadout Read(AutoTradeCandidateInput? input, decimal liquidityNotional)
    {
        var thresholds = AutoTradeSelection.RuleThresholds;
        if (input?.Liquidity is not { LastCompletedMinuteVolume: { } minute, MeanPositiveBarVolume: { } mean } || input.LastPrice <= 0m || liquidityNotional <= 0m)
            return new(null, "Liquidity is still being measured.");
        var minuteMultiple = minute * thresholds.LastCompletedMinuteVolumeMultiplier * input.LastPrice / liquidityNotional;
        var meanMultiple = mean * input.LastPrice / (liquidityNotional * thresholds.MinimumMeanPositiveBarNotionalMultiplier);
        return new(Math.Min(minuteMultiple, meanMultiple), FormattableString.Invariant(
            $"Last completed minute {minute:G29} × {thresholds.LastCompletedMinuteVolumeMultiplier:G29} × {input.LastPrice:G29} = {minuteMultiple:0.##}× of {liquidityNotional:G29}; mean positive bar {mean:G29} × {input.LastPrice:G29} = {meanMultiple:0.##}× of {liquidityNotional:G29} × {thresholds.MinimumMeanPositiveBarNotionalMultiplier:G29}."));
    }
}
