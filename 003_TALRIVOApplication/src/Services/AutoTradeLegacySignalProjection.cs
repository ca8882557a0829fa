/*
 * Turns a strategy observation into dashboard records for the AutoTrade strategy. ProjectCapacity
 * builds a slot-capacity record from configuration alone. Project(configuration, snapshot) picks a
 * label by strategy kind, then calls Project(decision) to build a market signal. Project(decision)
 * finds the AutoTrade decision, either direct or inside a combined dispatch, recomputes its
 * direction and currency, and maps it to market and trend text. Each path returns null when the
 * snapshot is not observing or a needed input is missing.
 */
using TALRIVO.Domain;

namespace TALRIVO.Application.Services;

public static class AutoTradeLegacySignalProjection
{
    public static DashboardCapacity? ProjectCapacity(
        StrategyObservationConfiguration? configuration,
        StrategyObservationSnapshot? snapshot)
    {
        // Capacity is only reported for a plain AutoTrade strategy, not Combined, and only for 1
        // to 1000 slots inclusive; 0 or 1001 gives null.
        if (configuration is null || configuration.Signals?.Strategy != BacktestStrategy.AutoTrade
            || snapshot?.State != StrategyObservationState.Observing || configuration.Connection is null
            || string.IsNullOrWhiteSpace(configuration.Account)
            || configuration.Risk.MaxPositionSlots is < 1 or > 1000
            || string.IsNullOrWhiteSpace(configuration.StrategyLabel)) return null;
        return new(
            configuration.Account,
            configuration.Connection,
            configuration.StrategyLabel,
            configuration.Risk.MaxPositionSlots);
    }

    public static DashboardObservation? Project(
        StrategyObservationConfiguration? configuration,
        StrategyObservationSnapshot? snapshot)
    {
        if (configuration is null || snapshot?.State != StrategyObservationState.Observing
            || snapshot.LastDecision is null) return null;
        // A Combined strategy uses its own AutoTrade label. Any other strategy gets no label,
        // which makes the whole result null.
        var label = configuration.Signals.Strategy switch
        {
            BacktestStrategy.AutoTrade => configuration.StrategyLabel,
            BacktestStrategy.Combined => configuration.CombinedLabels?.AutoTrade,
            _ => null
        };
        var signal = Project(snapshot.LastDecision);
        return string.IsNullOrWhiteSpace(label) || signal is null ? null : new(
            configuration.Account,
            configuration.Connection,
            label,
            snapshot.LastDecisionFrameIndex,
            signal,
            configuration.Signals.AutoTrade.MaximumTrendAge);
    }

    public static Signal? Project(StrategyObservationDecision? decision)
    {
        // A direct AutoTrade decision wins. Otherwise the first combined dispatch whose strategy
        // is AutoTrade is used.
        var autoTrade = decision?.AutoTrade
            ?? decision?.Combined?.Dispatches.FirstOrDefault(
                dispatch => dispatch.Strategy == BacktestStrategy.AutoTrade)?.Decision.AutoTrade;
        if (autoTrade is null) return null;
        decimal? last = autoTrade.MarketLast, open = autoTrade.MarketOpen, strength = autoTrade.MarketRelativeStrength;
        // A tie counts as bullish. A null last or open compares false and gives -1, but the usable
        // check below rejects that case.
        var signal = last >= open ? 1 : -1;
        // EUR when the trend sign matches the strength sign. For example, last 101, open 100 and
        // strength 0.5 give signal 1, EUR, FR/BULL. Strength -0.5 gives USD, US/BULL.
        var expectedCurrency = signal > 0 == strength > 0 ? "EUR" : "USD";
        // The recorded direction and currency must agree with the values recomputed here, or the
        // signal is treated as inconsistent.
        var usable = last is > 0 && open is > 0 && strength is not null && strength != 0
            && autoTrade.Direction == signal && autoTrade.Currency == expectedCurrency;
        var detail = $"Committed AutoTrade market signal at {autoTrade.AvailableAtUtc.UtcDateTime:yyyy-MM-dd HH:mm:ss} UTC. "
            + $"Last/open {Number(last)}/{Number(open)}; relative strength {Number(strength)}. "
            + "WinForms displays FR/US and BULL/BEAR from these inputs.";
        // An unusable signal is still returned, with dash placeholders, so the detail text still
        // reaches the dashboard.
        if (!usable) return new("—", "—", autoTrade.AvailableAtUtc, detail + " Signal inputs are unavailable or inconsistent.");
        return new(
            autoTrade.Currency == "EUR" ? "FR" : "US",
            signal > 0 ? "BULL" : "BEAR",
            autoTrade.AvailableAtUtc,
            detail);
    }

    /// <summary>
    /// Uses invariant culture and up to six decimals with trailing zeros dropped, so 1.50 shows as
    /// "1.5". Null shows as "unavailable".
    /// </summary>
    private static string Number(decimal? value) =>
        value?.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture) ?? "unavailable";

    public sealed record Signal(
        string Market,
        string Trend,
        DateTimeOffset AvailableAtUtc,
        string Detail);

    public sealed record DashboardObservation(
        string Account,
        BrokerConnectionIdentity Connection,
        string StrategyLabel,
        long FrameIndex,
        Signal Signal,
        TimeSpan MaximumAge);

    public sealed record DashboardCapacity(
        string Account,
        BrokerConnectionIdentity Connection,
        string StrategyLabel,
        int MaximumSlots);
}
