namespace TALRIVO.Domain;

/// <summary>
/// Ranks bars that share one timestamp: a complete broker bar beats a partial bar built from the
/// tape, then the bar holding more trades, then the one holding more volume.
/// </summary>
public static class MarketBarQuality
{
    public static (bool Complete, int TradeCount, long Volume) Priority(RealtimeBarSnapshot bar) =>
        (!bar.IsPartial, bar.TradeCount, bar.Volume);

    /// <summary>A candidate replaces the bar already held only when it ranks strictly higher.</summary>
    public static bool ShouldReplace(RealtimeBarSnapshot existing, RealtimeBarSnapshot candidate) =>
        Priority(candidate).CompareTo(Priority(existing)) > 0;
}
