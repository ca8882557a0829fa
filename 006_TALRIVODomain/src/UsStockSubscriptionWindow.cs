/*
 * Maps a USD stock's market session at a given time to a subscription window state; other
 * instruments are not applicable.
 */
namespace TALRIVO.Domain;

public static class UsStockSubscriptionWindow
{
    public static UsStockSubscriptionWindowState Resolve(ResolvedInstrument instrument, QuoteFeedPreferences feeds, DateTimeOffset nowUtc)
    {
        if (!instrument.SecurityType.Equals("STK", StringComparison.OrdinalIgnoreCase)
            || !instrument.Currency.Equals("USD", StringComparison.OrdinalIgnoreCase))
        {
            return UsStockSubscriptionWindowState.NotApplicable;
        }

        // Extended-session feeds check full trading hours, otherwise liquid hours; blank hours
        // mean Unknown.
        if (string.IsNullOrWhiteSpace(feeds.ExtendedSessionEnabled ? instrument.TradingHours : instrument.LiquidHours))
        {
            return UsStockSubscriptionWindowState.Unknown;
        }

        // After-hours becomes Extended only with extended feeds enabled, else OffHours; any other
        // session yields Unknown.
        return MarketSessionResolver.Resolve(instrument, nowUtc) switch
        {
            MarketSessionState.Open => UsStockSubscriptionWindowState.Open,
            MarketSessionState.AfterHours when feeds.ExtendedSessionEnabled => UsStockSubscriptionWindowState.Extended,
            MarketSessionState.AfterHours => UsStockSubscriptionWindowState.OffHours,
            MarketSessionState.Closed => UsStockSubscriptionWindowState.Closed,
            _ => UsStockSubscriptionWindowState.Unknown
        };
    }
}
